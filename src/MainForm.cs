/*
 * Main window that lists the target catalog and programs a firmware file into the selected target.
 * Picking a target stores it in Settings.Instance.Target and presets the connection. UpLoad reads
 * both later. Over Ethernet, a FrameWcs transfer runs on a background thread. Over serial, a
 * TrasfRS232 is built around this form, and the form's two timers act on it. In both cases,
 * progress events are forwarded to an INGTransferDataProvider. That provider is this form for the
 * Program button, and another window such as DownLoad32 otherwise.
 */
using System;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace NgProg
{
    /// <summary>
    /// Finestra principale: catalogo dei target, connessione e programmazione
    /// </summary>
    public class MainForm : Form, INGTransferDataProvider
    {
        // Timers di TrasfRS232: attesa risposta al boot e al ritorno a capo
        internal System.Windows.Forms.Timer TimerFirstBoot = new System.Windows.Forms.Timer { Interval = 3000 };
        /// <summary>
        /// Its Tick closes the serial port and reports "NO ANSWER FROM TARGET" through the current
        /// provider.
        /// </summary>
        internal System.Windows.Forms.Timer Timerut = new System.Windows.Forms.Timer { Interval = 3000 };
        // Risposte ricevute dalla seriale
        internal string DebugStr = "";

        internal ListView lstTargets = new ListView { Dock = DockStyle.Fill, MultiSelect = false, HideSelection = false, LargeImageList = new ImageList { ImageSize = new Size(48, 48) } };
        internal ComboBox cmbConnection = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        internal TextBox txtIp = new TextBox();
        internal ComboBox cmbInterface = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
        /// <summary>
        /// The COM number passed to TrasfRS232.Connect, limited to 1 through 255.
        /// </summary>
        internal NumericUpDown numCom = new NumericUpDown { Minimum = 1, Maximum = 255 };
        internal TextBox txtFile = new TextBox { Width = 200 };
        internal ProgressBar progressBar = new ProgressBar { Width = 200 };
        internal Label lblStatus = new Label { Width = 200 };
        internal TrasfRS232 _rs232;

        public MainForm(string[] Arg)
        {
            Text = "NgProg";
            Size = new Size(640, 480);
            var btnBrowse = new Button { Text = "Browse..." };
            var btnProgram = new Button { Text = "Program" };
            var btnUpdate = new Button { Text = "Update" };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 220, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            panel.Controls.AddRange(new Control[] { new Label { Text = "Connection" }, cmbConnection, new Label { Text = "Board IP" }, txtIp,
                new Label { Text = "Interface" }, cmbInterface, new Label { Text = "COM" }, numCom, new Label { Text = "File" }, txtFile,
                btnBrowse, btnProgram, btnUpdate, progressBar, lblStatus });
            Controls.Add(lstTargets);
            Controls.Add(panel);

            // UpLoad compares the selection with CommDefs.ETH, and any other value takes the
            // serial path.
            cmbConnection.Items.AddRange(new object[] { CommDefs.COM, CommDefs.ETH });
            // Interfacce IPv4 di questa macchina, la prima vuota per nessuna
            cmbInterface.Items.Add(new NetworkInterfaceData());
            // Adds one entry per IPv4 unicast address, so an adapter with two addresses appears
            // twice. Loopback addresses are listed too, and the Ethernet test picks 127.0.0.1.
            foreach (var ni in NetworkInterface.GetAllNetworkInterfaces())
                foreach (var ua in ni.GetIPProperties().UnicastAddresses)
                    if (ua.Address.AddressFamily == AddressFamily.InterNetwork)
                        cmbInterface.Items.Add(new NetworkInterfaceData(ni.NetworkInterfaceType.ToString(), ua.Address.ToString()));
            // Index 0 is the entry built with no arguments, so no particular local interface is
            // chosen until the user picks one.
            cmbInterface.SelectedIndex = 0;

            // The image and the item are added in step, so each item's image index equals its
            // position in the list.
            Settings.Instance.Targets.Load();
            foreach (var tData in Settings.Instance.Targets.Values)
                foreach (var t in tData)
                {
                    lstTargets.LargeImageList.Images.Add(t.Image);
                    lstTargets.Items.Add(new ListViewItem(t.Name, lstTargets.Items.Count) { Tag = t });
                }

            // Il primo argomento seleziona il target per tipo o alias
            var target = (Arg.Length > 0 ? Settings.Instance.Targets.FindTarget(Arg[0]) : null) ?? (TargetData)lstTargets.Items[0].Tag;
            // Tags are compared by reference, so exactly the matching item is selected. The
            // selection handler is not attached yet, so TargetChanged is called explicitly below.
            foreach (ListViewItem item in lstTargets.Items)
                item.Selected = item.Tag == target;
            TargetChanged(target);
            lstTargets.SelectedIndexChanged += (s, e) =>
            {
                // SelectedIndexChanged also fires when an item is deselected, leaving none
                // selected. In that case the current target is kept.
                if (lstTargets.SelectedItems.Count > 0)
                    TargetChanged((TargetData)lstTargets.SelectedItems[0].Tag);
            };

            btnBrowse.Click += (s, e) =>
            {
                using (var dlg = new OpenFileDialog())
                    if (dlg.ShowDialog() == DialogResult.OK)
                        txtFile.Text = dlg.FileName;
            };
            btnProgram.Click += (s, e) => UpLoad(txtFile.Text, this);
            // Builds the updater for the current target's type. The update test shows it opening a
            // DownLoad32, which calls back into UpLoad.
            btnUpdate.Click += (s, e) => new UpdateFw(Settings.Instance.Target.TypeName).StartUpdateServer();
            TimerFirstBoot.Tick += (s, e) =>
            {
                // Nessuna risposta al boot: riprova con un ritorno a capo
                TimerFirstBoot.Stop();
                // Uses the TrasfRS232 created by the latest UpLoad, so this must only fire after a
                // serial upload has started.
                _rs232.StartUpLoadSecond();
            };
            Timerut.Tick += (s, e) =>
            {
                Timerut.Stop();
                // The port is closed before the error is reported, so the provider and the tests
                // see it closed.
                _rs232.RS232.Close();
                _rs232.Provider.ErrorTx(new ErrorTxArgs("NO ANSWER FROM TARGET"));
            };
        }

        private void TargetChanged(TargetData target)
        {
            Settings.Instance.Target = target;
            // ETH when the target uploads over Ethernet, otherwise COM. The user may still change
            // it before programming.
            cmbConnection.SelectedItem = target.UploadWithEth ? CommDefs.ETH : CommDefs.COM;
        }

        /// <summary>
        /// Programma il file nel target selezionato con la connessione scelta; i progressi vanno al provider.
        /// Ritorna true se il trasferimento e' partito.
        /// </summary>
        public bool UpLoad(string fileName, INGTransferDataProvider provider)
        {
            // Captured once, so the worker thread uses this target's flash address even if the
            // selection changes during the transfer.
            var target = Settings.Instance.Target;
            if ((string)cmbConnection.SelectedItem == CommDefs.ETH)
            {
                var eth = new FrameWcs { Provider = provider };
                eth.InitTx += (s, e) => provider.InitTx(e);
                eth.BlocTxTransfer += (s, e) => provider.BlocTxTransfer(e);
                eth.EndTx += (s, e) => provider.EndTx(e);
                // On failure, "File not found" is reported through the provider and no thread is
                // started.
                if (!eth.UploadFile(fileName))
                {
                    provider.ErrorTx(new ErrorTxArgs("File not found\n" + fileName));
                    return false;
                }
                // The IP and interface are read on the UI thread, because the worker thread must
                // not touch controls.
                var ip = txtIp.Text;
                var interfaceAddress = ((NetworkInterfaceData)cmbInterface.SelectedItem).Address;
                // UpLoad must be called on the UI thread so a context exists here. The catch uses
                // Send to run ErrorTx back on that thread and waits for it.
                var context = SynchronizationContext.Current;
                new Thread(() =>
                {
                    try
                    {
                        eth.Connect(new object[] { ip, true, interfaceAddress });
                        // The file goes to the target's UploadEthAddress. The Ethernet test finds
                        // the data at that offset in the board's flash.
                        eth.StartUpLoad(target.UploadEthAddress);
                    }
                    catch (Exception x)
                    {
                        context.Send(o => provider.ErrorTx(new ErrorTxArgs(x.Message)), null);
                    }
                    finally
                    {
                        // The connection is closed whether the upload finished or threw.
                        eth.Close();
                    }
                }) { IsBackground = true }.Start();
                // True only means the thread was started. Success or failure arrives later through
                // the provider; for an unreachable board, ErrorTx is called after this returns
                // true.
                return true;
            }

            // A new TrasfRS232 is created on each call and replaces the one the timer handlers and
            // Stub.Until read. It receives this form, which exposes the timers and DebugStr.
            _rs232 = new TrasfRS232(this) { Provider = provider };
            _rs232.InitTx += (s, e) => provider.InitTx(e);
            _rs232.BlocTxTransfer += (s, e) => provider.BlocTxTransfer(e);
            _rs232.EndTx += (s, e) => provider.EndTx(e);
            _rs232.ErrorTx += (s, e) => provider.ErrorTx(e);
            // The file is loaded before the port is opened. If either step fails, false is
            // returned and StartUpLoad is never called.
            if (!_rs232.UpLoad(fileName))
                return false;
            if (!_rs232.Connect(new object[] { target.TargetType, (int)numCom.Value }))
                return false;
            _rs232.StartUpLoad();
            return true;
        }

        public int ShowMessage(string msg, int buttons, int image)
        {
            return (int)MessageBox.Show(msg, Text, (MessageBoxButtons)buttons, (MessageBoxIcon)image);
        }

        public void InitTx(InitTxArgs args)
        {
            progressBar.Value = 0;
            lblStatus.Text = "Programming...";
        }

        public void BlocTxTransfer(BlocTxTransferArgs args)
        {
            progressBar.Maximum = args.TotalBlock;
            progressBar.Value = args.ActualBlock;
        }

        public void EndTx(InitTxArgs args)
        {
            lblStatus.Text = "Programming done";
        }

        public void ErrorTx(ErrorTxArgs args)
        {
            // The error text replaces the status, for example "NO ANSWER FROM TARGET". The tests
            // wait on these label texts.
            lblStatus.Text = args.Error;
        }
    }
}
