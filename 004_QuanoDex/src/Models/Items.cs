/*
 * Models a checkable tree for binding: FolderItem holds an observable collection of Item children,
 * which may be nested FolderItem or FileItem objects, while RootSubFolder is a flat record with no
 * children. Setting ischecked or isEnabled on a folder pushes the value down through every
 * descendant before the folder raises its own notification, and filecount walks the same tree
 * recursively.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuanoDex.Models
{
    public class FolderItem : Item, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangedEventHandler SubPropertyChanged;//This is to transfer the Child Item's INotifyPropertyChange event to all parents also, so UI controls are updated.
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }

        public FolderItem()  //Constructor
        {
        }

        /// <summary>
        /// Attaches the delegates subscribed to SubPropertyChanged to each FileItem added, and
        /// detaches them from each FileItem removed; nested folders are skipped. The event's
        /// delegate is read at this moment, so handlers subscribed to SubPropertyChanged later
        /// don't reach children that were already attached.
        /// </summary>
        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var o in e.NewItems)
                {
                    if (o is FileItem) (o as FileItem).PropertyChanged += this.SubPropertyChanged;
                }
            }
            if (e.OldItems != null)
            {
                foreach (var o in e.OldItems)
                {
                    if (o is FileItem) (o as FileItem).PropertyChanged -= this.SubPropertyChanged;
                }
            }
        }
        private void OnSubPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Counts entries recursively: a nested folder adds its own filecount instead of 1, and any
        /// other Item adds 1. A folder holding two files and a subfolder with three files returns
        /// 5, and an empty folder returns 0.
        /// </summary>
        public int filecount
        {
            get
            {
                int c = 0;
                foreach (Item i in this.Items)
                {
                    if (i is FolderItem)
                        c += (i as FolderItem).filecount;
                    else
                        c = c + 1;
                }
                return c;
            }
        }


        private bool _ischecked = true;
        public bool ischecked
        {
            get { return _ischecked; }
            // Stores the value and applies it to every child, recursing through nested folders,
            // even when it equals the current value. Any entry that is not a FolderItem is cast to
            // FileItem, so an entry of another Item subclass would give null here and throw.
            set
            {
                _ischecked = value;
                foreach (Item i in this.Items)
                {
                    if (i is FolderItem)
                        (i as FolderItem).ischecked = value;
                    else
                        (i as FileItem).ischecked = value;
                }

                // Raised only after the whole subtree holds the new value.
                OnPropertyChanged("ischecked");
            }
        }

        private bool _isEnabled = true;
        public bool isEnabled
        {
            get { return _isEnabled; }
            // Cascades like ischecked: every descendant is updated before isEnabled is raised.
            set
            {
                _isEnabled = value;
                foreach (Item i in this.Items)
                {

                    if (i is FolderItem)
                        (i as FolderItem).isEnabled = value;
                    else
                        (i as FileItem).isEnabled = value;
                }
                OnPropertyChanged("isEnabled");

            }
        }

        private int _PWFolderID = -1;

        public int PWFolderID
        {
            get { return _PWFolderID; }
            set { _PWFolderID = value; OnPropertyChanged("PWFolderID"); }
        }

        /// <summary>
        /// Starts as an empty collection so filecount and the cascading setters can iterate it;
        /// assigning Items replaces the whole collection and raises Items.
        /// </summary>
        private ObservableCollection<Item> _Items = new ObservableCollection<Item>();

        public ObservableCollection<Item> Items
        {
            get { return _Items; }
            set { _Items = value; OnPropertyChanged("Items"); }
        }

    }

    /// <summary>
    /// Unlike FolderItem it holds no children, so setting ischecked or isEnabled affects only this
    /// object.
    /// </summary>
    public class RootSubFolder : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }

        private string _folderName = "";
        public string folderName
        {
            get { return _folderName; }
            set { _folderName = value; OnPropertyChanged("folderName"); }
        }

        private string _folderPath = "";
        public string folderPath
        {
            get { return _folderPath; }
            set { _folderPath = value; OnPropertyChanged("folderPath"); }
        }



        private int _PWFolderID = -1;

        public int PWFolderID
        {
            get { return _PWFolderID; }
            set { _PWFolderID = value; OnPropertyChanged("PWFolderID"); }
        }
        private bool _ischecked = true;
        public bool ischecked
        {
            get { return _ischecked; }
            set { _ischecked = value; OnPropertyChanged("ischecked"); }
        }

        private bool _isEnabled = true;
        public bool isEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; OnPropertyChanged("isEnabled"); }
        }
    }
}
