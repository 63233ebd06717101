namespace DALDAZA
{
    /// <summary>
    /// Well-known SIDs.
    /// </summary>
    public static class WKSID
    {
        /// <summary>
        /// BUILTIN\Administrators
        /// </summary>
        public const string Administrators = "S-1-5-32-544";

        /// <summary>
        /// NT AUTHORITY\INTERACTIVE
        /// </summary>
        public const string InteractiveUsers = "S-1-5-4";
    }
}
