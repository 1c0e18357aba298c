/*
 * Collects the distinct top-level folders of the given files and fills FolderOwners with one entry
 * per folder, sorted by name. Each folder is matched case-insensitively against owners read from
 * the existing index; unmatched folders get blank owner names and are returned through
 * ownersNotListed, which also switches the selected tab index to 2.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using QuanoDex.Models;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        public void setupFolderOwnerstab(List<FileItem> filestoUpdate, out List<string> ownersNotListed)
        {
            List<FolderOwner> eList = readExistingIndexfolderOwners();


            Dictionary<string,string> foldersTocheck = new Dictionary<string, string>();



            foreach (FileItem filex in filestoUpdate)
            {
                // The key is the uppercased first path segment, so "docs\a.txt" and "DOCS\b.txt"
                // share key "DOCS"; a RelPath without a backslash makes IndexOf return -1 and
                // Substring throw.
                string sKey = filex.RelPath.Substring(0, filex.RelPath.IndexOf("\\")).ToUpper();

                if (foldersTocheck.ContainsKey(sKey))
                {
                    continue;
                }
                else
                {
                    foldersTocheck.Add(sKey,sKey);
                }
            }

            ownersNotListed = new List<string>();

            FolderOwners.Clear();

            foreach (KeyValuePair<string,string> curkeyValue in foldersTocheck)
            {

                // If the index lists a folder more than once, the first entry wins.
                FolderOwner eOwner = eList.FirstOrDefault(y => y.RootSubFolderName.ToUpper() == curkeyValue.Key.ToUpper());

                if (eOwner != null)
                {
                    FolderOwners.Add(eOwner);
                }
                else
                {
                    ownersNotListed.Add(curkeyValue.Value);
                    // Unmatched folders still get a row, with empty owner names.
                    FolderOwners.Add(new FolderOwner {RootSubFolderName = curkeyValue.Value, OwnerFullName = "", OwnerShortName = ""});

                }

            }

            FolderOwners = new ObservableCollection<FolderOwner>(FolderOwners.OrderBy(x => x.RootSubFolderName));

            if (ownersNotListed.Count > 0)
            {
                selectedTabIndex = 2;
            }



        }




    }
}
