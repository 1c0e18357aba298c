using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.MstnPlatformNET.Internal;
using EvraZo.ViewModels;
using ODOTPWWrappers;
using Xunit;

namespace Toolset.Tests
{
    /// <summary>EvraZo in the host stand-in: the add-in run, a design file open, the tools started by the window's commands and given data points.</summary>
    public class EvraZoTests
    {
        /// <summary>
        /// The signature script's file name, looked for in the work set root or in the data source
        /// project folder.
        /// </summary>
        private const string Script = "SOLRIMEX_WorkSet.dscript";

        /// <summary>The add-in loaded and run, a sheet (annotation scale 2) open and the work set in env's folder (no ProjectWise).</summary>
        private static AddInLoader Session(TestEnvironment env)
        {
            env.Set("MS_CELL", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Workspace"));
            env.Set("_USTN_WORKSETROOT", env.Folder);
            // PW_WORKDIR is cleared, so the script is written straight into _USTN_WORKSETROOT,
            // which is env's folder.
            env.Set("PW_WORKDIR", null);
            // The sheet's only model has annotation scale factor 2, the same value the placement
            // test gives vm.Scale.
            new XDocument(new XElement("DesignFile", new XElement("Model", new XAttribute("ID", 0), new XAttribute("Name", "Sheet"), new XAttribute("AnnotationScaleFactor", 2)))).Save(env.PathOf("sheet.dgn"));
            Assert.True(AddInLoader.OpenDesignFile(env.PathOf("sheet.dgn")));
            AddInLoader loader = AddInLoader.Create(typeof(MainWindowViewModel).Assembly);
            Assert.Equal(0, loader.Run(new string[0]));
            return loader;
        }

        private static void DataPoint(double x, double y)
        {
            // Z is left at 0, and the points of the placed elements come back with z 0.
            var point = new Point3d { X = x, Y = y };
            Utilities.ComApp.CadInputQueue.SendDataPoint(ref point, 1, 0);
        }

        /// <summary>
        /// Loads the file from disk each time, so only elements the tool has saved are counted.
        /// </summary>
        private static XElement[] Placed(TestEnvironment env) => XDocument.Load(env.PathOf("sheet.dgn")).Root.Element("Model").Elements("Element").ToArray();

        /// <summary>
        /// Takes the last element whose name parses as a GUID. After a signature is placed, that is
        /// the signature's cell, which differs from the seal's.
        /// </summary>
        private static string GuidCell(XElement[] elements) => elements.Select(e => (string)e.Attribute("Name")).Last(n => Guid.TryParse(n, out _));

        [Fact]
        public void OpenAndCloseKeyinsReachTheWindow()
        {
            using (var env = new TestEnvironment())
            {
                AddInLoader loader = Session(env);
                // WPF does not load under Mono, so a key-in that reaches the window's class stops there.
                foreach (string keyin in new[] { "EvraZo Open", "EvraZo Close" })
                {
                    Exception ex = Record.Exception(() => loader.Keyin(keyin));
                    Assert.Contains("PresentationFramework", (ex?.InnerException ?? ex)?.Message);
                }
            }
        }

        [Fact]
        public void SealThenSignatureArePlacedAndAddedToTheScript()
        {
            using (var env = new TestEnvironment())
            {
                Session(env);
                var vm = new MainWindowViewModel { Title = "BRIDGE PLANS", Name1 = "ANNA", Name2 = "B.", Name3 = "SMITH", LicenseNo = "E-12345", Scale = 2, PlacementLocation = "Bottom Right", SealColor = "Blue" };
                vm.PlaceSealCommand.Execute(null);
                DataPoint(10, 5);

                XElement[] placed = Placed(env);
                // The seal with its surrounding elements comes to ten, and all of them share one
                // graphic group.
                Assert.Equal(10, placed.Length);
                XElement seal = placed.Single(e => (string)e.Attribute("Name") == "SEAL_E");
                Assert.Equal(new[] { "PROFESSIONAL ENGINEER", "ANNA", "B.", "SMITH", "E-12345" }, seal.Elements().Where(e => e.Attribute("Text") != null).Select(e => (string)e.Attribute("Text")));
                // SealColor "Blue" is expected as colour 1 on the seal cell.
                Assert.Equal("1", (string)seal.Attribute("Color"));
                Assert.Equal("SH_Seal", (string)seal.Attribute("Level"));
                Assert.Contains(placed, e => (string)e.Attribute("Text") == "ENGINEER'S SEAL");
                Assert.Contains(placed, e => (string)e.Attribute("Points") == "4.4,11.5,0 4.4,5,0");
                Assert.Single(placed.Select(e => (string)e.Attribute("GraphicGroup")).Distinct());
                string sealCell = GuidCell(placed);
                string script = File.ReadAllText(env.PathOf(Script));
                // Carriage returns are removed so the block compares the same on any line ending.
                // The field's spec is the three name parts joined by single spaces.
                Assert.Contains("if(cellname == \"" + sealCell + "\") then\n  action_item = field\n  action_name = \"" + sealCell + "\"\n  action_type = digsig_field\n  action_spec = \"ANNA B. SMITH\"", script.Replace("\r", ""));

                vm.Title1 = "ANNA SMITH, P.E.";
                // For the signature field, Title1 becomes the spec rather than the joined names.
                vm.PlaceSignatureCommand.Execute(null);
                DataPoint(20, 5);

                placed = Placed(env);
                // The signature adds five elements to the ten, among them a DATE text 0.14 high.
                Assert.Equal(15, placed.Length);
                Assert.Contains(placed, e => (string)e.Attribute("Text") == "DATE" && (string)e.Attribute("Height") == "0.14");
                string signatureCell = GuidCell(placed);
                Assert.NotEqual(sealCell, signatureCell);
                script = File.ReadAllText(env.PathOf(Script));
                // The header appears once, although two fields were added, and the signature's
                // block is the last thing in the script.
                Assert.Single(Regex.Matches(script, "!Create Digital Signature Fields"));
                Assert.EndsWith("if(cellname == \"" + signatureCell + "\") then\n  action_item = field\n  action_name = \"" + signatureCell + "\"\n  action_type = digsig_field\n  action_spec = \"ANNA SMITH, P.E.\"\nendif\n", script.Replace("\r", ""));
            }
        }

        [Fact]
        public void UnderProjectWiseTheScriptIsCreatedThenCheckedOutAppendedAndCheckedIn()
        {
            using (var env = new TestEnvironment())
            {
                Session(env);
                // The data source is a plain folder holding project Proj\Set1. That project's id,
                // padded to five digits after dms, names the working folder.
                Directory.CreateDirectory(env.PathOf("ds/Proj/Set1"));
                env.Set("PW_DATASOURCE", env.PathOf("ds"));
                env.Set("PW_WORKDIR", env.PathOf("work"));
                env.Set("PW_USER", "anna");
                int project = PWWrappers.aaApi_GetProjectIdByNamePath("Proj\\Set1");
                env.Set("_USTN_WORKSETROOT", env.PathOf("work/dms" + project.ToString("00000")));
                Directory.CreateDirectory(env.PathOf("work/dms" + project.ToString("00000")));

                var vm = new MainWindowViewModel { Name1 = "ANNA" };
                vm.PlaceSealCommand.Execute(null);
                DataPoint(0, 0);
                vm.PlaceSignatureCommand.Execute(null);
                DataPoint(10, 0);

                string[] cells = Placed(env).Select(e => (string)e.Attribute("Name")).Where(n => Guid.TryParse(n, out _)).ToArray();
                string script = File.ReadAllText(env.PathOf("ds/Proj/Set1/" + Script));
                Assert.Single(Regex.Matches(script, "!Create Digital Signature Fields"));
                Assert.All(cells, cell => Assert.Contains("if(cellname == \"" + cell + "\") then", script));
                Assert.Equal(2, cells.Length);
                // The script is the project's only document, and after the run it is no longer
                // checked out to anna.
                Assert.Equal(1, PWWrappers.aaApi_SelectDocumentsByProjectId(project));
                bool checkedOut = true;
                Assert.True(PWWrappers.aaApi_IsDocumentCheckedOutToMe(project, PWWrappers.aaApi_GetDocumentNumericProperty(1, 0), ref checkedOut));
                Assert.False(checkedOut);

                // Held by another user, the script is neither written anew nor added as a second document.
                env.Set("PW_USER", "bob");
                // Bob checks the script out to his own folder. Back as anna, two more placements
                // change neither the local copy nor the data source copy, and add no second
                // document.
                Assert.True(PWWrappers.aaApi_CheckOutDocument(project, PWWrappers.aaApi_GetDocumentNumericProperty(1, 0), env.PathOf("bob"), new StringBuilder(1024), 1024));
                env.Set("PW_USER", "anna");
                string local = env.PathOf("work/dms" + project.ToString("00000") + "/" + Script);
                string before = File.ReadAllText(local);
                vm.PlaceSealCommand.Execute(null);
                DataPoint(20, 0);
                vm.PlaceSignatureCommand.Execute(null);
                DataPoint(30, 0);
                Assert.Equal(before, File.ReadAllText(local));
                Assert.Equal(script, File.ReadAllText(env.PathOf("ds/Proj/Set1/" + Script)));
                Assert.Equal(1, PWWrappers.aaApi_SelectDocumentsByProjectId(project));
            }
        }

        [Fact]
        public void ResetCancelsTheTool()
        {
            using (var env = new TestEnvironment())
            {
                Session(env);
                new MainWindowViewModel().PlaceSealCommand.Execute(null);
                Utilities.ComApp.CadInputQueue.SendReset();
                DataPoint(0, 0);
                // After a reset, the following data point places nothing and no script is written.
                Assert.Empty(Placed(env));
                Assert.False(File.Exists(env.PathOf(Script)));
            }
        }
    }
}
