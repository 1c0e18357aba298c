/*
 * Copies the in-memory FolderOwners list into the "ProjectFolders" table on the "FolderOwners"
 * sheet of the workbook held in GlobalVars.xlWorkBook. It reports the outcome through resultText,
 * resultBrushColor and the log. The method builds a rows-by-three string array, clears the table
 * body, resizes the table and writes the array in one range assignment. On success it enables
 * index processing, refreshes InstalledBentleyProducts when indexContainsDGNs is set, and selects
 * tab 3.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using QuanoDex.Commands;
using QuanoDex.Models;
using QuanoDex.Globals;
using QuanoDex.Properties;
using QuanoDex.Views;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Forms = System.Windows.Forms;
using ODOTPWWrappers;
using System.Security.Policy;
namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        public void updateIndexwithFolderOwnersCommandMethod()
        {
            // Declared outside the try so the finally block can release them; dynamic because
            // Excel is reached through late-bound COM.
            dynamic indexSheet = null;
            dynamic listObj = null;
            try
            {
                // The wait cursor and placeholder status are set through the dispatcher before any
                // Excel work starts.
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    resultText = "...";
                    resultBrushColor = System.Windows.Media.Brushes.White;
                }));

                // A missing workbook returns early without touching the tabs; the finally block
                // still resets the cursor.
                if (GlobalVars.xlWorkBook == null)
                {
                    resultText = "Project Index Excel file was closed or is not formatted correctly! Can not place any data to excel file!";
                    resultBrushColor = System.Windows.Media.Brushes.Red;
                    log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = resultBrushColor });
                    return;
                }
                try
                {
                    // The Sheets indexer throws when no sheet has this name, so this failure also
                    // disables the folder and index-processing tabs.
                    indexSheet = GlobalVars.xlWorkBook.Sheets["FolderOwners"];
                }
                catch
                {
                    resultText = "Project Index Excel file was closed or is not formatted correctly! Can not place any data to excel file!";
                    resultBrushColor = System.Windows.Media.Brushes.Red;
                    log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = resultBrushColor });
                    enableFolderTab = false;
                    enableIndexProcessingTab = false;
                    return;
                }

                // Excel collections are 1-based, so i runs from 1 through Count. Only the first
                // table named ProjectFolders is written because of the break; if none matches, the
                // status text stays "...".
                for (int i = 1; i <= indexSheet.ListObjects.Count; i++)
                {
                    if (indexSheet.ListObjects[i].Name == "ProjectFolders")
                    {
                        listObj = indexSheet.ListObjects[i];
                        // One row per owner with columns folder name, full name and short name; 4
                        // owners give a 4x3 array.
                        string[,] listRows = new string[FolderOwners.Count, 3];
                        for (int j = 0; j <= FolderOwners.Count - 1; j++)
                        {
                            listRows[j, 0] = FolderOwners[j].RootSubFolderName;
                            listRows[j, 1] = FolderOwners[j].OwnerFullName;
                            listRows[j, 2] = FolderOwners[j].OwnerShortName;
                        }

                        if (listObj.DataBodyRange != null) //check for existing records - if they exist delete
                        {
                            // Deleting the body rows leaves the header row in place.
                            listObj.DataBodyRange.Delete();
                        }
                        // The new size counts the header row, so 4 owners give 5 rows. With 1
                        // owner the table becomes 3 rows, and with none it becomes 2 rows.
                        if (listRows.GetLength(0) > 1)
                        {
                            listObj.Resize(listObj.Range.Resize[listRows.GetLength(0) + 1, 3]);
                        }
                        else
                        {
                            listObj.Resize(listObj.Range.Resize[listRows.GetLength(0) + 2, 3]);
                        }
                        // Writes the whole array in one assignment, starting at the first body
                        // cell. With no owners there is nothing to write, and the range would
                        // reach back into the header row.
                        if (listRows.GetLength(0) > 0)
                        {
                            // The target range spans body cells (1,1) to (n,3), matching the array
                            // shape so every value lands in its own cell.
                            indexSheet.Range[listObj.DataBodyRange.Cells[1, 1], listObj.DataBodyRange.Cells[listRows.GetLength(0), 3]] = listRows;
                        }

                        indexSheet.Columns["A:C"].AutoFit();
                        // AutoFit sizes columns A to C to the new text, and Activate brings the
                        // sheet to the front in Excel.
                        indexSheet.Activate();

                        resultText = "Placed Folder Owners info to Index Successfully!";
                        resultBrushColor = System.Windows.Media.Brushes.Green;
                        log.Add(new Logger { Type = LogTypes.Success, message = "Placed Folder Owners info to Index", BrushColor = resultBrushColor });

                        enableIndexProcessingTab = true;
                        if (indexContainsDGNs)
                        {
                            InstalledBentleyProducts = findConnectInstalls();
                        }
                        selectedTabIndex = 3;
                        break;
                    }
                }

            }
            catch (Exception ns)
            {
                // Catches any COM or runtime failure from the steps above and disables the
                // index-processing tab.
                resultText = "Unforeseen error while updated Index file with Folder Owners\n" + ns.Message.ToString();
                resultBrushColor = System.Windows.Media.Brushes.Red;
                log.Add(new Logger { Type = LogTypes.Error, message = resultText, BrushColor = resultBrushColor });
                enableIndexProcessingTab = false;
            }
            finally
            {
                // The table and the sheet are released on every path too, whether or not the
                // table was found.
                try { if (listObj != null) Marshal.ReleaseComObject(listObj); } catch { }
                try { if (indexSheet != null) Marshal.ReleaseComObject(indexSheet); } catch { }
                // Runs on every path, including the early returns, so the wait cursor never stays
                // set.
                Mouse.OverrideCursor = null;
            }
        }
    }
}
