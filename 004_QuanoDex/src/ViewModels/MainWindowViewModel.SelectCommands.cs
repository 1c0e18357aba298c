/*
 * Handles the main window view model's commands for picking a folder and an index file, and
 * decides when selected folders may be processed. Each picker first calls logintoPW. When that
 * succeeds, the PW picker is tried and the disk picker is the fallback; otherwise only the disk
 * picker runs. A chosen folder leads to filling RootSubFolders from PW or from disk. Failures are
 * shown through resultText and resultBrushColor and added to the log.
 */
using System;
using System.Windows.Input;
using QuanoDex;
using QuanoDex.Models;
using System.IO;
using System.ComponentModel;
using System.Linq;
using D = System.Diagnostics;
using System.Windows;
using System.Data.OleDb;
using System.Windows.Media;



namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        #region Commands
        //==============================
        /// SelectPIDFolderCommand(PW or Disk + Populate RootSubFolders)
        //==============================
        public void SelectPIDFolderCommandMethod()
        {
            try
            {
                bool flag = false;
                if (this.logintoPW())
                {
                    // If the PW picker returns false, the disk picker is offered instead, so flag
                    // is true when either picker succeeds.
                    flag = selectFolderPW() ? true : selectFolder();
                }
                else
                {
                    flag = selectFolder();
                }

                if (flag)
                {
                    // Invoke runs synchronously on the UI thread, so the wait cursor and the
                    // cleared white result text are in place before populating starts.
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        this.resultText = "...";
                        this.resultBrushColor = Brushes.White;
                    });
                    
                    // for PW Folders, Populate RootSubFolders from PW
                    if (selectedPIDFolderPWID > 0)
                    {
                        // A positive selectedPIDFolderPWID means the folder came from PW, so its
                        // subfolders are read from PW rather than from disk.
                        this.populateRootSubFoldersPW();
                    }
                    // For Disk Folders, Populate RootSubFolders
                    else
                    {
                        this.populateRootSubFolders();
                    }


                    // Restores the default cursor after populating; the catch block also restores
                    // it when selection or populating throws.
                    Mouse.OverrideCursor = null;
                    
                }
            }
            catch (Exception e)
            {
                Mouse.OverrideCursor = null;
                // The exception message is appended after a newline, and the same text is logged
                // as an error entry.
                this.resultText = "Failed to Select WorkSet Folder\n" + e.Message.ToString();
                this.resultBrushColor = Brushes.Red;
                this.log.Add(new Logger { Type = LogTypes.Error, message = this.resultText, BrushColor = Brushes.Red });

            }
        }


        //==============================
        /// SelectIndexFile (PW or Disk)
        //==============================
        public ICommand SelectIndexFileCommand { get; private set; }
        public bool canSelectIndexFileCommand
        {
            get
            {
                // Selecting an index file is always enabled.
                return true;
            }
        }
        public void SelectIndexFileCommandMethod()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(delegate
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    this.resultText = "...";
                    this.resultBrushColor = Brushes.White;
                });
                bool flag = false;
                if (this.logintoPW())
                {
                    flag = this.selectFilePW() ? true : this.selectFile();
                }
                else
                {
                    flag = this.selectFile();
                }
                

                // When neither picker returns a file, both PW ids are set to -1 and the path is
                // emptied. canProcessSelectedFoldersCommand then reports false whenever
                // UpdateExistingIndex is set.
                if (!flag)
                {
                    this.selectedIndexFilePWDocID = -1;
                    this.selectedIndexFilePWFolderID = -1;
                    this.selectedIndexFile = "";
                }

                
            }
            catch (System.Exception ex)
            {
                this.resultText = "Failed to Select Index File\n" + ex.Message.ToString();
                this.resultBrushColor = Brushes.Red;
                this.log.Add(new Logger { Type = LogTypes.Error, message = this.resultText, BrushColor = Brushes.Red });
            }
            finally
            {
                // Runs on success and on failure, so the wait cursor set above is always cleared.
                Mouse.OverrideCursor = null;
            }
        }


        //==============================
        /// Process Selected Folders
        //==============================
        public ICommand ProcessSelectedFoldersCommand { get; private set; }
        public bool canProcessSelectedFoldersCommand
        {
            get
            {
                // Needs at least one root subfolder and a valid PID folder; updating an existing
                // index also needs a chosen file. Example: 3 subfolders, a valid folder,
                // UpdateExistingIndex on and selectedIndexFile "" gives false.
                if (this.RootSubFolders.Count > 0 && this.ValidPIDFolder)
                {
                    if (this.UpdateExistingIndex)
                    {
                        if (this.selectedIndexFile != "")
                        {
                            return true;
                        }
                        else
                            return false;
                    }
                    else
                        return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion Commands
    }
}
