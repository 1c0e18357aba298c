/*
 * Rebuilds the list of files named in an existing index, matching each index entry to a FileItem
 * and copying the index's stored type, description, XML description, title, comments and sheet
 * fields onto it. Each entry is resolved through a chain of fallbacks: the files already checked
 * in the tree, then a search under each selected root folder, then either a lookup through the
 * PWWrappers document calls or a plain local file check. Entries found nowhere are logged as
 * warnings and raise the missingfiles flag. Once every entry has been handled,
 * populateFilesDGNData runs over the whole result. Any exception is logged, and whatever has been
 * gathered up to that point is returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Media;
using QuanoDex.Models;
using File = System.IO.File;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Returns the resolved files in index order, leaving out entries that could not be found.
        /// missingfiles is true when at least one entry was left out or an exception stopped the
        /// work early. The method also appends messages to log and changes FileItem objects taken
        /// from foundCheckonFiles and from the tree in place.
        /// </summary>
        public List<FileItem> getExistingIndexData(out bool missingfiles)
        {
            // The out flag and the result list are set before the try block, so the catch can
            // return both even when the failure comes first.
            missingfiles = false;
            List<FileItem> allSelectedFiles = new List<FileItem>();
            try
            {
                Dictionary<string, string> indexRootSubFolders;
                // The subfolder dictionary returned through the out parameter is not read anywhere
                // in this method.
                List<FileItem> curIndexInfo = readExistingIndexData(out indexRootSubFolders);
                foreach (FileItem curIndexFile in curIndexInfo)
                {
                    //first check to see if its in the foundCheckonFiles
                    FileItem fileMatch = foundCheckonFiles.FirstOrDefault(x => x.RelPath.ToUpper() == curIndexFile.RelPath.ToUpper());
                    if (fileMatch != null)
                    {
                        // The existing object is updated in place and the same reference is added
                        // to the result. Anything else holding that FileItem therefore sees the
                        // index values as well.
                        fileMatch.fileType = curIndexFile.fileType;
                        fileMatch.Desc = curIndexFile.Desc;
                        fileMatch.xmlDesc = curIndexFile.xmlDesc;
                        fileMatch.FileTitle = curIndexFile.FileTitle;
                        fileMatch.FileComments = curIndexFile.FileComments;
                        fileMatch.SheetNum = curIndexFile.SheetNum;
                        fileMatch.SheetSubNum = curIndexFile.SheetSubNum;
                        fileMatch.SheetTitle = curIndexFile.SheetTitle;
                        allSelectedFiles.Add(fileMatch);
                    }
                    else
                    {
                        bool foundIt = false;
                        //we didnt find it in checked treeview selected folders, could have been missed by the filter so we need to do it manually
                        foreach (Models.Item root in SelectedRootSubFolders)
                        {
                            if (root is FolderItem)
                            {
                                FileItem filefound = findFilefromTreeView(curIndexFile.RelPath, (FolderItem)root);
                                if (filefound != null)
                                {
                                    filefound.fileType = curIndexFile.fileType;
                                    filefound.Desc = curIndexFile.Desc;
                                    filefound.xmlDesc = curIndexFile.xmlDesc;
                                    filefound.FileTitle = curIndexFile.FileTitle;
                                    filefound.FileComments = curIndexFile.FileComments;
                                    filefound.SheetNum = curIndexFile.SheetNum;
                                    filefound.SheetSubNum = curIndexFile.SheetSubNum;
                                    filefound.SheetTitle = curIndexFile.SheetTitle;
                                    allSelectedFiles.Add(filefound);
                                    foundIt = true;
                                    break;
                                }
                            }
                        }
                        if (!foundIt)
                        {
                            // A positive folder ID picks the document-store lookup. Zero or a
                            // negative value falls through to the local file system check further
                            // down.
                            if (selectedPIDFolderPWID > 0)
                            {
                                //we didnt find the documnet in file system at all, could have been moved so we must find that specifically in projectwise
                                string docpath = selectedPIDFolder + curIndexFile.RelPath;
                                // The store folder is looked up by the directory part of the
                                // joined path. A result of zero or less means the folder was not
                                // found, which leads to the folder-specific warning below.
                                int PWFolderID = ODOTPWWrappers.PWWrappers.aaApi_GetProjectIdByNamePath(Path.GetDirectoryName(docpath));
                                if (PWFolderID > 0)
                                {
                                    // The returned count sets how many selected documents the loop
                                    // below walks. Each document's properties are then read by its
                                    // position i within this selection.
                                    int foundDocs = ODOTPWWrappers.PWWrappers.aaApi_SelectDocumentsByProjectId(PWFolderID);
                                    if (foundDocs > 0)
                                    {
                                        bool specificFileFound = false;
                                        for (int i = 0; i <= foundDocs - 1; i++)
                                        {
                                            // Only documents whose numeric property 18 is zero are
                                            // compared by name. Any others in the folder are
                                            // passed over.
                                            if (ODOTPWWrappers.PWWrappers.aaApi_GetDocumentNumericProperty(18, i) == 0)
                                            {
                                                string curname = ODOTPWWrappers.PWWrappers.aaApi_GetDocumentStringProperty(21, i);
                                                // Only the file name part is compared, ignoring
                                                // case; a document without a file name is passed
                                                // over. The break after the item is added means the
                                                // first matching document in the folder is the one
                                                // used.
                                                if (curname != null && curname.ToUpper() == Path.GetFileName(selectedPIDFolder + curIndexFile.RelPath).ToUpper())
                                                {
                                                    //found the specific file!
                                                    string dgnXMLDesc = "";
                                                    //get some more data now
                                                    int PWDocID = ODOTPWWrappers.PWWrappers.aaApi_GetDocumentNumericProperty(1, i);
                                                    //title and comments are in AdvanceFileProperties not ContextSecificProperties for some reason
                                                    Guid fileGUID = ODOTPWWrappers.PWWrappers.aaApi_GetDocumentGuidProperty(47, i);
                                                    IntPtr dmsBuffer = ODOTPWWrappers.PWWrappers.aaApi_PropValueDataBufferSelectByDoc(fileGUID);
                                                    string fileTitle = "";
                                                    string fileComment = "";
                                                    int count = ODOTPWWrappers.PWWrappers.aaApi_DmsDataBufferGetCount(dmsBuffer);
                                                    bool gotTitle = false;
                                                    bool gotComment = false;
                                                    // Each entry's attribute type is read from property
                                                    // 2 and its text from property 4. The scan stops
                                                    // early once both a title and a comment have been
                                                    // seen. If an attribute appears more than once
                                                    // before that point, the later value replaces the
                                                    // earlier one.
                                                    for (int j = 0; j < count; j++)
                                                    {
                                                        int attrType = ODOTPWWrappers.PWWrappers.aaApi_DmsDataBufferGetNumericProperty(dmsBuffer, 2, j);
                                                        if (attrType == 8) //DocTitle
                                                        {
                                                            fileTitle = ODOTPWWrappers.PWWrappers.aaApi_DmsDataBufferGetStringProperty(dmsBuffer, 4, j);
                                                            gotTitle = true;
                                                        }
                                                        else if (attrType == 11) //FileComment
                                                        {
                                                            fileComment = ODOTPWWrappers.PWWrappers.aaApi_DmsDataBufferGetStringProperty(dmsBuffer, 4, j);
                                                            gotComment = true;
                                                        }
                                                        if (gotTitle && gotComment)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                    //cleanup
                                                    ODOTPWWrappers.PWWrappers.aaApi_DmsDataBufferFree(dmsBuffer);

                                                    string curname2 = ODOTPWWrappers.PWWrappers.aaApi_GetDocumentStringProperty(21, i);
                                                    // A null or empty name here moves the loop on to the
                                                    // next document without marking the entry as found.
                                                    // If no later document matches, the entry ends up
                                                    // logged as missing.
                                                    if (curname2 == null)
                                                    {
                                                        continue;
                                                    }
                                                    if (curname2 == "")
                                                    {
                                                        continue;
                                                    }
                                                    string fileDescription = ODOTPWWrappers.PWWrappers.aaApi_GetDocumentStringProperty(22, i);
                                                    string fileExtention = Path.GetExtension(curname2);
                                                    char separator = '\\';
                                                    StringBuilder str = new StringBuilder(1024);
                                                    // The path written here is capped at 1024 characters
                                                    // and becomes FullPath. This docPath is the
                                                    // document's path in the system, not the index's
                                                    // relative path.
                                                    bool isFileinWIP = ODOTPWWrappers.PWWrappers.aaApi_GetDocumentNamePath2(PWFolderID, PWDocID, false, separator, str, 1024);
                                                    string docPath = str.ToString();
                                                    string temppath = curIndexFile.RelPath;
                                                    string category = "";
                                                    string discipline = "";

                                                    // Category and discipline come from the first two
                                                    // segments of the index's relative path, not from
                                                    // the store path. For example,
                                                    // "Roadway\Design\plan.dgn" gives category "Roadway"
                                                    // and discipline "Design", while a bare "notes.txt"
                                                    // gives category "notes.txt" and an empty
                                                    // discipline.
                                                    string[] alldirs = temppath.Split('\\');
                                                    if (alldirs.Count() > 0)
                                                    {
                                                        category = alldirs[0];
                                                    }
                                                    if (alldirs.Count() > 1)
                                                    {
                                                        discipline = alldirs[1];
                                                    }
                                                    bool gotfile = false;
                                                    FileTypes typeFile = FileTypes.Misc;
                                                    // The extension check ignores case. DGN and DWG
                                                    // files are classed by the store path: "BASEMAPS"
                                                    // together with "-SURVEY" gives Basemap_FieldBook,
                                                    // "BASEMAPS" alone gives Basemap, and "SHEETS" gives
                                                    // Sheet. Otherwise the type stays Misc. gotfile
                                                    // stays false in this branch.
                                                    if (fileExtention.ToUpper() == ".DGN" || fileExtention.ToUpper() == ".DWG")
                                                    {
                                                        if (docPath.ToUpper().Contains("BASEMAPS"))
                                                        {
                                                            if (docPath.ToUpper().Contains("-SURVEY"))
                                                            {
                                                                typeFile = FileTypes.Basemap_FieldBook;
                                                            }
                                                            else
                                                            {
                                                                typeFile = FileTypes.Basemap;
                                                            }
                                                        }
                                                        else if(docPath.ToUpper().Contains("SHEETS"))
                                                        {
                                                            typeFile = FileTypes.Sheet;
                                                        }

                                                    }
                                                    else if (fileExtention.ToUpper() == ".XML")
                                                    {
                                                        // When user numeric setting 151 is zero, it is set
                                                        // to 1 only for the copy-out below and put back to 0
                                                        // afterwards. A setting that was already non-zero is
                                                        // left as it was.
                                                        bool wasTemp = false;
                                                        if (ODOTPWWrappers.PWWrappers.aaApi_GetUserNumericSetting(151) == 0)
                                                        {
                                                            wasTemp = true;
                                                            ODOTPWWrappers.PWWrappers.aaApi_SetUserNumericSetting(151, 1);
                                                        }

                                                        StringBuilder pwLocalPath = new StringBuilder(1024);
                                                        // The copied-out local path is written into the
                                                        // 1024-character buffer and then passed to
                                                        // checkXMLFile to decide the XML type. The
                                                        // description from that check is kept only for
                                                        // AlignmentXML and SurfaceXML results.
                                                        if (ODOTPWWrappers.PWWrappers.aaApi_CopyOutDocument(PWFolderID, PWDocID, null, pwLocalPath, 1024))
                                                        {
                                                            typeFile = ItemProvider.checkXMLFile(pwLocalPath.ToString(), out string descrip);
                                                            //make sure we ignore transfer settings and stroke settings first and foremost, as that is what these fields are used for!!!
                                                            if (typeFile == FileTypes.AlignmentXML || typeFile == FileTypes.SurfaceXML)
                                                            {
                                                                dgnXMLDesc = descrip;
                                                            }
                                                        }
                                                        else // we shouldnt get here, the file is not functionally on the disk anymore.
                                                        {
                                                            // If the copy-out fails, the buffer is replaced and
                                                            // the document's file name is asked for instead. The
                                                            // XML check runs only when that call succeeds and
                                                            // the file exists on disk; otherwise the type falls
                                                            // back to the plain XML type.
                                                            pwLocalPath = new StringBuilder(1024);
                                                            if (ODOTPWWrappers.PWWrappers.aaApi_GetDocumentFileName(PWFolderID, PWDocID, pwLocalPath, 1024) && File.Exists(pwLocalPath.ToString()))
                                                            {
                                                                typeFile = ItemProvider.checkXMLFile(pwLocalPath.ToString(), out string descrip);
                                                                //make sure we ignore transfer settings and stroke settings first and foremost, as that is what these fields are used for!!!
                                                                if (typeFile == FileTypes.AlignmentXML || typeFile == FileTypes.SurfaceXML)
                                                                {
                                                                    dgnXMLDesc = descrip;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                typeFile = FileTypes.XML;
                                                            }
                                                        }

                                                        if (wasTemp)
                                                        {
                                                            ODOTPWWrappers.PWWrappers.aaApi_SetUserNumericSetting(151, 0);
                                                        }

                                                        gotfile = true;
                                                    }
                                                    else
                                                    {
                                                        // Files with any other extension are classed by the
                                                        // store path. "-SURVEY" is tested before
                                                        // "-ENGINEERING", so a path containing both becomes
                                                        // SurvData.
                                                        gotfile = true;
                                                        if (docPath.ToUpper().Contains("-SURVEY"))
                                                        {
                                                            typeFile = FileTypes.SurvData;
                                                        }
                                                        else if (docPath.ToUpper().Contains("-ENGINEERING"))
                                                        {
                                                            typeFile = FileTypes.EngData;
                                                        }
                                                        else
                                                        {
                                                            typeFile = FileTypes.Misc;
                                                        }
                                                    }

                                                    // A file built from the store gets an empty
                                                    // LocalPath and keeps both store IDs. Its FullPath
                                                    // is the store path written by the name-path call,
                                                    // not the index's relative path.
                                                    FileItem newFile = new FileItem()
                                                    {
                                                        Name = curname2,
                                                        FullPath = docPath,
                                                        RelPath = temppath,
                                                        LocalPath = "",
                                                        PWFolderID = PWFolderID,
                                                        PWDocID = PWDocID,
                                                        fileExtention = fileExtention,
                                                        fileType = typeFile,
                                                        Category = category,
                                                        Discipline = discipline,
                                                        Desc = fileDescription,
                                                        PWDocDesc = fileDescription,
                                                        FileTitle = fileTitle,
                                                        FileComments = fileComment,
                                                        xmlDesc = dgnXMLDesc,
                                                        fullyLoaded = gotfile
                                                    };

                                                    // The index's own values then replace the type,
                                                    // description, XML description, title and comments
                                                    // set in the initializer, and the sheet fields are
                                                    // copied too. What the index recorded is what the
                                                    // caller receives.
                                                    newFile.fileType = curIndexFile.fileType;
                                                    newFile.Desc = curIndexFile.Desc;
                                                    newFile.xmlDesc = curIndexFile.xmlDesc;
                                                    newFile.FileTitle = curIndexFile.FileTitle;
                                                    newFile.FileComments = curIndexFile.FileComments;
                                                    newFile.SheetNum = curIndexFile.SheetNum;
                                                    newFile.SheetSubNum = curIndexFile.SheetSubNum;
                                                    newFile.SheetTitle = curIndexFile.SheetTitle;

                                                    specificFileFound = true;

                                                    allSelectedFiles.Add(newFile);
                                                    // Breaking here means only the first document with a
                                                    // matching name is added for this entry.
                                                    break;

                                                }

                                            }


                                        }
                                        // This warning covers a folder that was found and had
                                        // documents selected, but where no document qualified with
                                        // a matching file name.
                                        if (!specificFileFound)
                                        {
                                            //if we got here, there is an index file or query file with the documents listed but it isnt within... this wouldnt get marked as uploaded
                                            missingfiles = true;
                                            log.Add(new Logger()
                                            {
                                                Type = LogTypes.Warning,
                                                message = "Could not find file listed in Index, file omitted, \n " + curIndexFile.RelPath,
                                                BrushColor = Brushes.Orange
                                            });
                                        }
                                    }
                                    else
                                    {
                                        //if we got here, there is an index file or query file with the documents listed but it isnt within... this wouldnt get marked as uploaded
                                        missingfiles = true;
                                        // This warning covers a found folder for which the select
                                        // call reported zero or fewer documents.
                                        log.Add(new Logger()
                                        {
                                            Type = LogTypes.Warning,
                                            message = "Could not find file listed in Index, file omitted, \n " + curIndexFile.RelPath,
                                            BrushColor = Brushes.Orange
                                        });
                                    }
                                }
                                else
                                {
                                    //if we got here, there is an index file or query file with the documents listed but it isnt within... this wouldnt get marked as uploaded
                                    missingfiles = true;
                                    // This warning names the folder rather than the file, because
                                    // the directory part of the joined path could not be resolved
                                    // to a store folder.
                                    log.Add(new Logger()
                                    {
                                        Type = LogTypes.Warning,
                                        message = "Could not find folder containing file listed in Index, file omitted, \n " + curIndexFile.RelPath,
                                        BrushColor = Brushes.Orange
                                    });
                                }
                            }
                            else
                            {
                                // Without a store folder ID, the entry is looked for directly on
                                // disk at the joined path. An entry that is not on disk is logged
                                // as missing.
                                if (File.Exists(selectedPIDFolder + curIndexFile.RelPath))
                                {
                                    string temppath = curIndexFile.RelPath;
                                    string category = "";
                                    string discipline = "";

                                    string[] alldirs = temppath.Split('\\');
                                    if (alldirs.Count() > 0)
                                    {
                                        category = alldirs[0];
                                    }
                                    if (alldirs.Count() > 1)
                                    {
                                        discipline = alldirs[1];
                                    }

                                    string fileExtention = Path.GetExtension(selectedPIDFolder + curIndexFile.RelPath);
                                    string fileTitle = "";
                                    string fileComment = "";
                                    // Title and comments are read from the file itself. The
                                    // description joins them with one space, so "Plan" and "Rev A"
                                    // give "Plan Rev A", and two empty values give a single space.
                                    bool gotfile = ItemProvider.getTitleComments(selectedPIDFolder + curIndexFile.RelPath, out fileTitle, out fileComment);
                                    string fileDescription = fileTitle + " " + fileComment;
                                    string dgnXMLDesc = "";

                                    gotfile = false;
                                    FileTypes typeFile = FileTypes.Misc;
                                    // The same extension rules as the store branch apply here, but
                                    // the path tested is the index's relative path instead of a
                                    // store path.
                                    if (fileExtention.ToUpper() == ".DGN" || fileExtention.ToUpper() == ".DWG")
                                    {
                                        if (temppath.ToUpper().Contains("BASEMAPS"))
                                        {
                                            if (temppath.ToUpper().Contains("-SURVEY"))
                                            {
                                                typeFile = FileTypes.Basemap_FieldBook;
                                            }
                                            else
                                            {
                                                typeFile = FileTypes.Basemap;
                                            }
                                        }
                                        else if(temppath.ToUpper().Contains("SHEETS"))
                                        {
                                            typeFile = FileTypes.Sheet;
                                        }

                                    }
                                    else if (fileExtention.ToUpper() == ".XML")
                                    {
                                        // The local file is checked in place here, with no
                                        // copy-out step.
                                        typeFile = ItemProvider.checkXMLFile(selectedPIDFolder + curIndexFile.RelPath, out string descrip);
                                        //make sure we ignore transfer settings and stroke settings first and foremost, as that is what these fields are used for!!!
                                        if (typeFile == FileTypes.AlignmentXML || typeFile == FileTypes.SurfaceXML)
                                        {
                                            dgnXMLDesc = descrip;
                                        }
                                        gotfile = true;
                                    }
                                    else
                                    {
                                        gotfile = true;
                                        if (temppath.ToUpper().Contains("-SURVEY"))
                                        {
                                            typeFile = FileTypes.SurvData;
                                        }
                                        else if (temppath.ToUpper().Contains("-ENGINEERING"))
                                        {
                                            typeFile = FileTypes.EngData;
                                        }
                                        else
                                        {
                                            typeFile = FileTypes.Misc;
                                        }
                                    }


                                    // In this branch FullPath and LocalPath both hold the joined
                                    // local path, and Name is its file-name part. The store IDs
                                    // are not set.
                                    FileItem newFile = new FileItem()
                                    {
                                        Name = Path.GetFileName(selectedPIDFolder + curIndexFile.RelPath),
                                        FullPath = (selectedPIDFolder + curIndexFile.RelPath),
                                        RelPath = temppath,
                                        LocalPath = (selectedPIDFolder + curIndexFile.RelPath),
                                        fileExtention = fileExtention,
                                        fileType = typeFile,
                                        Category = category,
                                        Discipline = discipline,
                                        FileTitle = fileTitle,
                                        FileComments = fileComment,
                                        Desc = fileDescription,
                                        xmlDesc = dgnXMLDesc,
                                        fullyLoaded = gotfile
                                    };

                                    // As in the store branch, the values stored in the index
                                    // replace those computed above before the item is added.
                                    newFile.fileType = curIndexFile.fileType;
                                    newFile.Desc = curIndexFile.Desc;
                                    newFile.xmlDesc = curIndexFile.xmlDesc;
                                    newFile.FileTitle = curIndexFile.FileTitle;
                                    newFile.FileComments = curIndexFile.FileComments;
                                    newFile.SheetNum = curIndexFile.SheetNum;
                                    newFile.SheetSubNum = curIndexFile.SheetSubNum;
                                    newFile.SheetTitle = curIndexFile.SheetTitle;

                                    allSelectedFiles.Add(newFile);
                                }
                                else
                                {
                                    missingfiles = true;
                                    log.Add(new Logger()
                                    {
                                        Type = LogTypes.Warning,
                                        message = "Could not find file listed in Index, file omitted, \n " + curIndexFile.RelPath,
                                        BrushColor = Brushes.Orange
                                    });
                                }
                            }
                        }
                    }
                }

                // This runs once, over every resolved item, after the whole index has been
                // processed. It is not reached when an exception is thrown inside the loop.
                populateFilesDGNData(allSelectedFiles);

                log.Add(new Logger()
                {
                    Type = LogTypes.Message,
                    message = "Read in data listed on Index",
                    BrushColor = Brushes.White
                });

                // The same list instance built above is returned. It holds items changed in place
                // as well as newly created ones.
                return allSelectedFiles;

            }
            catch (Exception ex)
            {
                // Any exception lands here, including one raised by populateFilesDGNData. The
                // error is logged with its message, missingfiles is set, and the partly built list
                // is returned instead of the exception being rethrown.
                log.Add(new Logger()
                {
                    Type = LogTypes.Error,
                    message = "Unforeseen error happened while reading files listed in Index SOME FILES MAY NOT BE INCLUDED IN ZIP\n" + ex.Message.ToString(),
                    BrushColor = Brushes.Red
                });
                missingfiles = true;
                // Items added before the failure stay in the returned list, so callers must rely
                // on missingfiles rather than an empty list to detect a problem.
                return allSelectedFiles;
            }
        }
    }
}
