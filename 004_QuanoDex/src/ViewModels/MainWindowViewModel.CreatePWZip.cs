/*
 * Builds one zip of PW documents, with a copy of the open workbook and a fixed notice text, and
 * stores it either as a new PW document or in a local folder. createPWZIP fetches each listed
 * document into a per-call temp folder and records DGN files in a FilesList. That list is written
 * as XML rows to the workbook's "DGNInfo" sheet and to DGNInfo.xml. The selected installed program
 * is then run with an add-in extracted from embedded resources, and status files it leaves in the
 * temp folder are read back. The method relies on state of the partial class: log, cty, PID, the
 * selected folders and program, and GlobalVars' workbook.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using QuanoDex.Globals;
using QuanoDex.Models;
using ODOTPWWrappers;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Returns true only if every document was fetched or found locally, the DGN step reported
        /// no error, and the zip was stored without an exception or failed upload. Failures are
        /// reported through log entries, not exceptions, except where noted. Each call gets its own
        /// temp folder, so repeated calls do not share files. An empty list fetches nothing and
        /// then throws when the first item is read for baseFolderPath.
        /// </summary>
        public bool createPWZIP(List<FileItem> filesToZip)
        {
            // User numeric setting 151 is switched to 1 for the fetch loop only if it was 0. The
            // flag remembers this so the same setting can be put back to 0 once every document has
            // been fetched.
            bool userDisabledPWeWC = false;
            if (PWWrappers.aaApi_GetUserNumericSetting(151) == 0)
            {
                userDisabledPWeWC = true;
                PWWrappers.aaApi_SetUserNumericSetting(151, 1);
            }
            bool fileCopiedSuccess = true;
            bool dontCleanup = false;
            List<FileItem> failedToCopyFiles = new List<FileItem>();
            // A new GUID folder under the system temp path; it ends with a backslash, so every
            // later path is built by appending a file or folder name directly.
            string tempFolderPath = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + "\\";
            try
            {
                // Any error here, including the folder not existing yet, is swallowed, so creation
                // below always starts from a clean PWExport folder.
                System.IO.Directory.Delete(tempFolderPath + "PWExport", true);
            }
            catch
            { }
            System.IO.Directory.CreateDirectory(tempFolderPath + "PWExport");
            try
            {
                System.IO.File.Delete(tempFolderPath + cty + "-" + PID + "-CADDFiles.zip");
            }
            catch { }
            // The zip is named from cty and PID, e.g. cty "AB" and PID "1234" give
            // "AB-1234-CADDFiles.zip". The same name is rebuilt by concatenation in every later
            // step, so a change here must be matched everywhere below.
            ZipFile zipFile = ZipFile.Create(tempFolderPath + cty + "-" + PID + "-CADDFiles.zip");
            FilesList dgnFilesList = new FilesList();
            foreach (FileItem fi in filesToZip)
            {
                StringBuilder sPath = new StringBuilder(1024);
                // Mirrors each document's relative folder under PWExport. For example, RelPath
                // "Design\Sheets\a.dgn" gives "<temp>PWExport\Design\Sheets\", which is created
                // before fetching so the server copy has somewhere to land.
                string folder = tempFolderPath + "PWExport\\" + System.IO.Path.GetDirectoryName(fi.RelPath) + "\\";
                System.IO.Directory.CreateDirectory(folder);
                // Fetches a copy into the mirrored folder. On success sPath holds the local file
                // path, up to the 1024-character buffer, and that path is what is later added to
                // the zip.
                if (PWWrappers.aaApi_FetchDocumentFromServer(PWConstants.FetchDocumentFlags.View | PWConstants.FetchDocumentFlags.GiveOut, fi.PWFolderID, fi.PWDocID, folder, sPath, 1024))
                {
                    fi.isCopiedOut = true;
                    fi.CopiedOutPath = sPath.ToString();
                }
                else
                {
                    // Fallback when the fetch fails: asks for the document's file name and accepts
                    // it only if that file already exists on this machine.
                    sPath = new StringBuilder(1024);
                    if (PWWrappers.aaApi_GetDocumentFileName(fi.PWFolderID, fi.PWDocID, sPath, 1024) && System.IO.File.Exists(sPath.ToString()))
                    {
                        fi.isCopiedOut = true;
                        fi.CopiedOutPath = sPath.ToString();
                    }
                    else
                    {
                        // A document that is neither fetched nor found locally fails the overall
                        // result, is logged and recorded, and is skipped when entries are added to
                        // the zip because isCopiedOut is false.
                        fileCopiedSuccess = false;
                        log.Add(new Logger() { Type = LogTypes.Warning, message = "Could not add file to zip, \n " + fi.RelPath, BrushColor = Brushes.Orange });
                        failedToCopyFiles.Add(fi);
                        fi.isCopiedOut = false;
                        fi.CopiedOutPath = "";
                    }
                }
                // Extension test is case-insensitive. A DGN that failed to fetch is still listed,
                // with an empty ExpLocalPath.
                if (fi.fileExtention.ToUpper() == ".DGN")
                {
                    File dgnFile = new File();
                    dgnFile.ExpLocalPath = fi.CopiedOutPath;
                    dgnFile.ImpLocalPath = "";
                    dgnFile.ImpPWDocID = "";
                    dgnFile.ImpPWFolderID = "";
                    dgnFile.ImpPWPath = "";
                    dgnFile.Name = fi.Name;
                    dgnFile.OrgLocalPath = fi.LocalPath;
                    dgnFile.OrgPath = fi.FullPath;
                    dgnFile.OrgPWDocID = fi.PWDocID.ToString();
                    dgnFile.OrgPWFolderID = fi.PWFolderID.ToString();
                    dgnFile.RelPath = fi.RelPath;
                    dgnFile.Models.Models = fi.Models.ToList();
                    dgnFilesList.Files.Add(dgnFile);
                }
            }
            // Restores setting 151 only when this call changed it, leaving a user's existing value
            // of 1 alone.
            if (userDisabledPWeWC)
            {
                PWWrappers.aaApi_SetUserNumericSetting(151, 0);
            }

            // Removes every occurrence of the first item's RelPath from its FullPath, e.g.
            // "C:\W\Proj\a.dgn" minus "Proj\a.dgn" gives "C:\W\".
            string baseFolderPath = filesToZip[0].FullPath.Replace(filesToZip[0].RelPath, "");

            // Declared dynamic because the sheet is a late-bound COM object from the workbook in
            // GlobalVars.
            dynamic shtDGNInfo = null;
            try
            {
                XmlSerializer xsSubmit = new XmlSerializer(typeof(FilesList));
                using (var sww = new System.IO.StringWriter())
                {
                    xsSubmit.Serialize(sww, dgnFilesList);
                    var sFilesListXML = sww.ToString();
                    // The serialized XML is split into one string per line, dropping empty lines,
                    // so each line can go into its own cell.
                    var sFilesListXMLRows = sFilesListXML.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                    // The workbook must have a sheet named "DGNInfo". If the lookup throws, the
                    // outer catch only releases the reference and the rest of the method goes on.
                    shtDGNInfo = GlobalVars.xlWorkBook.Sheets["DGNInfo"];
                    try
                    {
                        // Column A is cleared first so rows left over from a longer earlier list
                        // do not remain below the new ones.
                        shtDGNInfo.Range("A:A").ClearContents();
                    }
                    catch { }
                    try
                    {
                        // Transpose turns the one-dimensional array into a single column. For
                        // example, 40 XML lines fill A1:A40, one line per cell. A write failure is
                        // ignored.
                        shtDGNInfo.Range("A1:A" + sFilesListXMLRows.Count().ToString()).Value = GlobalVars.xlApp.Transpose(sFilesListXMLRows);
                    }
                    catch { }
                }
                try
                {
                    // The COM reference is released on both the normal and the exception path.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shtDGNInfo);
                }
                catch { }
            }
            catch
            {
                try
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shtDGNInfo);
                }
                catch { }
            }

            // Collects failures of the DGN step; at the end it only turns the result false. The
            // zip is still built and stored.
            bool error = false;
            // The DGN step runs only if at least one fetched or listed item had a .DGN extension.
            // Otherwise a plain message is logged and error stays false.
            if (dgnFilesList.Files.Count() > 0)
            {
                // The add-in reads this XML file. If savexmlFile reports failure, an error is
                // logged and neither the add-in nor the sheet refresh runs.
                if (savexmlFile(dgnFilesList, tempFolderPath + "DGNInfo.xml"))
                {
                    var assembly = System.Reflection.Assembly.GetExecutingAssembly();
                    var resources = assembly.GetManifestResourceNames();
                    // Every embedded resource whose name contains "EmbeddedFiles" is written to
                    // the temp folder without its namespace prefix, e.g.
                    // "QuanoDex.EmbeddedFiles.SOLRIMEXGetDGNInfo.dll" becomes
                    // "SOLRIMEXGetDGNInfo.dll". Write errors are ignored, and the Exists check on
                    // the dll below decides whether the step can run.
                    foreach (string r in resources)
                    {
                        if (r.ToUpper().Contains("EmbeddedFiles".ToUpper()))
                        {
                            string fName = r.Replace("QuanoDex.EmbeddedFiles.", "");
                            try
                            {
                                // Copies the resource one byte at a time for res.Length bytes into
                                // a new or truncated file of the same short name in the temp
                                // folder.
                                using (System.IO.Stream res = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(r))
                                {
                                    System.IO.FileStream fileStream = new System.IO.FileStream(tempFolderPath + fName, System.IO.FileMode.Create);
                                    for (int i = 0; i < res.Length; i++)
                                    {
                                        fileStream.WriteByte((byte)res.ReadByte());
                                    }
                                    fileStream.Close();
                                }
                            }
                            catch (Exception e) { }
                        }
                    }

                    // The add-in runs only if its dll was extracted; otherwise the failure is
                    // shown in resultText and the log.
                    if (System.IO.File.Exists(tempFolderPath + "SOLRIMEXGetDGNInfo.dll"))
                    {
                        // Marker protocol: the file starts as "START". After the program exits,
                        // "DONE" means the add-in finished, an unchanged "START" means it never
                        // got going, and any other text is taken as the file it was working on
                        // when it stopped. Earlier DGNInfo.txt and DGNInfoProcessID.txt are
                        // deleted first, ignoring errors.
                        System.IO.File.WriteAllText(tempFolderPath + "DGNInfoCurFile.txt", "START");
                        try
                        {
                            System.IO.File.Delete(tempFolderPath + "DGNInfo.txt");
                        }
                        catch { }
                        try
                        {
                            System.IO.File.Delete(tempFolderPath + "DGNInfoProcessID.txt");
                        }
                        catch { }
                        Models.ConnectPrograms cp = InstalledBentleyProducts[selectedProgramIndex];
                        // Without a selected PID folder the program is not started. The marker
                        // then still reads "START" and the "background process failed" error is
                        // logged.
                        if (selectedPIDFolderPWID > 0)
                        {
                            // Run SOLRIMEXGetDGNInfo
                            string sArg = @" ""-WSMS_ADDINPATH=" + tempFolderPath + @"\"" -WASOLRIMEXGetDGNInfo -IMETHODTYPEFIXREFS ""-IXMLFILE" + tempFolderPath + @"DGNInfo.xml""";
                            Process process = new Process();
                            process.StartInfo.FileName = cp.apppath;
                            process.StartInfo.Arguments = sArg;
                            process.Start();
                            // Blocks the calling thread until the external program exits, with no
                            // time limit.
                            process.WaitForExit();
                            process.Dispose();
                        }
                        if (System.IO.File.Exists(tempFolderPath + "DGNInfoCurFile.txt"))
                        {
                            string curFile = System.IO.File.ReadAllText(tempFolderPath + "DGNInfoCurFile.txt");
                            // On "DONE", DGNInfoLog.txt must exist. If it is missing, the
                            // reference change cannot be checked and an error is raised. If it
                            // exists, its lines are copied into the log.
                            if (curFile == "DONE")
                            {
                                if (!System.IO.File.Exists(tempFolderPath + "DGNInfoLog.txt"))
                                {
                                    log.Add(new Logger() { Type = LogTypes.Error, message = "Unable to verify if PW references were switched to local references!", BrushColor = Brushes.Red });
                                    error = true;
                                }
                                else
                                {
                                    if (System.IO.File.Exists(tempFolderPath + "DGNInfoLog.txt"))
                                    {
                                        string txtDGNInfoLog = System.IO.File.ReadAllText(tempFolderPath + "DGNInfoLog.txt");
                                        // Lines are split on '\n' only, so each line's trailing
                                        // '\r' is removed when it is copied into a message.
                                        var lines = txtDGNInfoLog.Split('\n');
                                        for (int i = 0; i < lines.Length; i++)
                                        {
                                            string logMessage = "";
                                            SolidColorBrush brushColor = Brushes.White;
                                            LogTypes type = LogTypes.Message;
                                            if (lines[i].Trim() == "")
                                            {
                                                continue;
                                            }
                                            // Lines starting with "Failed" or "Unforeseen error
                                            // occurred", in any case, become orange warnings. A
                                            // following line indented by three spaces is folded
                                            // into the same entry and skipped. For example,
                                            // "Failed x.dgn\r" then "   bad ref\r" give one entry
                                            // "  Failed x.dgn\n     bad ref". All other non-blank
                                            // lines become white messages indented by two spaces.
                                            if (lines[i].ToUpper().StartsWith("Failed".ToUpper()) || lines[i].ToUpper().StartsWith("Unforeseen error occurred".ToUpper()))
                                            {
                                                type = LogTypes.Warning;
                                                brushColor = Brushes.Orange;
                                                logMessage = "  " + lines[i].Replace("\r", "");
                                                if (i + 1 < lines.Length && lines[i + 1].StartsWith("   "))
                                                {
                                                    logMessage = logMessage + "\n  " + lines[i + 1].Replace("\r", "");
                                                    i++;
                                                }
                                            }
                                            else
                                            {
                                                type = LogTypes.Message;
                                                brushColor = Brushes.White;
                                                logMessage = "  " + lines[i].Replace("\r", "");
                                            }

                                            Logger l = new Logger { Type = type, BrushColor = brushColor, message = logMessage };
                                            log.Add(l);

                                        }
                                    }
                                }
                            }
                            else if (curFile == "START")
                            {
                                log.Add(new Logger() { Type = LogTypes.Error, message = "Unable to change PW references to local references, background process failed!", BrushColor = Brushes.Red });
                                error = true;
                            }
                            else
                            {
                                log.Add(new Logger() { Type = LogTypes.Error, message = "Unable to change PW references to local references, Background Process to get DGN Info crashed while trying to process file, " + curFile + " Please Verify DGN file is not currupt and able to be opened and then try again!", BrushColor = Brushes.Red });
                                error = true;
                            }
                        }
                        else
                        {
                            // A missing marker file fails the step without adding its own log
                            // entry.
                            error = true;
                        }
                        // Runs even when the step above failed. DGNInfo.xml is read back,
                        // presumably as rewritten by the add-in, deserialized, passed through
                        // removeNulls, and written again to the DGNInfo sheet in the same way as
                        // before. The workbook is then saved.
                        if (System.IO.File.Exists(tempFolderPath + "DGNInfo.xml"))
                        {

                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.Load(tempFolderPath + "DGNInfo.xml");
                            XmlSerializer serializer = new XmlSerializer(typeof(FilesList));
                            using (System.IO.TextReader reader = new System.IO.StringReader(xmlDoc.InnerXml))
                            {
                                dgnFilesList = (FilesList)serializer.Deserialize(reader);
                            }
                            dgnFilesList = removeNulls(dgnFilesList);
                            shtDGNInfo = null;
                            try
                            {
                                XmlSerializer xsSubmit = new XmlSerializer(typeof(FilesList));
                                using (var sww = new System.IO.StringWriter())
                                {
                                    xsSubmit.Serialize(sww, dgnFilesList);
                                    var sFilesListXML = sww.ToString();
                                    var sFilesListXMLRows = sFilesListXML.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                                    shtDGNInfo = GlobalVars.xlWorkBook.Sheets["DGNInfo"];
                                    try
                                    {
                                        shtDGNInfo.Range("A:A").ClearContents();
                                    }
                                    catch { }
                                    try
                                    {
                                        shtDGNInfo.Range("A1:A" + sFilesListXMLRows.Count().ToString()).Value = GlobalVars.xlApp.Transpose(sFilesListXMLRows);
                                    }
                                    catch { }
                                }
                                try
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shtDGNInfo);
                                }
                                catch { }
                            }
                            catch
                            {
                                try
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(shtDGNInfo);
                                }
                                catch { }
                            }
                            GlobalVars.xlWorkBook.Save();
                        }
                    }
                    else
                    {
                        // Besides logging, this case also sets resultText and resultBrushColor for
                        // display.
                        resultText = "Unable to change PW references to local references, failed to extract dlls";
                        resultBrushColor = Brushes.Red;
                        log.Add(new Logger() { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                        error = true;
                    }
                }
                else
                {
                    log.Add(new Logger() { Type = LogTypes.Error, message = "Failed to generate list of references to change from PW references to local references!!", BrushColor = Brushes.Red });
                    error = true;
                }
            }
            else
            {
                log.Add(new Logger() { Type = LogTypes.Message, message = "No PW references to swtich to local references found", BrushColor = Brushes.White });
            }

            // A DGN-step error fails the result, but packaging below still goes ahead.
            if (error)
            {
                fileCopiedSuccess = false;
            }
            try
            {
                // Entries are queued between BeginUpdate and CommitUpdate. Each fetched file is
                // stored under its RelPath, so the archive keeps the project's relative folder
                // layout.
                zipFile.BeginUpdate();
                foreach (FileItem fi in filesToZip)
                {
                    if (fi.isCopiedOut)
                    {
                        zipFile.Add(fi.CopiedOutPath, fi.RelPath);
                    }
                    else
                    {
                        continue;
                    }
                }
                // Recreates the notice file in the temp folder; File.Delete does not throw if the
                // file is absent.
                System.IO.File.Delete(tempFolderPath + "disclaimer.txt");
                using (System.IO.StreamWriter sw = System.IO.File.CreateText(tempFolderPath + "disclaimer.txt"))
                {
                    sw.WriteLine("Note:  The information provided is for general information purposes only. Unless otherwise specifically designated as a Bid Document through an Addenda, Proposal, Special Provision, Plans, or Supplemental Specification, this information shall NOT be considered a Bid Document (as defined by the C&MS) nor Contract Document (as defined by the C&MS) upon Contract execution.  It is being provided in good faith, however the Department makes no representation or warranty of any kind, express or implied, regarding the accuracy, adequacy, validity, reliability or completeness of any information.  The Northwind Roads Agency assumes no responsibility for errors or omissions in the contents and any action taken upon the information provided is strictly at the users risk.  Computer viruses may be transmitted through electronic media.  The Department makes every attempt to reduce potential computer viruses within its computer systems, but the Department accepts no liability for damage caused by any virus transmitted through the sharing of this information.");
                }
                // The notice goes in at the archive root. The workbook is saved if it has unsaved
                // changes so that the file copied next matches what is open.
                zipFile.Add(tempFolderPath + "disclaimer.txt", "disclaimer.txt"); if (GlobalVars.xlWorkBook.Saved == true) { } else { GlobalVars.xlWorkBook.Save(); }



                string sProjectIndexPath = GlobalVars.xlWorkBook.FullName;
                string sExt = System.IO.Path.GetExtension(sProjectIndexPath);
                // The open workbook is copied rather than added directly. It is stored in the zip
                // as "<cty>-<PID>-ProjectIndex" with the workbook's own extension.
                System.IO.File.Copy(sProjectIndexPath, tempFolderPath + "tempIndex" + sExt, true);
                zipFile.Add(tempFolderPath + "tempIndex" + sExt, cty + "-" + PID + "-ProjectIndex" + sExt);

                // CommitUpdate writes all queued entries into the zip, and Close releases it so it
                // can be uploaded or copied. The fetched files in PWExport are no longer needed
                // after this.
                zipFile.CommitUpdate();
                zipFile.Close();
                System.IO.Directory.Delete(tempFolderPath + "PWExport", true);
                // A selected PW zip folder means the zip is stored as a new PW document there;
                // otherwise it is copied into selectedZipFolder on disk.
                if (selectedZipFolderPWID > 0)
                {
                    string sPWFileName = "";
                    // The documents in the target folder are selected and read by index. Only
                    // those whose numeric property 18 is 0 are kept, and their string property 21
                    // is collected when it starts with "<cty>-<PID>-CADDFiles" and ends with
                    // ".ZIP", ignoring case.
                    int iPWFiles = PWWrappers.aaApi_SelectDocumentsByProjectId(selectedZipFolderPWID);
                    if (iPWFiles > 0)
                    {
                        List<string> pwFilenames = new List<string>();
                        for (int j = 0; j <= (iPWFiles - 1); j++)
                        {
                            if (PWWrappers.aaApi_GetDocumentNumericProperty(18, j) == 0)
                            {
                                var fname = PWWrappers.aaApi_GetDocumentStringProperty(21, j);
                                if (fname != null && fname.ToUpper().StartsWith((cty + "-" + PID + "-CADDFiles").ToUpper()) && fname.ToUpper().EndsWith(".ZIP"))
                                {
                                    pwFilenames.Add(fname);
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        // If the base name is taken, numbering starts at 2 and stops at the first
                        // free suffix. For example, with "AB-1234-CADDFiles.zip" and
                        // "AB-1234-CADDFiles2.zip" present, the new document is named
                        // "AB-1234-CADDFiles3.zip".
                        if (pwFilenames.Exists(x => x.ToUpper() == (cty + "-" + PID + "-CADDFiles.zip").ToUpper()))
                        {
                            int j = 1;
                            bool goodFilename = true;
                            while (goodFilename)
                            {
                                j++;
                                if (pwFilenames.Exists(x => x.ToUpper() == (cty + "-" + PID + "-CADDFiles" + j.ToString() + ".zip").ToUpper()))
                                {
                                    continue;
                                }
                                else
                                {
                                    sPWFileName = cty + "-" + PID + "-CADDFiles" + j.ToString() + ".zip";
                                    goodFilename = false;
                                }
                            }
                        }
                        else
                        {
                            sPWFileName = cty + "-" + PID + "-CADDFiles.zip";
                        }
                    }
                    else
                    {
                        // An empty or unreadable folder selection falls back to the base name.
                        sPWFileName = cty + "-" + PID + "-CADDFiles.zip";
                    }
                    int documentId, folderId, storageId, departmentId, workspaceProfileId, appId;
                    documentId = 0;
                    folderId = _selectedZipFolderPWID;
                    storageId = 0;
                    departmentId = 0;
                    workspaceProfileId = 0;
                    StringBuilder sExtension = new StringBuilder();
                    sExtension.Append("zip");
                    // The application id registered for the "zip" extension is looked up and
                    // passed on the new document.
                    appId = PWWrappers.aaApi_GetFExtensionApplication(sExtension);
                    string sPathName = tempFolderPath + cty + "-" + PID + "-CADDFiles.zip";
                    string sFilename = sPWFileName;
                    string sDescription, sVersion;
                    sDescription = sVersion = null;

                    StringBuilder sWorkingFile = new System.Text.StringBuilder(2048, 2048);
                    int iAttributeId = 0;


                    // Uploads the local temp zip as a new document in the zip folder, using the
                    // chosen PW name as both name and file name. sWorkingFile is a fixed
                    // 2048-character buffer whose capacity is passed with it.
                    bool ret = PWWrappers.aaApi_CreateDocument(ref documentId, folderId, storageId, 0, 0, appId, departmentId, workspaceProfileId, sPathName, sFilename, sFilename, sDescription, sVersion, false, 2, sWorkingFile, sWorkingFile.MaxCapacity, ref iAttributeId);

                    if (ret)
                    {
                        log.Add(new Logger() { Type = LogTypes.Message, message = "Zip file created, \n " + selectedZipFolder + sPWFileName, BrushColor = Brushes.White });
                        // After a successful upload the local copy is deleted; the temp folder
                        // itself is removed at the end.
                        System.IO.File.Delete(tempFolderPath + cty + "-" + PID + "-CADDFiles.zip");
                    }
                    else
                    {
                        log.Add(new Logger() { Type = LogTypes.Error, message = "Zip file created but failed to save to PW, zip file saved to temp location, \n " + sPathName, BrushColor = Brushes.Red });
                        fileCopiedSuccess = false;
                        // The temp folder is kept so the zip is still at the path given in the log.
                        dontCleanup = true;
                    }

                }
                else
                {
                    // selectedZipFolder is joined by plain concatenation, so it must end with a
                    // path separator.
                    if (!System.IO.File.Exists(selectedZipFolder + cty + "-" + PID + "-CADDFiles.zip"))
                    {
                        //move zip file to selected folder
                        System.IO.File.Copy(tempFolderPath + cty + "-" + PID + "-CADDFiles.zip", selectedZipFolder + cty + "-" + PID + "-CADDFiles.zip", true);

                        log.Add(new Logger() { Type = LogTypes.Message, message = "Zip file created, \n " + selectedZipFolder + cty + "-" + PID + "-CADDFiles.zip", BrushColor = Brushes.White });
                    }
                    else
                    {
                        // Same numbering as the PW case, checked against files on disk. The
                        // do-while tries 2 first, then 3, and so on, until a name does not exist.
                        int j = 1;
                        do
                        {
                            j++;
                        }
                        while (System.IO.File.Exists(selectedZipFolder + cty + "-" + PID + "-CADDFiles" + j.ToString() + ".zip"));
                        System.IO.File.Copy(tempFolderPath + cty + "-" + PID + "-CADDFiles.zip", selectedZipFolder + cty + "-" + PID + "-CADDFiles" + j.ToString() + ".zip", true);
                        log.Add(new Logger() { Type = LogTypes.Message, message = "Zip file created, \n " + selectedZipFolder + cty + "-" + PID + "-CADDFiles" + j.ToString() + ".zip", BrushColor = Brushes.White });
                    }
                    //Delete Temp zip file
                    System.IO.File.Delete(tempFolderPath + cty + "-" + PID + "-CADDFiles.zip");
                }

            }
            catch (Exception ee)
            {
                // Any exception while filling, committing or storing the zip is logged, fails the
                // result, and closes and removes the temp zip.
                log.Add(new Logger() { Type = LogTypes.Error, message = "Unforeseen error happened while creating zip file, \n " + ee.Message.ToString(), BrushColor = Brushes.Red });
                // The exception may have come after the zip was already closed or copied; in any
                // case the temp zip is deleted here.
                fileCopiedSuccess = false;
                zipFile.Close();
                System.IO.File.Delete(tempFolderPath + cty + "-" + PID + "-CADDFiles.zip");

            }
            try
            {
                // Removes the whole temp folder, including the extracted add-in files and the
                // workbook copy, unless a failed upload left the zip there. Errors are ignored.
                if (!dontCleanup)
                {
                    // Removes the whole temp folder, with any files still in it, unless a failed
                    // upload kept it so the zip stays at the path given in the log.
                    System.IO.Directory.Delete(tempFolderPath, true);
                }
            }
            catch
            {
            }

            // False if any fetch, the DGN step, an exception or the upload failed. A zip may still
            // have been created and stored.
            return fileCopiedSuccess;
        }
    }

}
