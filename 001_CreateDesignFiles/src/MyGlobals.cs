/*
 * Holds process-wide state as public static fields shared across the add-in: a PID folder, ID and
 * path, search filter flags, file and process counters, the most recent primary and secondary
 * files, and settings for analytics requests sent through one shared HttpClient.
 */
using System;
using System.Net.Http;

namespace CreateDesignFiles
{
    public static class MyGlobals
    {
        public static string PIDFolder;
        public static bool isPIDPW;
        public static int PIDFolderID;
        public static string PIDPath;
        /// <summary>
        /// Results and results, the field further down, are separate fields differing only in case.
        /// </summary>
        public static string Results;
        public static bool createFiltered = false;
        public static bool categoryFiltered = false;
        public static bool typeFiltered = false;
        public static bool descFiltered = false;
        public static bool codeFiltered = false;
        public static bool alreadyBinded = false;
        public static int numFiles;
        public static int numcurFile;
        public static int numProcesstotal;
        public static int numcurProcess;
        /// <summary>
        /// Both last-file fields start null, so readers must allow for no file having been set yet.
        /// </summary>
        public static SOLRIMEXFile lastFile = null;
        public static SOLRIMEX2ndaryFile lastSecondaryFile = null;

        public static bool pwDoccreated;
        public static string results;
        // Needed for google analytics
        public static readonly HttpClient client = new HttpClient();
        public static string googleVersion = "1";
        public static string googleTrackingID = "YOUR_TRACKING_ID";
        public static string googleAppStandard = "PortalSuite";
        public static string AppName = "CreateDesignFiles";
        public static string googleT = "screenview";
        public static string AppVersion = "";
        /// <summary>
        /// Holds DateTime.MinValue until something assigns it.
        /// </summary>
        public static DateTime startTime;
    }
}
