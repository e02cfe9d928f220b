using System;

namespace NgProg
{
    /// <summary>
    /// Classe che definisce i dati dell'evento
    /// di blocco trasferimento
    /// </summary>
    public class BlocTxTransferArgs : EventArgs
    {
        /// <summary>
        /// The upload passes byte counts, not block counts, so the two values only make sense as a
        /// ratio.
        /// </summary>
        private int m_Total;
        private int m_Actual;

        /// <summary>
        /// Upload sends the file length and the bytes sent so far; download sends the received
        /// count as both values.
        /// </summary>
        public BlocTxTransferArgs(int TotalBlocs, int ActualBlocs)
        {
            m_Total = TotalBlocs;
            m_Actual = ActualBlocs;
        }

        /// <summary>
        /// Conta i blocchi di dati in trasferimento
        /// </summary>
        public int TotalBlock
        {
            get { return m_Total; }
        }

        /// <summary>
        /// Conta i blocchi di dati trasferiti
        /// </summary>
        public int ActualBlock
        {
            get { return m_Actual; }
        }
    }

}
