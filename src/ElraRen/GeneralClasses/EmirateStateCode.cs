/*
 * Gives each of the seven emirates a three-letter code as const strings, which compile into
 * callers, so changed values need dependents rebuilt.
 */
namespace ElraRen.GeneralClasses
{
    public static class EmirateStateCode
    {
        public const string Dubai = "DXB";
        public const string Sharjah = "SHJ";
        public const string AbuDhabi = "AUH";
        public const string Ajman = "AJM";
        public const string UmmAlQuwain = "UAQ";
        public const string RasAlKhaimah = "RAK";
        public const string Fujairah = "FUJ";
    }
}
