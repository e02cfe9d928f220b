namespace NgProg {
    public interface INGTransferDataProvider {
        int ShowMessage(string msg, int buttons, int image);
        void InitTx(InitTxArgs args);
        void BlocTxTransfer(BlocTxTransferArgs args);
        /// <summary>
        /// Takes the same InitTxArgs type that InitTx receives, not a separate end-of-transfer
        /// type.
        /// </summary>
        void EndTx(InitTxArgs args);
        void ErrorTx(ErrorTxArgs args);
    }
}
