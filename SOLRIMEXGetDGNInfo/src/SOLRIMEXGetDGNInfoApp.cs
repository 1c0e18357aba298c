using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using QuanoDex.Models;
using File = QuanoDex.Models.File;

namespace SOLRIMEXGetDGNInfo
{
    [AddIn(MdlTaskID = "SOLRIMEXGetDGNInfo")]
    public class SOLRIMEXGetDGNInfoApp : AddIn
    {
        ///<summary>The Addin QuanoDex starts to read (GETREFS) or repoint (FIXREFS) the references of the design files listed in DGNInfo.xml.</summary>
        private SOLRIMEXGetDGNInfoApp(IntPtr mdlDesc) : base(mdlDesc)
        {
        }

        protected override int Run(string[] commandLine)
        {
            if (this.ApplicationType == MdlApplicationType.MicroStation)
            {
                string methodType = "";
                string xmlFile = "";
                foreach (string commandLineParam in commandLine)
                {
                    // Options are matched by prefix without regard to case, with the value attached
                    // directly after it, as in "-IXMLFILEC:\Temp\DGNInfo.xml".
                    if (commandLineParam.ToUpper().StartsWith("-IMETHODTYPE"))
                    {
                        methodType = commandLineParam.Trim().Remove(0, 12).ToUpper();
                    }
                    if (commandLineParam.ToUpper().StartsWith("-IXMLFILE"))
                    {
                        xmlFile = commandLineParam.Trim().Remove(0, 9);
                    }
                }
                // Started through ProjectWise the XML file is not named: it is DGNInfo.xml in the
                // folder the add-in was written to, which MS_ADDINPATH names.
                if (xmlFile == "")
                {
                    xmlFile = Path.Combine(ConfigurationManager.GetVariable("MS_ADDINPATH"), "DGNInfo.xml");
                }
                if (methodType != "GETREFS" && methodType != "FIXREFS")
                {
                    return 0;
                }

                // The status files sit beside the XML file. QuanoDex waits for the process ID, then
                // for this process to end, and reads the current file: the file being processed
                // while the run goes on, "DONE" once DGNInfo.xml is written back.
                string folder = Path.GetDirectoryName(xmlFile);
                System.IO.File.WriteAllText(Path.Combine(folder, "DGNInfoProcessID.txt"), Process.GetCurrentProcess().Id.ToString());
                List<string> log = new List<string>();

                // QuanoDex writes an empty file when it lists no design files.
                FilesList files = new FilesList();
                XmlSerializer serializer = new XmlSerializer(typeof(FilesList));
                if (new FileInfo(xmlFile).Length > 0)
                {
                    using (StreamReader reader = new StreamReader(xmlFile))
                    {
                        files = (FilesList)serializer.Deserialize(reader);
                    }
                }

                foreach (File file in files.Files)
                {
                    // GETREFS reads the project's copy of the file; FIXREFS changes the exported copy
                    // that goes into the zip.
                    string path = methodType == "GETREFS" && !string.IsNullOrEmpty(file.OrgLocalPath) ? file.OrgLocalPath : file.ExpLocalPath ?? "";
                    System.IO.File.WriteAllText(Path.Combine(folder, "DGNInfoCurFile.txt"), path);
                    try
                    {
                        DgnFile designFile = DgnFile.Create(DgnDocument.CreateForLocalFile(path), methodType == "GETREFS" ? DgnFileOpenMode.ReadOnly : DgnFileOpenMode.ReadWrite).DgnFile;
                        StatusInt openStatus;
                        designFile.LoadDgnFile(out openStatus);
                        if (openStatus != StatusInt.Success)
                        {
                            log.Add("Failed to open " + file.RelPath);
                            log.Add("   " + path);
                            continue;
                        }
                        if (methodType == "GETREFS")
                        {
                            getRefs(designFile, file);
                        }
                        else if (fixRefs(designFile, file, files, log) && designFile.ProcessChanges(DgnSaveReason.SaveDesignFile) != StatusInt.Success)
                        {
                            log.Add("Failed to save " + file.RelPath + ", its references were not changed");
                            log.Add("   " + path);
                        }
                        designFile.Release();
                    }
                    catch (Exception err)
                    {
                        log.Add("Unforeseen error occurred while processing " + file.RelPath);
                        log.Add("   " + err.Message);
                    }
                }

                using (StreamWriter writer = new StreamWriter(xmlFile))
                {
                    serializer.Serialize(writer, files);
                }
                System.IO.File.WriteAllLines(Path.Combine(folder, "DGNInfoLog.txt"), log);
                System.IO.File.WriteAllText(Path.Combine(folder, "DGNInfoCurFile.txt"), "DONE");
                // QuanoDex waits for the host to end, so the session is closed once the work is done.
                Utilities.ComApp.Quit();
            }
            return 0;
        }

