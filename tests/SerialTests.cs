/*
 * Tests the serial path against a Python stub board serving a COM7 path in the working directory.
 * Firmware files are built as Motorola S-records. Stub.Until receives the form so it can raise
 * DataReceived while bytes wait on the form's port.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace NgProg.Tests
{
    public class SerialTests
    {
        /// <summary>
        /// ComForm selects COM number 7 to go with this path.
        /// </summary>
        private static readonly string Port = Path.Combine(Environment.CurrentDirectory, "COM7");

        private static Stub Board(string saved)
        {
            return new Stub("stubs/board_serial.py " + Port + " " + saved, "ready");
        }

        private static MainForm ComForm(string type)
        {
            var form = new MainForm(new[] { type });
            form.numCom.Value = 7;
            return form;
        }

        // One Motorola S-record: type, address of 2 to 4 bytes, data, checksum
        private static string Record(int type, int address, byte[] data)
        {
            // S9 takes 2 address bytes, and other types take type + 1, so S1 takes 2 and S2 takes
            // 3.
            var size = type == 9 ? 2 : type + 1;
            // The count covers the address bytes, the data and the checksum byte.
            var bytes = new List<byte> { (byte)(size + data.Length + 1) };
            // Writes the address high byte first, so 0x1010 with 2 bytes gives 10 10.
            for (var i = size - 1; i >= 0; i--)
                bytes.Add((byte)(address >> (8 * i)));
            bytes.AddRange(data);
            // Takes the low byte of the inverted sum. For an empty S9 the bytes are 03 00 00,
            // whose sum is 3, so the checksum is FC and the record is "S9030000FC".
            bytes.Add((byte)~bytes.Sum(b => b));
            return "S" + type + string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        // A firmware file: header, the data in records of 16 bytes from address, end record
        private static string Firmware(int type, int address, byte[] data)
        {
            var lines = new List<string> { Record(0, 0, new byte[0]) };
            for (var i = 0; i < data.Length; i += 16)
                lines.Add(Record(type, address + i, data.Skip(i).Take(16).ToArray()));
            lines.Add(Record(9, 0, new byte[0]));
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            return path;
        }

        [Theory]
        [InlineData(TargetDefs.NG35)]
        [InlineData(TargetDefs.NGM13)]
        public void MainFormProgramsSRecordsFromBootToGo(string type)
        {
            var saved = Path.GetTempFileName();
            var data = Stub.Random(64);
            using (Board(saved))
            using (var form = ComForm(type))
            {
                Assert.True(form.UpLoad(Firmware(1, 0x1000, data), form));
                Assert.True(Stub.Until(() => form.lblStatus.Text == "Programming done", form), form.lblStatus.Text);
                Assert.Equal(form.progressBar.Maximum, form.progressBar.Value);
                // Waits further until the board has written the saved file and the port has
                // closed.
                Assert.True(Stub.Until(() => new FileInfo(saved).Length > 0 && !form._rs232.RS232.IsOpen, form));
            }
            // The saved file holds only the data bytes, without addresses or record framing.
            Assert.Equal(data, File.ReadAllBytes(saved));
        }

        [Fact]
        public void RecordOutsideBoardMemoryIsReported()
        {
            using (Board(Path.GetTempFileName()))
            using (var form = ComForm(TargetDefs.NG35))
            {
                // An S2 record at 0x200000 is expected to be rejected as outside the board memory.
                form.UpLoad(Firmware(2, 0x200000, Stub.Random(32)), form);
                Assert.True(Stub.Until(() => form.lblStatus.Text == "Invalid Download Address", form), form.lblStatus.Text);
                form._rs232.RS232.Close();
            }
        }

        [Fact]
        public void SilentBoardEndsInErrorAndClosedPort()
        {
            using (var board = Board(Path.GetTempFileName()))
            using (var form = ComForm(TargetDefs.NG35))
            {
                // SIGSTOP freezes the stub while its port stays open, so only the Timerut timeout
                // can end the upload.
                Process.Start("kill", "-STOP " + board.Id).WaitForExit();
                Assert.True(form.UpLoad(Firmware(1, 0, Stub.Random(32)), form));
                Assert.True(Stub.Until(() => form.lblStatus.Text == "NO ANSWER FROM TARGET", form), form.lblStatus.Text);
                Assert.False(form._rs232.RS232.IsOpen);
            }
        }

        [Fact]
        public void MissingPortIsReported()
        {
            var captions = new List<string>();
            using (var form = ComForm(TargetDefs.NG35))
            using (Stub.AnswerMessageBoxes(captions))
            {
                // No stub serves COM 9, so UpLoad returns false. The single "Error!!!" box is
                // answered by AnswerMessageBoxes.
                form.numCom.Value = 9;
                Assert.False(form.UpLoad(Firmware(1, 0, Stub.Random(16)), form));
            }
            Assert.Equal(new[] { "Error!!!" }, captions);
        }
    }
}
