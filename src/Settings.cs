/*
 * Holds the program-wide settings as a single instance created when the type is initialized.
 * Building it records the startup folder, deletes any earlier NgProg.log there, and creates an
 * empty TargetManager that is loaded only when its Load is called. The logging methods check
 * TransfLogEnabled first; while it returns false, they return without touching any file.
 */
using System;
using System.IO;

namespace NgProg
{
    /// <summary>
    /// Gestisce i settings del programma
    /// </summary>
    public sealed class Settings
    {
        #region Singleton Implementation
        private Settings()
        {
            Init();
        }

        /// <summary>
        /// Built during type initialization, so Instance never returns null and Init runs exactly
        /// once.
        /// </summary>
        private static Settings _instance = new Settings();


        public static Settings Instance 
        {
            get 
            { 
                return _instance;
            }
        }

        #endregion


        private TargetManager _targets;

        public string _transfLogFile = "";
        public string _logFile = "";

        private string _appPath = string.Empty;        

        /// <summary>
        /// _appPath must be set before InitLog, which combines it into the log file path.
        /// </summary>
        private void Init()
        {
            _appPath = System.Windows.Forms.Application.StartupPath;

            InitLog();

            _targets = new TargetManager();
        }

        public string AppPath
        {
            get 
            { 
                return _appPath;
            }
        }

        public TargetManager Targets
        {
            get
            {
                return _targets;
            }
        }

        public string TargetsImagesPath
        {
            get
            {
                return _appPath + Path.DirectorySeparatorChar + "Images";
            }
        }

        /// <summary>
        /// Specifica quale target è stato selezionato
        /// </summary>
        public TargetData Target { get; set; }


        /// <summary>
        /// Hard-wired to false, so InitLogTransf, LogTransf and both Log overloads return before
        /// doing any file work.
        /// </summary>
        public bool TransfLogEnabled
        {
            get { return false; }
        }

        public void InitLogTransf()
        {
            if (!TransfLogEnabled)
                return;

            _transfLogFile = Path.Combine(AppPath, "NgProgTransf.log");
            // A failed delete is ignored, and the earlier file stays in place.
            try
            {               
                if (File.Exists(_transfLogFile))
                {
                    File.Delete(_transfLogFile);
                }
            }
            catch
            {
            }
        }

        public void LogTransf(string msg)
        {
            if (!TransfLogEnabled)
                return;

            // The finally closes the writer even if writing throws; the exception still reaches
            // the caller.
            StreamWriter w = null;
            try
            {
                w = File.AppendText(_transfLogFile);

                w.WriteLine(msg);
                w.Flush();
            }
            finally
            {
                if (w != null)
                    w.Close();
            }
        }

        public void InitLog()
        {
            _logFile = Path.Combine(AppPath, "NgProg.log");
            // A failed delete is swallowed so that startup goes on; the old log then stays in
            // place.
            try
            {                
                if (File.Exists(_logFile))
                {
                    File.Delete(_logFile);
                }
            }
            catch
            {
            }
        }

        public void Log(string msg)
        {
            // Same as logging with no exception, which writes only the message.
            Log(msg, null);
        }

        public void Log(string msg, Exception e)
        {
            if (!TransfLogEnabled)
                return;

            StreamWriter w = null;
            try
            {
                w = File.AppendText(_transfLogFile);
                
                // With an exception, its stack trace follows the message on a new line; the
                // exception's own message is not added here.
                if (e != null)
                    w.WriteLine(msg+"\n"+e.StackTrace);
                else
                    w.WriteLine(msg);

                w.Flush();
            }
            finally
            {
                if (w != null)
                    w.Close();
            }
        }
    }
}
