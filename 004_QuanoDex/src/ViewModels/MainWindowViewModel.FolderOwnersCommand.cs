/*
 * Exposes a command for updating the index with folder owners, plus a flag that is true unless
 * some entry in FolderOwners reports IsValid false.
 */
using QuanoDex.Models;
using System.ComponentModel;
using System.Windows.Input;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        public ICommand updateIndexwithFolderOwnersCommand
        {
            get;
            private set;
        }
        public bool canupdateIndexwithFolderOwnersCommand
        {
            get
            {
                bool check = true;
                // Stops at the first invalid owner; an empty FolderOwners leaves check true.
                foreach (FolderOwner folderOwner in FolderOwners)
                {
                    if (folderOwner.IsValid == false)
                    {
                        check = false;
                        break;
                    }
                }
                return check;
            }
        }
    }
}
