using Microsoft.Win32;
using QuanoDex.Models;
using QuanoDex.Globals;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Runtime.Remoting.Channels;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection.Emit;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Linq;
using System.Security.Policy;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;
using System.Text;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.AccessControl;
using System.ComponentModel;
using File = System.IO.File;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        #region "Button command methods"

        //command method for Button Execute event - process the selected folders
        public void ProcessSelectedFoldersCommandMethod()
        {
            //method to scan all files and folders within the selected project folder
            bool errorProcessing = false;
            bool warningProcessing = false;

            try
            {

                // The cursor change and status reset are marshalled onto the UI thread through the
                // dispatcher.
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    //change cursor to wait 
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                    resultText = "...";
                    resultBrushColor = System.Windows.Media.Brushes.White;

                }));

                // Cleared first so that a path from a previous run is never reused when this run
                // fails before a new path is found.
                storedindexLocalPath = "";
                // Both lists stay empty when building a new index, so the comparison further down
                // has nothing to check.
                List<FileItem> listExistingIndexFiles = new List<FileItem>();
                List<string> existingIndexErrors = new List<string>();

                if (UpdateExistingIndex)
                {
                    //copy the index file out from PW, if issue stop, or no file copied in, (to verifiy the folder to copy from is correct some times it fails due to the doc id being in a different folder in PW database :-( )
                    
                
                    //single select index file - copy from PW to local path
                    if (selectedIndexFilePWDocID > 0)
                    {

                        //check copy out setting set to scramble path (some customers use this, explorer integration does not work without it!
                        bool resetCopyOutSetting = false;
                        // The setting is changed only when it reads 0, and the flag records that
                        // so the old value is restored after the copy-out attempt.
                        if (ODOTPWWrappers.PWWrappers.aaApi_GetUserNumericSetting(151) == 0)
                        {
                            resetCopyOutSetting = true;
                            ODOTPWWrappers.PWWrappers.aaApi_SetUserNumericSetting(151, 1);
                        }

                        //copy out the Index file from PW to a temp location
                        StringBuilder localPath = new StringBuilder(1024);
                        // The buffer length passed here must match the StringBuilder capacity of
                        // 1024.
                        if (ODOTPWWrappers.PWWrappers.aaApi_CopyOutDocument(selectedIndexFilePWFolderID, selectedIndexFilePWDocID, null, localPath, 1024))
                        {
                            storedindexLocalPath = localPath.ToString();
                            storedIndexFilePWDocID = selectedIndexFilePWDocID;
                            storedIndexFilePWFolderID = selectedIndexFilePWFolderID;
                            // The valid flag is cleared for every newly fetched file, so the
                            // comparison at the end runs only once this file has been checked
                            // again.
                            storedIndexFileValid = false;
                            log.Add(new Logger { Type = LogTypes.Message, message = "Index file copied out", BrushColor = System.Windows.Media.Brushes.White });
                        }
                        else
                        {
                            //get refresh folder path and match on doc path to workout if the document was copied out (sometimes the doc id can exists twice e.g. standard folder AND SKY :-( )
                            localPath = new StringBuilder(1024);
                            // Fallback when the copy-out call fails: ask for the document's local
                            // file name and accept it if a file already exists there.
                            if (ODOTPWWrappers.PWWrappers.aaApi_GetDocumentFileName(selectedIndexFilePWFolderID, selectedIndexFilePWDocID, localPath, 1024))
                            {
                                if (File.Exists(localPath.ToString()))
                                {
                                    storedindexLocalPath = localPath.ToString();
                                    storedIndexFilePWDocID = selectedIndexFilePWDocID;
                                    storedIndexFilePWFolderID = selectedIndexFilePWFolderID;
                                    storedIndexFileValid = false;
                                    log.Add(new Logger { Type = LogTypes.Message, message = "Index file copied out", BrushColor = System.Windows.Media.Brushes.White });

                                }
                                else
                                {
                                    // -1 in both ids means no ProjectWise document is held, the
                                    // same as for a file picked from local storage.
                                    storedindexLocalPath = "";
                                    storedIndexFilePWDocID = -1;
                                    storedIndexFilePWFolderID = -1;
                                    storedIndexFileValid = false;
                                    string msg = ODOTPWWrappers.PWWrappers.aaApi_GetLastErrorMessage() + ": " + ODOTPWWrappers.PWWrappers.aaApi_GetLastErrorDetail();
                                    resultText = ("Unable to retrieve Index file from ProjectWise!\n" + selectedPIDFolder);
                                    resultBrushColor = System.Windows.Media.Brushes.Red;
                                    log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = System.Windows.Media.Brushes.Red });
                                    errorProcessing = true;
                                }
                            }
                            else
                            {
                                storedindexLocalPath = "";
                                storedIndexFilePWDocID = -1;
                                storedIndexFilePWFolderID = -1;
                                storedIndexFileValid = false;
                                string msg = ODOTPWWrappers.PWWrappers.aaApi_GetLastErrorMessage() + ": " + ODOTPWWrappers.PWWrappers.aaApi_GetLastErrorDetail();
                                resultText = ("Unable to retrieve Index file from ProjectWise!\n" + selectedPIDFolder);
                                resultBrushColor = System.Windows.Media.Brushes.Red;
                                log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = System.Windows.Media.Brushes.Red });
                                errorProcessing = true;
                            }
                        }

                        //reset to previous copy out setting
                        if (resetCopyOutSetting)
                        {
                            // Restores the value read before the copy-out, whichever branch ran.
                            ODOTPWWrappers.PWWrappers.aaApi_SetUserNumericSetting(151, 0);
                        }
                    } else
                    {
                        //single select index file from local storage
                        storedindexLocalPath = selectedIndexFile;
                        // A local index file has no ProjectWise document or folder, so both ids
                        // are -1.
                        storedIndexFilePWDocID = -1;
                        storedIndexFilePWFolderID = -1;
                        storedIndexFileValid = false;
                    }

                    //only continue if we have a valid local index file to read in
                    if (storedindexLocalPath != "")
                    {
                        //file is locked so we need to read in the file in background to obtain existing list
                        //read the existing index file if not in memory
                        openExcelFile(storedindexLocalPath, false);

                        // openExcelFile reports failure by leaving GlobalVars.xlWorkBook null.
                        if (GlobalVars.xlWorkBook == null)
                        {
                            //unable to open file
                            resultText = "Unable to open selected index file to read in existing data!";
                            resultBrushColor = System.Windows.Media.Brushes.Red;
                            log.Add(new Logger { Type = LogTypes.Error, message = "Unable to open selected index file to read in existing data!", BrushColor = System.Windows.Media.Brushes.Red });
                            errorProcessing = true;

                        } else
                        {
                            //check the data structure is same, no point reading in data if format is wrong
                            if (validateExistingIndex())
                            {
                                log.Add(new Logger { Type = LogTypes.Message, message = "Selected Index file validated", BrushColor = System.Windows.Media.Brushes.White });
                                //read in the index files ready to check for all unadded files
                                Dictionary<string, string> indexRootSubFolders;
                                // The folder lookup below upper-cases the folder name, so the
                                // dictionary keys must be upper case to match.
                                listExistingIndexFiles = readExistingIndexData(out indexRootSubFolders);

                                //populate all the root folders with check marks on the selected RootSubFolders based on the IndexCombiel list
                                //we can use this to populate the flags into the folders in Files olde to hightlight that the folder needs to be processed fully 
                                //before we can finish, 
                                foreach (RootSubFolder rootsubfolder in RootSubFolders)
                                {
                                    // Folders already listed in the index are only ever checked
                                    // here, never unchecked.
                                    if (indexRootSubFolders.ContainsKey(rootsubfolder.folderName.ToUpper()))
                                    {
                                        if (!rootsubfolder.ischecked)
                                        {
                                            rootsubfolder.ischecked = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //unable to open file
                                resultText = "Selected Index file is not in correct format, existing data not read in!";
                                resultBrushColor = System.Windows.Media.Brushes.Red;
                                log.Add(new Logger { Type = LogTypes.Error, message = "Selected Index file is not in correct format, existing data not read in!", BrushColor = System.Windows.Media.Brushes.Red });
                                errorProcessing = true;

                            }

                            //clean up temporary open wokbook if opened in the background
                            if (GlobalVars.hiddenxlWorkBook)
                            {
                                // Cleanup happens only when the workbook was opened in the
                                // background; a workbook that was already open in Excel is left
                                // open. Close comes before release, and the workbook is handled
                                // before the application.
                                try
                                {
                                    //close and cleanup
                                    GlobalVars.xlWorkBook.Close();

                                    log.Add(new Logger { Type = LogTypes.Message, message = "Closed selected index file (was opened in the background)!", BrushColor = System.Windows.Media.Brushes.White });
                                }
                                catch { }

                                try
                                {
                                    if (GlobalVars.xlWorkBook != null)
                                        Marshal.ReleaseComObject(GlobalVars.xlWorkBook);

                                }
                                catch { }

                                // Nulled so later code cannot reuse a released COM reference.
                                GlobalVars.xlWorkBook = null;
                            }
                            // Excel is quit only when this tool started it hidden.
                            if (GlobalVars.hiddenxlApp)
                            {
                                try
                                {
                                    if (GlobalVars.xlApp != null)
                                        GlobalVars.xlApp.Quit();
                                }
                                catch { }

                                try
                                {
                                    if (GlobalVars.xlApp != null)
                                        Marshal.ReleaseComObject(GlobalVars.xlApp);

                                }
                                catch { }

                                GlobalVars.xlApp = null;
                            }
                            // Collecting and waiting for finalizers frees any remaining COM
                            // wrappers so the background Excel process can exit.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                        }
                    } else
                    {
                            //unable to open file
                            resultText = "Unable to find existing Index file, Can not update existing Index!";
                            resultBrushColor = System.Windows.Media.Brushes.Red;
                            log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = System.Windows.Media.Brushes.Red });
                            errorProcessing = true;
                            // No workbook was opened on this path, so references are released
                            // without closing the workbook or quitting Excel.
                            try
                            {
                                //close and cleanup
                                if (GlobalVars.xlWorkBook != null)
                                    Marshal.ReleaseComObject(GlobalVars.xlWorkBook);
                            }
                            catch { }
                            try
                            {
                                if (GlobalVars.xlApp != null)
                                    Marshal.ReleaseComObject(GlobalVars.xlApp);

                            }
                            catch { }
                            GlobalVars.xlWorkBook = null;
                            GlobalVars.xlApp = null;
                    }
                } else
                {
                    //new index, no need to open file to find data
                    
                }
                //scan all subfolders in the Root folder within pid and fill a list of file items (not folders)
                searchRootSubFolders();

                //order the subfolders A-Z
                SelectedRootSubFolders = new ObservableCollection<Item>(SelectedRootSubFolders.OrderBy(x => x.Name));

                //order internal folders at the end
                SelectedRootSubFolders = new ObservableCollection<Item>(SelectedRootSubFolders.OrderBy(OrderOnItemType));

                //order the contents of any folder item A-Z
                foreach (Item item in SelectedRootSubFolders)
                {
                    if (item is FolderItem)
                    {
                        sortFolderItems((FolderItem)item);
                    }
                }

                // The comparison runs only when updating and the existing index has been marked
                // valid; a new index skips it.
                if ((UpdateExistingIndex) && (storedIndexFileValid))
                {
                    //ok we have a valid index file to compare to
                    
                    //uncheck all enabled folders so they are not processed this time
                    foreach (Item item in SelectedRootSubFolders)
                    {
                        // Only folder items are changed; file items at the root keep their check
                        // state.
                        if (item is FolderItem)
                        {
                            //check flag of folderitem
                            if ((item as FolderItem).isEnabled)
                            {
                                if ((item as FolderItem).ischecked)
                                {
                                    //enabled but dont process this time
                                    (item as FolderItem).ischecked = false;
                                }
                            }
                        }
                    }

                    //then based on the index data read in mark on all file items that is not yet in the existing list
                    foreach (FileItem existingfile in listExistingIndexFiles)
                    {
                        //get the root subfolder from the existing file
                        string rootsubfolder = existingfile.RelPath.Substring(0, existingfile.RelPath.IndexOf("\\")+1).ToUpper();
                        // The key is the first path segment including its trailing backslash, e.g.
                        // "Drawings\Plan.pdf" gives "DRAWINGS\", so folder RelPath values must end
                        // in a backslash to match. A RelPath without a backslash gives "", which
                        // matches no folder and is reported as missing.
                        bool matchfound = false;

                        //search for rootsubfolder in SelectedFolder 
                        foreach (Item item in SelectedRootSubFolders)
                        {
                            if (item is FolderItem)
                            {
                                // If more than one folder matches, the result from the last one
                                // decides matchfound.
                                if (item.RelPath.ToUpper() == rootsubfolder)
                                {
                                    //existing folder - check the match on the file, update and mark for checking if discrepancy,
                                    //so we can update the existing info
                                    matchfound = checkonandUpdateExistingFile(existingfile.RelPath, existingfile, (FolderItem)item);
                                }
                            }
                        }

                        //if the file does not exist in the current PID index file structure
                        if (!matchfound)
                        {
                            //possible the file has been deleted, moved, or renamed, ( or changed on PW but this changes the Rel FilePath if yes )
                            log.Add(new Logger { Type = LogTypes.Warning, message = "File listed on existing Index no longer exists within PID folder (or was moved/renamed), " + existingfile.RelPath, BrushColor = System.Windows.Media.Brushes.Orange });
                            // A missing file is only a warning; checking continues with the rest
                            // of the index.
                            warningProcessing = true;
                        }
                    }
                }

                //update the result text
                if (errorProcessing)
                {
                    // Errors outrank warnings, so a run with both reports as failed.
                    resultText = "Processing selected Folders Complete but failed to read in data from existing index, see previous errors for more details";
                    resultBrushColor = System.Windows.Media.Brushes.Red;
                    log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = System.Windows.Media.Brushes.Red });

                } else if (warningProcessing) {

                    resultText = "Processing selected Folders Complete but some files listed in existing index could not be found, see previous errors for more details";
                    resultBrushColor = System.Windows.Media.Brushes.Orange;
                    log.Add(new Logger { Type = LogTypes.Warning, message = resultText, BrushColor = System.Windows.Media.Brushes.Orange });

                } else
                {
                    resultText = "Processing selected Folders Complete";
                    resultBrushColor = System.Windows.Media.Brushes.Green;
                    log.Add(new Logger { Type = LogTypes.Success, message = resultText, BrushColor = System.Windows.Media.Brushes.Green });

                }
                

                //allow file tab to be enabled, folder tab to be disabled.
                enableFileTab = true;
                // Errors from reading the index still reach here and open the file tab; only an
                // exception leaves all tabs disabled.
                enableFolderTab = false;
                enableIndexProcessingTab = false;

                // Tab index 1 switches the view to the file tab enabled above.
                selectedTabIndex = 1;
            }
            catch (Exception ex)
            {
                //update result text box
                resultText = "Unforeseen error while processing selected folders\n" + ex.Message.ToString();
                resultBrushColor = System.Windows.Media.Brushes.Red;
                log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = System.Windows.Media.Brushes.Red });

                // All tabs are disabled so nothing continues from a half-built folder list; the
                // cursor is restored in finally either way.
                errorProcessing = true;
                //disable the folder, file and index processing tabs
                enableFileTab = false;
                enableFolderTab = false;
                enableIndexProcessingTab = false;
            }
            finally
            {
                //change cursor back to normal
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
        }
        #endregion
    }
}
