/*
 * Writes a list of FileItem records into the "ProjectFiles" table on the "Files" worksheet of the
 * workbook held in GlobalVars, replacing the rows the table held before. Each file becomes one row
 * of 15 text columns. The last two columns hold missing and broken reference counts for DGN files,
 * "-1" for a DGN whose references were not loaded, and blanks for other files. The values go in as
 * one block, and then cell notes on those two columns list each reference or say the references
 * were not checked. It also resets and refills the view model's DGN tracking fields and returns
 * the distinct categories seen.
 */
using Microsoft.Win32;
using QuanoDex.Globals;
using QuanoDex.Models;
using QuanoDex.Views;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel 
    {
        /// <summary>
        /// Returns false only when the "Files" sheet can't be read, and true otherwise, even when
        /// no table named "ProjectFiles" exists, in which case rootFolders stays empty. rootFolders
        /// maps each upper-cased category to the first spelling met, so "Civil" then "CIVIL" yields
        /// the single entry "CIVIL" -&gt; "Civil".
        /// </summary>
        public bool placeFilesDatatoExcel(List<FileItem> filestoUpdate, out Dictionary<string, string> rootFolders)
        {
            // Reset on every call so these fields describe only the batch being written now.
            foundCheckonDGNFiles = new List<FileItem>();
            indexContainsDGNs = false;
            rootFolders = new Dictionary<string, string>();
            dynamic filesSheet;
            try
            {
                // Indexing Sheets by name through late-bound COM throws when the sheet is missing
                // or the workbook is gone; the catch turns that into a red error in resultText and
                // the log.
                filesSheet = GlobalVars.xlWorkBook.Sheets["Files"];
            } catch
            {
                resultText = "Project Index Excel file was closed or is not formatted correctly! Can not place any data to excel file!";
                resultBrushColor = Brushes.Red;
                log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                return false;
            }

            dynamic filesTable;

            // Excel collections are 1-based, so the loop runs from 1 up to and including Count.
            for (int i = 1; i <= filesSheet.ListObjects.Count; i++)
            {
                if (filesSheet.ListObjects[i].Name == "ProjectFiles")
                {
                    filesTable = filesSheet.ListObjects[i];
                    // A 2D string array lets the whole block be written to the sheet in one range
                    // assignment rather than cell by cell; index 13 and 14 here become sheet
                    // columns 14 and 15.
                    string[,] excelFormattedFileData = new string[filestoUpdate.Count, 15];
                    for (int j = 0; j <= filestoUpdate.Count - 1; j++)
                    {
                        excelFormattedFileData[j, 0] = filestoUpdate[j].RelPath;
                        excelFormattedFileData[j, 1] = filestoUpdate[j].Category;
                        excelFormattedFileData[j, 2] = filestoUpdate[j].Discipline;
                        excelFormattedFileData[j, 3] = filestoUpdate[j].Name;
                        excelFormattedFileData[j, 4] = filestoUpdate[j].fileExtention;
                        excelFormattedFileData[j, 5] = filestoUpdate[j].fileType.ToString();
                        excelFormattedFileData[j, 6] = filestoUpdate[j].Desc;
                        excelFormattedFileData[j, 7] = filestoUpdate[j].xmlDesc;
                        excelFormattedFileData[j, 8] = filestoUpdate[j].FileTitle;
                        excelFormattedFileData[j, 9] = filestoUpdate[j].FileComments;
                        excelFormattedFileData[j, 10] = filestoUpdate[j].SheetNum;
                        excelFormattedFileData[j, 11] = filestoUpdate[j].SheetSubNum;
                        excelFormattedFileData[j, 12] = filestoUpdate[j].SheetTitle;
                        // ToUpper makes the extension check case-insensitive, so ".dgn" and ".Dgn"
                        // count as DGN files too.
                        if (filestoUpdate[j].fileExtention.ToUpper() == ".DGN")
                        {
                            indexContainsDGNs = true;
                            foundCheckonDGNFiles.Add(filestoUpdate[j]);
                            if (filestoUpdate[j].fullyLoaded)
                            {
                                if (filestoUpdate[j].MissingReferences.Count() > 0 || filestoUpdate[j].BrokenReferences.Count() > 0)
                                {
                                }

                                excelFormattedFileData[j, 13] = filestoUpdate[j].MissingReferences.Count().ToString();
                                excelFormattedFileData[j, 14] = filestoUpdate[j].BrokenReferences.Count().ToString();
                            }
                            else
                            {
                                // "-1" marks references that were never checked, kept apart from
                                // "0", which means checked and none found.
                                excelFormattedFileData[j, 13] = "-1";
                                excelFormattedFileData[j, 14] = "-1";
                            }


                        }
                        else
                        {
                            excelFormattedFileData[j, 13] = "";
                            excelFormattedFileData[j, 14] = "";
                        }

                        // Only the first spelling of a category is stored, so case variants never
                        // cause a duplicate-key error on Add.
                        if (rootFolders.ContainsKey(filestoUpdate[j].Category.ToUpper()) == false)
                        {
                            rootFolders.Add(filestoUpdate[j].Category.ToUpper(), filestoUpdate[j].Category);
                        }
                    }

                    if (filesTable.DataBodyRange != null)
                    {
                        // The old data rows are removed before resizing so that rows from an
                        // earlier, longer list do not remain below the new ones.
                        filesTable.DataBodyRange.Delete();
                    }

                    // Resize takes the whole table range including the header row, so n files need
                    // n + 1 rows. With one file the else branch gives 3 rows (header plus two body
                    // rows), and with none it gives 2.
                    if (excelFormattedFileData.GetLength(0) > 1)
                    {
                        filesTable.Resize(filesTable.Range.Resize[excelFormattedFileData.GetLength(0) + 1, 15]);
                    } else
                    {
                        filesTable.Resize(filesTable.Range.Resize[excelFormattedFileData.GetLength(0) + 2, 15]);
                    }

                    // The target range runs from the first body cell to row n, column 15, the same
                    // shape as the array, so each element lands in one cell.
                    filesSheet.Range[filesTable.DataBodyRange.Cells[1, 1], filesTable.DataBodyRange.Cells[excelFormattedFileData.GetLength(0), 15]] = excelFormattedFileData;

                    filesSheet.Columns["A:O"].AutoFit();
                    filesSheet.Activate();

                    // This pass runs after the values are written so that the body cells it
                    // annotates already exist; column 14 is the missing-reference count.
                    for (int j = 0; j <= filestoUpdate.Count - 1; j++)
                    {
                        if (filestoUpdate[j].MissingReferences.Count() == 0)
                        {
                            try
                            {
                                // Any earlier note is removed before a new one is added; the empty
                                // catch covers cells that have no note.
                                filesTable.DataBodyRange.Cells[j + 1, 14].Comment.Delete();
                            } catch { }
                            if (filestoUpdate[j].fileExtention.ToUpper() == ".DGN" && filestoUpdate[j].fullyLoaded == false)
                            {
                                try
                                {
                                    // A DGN that was not fully loaded has "-1" in this cell, and
                                    // the note says why.
                                    filesTable.DataBodyRange.Cells[j + 1, 14].AddComment("File's DGN references not checked!");
                                } catch { }

                                try
                                {
                                    // AutoSize grows the note box to fit its text, which matters
                                    // when many references are listed.
                                    filesTable.DataBodyRange.Cells[j + 1, 14].Comment.Shape.TextFrame.AutoSize = true;
                                }
                                catch { }
                            }

                        }
                        else
                        {
                            string msg = "";
                            foreach (Reference reference in filestoUpdate[j].MissingReferences)
                            {
                                // One line per missing reference, each ending in a newline, so the
                                // note lists every reference not in the index.
                                msg += reference.OrgPortableName + " is ref in Model: " + reference.ParentModelName + " and not included in index!\n";
                            }

                            try
                            {
                                filesTable.DataBodyRange.Cells[j + 1, 14].Comment.Delete();
                            }
                            catch { }

                            try
                            {
                                filesTable.DataBodyRange.Cells[j + 1, 14].AddComment(msg);
                            }
                            catch { }

                            try
                            {
                                filesTable.DataBodyRange.Cells[j + 1, 14].Comment.Shape.TextFrame.AutoSize = true;
                            } catch { }
                        }

                        // Same steps as for column 14, applied to broken references in column 15.
                        if (filestoUpdate[j].BrokenReferences.Count() == 0)
                        {
                            try
                            {
                                filesTable.DataBodyRange.Cells[j + 1, 15].Comment.Delete();
                            }
                            catch { }
                            if (filestoUpdate[j].fileExtention.ToUpper() == ".DGN" && filestoUpdate[j].fullyLoaded == false)
                            {
                                try
                                {
                                    filesTable.DataBodyRange.Cells[j + 1, 15].AddComment("File's DGN references not checked!");
                                }
                                catch { }

                                try
                                {
                                    filesTable.DataBodyRange.Cells[j + 1, 15].Comment.Shape.TextFrame.AutoSize = true;
                                }
                                catch { }
                            }

                        }
                        else
                        {
                            string msg = "";
                            foreach (Reference reference in filestoUpdate[j].BrokenReferences)
                            {
                                // Each broken reference is shown as file:model along with the
                                // model that holds it.
                                msg += reference.RefFileName + ":" + reference.RefModelName + " is a broken ref in Model: " + reference.ParentModelName + "\n";
                            }

                            try
                            {
                                filesTable.DataBodyRange.Cells[j + 1, 15].Comment.Delete();
                            }
                            catch { }

                            try
                            {
                                filesTable.DataBodyRange.Cells[j + 1, 15].AddComment(msg);
                            }
                            catch { }

                            try
                            {
                                filesTable.DataBodyRange.Cells[j + 1, 15].Comment.Shape.TextFrame.AutoSize = true;
                            }
                            catch { }
                        }
                    }
                    // Only the first table named "ProjectFiles" is filled; any later one is left
                    // alone.
                    break;
                }
            }

            try
            {
                // Releases the COM reference to the sheet so Excel is not held by it; failures are
                // ignored.
                Marshal.ReleaseComObject(filesSheet);
            }
            catch { }

            return true;
        }
    }
}
