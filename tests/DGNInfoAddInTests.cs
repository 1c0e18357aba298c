/*
 * Drives the DGN info add-in the way QuanoDex does, exchanging data through DGNInfo.xml in the
 * XmlSerializer form of the add-in's own FilesList model. Each test writes design files as XML
 * through WriteDesignFile, Model and Attachment, lists them with WriteList, and runs a method type
 * through Run. It then reads the list back with ReadList and checks the marker, process-id and log
 * files left in env's folder. GETREFS fills in models, references and sheets; with DGNInfoType.txt
 * holding PW, it completes references the list already names. FIXREFS rewrites attachments inside
 * the design files and records their new paths.
 */
extern alias DGNInfoAddIn;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Bentley.MstnPlatformNET.Internal;
using DGNInfoAddIn::QuanoDex.Models;
using File = DGNInfoAddIn::QuanoDex.Models.File;
using Xunit;

namespace Toolset.Tests
{
    /// <summary>
    /// The DGN add-in as QuanoDex starts it: MS_ADDINPATH set to its temp folder (the host's -WS
    /// option), the AddIn class created and Run given QuanoDex's arguments, DGNInfo.xml in that folder.
    /// </summary>
    public class DGNInfoAddInTests
    {
        /// <summary>
        /// Returns the loader so a test can check QuitRequested. MS_ADDINPATH is set in the
        /// environment and also passed through -WS, both with a trailing separator. With
        /// withXmlFile false, -IXMLFILE is left out and the list is still read from DGNInfo.xml in
        /// env's folder.
        /// </summary>
        private static AddInLoader Run(TestEnvironment env, string methodType, bool withXmlFile = true)
        {
            env.Set("MS_ADDINPATH", env.Folder + Path.DirectorySeparatorChar);
            var args = new[] { "-WSMS_ADDINPATH=" + env.Folder + Path.DirectorySeparatorChar, "-WASOLRIMEXGetDGNInfo", "-IMETHODTYPE" + methodType };
            if (withXmlFile)
                args = args.Concat(new[] { "-IXMLFILE" + env.PathOf("DGNInfo.xml") }).ToArray();
            AddInLoader loader = AddInLoader.Create(typeof(DGNInfoAddIn::SOLRIMEXGetDGNInfo.SOLRIMEXGetDGNInfoApp).Assembly);
            // The return value is ignored here; every outcome is read from the files the add-in
            // leaves behind.
            loader.Run(args);
            return loader;
        }

        /// <summary>
        /// Uses the same serializer type as ReadList, so a list written here is read by the add-in
        /// in the form it expects, and its answer comes back through ReadList.
        /// </summary>
        private static void WriteList(TestEnvironment env, params File[] files)
        {
            var list = new FilesList();
            list.Files.AddRange(files);
            using (var writer = new StreamWriter(env.PathOf("DGNInfo.xml")))
                new XmlSerializer(typeof(FilesList)).Serialize(writer, list);
        }

        private static FilesList ReadList(TestEnvironment env)
        {
            using (var reader = new StreamReader(env.PathOf("DGNInfo.xml")))
                return (FilesList)new XmlSerializer(typeof(FilesList)).Deserialize(reader);
        }

