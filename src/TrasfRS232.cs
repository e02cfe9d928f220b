/*
 * Sends a line-based text file to a target board over a serial port, driven by a step counter held
 * in Ciclo. Connect opens the port and picks one of two DataReceived handlers by hardware type.
 * UpLoad loads the file into MyFile, and StartUpLoad sends an opening byte sequence and arms a
 * form timer. Each handler appends incoming text to Bread and, when an expected prompt such as
 * "NG>", "DownLoad" or "." appears, writes the next file line, advances Ciclo and raises InitTx,
 * BlocTxTransfer, EndTx or ErrorTx through the captured SynchronizationContext. UpLoad must have
 * filled MyFile before the board replies "DownLoad", because the handlers index it by CounterBl.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using DebugNet;

namespace NgProg
{
    class TrasfRS232:NGTransferData
    {
        /// <summary>
        /// Grows when a single event brings more bytes than it holds, and never shrinks.
        /// </summary>
        char[] BuffRead = new char[300];
        /// <summary>
        /// Collects received text until the current step finds its prompt; each step clears it
        /// after a match so the next prompt is searched in fresh text only.
        /// </summary>
        string Bread = "";
        internal SerialPort RS232;
        IList<string> MyFile = new List<string>();
        /// <summary>
        /// Step of the exchange: 1 waits for the first "NG&gt;", 10 waits for "DownLoad", 20 sends
        /// one line per dot, 25 and 27 (NG35 handler only) send UFLASH and LOAD, and 30 sends GO
        /// and closes. No case handles 0, so setting it to 0 makes both handlers ignore further
        /// data.
        /// </summary>
        internal int Ciclo;
        private DateTime Start;
        /// <summary>
        /// Index of the next MyFile line to send; UpLoad resets it to zero.
        /// </summary>
        private int CounterBl = 0;
        /// <summary>
        /// The handlers run on the serial port's thread, so events are raised through Send on this
        /// context; the fallback base SynchronizationContext runs the callback directly on the
        /// calling thread.
        /// </summary>
        private SynchronizationContext mContext;
        private MainForm MyForm;
        private Settings _settings;

        public TrasfRS232(MainForm My)
        {
            MyForm = My;
            mContext = SynchronizationContext.Current ?? new SynchronizationContext();
            _settings= Settings.Instance;
        }

        /// <summary>
        /// Sends a lone carriage return and enables Timerut; the handlers disable Timerut again
        /// once "NG&gt;" arrives in step 1.
        /// </summary>
        public void StartUpLoadSecond()
        {
            RS232.Write("\r");
            MyForm.Timerut.Enabled = true;
        }

        /// <summary>
        /// pars[0] is a type code and pars[1] a COM number, for example {2, 3} opens COM3 with the
        /// NGM13 handler. Any type code other than 2 selects NG35. Returns true only if the port
        /// opened, because OpenComRS232 sets RS232 to null on failure.
        /// </summary>
        public override bool Connect(object[] pars)
        {
            if (pars == null)
                return false;

            Int32 Typ = Convert.ToInt32(pars[0]);
            Int32 Com = Convert.ToInt32(pars[1]);

            if (Typ == 2)
                OpenComRS232(Com, TypeHw.NGM13);
            else
                OpenComRS232(Com, TypeHw.NG35);

            return RS232 != null;
        }
        /// <summary>
        /// The typ argument is not used, and the result is always true.
        /// </summary>
        public override bool StartUpLoad(Int32 typ)
        {
            StartUpLoad();
            return true;
        }
        /// <summary>
        /// Reading from the board is not done by this transfer class; null is returned for any
        /// address and size.
        /// </summary>
        public override byte[] StartDownLoad(Int32 startAddr, int dim)
        {
            return null;
        }

        /// <summary>
        /// Resets the transfer log, sends the opening sequence and enables TimerFirstBoot; the
        /// handler then waits in step 1 for the board's "NG&gt;" prompt.
        /// </summary>
        public void StartUpLoad()
        {
            _settings.InitLogTransf();
            var btrs= new byte[20];
            btrs[0] = 0x04;
            btrs[1] = 0x42;
            btrs[2] = 0x4F;
            btrs[3] = 0x4F;
            btrs[4] = 0x54;
            // Six bytes go out: the five set above plus index 5, which keeps the array's default
            // zero.
            RS232.Write(btrs, 0, 6);
            MyForm.TimerFirstBoot.Enabled = true;
        }

        /// <summary>
        /// Only reads the file into memory and does not transmit anything. It returns false after
        /// showing a message when the file is missing or has no lines. Each line is later sent
        /// unchanged with WriteLine.
        /// </summary>
        public bool UpLoad(string Path)
        {
            if (!File.Exists(Path))
            {
                MessageBox.Show("File not found\n" + Path, "FILE Error!!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            // Clearing the list and the counter lets a second upload start again from the first
            // line.
            MyFile.Clear();
            CounterBl = 0;
            TextReader txt = File.OpenText(Path);
            while (true)
            {
                string line = txt.ReadLine();
                if (line == null)
                    break;
                MyFile.Add(line);
            }
            txt.Close();
            if (MyFile.Count == 0)
            {
                MessageBox.Show("File not correct...\n", "FILE Error!!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }

        public void OpenComRS232(Int32 Com, TypeHw Tipo)
        {
            // 115200 baud, 8 data bits, no parity, one stop bit, with XOn/XOff software flow
            // control and a 2000 ms read timeout.
            RS232 = new SerialPort("COM" + Com.ToString(), 115200, Parity.None, 8, StopBits.One);
            RS232.ReadTimeout = 2000;
            RS232.Handshake = Handshake.XOnXOff;
            // The handler is bound once, when the port opens, so the hardware type cannot change
            // for this port.
            if (Tipo == TypeHw.NGM13)
                RS232.DataReceived += RS232_DataReceivedNgm13;
            else
                RS232.DataReceived += RS232_DataReceived;
            try
            {
                RS232.Open();
                // The step is reset only after Open succeeds, so a new session always starts by
                // waiting for the first prompt.
                Ciclo = 1;
                Bread = "";
            }
            catch (Exception err)
            {
                RS232 = null;
                MessageBox.Show("ERROR FOUND\n" + err.Message, "Error!!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Handler for NGM13. It runs on the serial port's thread, reads every pending byte and
        /// switches on Ciclo. Unlike the NG35 handler, it logs each exchange through Settings and
        /// goes straight from the last line to step 30, with no UFLASH or LOAD step.
        /// </summary>
        private void RS232_DataReceivedNgm13(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            Int32 x;
            int Dim = RS232.BytesToRead;
            if (Dim > BuffRead.Length)
                BuffRead = new char[Dim];

            RS232.Read(BuffRead, 0, Dim);
            for (x = 0; x < Dim; x++)
                Bread += BuffRead[x].ToString();
            switch (Ciclo)
            {
                case 1: //Attesa risposta NG del primo salto nel kernel
                    // At least four characters must be buffered before the last three are
                    // compared. For example, "\r\nNG>" has length 5 and ends in "NG>", so the step
                    // advances.
                    if (Bread.Length > 3)
                    {
                        _settings.LogTransf("R -> "+ Bread);
                        if (Bread.Substring(Bread.Length - 3, 3) == "NG>")
                        {
                            // Both retry timers are stopped so they send nothing more once the
                            // board has answered.
                            Ciclo = 10;
                            MyForm.Timerut.Enabled = false;
                            MyForm.TimerFirstBoot.Enabled = false;
                            Bread = "";
                            if (InitTx != null)
                            {
                                // Send blocks this serial thread until the UI handler has
                                // returned.
                                mContext.Send(o =>
                                {
                                    InitTx(this, new InitTxArgs(DateTime.Now));
                                }, null);
                            }
                            // After this command the board is expected to answer with "DownLoad",
                            // which step 10 waits for.
                            RS232.Write("dl\r");
                        }
                    }
                    break;
                case 10: //Attesa di "DownLoad"
                    if (Bread.Contains("DownLoad"))
                    {
                        Bread = "";
                        // The first two lines are sent together, moving CounterBl from 0 to 2, so
                        // MyFile is expected to hold at least two lines; after this, one line is
                        // sent per dot.
                        Ciclo = 20;
                        Start = DateTime.Now;
                        _settings.LogTransf("W -> " + MyFile[CounterBl]);
                        RS232.WriteLine(MyFile[CounterBl++]);
                        _settings.LogTransf("W -> " + MyFile[CounterBl]);
                        RS232.WriteLine(MyFile[CounterBl++]);
                    }
                    break;
                case 20: //Attesa del punto dall'indirizzo dos
                    // A single line is sent for each event whose buffered text contains a dot,
                    // after which Bread is cleared.
                    if (Bread.Contains("."))
                    {
                        _settings.LogTransf("R -> " + Bread);
                        Bread = "";
                        _settings.LogTransf("W -> " + MyFile[CounterBl]);
                        RS232.WriteLine(MyFile[CounterBl++]);
                        if (BlocTxTransfer != null)
                        {
                            mContext.Send(o =>
                            {
                                // Reports the total and sent counts; with 100 lines, after the
                                // first dot the values are (100, 3).
                                BlocTxTransfer(this, new BlocTxTransferArgs(MyFile.Count, CounterBl));
                            }, null);
                        }
                        // Once the last line has gone, the handler waits for the board's final
                        // prompt.
                        if (CounterBl == MyFile.Count)
                        {
                            Ciclo = 30;
                            Bread = "";
                        }
                    }
                    break;
                case 30: //Attesa risposta NG
                    if (Bread.Length > 3)
                    {
                        _settings.LogTransf("R -> " + Bread);
                        if (Bread.Substring(Bread.Length - 3, 3) == "NG>")
                        {
                            if (EndTx != null)
                            {
                                mContext.Send(o =>
                                {
                                    EndTx(this, new InitTxArgs(DateTime.Now));
                                }, null);
                            }
                            // The 200 ms pause lets GO leave the port before Close. Ciclo stays at
                            // 30 after closing.
                            _settings.LogTransf("W -> GO\r");
                            RS232.WriteLine("GO\r");
                            Thread.Sleep(200);
                            RS232.Close();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Handler for NG35. It follows the same steps as the NGM13 handler and also copies raw
        /// text into MyForm.DebugStr. It reports "Invalid download" through ErrorTx, and after the
        /// last line it sends UFLASH, then LOAD, then GO, each only after a fresh "NG&gt;" prompt.
        /// </summary>
        private void RS232_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            Int32 x;
            int Dim = RS232.BytesToRead;
            if (Dim > BuffRead.Length)
                BuffRead = new char[Dim];

            RS232.Read(BuffRead, 0, Dim);
            for (x = 0; x < Dim; x++)
                Bread += BuffRead[x].ToString();
            MyForm.DebugStr += new string(BuffRead, 0, Dim);
            switch (Ciclo)
            {
                case 1: //Attesa risposta NG del primo salto nel kernel
                    if (Bread.Length > 3)
                    {
                        if (Bread.Substring(Bread.Length - 3, 3) == "NG>")
                        {
                            Ciclo = 10;
                            MyForm.Timerut.Enabled = false;
                            MyForm.TimerFirstBoot.Enabled = false;
                            Bread = "";
                            if (InitTx != null)
                            {
                                mContext.Send(o =>
                                {
                                    InitTx(this, new InitTxArgs(DateTime.Now));
                                }, null);
                            }
                            RS232.Write("dl\r");
                        }
                    }
                    break;
                case 10: //Attesa di "DownLoad"
                    if (Bread.Contains("DownLoad"))
                    {
                        Bread = "";
                        Ciclo = 20;
                        Start = DateTime.Now;
                        RS232.WriteLine(MyFile[CounterBl++]);
                        RS232.WriteLine(MyFile[CounterBl++]);
                    }
                    break;
                case 20: //Attesa del punto dall'indirizzo dos
                    if (Bread.Contains("Invalid download"))
                    {
                        if (ErrorTx != null)
                            mContext.Send(o =>
                            {
                                ErrorTx(this, new ErrorTxArgs("Invalid Download Address"));
                            }, null);

                        // Step 0 matches no case, so later data is ignored until the port is
                        // reopened.
                        Ciclo = 0;
                    }
                    if (Bread.Contains("."))
                    {
                        Bread = "";
                        RS232.WriteLine(MyFile[CounterBl++]);
                        if (BlocTxTransfer != null)
                        {
                            mContext.Send(o =>
                            {
                                BlocTxTransfer(this, new BlocTxTransferArgs(MyFile.Count, CounterBl));
                            }, null);
                        }
                        if (CounterBl == MyFile.Count)
                        {
                            Ciclo = 25;
                            Bread = "";
                        }
                    }
                    break;
                case 25: //Attesa risposta NG
                    if (Bread.Length > 3)
                    {
                        if (Bread.Substring(Bread.Length - 3, 3) == "NG>")
                        {
                            RS232.Write("UFLASH\r");
                            Ciclo = 27;
                            Bread = "";
                        }
                    }
                    break;
                case 27: //Attesa risposta NG
                    if (Bread.Length > 3)
                    {
                        if (Bread.Substring(Bread.Length - 3, 3) == "NG>")
                        {
                            RS232.Write("LOAD\r");
                            Ciclo = 30;
                            Bread = "";
                        }
                    }
                    break;
                case 30: //Attesa risposta NG
                    if (Bread.Length > 3)
                    {
                        if (Bread.Substring(Bread.Length - 3, 3) == "NG>")
                        {
                            if (EndTx != null)
                            {
                                mContext.Send(o =>
                                {
                                    EndTx(this, new InitTxArgs(DateTime.Now));
                                }, null);
                            }
                            Bread = "";
                            RS232.WriteLine("GO\r");
                            Thread.Sleep(200);
                            RS232.Close();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Only NGM13 binds the logging handler. Connect's type code 2 is mapped to NGM13
        /// independently of these numeric values.
        /// </summary>
        public enum TypeHw
        {
            NG35 = 0,
            NGM13 = 1
        }
        /// <summary>
        /// All four events are raised from the serial thread through mContext.Send; EndTx reuses
        /// InitTxArgs to carry the end time.
        /// </summary>
        public event EventHandler<InitTxArgs> InitTx;
        public event EventHandler<BlocTxTransferArgs> BlocTxTransfer;
        public event EventHandler<InitTxArgs> EndTx;
        public event EventHandler<ErrorTxArgs> ErrorTx;

    }
}
