/*
 * Builds a zip of chosen project files, adds a fixed disclaimer text and a copy of the current
 * index workbook, and then stores the zip either in a document store folder through the PWWrappers
 * calls or in a local folder, picking a numbered name when the base name is taken. Three recursive
 * helpers walk the FolderItem tree: one marks a file matched by relative path and can copy
 * descriptions onto it, one collects the checked files, and one finds a file by path. createZIP
 * stages everything in a fresh temp folder and reads the state set on this view model (cty, PID,
 * the folders, the store id and log). GetLocalPath maps a web address of the workbook to a local
 * synced folder through the registry.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using QuanoDex.Globals;
using QuanoDex.Models;
using ICSharpCode.SharpZipLib.Zip;
using System.ComponentModel.Design;
using ODOTPWWrappers;
using File = System.IO.File;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Backing field; createZIP passes it directly to the document creation call, while the
        /// property is used for the branch choice.
        /// </summary>
        private int _selectedZipFolderPWID;
        /// <summary>
        /// Each FileItem.RelPath is appended to this by plain concatenation with no separator
        /// added, so the two together must form a full source path; selectedZipFolder is joined to
        /// the zip name the same way.
        /// </summary>
        public string selectedPIDFolder { get; set; }
        public string selectedZipFolder { get; set; }
        /// <summary>
        /// A value above zero sends the finished zip to the store folder with this id; zero or
        /// below copies it to selectedZipFolder instead.
        /// </summary>
        public int selectedZipFolderPWID { get { return _selectedZipFolderPWID; } set { _selectedZipFolderPWID = value; } }
        /// <summary>
        /// cty and PID make up every generated name, such as cty-PID-CADDFiles.zip for the zip and
        /// cty-PID-ProjectIndex plus the workbook's extension for the index copy.
        /// </summary>
        public string cty { get; set; }
        public string PID { get; set; }
        /// <summary>
        /// When true, a file matched by checkonandUpdateExistingFile takes over the type,
        /// descriptions, title, comments and sheet fields of the existing entry; when false it is
        /// only checked.
        /// </summary>
        public bool retainDesc { get; set; }
        /// <summary>
        /// Every outcome of createZIP is reported here as a message, warning or error entry with a
        /// colour, rather than by throwing.
        /// </summary>
        public ObservableCollection<Logger> log { get; set; }
        /// <summary>
        /// Searches the tree depth-first in item order, descending into each subfolder as it is
        /// met, and checks the first file whose path matches RelPath; returns true when a match was
        /// found anywhere below curFolder.
        /// </summary>
        public bool checkonandUpdateExistingFile(string RelPath, FileItem existingFile, FolderItem curFolder)
        {
            foreach (Item item in curFolder.Items)
            {
                if (item is FileItem)
                {
                    // The comparison is case-insensitive through ToUpper, so a\b.dgn matches
                    // A\B.DGN.
                    if (item.RelPath.ToUpper() == RelPath.ToUpper())
                    {
                        (item as FileItem).ischecked = true;
                        if (retainDesc)
                        {
                            (item as FileItem).fileType = existingFile.fileType;
                            (item as FileItem).Desc = existingFile.Desc;
                            (item as FileItem).xmlDesc = existingFile.xmlDesc;
                            (item as FileItem).FileTitle = existingFile.FileTitle;
                            (item as FileItem).FileComments = existingFile.FileComments;
                            (item as FileItem).SheetNum = existingFile.SheetNum;
                            (item as FileItem).SheetSubNum = existingFile.SheetSubNum;
                            (item as FileItem).SheetTitle = existingFile.SheetTitle;
                        }
                        // Returning true stops the search at the first match, and the check on the
                        // recursive call passes that stop up through every parent, so a later
                        // entry with the same path is left untouched.
                        return true;
                    }
                }
                else if (item is FolderItem)
                {
                    if (checkonandUpdateExistingFile(RelPath, existingFile, (FolderItem)item))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Collects every checked file anywhere below curFolder; an empty folder or one with
        /// nothing checked gives an empty list, never null.
        /// </summary>
        List<FileItem> checkonFiles(FolderItem curFolder)
        {
            List<FileItem> checkedFiles = new List<FileItem>();
            foreach (Item item in curFolder.Items)
            {
                if (item is FileItem)
                {
                    if ((item as FileItem).ischecked == true)
                    {
                        checkedFiles.Add((FileItem)item);
                    }
                }
                else if (item is FolderItem)
                {
                    // Results from a subfolder are appended where the subfolder sits, so the list
                    // follows the tree's depth-first order.
                    checkedFiles.AddRange(checkonFiles((FolderItem)item));
                }
            }
            return checkedFiles;
        }
        /// <summary>
        /// Returns the first file below foldertoProcess whose path matches relpath
        /// case-insensitively, searching subfolders as they are met, or null when none matches.
        /// </summary>
        public FileItem findFilefromTreeView(string relpath, FolderItem foldertoProcess)
        {
            foreach (Item item in foldertoProcess.Items)
            {
                if (item is FolderItem)
                {
                    FileItem nf = findFilefromTreeView(relpath, (FolderItem)item);
                    if (nf != null)
                    {
                        return nf;
                    }
                }
                else
                {
                    // Every item that is not a FolderItem is handled as a file here.
                    if (item.RelPath.ToUpper() == relpath.ToUpper())
                    {
                        return (FileItem)item;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns true only when every listed file was found, the zip was placed and no exception
        /// occurred; a missing index workbook is logged as an error but does not change the result.
        /// </summary>
        public bool createZIP(List<FileItem> filesToZip)
        {
            bool success = true;
            bool dontCleanup = false;
            List<FileItem> notfound = new List<FileItem>();
            // A new GUID folder per call keeps staged copies and the zip apart from those of
            // earlier runs. A failure to create it is ignored here and then surfaces at
            // ZipFile.Create, which sits outside the try below, so that error goes to the caller
            // rather than to the log.
            string tempFolder = Path.GetTempPath() + Guid.NewGuid().ToString() + "\\";
            try
            {
                Directory.CreateDirectory(tempFolder);
            }
            catch
            {

            }
            try
            {
                // In a newly made folder there is normally nothing to delete; any error is
                // ignored.
                File.Delete(tempFolder + cty + "-" + PID + "-CADDFiles.zip");
            }
            catch
            {

            }
            ZipFile z = ZipFile.Create(tempFolder + cty + "-" + PID + "-CADDFiles.zip");
            try
            {
                // Between BeginUpdate and CommitUpdate the adds are only queued and the files are
                // read at the commit, so every staged file must still exist at that point.
                z.BeginUpdate();
                foreach (FileItem f in filesToZip)
                {
                    // A missing file does not stop the zip: it is logged, recorded in notfound and
                    // makes the result false, and the rest are still added.
                    if (File.Exists(selectedPIDFolder + f.RelPath))
                    {
                        // GPK files are added from a copy in the temp folder rather than from the
                        // project folder. Each copy gets a name of its own: the zip reads the
                        // copies only at the commit, and GPKs in different folders may share a
                        // name.
                        if (f.Name.ToUpper().Contains(".GPK"))
                        {
                            string fileName = Guid.NewGuid().ToString() + "-" + Path.GetFileName(selectedPIDFolder + f.RelPath);
                            File.Delete(tempFolder + fileName);
                            File.Copy(selectedPIDFolder + f.RelPath, tempFolder + fileName, true);
                            // The entry name is the relative path with a leading backslash, so the
                            // zip mirrors the project folder layout even though the data comes
                            // from the renamed copy.
                            z.Add(tempFolder + fileName, "\\" + f.RelPath);
                        }
                        else
                        {
                            z.Add(selectedPIDFolder + f.RelPath, "\\" + f.RelPath);
                        }
                    }
                    else
                    {
                        success = false;
                        log.Add(new Logger() { Type = LogTypes.Warning, message = "Could not add file to zip, \n " + f.RelPath, BrushColor = Brushes.Orange });
                        notfound.Add(f);
                    }
                }
                // The disclaimer is written anew on each run and stored at the zip root under its
                // plain name.
                File.Delete(tempFolder + "disclaimer.txt");
                using (StreamWriter sw = File.CreateText(tempFolder + "disclaimer.txt"))
                {
                    sw.WriteLine(@"Note:  The information provided is for general information purposes only. Unless otherwise specifically designated as a Bid Document through an Addenda, Proposal, Special Provision, Plans, or Supplemental Specification, this information shall NOT be considered a Bid Document (as defined by the C&MS) nor Contract Document (as defined by the C&MS) upon Contract execution.  It is being provided in good faith, however the Department makes no representation or warranty of any kind, express or implied, regarding the accuracy, adequacy, validity, reliability or completeness of any information.  The Northwind Highway Agency assumes no responsibility for errors or omissions in the contents and any action taken upon the information provided is strictly at the users risk.  Computer viruses may be transmitted through electronic media.  The Department makes every attempt to reduce potential computer viruses within its computer systems, but the Department accepts no liability for damage caused by any virus transmitted through the sharing of this information.");
                }
                z.Add(tempFolder + "disclaimer.txt", "disclaimer.txt");
                // Unsaved workbook changes are saved first so the copy taken below contains them.
                if (GlobalVars.xlWorkBook.Saved == false)
                {
                    GlobalVars.xlWorkBook.Save();
                }
                string INDloc = GlobalVars.xlWorkBook.FullName;
                string INDext = Path.GetExtension(INDloc);
                // A FullName containing HTTP in any case is taken as a web address and mapped to a
                // local path; if no mapping is found GetLocalPath returns an empty string, the
                // existence check below fails and the error is logged.
                if (INDloc.ToUpper().Contains("HTTP"))
                {
                    INDloc = GetLocalPath(INDloc);
                }
                if (File.Exists(@INDloc))
                {
                    // The workbook is copied under a fixed temp name and stored as
                    // cty-PID-ProjectIndex with its own extension, so a workbook ending in .xlsm
                    // becomes cty-PID-ProjectIndex.xlsm at the zip root.
                    File.Copy(@INDloc, tempFolder + "tempIndex" + INDext, true);
                    z.Add(tempFolder + "tempIndex" + INDext, cty + "-" + PID + "-ProjectIndex" + INDext);
                }
                else
                {
                    log.Add(new Logger() { Type = LogTypes.Error, message = "Index file not found and couldn't be added to root of zip file", BrushColor = Brushes.Red });
                }
                // The commit writes the archive, and Close releases it before it is uploaded or
                // copied.
                z.CommitUpdate();
                z.Close();
                if (selectedZipFolderPWID > 0)
                {
                    string zipName = "";
                    // check whether it exists, then assign sequentially name appended to numbers
                    int docs = ODOTPWWrappers.PWWrappers.aaApi_SelectDocumentsByProjectId(selectedZipFolderPWID);
                    // Only documents whose numeric property 18 is 0 are considered. Their names
                    // that start with cty-PID-CADDFiles and end in .zip, numbered or not, are
                    // collected for the numbering check below.
                    if (docs > 0)
                    {
                        List<string> names = new List<string>();
                        // b runs from 0 to docs - 1 as an index into the selection made by the
                        // previous call.
                        for (int b = 0; b <= docs - 1; b++)
                        {
                            if (ODOTPWWrappers.PWWrappers.aaApi_GetDocumentNumericProperty(18, b) == 0)
                            {
                                string name = ODOTPWWrappers.PWWrappers.aaApi_GetDocumentStringProperty(21, b);
                                if (name != null && name.ToUpper().StartsWith((cty + "-" + PID + "-CADDFiles").ToUpper()) && name.ToUpper().EndsWith(".ZIP"))
                                {
                                    names.Add(name);
                                }
                            }
                            else
                            { }
                        }
                        // If the base name is already among the collected names, i starts at 2 and
                        // counts up to the first free number. Example: with CADDFiles.zip and
                        // CADDFiles2.zip present, 2 is taken and 3 is free, giving
                        // cty-PID-CADDFiles3.zip; the number 1 is never used.
                        if (names.Exists(x => x.ToUpper() == (cty + "-" + PID + "-CADDFiles.zip").ToUpper()))
                        {
                            int i = 1;
                            bool searching = true;
                            do
                            {
                                i = i + 1;
                                if (!names.Exists(x => x.ToUpper() == (cty + "-" + PID + "-CADDFiles" + i.ToString() + ".zip").ToUpper()))
                                {
                                    zipName = cty + "-" + PID + "-CADDFiles" + i.ToString() + ".zip";
                                    searching = false;
                                }
                            }
                            while (searching);
                        }
                        else
                        {
                            zipName = cty + "-" + PID + "-CADDFiles.zip";
                        }
                    }
                    else
                    {
                        // No documents selected (zero or below) means the base name is used
                        // without any numbering check.
                        zipName = cty + "-" + PID + "-CADDFiles.zip";
                    }
                    int documentId = 0;
                    int storageId = 0;
                    StringBuilder strExt = new StringBuilder();
                    strExt.Append("zip");
                    var Ext = ODOTPWWrappers.PWWrappers.aaApi_GetFExtensionApplication(strExt);
                    int departmentId = 0;
                    int workspaceProfileId = 0;
                    // The upload reads the temp zip under its base name, while fileName carries
                    // the possibly numbered name chosen above.
                    string filePath = tempFolder + cty + "-" + PID + "-CADDFiles.zip";
                    string fileName = zipName;
                    string description = null;
                    string version = null;
                    StringBuilder workingFile = new StringBuilder(2048, 2048);
                    int attributeId = 0;
                    // The created document's name comes from the value chosen above; workingFile
                    // is a fixed 2048-character buffer whose capacity is passed along with it.
                    var status = ODOTPWWrappers.PWWrappers.aaApi_CreateDocument(ref documentId, this._selectedZipFolderPWID, storageId, 0, 0, Ext, departmentId, workspaceProfileId, filePath, fileName, fileName, description, version, false, 2u, workingFile, workingFile.MaxCapacity, ref attributeId);
                    if (status)
                    {
                        log.Add(new Logger() { Type = LogTypes.Message, message = "Zip file created, \n " + selectedZipFolder + zipName, BrushColor = Brushes.White });
                        File.Delete(tempFolder + cty + "-" + PID + "-CADDFiles.zip");
                    }
                    else
                    {
                        log.Add(new Logger() { Type = LogTypes.Error, message = "Zip file created but failed to save to PW, zip file saved to temp location, \n " + filePath, BrushColor = Brushes.Red });
                        success = false;
                        // The temp folder is kept so that the zip still exists at the path given
                        // in the error message.
                        dontCleanup = true;
                    }
                }
                else
                {
                    // For the local target, existence is checked on disk rather than through the
                    // store.
                    if (!File.Exists(selectedZipFolder + cty + "-" + PID + "-CADDFiles.zip"))
                    {
                        File.Copy(tempFolder + cty + "-" + PID + "-CADDFiles.zip", selectedZipFolder + cty + "-" + PID + "-CADDFiles.zip", true);
                        log.Add(new Logger() { Type = LogTypes.Message, message = "Zip file created, \n " + selectedZipFolder + cty + "-" + PID + "-CADDFiles.zip", BrushColor = Brushes.White });
                    }
                    else
                    {
                        // Same numbering as for the store: the loop increments before each check,
                        // so it tries CADDFiles2.zip, then 3 and so on, and stops at the first
                        // name not on disk; with the base name and 2 present it picks 3.
                        int i = 1;
                        do
                        {
                            i = i + 1;
                        }
                        while (File.Exists(selectedZipFolder + cty + "-" + PID + "-CADDFiles" + i.ToString() + ".zip"));
                        File.Copy(tempFolder + cty + "-" + PID + "-CADDFiles.zip", selectedZipFolder + cty + "-" + PID + "-CADDFiles" + i.ToString() + ".zip", true);
                        log.Add(new Logger() { Type = LogTypes.Message, message = "Zip file created, \n " + selectedZipFolder + cty + "-" + PID + "-CADDFiles" + i.ToString() + ".zip", BrushColor = Brushes.White });
                    }
                    // Only the temp zip is removed here; the folder and staged copies go in the
                    // cleanup at the end.
                    File.Delete(tempFolder + cty + "-" + PID + "-CADDFiles.zip");
                }
            }
            catch (Exception ex)
            {
                // Any failure after the zip was created lands here: it is logged, the result
                // becomes false and the partial zip is discarded.
                log.Add(new Logger() { Type = LogTypes.Error, message = "Unforeseen error happened while creating zip file, \n " + ex.Message.ToString(), BrushColor = Brushes.Red });
                success = false;
                // The zip is closed first, or its open handle stops the delete.
                z.Close();
                File.Delete(tempFolder + cty + "-" + PID + "-CADDFiles.zip");
            }
            if (!(dontCleanup))
            { 
                try
                {
                    // Removes the folder with all staged copies and the disclaimer; errors are
                    // ignored, so leftovers do not fail the call.
                    Directory.Delete(tempFolder, true);
                }
                catch
                {
                }
            }
            return success;
        }
        /// <summary>
        /// Looks through the OneDrive sync entries in the current user's 64-bit registry view for
        /// one whose UrlNamespace occurs in webPath, and replaces that part with the entry's
        /// MountPoint.
        /// </summary>
        public string GetLocalPath(string webPath)
        {
            string result = "";
            try
            {
                using (RegistryKey userRoot = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                using (RegistryKey onedriveKey = userRoot.OpenSubKey(@"Software\SyncEngines\Providers\OneDrive"))
                {
                    // Each provider subkey is tried in turn; an error on one entry is skipped and
                    // the next one is tried.
                    foreach (string keyName in onedriveKey.GetSubKeyNames())
                    {
                        try
                        {
                            using (RegistryKey mountoint = onedriveKey.OpenSubKey(keyName))
                            {
                                if (mountoint != null)
                                {
                                    string UrlNamespace = "";
                                    string MountPoint = "";
                                    // Entries without a non-empty UrlNamespace or MountPoint are
                                    // skipped.
                                    if (mountoint.GetValue("UrlNamespace", UrlNamespace) == null || (string)mountoint.GetValue("UrlNamespace", UrlNamespace) == "")
                                    {
                                        // not this
                                    }
                                    else
                                    {
                                        if (mountoint.GetValue("MountPoint", MountPoint) == null || (string)mountoint.GetValue("MountPoint", MountPoint) == "")
                                        {
                                            // not this
                                        }
                                        else
                                        {
                                            UrlNamespace = (string)mountoint.GetValue("UrlNamespace", "");
                                            MountPoint = (string)mountoint.GetValue("MountPoint", "");
                                            if (webPath.IndexOf(UrlNamespace) > -1)
                                            {

                                                // The text after the namespace's length becomes the
                                                // relative part. Example: for a webPath made of
                                                // UrlNamespace followed by a/b.xlsx, relPath is
                                                // a/b.xlsx, turned into a\b.xlsx and joined as
                                                // MountPoint\a\b.xlsx; the first matching entry ends
                                                // the loop.
                                                string relPath = webPath.Substring(UrlNamespace.Length);
                                                relPath = relPath.Replace('/', '\\');
                                                webPath = MountPoint + "\\" + relPath;
                                                result = webPath;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // An empty string comes back when no entry matches or when the provider key cannot be
            // opened, since the outer catch ends the search silently.
            return result;
        }
    }
}
