/*
 * Gathers DGN reference and model data for every file in the open Excel project index and writes
 * the results back into the workbook. Each file's local path comes either from a checked-out copy
 * in PW (when selectedPIDFolderPWID > 0) or from the selected folder. The DGN entries are saved to
 * DGNInfo.xml in a per-run temp folder, next to add-in files taken from the assembly's embedded
 * resources. The selected program is then started with that add-in. The add-in reports back
 * through small text files in the same folder, after which the XML is read and the Excel sheets
 * are filled in order.
 */
using Microsoft.Win32;
using ODOTPWWrappers;
using QuanoDex.Globals;
using QuanoDex.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Net.Security;
using System.Runtime;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using File = System.IO.File;


namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Assigned only from within this class because the setter is private.
        /// </summary>
        public ICommand PopulateDGNInfoCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Always true, so the command is never disabled.
        /// </summary>
        public bool canPopulateDGNInfoCommand
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Reports its outcome only through resultText, resultBrushColor and log entries, never by
        /// return value or exception; every exit path runs the finally block, which restores the
        /// setting, deletes the temp folder and clears the wait cursor.
        /// </summary>
        public void PopulateDGNInfoCommandMethod()
        {
            // Stays empty until the temp path is built, so the finally block skips deletion when
            // the method exits before that point.
            string tempdir = "";
            // True only while this method itself has switched setting 151 on, so only a change
            // made here is reverted.
            bool enableOffline = false;
            try
            {
                // The cursor and status reset are run on the UI thread through the dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    resultText = "...";
                    resultBrushColor = Brushes.White;
                });

                //make sure the index file is still open
                if (GlobalVars.xlWorkBook == null)
                {
                    // This early return happens before tempdir is set, so the finally block only
                    // clears the cursor.
                    resultText = "Project Index Excel file was closed! Can not Populate DGN Info!";
                    resultBrushColor = Brushes.Red;
                    log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                    return;
                }

                //get existing data from excel file
                List<FileItem> allFiles = getExistingIndexData(out bool missingFiles);



                //Create temp location
                tempdir = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + "\\";
                // The GUID name gives each run its own folder, and the trailing backslash lets
                // file names be appended by plain concatenation, as in tempdir + "DGNInfo.xml".
                try
                {
                    Directory.CreateDirectory(tempdir);
                }
                catch { }

                //enable  offline mode
                if (selectedPIDFolderPWID > 0)
                {
                    // The current value is read first so the setting is changed only when it is 0;
                    // a user who already has it enabled is left as they were.
                    int val = PWWrappers.aaApi_GetUserNumericSetting(151);
                    if (val == 0)
                    {
                        enableOffline = true;
                        PWWrappers.aaApi_SetUserNumericSetting(151, 1);//this will set option to allow connections in offline mode using cached datasources
                    }
                }


                // Holds only the DGN entries; this is the object serialized to the XML that the
                // add-in consumes.
                FilesList models = new FilesList();

                // LocalPath is set on every index file, DGN or not, and later steps use the same
                // allFiles list.
                foreach (FileItem file in allFiles)
                {

                    if (selectedPIDFolderPWID > 0)
                    {
                        StringBuilder outFilename = new StringBuilder(1024);
                        // Copy-out writes the local working-copy path into the 1024-character
                        // buffer on success.
                        if (PWWrappers.aaApi_CopyOutDocument(file.PWFolderID, file.PWDocID, null, outFilename, 1024))
                        {
                            file.LocalPath = outFilename.ToString();
                        }
                        else
                        {
                            // Fallback when copy-out fails: the document's reported file name is
                            // accepted only if that file already exists on disk.
                            StringBuilder filename = new StringBuilder(1024);
                            if (PWWrappers.aaApi_GetDocumentFileName(file.PWFolderID, file.PWDocID, filename, filename.Capacity) && File.Exists(filename.ToString()))
                            {
                                file.LocalPath = filename.ToString();
                            }
                            else
                            {
                                // Otherwise LocalPath still takes whatever the call left in the
                                // buffer, which may be empty.
                                file.LocalPath = filename.ToString();

                                string error = PWWrappers.aaApi_GetLastErrorMessage() + "  " + PWWrappers.aaApi_GetLastErrorDetail();
                            }

                        }

                    }
                    else
                    {
                        // Plain string joining, so the folder must end with a separator; for
                        // example "C:\Proj\" and "Sheets\A.dgn" give "C:\Proj\Sheets\A.dgn".
                        file.LocalPath = selectedPIDFolder + file.RelPath;
                    }


                    // Case-insensitive test of the file's extension.
                    if (Path.GetExtension(file.FullPath).ToUpper() == ".DGN")
                    {
                        // Fully qualified because File alone refers to System.IO.File through the
                        // using alias.
                        Models.File newFile = new Models.File();
                        newFile.Name = file.Name;
                        newFile.RelPath = file.RelPath;
                        // The IDs are stored as text and parsed back with int.Parse when the
                        // partner application is launched.
                        newFile.OrgPWFolderID = file.PWFolderID.ToString();
                        newFile.OrgPWDocID = file.PWDocID.ToString();
                        newFile.OrgPath = file.FullPath;
                        newFile.OrgLocalPath = file.LocalPath;
                        if (file.PWDocID == -1) //this is a bad file so nothing in ProjectWise
                        {
                            // Only entries with no PW document get ExpLocalPath filled here.
                            newFile.ExpLocalPath = file.LocalPath;
                        }
                        if (selectedPIDFolderPWID > 0)
                        {
                            // References are looked up in PW only in PW mode; in folder mode
                            // Models keeps whatever value a new Models.File has.
                            newFile.Models = getPWRefs(file.PWFolderID, file.PWDocID);
                        }
                        models.Files.Add(newFile);
                    }

                }

                // Written before the add-in starts; folder mode passes this path with -IXMLFILE,
                // while the PW launch passes no XML path argument.
                savexmlFile(models, tempdir + "DGNInfo.xml");




                //Disable offline mode

                if (selectedPIDFolderPWID > 0)
                {
                    // Restored as soon as the PW calls are finished, and the flag is cleared so
                    // the finally block does not reset it a second time.
                    if (enableOffline)
                    {
                        PWWrappers.aaApi_SetUserNumericSetting(151, 0);//this will set option to disallow connections in offline mode using cached datasources
                        enableOffline = false;
                    }
                }

                //write out files needed from embedded resources
                string[] resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                // Every resource whose name contains EmbeddedFiles, in any case, is written out
                // with the prefix removed, so "QuanoDex.EmbeddedFiles.SOLRIMEXGetDGNInfo.dll"
                // becomes "SOLRIMEXGetDGNInfo.dll". Replace is case-sensitive, so a name whose
                // prefix is cased differently keeps its full name.
                foreach (string rn in resourceNames)
                {
                    if (rn.ToUpper().Contains("EmbeddedFiles".ToUpper()))
                    {
                        string shortname = rn.Replace("QuanoDex.EmbeddedFiles.", "");
                        try
                        {
                            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(rn))
                            {
                                FileStream fileStream = new FileStream(tempdir + shortname, FileMode.Create);
                                // Copies one byte at a time for stream.Length bytes.
                                for (int i = 0; i < stream.Length; i++)
                                {
                                    fileStream.WriteByte((Byte)stream.ReadByte());
                                }
                                // Closing releases the file so the launched program can load it.
                                fileStream.Close();
                            }
                        }
                        catch (Exception errwrite)
                        {
                            Exception err = errwrite;
                        }
                    }
                }
                // The add-in's presence gates the run; if it was not extracted, the else branch
                // reports failure.
                if (File.Exists(tempdir + "SOLRIMEXGetDGNInfo.dll"))
                {


                    // Seeded with START. Afterwards DONE means success, an unchanged START means
                    // the background process failed, and any other text is taken as the file being
                    // processed when it crashed.
                    File.WriteAllText(tempdir + "DGNInfoCurFile.txt", "START");
                    File.WriteAllText(tempdir + "DGNInfoType.txt", "PW");

                    try
                    {
                        // Removing a leftover PID file means the wait loop below only reacts to
                        // one written during this run.
                        File.Delete(tempdir + "DGNInfoProcessID.txt");
                    }
                    catch { }

                    // selectedProgramIndex chooses which installed program runs the add-in.
                    ConnectPrograms prog = InstalledBentleyProducts[selectedProgramIndex];

                    //start MS_DGNInfo
                    if (selectedPIDFolderPWID > 0)
                    {

                        //-WS Options are defined here https://communities.bentley.com/products/microstation/w/microstation__wiki/1735/open-microstation-w-command-line-parameters

                        string parms = " \"-WSMS_ADDINPATH=" + tempdir + "\\\" -WASOLRIMEXGetDGNInfo " + "-IMETHODTYPEGETREFS";


                        // Launched through the PW API against the first DGN entry's local path and
                        // IDs, so this branch relies on at least one DGN file being in the list.
                        bool result = PWWrappers.aaApi_StartPartnerApplication(prog.apppath,
                            parms,
                            models.Files[0].OrgLocalPath,
                            int.Parse(models.Files[0].OrgPWFolderID),
                            int.Parse(models.Files[0].OrgPWDocID),
                            0,
                            false);


                        string error = PWWrappers.aaApi_GetLastErrorMessage() + "; " + PWWrappers.aaApi_GetLastErrorDetail();

                        //4 minute timeout on this command, will normally take a few seconds
                        Stopwatch s = new Stopwatch();
                        s.Start();
                        // Polls for the PID file for up to four minutes and stops as soon as it
                        // appears.
                        while (s.Elapsed < TimeSpan.FromMinutes(4))
                        {
                            if (File.Exists(tempdir + "DGNInfoProcessID.txt"))
                            {
                                break;
                            }
                        }

                        // If the PID file never appeared, waiting is skipped and the status file
                        // is checked directly.
                        if (File.Exists(tempdir + "DGNInfoProcessID.txt"))
                        {
                            string pid = "";

                            Stopwatch s2 = new Stopwatch();
                            s2.Start();
                            // Retries for up to three seconds because the file may still be locked
                            // by its writer; if every read fails, pid stays empty and int.Parse
                            // throws into the surrounding catch.
                            while (s2.Elapsed < TimeSpan.FromSeconds(3))
                            {
                                try
                                {
                                    pid = File.ReadAllText(tempdir + "DGNInfoProcessID.txt");
                                    break; 
                                }
                                catch (Exception er)
                                {

                                }
                            }
                            try
                            {
                                // Waits with no timeout; GetProcessById throws if the process has
                                // already gone, which ends the wait.
                                Process p = System.Diagnostics.Process.GetProcessById(int.Parse(pid));
                                if (!p.HasExited)
                                {
                                    try
                                    {
                                        p.WaitForExit();//wait for process to close since file may still be open...
                                    }
                                    catch { }
                                }
                            }
                            catch { }
                        }


                    }
                    else
                    {
                        // Folder mode starts the executable directly with the XML path and blocks
                        // until it exits.
                        Process proc = new Process();
                        proc.StartInfo.FileName = prog.apppath;
                        proc.StartInfo.Arguments = " \"-WSMS_ADDINPATH=" + tempdir + "\\\" -WASOLRIMEXGetDGNInfo " + "-IMETHODTYPEGETREFS " + "\"-IXMLFILE" + tempdir + "DGNInfo.xml\"";

                        proc.Start();
                        proc.WaitForExit();
                        proc.Dispose();
                    }


                    bool hasErr = false;
                    // If the status file is missing, hasErr stays false and processing continues
                    // to the XML read.
                    if (File.Exists(tempdir + "DGNInfoCurFile.txt"))
                    {
                        string proc = File.ReadAllText(tempdir + "DGNInfoCurFile.txt");
                        // DONE without a DGNInfo.xml still counts as an error.
                        if (proc == "DONE")
                        {
                            if (!File.Exists(tempdir + "DGNInfo.xml"))
                            {
                                log.Add(new Logger { Type = LogTypes.Error, message = "Unable to get DGN Info", BrushColor = Brushes.Red });
                                hasErr = true;
                            }
                        }
                        else if (proc == "START")
                        {
                            log.Add(new Logger { Type = LogTypes.Error, message = "Unable to get DGN Info, background process failed!", BrushColor = Brushes.Red });
                            hasErr = true;
                        }
                        else
                        {
                            log.Add(new Logger { Type = LogTypes.Error, message = "Unable to get DGN Info, Background Process to get DGN Info crashed while trying to process file, " + proc + " Please Verify DGN file is not currupt and able to be opened and then try again!", BrushColor = Brushes.Red });
                            hasErr = true;
                        }
                    }

                    // Each stage runs only if the one before it succeeded. readinDGNDataXML
                    // returns true on error, while placeFilesDatatoExcel and
                    // placeDGNInfoMiscDatatoExcel return true on success, which is why their
                    // results are negated.
                    if (!hasErr)
                    {
                        //read in dgn info data XML
                        hasErr = readinDGNDataXML(tempdir, allFiles);


                        //place it all into the Excel sheet
                        if (!hasErr)
                        {
                            Dictionary<string, string> rootFolders;
                            hasErr = !placeFilesDatatoExcel(allFiles, out rootFolders);

                            if (!hasErr)
                            {
                                List<string> ownersNotListed;
                                // This step does not affect hasErr; the next one does.
                                setupFolderOwnerstab(allFiles, out ownersNotListed);

                                hasErr = !placeDGNInfoMiscDatatoExcel();


                            }
                        }



                    }


                    // Any stage failure gives the orange warning, and the detailed errors are
                    // already in the log.
                    if (!hasErr)
                    {
                        resultText = "Updated DGN Info on Excel Index file Successfully";
                        resultBrushColor = Brushes.Green;
                        log.Add(new Logger { Type = LogTypes.Success, message = "Updated DGN Info on Excel Index file", BrushColor = Brushes.Green });
                    }
                    else
                    {
                        resultText = "There were errors while getting DGN Info, see previous logs for more info";
                        resultBrushColor = Brushes.Orange;
                        log.Add(new Logger { Type = LogTypes.Warning, message = "Errors occurred while updating DGN Info on Excel Index file, see previous logs for more details", BrushColor = Brushes.Orange });
                    }










                }
                else
                {
                    // Reached when SOLRIMEXGetDGNInfo.dll is not in the temp folder after
                    // extraction.
                    resultText = "Unable to update DGN Info for Index file, failed to extract dlls";
                    resultBrushColor = Brushes.Red;
                    log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                    return;
                }
            }
            catch (Exception err)
            {
                // Exceptions from any step end up here, so the command never throws to its caller.
                resultText = "Unforeseen error while updated DGN Info for Index file\n" + err.Message.ToString();
                resultBrushColor = Brushes.Red;
                log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
            }
            finally
            {
                // An exception before the restore above must not leave offline mode on.
                if (enableOffline)
                {
                    PWWrappers.aaApi_SetUserNumericSetting(151, 0);
                }
                try
                {
                    // An empty tempdir means the method failed before the temp path was built.
                    if (tempdir != "")
                    {
                        // The recursive delete removes the XML, status files and extracted add-in
                        // files together.
                        Directory.Delete(tempdir, true);
                    }
                }
                catch { }
                // Set directly here, unlike at the start, where it goes through the dispatcher.
                Mouse.OverrideCursor = null;
            }



        }



        /// <summary>
        /// Assigned only from within this class because the setter is private.
        /// </summary>
        public ICommand CreateZipCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Always true, so the zip command is never disabled.
        /// </summary>
        public bool canCreateZipCommand
        {
            get
            {
                return true;
            }
        }
    }
}
