/*
 * Runs the zip-creation command for the project index workbook. It first checks that the workbook
 * is open, has a saved path and has no unsaved changes. It then writes OHDOTPIDVar into cell A1 of
 * a hidden "MiscData" sheet and saves. Next it gets a destination folder, repopulates DGN info and
 * gathers the index file list. If every root folder owner is present, it builds either a
 * password-protected or a plain zip. Status goes to the UI through resultText, resultBrushColor
 * and log entries, and the wait cursor is cleared in the finally block on every exit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using QuanoDex.Models;
using System.Windows;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        public void CreateZipCommandMethod()
        {
            try
            {
                // The wait cursor and the "..." placeholder are set through the dispatcher so they
                // apply on the UI thread before the long-running work begins.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    resultText = "...";
                    resultBrushColor = Brushes.White;
                });

                // A null workbook reference is treated as the index file having been closed, so
                // there is nothing to zip.
                if (Globals.GlobalVars.xlWorkBook == null)
                {
                    resultText = "Project Index Excel file was closed! Can not create zip file!";
                    resultBrushColor = Brushes.Red;
                    log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                    return;
                }


                // An empty Path means the workbook exists only in memory; this case shows a
                // message box and leaves resultText at "...", with no log entry.
                if (Globals.GlobalVars.xlWorkBook.Path == "")
                {
                    MessageBox.Show("Index Excel file has not been saved and is currently open in memory, It must be saved in order to create a zip file!!", "Warning!");
                    return;
                }
                // For unsaved changes, Yes saves and continues with the rest of the method, while
                // No logs an error and aborts.
                if (Globals.GlobalVars.xlWorkBook.Saved == false)
                {
                    MessageBoxResult result = MessageBox.Show("Index Excel file has been changed since the last save it must be saved in order to create a zip file. Save file?", "Save?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.Yes)
                    {
                        Globals.GlobalVars.xlWorkBook.Save();
                        log.Add(new Logger { Type = LogTypes.Message, message = "Index file saved", BrushColor = Brushes.White });
                    }
                    else
                    {
                        resultText = "User elected to not save Index file, can not create zip file, process aborted";
                        resultBrushColor = Brushes.Red;
                        log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                        return;
                    }
                }

                dynamic xlWorkshet;
                // Looking up a sheet name that does not exist throws through the COM interop, so
                // the catch turns that into null and selects the branch that creates the sheet.
                try
                {
                    xlWorkshet = Globals.GlobalVars.xlWorkBook.Sheets["MiscData"];
                }
                catch
                {
                    xlWorkshet = null;
                }


                if (xlWorkshet != null)
                {
                    xlWorkshet.Range("A1").Value = OHDOTPIDVar;
                }
                else
                {
                    // The new sheet is added after the last existing sheet, Sheets[Count], so the
                    // existing sheet order is unchanged.
                    xlWorkshet = Globals.GlobalVars.xlWorkBook.Sheets.Add(After: Globals.GlobalVars.xlWorkBook.Sheets[Globals.GlobalVars.xlWorkBook.Sheets.Count]);
                    xlWorkshet.Name = "MiscData";
                    xlWorkshet.Visible = 2; //hides worksheet
                    xlWorkshet.Range("A1").Value = OHDOTPIDVar;
                }

                placeDGNInfoMiscDatatoExcel();

                // Saving here writes A1 and the misc DGN data to disk before any folder dialog can
                // be cancelled.
                Globals.GlobalVars.xlWorkBook.Save();

                try
                {
                    // Zip file password stuff
                    bool zipFolderSelected = false;
                    // After a successful login, the PW folder picker is tried first and the local
                    // picker is used only if it returns false; without a login, only the local
                    // picker is offered.
                    if (logintoPW())
                    {
                        if (selectZipFolderPW())
                        {
                            zipFolderSelected = true;
                        }
                        else
                        {
                            zipFolderSelected = selectZipFolder();
                        }
                    }
                    else
                    {
                        zipFolderSelected = selectZipFolder();
                    }

                    if (zipFolderSelected)
                    {
                        log.Add(new Logger { Type = LogTypes.Message, message = "Folder to save zip file selected, \n" + selectedZipFolder, BrushColor = Brushes.White });
                    }
                    else
                    {
                        resultText = "Folder to save zip file to was not selected, can not create zip file, process aborted";
                        resultBrushColor = Brushes.Red;
                        log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                        return;
                    }

                }
                catch (Exception e)
                {
                    // Exceptions from login or folder selection are caught here so they are
                    // reported as a folder-selection failure instead of the generic error below.
                    resultText = "Failed to Select Folder to save zip file in\n" + e.Message.ToString();
                    resultBrushColor = Brushes.Red;
                    log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                    return;
                }

                // DGN info is repopulated and the workbook saved again, so the index data read
                // next matches the saved file.
                PopulateDGNInfoCommandMethod();
                Globals.GlobalVars.xlWorkBook.Save();

                bool flag = false;

                bool missingFiles = false;
                List<string> MissingFolderOwner;
                // The missingFiles flag does not stop the zip from being built; it only makes the
                // final result red.
                List<FileItem> indexFiles = getExistingIndexData(out missingFiles);

                setupFolderOwnerstab(indexFiles, out MissingFolderOwner);

                if (MissingFolderOwner.Count > 0)
                {
                    selectedTabIndex = 2; // take the users to the log window 
                    resultText = "Index file is missing root folder owners, see Log for more details, can not create zip, process aborted!";
                    resultBrushColor = Brushes.Red;

                    string missingPIDFolderOwnerInfo = "";
                    foreach (string PIDFolderOwner in MissingFolderOwner)
                    {
                        // Each owner is prefixed with " \n ", so owners A and B give " \n A \n B"
                        // appended to the log message.
                        missingPIDFolderOwnerInfo = missingPIDFolderOwnerInfo + " \n " + PIDFolderOwner;
                    }

                    log.Add(new Logger { Type = LogTypes.Error, message = "Index file does not include the following root folder owners, can not create zip, process aborted! " + missingPIDFolderOwnerInfo, BrushColor = Brushes.Red });
                    return;
                }

                // zip file password stuff
                if (selectedPIDFolderPWID > 0)
                {
                    // A positive selectedPIDFolderPWID selects the password-protected zip; zero or
                    // a negative value falls through to createZIP.
                    flag = createPWZIP(indexFiles);
                }
                else
                {
                    flag = createZIP(indexFiles);
                }

                //Results
                if (flag && missingFiles == false)
                {
                    // Success needs both conditions, so a zip that was built while missingFiles is
                    // true still reports the red issues message.
                    resultText = "Zip file created successfully";
                    resultBrushColor = Brushes.Green;
                    log.Add(new Logger { Type = LogTypes.Success, message = resultText, BrushColor = Brushes.Green });
                }
                else
                {
                    resultText = "Issues occurred while created zip file, see previous errors for details";
                    resultBrushColor = Brushes.Red;
                    log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                }
            }
            catch (Exception e)
            {
                // Anything not caught by an earlier handler, including COM failures while writing
                // or saving the sheet, ends here with its message appended.
                resultText = "Unforeseen error occurred while creating zip file\n" + e.Message.ToString();
                resultBrushColor = Brushes.Red;
                log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
            }
            finally
            {
                // Runs on early returns as well as on exceptions, so the wait cursor set at the
                // start is always reset.
                Mouse.OverrideCursor = null;
            }
        }
    }
}
