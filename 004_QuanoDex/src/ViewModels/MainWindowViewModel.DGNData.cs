/*
 * Loads model, reference and sheet data for each DGN file, from a DGNInfo.xml file or from the
 * document-management API, and folds it into the FileItem list of the view model. readinDGNDataXML
 * deserializes the XML into a FilesList and links each reference to a project file's relative
 * path. It then writes the serialized list, one XML line per cell, into column A of the workbook's
 * DGNInfo sheet, and calls populateFilesDGNData. That method reads its data through
 * readExistingIndexDGNData and runs after the write step, even when the file was absent or the
 * write failed. getPWRefs builds a ModelsList for one document by walking its nested-reference
 * data buffer and grouping the references under their master model IDs.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using QuanoDex.Globals;
using QuanoDex.Models;
using QuanoDex.Views;
using ODOTPWWrappers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Serialization;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        #region Array CleanUp
        /// <summary>
        /// Reads DGNInfo.xml, links each reference that is not flagged missing to a project file,
        /// writes the list as XML lines into the DGNInfo sheet, then repopulates the file items.
        /// Returns true when the XML file was absent or its lines could not be written to the sheet.
        /// </summary>
        public bool readinDGNDataXML(string tempPath, List<FileItem> filestoUpdate)
        {
            // This is the method's return value. It stays false unless one of the logged failure
            // paths sets it.
            bool GetDataWithErrors = false;

            // tempPath is joined to the file name by plain concatenation, so it needs a trailing
            // separator: "C:\temp\" gives "C:\temp\DGNInfo.xml".
            if (System.IO.File.Exists(tempPath + "DGNInfo.xml") == true)
            {
                FilesList curlist = new FilesList();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(tempPath + "DGNInfo.xml");
                XmlSerializer ser = new XmlSerializer(typeof(FilesList));

                // The loaded document's InnerXml is passed through a StringReader so the
                // XmlSerializer can turn it into a FilesList.
                using (var tr = new StringReader(xmlDoc.InnerXml))
                {
                    curlist = (FilesList)ser.Deserialize(tr);
                }
                // Every later step, including the write back to the sheet, uses the list as
                // returned by removeNulls.
                curlist = removeNulls(curlist);

                foreach (Models.File curfile in curlist.Files)
                {
                    foreach(Model curModel in curfile.Models.Models)
                    {
                        foreach(Reference currentRef in curModel.References.References)
                        {
                            // Only references whose missingFile text is "false", in any letter
                            // case, are linked. All others keep whatever OrgRefRelPath they
                            // already had.
                            if(currentRef.missingFile.ToUpper() == "FALSE")
                            {
                                // A stored relative path is matched first. An empty childRelPath
                                // falls back to comparing the reference's full file name with each
                                // item's LocalPath.
                                if(currentRef.childRelPath != "")
                                {
                                    // The match ignores case and takes the first hit if two files
                                    // share a path. With no hit, OrgRefRelPath is left unchanged.
                                    FileItem childFile = filestoUpdate.FirstOrDefault(x => x.RelPath.ToUpper() == currentRef.childRelPath.ToUpper());
                                    if(childFile != null)
                                    {
                                        // The project file's own RelPath is stored, not the
                                        // reference's text. populateFilesDGNData later looks this
                                        // value up in the file list to decide isFixable.
                                        currentRef.OrgRefRelPath = childFile.RelPath;
                                    }
                                    else
                                    {

                                    }
                                }
                                else //relpath is empty trying to use full file name
                                {
                                    // This is the fallback match: the reference's full file name
                                    // against LocalPath, ignoring case.
                                    FileItem childFile = filestoUpdate.FirstOrDefault(x => x.LocalPath.ToUpper() == currentRef.RefFullFileName.ToUpper());
                                    if (childFile != null)
                                    {
                                        currentRef.OrgRefRelPath = childFile.RelPath;
                                    }
                                    else
                                    {

                                    }
                                }
                            }
                            else
                            {

                            }
                        }
                    }
                }


                // The sheet handle is declared outside the try so that both the success path and
                // the outer catch can release it.
                dynamic dgnData = null;
                try
                {
                    XmlSerializer xsSubmit2 = new XmlSerializer(typeof(FilesList));
                    var subReq2 = curlist;
                    var xml2 = "";

                    using (var sww = new StringWriter())
                    {
                        // The list is serialized after linking, so the sheet receives the updated
                        // OrgRefRelPath values.
                        xsSubmit2.Serialize(sww, subReq2);
                        xml2 = sww.ToString(); // Your XML
                        var stringSeparators = new string[] { Environment.NewLine };
                        // Each non-empty line of the XML becomes one cell. A 250-line
                        // serialization fills A1:A250.
                        var datalines = xml2.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);
                        dgnData = GlobalVars.xlWorkBook.Sheets["DGNInfo"];
                        // Column A is cleared first so lines from an earlier, longer write do not
                        // remain below the new block. A failed clear is ignored and writing still
                        // goes ahead.
                        try
                        {
                            //Clear Column A
                            dgnData.Range("A:A").ClearContents();
                        }
                        catch
                        {

                        }
                        try
                        {

                            // Transpose turns the one-dimensional line array into a column, so
                            // that it fits the single-column range whose end row equals the line
                            // count.
                            dgnData.Range("A1:A" + (datalines.Count()).ToString()).Value = GlobalVars.xlApp.Transpose(datalines);
                        }
                        catch
                        {
                            // A failed write is logged and flagged, but the method still continues
                            // to the populate step.
                            log.Add(new Logger { Type = LogTypes.Error, message = "Unable to write DGN Info to the index file!", BrushColor = Brushes.Red });
                            GetDataWithErrors = true;
                        }

                    }


                    try
                    {
                        // This releases the COM reference to the sheet. Any error from the release
                        // is swallowed.
                        Marshal.ReleaseComObject(dgnData);
                    }
                    catch
                    {

                    }
                }
                catch
                {
                    // This catch covers failures before or outside the inner write, such as
                    // serialization or fetching the sheet. dgnData may still be null here, and any
                    // error from releasing it is swallowed.
                    log.Add(new Logger { Type = LogTypes.Error, message = "Unable to write DGN Info to the index file!", BrushColor = Brushes.Red });
                    GetDataWithErrors = true;
                    try
                    {
                        Marshal.ReleaseComObject(dgnData);

                    }
                    catch
                    {

                    }
                }

            }
            else
            {
                // A missing XML file is logged and flagged, and the file items are still
                // repopulated below.
                log.Add(new Logger { Type = LogTypes.Error, message = "Unable to get DGN Info!" , BrushColor = Brushes.Red }) ;
                GetDataWithErrors = true;
            }




            // This runs on every path, so the file items are rebuilt even when reading or writing
            // failed.
            populateFilesDGNData(filestoUpdate);

            return GetDataWithErrors;
        }

        /// <summary>
        /// Rebuilds each FileItem from readExistingIndexDGNData in two passes. The first pass loads
        /// models, references and parsed sheets for DGN files. The second pass sorts references
        /// into broken and missing and derives the displayed sheet number, sub number and title.
        /// The second pass checks references only against the RelPath values in filestoUpdate. The
        /// method returns true on every path that completes.
        /// </summary>
        public bool populateFilesDGNData(List<FileItem> filestoUpdate)
        {
            FilesList DGNInfo = readExistingIndexDGNData();

            foreach (FileItem curfile in filestoUpdate)
            {
                // Every item is reset here, including non-DGN files and DGN files absent from the
                // index data. Such items end with empty collections and fullyLoaded false.
                curfile.SheetsInfo.Clear();
                curfile.References.Clear();
                curfile.Models.Clear();
                curfile.fullyLoaded = false;
                if(curfile.fileExtention.ToUpper() == ".DGN")
                {
                    // Index entries are matched to items by RelPath, ignoring case. fullyLoaded
                    // becomes true only when a match is found.
                    Models.File myDGNFile = DGNInfo.Files.FirstOrDefault(x => x.RelPath.ToUpper() == curfile.RelPath.ToUpper());
                    if (myDGNFile != null)
                    {
                        foreach(Model myModel in myDGNFile.Models.Models)
                        {
                            curfile.Models.Add(myModel);
                            foreach(Reference curref in myModel.References.References)
                            {
                                // References from all models are flattened into one file-level
                                // list, which the second pass classifies.
                                curfile.References.Add(curref);
                            }

                            foreach(Sheet csheet in myModel.Sheets.Sheets)
                            {
                                SheetInfo newSheet = new SheetInfo()
                                {
                                    CellName = csheet.CellName,
                                    ElementID = csheet.ElementID,
                                    ItemTypeInstanceID = csheet.ItemTypeInstanceID,
                                    ModelID = csheet.ModelID,
                                    ModelName = csheet.ModelName,
                                    SheetNumber = csheet.SheetNumber,
                                    SheetSubNumber = csheet.SheetSubNumber,
                                    SheetTitle1 = csheet.SheetTitle1,
                                    SheetTitle2 = csheet.SheetTitle2,
                                    SheetTitle3 = csheet.SheetTitle3
                                };

                                //Populate SheetNumber INT
                                string SheetNumberNoText = "";
                                // SheetNumberINT is only assigned when the cleaned text parses.
                                // Otherwise it keeps whatever value the new SheetInfo started
                                // with.
                                int sheetNumberAsInt = 0;
                                
                                if(!string.IsNullOrEmpty(newSheet.SheetNumber))
                                {
                                    SheetNumberNoText = newSheet.SheetNumber;
                                    if(newSheet.SheetNumber.Contains('.'))
                                    {
                                        // Only the text after the first dot is kept. "A.12b"
                                        // becomes "12b", then "12" after the digit filter, giving
                                        // 12. "1.2.3" becomes "2.3", then "23".
                                        SheetNumberNoText = SheetNumberNoText.Substring(SheetNumberNoText.IndexOf('.') + 1);
                                    }                                   

                                    //remove any non digit char
                                    SheetNumberNoText = new string(SheetNumberNoText.Where(c => char.IsNumber(c)).ToArray());

                                    // Parsing fails when no digits remain, as with "ABC", or when
                                    // the digits exceed the int range.
                                    if (int.TryParse(SheetNumberNoText, out sheetNumberAsInt))
                                    {
                                       //if the string can be converted into an int then set the sheet number int.
                                        newSheet.SheetNumberINT = sheetNumberAsInt;
                                    }
                                    else
                                    {
                                    }
                                }
                                
                                //Populate SheetSubNumber INT

                                string SheetSubNumberNoText = "";
                                int sheetSubNumberAsInt = 0;

                                // The sub number is cleaned the same way: "3.04" becomes "04" and
                                // parses to 4.
                                if (!string.IsNullOrEmpty(newSheet.SheetSubNumber))
                                {
                                    SheetSubNumberNoText = newSheet.SheetSubNumber;
                                    if (newSheet.SheetSubNumber.Contains('.'))
                                    {
                                        SheetSubNumberNoText = SheetSubNumberNoText.Substring(SheetSubNumberNoText.IndexOf('.') + 1);
                                    }

                                    //remove any non digit char
                                    SheetSubNumberNoText = new string(SheetSubNumberNoText.Where(c => char.IsNumber(c)).ToArray());

                                    if (int.TryParse(SheetSubNumberNoText, out sheetSubNumberAsInt))
                                    {
                                        //if the string can be converted into an int then set the sheet sub number int.
                                        newSheet.SheetSubNumberINT = sheetSubNumberAsInt;
                                    }
                                    else
                                    {
                                    }
                                }


                                curfile.SheetsInfo.Add(newSheet);
                            }
                        }
                        curfile.fullyLoaded = true;
                    }
                    else
                    {

                    }
                }

            }

            // This second pass runs only after every item has been reset and loaded in the first
            // pass.
            foreach(FileItem curfile in filestoUpdate)
            {
                // Both lists are cleared on each call so repeated runs do not pile up entries.
                curfile.BrokenReferences.Clear();
                curfile.MissingReferences.Clear();

                if(curfile.References.Count > 0)
                {
                    foreach(Reference curRef in curfile.References)
                    {
                        // A reference whose missingFile or missingModel is "TRUE", in any case, is
                        // counted as broken and is not given an isFixable value here.
                        if(curRef.missingFile.ToUpper() == "TRUE" || curRef.missingModel.ToUpper() == "TRUE")
                        {
                            curfile.BrokenReferences.Add(curRef);
                        }
                        else
                        {
                            // Any other reference is fixable only if its OrgRefRelPath names a
                            // file in the same list, ignoring case. If not, it is also listed as
                            // missing.
                            bool refExist = filestoUpdate.Exists(x => x.RelPath.ToUpper() == curRef.OrgRefRelPath.ToUpper());
                            if (refExist)
                            {
                                curRef.isFixable = "true";
                            }
                            else
                            {
                                curRef.isFixable = "false";
                                curfile.MissingReferences.Add(curRef);
                            }
                        }
                    }
                }
                else
                {

                }

                // Items with no sheets keep their previous SheetNum, SheetTitle and SheetSubNum.
                if(curfile.SheetsInfo.Count > 0)
                {
                    if(curfile.SheetsInfo.Count == 1)
                    {
                        // For a single sheet, non-empty Title2 and Title3 are appended with "-".
                        // For example, "PLAN", "STA 10" and "" give "PLAN-STA 10".
                        curfile.SheetNum = curfile.SheetsInfo[0].SheetNumber;
                        string SheetTitle = curfile.SheetsInfo[0].SheetTitle1;
                        if(curfile.SheetsInfo[0].SheetTitle2 != "")
                        {
                            SheetTitle = SheetTitle + "-" + curfile.SheetsInfo[0].SheetTitle2;
                        }
                        if (curfile.SheetsInfo[0].SheetTitle3 != "")
                        {
                            SheetTitle = SheetTitle + "-" + curfile.SheetsInfo[0].SheetTitle3;
                        }
                        curfile.SheetTitle = SheetTitle;
                        curfile.SheetSubNum = curfile.SheetsInfo[0].SheetSubNumber;
                    }
                    else
                    {
                        //more the just 1
                        //Go thru sheet to find lower and highest number pic sheet num.  OrderBy(sheetnum).list
                        List<SheetInfo> sortedSheets = curfile.SheetsInfo.OrderBy(o => o.SheetNumberINT).ToList();
                        // Sheets are ordered by the parsed integer, not by text, so numbers "5",
                        // "12" and "7" give "5-12" rather than putting "12" first. Ties keep their
                        // original order.
                        curfile.SheetNum = sortedSheets[0].SheetNumber + "-" + sortedSheets[sortedSheets.Count-1].SheetNumber;
                        string lowSheetTitle = sortedSheets[0].SheetTitle1;
                        if (sortedSheets[0].SheetTitle2 != "")
                        {
                            lowSheetTitle = lowSheetTitle + "-" + sortedSheets[0].SheetTitle2;
                        }
                        if (sortedSheets[0].SheetTitle3 != "")
                        {
                            lowSheetTitle = lowSheetTitle + "-" + sortedSheets[0].SheetTitle3;
                        }

                        string highSheetTitle = sortedSheets[sortedSheets.Count-1].SheetTitle1;
                        if (sortedSheets[sortedSheets.Count - 1].SheetTitle2 != "")
                        {
                            highSheetTitle = highSheetTitle + "-" + sortedSheets[sortedSheets.Count - 1].SheetTitle2;
                        }
                        if (sortedSheets[sortedSheets.Count - 1].SheetTitle3 != "")
                        {
                            highSheetTitle = highSheetTitle + "-" + sortedSheets[sortedSheets.Count - 1].SheetTitle3;
                        }

                        // The titles of the lowest and highest sheets are built like the
                        // single-sheet title and joined with " | ".
                        curfile.SheetTitle = lowSheetTitle + " | " + highSheetTitle;

                        // A second ordering by parsed sub number is used when the first sheet by
                        // number has no sheet number.
                        List <SheetInfo> sortedSheets2 = curfile.SheetsInfo.OrderBy(o => o.SheetSubNumberINT).ToList();
                        // When the lowest-numbered sheet has an empty SheetNumber, both the
                        // sub-number range and the title come from the sub-number ordering. That
                        // title overwrites the one built above.
                        if (sortedSheets[0].SheetNumber == "")
                        {
                            curfile.SheetSubNum = sortedSheets2[0].SheetSubNumber + "-" + sortedSheets2[sortedSheets2.Count - 1].SheetSubNumber;
                            string lowSheetTitle2 = sortedSheets2[0].SheetTitle1;
                            if (sortedSheets2[0].SheetTitle2 != "")
                            {
                                lowSheetTitle2 = lowSheetTitle2 + "-" + sortedSheets2[0].SheetTitle2;
                            }
                            if (sortedSheets2[0].SheetTitle3 != "")
                            {
                                lowSheetTitle2 = lowSheetTitle2 + "-" + sortedSheets2[0].SheetTitle3;
                            }

                            string highSheetTitle2 = sortedSheets2[sortedSheets2.Count - 1].SheetTitle1;
                            if (sortedSheets2[sortedSheets2.Count - 1].SheetTitle2 != "")
                            {
                                highSheetTitle2 = highSheetTitle2 + "-" + sortedSheets2[sortedSheets2.Count - 1].SheetTitle2;
                            }
                            if (sortedSheets2[sortedSheets2.Count - 1].SheetTitle3 != "")
                            {
                                highSheetTitle2 = highSheetTitle2 + "-" + sortedSheets2[sortedSheets2.Count - 1].SheetTitle3;
                            }

                            curfile.SheetTitle = lowSheetTitle2 + " | " + highSheetTitle2;
                        }
                        else
                        {
                            // Otherwise SheetSubNum takes the sub numbers of the two ends of the
                            // number ordering, not the lowest and highest sub numbers.
                            curfile.SheetSubNum = sortedSheets[0].SheetSubNumber + "-" + sortedSheets[sortedSheets.Count - 1].SheetSubNumber;
                        }

                    }
                }
                else
                {

                }



            }

            return true;
        }

        #endregion Array CleanUp

        #region PW

        /// <summary>
        /// Selects the document, takes its GUID and reads a buffer of nested references. For each
        /// entry, it reads indexed properties, selects the child document, and resolves the child's
        /// name and path. The resulting Reference is grouped under a Model keyed by the master
        /// model ID. Entries whose child document cannot be selected are skipped, and the buffer is
        /// freed after the loop.
        /// </summary>
        public ModelsList getPWRefs(int ProjID, int DocID)
        {
            ModelsList returnList = new ModelsList();

            int projectID = ProjID;
            int documentID = DocID;

            PWWrappers.aaApi_SelectDocument(projectID, documentID);

            // This reads a property of the document selected by the call just above, so the select
            // has to come first.
            Guid currViewGuid = PWWrappers.aaApi_GetDocumentGuidProperty(47, 0);

            // The reference list is requested from both reference info and set info, combined as
            // flags.
            IntPtr children = PWWrappers.aaApi_GUIDSelectNestedReferencesDataBuffer(ref currViewGuid, PWConstants.ReferenceListFlags.FromReferenceInfo | PWConstants.ReferenceListFlags.FromSetInfo, 0);

            int childrenCount = PWWrappers.aaApi_DmsDataBufferGetCount(children);
            for (int j = 0; j < childrenCount; j++)
            {
                Guid guidValue = PWWrappers.aaApi_DmsDataBufferGetGuidProperty(children, 2, j);
                int masterModelID = PWWrappers.aaApi_DmsDataBufferGetNumericProperty(children, 3, j);
                ulong masterElementID = PWWrappers.aaApi_DmsDataBufferGetUint64Property(children, 1, j);
                int masterRefNestDepth = PWWrappers.aaApi_DmsDataBufferGetNumericProperty(children, 6, j);
                Guid childGuid = PWWrappers.aaApi_DmsDataBufferGetGuidProperty(children, 4, j);

                int childModelID = PWWrappers.aaApi_DmsDataBufferGetNumericProperty(children, 5, j);
                int refType = PWWrappers.aaApi_DmsDataBufferGetNumericProperty(children, 7, j);
                int refFlags = PWWrappers.aaApi_DmsDataBufferGetNumericProperty(children, 8, j);

                int childProjectID = 0;
                int childDocumentID = 0;

                // The child's project and document IDs are derived from its GUID string and filled
                // in through the ref parameters.
                PWHelpers.GetIdsFromGuidString(childGuid.ToString(), ref childProjectID, ref childDocumentID);

                //Complex stuff is to gropu up ref models
                int refStatus = PWWrappers.aaApi_SelectDocument(childProjectID, childDocumentID);
                // Only a select status of 1 leads to a Reference. Other statuses drop the entry.
                if (refStatus == 1)
                {
                    string refFullFileName = PWWrappers.aaApi_GetDocumentStringProperty(21, 0);
                    char cPathSep = '\\';
                    System.Text.StringBuilder strFullPath = new System.Text.StringBuilder(1024);
                    // The StringBuilder capacity and the passed buffer size are both 1024.
                    bool boolrefFullPathBool = PWWrappers.aaApi_GetDocumentNamePath2(childProjectID, childDocumentID, false, cPathSep, strFullPath, 1024);
                    string refFullPath = strFullPath.ToString();


                    string refRelPath = "";
                    // The path relative to the project folder is made by removing as many leading
                    // characters as selectedPIDFolder has. For example, folder "Proj\123\" and
                    // path "Proj\123\Design\a.dgn" give "Design\a.dgn". If the folder text does
                    // not appear, the relative path stays "".
                    if (refFullPath.ToUpper().Contains(selectedPIDFolder.ToUpper()))
                    {
                        refRelPath = refFullPath.Remove(0, selectedPIDFolder.Count());
                    }
                    else
                    {
                    }

                    Model tmpModel = null;
                    // References are grouped under a single Model per master model ID, created on
                    // the first entry that names that ID.
                    if (returnList.Models.Exists(x => x.ID.ToUpper() == masterModelID.ToString().ToUpper()))
                    {
                        tmpModel = returnList.Models.FirstOrDefault(x => x.ID.ToUpper() == masterModelID.ToString().ToUpper());
                    }
                    else
                    {
                        tmpModel = new Model() { ID = masterModelID.ToString() };
                        returnList.Models.Add(tmpModel);
                    }

                    // Every numeric ID and flag is stored as its decimal string in the Reference.
                    Reference newRef = new Reference()
                    {
                        masterRefModelID = masterModelID.ToString(),
                        masterRefElementID = masterElementID.ToString(),
                        masterRefNestDepth = masterRefNestDepth.ToString(),
                        childModelID = childModelID.ToString(),
                        RefType = refType.ToString(),
                        RefFlags = refFlags.ToString(),
                        childFolderID = childProjectID.ToString(),
                        childDocID = childDocumentID.ToString(),
                        childRelPath = refRelPath,
                        childFileName = refFullFileName
                    };
                    tmpModel.References.References.Add(newRef);
                }
                else
                {

                }
            }
            // The data buffer is freed once all of its entries have been read.
            PWWrappers.aaApi_DmsDataBufferFree(children);

            return returnList;
        }

        #endregion PW
    }
}
