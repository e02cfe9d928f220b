/*
 * Event data carrying a single error message, set at construction and read-only.
 */
using System;

namespace NgProg
{
    public class ErrorTxArgs : EventArgs
    {
        private string m_Error;

        public ErrorTxArgs(string Error)
        {
            m_Error = Error;
        }

        public string Error
        {
            get { return m_Error; }
        }
    }
}
