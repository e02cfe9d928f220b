/*
 * String constants naming the supported targets; the value of PEC70 is "NG29", not its own name.
 */
namespace NgProg
{
    /// <summary>
    /// Elenco dei target supportati
    /// </summary>
    public class TargetDefs
    {
        public const string NG35 = "NG35";
        public const string NGM13 = "NGM13";
        public const string NGMEVO = "NGM-EVO";
        public const string NGQ = "NGQ";
        public const string PEC70 = "NG29";
        public const string NGWARP = "NGWARP";
    }
}
