using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;

namespace NgProg
{
    /// <summary>
    /// Ethernet transport that writes and reads board flash over a TCP socket with fixed 8-byte
    /// command headers.
    /// </summary>
    public class FrameWcs : NGTransferData
    {
        // Is set in contructor
        private SynchronizationContext mContext = null;
        /// <summary>
        /// Largest payload in one frame; BuffOut holds this plus room for the 8-byte header.
        /// </summary>
        private const int MAXLENDATI = 1024;

        // Buffer di lettura di comando e dati 
        private byte[] BuffOut;

        // Socket per comunicazione TCP
        private Socket Ng35Connect = null;

        // Struttura interna dei parametri
        private SystemNg StruParNg;

        // CODICE COMANDI
        private const int IDREADCHARMEMORY = 17;  // Lettura Char da Memoria
        private const int IDREADINTMEMORY = 19;   // Lettura Integer da Memoria
        /// <summary>
        /// Command codes are sent as the first header byte, so each must fit in a byte.
        /// </summary>
        private const int IDREADINT32MEMORY = 3; // Lettura Integer32 da Memoria
        private const int IDWRITECHARMEMORY = 16; // Scrittura Char da Memoria
        private const int IDWRITEINTMEMORY = 18;  // Scrittura Integer Memoria
        private const int IDWRITEMEMORY = 2; // Scrittura Memoria
        private const int IDCALLIFS = 4; // Chiama Piastra Esterna IFS
        private const int IDWRITEFLASH = 5; // Java Writes FLASH
        private const int IDOPENDEVICEFLASH = 6; // Inizio scrittura Flash
        private const int IDCLOSEDEVICEFLASH = 7; // Chiudi la Flash
        private const int IDREADFLASH = 8; // Lettura dati in Flash
        // RISPOSTE
        private const int INTPC296ERRORWRITEFLASH = 2;    // Errora Write Flash
        private const int INTPC296ERROROWERFLOWFLASH = 3; // Overflow End Flash
        private const int INTPC296ERRORALLOCFLASH = 4;    // Errore Allocazione Flash
        private const int INTPC296ERRORSTARTADDRESS = 71; // Start Address Error
        private const int INTPC296ERRORALLOC1FLASH = 75;  // Errore Allocazione Flash 1
        private const int INTPC296ERRORCONDFLASH = 76;    // Errore Condivisioni Flash
        private const int IDAUTOSTARTPGM = 100;  // Parte il programma resodente
        /// <summary>
        /// Block size used for both upload and download frames, and the default start address for
        /// targets; 0x200 is 512 bytes.
        /// </summary>
        internal const int ADDR_FLASH = 0x200;

        #region Eventi
        // Delegati di inizio trasferimento
        public event EventHandler<InitTxArgs> InitTx;
        // Delegato di blocco trasferimento
        public event EventHandler<BlocTxTransferArgs> BlocTxTransfer;
        // Delegati di fine trasferimento
        public event EventHandler<InitTxArgs> EndTx;
        #endregion

        /// <summary>
        /// The context is captured here, so the object must be built on the UI thread if progress
        /// events are to be marshalled to it.
        /// </summary>
        public FrameWcs() : base()
        {
            // Built on a thread without a context, the events run on the transferring thread.
            this.mContext = SynchronizationContext.Current ?? new SynchronizationContext();
            InitializeInternalResource();
        }

        #region Funzioni di alto livello per programmazione
        /// <summary>
        /// Alloca il buffer interno
        /// </summary>
        private void InitializeInternalResource()
        {
            // One shared buffer for every outgoing frame, so calls on one instance must not
            // overlap.
            this.BuffOut = new byte[MAXLENDATI + 20];
        }

        /// <summary>
        /// Verifica che il file esista e lo memorizza
        /// per il trasferimento
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public override bool UploadFile(string filename)
        {
            // Only the path is kept; the file is read later, when the upload starts.
            if (!File.Exists(filename))
                return false;
            _filename = filename;
            return true;
        }

