using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace NgProg.Tests
{
    /// <summary>
    /// Starts a stand-in or server from stubs/ and stops it when disposed.
    /// </summary>
    public class Stub : IDisposable
    {
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        private readonly Process _process;

        public Stub(string args, string ready)
        {
            _process = Process.Start(new ProcessStartInfo("/usr/bin/python3", args)
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardError = true,
            });
            // Waits for the line that says the stand-in is ready, then drains the rest
            string line;
            while ((line = _process.StandardError.ReadLine()) != null && !line.Contains(ready))
            {
            }
            _process.StandardError.ReadToEndAsync();
        }

        public int Id
        {
            get { return _process.Id; }
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }

        private static string FindRoot(string dir)
        {
            return Directory.Exists(Path.Combine(dir, "stubs")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        }

        public static string TempFile(byte[] data)
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, data);
            return path;
        }

        public static byte[] Random(int length)
        {
            var data = new byte[length];
            new Random(length).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Answers every message box with its Yes or OK button and keeps its caption.
        /// </summary>
        public static System.Windows.Forms.Timer AnswerMessageBoxes(List<string> captions)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (var box in Application.OpenForms.Cast<Form>().ToArray().Where(f => f.GetType().Name == "MessageBoxForm"))
                {
                    captions.Add(box.Text);
                    box.Controls.OfType<Button>().First(b => b.Text == "Yes" || b.Text == "OK").PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Runs the form's messages until done or 20 s. Mono never raises SerialPort.DataReceived,
        /// so while bytes wait on the form's serial port it raises the event as .NET does.
        /// </summary>
        public static bool Until(Func<bool> done, MainForm form = null)
        {
            var raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            var args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { SerialData.Chars }, null);
            var end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                var port = form != null && form._rs232 != null ? form._rs232.RS232 : null;
                if (port != null && port.IsOpen && port.BytesToRead > 0)
                    raise.Invoke(port, new[] { args });
                Thread.Sleep(5);
            }
            return done();
        }
    }
}
