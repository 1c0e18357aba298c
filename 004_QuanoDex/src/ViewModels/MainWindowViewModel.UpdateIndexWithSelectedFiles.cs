/*
 * Updates a spreadsheet index of project files in one pass. It first gets the index workbook by
 * checking out or locating the stored document through the PW API and attaching to it in Excel, by
 * opening a local file, or by falling back to setupNewIndex. Once GlobalVars.xlWorkBook holds a
 * workbook with a "Files" sheet, it scans the selected folders, merges in rows already in the
 * index, and writes file data and DGN details. It then prepares the folder owners tab. Progress
 * and failures go to log, and the outcome is shown through resultText and resultBrushColor; a run
 * that gets no usable workbook disables the folder and index processing tabs.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Win32;
using QuanoDex.Models;
using QuanoDex.Globals;
using excelConnector;
using ODOTPWWrappers;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;


namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Runs on the update command. Every exit path, including the early returns after a failed
        /// setupNewIndex, passes through the finally block that clears the wait cursor.
        /// </summary>
        public void updateIndexwithSelectedFilesCommandMethod()
        {
            //Method where the once run button is clicked
            try
            {
                //Change cursor
                Application.Current.Dispatcher.Invoke(() => {
                    // The cursor and status text are set through the dispatcher so they change on
                    // the UI thread before the long Excel and PW calls start.
                    Mouse.OverrideCursor = Cursors.Wait;
                    resultText = "...";
                    resultBrushColor = Brushes.White;
                });

                // Reset on each run so a value left from an earlier run is not carried into this
                // one.
                indexContainsDGNs = false; //default, assuming no dgn files are in the index

                //First check if we can open current excel index, initialize an excel object
                if ((storedindexLocalPath != "") && storedIndexFileValid)
                {
                    // A positive document ID means the index is held as a PW document and must be
                    // checked out or located there. Otherwise storedindexLocalPath is opened as a
                    // plain file.
                    if (storedIndexFilePWDocID > 0)
                    {
                        bool docWasCheckedOutToMe = false;
                        StringBuilder workingDirectory = new StringBuilder(1024);
                        // Setting 171 fills workingDirectory, which the checkout below uses as its
                        // target folder. If this read fails, the document is left alone and a new
                        // index is set up instead.
                        bool success = PWWrappers.aaApi_GetUserStringSetting(171, workingDirectory, 1024);
                        string workingDirectoryPath = workingDirectory.ToString();

                        StringBuilder tempfileName = new StringBuilder(1024);
                        if (success)
                        {
                            // If the query itself fails, the document is treated as not checked
                            // out, so a fresh checkout is tried rather than the file name lookup.
                            if (!PWWrappers.aaApi_IsDocumentCheckedOutToMe(storedIndexFilePWFolderID, storedIndexFilePWDocID, ref docWasCheckedOutToMe))
                            {
                                log.Add(new Logger { Type = LogTypes.Warning, message = "Failed to check if user already has " + storedindexLocalPath + " checked out, assumed it is not checked out", BrushColor = Brushes.Orange });
                                docWasCheckedOutToMe = false;
                            }

                            bool PWActionSuccess = false;
                            tempfileName = new StringBuilder(1024);

                            // Both branches fill tempfileName with the local file path. A checkout
                            // copies the document into the working directory, while an existing
                            // checkout only needs its current file name.
                            if (!docWasCheckedOutToMe)
                            {
                                PWActionSuccess = PWWrappers.aaApi_CheckOutDocument(storedIndexFilePWFolderID, storedIndexFilePWDocID, workingDirectoryPath, tempfileName, 1024);
                            }
                            else
                            {
                                PWActionSuccess = PWWrappers.aaApi_GetDocumentFileName(storedIndexFilePWFolderID, storedIndexFilePWDocID, tempfileName, 1024);
                            }

                            if (PWActionSuccess)
                            {
                                if(docWasCheckedOutToMe)
                                {
                                    log.Add(new Logger { Type = LogTypes.Message, message = storedindexLocalPath + " File already checked out to user", BrushColor = Brushes.White });
                                }
                                else
                                {
                                    log.Add(new Logger { Type = LogTypes.Message, message = storedindexLocalPath + " File checked out", BrushColor = Brushes.White });
                                }

                                string tempFilePath = tempfileName.ToString();
                                // Rebuilds the workbook name used to find the file among open
                                // Excel workbooks. If the second character is ':', the first three
                                // characters are dropped. Otherwise everything up to the second
                                // backslash found from index 2 is dropped, so
                                // "\\srv\share\dir\a.xlsx" gives "dir\a.xlsx". Paths shorter than
                                // three characters throw into the outer catch.
                                string workbookName = ""; if (tempFilePath.Substring(1, 1) == ":") { workbookName = tempFilePath.Substring(3, tempFilePath.Length - 3); }
                                else {int one = tempFilePath.IndexOf("\\", 2); int two = tempFilePath.IndexOf("\\", one + 1); workbookName = tempFilePath.Substring(two + 1, tempFilePath.Length - two - 1); }

                                // Open workbooks are searched by the rebuilt name first, so a copy
                                // already open in Excel is reused instead of being opened a second
                                // time.
                                bool fileopen = excelConnectorMethods.isExcelOpenbyName(workbookName);
                                if (fileopen)
                                {
                                    QuanoDex.Globals.GlobalVars.xlWorkBook = excelConnectorMethods.getExcelWBObjectbyName(workbookName);
                                    // The application object is taken from the workbook's Parent,
                                    // so xlApp and xlWorkBook refer to the same Excel instance.
                                    QuanoDex.Globals.GlobalVars.xlApp = QuanoDex.Globals.GlobalVars.xlWorkBook.Parent;
                                    QuanoDex.Globals.GlobalVars.hiddenxlApp = false; QuanoDex.Globals.GlobalVars.hiddenxlWorkBook = false;
                                    log.Add(new Logger { Type = LogTypes.Message, message = " Index File already opened from ProjectWise", BrushColor = Brushes.White });
                                }
                                else
                                {
                                    // After the PW open request, the thread waits five seconds so
                                    // the workbook can appear in Excel before it is looked up by
                                    // name.
                                    bool fileOpenedSuccess = PWWrappers.aaApi_OpenDocument(storedIndexFilePWFolderID, storedIndexFilePWDocID, false);
                                    System.Threading.Thread.Sleep(5000);

                                    log.Add(new Logger { Type = LogTypes.Message, message = " Opened Index File from ProjectWise", BrushColor = Brushes.White });
                                    QuanoDex.Globals.GlobalVars.xlWorkBook = excelConnectorMethods.getExcelWBObjectbyName(workbookName);
                                    QuanoDex.Globals.GlobalVars.xlApp = QuanoDex.Globals.GlobalVars.xlWorkBook.Parent;
                                    QuanoDex.Globals.GlobalVars.hiddenxlApp = false; QuanoDex.Globals.GlobalVars.hiddenxlWorkBook = false;
                                }
                            }
                            else
                            {
                                // Reached when the checkout or file name lookup fails. This block
                                // only tries to name the user holding the checkout for the log
                                // message.
                                string currentCheckoutUser = "";
                                //get user who has file checked out
                                int tempCount = PWWrappers.aaApi_SelectLocationsByProp(
                                storedIndexFilePWFolderID,
                                storedIndexFilePWDocID,
                                -1,
                                "CO",
                                null,
                                null);
                                // A positive count means at least one checked-out location was
                                // selected, and only row 0 is read. Each lookup step must succeed
                                // for a name to be found; any failure leaves currentCheckoutUser
                                // empty, so the generic message is logged.
                                if (tempCount > 0)
                                {
                                    int tempUserID = PWWrappers.aaApi_GetLocationNumericProperty(5/*Location.PROPERTYID_CheckoutUser */, 0);
                                    if (tempUserID != 0)
                                    {
                                        int tempSuccess = PWWrappers.aaApi_SelectUser(tempUserID);
                                        // The user select call reports success as 1, and only then
                                        // is the name property read from the selected user.
                                        if (tempSuccess == 1)
                                        {
                                            currentCheckoutUser = PWWrappers.aaApi_GetUserStringProperty(2/*"userName"*/, 0);
                                        }
                                    }
                                }

                                if (currentCheckoutUser != "")
                                {
                                    log.Add(new Logger { Type = LogTypes.Error, message = " Failed to check out " + storedindexLocalPath + ", file currently checked out to " + currentCheckoutUser + "! Setting up new Index excel file!", BrushColor = Brushes.Red });
                                }
                                else
                                {
                                    log.Add(new Logger { Type = LogTypes.Error, message = " Failed to check out file, " + storedindexLocalPath + "! Setting up new Index excel file!", BrushColor = Brushes.Red });
                                }

                                // In either case the stored index cannot be used, so a new index
                                // workbook is set up. If that also fails, both tabs are disabled
                                // and the method returns early.
                                if (!setupNewIndex()) { enableFolderTab = false; enableIndexProcessingTab = false; return; }

                            }
                        }
                        else
                        {
                            log.Add(new Logger { Type = LogTypes.Error, message = " Failed to get PW working Directory, can not open " + storedindexLocalPath + "! Setting up new Index excel file!", BrushColor = Brushes.Red });
                            if (!setupNewIndex()) { enableFolderTab = false; enableIndexProcessingTab = false; return; }
                        }

                    }
                    else
                    {
                        // openExcelFile reports failure by leaving GlobalVars.xlWorkBook null,
                        // which is what the next check tests.
                        openExcelFile(storedindexLocalPath, true);
                        if (GlobalVars.xlWorkBook == null)
                        {
                            resultText = "Unable to open selected index file to update! Setting up new Index excel file!";
                            resultBrushColor = Brushes.Red;
                            log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                            if (!setupNewIndex()) { enableFolderTab = false; enableIndexProcessingTab = false; return; }
                        }
                    }
                }
                else
                {
                    //Check if valid format, just in case it failed to save, if so , set it up
                    try
                    {
                        // With no valid stored path, the workbook already in GlobalVars is reused
                        // only if it has a "Files" sheet. A null workbook or a missing sheet both
                        // throw here and lead to setupNewIndex.
                        var filesSheet = GlobalVars.xlWorkBook.Sheets["Files"];
                    }
                    catch
                    {
                        if (!setupNewIndex()) { enableFolderTab = false; enableIndexProcessingTab = false; return; }
                    }
                }


                
                // A null workbook at this point means none of the paths above produced one, so
                // nothing is written and the tabs are disabled.
                if (GlobalVars.xlWorkBook == null)
                {
                    resultText = "Unable to open existing Index file or unable to create a new Index file! Can not place any data to excel file!";
                    resultBrushColor = Brushes.Red;
                    log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                    enableFolderTab = false; enableIndexProcessingTab = false;
                }
                else
                {
                    //Excel file should be open to write data to
                    bool locatedFilesSuccess = false;
                    //Make sure original file is corrrect format before moving forward
                    dynamic filesSheet;
                    // The "Files" sheet is checked again because a workbook reached through the PW
                    // or local branches has not been checked for it yet. A workbook closed in the
                    // meantime also fails here.
                    try
                    {
                        filesSheet = GlobalVars.xlWorkBook.Sheets["Files"];
                    }
                    catch
                    {
                        resultText = "Project Index Excel file was closed or is not formatted correctly! Can not place any data to excel file!";
                        resultBrushColor = Brushes.Red;
                        log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                        enableFolderTab = false; enableIndexProcessingTab = false;
                        return; 
                    }



                    //Release com
                    try
                    {
                        // Only the lookup was needed, so the COM reference to the sheet is
                        // released at once, and a failed release is ignored.
                        Marshal.ReleaseComObject(filesSheet);
                    }
                    catch { }                                       

                    #region Locate Check on Files
                    foundCheckonFiles = new List<FileItem>();
                    // Only FolderItem entries are scanned, and any other Item in
                    // SelectedRootSubFolders is skipped. The checkonFiles results from all folders
                    // are appended into one list.
                    foreach (Item subItem in SelectedRootSubFolders)
                    {   
                        if (subItem is FolderItem)
                        {
                            foundCheckonFiles.AddRange(checkonFiles((FolderItem)subItem));
                        }
                    }
                    #endregion

                    // The current index rows are read before anything is written in this method,
                    // so the merge below sees the old content.
                    List<FileItem> existingIndexData = getExistingIndexData(out bool success);

                    //If there are files inside the master index like files copied into the master alias folder that are not inside the correct tree structure, must add to file data to be placed into excel file
                    foreach (FileItem indexFile in existingIndexData)
                    {
                        // Paths are compared after ToUpper, so "Dir\a.dgn" in the index matches
                        // "DIR\A.DGN" found by the scan and is not added twice. The scanned entry
                        // wins for a shared path, and each index row costs one pass over the found
                        // list.
                        FileItem lookforit = foundCheckonFiles.FirstOrDefault(x => x.RelPath.ToUpper() == indexFile.RelPath.ToUpper());
                        if (lookforit == null)
                        {
                            foundCheckonFiles.Add(indexFile);
                        }
                    }

                    //Place into Dictionaries to store iFile count and iRef file count for each insert
                    Dictionary<string, string> rootFolders = new Dictionary<string, string>();

                    // The merged list is written, with scanned files first and index-only rows
                    // after them. rootFolders is replaced by the out value.
                    placeFilesDatatoExcel(foundCheckonFiles, out rootFolders);

                    log.Add(new Logger { Type = LogTypes.Message, message = "Placed selected files to Index", BrushColor = Brushes.White });
                    locatedFilesSuccess = true;

                    #region  Write out additional DGN Info
                    locatedFilesSuccess = placeDGNInfoMiscDatatoExcel();
                    #endregion

                    #region Root Sub Files and Folder Owners
                    // Starting at null lets the catch block below refer to the variable even
                    // though the assignment failed.
                    dynamic folderOwnersSheet = null;
                    try
                    {
                        // This access only confirms the "FolderOwners" sheet exists before
                        // setupFolderOwnerstab runs, and the reference is released right after.
                        folderOwnersSheet = GlobalVars.xlWorkBook.Sheets["FolderOwners"];
                    }
                    catch
                    {
                        resultText = "Project Index Excel file was closed or is not formatted correctly! Can not move to Root-Sub-Folder Owners tab!";
                        resultBrushColor = Brushes.Red;
                        log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                        enableFolderTab = false; enableIndexProcessingTab = false;
                        try
                        {
                            // folderOwnersSheet is still null here, so this release throws and the empty
                            // catch swallows it.
                            Marshal.ReleaseComObject(folderOwnersSheet);
                        }
                        catch { }
                        return;
                    }

                    try
                    {
                        Marshal.ReleaseComObject(folderOwnersSheet);
                    }
                    catch { }

                    // Apart from the DGN info write, which clears locatedFilesSuccess, failures in
                    // the steps above surface as exceptions handled by the outer catch.
                    bool locateFolderOwners = false;
                    // The owners tab is built from the same merged list that was written to the
                    // files sheet.
                    setupFolderOwnerstab(foundCheckonFiles, out List<string> missingOwners);
                    log.Add(new Logger { Type = LogTypes.Message, message = "Read in owner information from Index file", BrushColor = Brushes.White });
                    locateFolderOwners = true;
                    #endregion

                    // Because locateFolderOwners is true whenever this line is reached, the
                    // outcome turns on the value returned by placeDGNInfoMiscDatatoExcel.
                    if (locatedFilesSuccess && locateFolderOwners)
                    {
                        resultText = "Updated Index Successfully!";
                        resultBrushColor = Brushes.Green;
                        log.Add(new Logger { Type = LogTypes.Success, message = resultText, BrushColor = Brushes.Green });
                        enableFolderTab = true;
                        // Tab index 2 is selected only on success, moving the user on once the
                        // index is updated.
                        selectedTabIndex = 2;
                    }
                    else
                    {
                        resultText = "There were errors when updating Index file!";
                        resultBrushColor = Brushes.Red;
                        log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                        enableFolderTab = false; enableIndexProcessingTab = false;
                    }
                }
            }
            catch (Exception c)
            {
                // Any exception from the Excel COM calls, the PW calls or the helpers lands here.
                // Its message is shown under a fixed heading and both tabs are disabled, while
                // finally still resets the cursor.
                resultText = "Unforeseen error while updated/creating Index file\n" + c.Message.ToString();
                resultBrushColor = Brushes.Red;
                log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                enableFolderTab = false; enableIndexProcessingTab = false;
            }
            finally
            {
                //Reset cursor
                Mouse.OverrideCursor = null;
            }
        }

    }
}