        /// <summary>
        /// Creates any missing folders on the path, then saves a DesignFile root holding the given
        /// Model elements. It returns the path so the list entries can name it.
        /// </summary>
        private static string WriteDesignFile(TestEnvironment env, string relPath, params XElement[] models)
        {
            string path = env.PathOf(relPath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XDocument(new XElement("DesignFile", models)).Save(path);
            return path;
        }

        /// <summary>
        /// content takes attributes and child elements alike, so a single call can set sheet
        /// properties or add attachments.
        /// </summary>
        private static XElement Model(int id, string name, params object[] content) =>
            new XElement("Model", new XAttribute("ID", id), new XAttribute("Name", name), content);

        /// <summary>
        /// ID is the attachment's element id within its model (the listed masterRefElementID
        /// matches it), File is the attached path as stored, and Logical is its logical name.
        /// </summary>
        private static XElement Attachment(int id, string file, string logical) =>
            new XElement("Reference", new XAttribute("ID", id), new XAttribute("File", file), new XAttribute("Logical", logical));

        /// <summary>Design\a.dgn: a design model with b.dgn attached, and a sheet model; Survey\b.dgn: one model.</summary>
        private static (string a, string b) Project(TestEnvironment env, string folder, string attachedAs)
        {
            // a.dgn sits in Design and attaches b.dgn, which sits in Survey, under whatever path
            // attachedAs gives: a relative path in one test and a pw: path in the others.
            string a = WriteDesignFile(env, folder + "/Design/a.dgn",
                Model(0, "Default", Attachment(5, attachedAs, "Survey")),
                Model(1, "Sheet1", new XAttribute("Type", "Sheet"), new XAttribute("SheetNumber", "P.12"), new XAttribute("SheetSubNumber", "3"),
                    new XAttribute("SheetTitle1", "PLAN"), new XAttribute("SheetTitle2", "STA 10")));
            string b = WriteDesignFile(env, folder + "/Survey/b.dgn", Model(0, "Default"));
            return (a, b);
        }

        [Fact]
        public void GetRefsFillsInModelsReferencesAndSheets()
        {
            using (var env = new TestEnvironment())
            {
                // From project/Design, ..\Survey\b.dgn resolves to project/Survey/b.dgn, the full
                // path the reference is expected to report.
                var (a, b) = Project(env, "project", @"..\Survey\b.dgn");
                WriteList(env,
                    new File { Name = "a.dgn", RelPath = @"Design\a.dgn", OrgLocalPath = a, ExpLocalPath = a, OrgPWDocID = "-1" },
                    new File { Name = "b.dgn", RelPath = @"Survey\b.dgn", OrgLocalPath = b, ExpLocalPath = b, OrgPWDocID = "-1" });

                AddInLoader host = Run(env, "GETREFS");

                // DONE in DGNInfoCurFile.txt marks a finished run. The System.IO prefix is needed
                // because File in this file names the add-in's model type.
                Assert.Equal("DONE", System.IO.File.ReadAllText(env.PathOf("DGNInfoCurFile.txt")));
                Assert.True(host.QuitRequested);
                // The add-in runs inside the test process, so the id it records is this process's
                // id.
                Assert.Equal(Process.GetCurrentProcess().Id.ToString(), System.IO.File.ReadAllText(env.PathOf("DGNInfoProcessID.txt")));
                FilesList list = ReadList(env);
                Model[] models = list.Files[0].Models.Models.ToArray();
                // A model without a Type attribute is expected to come back as Normal.
                Assert.Equal(new[] { "0:Default:Normal", "1:Sheet1:Sheet" }, models.Select(m => m.ID + ":" + m.Name + ":" + m.Type));
                Reference reference = Assert.Single(models[0].References.References);
                Assert.Equal(Path.GetFullPath(b), reference.RefFullFileName);
                // missingFile and missingModel are strings, false here because b.dgn and its
                // Default model exist. OrgPortableName keeps the attachment as stored, and
                // OrgParentRelPath is the RelPath listed for a.dgn.
                Assert.Equal(new[] { "b.dgn", "Default", "0", "Survey", "false", "false", "Default", @"..\Survey\b.dgn", @"Design\a.dgn" },
                    new[] { reference.RefFileName, reference.RefModelName, reference.RefModelID, reference.LogicalName, reference.missingFile, reference.missingModel,
                        reference.ParentModelName, reference.OrgPortableName, reference.OrgParentRelPath });
                Sheet sheet = Assert.Single(models[1].Sheets.Sheets);
                Assert.Equal(new[] { "1", "Sheet1", "P.12", "3", "PLAN", "STA 10", "" },
                    new[] { sheet.ModelID, sheet.ModelName, sheet.SheetNumber, sheet.SheetSubNumber, sheet.SheetTitle1, sheet.SheetTitle2, sheet.SheetTitle3 });
                // Only the sheet model carries a sheet. b.dgn has no attachments, so its single
                // model lists no references.
                Assert.Empty(models[0].Sheets.Sheets);
                Assert.Empty(list.Files[1].Models.Models.Single().References.References);
            }
        }

        [Fact]
        public void GetRefsStartedThroughProjectWiseCompletesTheListedReferences()
        {
            using (var env = new TestEnvironment())
            {
                // The project folder is named as EvraZoTests names a working folder: dms and a
                // five-digit project number. The attachment is a pw: path that cannot be found on
                // disk.
                var (a, b) = Project(env, "dms00012", @"pw:\\Server:DS\Documents\P1\Survey\b.dgn");
                // With b.dgn moved beside a.dgn, the reference is expected to resolve to
                // Design/b.dgn, in the parent's own folder, not in Survey.
                System.IO.File.Move(b, env.PathOf("dms00012/Design/b.dgn"));
                var file = new File { Name = "a.dgn", RelPath = @"Design\a.dgn", OrgLocalPath = a, OrgPWDocID = "7" };
                // The listing already names the reference by master model and element id, together
                // with the child's relative path and document id. GETREFS must keep these and add
                // the file name, model name and full path.
                var listed = new Model { ID = "0" };
                listed.References.References.Add(new Reference { masterRefModelID = "0", masterRefElementID = "5", childRelPath = @"Survey\b.dgn", childDocID = "8" });
                file.Models.Models.Add(listed);
                WriteList(env, file);
                System.IO.File.WriteAllText(env.PathOf("DGNInfoType.txt"), "PW");

                // Started without -IXMLFILE, the way the PW path is run, and DGNInfo.xml is still
                // the list that gets updated.
                Run(env, "GETREFS", withXmlFile: false);

                Assert.Equal("DONE", System.IO.File.ReadAllText(env.PathOf("DGNInfoCurFile.txt")));
                Model model = ReadList(env).Files[0].Models.Models.First();
                Reference reference = Assert.Single(model.References.References);
                Assert.Equal(new[] { "Default", @"Survey\b.dgn", "8", "b.dgn", "false", Path.GetFullPath(env.PathOf("dms00012/Design/b.dgn")) },
                    new[] { model.Name, reference.childRelPath, reference.childDocID, reference.RefFileName, reference.missingFile, reference.RefFullFileName });
            }
        }

        [Fact]
        public void FixRefsRepointsReferencesToTheirPlaceInTheZip()
        {
            using (var env = new TestEnvironment())
            {
                // Both attachments start as pw: paths; the second one is added to the same model
                // on the next lines.
                var (a, b) = Project(env, "PWExport", @"pw:\\Server:DS\Documents\P1\Survey\b.dgn");
                XDocument design = XDocument.Load(a);
                design.Root.Element("Model").Add(Attachment(6, @"pw:\\Server:DS\Documents\P1\Other\c.dgn", "Other"));
                design.Save(a);
                var file = new File { Name = "a.dgn", RelPath = @"Design\a.dgn", ExpLocalPath = a, ImpLocalPath = "" };
                var model = new Model { ID = "0", Name = "Default" };
                model.References.References.Add(new Reference { masterRefModelID = "0", masterRefElementID = "5", OrgRefRelPath = @"Survey\b.dgn" });
                // An empty OrgRefRelPath matches no listed file, so attachment 6 keeps its pw:
                // path and is logged as a failure.
                model.References.References.Add(new Reference { masterRefModelID = "0", masterRefElementID = "6", OrgRefRelPath = "" });
                file.Models.Models.Add(model);
                WriteList(env, file, new File { Name = "b.dgn", RelPath = @"Survey\b.dgn", ExpLocalPath = b });

                Run(env, "FIXREFS");

                Assert.Equal("DONE", System.IO.File.ReadAllText(env.PathOf("DGNInfoCurFile.txt")));
                // The Survey attachment now runs relative from Design to Survey, the layout the
                // listed RelPath values give the files, while the unmatched one is left as it was.
                Assert.Equal(new[] { @"..\Survey\b.dgn", @"pw:\\Server:DS\Documents\P1\Other\c.dgn" },
                    XDocument.Load(a).Descendants("Reference").Select(r => (string)r.Attribute("File")));
                Reference fixedReference = ReadList(env).Files[0].Models.Models[0].References.References[0];
                // The fixed reference records its new portable name, its own relative path and its
                // parent's relative path in the list.
                Assert.Equal(new[] { @"..\Survey\b.dgn", @"Survey\b.dgn", @"Design\a.dgn" },
                    new[] { fixedReference.ExpPortableName, fixedReference.ExpRefRelPath, fixedReference.ExpParentRelPath });
                // The change is logged first and the failure second, followed by a line indented
                // by three spaces.
                string[] log = System.IO.File.ReadAllLines(env.PathOf("DGNInfoLog.txt"));
                Assert.StartsWith("Changed reference Survey", log[0]);
                Assert.StartsWith("Failed to change reference", log[1]);
                Assert.StartsWith("   ", log[2]);
            }
        }
    }
}