        private string _filename = "";

        /// <summary>
        /// Trasmette il file in flash via ethernet
        /// </summary>
        /// <returns></returns>
        public override bool StartUpLoad(int startAddr)
        {         
            // INIZIO SCRITTURA FLASH //
            OpenDeviceFlashEth(startAddr);
            // INVIA FILE ALLA ETHERNET FALSH
            var DataSet = File.ReadAllBytes(this._filename);
            // One 512-byte block is reused for every frame, so a short last block still carries
            // bytes from the block before it.
            var KBytes = new byte[ADDR_FLASH];

            var Punt = 0;
            var End = false;

            // Every pass sends a full 512-byte frame. For a 1300-byte file, blocks start at 0, 512
            // and 1024, and the last one copies the remaining 276 bytes.
            do
            {
                // Write 0x200 byte
                // ----------------

                if ((DataSet.Length - Punt) >= ADDR_FLASH)
                {
                    Array.Copy(DataSet, Punt, KBytes, 0, ADDR_FLASH);
                    Punt += ADDR_FLASH;
                }
                else // Se il file non è divisibile per 0x200 copia i byte rimanenti
                {
                    // Punt is not advanced here. A file whose length is an exact multiple of 512
                    // ends with a pass that copies zero bytes but still sends a frame.
                    Array.Copy(DataSet, Punt, KBytes, 0, DataSet.Length - Punt);
                    End = true;
                }

                WriteFlashEth(ADDR_FLASH, KBytes);

                if (BlocTxTransfer != null)
                {
                    // Send blocks until the handler has run on the captured context, so the UI
                    // shows each block before the next frame goes out.
                    mContext.Send(delegate
                    {
                        BlocTxTransfer(this, new BlocTxTransferArgs(DataSet.Length, Punt));
                    }, null);

                }

            } while (!End);

            // A final event reports total equal to done, so the progress display reaches its end.
            if (BlocTxTransfer != null)
            {
                mContext.Send(delegate
                {
                    BlocTxTransfer(this, new BlocTxTransferArgs(DataSet.Length, DataSet.Length));
                }, null);

            }

            // Close reads the board's status byte, so any flash error shows up here before the
            // autostart command is sent.
            CloseDeviceFlashEth();
            AutostartPgm(0);
            if (EndTx != null)
            {
                mContext.Send(delegate
                {
                    EndTx(this, new InitTxArgs(DateTime.Now));
                }, null);
            }

            return true;
        }

        /// <summary>
        /// Scarica un data set da Flash
        /// </summary>
        /// <param name="startAddr"></param>
        /// <param name="dim"></param>
        /// <returns></returns>
        public override byte[] StartDownLoad(int startAddr, int dim)
        {
            // Reads dim bytes from startAddr in blocks of 512, shortening the length of the last
            // request.
            int Addr = startAddr;
            int AddrStopped = startAddr + dim;
            var Ricezione = new List<byte>();
            var AddrTr = ADDR_FLASH;
            var End = false;
            var UltimoBlocco = false;

            while (!End)
            {
                // On an overshoot the length of the request is pulled back by the excess. With
                // start 0 and dim 700, the second request covers 512 to 700, 188 bytes long.
                if (Addr + AddrTr >= AddrStopped)
                {
                    AddrTr -= Addr + AddrTr - AddrStopped;
                    UltimoBlocco = true;
                }

                var DatiJavaPc = ReadFlashMemory(Addr, AddrTr);
                Ricezione.AddRange(DatiJavaPc);

                if (BlocTxTransfer != null)
                {
                    // This event is raised on the calling thread, unlike during upload, and it
                    // reports the same count as both total and done.
                    BlocTxTransfer(this, new BlocTxTransferArgs(Ricezione.Count, Ricezione.Count));
                }

                Addr += AddrTr;
                if (UltimoBlocco)
                {
                    End = true;
                }
                // Yields the rest of the time slice between requests.
                Thread.Sleep(0);
            }
            return Ricezione.ToArray();
        }
        #endregion

