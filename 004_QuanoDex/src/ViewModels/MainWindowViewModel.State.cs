/*
 * Holds the main window's bindable state, builds its commands and remembers, per datasource, the
 * folder last chosen in the document server's folder dialog. Each notifying property raises
 * PropertyChanged under its own name, and each command is enabled through a bool property that is
 * read again each time the command is queried. The folder memory turns the active datasource's
 * name into a case-insensitive key into the "datasource|folderID" list in the user settings. The
 * constructor has to run fully before the view binds, since the commands' enable checks read the
 * collections it creates.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.Windows.Input;
using System.Windows.Media;
using ODOTPWWrappers;
using QuanoDex.Commands;
using QuanoDex.Models;

namespace QuanoDex.ViewModels
{
    /// <summary>
    /// The main view's state and commands. The tabs are 0 project (PID folder and index file), 1
    /// files, 2 folder owners and 3 processing (DGN info and zip).
    /// </summary>
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// The collections are created before the commands, because an enable check such as
        /// canupdateIndexwithSelectedFilesCommand reads SelectedRootSubFolders.Count and would
        /// throw on a null collection.
        /// </summary>
        public MainWindowViewModel()
        {
            log = new ObservableCollection<Logger>();
            RootSubFolders = new ObservableCollection<RootSubFolder>();
            SelectedRootSubFolders = new ObservableCollection<Item>();
            FolderOwners = new ObservableCollection<FolderOwner>();
            InstalledBentleyProducts = findConnectInstalls();
            foundCheckonFiles = new List<FileItem>();
            foundCheckonDGNFiles = new List<FileItem>();

            // -1 marks "nothing selected on the document server"; "" nothing selected at all.
            selectedPIDFolder = "";
            selectedPIDFolderPWID = -1;
            selectedZipFolder = "";
            selectedZipFolderPWID = -1;
            cty = "";
            PID = "";

            // Each enable check is passed as a lambda, so its property is read again each time the
            // command is queried. A value captured once here would not change.
            LogoutPWDSCommand = new RelayCommand(LogoutPWDSCommandMethod, () => canLogoutPWDSCommand);
            SelectPIDFolderCommand = new RelayCommand(SelectPIDFolderCommandMethod, () => canSelectPIDFolderCommand);
            SelectIndexFileCommand = new RelayCommand(SelectIndexFileCommandMethod, () => canSelectIndexFileCommand);
            ProcessSelectedFoldersCommand = new RelayCommand(ProcessSelectedFoldersCommandMethod, () => canProcessSelectedFoldersCommand);
            updateIndexwithSelectedFilesCommand = new RelayCommand(updateIndexwithSelectedFilesCommandMethod, () => canupdateIndexwithSelectedFilesCommand);
            updateIndexwithFolderOwnersCommand = new RelayCommand(updateIndexwithFolderOwnersCommandMethod, () => canupdateIndexwithFolderOwnersCommand);
            PopulateDGNInfoCommand = new RelayCommand(PopulateDGNInfoCommandMethod, () => canPopulateDGNInfoCommand);
            CreateZipCommand = new RelayCommand(CreateZipCommandMethod, () => canCreateZipCommand);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// PropertyChanged is null until the view attaches a handler, so a change raised before
        /// binding is dropped. The name passed in must match the property's name exactly, or no
        /// binding refreshes.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The view model has no field errors of its own; folder owners report theirs.
        /// </summary>
        string IDataErrorInfo.Error => null;
        /// <summary>
        /// Returning null for every property means a binding to the view model itself never shows a
        /// validation error.
        /// </summary>
        string IDataErrorInfo.this[string propertyName] => null;

        //Write the checked files into the index
        public ICommand updateIndexwithSelectedFilesCommand { get; private set; }
        /// <summary>
        /// This is recomputed from the live collection each time it is read, so checking or
        /// clearing items changes it with no setter involved.
        /// </summary>
        public bool canupdateIndexwithSelectedFilesCommand => SelectedRootSubFolders.Count > 0;

        private string _resultText = "";
        /// <summary>
        /// Every setter raises the change even when the value is unchanged.
        /// </summary>
        public string resultText { get { return _resultText; } set { _resultText = value; OnPropertyChanged("resultText"); } }
        private SolidColorBrush _resultBrushColor = Brushes.White;
        public SolidColorBrush resultBrushColor { get { return _resultBrushColor; } set { _resultBrushColor = value; OnPropertyChanged("resultBrushColor"); } }

        private bool _PWDSLoggedIn = false;
        public bool PWDSLoggedIn { get { return _PWDSLoggedIn; } set { _PWDSLoggedIn = value; OnPropertyChanged("PWDSLoggedIn"); } }
        private string _DatasourceDisplay = "";
        public string DatasourceDisplay { get { return _DatasourceDisplay; } set { _DatasourceDisplay = value; OnPropertyChanged("DatasourceDisplay"); } }

        private bool _ValidPIDFolder = false;
        public bool ValidPIDFolder { get { return _ValidPIDFolder; } set { _ValidPIDFolder = value; OnPropertyChanged("ValidPIDFolder"); } }
        /// <summary>
        /// This is a plain auto-property, so the view is not told when it changes. It is -1 until a
        /// folder on the document server is chosen.
        /// </summary>
        public int selectedPIDFolderPWID { get; set; }
        private string _ProjectName = "";
        public string ProjectName { get { return _ProjectName; } set { _ProjectName = value; OnPropertyChanged("ProjectName"); } }
        public string OHDOTPIDVar { get; set; } = "";
        public bool gotOHDOTPIDFromIndex { get; set; }

        private bool _UpdateExistingIndex = false;
        public bool UpdateExistingIndex { get { return _UpdateExistingIndex; } set { _UpdateExistingIndex = value; OnPropertyChanged("UpdateExistingIndex"); } }
        private string _selectedIndexFile = "";
        public string selectedIndexFile { get { return _selectedIndexFile; } set { _selectedIndexFile = value; OnPropertyChanged("selectedIndexFile"); } }
        /// <summary>
        /// The value -1 in either ID means no index file has been chosen on the document server.
        /// </summary>
        public int selectedIndexFilePWFolderID { get; set; } = -1;
        public int selectedIndexFilePWDocID { get; set; } = -1;

        /// <summary>
        /// The index file as read at processing: its local copy and, on the document server, its IDs.
        /// </summary>
        public string storedindexLocalPath { get; set; } = "";
        /// <summary>
        /// Like the selected index's IDs, these stay -1 until an index file is read at processing.
        /// </summary>
        public int storedIndexFilePWFolderID { get; set; } = -1;
        public int storedIndexFilePWDocID { get; set; } = -1;
        public bool storedIndexFileValid { get; set; }
        public bool indexContainsDGNs { get; set; }

        private ObservableCollection<RootSubFolder> _RootSubFolders;
        /// <summary>
        /// Assigning a new collection raises RootSubFolders. Adding items to the current collection
        /// relies on ObservableCollection's own change events instead.
        /// </summary>
        public ObservableCollection<RootSubFolder> RootSubFolders { get { return _RootSubFolders; } set { _RootSubFolders = value; OnPropertyChanged("RootSubFolders"); } }
        private ObservableCollection<Item> _SelectedRootSubFolders;
        public ObservableCollection<Item> SelectedRootSubFolders { get { return _SelectedRootSubFolders; } set { _SelectedRootSubFolders = value; OnPropertyChanged("SelectedRootSubFolders"); } }
        private ObservableCollection<FolderOwner> _FolderOwners;
        public ObservableCollection<FolderOwner> FolderOwners { get { return _FolderOwners; } set { _FolderOwners = value; OnPropertyChanged("FolderOwners"); } }
        private ObservableCollection<ConnectPrograms> _InstalledBentleyProducts;
        public ObservableCollection<ConnectPrograms> InstalledBentleyProducts { get { return _InstalledBentleyProducts; } set { _InstalledBentleyProducts = value; OnPropertyChanged("InstalledBentleyProducts"); } }
        private int _selectedProgramIndex = 0;
        /// <summary>
        /// This index points into InstalledBentleyProducts. It starts at the first entry.
        /// </summary>
        public int selectedProgramIndex { get { return _selectedProgramIndex; } set { _selectedProgramIndex = value; OnPropertyChanged("selectedProgramIndex"); } }

        /// <summary>
        /// The checked files written to the index last, and the design files among them.
        /// </summary>
        public List<FileItem> foundCheckonFiles { get; set; }
        public List<FileItem> foundCheckonDGNFiles { get; set; }

        private int _selectedTabIndex = 0;
        /// <summary>
        /// The value follows the tab order in the class summary: 0 project, 1 files, 2 folder
        /// owners, 3 processing.
        /// </summary>
        public int selectedTabIndex { get { return _selectedTabIndex; } set { _selectedTabIndex = value; OnPropertyChanged("selectedTabIndex"); } }
        private bool _enableFileTab = false;
        /// <summary>
        /// The files, folders and processing tabs all start disabled.
        /// </summary>
        public bool enableFileTab { get { return _enableFileTab; } set { _enableFileTab = value; OnPropertyChanged("enableFileTab"); } }
        private bool _enableFolderTab = false;
        public bool enableFolderTab { get { return _enableFolderTab; } set { _enableFolderTab = value; OnPropertyChanged("enableFolderTab"); } }
        private bool _enableIndexProcessingTab = false;
        public bool enableIndexProcessingTab { get { return _enableIndexProcessingTab; } set { _enableIndexProcessingTab = value; OnPropertyChanged("enableIndexProcessingTab"); } }

        /// <summary>
        /// The folder the document server's folder dialog last chose on the active datasource, from
        /// the settings' "datasource|folderID" entries; 0 when none is saved.
        /// </summary>
        public int getLastSelectedFolderID()
        {
            // If the datasource name cannot be read, this is "", so only an entry with an empty
            // first field can match.
            string currentPWDS = activeDatasourceName();
            StringCollection sc = Properties.Settings.Default.LastSelectedFolderIDs;
            foreach (string entry in sc)
            {
                string[] vals = entry.Split('|');
                // The first entry whose datasource matches without regard to case is used. For
                // example, with active "Srv:DS", the entry "srv:ds|1234" returns 1234.
                if (vals[0].ToUpper() == currentPWDS.ToUpper())
                {
                    int folderID;
                    // An entry with no second field, or one that is not an integer, such as
                    // "Srv:DS|abc", gives 0 rather than going on to later entries.
                    return vals.Length > 1 && int.TryParse(vals[1], out folderID) ? folderID : 0;
                }
            }
            return 0;
        }

        /// <summary>
        /// Keeps one "datasource|folderID" entry per datasource. A failed save is ignored.
        /// </summary>
        public void saveLastSelectedFolderID(int FolderID)
        {
            // Any exception, including one from Save, is swallowed. The live collection has
            // already been changed by then, so the new entry still holds for this session.
            try
            {
                string currentPWDS = activeDatasourceName();
                StringCollection sc = Properties.Settings.Default.LastSelectedFolderIDs;
                // The entry is written with the datasource name's current casing, replacing any
                // casing stored before.
                string entry = currentPWDS + "|" + FolderID.ToString();
                bool dsfound = false;
                // Only the first matching entry is replaced, so saving 77 over "DS|12" gives
                // "DS|77" and the list keeps one entry per datasource.
                for (int i = 0; i < sc.Count; i++)
                {
                    if (sc[i].Split('|')[0].ToUpper() == currentPWDS.ToUpper())
                    {
                        sc[i] = entry;
                        dsfound = true;
                        break;
                    }
                }
                if (!dsfound)
                {
                    sc.Add(entry);
                }
                Properties.Settings.Default.Save();
            }
            catch
            {
            }
        }

        private static string activeDatasourceName()
        {
            // The name is read into a 1024-character buffer. If the call returns false, both
            // callers use "" as the datasource key.
            StringBuilder PWDSName = new StringBuilder(1024);
            return PWWrappers.aaApi_GetActiveDatasourceName(PWDSName, 1024) ? PWDSName.ToString() : "";
        }
    }
}
