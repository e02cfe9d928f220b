/*
 * Shows firmware programming progress in a small window of its own while the open MainForm does
 * the transfer. UpLoad passes the file to MainForm.UpLoad with this form as the progress provider.
 * It then pumps the message loop until EndTx or ErrorTx sets _end. Because of that loop, the
 * caller regains control only after the transfer has ended, failed, or never started.
 */
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NgProg;

namespace DebugNet
{
    /// <summary>
    /// Aggiornamento firmware: programma il file scaricato con la connessione
    /// scelta nella finestra principale
    /// </summary>
    public class DownLoad32 : Form, INGTransferDataProvider
    {
        private ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Fill };
        /// <summary>
        /// Cleared at the start of each UpLoad and set by EndTx or ErrorTx. The wait loop polls it.
        /// </summary>
        private bool _end;

        public DownLoad32(string remoteVers, string tipoH)
        {
            Text = tipoH + " - Ver. " + remoteVers;
            ClientSize = new Size(400, 30);
            Controls.Add(progressBar);
        }

        public void UpLoad(string path)
        {
            _end = false;
            // First() throws InvalidOperationException when no MainForm is open. A false result
            // means the transfer was not started, so the wait is skipped.
            if (!Application.OpenForms.OfType<MainForm>().First().UpLoad(path, this))
                return;
            // Il chiamante cancella il file al ritorno: attende la fine del trasferimento
            while (!_end)
            {
                // DoEvents runs queued UI work, including MainForm's context.Send error callback.
                // Without it that callback could never run, _end would stay false and the loop
                // would spin forever.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public int ShowMessage(string msg, int buttons, int image)
        {
            // Callers pass MessageBoxButtons and MessageBoxIcon values as ints, and get the
            // DialogResult back as an int.
            return (int)MessageBox.Show(msg, Text, (MessageBoxButtons)buttons, (MessageBoxIcon)image);
        }

        public void InitTx(InitTxArgs args)
        {
            progressBar.Value = 0;
        }

        public void BlocTxTransfer(BlocTxTransferArgs args)
        {
            // Maximum is set before Value so the new block number is within range. For example,
            // with the default Maximum of 100, setting Value to 150 of 200 first would throw
            // ArgumentOutOfRangeException.
            progressBar.Maximum = args.TotalBlock;
            progressBar.Value = args.ActualBlock;
        }

        public void EndTx(InitTxArgs args)
        {
            _end = true;
        }

        public void ErrorTx(ErrorTxArgs args)
        {
            _end = true;
            MessageBox.Show(args.Error, "Error!!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
