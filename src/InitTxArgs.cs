using System;

namespace NgProg
{
    /// <summary>
    /// Classe che definisce i dati dell'evento
    /// di inizio trasferimento
    /// </summary>
    public class InitTxArgs : EventArgs
    {
        /// <summary>
        /// Carries the time at which a transfer started or ended.
        /// </summary>
        private DateTime m_Time;

        public InitTxArgs(DateTime Times)
        {
            m_Time = Times;
        }

        /// <summary>
        /// Ritorna il tempo di inizio trasferimento
        /// </summary>
        public DateTime TimeStart
        {
            get { return m_Time; }
        }
    }
}
