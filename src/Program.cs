/*
 * Entry point that runs the Windows Forms message loop on a main form built from the command-line
 * arguments.
 */
using System;
using System.Windows.Forms;

namespace NgProg
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] Arg)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(Arg));
        }
    }
}
