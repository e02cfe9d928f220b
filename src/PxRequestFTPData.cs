using System.Configuration;

namespace NgProg
{
    /// <summary>
    /// Questa classe fornisce un bridge tra il server di download firmware
    /// e il NgProg
    /// </summary>
    public class PxRequestFTPData
    {
        public PxRequestFTPData()
        {
        }
        #region Properties

        /// <summary>
        /// Indirizzo del server FTP
        /// </summary>
        public string FtpServerIP { get; set; }

        /// <summary>
        /// ID
        /// </summary>
        public string FtpUserID { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string FtpPassword { get; set; }

        /// <summary>
        /// Errore
        /// </summary>
        public string ErrorMessage { get; private set; }

        #endregion

        /// <summary>
        /// Imposta le credenziali e l'indirizzo del server FTP dove andare a caricare i file di aggiornamento
        /// </summary>
        /// <returns> True se ci sono i dati, false altrimenti</returns>
        public bool RequestConnectionData()
        {
            //lettura dati server ftp
            FtpServerIP = ConfigurationManager.AppSettings["FtpServerIP"];
            FtpUserID = ConfigurationManager.AppSettings["FtpUserID"];
            FtpPassword = ConfigurationManager.AppSettings["FtpPassword"];
            return !string.IsNullOrEmpty(FtpServerIP);
        }

        /// <summary>
        /// Only clears ErrorMessage and returns true; no shown code calls it.
        /// </summary>
        private bool TestIpServer()
        {
            ErrorMessage = string.Empty;

            return true;
        }
    }
}
