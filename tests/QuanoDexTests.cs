/*
 * Checks QuanoDex's ItemProvider with no WPF types involved, first on a local folder tree and then
 * on a folder listed by the document-server API in ODOTPWWrappers. Write creates the files and
 * their parent folders, DesignFile supplies design-file XML with a title and comments, and the two
 * LandXML constants drive the alignment and surface checks. GetItems and GetPWItems each return
 * FolderItem and FileItem trees with paths relative to a root, file types taken from folder and
 * extension, and descriptions. checkXMLFile sorts an XML file into a type and returns a JSON
 * summary through its out parameter.
 */
using System.IO;
using System.Linq;
using QuanoDex.Models;
using Xunit;
using File = System.IO.File;

namespace Toolset.Tests
{
    /// <summary>QuanoDex (004) through its classes that touch no WPF type: the file tree and the XML
    /// checks.</summary>
    public class QuanoDexTests
    {
        /// <summary>
        /// CL-Main has one ProfSurf and two ProfAlign elements, and only the ProfAlign names show
        /// up in ProfileNames.
        /// </summary>
        private const string AlignmentXml = @"<?xml version=""1.0""?>
<LandXML xmlns=""http://www.landxml.org/schema/LandXML-1.2"" version=""1.2"">
  <Alignments name=""Roadway"">
    <Alignment name=""CL-Main"" length=""100"">
      <CoordGeom />
      <Profile name=""CL-Main"">
        <ProfSurf name=""EG"" />
        <ProfAlign name=""PGL-Main"" />
        <ProfAlign name=""PGL-Alt"" />
      </Profile>
    </Alignment>
    <Alignment name=""Ramp-A"" length=""40"">
      <Profile name=""Ramp-A""><ProfAlign name=""PGL-Ramp"" /></Profile>
    </Alignment>
  </Alignments>
</LandXML>";

        /// <summary>
        /// The second surface has no Definition element and is still listed by name.
        /// </summary>
        private const string SurfaceXml = @"<?xml version=""1.0""?>
<LandXML xmlns=""http://www.landxml.org/schema/LandXML-1.2"" version=""1.2"">
  <Surfaces>
    <Surface name=""EG""><Definition surfType=""TIN"" /></Surface>
    <Surface name=""Proposed"" />
  </Surfaces>
</LandXML>";

