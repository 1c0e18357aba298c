/*
 * Describes one file as a bindable model: descriptive text, sheet fields, document IDs, copy-out
 * state and observable collections of models, references, missing and broken references and sheet
 * info. Every property setter stores its value and raises PropertyChanged under the property's own
 * name. The reference counts are read-only and computed on each read from their collections, so
 * bindings only refresh them when something raises their names. The constructor hooks the
 * References collection so that adds and removes can raise those names.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Collections.Specialized;

namespace QuanoDex.Models
{
    public class FileItem : Item, INotifyPropertyChanged
    {
        /// <summary>
        /// ischecked and isEnabled start true, while fullyLoaded and isCopiedOut start false.
        /// </summary>
        private bool _ischecked = true;
        private bool _isEnabled = true;
        private string _fileExtention = "";
        private FileTypes _fileType = FileTypes.Misc;
        private string _Desc = "";
        private ObservableCollection<Model> _Models = new ObservableCollection<Model>();
        private ObservableCollection<Reference> _References = new ObservableCollection<Reference>();
        private ObservableCollection<Reference> _MissingReferences = new ObservableCollection<Reference>();
        private ObservableCollection<Reference> _BrokenReferences = new ObservableCollection<Reference>();
        private ObservableCollection<SheetInfo> _SheetsInfo = new ObservableCollection<SheetInfo>();

        private string _Category = "";
        private string _Discipline = "";
        private bool _fullyLoaded = false;

        private string _SheetTitle = "";
        private string _SheetNum = "";
        private string _SheetSubNum = "";

        private string _FileTitle = "";
        private string _FileComments = "";
        private string _PWDocDesc = "";

        /// <summary>
        /// Both document IDs start at -1 until assigned; the class itself gives that value no other
        /// meaning.
        /// </summary>
        private int _PWFolderID = -1;
        private int _PWDocID = -1;

        private string _xmlDesc = "";

        private bool _isCopiedOut = false;
        private string _CopiedOutPath = "";

        public FileItem()
        {
            // Subscribes to the collection held in the field at construction; a collection
            // assigned later through the References setter is not hooked by this class, and
            // MissingReferences and BrokenReferences are never hooked here.
            References.CollectionChanged += OnCollectionChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no subscribers the call
        /// does nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Handles References changes: for each added or removed item that is a refFile instance it
        /// raises refCount, brokenRefCount and missingRefCount, so a batch of three such items
        /// raises each name three times. Items of any other type raise nothing, and a Reset action
        /// carries no item lists, so it raises nothing either.
        /// </summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var newItem in e.NewItems)
                {
                    if(newItem is refFile)
                    {
                        OnPropertyChanged("refCount");
                        OnPropertyChanged("brokenRefCount");
                        OnPropertyChanged("missingRefCount");
                    }

                    
                }
            }

            // Replace actions fill both OldItems and NewItems, so a replaced refFile raises the
            // counts from both loops.
            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                {
                    if (oldItem is refFile)
                    {
                        OnPropertyChanged("refCount");
                        OnPropertyChanged("brokenRefCount");
                        OnPropertyChanged("missingRefCount");
                    }

                }
            }
        }

        private void OnSubPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "")
            {
            }
        }



        public bool ischecked { get { return _ischecked; } set { _ischecked = value; OnPropertyChanged("ischecked"); } }
        public bool isEnabled { get { return _isEnabled; } set { _isEnabled = value; OnPropertyChanged("isEnabled"); } }
        public string fileExtention { get { return _fileExtention; } set { _fileExtention = value; OnPropertyChanged("fileExtention"); } }
        public FileTypes fileType { get { return _fileType; } set { _fileType = value; OnPropertyChanged("fileType"); } }
        public string Desc { get { return _Desc; } set { _Desc = value; OnPropertyChanged("Desc"); } }
        /// <summary>
        /// Replacing Models raises only Models; items added to the collection notify through
        /// ObservableCollection's own CollectionChanged.
        /// </summary>
        public ObservableCollection<Model> Models { get { return _Models; } set { _Models = value; OnPropertyChanged("Models"); } }
        public ObservableCollection<Reference> References
        {
            get
            {
                return _References;
            }
            set
            {
                _References = value; OnPropertyChanged("References");
            }
        }
        public ObservableCollection<Reference> MissingReferences
        {
            get
            {
                return _MissingReferences;
            }
            set
            {
                _MissingReferences = value; OnPropertyChanged("MissingReferences");
            }
        }
        public ObservableCollection<Reference> BrokenReferences
        {
            get
            {
                return _BrokenReferences;
            }
            set
            {
                _BrokenReferences = value; OnPropertyChanged("BrokenReferences");
            }
        }
        public ObservableCollection<SheetInfo> SheetsInfo { get { return _SheetsInfo; } set { _SheetsInfo = value; OnPropertyChanged("SheetsInfo"); } }
        /// <summary>
        /// Counts on each read via LINQ Count(), which for a collection returns its Count; the
        /// value goes stale in bindings unless refCount is raised, as OnCollectionChanged does.
        /// </summary>
        public int refCount { get { return this.References.Count(); } }
        
        /// <summary>
        /// brokenRefCount and missingRefCount read BrokenReferences and MissingReferences, yet are
        /// raised only from the References handler; changes to those two collections alone do not
        /// notify these names.
        /// </summary>
        public int brokenRefCount { get { return this.BrokenReferences.Count(); } }
        public int missingRefCount { get { return this.MissingReferences.Count(); } }
        public string Category { get { return _Category; } set { _Category = value; OnPropertyChanged("Category"); } }
        public string Discipline { get { return _Discipline; } set { _Discipline = value; OnPropertyChanged("Discipline"); } }
        public bool fullyLoaded { get { return _fullyLoaded; } set { _fullyLoaded = value; OnPropertyChanged("fullyLoaded"); } }
        public string SheetTitle { get { return _SheetTitle; } set { _SheetTitle = value; OnPropertyChanged("SheetTitle"); } }
        public string SheetNum { get { return _SheetNum; } set { _SheetNum = value; OnPropertyChanged("SheetNum"); } }
        public string SheetSubNum { get { return _SheetSubNum; } set { _SheetSubNum = value; OnPropertyChanged("SheetSubNum"); } }

        public string FileTitle { get { return _FileTitle; } set { _FileTitle = value; OnPropertyChanged("FileTitle"); } }
        public string FileComments { get { return _FileComments; } set { _FileComments = value; OnPropertyChanged("FileComments"); } }
        public string PWDocDesc { get { return _PWDocDesc; } set { _PWDocDesc = value; OnPropertyChanged("PWDocDesc"); } }

        public int PWFolderID { get { return _PWFolderID; } set { _PWFolderID = value; OnPropertyChanged("PWFolderID"); } }
        public int PWDocID { get { return _PWDocID; } set { _PWDocID = value; OnPropertyChanged("PWDocID"); } }

        public string xmlDesc {get { return _xmlDesc; } set { _xmlDesc = value; OnPropertyChanged("xmlDesc"); } }

        public bool isCopiedOut { get { return _isCopiedOut; } set { _isCopiedOut = value; OnPropertyChanged("isCopiedOut"); } }
        public string CopiedOutPath { get { return _CopiedOutPath; } set { _CopiedOutPath = value; OnPropertyChanged("CopiedOutPath"); } }
    }
}