        #region Funzioni di alto livello per la connessione

        /// <summary>
        /// Expects pars[0] as the IP, pars[1] as a value convertible to bool for the sync flag, and
        /// pars[2] as the local interface address. A short array or a null element gives false.
        /// </summary>
        public override bool Connect(object[] pars)
        {
            if (pars == null)
                return false;

            string ip = "";
            bool sync = false;
            string interfaceAddress = "";

            bool bOk = true;
            try
            {
                ip = pars[0].ToString();
                sync = Convert.ToBoolean(pars[1]);
                interfaceAddress = pars[2].ToString();
            }
            catch
            {
                bOk = false;
            }

            if (!bOk)
                return false;

            // Socket errors from this call come back as exceptions, not as a false result.
            this.Connect(ip, sync, interfaceAddress);
            return true;
        }

        /// <summary>
        /// Inizializza la connessione con il sistema di programmazione
        /// </summary>
        /// <param name="Ip"></param>
        /// <param name="sync"></param>
        /// <param name="interfaceAddress"></param>
        private void Connect(string Ip, bool sync, string interfaceAddress)
        {
            StruParNg.TypeEthernet.IpAddr = Ip;
            // Receive timeout in milliseconds; the board's TCP port is fixed at 6000.
            StruParNg.TypeEthernet.TimeOutRisp = 10000;
            StruParNg.TypeEthernet.IpPort = 6000;
            this.ConnectEth(interfaceAddress);

            if (InitTx != null)
            {
                // With sync set, the start event is raised through the captured context; otherwise
                // it runs on the calling thread.
                if (sync)
                {
                    mContext.Send(delegate
                    {
                        InitTx(this, new InitTxArgs(DateTime.Now));
                    }, null);

                }
                else
                {
                    InitTx(this, new InitTxArgs(DateTime.Now));
                }
            }
        }