        private static string Write(string path, string text)
        {
            // CreateDirectory makes any missing parent folders and does nothing if they already
            // exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static string DesignFile(string title, string comments)
        {
            // The Title and Comments attributes become FileTitle and FileComments; for "Plan" and
            // "Rev 2" the test expects Desc to be "Plan Rev 2".
            return "<DesignFile><FileProperties Title=\"" + title + "\" Comments=\"" + comments + "\" /><Model ID=\"0\" Name=\"Default\" /></DesignFile>";
        }

        [Fact]
        public void GetItems_ListsARootSubFolderWithRelativePathsTypesAndTitles()
        {
            using (var env = new TestEnvironment())
            {
                string pid = env.PathOf("D04_PID_105678");
                Write(Path.Combine(pid, "400-Engineering", "Roadway", "Sheets", "plan.dgn"), DesignFile("Plan", "Rev 2"));
                Write(Path.Combine(pid, "400-Engineering", "Roadway", "Basemaps", "base.dgn"), DesignFile("", ""));
                Write(Path.Combine(pid, "400-Engineering", "Roadway", "align.xml"), AlignmentXml);
                Write(Path.Combine(pid, "400-Engineering", "notes.txt"), "notes");
                // RelPath is measured from this root, which ends in a backslash, and folder
                // RelPaths end in a backslash too.
                string root = pid + "\\";

                var items = ItemProvider.GetItems(root + "400-Engineering", root);

                var roadway = Assert.IsType<FolderItem>(items.Single(i => i.Name == "Roadway"));
                Assert.Equal("400-Engineering\\Roadway\\", roadway.RelPath);
                // filecount counts files at every depth, here plan.dgn, base.dgn, align.xml and
                // notes.txt, which makes 4.
                Assert.Equal(4, new FolderItem { Items = items }.filecount);

                var notes = Assert.IsType<FileItem>(items.Single(i => i.Name == "notes.txt"));
                Assert.Equal("400-Engineering\\notes.txt", notes.RelPath);
                Assert.Equal(FileTypes.EngData, notes.fileType);
                // The .txt file counts as fully loaded, while plan.dgn below does not.
                Assert.True(notes.fullyLoaded);

                var sheets = (FolderItem)roadway.Items.Single(i => i.Name == "Sheets");
                var plan = (FileItem)sheets.Items.Single();
                Assert.Equal("400-Engineering\\Roadway\\Sheets\\plan.dgn", plan.RelPath);
                Assert.Equal(root + "400-Engineering\\Roadway\\Sheets\\plan.dgn", plan.LocalPath);
                Assert.Equal(FileTypes.Sheet, plan.fileType);
                Assert.Equal(".dgn", plan.fileExtention);
                // Category comes from the first folder under the root and Discipline from the
                // second.
                Assert.Equal("400-Engineering", plan.Category);
                Assert.Equal("Roadway", plan.Discipline);
                Assert.Equal("Plan", plan.FileTitle);
                Assert.Equal("Rev 2", plan.FileComments);
                Assert.Equal("Plan Rev 2", plan.Desc);
                Assert.False(plan.fullyLoaded);

                var basemaps = (FolderItem)roadway.Items.Single(i => i.Name == "Basemaps");
                Assert.Equal(FileTypes.Basemap, ((FileItem)basemaps.Items.Single()).fileType);

                var align = (FileItem)roadway.Items.Single(i => i.Name == "align.xml");
                Assert.Equal(FileTypes.AlignmentXML, align.fileType);
                Assert.Contains("PGL-Main", align.xmlDesc);
            }
        }

        [Fact]
        public void GetPWItems_ListsAFolderOfTheDocumentServerWithAttributes()
        {
            using (var env = new TestEnvironment())
            {
                // The document-server API reads its data source and working folder from these
                // variables, and env restores them afterward.
                env.Set("PW_DATASOURCE", env.PathOf("ds"));
                env.Set("PW_WORKDIR", env.PathOf("work"));
                string pid = Path.Combine(env.PathOf("ds"), "Proj", "PID_105678");
                Write(Path.Combine(pid, "300-Survey", "Basemaps", "fb.dgn"), DesignFile("", ""));
                Write(Path.Combine(pid, "300-Survey", "Roadway", "tin.xml"), SurfaceXml);
                Write(Path.Combine(pid, "300-Survey", "points.csv"), "1,0,0");
                // The ID is looked up by path below the data source and is passed to GetPWItems as
                // the folder to list.
                int surveyID = ODOTPWWrappers.PWWrappers.aaApi_GetProjectIdByNamePath("Proj\\PID_105678\\300-Survey");

                // The document's title and comment are its attributes on the server (the stand-in's index).
                string index = Path.Combine(env.PathOf("ds"), "pwindex.txt");
                File.WriteAllLines(index, File.ReadAllLines(index).Select(line =>
                {
                    string[] f = line.Split('\t');
                    // In a document row ("D"), field 4 holds the file name, and fields 6, 7 and 8
                    // come back as Desc, FileTitle and FileComments.
                    if (f[0] == "D" && f[4] == "fb.dgn") { f[6] = "Field book"; f[7] = "Topo"; f[8] = "2024"; }
                    return string.Join("\t", f);
                }));

                // The second argument is the prefix removed from each path, which makes the
                // RelPaths begin at "300-Survey".
                var items = ItemProvider.GetPWItems(surveyID, "Proj\\PID_105678\\");

                var basemaps = Assert.IsType<FolderItem>(items.Single(i => i.Name == "Basemaps"));
                Assert.Equal("300-Survey\\Basemaps\\", basemaps.RelPath);
                Assert.True(basemaps.PWFolderID > 0);
                var fb = (FileItem)basemaps.Items.Single();
                Assert.Equal("300-Survey\\Basemaps\\fb.dgn", fb.RelPath);
                Assert.Equal(basemaps.PWFolderID, fb.PWFolderID);
                Assert.True(fb.PWDocID > 0);
                // Under 300-Survey the Basemaps file is typed Basemap_FieldBook, while under
                // 400-Engineering the same folder gave Basemap.
                Assert.Equal(FileTypes.Basemap_FieldBook, fb.fileType);
                Assert.Equal("Field book", fb.Desc);
                Assert.Equal("Topo", fb.FileTitle);
                Assert.Equal("2024", fb.FileComments);
                // Server documents have no local copy, so LocalPath is empty.
                Assert.Equal("", fb.LocalPath);

                var tin = (FileItem)((FolderItem)items.Single(i => i.Name == "Roadway")).Items.Single();
                Assert.Equal(FileTypes.SurfaceXML, tin.fileType);
                Assert.Equal("[\"EG\",\"Proposed\"]", tin.xmlDesc);

                Assert.Equal(FileTypes.SurvData, ((FileItem)items.Single(i => i.Name == "points.csv")).fileType);
            }
        }

        [Fact]
        public void CheckXMLFile_TellsAlignmentsSurfacesAndOtherXml()
        {
            using (var env = new TestEnvironment())
            {
                Assert.Equal(FileTypes.AlignmentXML, ItemProvider.checkXMLFile(Write(env.PathOf("a.xml"), AlignmentXml), out string alignments));
                // Each alignment becomes a HorzName with its ProfAlign names, in the order they
                // appear in the document.
                Assert.Equal("[{\"HorzName\":\"CL-Main\",\"ProfileNames\":[\"PGL-Main\",\"PGL-Alt\"]},{\"HorzName\":\"Ramp-A\",\"ProfileNames\":[\"PGL-Ramp\"]}]", alignments);

                Assert.Equal(FileTypes.SurfaceXML, ItemProvider.checkXMLFile(Write(env.PathOf("s.xml"), SurfaceXml), out string surfaces));
                Assert.Equal("[\"EG\",\"Proposed\"]", surfaces);

                Assert.Equal(FileTypes.XML, ItemProvider.checkXMLFile(Write(env.PathOf("stroke.xml"), "<StrokeSettings><Tolerance>0.1</Tolerance></StrokeSettings>"), out string other));
                Assert.Equal("", other);

                // A file that isn't well-formed is typed XML with an empty summary instead of
                // throwing.
                Assert.Equal(FileTypes.XML, ItemProvider.checkXMLFile(Write(env.PathOf("broken.xml"), "<LandXML><Alignments>"), out string broken));
                Assert.Equal("", broken);
            }
        }
    }
}
