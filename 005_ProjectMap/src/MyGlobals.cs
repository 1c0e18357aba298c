/*
 * Process-wide static state: map image bytes and streams, point and linear geometry with attribute
 * lists, the observable set of project locations, a bounding box, and per-field edit state. Any
 * code in the process can read or replace these members, and no member is locked or synchronized.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.Http;
using System.Windows;

namespace ProjectMap
{
    public static class MyGlobals
    {
        public static byte[] basemapbytes;
        public static byte[] projectbytes;
        public static MemoryStream basemapMS;
        public static MemoryStream projectmapMS;
        /// <summary>
        /// These lists are created when the class is first used, so they are non-null unless
        /// someone assigns null.
        /// </summary>
        public static List<Point> PointList = new List<Point>();
        public static List<string> PointAttList = new List<string>();
        public static List<Point> PointLocPointsList = new List<Point>();

        public static List<string> LinearAttList = new List<string>();
        /// <summary>
        /// Each entry is one separate point list, so a linear item holds its own run of points.
        /// </summary>
        public static List<List<Point>> LinearLocPointsList = new List<List<Point>>();

        /// <summary>
        /// Each cur*Value, cur*Pos, cur*SelLength and skiptrigger* group holds a text value, two
        /// integers and a flag. The same shape repeats for SizeW, SizeH, Buffer and DPI.
        /// </summary>
        public static string curPIDValue;
        public static int curPIDPos;
        public static int curPIDSelLength;
        public static bool skiptriggerPID;

        /// <summary>
        /// ObservableCollection raises change notifications on add, remove and replace, so bound
        /// views refresh. It is not thread-safe, so changes need to stay on one thread.
        /// </summary>
        public static ObservableCollection<Location> ProjLocations = new ObservableCollection<Location>();
        /// <summary>
        /// The four bounds start at 0 until assigned.
        /// </summary>
        public static double maxX;
        public static double maxY;
        public static double minX;
        public static double minY;
        public static List<Point> selPointList = new List<Point>();

        public static List<string> TIMSPointAttributes = new List<string>();
        public static List<string> TIMSLinearAttributes = new List<string>();
        /// <summary>
        /// Both flags start false until set.
        /// </summary>
        public static bool gotTIMSPointAttr = false;
        public static bool gotTIMSLinearAttr = false;

        public static string curSizeWValue;
        public static int curSizeWPos;
        public static int curSizeWSelLength;
        public static bool skiptriggerSizeW;

        public static string curSizeHValue;
        public static int curSizeHPos;
        public static int curSizeHSelLength;
        public static bool skiptriggerSizeH;

        public static string curBufferValue;
        public static int curBufferPos;
        public static int curBufferSelLength;
        public static bool skiptriggerBuffer;

        public static string curDPIValue;
        public static int curDPIPos;
        public static int curDPISelLength;
        public static bool skiptriggerDPI;

        public static bool isPWInitialized;
        public static bool isPWLogedIn;

        public static string curName;
        public static string KMZSavedname;
        public static string ImageSavedname;
        public static string PIDValueGenerated;
        public static string selGISIDs;
        public static string prevPIDValue;
        /// <summary>
        /// The folder where getKMZ downloads, unpacks and builds the KMZ file.
        /// </summary>
        public static string TempFolder = @"C:\Temp";

        /// <summary>
        /// Typed as object, so any use needs a cast or late binding.
        /// </summary>
        public static object MicroStationWindow;
        // get MicroStation.Application
        public static object MicroStationApp;
        /// <summary>
        /// One shared, readonly HttpClient instance; reusing a single client avoids opening new
        /// connections for every request.
        /// </summary>
        public static readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Fixed string settings for version, tracking ID, app name and hit type; AppVersion starts
        /// empty.
        /// </summary>
        public static string googleVersion = "1";
        public static string googleTrackingID = "UA-00000000-0";
        public static string googleAppStandard = "BrinoVan";
        public static string AppName = "ProjectMap";
        public static string googleT = "screenview";
        public static string AppVersion = "";

    }

}
