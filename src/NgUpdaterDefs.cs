namespace NgProg
{
    /// <summary>
    /// Flash block sizes: 0x200 is 512 bytes and 0x10000 is 65536 bytes.
    /// </summary>
    public class NgUpdaterDefs
    {
        // scrittura a flash di 512 byte per volta
        public const int UFLASH = 0x200;

        public const int UFLASH_NGMEVO = 0x10000;
    }
}