        /// <summary>
        /// Fills in the file's models (ID, name, type), each model's references and its sheet. A model
        /// or reference already listed (ProjectWise lists them by model ID and reference element ID)
        /// is completed, the others are added.
        /// </summary>
        private static void getRefs(DgnFile designFile, File file)
        {
            foreach (ModelIndex modelIndex in designFile.GetModelIndexCollection())
            {
                StatusInt modelStatus;
                DgnModel dgnModel = designFile.LoadRootModelById(out modelStatus, modelIndex.Id);
                ModelInfo modelInfo = dgnModel.GetModelInfo();
                Model model = file.Models.Models.FirstOrDefault(x => x.ID == modelIndex.Id.ToString());
                if (model == null)
                {
                    model = new Model() { ID = modelIndex.Id.ToString() };
                    file.Models.Models.Add(model);
                }
                model.Name = modelIndex.Name;
                model.Type = modelInfo.ModelType.ToString();

                foreach (DgnAttachment attachment in dgnModel.GetDgnAttachments())
                {
                    Reference reference = findReference(model, attachment);
                    if (reference == null)
                    {
                        reference = new Reference() { masterRefModelID = model.ID, masterRefElementID = attachment.ElementId.ToString() };
                        model.References.References.Add(reference);
                    }
                    string fullFileName = attachment.GetAttachFullFileSpec();
                    DgnModel refModel = attachment.GetDgnModel();
                    reference.ParentModelID = model.ID;
                    reference.ParentModelName = model.Name;
                    reference.ParentModelType = model.Type;
                    reference.RefFileName = attachment.AttachFileName.Substring(attachment.AttachFileName.LastIndexOfAny(new[] { '\\', '/', ':' }) + 1);
                    reference.RefFullFileName = fullFileName;
                    reference.RefModelName = refModel == null ? attachment.AttachModelName : refModel.GetModelInfo().Name;
                    reference.RefModelID = refModel == null ? "" : refModel.GetModelId().ToString();
                    reference.LogicalName = attachment.LogicalName;
                    reference.missingFile = (fullFileName == "").ToString().ToLower();
                    reference.missingModel = (refModel == null).ToString().ToLower();
                    reference.OrgParentRelPath = file.RelPath;
                    reference.OrgPortableName = attachment.AttachFileName;
                }

                model.Sheets.Sheets.Clear();
                SheetDefinition sheetDefinition = modelInfo.GetSheetDefinition();
                if (sheetDefinition != null)
                {
                    model.Sheets.Sheets.Add(new Sheet()
                    {
                        ModelID = model.ID,
                        ModelName = model.Name,
                        SheetNumber = sheetDefinition.SheetNumber,
                        SheetSubNumber = sheetDefinition.SheetSubNumber,
                        SheetTitle1 = sheetDefinition.SheetTitle1,
                        SheetTitle2 = sheetDefinition.SheetTitle2,
                        SheetTitle3 = sheetDefinition.SheetTitle3,
                        CellName = sheetDefinition.BorderCellName,
                        ElementID = sheetDefinition.BorderElementId,
                        ItemTypeInstanceID = sheetDefinition.ItemTypeInstanceId
                    });
                }
            }
        }

        /// <summary>
        /// Repoints each reference whose file is also in the zip (its OrgRefRelPath is the RelPath of
        /// a listed file) to that file's place relative to this one, and records it in the Exp*
        /// fields. Returns true when a reference was changed.
        /// </summary>
        private static bool fixRefs(DgnFile designFile, File file, FilesList files, List<string> log)
        {
            bool changed = false;
            foreach (ModelIndex modelIndex in designFile.GetModelIndexCollection())
            {
                StatusInt modelStatus;
                DgnModel dgnModel = designFile.LoadRootModelById(out modelStatus, modelIndex.Id);
                Model model = file.Models.Models.FirstOrDefault(x => x.ID == modelIndex.Id.ToString());
                foreach (DgnAttachment attachment in dgnModel.GetDgnAttachments())
                {
                    Reference reference = model == null ? null : findReference(model, attachment);
                    if (reference == null || string.IsNullOrEmpty(reference.OrgRefRelPath) || !files.Files.Exists(x => string.Equals(x.RelPath, reference.OrgRefRelPath, StringComparison.OrdinalIgnoreCase)))
                    {
                        log.Add("Failed to change reference " + attachment.AttachFileName + " in model " + modelIndex.Name + " of " + file.RelPath);
                        log.Add("   The referenced file is not in the zip");
                        continue;
                    }
                    string portableName = relativePath(file.RelPath, reference.OrgRefRelPath);
                    attachment.SetAttachFileName(portableName);
                    reference.ExpParentRelPath = file.RelPath;
                    reference.ExpRefRelPath = reference.OrgRefRelPath;
                    reference.ExpPortableName = portableName;
                    log.Add("Changed reference " + attachment.LogicalName + " in " + file.RelPath + " to " + portableName);
                    changed = true;
                }
            }
            return changed;
        }

        private static Reference findReference(Model model, DgnAttachment attachment)
        {
            return model.References.References.FirstOrDefault(x => x.masterRefModelID == model.ID && x.masterRefElementID == attachment.ElementId.ToString());
        }

        /// <summary>The path of a file relative to another's folder, both relative to the zip's root: "Design\Roadway\a.dgn" to "Design\Survey\b.dgn" gives "..\Survey\b.dgn".</summary>
        private static string relativePath(string fromFile, string toFile)
        {
            string[] from = fromFile.Trim('\\').Split('\\');
            string[] to = toFile.Trim('\\').Split('\\');
            int common = 0;
            while (common < from.Length - 1 && common < to.Length - 1 && string.Equals(from[common], to[common], StringComparison.OrdinalIgnoreCase))
            {
                common++;
            }
            return string.Join("\\", Enumerable.Repeat("..", from.Length - 1 - common).Concat(to.Skip(common)));
        }
    }
}
