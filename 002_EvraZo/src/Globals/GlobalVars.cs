namespace EvraZo.Globals
{
    /// <summary>
    /// Settings of the session, filled from the host's configuration variables when the window
    /// opens (MainWindowViewModel's constructor).
    /// </summary>
    public static class GlobalVars
    {
        /// <summary>True when PW_WORKDIR is defined: the work set is managed in ProjectWise.</summary>
        public static bool isPW;

        /// <summary>
        /// The work set's folder (_USTN_WORKSETROOT), ending in "\". Under ProjectWise it is the
        /// local working folder whose name's digits are the ProjectWise project id.
        /// </summary>
        public static string dscriptPath = "";

        /// <summary>Put before the text style names. No configuration variable names a prefix, so it stays empty.</summary>
        public static string strTextStylePrefix = "";
    }
}
