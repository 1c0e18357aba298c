/*
 * Runs ProjectMap's attribute lists, PID lookup, boundary, map images and KMZ export against a
 * local GisServer that reads projects.json. The server starts once, in the static Port
 * initializer, and the program's HTTP requests reach it through http_proxy. Each test begins with
 * Lookup, which resets the shared MyGlobals lists and fills ProjLocations for one PID. The
 * boundary, image and KMZ calls then read those globals, so the tests depend on running one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GisStandIn;
using Ionic.Zip;
using ProjectMap;
using Xunit;

namespace Toolset.Tests
{
    /// <summary>
    /// ProjectMap's jobs through Methods and ProjLocations, as its window calls them, against the GIS
    /// stand-in and its data file (PID 104523: two lines and a point; 98765: one line; 11111: none).
    /// </summary>
    public class ProjectMapTests
    {
        /// <summary>
        /// The static initializer runs before Port is first read, so reading Port anywhere starts
        /// the server and sets up the proxy before the program makes its own first request.
        /// </summary>
        private static readonly int Port = StartStandIn();

        /// <summary>
        /// The program's HttpClient takes its proxy from http_proxy at its first request and keeps it,
        /// so the stand-in answers every address the program names.
        /// </summary>
        private static int StartStandIn()
        {
            // The port that Start returns is the one every proxied request must reach, so it goes
            // into http_proxy below and is kept in Port.
            int port = new GisServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "projects.json")).Start(0);
            using (var env = new TestEnvironment())
            {
                // The variable is only needed until the first request below; disposing env then
                // restores its earlier value and deletes the temporary folder.
                env.Set("http_proxy", "http://127.0.0.1:" + port);
                // This call makes the program's first request while http_proxy still names the
                // server, which fixes the proxy for every later request.
                new Methods().getTIMSPointsAttributes();
            }
            return port;
        }

        /// <summary>What the PID box does when it loses focus: clear the lists, then load the locations.</summary>
        private static List<Location> Lookup(string pid)
        {
            // Reading Port here makes sure the server and proxy exist before GetLocations sends
            // anything.
            Assert.NotEqual(0, Port);
            // Clearing each list first keeps results from an earlier test out of the counts the
            // tests assert.
            MyGlobals.PointList.Clear();
            MyGlobals.PointAttList.Clear();
            MyGlobals.PointLocPointsList.Clear();
            MyGlobals.LinearAttList.Clear();
            MyGlobals.LinearLocPointsList.Clear();
            MyGlobals.selPointList.Clear();
            MyGlobals.curPIDValue = pid;
            ProjLocations.Instance.GetLocations(null);
            // ToList copies the locations, so a later lookup can't change what this caller holds.
            return ProjLocations.Instance.ProjectLocations.ToList();
        }

        private static int[] PngSize(MemoryStream png)
        {
            byte[] b = png.ToArray();
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, b.Take(4));
            // PNG stores width and height as big-endian 32-bit integers at bytes 16–19 and 20–23,
            // and the shifts and ORs rebuild them.
            return new[] { b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19], b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23] };
        }

        [Fact]
        public void StartUpReadsThePointAndTheLineAttributeLists()
        {
            Assert.NotEqual(0, Port);
            var methods = new Methods();

            Assert.True(methods.getTIMSPointsAttributes());
            Assert.True(methods.getTIMSLinearAttributes());

            Assert.Contains("NLF_ID", MyGlobals.TIMSPointAttributes);
            Assert.DoesNotContain("Shape_Length", MyGlobals.TIMSPointAttributes);
            Assert.Contains("NLF_ID", MyGlobals.TIMSLinearAttributes);
            Assert.Contains("Shape_Length", MyGlobals.TIMSLinearAttributes);
        }

        [Fact]
        public void PidLookupListsTheLinesThenThePoints()
        {
            List<Location> locations = Lookup("104523");

            Assert.Equal(new[] { "SFRAIR00070**C_10.12-11.5", "SFRAUS00062*AC_0.85-1.4", "CFRACR00123A*C_2.41" }, locations.Select(l => l.propDisplayName));
            Assert.Equal(new[] { "Linear", "Linear", "Point" }, locations.Select(l => l.propType));
            Assert.Equal(new[] { "7001", "7002", "7003" }, locations.Select(l => l.propGISID));
            // Each location carries its own vertices: 3 and 4 for the two lines, 1 for the point.
            Assert.Equal(new[] { 3, 4, 1 }, locations.Select(l => l.propPoints.Count));
            Assert.Equal(2, MyGlobals.LinearAttList.Count);
            Assert.Equal(3, MyGlobals.LinearLocPointsList.Count);
            Assert.Equal("CFRACR00123A*C~CR~CR123A~2.41~~FRA-70-10.12~2501234", Assert.Single(MyGlobals.PointAttList));
        }

        [Fact]
        public void PidWithoutFeaturesSaysSoAndListsNothing()
        {
            var said = new List<string>();
            Action<string> saved = ProjLocations.ShowMessage;
            // The delegate is swapped so the message is collected in said rather than shown, and
            // the finally block puts the original back for other tests.
            ProjLocations.ShowMessage = said.Add;
            try
            {
                Assert.Empty(Lookup("11111"));
            }
            finally
            {
                ProjLocations.ShowMessage = saved;
            }

            Assert.Equal(new[] { "No Locations found for entered PID" }, said);
        }

        [Fact]
        public void GenerateMapGetsTheBoundaryAndBothImages()
        {
            List<Location> locations = Lookup("104523");
            MyGlobals.selPointList.AddRange(locations.SelectMany(l => l.propPoints));
            // For 104523 this gives "GIS_ID%3D7001+OR+GIS_ID%3D7002+OR+GIS_ID%3D7003", where %3D
            // is the URL-encoded '='.
            MyGlobals.selGISIDs = string.Join("+OR+", locations.Select(l => "GIS_ID%3D" + l.propGISID));
            var methods = new Methods();

            // The boundary is four numbers joined by %2C; the test checks that the first is the
            // smallest X less 20 and the fourth is the largest Y plus 20.
            string boundary = methods.getBoundary("20");
            // The last two arguments match the size read back from each PNG, 500 by 400.
            methods.getBasemap(boundary, "200", "500", "400");
            methods.getProjectMap("104523", "200", boundary, "500", "400");

            double[] box = boundary.Split(new[] { "%2C" }, StringSplitOptions.None).Select(double.Parse).ToArray();
            Assert.Equal(MyGlobals.selPointList.Min(p => p.X) - 20, box[0], 6);
            Assert.Equal(MyGlobals.selPointList.Max(p => p.Y) + 20, box[3], 6);
            Assert.Equal(new[] { 500, 400 }, PngSize(MyGlobals.basemapMS));
            Assert.Equal(new[] { 500, 400 }, PngSize(MyGlobals.projectmapMS));
        }

        [Fact]
        public void BoundaryOfOnePointIsWidenedToAHundredAndForty()
        {
            Location point = Lookup("104523").Single(l => l.propType == "Point");
            MyGlobals.selPointList.AddRange(point.propPoints);

            double[] box = new Methods().getBoundary("20").Split(new[] { "%2C" }, StringSplitOptions.None).Select(double.Parse).ToArray();

            // With one point, the test expects a square 140 units on a side that starts 70 left of
            // the point, in place of the 20-unit margin.
            Assert.Equal(point.propPoints[0].X - 70, box[0], 6);
            Assert.Equal(140, box[2] - box[0], 6);
            Assert.Equal(140, box[3] - box[1], 6);
        }

        private static XElement Kmz(TestEnvironment env, string pid)
        {
            string saved = MyGlobals.TempFolder;
            // Pointing TempFolder at the test folder makes the KMZ and any working files land
            // there, and the finally block restores the setting.
            MyGlobals.TempFolder = env.Folder;
            try
            {
                new Methods().getKMZ(pid);
            }
            finally
            {
                MyGlobals.TempFolder = saved;
            }
            using (ZipFile zip = ZipFile.Read(env.PathOf(pid + ".kmz")))
            using (var kml = new MemoryStream())
            {
                // The archive must hold exactly one entry, doc.kml.
                Assert.Equal(new[] { "doc.kml" }, zip.Entries.Select(e => e.FileName));
                zip["doc.kml"].Extract(kml);
                kml.Position = 0;
                // Elements are matched by LocalName so the lookup works whatever XML namespace the
                // KML uses.
                return XDocument.Load(kml).Root.Elements().Single(e => e.Name.LocalName == "Document");
            }
        }

        /// <summary>
        /// For each child element of the given kind, this takes the text of its first child element
        /// named "name".
        /// </summary>
        private static string[] Names(XElement parent, string kind) =>
            parent.Elements().Where(e => e.Name.LocalName == kind).Select(e => e.Elements().First(n => n.Name.LocalName == "name").Value).ToArray();

        [Fact]
        public void KmzHoldsBothLayersNamedByPidAndPlacemarksByRouteAndLogPoints()
        {
            using (var env = new TestEnvironment())
            {
                Lookup("104523");

                XElement document = Kmz(env, "104523");

                Assert.Equal("104523", document.Elements().First(e => e.Name.LocalName == "name").Value);
                Assert.Equal(new[] { "Points", "Linear" }, Names(document, "Folder"));
                XElement[] folders = document.Elements().Where(e => e.Name.LocalName == "Folder").ToArray();
                Assert.Equal(new[] { "CR00123A: 2.41" }, Names(folders[0], "Placemark"));
                // Placemarks are named by route and log points, such as "IR00070: 10.12-11.5".
                Assert.Equal(new[] { "IR00070: 10.12-11.5", "US00062A: 0.85-1.4" }, Names(folders[1], "Placemark"));
                // Only the KMZ may remain in the folder, so the doc.kml written while packing must
                // have been removed.
                Assert.Equal(new[] { env.PathOf("104523.kmz") }, Directory.GetFileSystemEntries(env.Folder));
            }
        }

        [Fact]
        public void KmzOfLinesAloneReplacesALeftoverDocKmlAndUsesTheFolderNameKeptInTheSettingsUntilRestored()
        {
            using (var env = new TestEnvironment())
            {
                Lookup("98765");
                // An earlier export that stopped midway left its doc.kml behind.
                File.WriteAllText(env.PathOf("doc.kml"), "<kml />");
                Methods.setKMZDefaults();
                // The one folder in the export takes this name, which shows that getKMZ reads
                // KMZSettingValues.
                KMZSettingValues.kmzLineFolderName = "Roads";
                try
                {
                    XElement document = Kmz(env, "98765");

                    Assert.Equal(new[] { "Roads" }, Names(document, "Folder"));
                    Assert.Equal(new[] { "IR00075: 1.02-2.3" }, Names(document.Elements().Single(e => e.Name.LocalName == "Folder"), "Placemark"));
                }
                finally
                {
                    Methods.setKMZDefaults(true);
                }
                // After setKMZDefaults(true) the line folder name is back to "Linear".
                Assert.Equal("Linear", KMZSettingValues.kmzLineFolderName);
            }
        }
    }
}
