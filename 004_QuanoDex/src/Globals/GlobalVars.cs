using System;
using System.Net.Http;

namespace QuanoDex.Globals
{
    /// <summary>
    /// Process-wide state: the document server session and the index workbook's Excel objects.
    /// </summary>
    public static class GlobalVars
    {
        public static bool isPWInitialized = false;
        public static bool isPWLogedIn = false;
        public static IntPtr PWDSHandle = IntPtr.Zero;
        public static string PWDSName = "";
        public static string PWDSDisplayName = "";

        /// <summary>Excel is late-bound: its application and the index workbook.</summary>
        public static dynamic xlApp = null;
        public static dynamic xlWorkBook = null;
        /// <summary>True when this program opened Excel or the workbook in the background.</summary>
        public static bool hiddenxlApp = false;
        public static bool hiddenxlWorkBook = false;
        public static string ExcelprogID = "Excel.Application";

        public static HttpClient client = new HttpClient();
    }
}
