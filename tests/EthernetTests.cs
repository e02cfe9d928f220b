using System.IO;
using System.Linq;
using Xunit;

namespace NgProg.Tests
{
    public class EthernetTests
    {
        private static Stub Board(string flash)
        {
            // The stub receives its address and flash file path, and "listening" is the line that
            // marks it ready.
            return new Stub("stubs/board_eth.py 127.0.0.2 " + flash, "listening");
        }

        private static MainForm EvoForm()
        {
            // NGMEVO uploads over Ethernet, so the constructor presets the ETH connection.
            var form = new MainForm(new[] { TargetDefs.NGMEVO });
            form.txtIp.Text = "127.0.0.2";
            return form;
        }

        [Fact]
        public void MainFormProgramsFileIntoBoardFlash()
        {
            var flash = Path.GetTempFileName();
            File.Delete(flash);
            var data = Stub.Random(1300);
            using (Board(flash))
            using (var form = EvoForm())
            {
                // Picks the loopback entry, so the connection starts from 127.0.0.1.
                form.cmbInterface.SelectedItem = form.cmbInterface.Items.Cast<NetworkInterfaceData>().First(i => i.Address == "127.0.0.1");
                Assert.True(form.UpLoad(Stub.TempFile(data), form));
                Assert.True(Stub.Until(() => form.lblStatus.Text == "Programming done"), form.lblStatus.Text);
                // Equal values mean the last block reported was the final one.
                Assert.Equal(form.progressBar.Maximum, form.progressBar.Value);
            }
            // The data lands at UFLASH_NGMEVO, the NGMEVO target's upload address, and nowhere
            // before it.
            Assert.Equal(data, File.ReadAllBytes(flash).Skip(NgUpdaterDefs.UFLASH_NGMEVO).Take(1300));
        }

        [Fact]
        public void WritePastFlashEndIsReported()
        {
            // The flash ends 0x400 bytes past the upload address, so 1300 bytes (0x514) cannot
            // fit.
            using (Board(Stub.TempFile(new byte[NgUpdaterDefs.UFLASH_NGMEVO + 0x400])))
            using (var form = EvoForm())
            {
                form.UpLoad(Stub.TempFile(Stub.Random(1300)), form);
                Assert.True(Stub.Until(() => form.lblStatus.Text == "ERROR OVERFLOW FLASH"), form.lblStatus.Text);
            }
        }

        [Fact]
        public void MissingFileAndMissingBoardAreReported()
        {
            using (var form = EvoForm())
            {
                // A missing file is reported synchronously, and the call returns false.
                Assert.False(form.UpLoad("/nonexistent.bin", form));
                Assert.StartsWith("File not found", form.lblStatus.Text);

                // No board listens at 127.0.0.3. UpLoad still returns true because it only starts
                // the thread, and the failure later replaces the label.
                form.txtIp.Text = "127.0.0.3";
                Assert.True(form.UpLoad(Stub.TempFile(Stub.Random(100)), form));
                Assert.True(Stub.Until(() => !form.lblStatus.Text.StartsWith("File not found")));
                Assert.NotEqual("Programming done", form.lblStatus.Text);
            }
        }

        [Fact]
        public void DownLoadReturnsExactlyTheBytesAsked()
        {
            var data = Stub.Random(2048);
            using (Board(Stub.TempFile(data)))
            {
                var eth = new FrameWcs();
                // Reads the first 700 bytes back from address 0 of the file the stub was given.
                eth.Connect(new object[] { "127.0.0.2", false, "" });
                Assert.Equal(data.Take(700), eth.StartDownLoad(0, 700));
                eth.Close();
            }
        }
    }
}