        /// <summary>
        /// Chiusura trasferimento
        /// </summary>
        public void Close()
        {
            // Throws if called before Connect, because the socket is created there.
            this.Ng35Connect.Close();
        }
        #endregion
        #region Funzioni di basso livello per la connesione
        /// <summary>
        /// Apre tasferimento protocollo Ethernet
        /// </summary>
        private void ConnectEth(string interfaceAddress)
        {
            try
            {
                Ng35Connect = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // ReuseAddress lets the local bind below reuse a port that is still held from an
                // earlier connection.
                Ng35Connect.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(StruParNg.TypeEthernet.IpAddr), StruParNg.TypeEthernet.IpPort);

                // Se ho definto una interfaccia prima di connettermi devo fare una Bind
                // sull'interfaccia di output
                if (!string.IsNullOrEmpty(interfaceAddress))
                {
                    try
                    {
                        IPEndPoint ie = new IPEndPoint(IPAddress.Parse(interfaceAddress), StruParNg.TypeEthernet.IpPort);
                        Ng35Connect.Bind(ie);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(e.Message);
                    }
                }

                // Set before connecting, so that every later Receive waits at most 10 s.
                Ng35Connect.ReceiveTimeout = StruParNg.TypeEthernet.TimeOutRisp;
                Ng35Connect.Connect(remoteEP);

            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Scrive dati da Ethernet
        /// </summary>
        /// <param name="Ndati"></param>
        /// <param name="BufferOut"></param>
        private void EthPut(int Ndati, byte[] BufferOut)
        {
            try
            {
                // Sends only the first Ndati bytes of the shared buffer.
                Ng35Connect.Send(BufferOut, Ndati, SocketFlags.None);
            }
            catch (SocketException e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Legge dati da Ethernet
        /// </summary>
        /// <param name="LenDati"></param>
        /// <returns></returns>
        private byte[] EthRead(int LenDati)
        {
            var Risposta = new byte[LenDati];
            try
            {
                // Receives until LenDati bytes have come; if the board closes first, the array is
                // cut to what came.
                int Letti = 0, Ricevuti;
                while (Letti < LenDati && (Ricevuti = Ng35Connect.Receive(Risposta, Letti, LenDati - Letti, SocketFlags.None)) > 0)
                    Letti += Ricevuti;
                Array.Resize(ref Risposta, Letti);
                return Risposta;
            }
            catch (SocketException x)
            {
                throw new Exception(x.Message);
            }
        }
        #endregion

        #region Funzioni di basso livello per la scrittura in flash
        /// <summary>
        /// Inizializza scrittura in flash evo
        /// </summary>
        /// <param name="Addr"></param>
        public void OpenDeviceFlashEth(int Addr)
        {
            try
            {
                BuffOut[0] = IDOPENDEVICEFLASH; // Comando
                BuffOut[1] = 0x00; // Riservato
                BuffOut[2] = 0; // Numero Task
                BuffOut[3] = 0; // Non usato
                BuffOut[4] = (byte)(Addr);
                BuffOut[5] = (byte)(Addr >> 8);
                BuffOut[6] = (byte)(Addr >> 16);
                BuffOut[7] = (byte)(Addr >> 24);

                // No reply is read here. Errors from the open only show up in the reply to the
                // first write or to the close.
                EthPut(8, BuffOut);
            }
            catch (SocketException x)
            {
                throw new Exception(x.Message);
            }
        }

        /// <summary>
        /// Termina la scrittuta in flash con l'avvio di un programma
        /// </summary>
        /// <param name="Addr"></param>
        public void AutostartPgm(int Addr)
        {
            try
            {
                BuffOut[0] = IDAUTOSTARTPGM; // Comando
                BuffOut[1] = 0x00; // Riservato
                BuffOut[2] = 0; // Numero Task
                BuffOut[3] = 0; // Non usato
                BuffOut[4] = (byte)(Addr);
                BuffOut[5] = (byte)(Addr >> 8);
                BuffOut[6] = (byte)(Addr >> 16);
                BuffOut[7] = (byte)(Addr >> 24);

                EthPut(8, BuffOut);
            }
            catch (SocketException x)
            {
                throw new Exception(x.Message);
            }

        }

        public void CloseDeviceFlashEth()
        {
            try
            {
                BuffOut[0] = IDCLOSEDEVICEFLASH; // Comando
                BuffOut[1] = 0x00; // Riservato
                BuffOut[2] = 0; // Numero Task
                BuffOut[3] = 0; // Non usato
                BuffOut[4] = 0;
                BuffOut[5] = 0;
                BuffOut[6] = 0;
                BuffOut[7] = 0;

                EthPut(8, BuffOut);

                // Reply is a single status byte: zero means success, known codes throw, and any
                // other value is accepted.
                var Risposta = EthRead(1);
                if (Risposta.Length == 0)
                    throw new Exception("ERROR CLOSE DEVICE FLASH");

                switch (Risposta[0])
                {
                    case 0:
                        break;
                    case (INTPC296ERRORWRITEFLASH):
                        throw new Exception("ERROR WRITE FLASH");
                    case (INTPC296ERROROWERFLOWFLASH):
                        throw new Exception("ERROR OVERFLOW FLASH");
                    case (INTPC296ERRORALLOCFLASH):
                    case (INTPC296ERRORALLOC1FLASH):
                        throw new Exception("ERROR ALLOCATION FLASH");
                    case (INTPC296ERRORCONDFLASH):
                        throw new Exception("ERROR MULTICONDIVISION FLASH");
                }
            }
            catch (SocketException x)
            {
                throw new Exception(x.Message);
            }
        }

        /// <summary>
        /// Scrive parteda flash con Ethernet
        /// </summary>
        /// <param name="LenData"></param>
        /// <param name="BuffTx"></param>
        private void WriteFlashEth(int LenData, byte[] BuffTx)
        {
            // Checks LenData only; BuffTx must also hold at least LenData bytes.
            if (LenData > MAXLENDATI)
                throw new Exception("MAX LEN DATA");

            try
            {
                BuffOut[0] = IDWRITEFLASH; // Comando
                BuffOut[1] = 0x00; // Riservato
                BuffOut[2] = (byte)(LenData * 4);
                BuffOut[3] = (byte)(LenData >> 8);
                BuffOut[4] = 0;
                BuffOut[5] = 0;
                BuffOut[6] = 0;
                BuffOut[7] = 0;

                for (var i = 0; i < LenData; i++)
                {
                    // The payload starts right after the 8-byte header.
                    BuffOut[8 + i] = BuffTx[i];
                }

                EthPut(8 + LenData, BuffOut);

                var Risposta = EthRead(1);
                if (Risposta.Length == 0)
                    throw new Exception("ERROR CLOSE DEVICE FLASH");

                switch (Risposta[0])
                {
                    case 0:
                        break;
                    case (INTPC296ERRORWRITEFLASH):
                        throw new Exception("ERROR WRITE FLASH");
                    case (INTPC296ERROROWERFLOWFLASH):
                        throw new Exception("ERROR OVERFLOW FLASH");
                    case (INTPC296ERRORCONDFLASH):
                        throw new Exception("ERROR MULTICONDIVISION FLASH");
                    case (INTPC296ERRORSTARTADDRESS):
                        throw new Exception("ERROR START ADDRESS");
                    case (INTPC296ERRORALLOCFLASH):
                    case (INTPC296ERRORALLOC1FLASH):
                        throw new Exception("ERROR ALLOCATION FLASH");
                }
            }
            catch (SocketException x)
            {
                throw new Exception(x.Message);
            }
        }

        /// <summary>
        /// Legge parte da flash
        /// </summary>
        /// <param name="Addr"></param>
        /// <param name="LenData"></param>
        /// <returns></returns>
        private byte[] ReadFlashMemory(int Addr, int LenData)
        {
            var TFlash = new List<byte>();
            if (LenData > MAXLENDATI)
                throw new Exception("MAX LEN DATA");

            try
            {

                BuffOut[0] = IDREADFLASH; // Comando
                BuffOut[1] = 0x00; // Riservato
                BuffOut[2] = (byte)(LenData);
                BuffOut[3] = (byte)(LenData >> 8);

                BuffOut[4] = (byte)(Addr);
                BuffOut[5] = (byte)(Addr >> 8);
                BuffOut[6] = (byte)(Addr >> 16);
                BuffOut[7] = (byte)(Addr >> 24);

                EthPut(8, BuffOut);

                byte[] BuffRx = EthRead(LenData);

                // A connection closed before LenData bytes gives a shorter array.
                if (BuffRx.Length < LenData)
                    throw new Exception("ERROR READ FLASH");

                for (var j = 0; j < BuffRx.Length; j++)
                    TFlash.Add(BuffRx[j]);
            }
            catch (SocketException x)
            {
                throw new Exception(x.Message);
            }
            return TFlash.ToArray();
        }
        #endregion

        #region Struttura interna della connessione Ng35
        /// <summary>
        /// Tipo per la struttura interna di Ng35
        /// </summary>
        private struct EthType
        {
            /// <summary>
            /// Set by Connect before the socket is created.
            /// </summary>
            public string IpAddr;          // Indirizzo Ip
            public int IpPort;        // Porta di connessione
            public int TimeOutRisp;   // TimeOut di risposta
        }

        /// <summary>
        /// Struttura interna di Ng35
        /// </summary>
        private struct SystemNg
        {
            public EthType TypeEthernet; // Parametri Ethernet
        }
        #endregion
    }
}
