namespace NgProg
{
    /// <summary>
    /// Tipi di connessioni al target supportate
    /// </summary>
    public class CommDefs
    {
        public const string COM = "COM";
        public const string ETH = "ETH";
    }
}
