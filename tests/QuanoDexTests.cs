using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using QuanoDex.Models;
using Xunit;
using File = System.IO.File;

namespace Toolset.Tests
{
    /// <summary>QuanoDex (004) through its classes that touch no WPF type: the file tree, the XML checks
    /// and the DGN-info exchange file.</summary>
    public class QuanoDexTests
    {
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
    <Alignment name=""Ramp-A"" length=""40"" />
  </Alignments>
</LandXML>";

        private const string SurfaceXml = @"<?xml version=""1.0""?>
<LandXML xmlns=""http://www.landxml.org/schema/LandXML-1.2"" version=""1.2"">
  <Surfaces>
    <Surface name=""EG""><Definition surfType=""TIN"" /></Surface>
    <Surface name=""Proposed"" />
  </Surfaces>
</LandXML>";

        private static string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static string DesignFile(string title, string comments)
        {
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
                string root = pid + "\\";

                var items = ItemProvider.GetItems(root + "400-Engineering", root);

                var roadway = Assert.IsType<FolderItem>(items.Single(i => i.Name == "Roadway"));
                Assert.Equal("400-Engineering\\Roadway\\", roadway.RelPath);
                Assert.Equal(4, new FolderItem { Items = items }.filecount);

                var notes = Assert.IsType<FileItem>(items.Single(i => i.Name == "notes.txt"));
                Assert.Equal("400-Engineering\\notes.txt", notes.RelPath);
                Assert.Equal(FileTypes.EngData, notes.fileType);
                Assert.True(notes.fullyLoaded);

                var sheets = (FolderItem)roadway.Items.Single(i => i.Name == "Sheets");
                var plan = (FileItem)sheets.Items.Single();
                Assert.Equal("400-Engineering\\Roadway\\Sheets\\plan.dgn", plan.RelPath);
                Assert.Equal(root + "400-Engineering\\Roadway\\Sheets\\plan.dgn", plan.LocalPath);
                Assert.Equal(FileTypes.Sheet, plan.fileType);
                Assert.Equal(".dgn", plan.fileExtention);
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
        public void CheckXMLFile_TellsAlignmentsSurfacesAndOtherXml()
        {
            using (var env = new TestEnvironment())
            {
                Assert.Equal(FileTypes.AlignmentXML, ItemProvider.checkXMLFile(Write(env.PathOf("a.xml"), AlignmentXml), out string alignments));
                Assert.Equal("[{\"HorzName\":\"CL-Main\",\"ProfileNames\":[\"PGL-Main\",\"PGL-Alt\"]},{\"HorzName\":\"Ramp-A\",\"ProfileNames\":[]}]", alignments);

                Assert.Equal(FileTypes.SurfaceXML, ItemProvider.checkXMLFile(Write(env.PathOf("s.xml"), SurfaceXml), out string surfaces));
                Assert.Equal("[\"EG\",\"Proposed\"]", surfaces);

                Assert.Equal(FileTypes.XML, ItemProvider.checkXMLFile(Write(env.PathOf("stroke.xml"), "<StrokeSettings><Tolerance>0.1</Tolerance></StrokeSettings>"), out string other));
                Assert.Equal("", other);

                Assert.Equal(FileTypes.XML, ItemProvider.checkXMLFile(Write(env.PathOf("broken.xml"), "<LandXML><Alignments>"), out string broken));
                Assert.Equal("", broken);
            }
        }

        [Fact]
        public void DGNInfoXml_InTheAddInsForm_ReadsBackIntoTheExchangeTypes()
        {
            using (var env = new TestEnvironment())
            {
                string path = Write(env.PathOf("DGNInfo.xml"), @"<?xml version=""1.0"" encoding=""utf-8""?>
<FilesList xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
  <Files>
    <File>
      <Name>plan.dgn</Name>
      <RelPath>400-Engineering\Roadway\Sheets\plan.dgn</RelPath>
      <OrgLocalPath>C:\PID\400-Engineering\Roadway\Sheets\plan.dgn</OrgLocalPath>
      <Models>
        <Models>
          <Model>
            <ID>1</ID>
            <Name>Sheet 1</Name>
            <Type>Sheet</Type>
            <References>
              <References>
                <Reference>
                  <RefFileName>base.dgn</RefFileName>
                  <missingFile>false</missingFile>
                  <childRelPath>400-Engineering\Roadway\Basemaps\base.dgn</childRelPath>
                </Reference>
              </References>
            </References>
            <Sheets>
              <Sheets>
                <Sheet>
                  <SheetNumber>P.12</SheetNumber>
                  <SheetTitle1>PLAN</SheetTitle1>
                </Sheet>
              </Sheets>
            </Sheets>
          </Model>
        </Models>
      </Models>
    </File>
  </Files>
</FilesList>");

                // As the view model reads the add-in's file back (readinDGNDataXML).
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(path);
                FilesList list;
                using (var reader = new StringReader(xmlDoc.InnerXml))
                    list = (FilesList)new XmlSerializer(typeof(FilesList)).Deserialize(reader);

                QuanoDex.Models.File file = Assert.Single(list.Files);
                Assert.Equal("400-Engineering\\Roadway\\Sheets\\plan.dgn", file.RelPath);
                Model model = Assert.Single(file.Models.Models);
                Assert.Equal("Sheet", model.Type);
                Reference reference = Assert.Single(model.References.References);
                Assert.Equal("400-Engineering\\Roadway\\Basemaps\\base.dgn", reference.childRelPath);
                Assert.Equal("P.12", Assert.Single(model.Sheets.Sheets).SheetNumber);
            }
        }
    }
}
