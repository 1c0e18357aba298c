/*
 * Logs into a ProjectWise datasource, lets the user pick a PID folder, a project index Excel file
 * and a folder for the Cadd Files zip, either through ProjectWise dialogs or local Windows
 * dialogs, and builds folder trees for the chosen root subfolders. Login state is kept in
 * GlobalVars and shared across calls, so the ProjectWise pickers work against whatever session
 * logintoPW left in place. Each picker stores its result in view-model fields: a ProjectWise
 * selection keeps its numeric ID, while a local selection sets the ID to -1.
 * populateRootSubFolders and populateRootSubFoldersPW read the chosen PID folder to fill
 * RootSubFolders, and searchRootSubFolders turns the checked entries into FolderItem trees. Most
 * outcomes are reported by setting resultText and resultBrushColor and adding a Logger entry to
 * log.
 */
using FolderSelect;
using Microsoft.Win32;
using ODOTPWWrappers;
using QuanoDex.Commands;
using QuanoDex.Globals;
using QuanoDex.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {

        /// <summary>
        /// Initializes the ProjectWise API at most once per process and, if not yet logged in,
        /// shows the login dialog and then reads the active datasource's handle, name and display
        /// name. On success it sets GlobalVars.isPWLogedIn, PWDSLoggedIn and DatasourceDisplay and
        /// logs a message. Every failure path resets the four GlobalVars login fields and the two
        /// view-model fields, so a later call starts again from a logged-out state. The method
        /// returns true only when a session is usable.
        /// </summary>
        public bool logintoPW()
        {
            if (GlobalVars.isPWInitialized == false)
            {
                try
                {
                    // Any exception from initialization is swallowed and leaves isPWInitialized
                    // false. Control then reaches the final else branch, which returns false
                    // without writing a result text or a log entry.
                    GlobalVars.isPWInitialized = PWWrappers.aaApi_Initialize(0);
                }
                catch { }

            }
            if (GlobalVars.isPWInitialized == true)
            {
                // A repeated call after a successful login returns at once. It shows no dialog and
                // does not refresh the stored datasource name or display name.
                if (GlobalVars.isPWLogedIn == true)
                {
                    //nothing to do datasource is initilized and logged in
                    return true;

                }
                else
                {
                    //show login dialog and attempet login

                    IntPtr result = PWWrappers.aaApi_LoginDlgExt(IntPtr.Zero, null, 0, null, 50, null, null, null);
                    // The dialog result decides the path. IDOK goes on to the datasource lookup,
                    // IDCANCEL resets the state silently, and any other value is logged as a login
                    // failure.
                    if (result == (IntPtr)PWConstants.IDOK)
                    {
                        //Get Datasource
                        GlobalVars.PWDSHandle = PWWrappers.aaApi_GetActiveDatasource();
                        if (GlobalVars.PWDSHandle != IntPtr.Zero)
                        {
                            // The buffer capacity and the length passed to the API are both 1024,
                            // so the call is told the real size of the StringBuilder.
                            StringBuilder PWDSName = new StringBuilder(1024);
                            int PWDSLen = 1024;
                            if (PWWrappers.aaApi_GetActiveDatasourceName(PWDSName, PWDSLen) == true)
                            {
                                GlobalVars.PWDSName = PWDSName.ToString();
                                //select datasource
                                //aaApi_SelectDataSourceDataBufferByHandle
                                IntPtr PWDSDatabuff = IntPtr.Zero;
                                // The datasource data buffer is only needed to read the display
                                // name. It is freed on both the success branch and the null-name
                                // branch below.
                                PWDSDatabuff = PWWrappers.aaApi_SelectDataSourceDataBufferByHandle(GlobalVars.PWDSHandle);

                                if (PWDSDatabuff != IntPtr.Zero)
                                {
                                    //databuff selected
                                    //get display name
                                    string PWDSDisplayName = PWWrappers.aaApi_DmsDataBufferGetStringProperty(PWDSDatabuff, 3, 0);
                                    // A null display name counts as a failed login, even though
                                    // the handle and the name were already obtained.
                                    if (PWDSDisplayName != null)
                                    {
                                        //store and set varibles
                                        GlobalVars.isPWLogedIn = true;
                                        GlobalVars.PWDSDisplayName = PWDSDisplayName;

                                        //free the databuffer
                                        PWWrappers.aaApi_DmsDataBufferFree(PWDSDatabuff);


                                        // GlobalVars is filled first, and DatasourceDisplay is
                                        // built from the stored values. For example, a name "DS1"
                                        // and a display name "Main" give "DS1 (Main)".
                                        this.PWDSLoggedIn = true;
                                        this.DatasourceDisplay = GlobalVars.PWDSName + " (" + GlobalVars.PWDSDisplayName + ")";
                                        this.resultText = "Logged into Datasource: " + GlobalVars.PWDSName + " (" + GlobalVars.PWDSDisplayName + ")";
                                        this.resultBrushColor = Brushes.White;
                                        this.log.Add(new Logger
                                        {
                                            Type = LogTypes.Message,
                                            message = resultText,
                                            BrushColor = Brushes.White,

                                        });


                                        return true;
                                    }
                                    else
                                    {
                                        //failed to get displayname
                                        //free the databuffer
                                        PWWrappers.aaApi_DmsDataBufferFree(PWDSDatabuff);
                                        //store and set varibles
                                        GlobalVars.isPWLogedIn = false;
                                        // The handle and both names are cleared together with the
                                        // flag, so a logged-out state never keeps a stale handle
                                        // from this attempt.
                                        GlobalVars.PWDSHandle = IntPtr.Zero;
                                        GlobalVars.PWDSName = "";
                                        GlobalVars.PWDSDisplayName = "";

                                        this.PWDSLoggedIn = false;
                                        this.DatasourceDisplay = "";


                                        this.resultText = "Failed to get DataSource's Display Name";
                                        this.resultBrushColor = Brushes.Red;
                                        this.log.Add(new Logger
                                        {
                                            Type = LogTypes.Error,
                                            message = resultText,
                                            BrushColor = Brushes.Red,

                                        });

                                        return false;
                                    }

                                }
                                else
                                {
                                    //store and set varibles
                                    GlobalVars.isPWLogedIn = false;
                                    GlobalVars.PWDSHandle = IntPtr.Zero;
                                    GlobalVars.PWDSName = "";
                                    GlobalVars.PWDSDisplayName = "";

                                    this.PWDSLoggedIn = false;
                                    this.DatasourceDisplay = "";

                                    // The API's last error message and its detail are joined with
                                    // "; " and placed on a new line after the failure text.
                                    string erMessage = PWWrappers.aaApi_GetLastErrorMessage() + "; " + PWWrappers.aaApi_GetLastErrorDetail();
                                    this.resultText = "Failed to Select DataSource \n " + erMessage;
                                    this.resultBrushColor = Brushes.Red;
                                    this.log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });

                                    return false;
                                }

                            }
                            else
                            {
                                //store and set varibles
                                GlobalVars.isPWLogedIn = false;
                                GlobalVars.PWDSHandle = IntPtr.Zero;
                                GlobalVars.PWDSName = "";
                                GlobalVars.PWDSDisplayName = "";

                                this.PWDSLoggedIn = false;
                                this.DatasourceDisplay = "";

                                // This branch means a handle was returned but the name lookup
                                // failed. The next else covers a zero handle, and each case gets
                                // its own message so the two can be told apart in the log.
                                this.resultText = "Failed to get DataSource Name (No active DataSource)";
                                this.resultBrushColor = Brushes.Red;
                                this.log.Add(new Logger
                                {
                                    Type = LogTypes.Error,
                                    message = resultText,
                                    BrushColor = Brushes.Red,

                                });
                                return false;
                            }

                        }
                        else
                        {
                            //store and set varibles
                            GlobalVars.isPWLogedIn = false;
                            GlobalVars.PWDSHandle = IntPtr.Zero;
                            GlobalVars.PWDSName = "";
                            GlobalVars.PWDSDisplayName = "";

                            this.PWDSLoggedIn = false;
                            this.DatasourceDisplay = "";

                            // Reached when the login dialog reported IDOK but the API returned a
                            // zero handle for the active datasource.
                            this.resultText = "Failed to get DataSource Handle (No active DataSource)";
                            this.resultBrushColor = Brushes.Red;
                            this.log.Add(new Logger
                            {
                                Type = LogTypes.Error,
                                message = resultText,
                                BrushColor = Brushes.Red,

                            });
                            return false;
                        }
                    }
                    else if (result == (IntPtr)PWConstants.IDCANCEL)
                    {
                        //store and set varibles
                        GlobalVars.isPWLogedIn = false;
                        // Cancelling clears the state just as a failure does, but it writes no
                        // result text or log entry, so the UI keeps showing the previous message.
                        GlobalVars.PWDSHandle = IntPtr.Zero;
                        GlobalVars.PWDSName = "";
                        GlobalVars.PWDSDisplayName = "";

                        this.PWDSLoggedIn = false;
                        this.DatasourceDisplay = "";
                        return false;
                    }
                    else
                    {
                        //store and set varibles
                        GlobalVars.isPWLogedIn = false;
                        GlobalVars.PWDSHandle = IntPtr.Zero;
                        GlobalVars.PWDSName = "";
                        GlobalVars.PWDSDisplayName = "";

                        this.PWDSLoggedIn = false;
                        this.DatasourceDisplay = "";

                        this.resultText = "Failed to Log into DataSource";
                        this.resultBrushColor = Brushes.Red;
                        this.log.Add(new Logger
                        {
                            Type = LogTypes.Error,
                            message = resultText,
                            BrushColor = Brushes.Red,

                        });
                        return false;
                    }
                }
            }
            else
            {
                //store and set varibles
                GlobalVars.isPWLogedIn = false;
                // Reached only when initialization failed. No result text or log entry is produced
                // here.
                GlobalVars.PWDSHandle = IntPtr.Zero;
                GlobalVars.PWDSName = "";
                GlobalVars.PWDSDisplayName = "";

                this.PWDSLoggedIn = false;
                this.DatasourceDisplay = "";

                //PW datasource failed to Initialize
                return false;
            }
        }

        /// <summary>
        /// Opens the ProjectWise folder picker at the last folder saved by saveLastSelectedFolderID
        /// and, on confirmation, turns the returned folder ID into a backslash-separated path. It
        /// stores the path, with a trailing backslash, in selectedPIDFolder and the ID in
        /// selectedPIDFolderPWID. A positive ID is what populateRootSubFoldersPW requires before it
        /// does any work.
        /// </summary>
        public bool selectFolderPW()
        {
            StringBuilder title = new StringBuilder(1024);
            title.Append("Select a PID folder");
            int startingFolderID = getLastSelectedFolderID();
            // startingFolderID is passed by ref. It carries the initial folder into the dialog and
            // the chosen folder ID back out.
            int result = PWWrappers.aaApi_SelectProjectDlg2(IntPtr.Zero, title.ToString(), null, 0x10000000u, IntPtr.Zero, ref startingFolderID);
            // Only IDABORT and IDCANCEL count as no selection. Any other result goes on to save
            // the ID and look up the path.
            if (result == PWConstants.IDABORT)
            {
                return false;
            }
            else if (result == PWConstants.IDCANCEL)
            {
                return false;
            }



            // The folder is remembered before the path lookup, so it becomes the next start folder
            // even if the lookup below fails.
            saveLastSelectedFolderID(startingFolderID);
            char pathChar = '\\';
            StringBuilder folderPath = new StringBuilder(1024);

            if (PWWrappers.aaApi_GetProjectNamePath2(startingFolderID, false, pathChar, folderPath, 1024) == true)
            {
                // The trailing separator lets this path work as a prefix. For example,
                // "Proj\PID01" becomes "Proj\PID01\", and searchRootSubFolders strips exactly that
                // many characters from subfolder paths to build relative paths.
                string resultString = folderPath.ToString() + pathChar;

                if (resultString == null)
                {

                    return false;
                }
                else
                {
                    selectedPIDFolder = resultString;
                    selectedPIDFolderPWID = startingFolderID;
                    this.resultText = "Selected WorkSet Folder \n" + selectedPIDFolder;
                    this.resultBrushColor = Brushes.White;
                    this.log.Add(new Logger
                    {
                        Type = LogTypes.Message,
                        message = resultText,
                        BrushColor = Brushes.White,

                    });
                    return true;
                }


            }
            else
            {
                // The error text joins the API's message and detail with ": ". The folder ID has
                // already been saved at this point.
                string erMessage = PWWrappers.aaApi_GetLastErrorMessage() + ": " + PWWrappers.aaApi_GetLastErrorDetail();
                this.resultText = "Failed to Obtain selected WorkSet Folder from ProjectWise\n" + erMessage;
                this.resultBrushColor = Brushes.Red;
                this.log.Add(new Logger
                {
                    Type = LogTypes.Error,
                    message = resultText,
                    BrushColor = Brushes.Red,

                });
                return false;
            }
        }


        /// <summary>
        /// Local counterpart of selectFolderPW. The dialog reopens at the previous folder only when
        /// that folder was a local selection (ID -1) and is not empty, so a ProjectWise path is
        /// never offered as a local start directory.
        /// </summary>
        public bool selectFolder()
        {
            FolderSelectDialog folderSelect = new FolderSelectDialog();
            folderSelect.Title = "Select PID folder";
            if (this.selectedPIDFolderPWID == -1 && this.selectedPIDFolder != "")
            {
                folderSelect.InitialDirectory = this.selectedPIDFolder;
            }
            bool result = folderSelect.ShowDialog(IntPtr.Zero);
            if (result == true)
            {
                // Setting the ID to -1 marks the selection as local. populateRootSubFoldersPW
                // returns false for it, while populateRootSubFolders reads the folder from disk.
                selectedPIDFolderPWID = -1;
                selectedPIDFolder = folderSelect.FileName + "\\";
                this.resultText = "Selected PID Folder - \n" + selectedPIDFolder;
                this.resultBrushColor = Brushes.White;
                this.log.Add(new Logger
                {
                    Type = LogTypes.Message,
                    message = resultText,
                    BrushColor = Brushes.White,

                });
                return true;

            }
            return false;
        }

        /// <summary>
        /// Reads a settings string collection whose entries have the form
        /// "datasource|folderID|fileID" and returns the IDs from the first entry whose datasource
        /// matches the active one, ignoring case. For example, "DS1|123|456" with active datasource
        /// "ds1" yields 123 and 456. It returns true whenever an entry matches, even if the IDs
        /// fell back to 0, and false when no entry matches, with both outputs set to 0.
        /// </summary>
        public bool getLastSelectedFileID(out int startingFolderID, out int startingFileID)
        {
            // If the name lookup fails, currentPWDS stays empty. In that case only an entry with
            // an empty datasource part can match.
            string currentPWDS = "";
            StringBuilder PWDSName = new StringBuilder(1024);
            int PWDSLen = 1024;
            if (PWWrappers.aaApi_GetActiveDatasourceName(PWDSName, PWDSLen) == true)
            {
                currentPWDS = PWDSName.ToString();
            }

            StringCollection sc = (StringCollection)Properties.Settings.Default["LastSelectedFileIDS"];

            startingFolderID = 0;
            startingFileID = 0;

          

            if (sc.Count > 0)
            {
                for (int i = 0; i < sc.Count; i++)
                {
                    // The index reads of vals[1] and vals[2] sit inside the try blocks. An entry
                    // with too few parts, or with non-numeric parts, therefore falls back to 0
                    // instead of throwing.
                    string[] vals = sc[i].Split('|');
                    if (vals[0].ToUpper() == currentPWDS.ToUpper())
                    {
                        try
                        {
                            startingFolderID = int.Parse(vals[1]);
                        }
                        catch
                        {
                            startingFolderID = 0;

                        }
                        // A folder ID of 0 means no usable folder. The file ID is then forced to 0
                        // rather than parsed.
                        if (startingFolderID == 0)
                        {
                            startingFileID = 0;
                        }
                        else
                        {
                            try
                            {
                                startingFileID = int.Parse(vals[2]);
                            }
                            catch
                            {
                                startingFileID = 0;

                            }
                        }

                        return true;
                    }

                }
            }
            else { }


            return false;
        }

        /// <summary>
        /// Stores the folder and file IDs for the active datasource, in the same
        /// "datasource|folderID|fileID" form that getLastSelectedFileID reads. It replaces the
        /// first matching entry, or appends one if none matches, and then saves the settings. Any
        /// exception, including a null collection, is swallowed, so failing to remember a selection
        /// never interrupts the caller.
        /// </summary>
        public void saveLastSelectedFileID(int FolderID, int FileID)
        {
            try
            {
                string currentPWDS = "";
                StringBuilder PWDSName = new StringBuilder(1024);
                int PWDSLen = 1024;
                if (PWWrappers.aaApi_GetActiveDatasourceName(PWDSName, PWDSLen) == true)
                {
                    currentPWDS = PWDSName.ToString();
                }

                StringCollection sc = (StringCollection)Properties.Settings.Default["LastSelectedFileIDs"];
                if (sc.Count > 0)
                {
                    bool dsfound = false;
                    for (int i = 0; i < sc.Count; i++)
                    {
                        string[] vals = sc[i].Split('|');
                        if (vals[0].ToUpper() == currentPWDS.ToUpper())
                        {
                            //update
                            sc[i] = currentPWDS + "|" + FolderID.ToString() + "|" + FileID.ToString();
                            dsfound = true;
                            // Stopping at the first match means only one entry per datasource is
                            // updated, even if several match.
                            break;
                        }
                    }
                    if (dsfound == false)
                    {
                        sc.Add(currentPWDS + "|" + FolderID.ToString() + "|" + FileID.ToString());
                    }

                }
                else
                {
                    sc.Add(currentPWDS + "|" + FolderID.ToString() + "|" + FileID.ToString());
                }
                // The collection is changed in place and then saved, so the new value persists
                // between runs.
                Properties.Settings.Default.Save();

            }
            catch
            {

            }

        }
        /// <summary>
        /// Loops on the ProjectWise document picker until the user picks a document whose file name
        /// contains both ".XLS" and "PROJECTINDEX", ignoring case, or until the dialog returns
        /// anything other than IDOK. A wrongly named file shows a message box and reopens the
        /// picker. If the API cannot resolve the document path or file name, the method logs an
        /// error and returns false without reopening.
        /// </summary>
        public bool selectFilePW()
        {

            while (true)
            {
                StringBuilder extensions = new StringBuilder(1024);
                extensions.Append(".xls");

                // The ".xls" extension is mapped to an application filter value, which is passed
                // to the document dialog below.
                int filter = PWWrappers.aaApi_GetFExtensionApplication(extensions);

                //Variable Needs to be initialized for subsiquent call but its not actually used
                int startingFolderID = -1;
                int startingFileID = -1;
                if (this.selectedIndexFilePWFolderID > 0)
                {
                    startingFolderID = this.selectedIndexFilePWFolderID;
                    if (!(this.selectedIndexFilePWDocID > 0))
                    {
                        startingFileID = this.selectedIndexFilePWDocID;
                    }
                }
                else
                {
                    if (this.selectedPIDFolderPWID > 0)
                    {
                        startingFolderID = this.selectedPIDFolderPWID;
                    }
                }


                StringBuilder title = new StringBuilder(1024);
                title.Append("Select Project Index Excel File");
                // The picker opens at the folder and document last saved for the active
                // datasource. When no entry is stored, both values are 0.
                getLastSelectedFileID(out int lastStartingFolderID, out int lastStartingFileID);
                startingFolderID = lastStartingFolderID;
                startingFileID = lastStartingFileID;
                int result = PWWrappers.aaApi_SelectDocumentDlg(IntPtr.Zero, title, filter, ref startingFolderID, ref startingFileID);
                if (result == PWConstants.IDOK)
                {
                    //https://communities.bentley.com/products/projectwise/w/programmer-s-journal/6020/code-snippet--get-projectwise-autogenerated-file-path #3
                    //https://communities.bentley.com/products/projectwise/w/programmer-s-journal/6018/code-snippet--get-all-document-properties-for-a-given-document

                    this.saveLastSelectedFileID(startingFolderID, startingFileID);
                    this.selectedIndexFilePWFolderID = startingFolderID;
                    this.selectedIndexFilePWDocID = startingFileID;
                    char pathChar = '\\';
                    StringBuilder filePath = new StringBuilder(1024);
                    // The ProjectWise document path becomes selectedIndexFile, but the name check
                    // uses the document's file name from aaApi_GetDocumentFileName.
                    if (PWWrappers.aaApi_GetDocumentNamePath2(startingFolderID, startingFileID, false, pathChar, filePath, 1024) == true)
                    {
                        string file = filePath.ToString();
                        //https://communities.bentley.com/products/projectwise/w/programmer-s-journal/6020/code-snippet--get-projectwise-autogenerated-file-path #3


                        //https://communities.bentley.com/products/projectwise/w/programmer-s-journal/6014/code-snippet--get-active-document-information-for-the-specified-document-id

                        StringBuilder fileName = new StringBuilder(1024);
                        bool exFile = PWWrappers.aaApi_GetDocumentFileName(startingFolderID, startingFileID, fileName, 1024);
                        if (exFile == true)
                        {
                            string resFile = fileName.ToString();
                            // These are substring checks. "ProjectIndex_A.xlsx" passes, because
                            // ".XLS" is found inside ".XLSX", while "Index.xls" fails.
                            if (resFile.ToUpper().Contains(".XLS") == true && resFile.ToUpper().Contains("PROJECTINDEX") == true)
                            {
                                this.selectedIndexFile = file;

                                this.resultText = "Selected Index File \n" + selectedIndexFile;
                                this.resultBrushColor = Brushes.White;
                                this.log.Add(new Logger
                                {
                                    Type = LogTypes.Message,
                                    message = resultText,
                                    BrushColor = Brushes.White,

                                });
                                return true;

                            }
                            else
                            {
                                // There is no return here, so the while loop reopens the picker.
                                MessageBox.Show("You must select an Excel file that contains ProjectIndex in the name!");
                            }

                        }
                        else
                        {
                            string erMessage = PWWrappers.aaApi_GetLastErrorMessage() + ": " + PWWrappers.aaApi_GetLastErrorDetail();
                            this.resultText = "Failed to Obtain file name of selected Index File, " + file + "\n" + erMessage;
                            this.resultBrushColor = Brushes.Red;
                            this.log.Add(new Logger
                            {
                                Type = LogTypes.Error,
                                message = resultText,
                                BrushColor = Brushes.Red,

                            });
                            return false;
                        }
                    }
                    else
                    {
                        string erMessage = PWWrappers.aaApi_GetLastErrorMessage() + ": " + PWWrappers.aaApi_GetLastErrorDetail();
                        this.resultText = "Failed to Obtain selected Index File from ProjectWise\n" + erMessage;
                        this.resultBrushColor = Brushes.Red;
                        this.log.Add(new Logger
                        {
                            Type = LogTypes.Error,
                            message = resultText,
                            BrushColor = Brushes.Red,

                        });
                        return false;
                    }



                }
                else
                {
                    // Any result other than IDOK, including cancel, leaves the loop and returns
                    // false with no log entry.
                    break;
                }

            }
            return false;

        }
        /// <summary>
        /// Local counterpart of selectFilePW, using the same retry loop. Only the file name, not
        /// the folder path, must contain "PROJECTINDEX". A valid choice sets both ProjectWise
        /// document IDs to -1 to mark the index file as local.
        /// </summary>
        public bool selectFile()
        {

            while (true)
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.DefaultExt = ".xls";
                // The "*.xls*" pattern lets the dialog show .xls, .xlsx and .xlsm files.
                openFileDialog.Filter = "Excel Files (*.xls*)|*.xls*";
                openFileDialog.Title = "Select Project Index excel file";
                openFileDialog.CheckFileExists = true;
                openFileDialog.CheckPathExists = true;
                // RestoreDirectory makes the dialog put the process's current directory back after
                // it closes.
                openFileDialog.RestoreDirectory = true;


                bool? result = openFileDialog.ShowDialog();
                if (result == true)
                {
                    // Path.GetFileName limits the check to the file itself, so a folder named
                    // ProjectIndex does not satisfy it.
                    string fileName = Path.GetFileName(openFileDialog.FileName);
                    if (fileName.ToUpper().Contains("PROJECTINDEX") == true)
                    {
                        this.selectedIndexFile = openFileDialog.FileName;
                        this.selectedIndexFilePWFolderID = -1;
                        this.selectedIndexFilePWDocID = -1;
                        this.resultText = "Selected Index File \n" + selectedIndexFile;
                        this.resultBrushColor = Brushes.White;
                        this.log.Add(new Logger
                        {
                            Type = LogTypes.Message,
                            message = resultText,
                            BrushColor = Brushes.White,

                        });
                        return true;
                    }
                    else
                    {
                        MessageBox.Show("You must select an Excel file that contains ProjectIndex in the name!");
                    }
                }
                else
                {
                    break;
                }
            }
            return false;

        }


        /// <summary>
        /// Works like selectFolderPW and shares the same last-folder memory, but stores its result
        /// in selectedZipFolder and selectedZipFolderPWID. A successful pick writes no result text
        /// or log entry; only a failed path lookup is reported.
        /// </summary>
        public bool selectZipFolderPW()
        {
            StringBuilder title = new StringBuilder(1024);
            title.Append("Select folder to save Cadd Files zip to!");
            int startingFolderID = getLastSelectedFolderID();
            int result = PWWrappers.aaApi_SelectProjectDlg2(IntPtr.Zero, title.ToString(), null, 0x10000000u, IntPtr.Zero, ref startingFolderID);
            if (result == PWConstants.IDABORT)
            {
                return false;
            }
            else if (result == PWConstants.IDCANCEL)
            {
                return false;
            }



            saveLastSelectedFolderID(startingFolderID);
            char pathChar = '\\';
            StringBuilder folderPath = new StringBuilder(1024);

            if (PWWrappers.aaApi_GetProjectNamePath2(startingFolderID, false, pathChar, folderPath, 1024) == true)
            {
                string resultString = folderPath.ToString() + pathChar;

                if (resultString == null)
                {

                    return false;
                }
                else
                {
                    selectedZipFolder = resultString;
                    selectedZipFolderPWID = startingFolderID;

                    return true;
                }


            }
            else
            {
                string erMessage = PWWrappers.aaApi_GetLastErrorMessage() + ": " + PWWrappers.aaApi_GetLastErrorDetail();
                this.resultText = "Failed to Obtain selected Folder from ProjectWise to save Cadd Files Zip to\n" + erMessage;
                this.resultBrushColor = Brushes.Red;
                this.log.Add(new Logger
                {
                    Type = LogTypes.Error,
                    message = resultText,
                    BrushColor = Brushes.Red,

                });
                return false;
            }
        }
        /// <summary>
        /// Local counterpart of selectZipFolderPW. It reopens at the previous zip folder only when
        /// that folder was local, sets the ID to -1, and writes no log entry.
        /// </summary>
        public bool selectZipFolder()
        {
            FolderSelectDialog folderSelect = new FolderSelectDialog();
            folderSelect.Title = "Select folder to save Cadd Files zip to!";
            if (this.selectedZipFolderPWID == -1 && this.selectedZipFolder != "")
            {
                folderSelect.InitialDirectory = this.selectedZipFolder;
            }
            bool result = folderSelect.ShowDialog(IntPtr.Zero);
            if (result == true)
            {
                selectedZipFolderPWID = -1;
                selectedZipFolder = folderSelect.FileName + "\\";
                return true;
            }
            return false;
        }


        //populate Root Sub Folders when PW Folder
        public bool populateRootSubFoldersPW()
        {
   
            // ValidPIDFolder is reset first, so it is false on every early return, including when
            // the selected folder is local.
            ValidPIDFolder = false;



            // A local selection (ID -1) or no selection leads straight to return false and leaves
            // RootSubFolders untouched.
            if (selectedPIDFolderPWID > 0)
            {
                bool errorsFound = false;
                RootSubFolders.Clear();

                // The child folders are loaded into the API's current project selection. The loop
                // then reads each child's ID and name by its position i within that selection.
                int selectResults = PWWrappers.aaApi_SelectChildProjects(this.selectedPIDFolderPWID);
                //Populate subfolders 
                if (selectResults > 0)
                {

                    for (int i = 0; i < selectResults; i++)
                    {
                        int PWSubID = PWWrappers.aaApi_GetProjectNumericProperty(1, i);
                        string PWSubName = PWWrappers.aaApi_GetProjectStringProperty(12, i);
                        char pathChar = '\\';
                        StringBuilder folderPath = new StringBuilder(1024);
                        if (PWWrappers.aaApi_GetProjectNamePath2(PWSubID, false, pathChar, folderPath, 1024) == true)
                        {

                            string resultString = folderPath.ToString() + pathChar;
                    
                            bool ischecked = false;
                            bool isEnabled = true;
                            // A child whose name contains "990-WORKSETSTANDARDS" makes the PID
                            // folder valid and is checked and locked (isEnabled false). Names
                            // containing "-ENGINEERING" or "-SURVEY" are checked but can be
                            // unchecked, and all others start unchecked. For example, "123-Survey"
                            // is checked and enabled.
                            if (PWSubName.ToUpper().Contains("990-WORKSETSTANDARDS") == true)
                            {
                                ValidPIDFolder = true;
                                ischecked = true;
                                isEnabled = false;
                            }
                            if (PWSubName.ToUpper().Contains("-ENGINEERING") == true || PWSubName.ToUpper().Contains("-SURVEY") == true)
                            {
                                ischecked = true;
                            }

                            RootSubFolders.Add(new RootSubFolder
                            {
                                folderName = PWSubName,
                                PWFolderID = PWSubID,
                                folderPath = resultString,
                                ischecked = ischecked,
                                isEnabled = isEnabled

                            });
                        }
                        else
                        {
                            // A child whose path cannot be resolved is left out of the list. It
                            // only turns a successful result into an orange warning.
                            errorsFound = true;
                        }
                        


                    }


                }
                else
                {

                }
                // setPID and updateProjectInfo run only for a validated folder, and they run
                // before the list is re-sorted below.
                if (ValidPIDFolder == true)
                {
                    //populate pid
                    setPID();
                    updateProjectInfo();
                    // The list is replaced by a new ObservableCollection ordered by folder name,
                    // rather than sorted in place.
                    RootSubFolders = new ObservableCollection<RootSubFolder>(RootSubFolders.OrderBy(x => x.folderName));
                    if (errorsFound == true)
                    {
                        this.resultText = "Selected PID folder has been validated but some subfolders were unable to be processed!";
                        this.resultBrushColor = Brushes.Orange;
                        this.log.Add(new Logger
                        {
                            Type = LogTypes.Warning,
                            message = resultText,
                            BrushColor = Brushes.Orange,

                        });
                        return true;
                    }
                    else
                    {
                        this.resultText = "Selected PID folder has been validated";
                        this.resultBrushColor = Brushes.White;
                        this.log.Add(new Logger
                        {
                            Type = LogTypes.Message,
                            message = resultText,
                            BrushColor = Brushes.White,

                        });
                        return true;
                    }

                }
                else
                {
                    // For an invalid folder the list is emptied, so no subfolders can be chosen
                    // from a PID folder that lacks the standards subfolder.
                    RootSubFolders.Clear();
                    this.resultText = "Selected PID folder does not contain the required sub-folders and can not processed!";
                    this.resultBrushColor = Brushes.Red;
                    this.log.Add(new Logger
                    {
                        Type = LogTypes.Error,
                        message = resultText,
                        BrushColor = Brushes.Red,

                    });
                    return false;
                }

            }
            return false;

        }


        //populate Root Sub Folders when local folder
        public bool populateRootSubFolders()
        {
            ValidPIDFolder = false;

            // An empty selectedPIDFolder means nothing has been picked, and the method returns
            // false.
            if (selectedPIDFolder != "")
            {

                RootSubFolders.Clear();

                // Only immediate children are classified here. Deeper levels are built later by
                // ItemProvider.GetItems in searchRootSubFolders.
                string[] allDirectories = Directory.GetDirectories(selectedPIDFolder, "*", SearchOption.TopDirectoryOnly);
                for (int i = 0; i < allDirectories.Length; i++)
                {
                    DirectoryInfo diCurrentDir = new DirectoryInfo(allDirectories[i]);
                    string currentFolderName = diCurrentDir.Name;
                    bool ischecked = false;
                    bool isEnabled = true;
                    // These are the same naming rules as in populateRootSubFoldersPW, so a local
                    // PID folder and a ProjectWise one validate alike.
                    if (currentFolderName.ToUpper().Contains("990-WORKSETSTANDARDS") == true)
                    {
                        ValidPIDFolder = true;
                        ischecked = true;
                        isEnabled = false;
                    }
                    if (currentFolderName.ToUpper().Contains("-ENGINEERING") == true || currentFolderName.ToUpper().Contains("-SURVEY") == true)
                    {
                        ischecked = true;
                    }
                  
                    // PWFolderID -2 marks a local folder. searchRootSubFolders treats any ID not
                    // above zero as local and uses folderPath instead.
                    RootSubFolders.Add(new RootSubFolder
                    {
                        folderName = currentFolderName,
                        PWFolderID = -2,
                        folderPath = allDirectories[i],
                        ischecked = ischecked,
                        isEnabled = isEnabled
                    });


                }
                if (ValidPIDFolder == true)
                {
                    setPID();
                    updateProjectInfo();
                    RootSubFolders = new ObservableCollection<RootSubFolder>(RootSubFolders.OrderBy(x => x.folderName));
                    this.resultText = "Selected PID folder has been validated";
                    this.resultBrushColor = Brushes.White;
                    this.log.Add(new Logger
                    {
                        Type = LogTypes.Message,
                        message = resultText,
                        BrushColor = Brushes.White,

                    });
                    return true;
                }
                else
                {
                    RootSubFolders.Clear();
                    this.resultText = "Selected PID folder does not contain the required sub-folders and can not processed!";
                    this.resultBrushColor = Brushes.Red;
                    this.log.Add(new Logger
                    {
                        Type = LogTypes.Error,
                        message = resultText,
                        BrushColor = Brushes.Red,

                    });
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Rebuilds SelectedRootSubFolders from the checked entries of RootSubFolders. For each
        /// entry it uses ItemProvider.GetPWItems when PWFolderID is positive and
        /// ItemProvider.GetItems otherwise. Each root FolderItem gets a full path ending in a
        /// backslash, a path relative to selectedPIDFolder, and its child items. Only enabled
        /// entries are marked checked here; a locked entry keeps the FolderItem default. The method
        /// always returns true.
        /// </summary>
        public bool searchRootSubFolders()
        {
            
            
            SelectedRootSubFolders.Clear();

            foreach (var itm in RootSubFolders)
            {
                if (itm.ischecked == true)
                {
                    if (itm.PWFolderID > 0)
                    {
                        char pathChar = '\\';
                        StringBuilder folderPath = new StringBuilder(1024);
                        bool worked = PWWrappers.aaApi_GetProjectNamePath2(itm.PWFolderID, false, pathChar, folderPath, 1024);

                        string resultString = folderPath.ToString() + pathChar;

                        // The folder is selected on its own, so its name can be read at index 0 of
                        // that one-item selection.
                        int numOfSubs = PWWrappers.aaApi_SelectProject(itm.PWFolderID);
                        string foldersubname = PWWrappers.aaApi_GetProjectStringProperty(12, 0);

                        string relPath = "";
                        // The relative path comes from a case-insensitive containment test,
                        // followed by removing as many leading characters as selectedPIDFolder
                        // has. For example, "Proj\PID01\123-Survey\" with PID folder "Proj\PID01\"
                        // gives "123-Survey\". If the test fails, RelPath stays empty.
                        if (resultString.ToUpper().Contains(selectedPIDFolder.ToUpper()) == true)
                        {
                            relPath = resultString.Remove(0, selectedPIDFolder.Count());
                        }
                        // The child tree is built from the folder's ProjectWise ID, with the PID
                        // folder path passed along.
                        var subFolderItms = Models.ItemProvider.GetPWItems(itm.PWFolderID, selectedPIDFolder);

                        var rootItem = new FolderItem { Name = foldersubname, FullPath = resultString, RelPath = relPath, Items = subFolderItms };
                        rootItem.isEnabled = itm.isEnabled;
                        if (itm.isEnabled == true)
                        {
                            rootItem.ischecked = true;
                        }
                        this.SelectedRootSubFolders.Add(rootItem);
                    }
                    else
                    {
                        DirectoryInfo diCurrentDir = new DirectoryInfo(itm.folderPath);
                        string currentFolderName = diCurrentDir.Name;

                        // The local path gets the same trailing backslash as ProjectWise paths, so
                        // the relative path below is cut the same way.
                        string resultString = diCurrentDir.FullName + "\\";

                        string relPath = "";
                        if (resultString.ToUpper().Contains(selectedPIDFolder.ToUpper()) == true)
                        {
                            relPath = resultString.Remove(0, selectedPIDFolder.Count());
                        }
                        var subFolderItms = Models.ItemProvider.GetItems(itm.folderPath, selectedPIDFolder);

                        // LocalPath is set only for local roots; ProjectWise roots leave it unset.
                        var rootItem = new FolderItem { Name = currentFolderName, FullPath = resultString, RelPath = relPath, LocalPath = resultString, Items = subFolderItms };
                        rootItem.isEnabled = itm.isEnabled;
                        if (itm.isEnabled == true)
                        {
                            rootItem.ischecked = true;
                        }
                        this.SelectedRootSubFolders.Add(rootItem);
                    }


                }

            }
            return true;
        }


    }

}
