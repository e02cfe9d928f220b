using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DebugNet;
using Xunit;

namespace NgProg.Tests
{
    public class UpdateTests
    {
        private static Stub FtpServer(string fileName, byte[] data)
        {
            // A new random folder holds only the given file.
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, fileName), data);
            return new Stub("-m pyftpdlib -i 127.0.0.1 -p 2121 -u ngprog -P ngprog -d " + folder, "starting FTP server");
        }

        [Fact]
        public void UpdateProgramsServerFirmwareIntoBoard()
        {
            var flash = Path.GetTempFileName();
            File.Delete(flash);
            var data = Stub.Random(1300);
            var captions = new List<string>();
            using (FtpServer("NGMEVO (2.1).bin", data))
            using (new Stub("stubs/board_eth.py 127.0.0.2 " + flash, "listening"))
            using (var form = new MainForm(new[] { TargetDefs.NGMEVO }))
            using (Stub.AnswerMessageBoxes(captions))
            {
                form.txtIp.Text = "127.0.0.2";
                // Shown so it is in Application.OpenForms, where DownLoad32.UpLoad looks it up.
                form.Show();
                Assert.True(new UpdateFw(TargetDefs.NGMEVO).StartUpdateServer());
                var download = Application.OpenForms.OfType<DownLoad32>().Single();
                // The title pairs the display name NGM-EVO with the 2.1 taken from the file name.
                Assert.Equal("NGM-EVO - Ver. 2.1", download.Text);
                download.Close();
            }
            // Exactly one box appeared, a "WARNING!!!" answered with Yes or OK.
            Assert.Equal(new[] { "WARNING!!!" }, captions);
            Assert.Equal(data, File.ReadAllBytes(flash).Skip(NgUpdaterDefs.UFLASH_NGMEVO).Take(1300));
            // The downloaded firmware is not left in the startup folder.
            Assert.False(File.Exists(Path.Combine(Application.StartupPath, "NGMEVO (2.1).bin")));
        }

        [Fact]
        public void ServerWithoutTargetFirmwareIsNotReady()
        {
            var captions = new List<string>();
            using (FtpServer("NG35 (1.0).bin", Stub.Random(10)))
            using (var form = new MainForm(new[] { TargetDefs.NGMEVO }))
            using (Stub.AnswerMessageBoxes(captions))
                Assert.False(new UpdateFw(TargetDefs.NGMEVO).StartUpdateServer());
            Assert.Equal(new[] { "Error!!!" }, captions);
        }
    }
}
