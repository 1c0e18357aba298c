/*
 * Helper methods for the main window view model: saving a file list as XML, filling null strings
 * and lists in that list with defaults, mapping a local working-copy path to a repository folder
 * and document, and sorting a folder tree. removeNulls can turn a partly filled FilesList into one
 * whose nested lists and string fields are all non-null, which is the shape savexmlFile needs for
 * its Files.Count check and the serializer. localtoPWPath calls the PWWrappers API, reading a user
 * setting and a document selection before it uses their results. sortFolderItems and
 * OrderOnItemType work together to give folders-then-files ordering at every level of a tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ODOTPWWrappers;
using QuanoDex.Models;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Returns true when the target file holds either nothing or the serialized list, and false
        /// when serialization threw. On failure the file at saveFullPath ends up holding the
        /// exception message rather than XML, so a reader of that path must tell the two apart.
        /// files and files.Files must be non-null, because Count is read before any check.
        /// </summary>
        public bool savexmlFile(FilesList files, string saveFullPath)
        {
            //  Write the structure to the xml file
            try
            {
                // Any old file is removed first so that an empty list leaves an empty file and no
                // stale XML; errors here, such as the file not existing, are ignored.
                System.IO.File.Delete(saveFullPath);
            }
            catch { }

            // An empty list is written as a zero-length file rather than as an XML document with
            // no entries.
            if (files.Files.Count==0)
            {
                System.IO.File.WriteAllText(saveFullPath, "");
                return true;
            }
            else
            {
                try
                {
                    // File.Create truncates or creates the file, and the using block closes the
                    // stream before returning, so the XML is flushed even though nothing else is
                    // written.
                    using (FileStream fs = System.IO.File.Create(saveFullPath))
                    {
                        XmlSerializer x = new XmlSerializer(typeof(FilesList));
                        x.Serialize(fs, files);
                    }


                    return true;
                }
                catch (Exception ex)
                {
                    // A failed Serialize can leave partial XML behind, so the file is deleted
                    // before the message is written over it.
                    try
                    {
                        System.IO.File.Delete(saveFullPath);
                    }
                    catch { }
                    System.IO.File.WriteAllText(saveFullPath, ex.Message.ToString());
                    return false;
                }
            }



        }

        /// <summary>
        /// Mutates the given FilesList in place and returns that same instance, or a new empty
        /// FilesList when null is passed. Every nested container (Files, Models, References,
        /// Sheets) is created when null, and every string field shown below is set to an empty
        /// string when null. For example, a File whose Models is null gets a ModelsList with an
        /// empty Models list, so the inner loops run zero times for it.
        /// </summary>
        public FilesList removeNulls(FilesList filesToProcess)
        {
            //  Cleanup strings for cases in which our data has null strings
            if (filesToProcess == null)
            {
                filesToProcess = new FilesList();
            }
            
            if (filesToProcess.Files == null)
            {
                filesToProcess.Files = new List<Models.File>();
            }

            // Null entries inside the lists themselves are not handled; each element is
            // dereferenced directly.
            foreach (Models.File f in filesToProcess.Files)
            {
                if (f.ExpLocalPath==null)
                {
                    f.ExpLocalPath = "";
                }

                if (f.ImpLocalPath==null)
                {
                    f.ImpLocalPath = "";
                }
                if (f.ImpPWDocID==null)
                {
                    f.ImpPWDocID = "";
                }

                if (f.ImpPWFolderID==null)
                {
                    f.ImpPWFolderID = "";
                }

                if (f.ImpPWPath==null)
                {
                    f.ImpPWPath = "";
                }
                if (f.Name==null)
                {
                    f.Name = "";
                }
                if (f.OrgLocalPath==null)
                {
                    f.OrgLocalPath = "";
                }
                if (f.OrgPath == null)
                {
                    f.OrgPath = "";
                }

                if (f.OrgPWDocID==null)
                {
                    f.OrgPWDocID = "";
                }

                if (f.OrgPWFolderID==null)
                {
                    f.OrgPWFolderID = "";
                }

                if (f.RelPath==null)
                {
                    f.RelPath = "";
                }
                // The container object and its inner list are checked separately because either
                // can be null, for example after XML deserialization of an element with no
                // children.
                if (f.Models==null)
                {
                    f.Models = new ModelsList();
                }
                
                if (f.Models.Models==null)
                {
                    f.Models.Models = new List<Model>();
                }

                foreach (Model md in f.Models.Models)
                {
                    if (md.ID==null)
                    {
                        md.ID = "";
                    }
                    if (md.Name==null)
                    {
                        md.Name = "";
                    }
                    if (md.Type==null)
                    {
                        md.Type = "";
                    }
                    if (md.References==null)
                    {
                        md.References = new ReferencesList();
                    }
                    if (md.References.References==null)
                    {
                        md.References.References = new List<Reference>();
                    }
                    foreach (Reference r in md.References.References)
                    {
                        if (r.ExpParentRelPath==null)
                        {
                            r.ExpParentRelPath = "";
                        }
                        if (r.ExpPortableName==null)
                        {
                            r.ExpPortableName = "";
                        }
                        if (r.ExpRefRelPath==null)
                        {
                            r.ExpRefRelPath = "";
                        }
                        if (r.ImpParentRelPath==null)
                        {
                            r.ImpParentRelPath = "";
                        }
                        if (r.ImpPortableName==null)
                        {
                            r.ImpPortableName = "";
                        }
                        if (r.ImpRefRelPath==null)
                        {
                            r.ImpRefRelPath = "";
                        }
                        // Unlike the other string fields, isFixable defaults to the text "false"
                        // rather than an empty string, so code that parses it as a boolean gets a
                        // valid value.
                        if (r.isFixable==null)
                        {
                            r.isFixable = "false";
                        }
                        if (r.LogicalName == null)
                        {
                            r.LogicalName = "";
                        }
                        if (r.missingFile == null)
                        {
                            r.missingFile = "";
                        }
                        if (r.missingModel == null)
                        {
                            r.missingModel = "";
                        }
                        if (r.OrgParentRelPath == null)
                        {
                            r.OrgParentRelPath = "";
                        }
                        if (r.OrgPortableName==null)
                        {
                            r.OrgPortableName = "";
                        }
                        if (r.OrgRefRelPath==null)
                        {
                            r.OrgRefRelPath = "";
                        }
                        if (r.ParentModelID==null)
                        {
                            r.ParentModelID = "";
                        }
                        if (r.ParentModelName==null)
                        {
                            r.ParentModelName = "";
                        }
                        if (r.ParentModelType==null)
                        {
                            r.ParentModelType = "";
                        }
                        if (r.RefFileName==null)
                        {
                            r.RefFileName = "";
                        }
                        if (r.RefFullFileName==null)
                        {
                            r.RefFullFileName = "";
                        }
                        
                        if (r.RefModelID==null)
                        {
                            r.RefModelID = "";
                        }
                        if (r.RefModelName==null)
                        {
                            r.RefModelName = "";
                        }
                        if (r.masterRefModelID==null)
                        {
                            r.masterRefModelID = "";
                        }
                        if (r.masterRefElementID==null)
                        {
                            r.masterRefElementID = "";
                        }
                        if (r.masterRefNestDepth==null)
                        {
                            r.masterRefNestDepth = "";
                        }
                        if (r.childRelPath==null)
                        {
                            r.childRelPath = "";
                        }
                        if (r.childFolderID==null)
                        {
                            r.childFolderID = "";
                        }
                        if (r.childDocID==null)
                        {
                            r.childDocID = "";
                        }
                        if (r.childFileName==null)
                        {
                            r.childFileName = "";
                        }
                        if (r.childModelID==null)
                        {
                            r.childModelID = "";
                        }

                        if (r.RefType==null)
                        {
                            r.RefType = "";
                        }
                        if (r.RefFlags==null)
                        {
                            r.RefFlags = "";
                        }
                    }

                    // Sheets follow the same two-step pattern as References: create the
                    // SheetsList, then its inner list, then fill each sheet's string fields.
                    if (md.Sheets==null)
                    {
                        md.Sheets = new SheetsList();
                    }
                    if (md.Sheets.Sheets == null)
                    {
                        md.Sheets.Sheets = new List<Models.Sheet>();
                    }

                    foreach (var sht in md.Sheets.Sheets)
                    {
                        if (sht.CellName == null) sht.CellName = "";
                        if (sht.ElementID == null) sht.ElementID = "";
                        if (sht.ItemTypeInstanceID == null) sht.ItemTypeInstanceID = "";
                        if (sht.ModelID == null) sht.ModelID = "";
                        if (sht.ModelName == null) sht.ModelName = "";
                        if (sht.SheetNumber == null) sht.SheetNumber = "";
                        if (sht.SheetSubNumber == null) sht.SheetSubNumber = "";
                        if (sht.SheetTitle1 == null) sht.SheetTitle1 = "";
                        if (sht.SheetTitle2 == null) sht.SheetTitle2 = "";
                        if (sht.SheetTitle3 == null) sht.SheetTitle3 = "";
                    }
                }
            }

            return filesToProcess;
        }
        
        /// <summary>
        /// Maps a local file path under the top folder read from user string setting 171 to a
        /// repository path of the form folder path plus file name, and returns the folder and
        /// document IDs through the out parameters. Every case that cannot be mapped returns
        /// localPath unchanged with both IDs set to -1, so callers can test FolderID or DocID for
        /// -1.
        /// </summary>
        public string localtoPWPath(string localPath, out int FolderID, out int DocID)
        {
            // The buffer and the length passed to the API are both 1024 characters; the setting is
            // read into this buffer.
            StringBuilder theStr = new StringBuilder(1024);
            bool aa = PWWrappers.aaApi_GetUserStringSetting(171, theStr, 1024);
            // Forward slashes are converted so the prefix test below can compare against
            // Windows-style local paths.
            string topFolderPath = theStr.ToString().Replace("/", "\\");

            // The prefix is compared without regard to case. The top folder itself has nothing
            // after it to map.
            if (localPath.Length > topFolderPath.Length && localPath.ToUpper().StartsWith(topFolderPath.ToUpper()))
            {
                // Drops the top folder plus one more character, the separator that follows it. For
                // a top folder C:\w and a local path C:\w\d1234\a.dgn this leaves d1234\a.dgn.
                string strShort = localPath.Remove(0, topFolderPath.Count() + 1);
                string[] strList = strShort.Split('\\');

                // Only paths exactly one folder deep are mapped: the first part names the folder
                // and the second is the file name. Deeper or shallower paths fall through to the
                // -1 result.
                if (strList.Length == 2)
                {
                    // All digits in the folder segment are concatenated and parsed as the folder
                    // ID, so d1234 gives 1234. A segment with no digits yields an empty string,
                    // TryParse fails, and the -1 result is returned.
                    string folderIDString = new string(strList[0].Where(c => char.IsDigit(c)).ToArray());
                    int PWId;
                    if (int.TryParse(folderIDString, out PWId))
                    {
                        // The selection made here is what the indexed property calls below read,
                        // so it must happen before the loop and nothing may replace it in between.
                        int nDocs = PWWrappers.aaApi_SelectDocumentsByProjectId(PWId);
                        if (nDocs > 0)
                        {
                            //  Get the folder path
                            string folderPath = "";
                            char del = '\\';
                            StringBuilder folderPathString = new StringBuilder(1024);
                            // The folder path is built with a backslash delimiter and a trailing
                            // backslash is appended, so the file name can be joined directly.
                            if (PWWrappers.aaApi_GetProjectNamePath2(PWId, false, del, folderPathString, 1024))
                            {
                                folderPath = folderPathString.ToString() + "\\";
                            }
                            else
                            {
                                FolderID = -1;
                                DocID = -1;
                                return localPath;
                            }

                            bool gotDoc = false;
                            int docID = -1;
                            // Scans the selected documents in index order and stops at the first
                            // one whose property 21 matches the file name without regard to case;
                            // later documents with the same name are ignored.
                            for (int rr = 0; rr <= nDocs - 1; rr++)
                            {
                                //  Only get Actual Content
                                if (PWWrappers.aaApi_GetDocumentNumericProperty(18, rr) == 0)
                                {
                                    var fn = PWWrappers.aaApi_GetDocumentStringProperty(21, rr);
                                    if (fn != null && fn.ToUpper() == strList[1].ToUpper())
                                    {
                                        // The ID is taken from the same selection index rr that
                                        // matched, before the loop breaks.
                                        docID = PWWrappers.aaApi_GetDocumentNumericProperty(1, rr);
                                        gotDoc = true;
                                        break;
                                    }
                                }
                                else { continue; }
                            }
                            if (gotDoc)
                            {
                                FolderID = PWId;
                                DocID = docID;
                                // The returned path keeps the file name as it appears in
                                // localPath, not as stored in the repository.
                                return folderPath + strList[1];
                            }
                            else
                            {
                                FolderID = -1;
                                DocID = -1;
                                return localPath;

                            }
                        }
                        else
                        {
                            FolderID = -1;
                            DocID = -1;
                            return localPath;
                        }
                    }
                    else
                    {
                        FolderID = -1;
                        DocID = -1;
                        return localPath;
                    }
                }
                else
                {
                    FolderID = -1;
                    DocID = -1;
                    return localPath;
                }
            }
            else
            {
                FolderID = -1;
                DocID = -1;
                return localPath;
            }

        }



        /// <summary>
        /// Gives the sort rank used by sortFolderItems: 0 for folders, 1 for files and 2 for any
        /// other Item subtype.
        /// </summary>
        private static int OrderOnItemType(Item item)
        {
            if (item is FolderItem)
                return 0; // Folders
            else if (item is FileItem)
                return 1; // Files
            else
                return 2; // Others
        }

        /// <summary>
        /// Sorts a folder's Items and then those of every nested FolderItem, recursing once per
        /// level of the tree. Items is replaced with a new ObservableCollection on each pass rather
        /// than reordered in place.
        /// </summary>
        public void sortFolderItems(FolderItem folderToSort)
        {
            // Sorting by name first and then by type relies on OrderBy being a stable sort: items
            // with the same type rank keep their name order. For items b.dgn, Zeta folder and
            // a.dgn the result is Zeta folder, a.dgn, b.dgn.
            folderToSort.Items = new ObservableCollection<Item>(folderToSort.Items.OrderBy(x => x.Name));
            folderToSort.Items = new ObservableCollection<Item>(folderToSort.Items.OrderBy(OrderOnItemType));

            //  Now that we've sorted the items in the FolderItem, lets move down the children 
            //  to sort them too.
            //  If we get a FolderItem, call this function recursively
            foreach (var child in folderToSort.Items)
            {
                // Only FolderItem children have Items to sort; files and other items are leaves.
                if (child is FolderItem)
                {
                    sortFolderItems((FolderItem)child);
                }
            }
        }
    }
}
