using System;

namespace NgProg
{
    /// <summary>
    /// Base transfer class. Every operation throws NotSupportedException, so a subclass must
    /// override each one it supports.
    /// </summary>
    public class NGTransferData
    {
        public NGTransferData()
        {
        }

        /// <summary>
        /// The host-side callbacks of this transfer.
        /// </summary>
        public INGTransferDataProvider Provider { get; set; }

        /// <summary>
        /// Apre la connessione con il target
        /// </summary>
        /// <param name="pars"></param>
        /// <returns></returns>
        public virtual bool Connect(object[] pars)
        {
            // Returns false on bad parameters; a subclass may throw on connection errors.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Prepara il file da trasferire
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public virtual bool UploadFile(string filename)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Trasmette il file al target
        /// </summary>
        /// <returns></returns>
        public virtual bool StartUpLoad(int startAddress)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Scarica un data set
        /// </summary>
        /// <param name="startAddr"></param>
        /// <param name="dim"></param>
        /// <returns></returns>
        public virtual byte[] StartDownLoad(int startAddr, int dim)
        {
            throw new NotSupportedException();
        }


    }
}
