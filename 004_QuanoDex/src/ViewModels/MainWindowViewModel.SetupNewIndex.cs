/*
 * Creates a new index workbook in Excel through late-bound COM calls. It reuses an Excel instance
 * found by a lookup run on the UI thread, or starts a new one, and keeps both in the shared xlApp
 * and xlWorkBook fields. The default sheet becomes "Files", with fifteen headings, a styled table
 * named ProjectFiles and a dropdown on F2. "FolderOwners" is appended with a ProjectFolders table,
 * followed by the very hidden sheets "DGNInfo" and "MiscData". On any exception the error is
 * logged, the workbook is closed and released, and Excel is quit only if this method started it.
 */
#region // Project Namespaces 

using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Xml;

using ICSharpCode.SharpZipLib.Zip;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using QuanoDex.Globals;
using QuanoDex.Models;
using Exception = System.Exception;

#endregion

using static QuanoDex.Globals.GlobalVars;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Returns true only when every sheet step and the success log entry complete; any
        /// exception sends control to the catch block, which returns false.
        /// </summary>
        public bool setupNewIndex()
        {
            // These numbers are Excel enumeration values for the dynamic calls below: range
            // source, headers present, list validation, warning alert and very hidden sheet.
            const int xlSrcRange = 1;
            const int xlYes = 1;
            const int xlValidateList = 3;
            const int xlValidAlertWarning = 2;
            const int xlSheetVeryHidden = 2;

            // Starts true and becomes false only when this method creates Excel itself, so the
            // cleanup knows whether it may quit the application.
            var excelAppWasOpen = true;
            var result = false;

            #region // Open this session excel app object

            try
            {
                // Dispatcher.Invoke runs the lookup on the UI thread and blocks until it returns,
                // so xlApp is already set when the null check below runs.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    xlApp = excelConnector.excelConnectorMethods.getActiveExcelAppObject();
                }));

                // Do this if there isnt a preexisting app... and open one

                if (xlApp == null)
                {
                    xlApp = Activator.CreateInstance(
                        Type.GetTypeFromProgID(ExcelprogID));
                    // Fixed two-second pause after starting a new Excel process, before the first
                    // call into it.
                    Thread.Sleep(2000);
                    excelAppWasOpen = false;
                }

                // The next block finds the first sheet by the name "Sheet1"; if the new workbook
                // has no sheet with that name, the indexer throws and the catch block cleans up.
                xlWorkBook = xlApp.Workbooks.Add();

                xlApp.Visible = true;

                // Missing.Value is passed for the optional ListObjects.Add arguments left at
                // Excel's defaults.
                var missingAddress = System.Reflection.Missing.Value;

            #endregion

            #region // Replace Sheet1 and Label Columns & Validate Extension Range

                // Rename Sheet1 -> Files
                // Label headings, reformat Extension Range

                {
                    dynamic _xlFileListSheet =
                        xlWorkBook.Sheets["Sheet1"];
                        _xlFileListSheet.Name = "Files";  // <- WS 1 Name

                    // Add Column Labels Files WS Headings

                    {
                        // Headings fill row 1 from column A to column O, matching the A1:O1 range
                        // the table is built on.
                        _xlFileListSheet.Cells[1, 1] =
                            "RelativePath";

                        _xlFileListSheet.Cells[1, 2] =
                            "Category";

                        _xlFileListSheet.Cells[1, 3] =
                            "Discipline";

                        _xlFileListSheet.Cells[1, 4] =
                            "Name";

                        _xlFileListSheet.Cells[1, 5] =
                            "Extention";

                        _xlFileListSheet.Cells[1, 6] =
                            "Type";

                        _xlFileListSheet.Cells[1, 7] =
                            "Desc";

                        _xlFileListSheet.Cells[1, 8] =
                            "XML Contents";

                        _xlFileListSheet.Cells[1, 9] =
                            "File Title";

                        _xlFileListSheet.Cells[1, 10] =
                            "File Comments";

                        _xlFileListSheet.Cells[1, 11] =
                            "Page Num";

                        _xlFileListSheet.Cells[1, 12] =
                            "SubPage Num";

                        _xlFileListSheet.Cells[1, 13] =
                            "Sheet Title";

                        _xlFileListSheet.Cells[1, 14] =
                            "# Missing Refs";

                        _xlFileListSheet.Cells[1, 15] =
                            "# Broken Refs";
                    }

                    // Create ListObject named Range ProjectFiles

                    {
                        // With a one-row source range and xlYes, Excel treats row 1 as the header
                        // row, so the table starts with headings only; the assigned name lets the
                        // next line fetch it with ListObjects.Item.
                        _xlFileListSheet.ListObjects.Add(
                            xlSrcRange,
                            _xlFileListSheet.Range["A1:O1"],
                            missingAddress,
                            xlYes,
                            missingAddress).Name = "ProjectFiles";

                        _xlFileListSheet.ListObjects.Item("ProjectFiles").TableStyle = "TableStyleMedium15"; 
                    }

                    // Add Pulldown Formula to "Type"

                    {
                        // For example, enum members A and B are joined into the string "A, B",
                        // which Excel splits into two dropdown entries.
                        var documentTypeCatList = Enum.GetValues(typeof(FileTypes))
                            .Cast<FileTypes>().ToList();

                        // Only F2, the first data cell under the "Type" heading, gets the list;
                        // the warning alert still lets a user keep a value outside the list after
                        // confirming.
                        _xlFileListSheet.Range["F2"].Validation.Add(
                            Type: xlValidateList,
                            AlertStyle: xlValidAlertWarning,
                            Formula1: string.Join(", ", documentTypeCatList));
                    }

                    // Formatting row $1 on cols $A$:$O

                    {
                        // AutoFit sizes the columns to the heading text, since there are no data
                        // rows yet.
                        _xlFileListSheet.Columns["A:O"].AutoFit();
                    }

                    // Release ComObject _xlFileListSheet

                    {     
                        // Errors from releasing the runtime-callable wrapper are swallowed, so a
                        // failed release never aborts workbook creation.
                        try { Marshal.ReleaseComObject(_xlFileListSheet); } catch { }    
                    }
                }

            #endregion

            #region // Label Columns & Validate Extension Range 

                // Add FolderOwners WS to Doc;
                // Label headings, reformat Extension Range

                {
                    // Passing the last sheet as After appends the new sheet at the end, so the
                    // order becomes Files, FolderOwners, DGNInfo, MiscData.
                    dynamic _xlFolderListSheet =
                        xlWorkBook.Sheets.Add(After: xlWorkBook.Sheets[
                            xlWorkBook.Sheets.Count]); // <- Insert after max index

                    // Rename new WS to "FolderOwners"

                    {
                        _xlFolderListSheet.Name = "FolderOwners"; 
                    }

                    // Add Column Labels FolderOwners WS Headings

                    {
                        _xlFolderListSheet.Cells[1, 1] = "RootSubFolderName";
                        _xlFolderListSheet.Cells[1, 2] = "OwnerFullName";
                        _xlFolderListSheet.Cells[1, 3] = "OwnerShortName";
                    }

                    // Create ListObject named Range ProjectFolders

                    {
                        // Same pattern as ProjectFiles, with three heading columns and no
                        // dropdown.
                        _xlFolderListSheet.ListObjects.Add(
                            xlSrcRange,
                            _xlFolderListSheet.Range["A1:C1"],
                            missingAddress,
                            xlYes,
                            missingAddress).Name = "ProjectFolders";

                        _xlFolderListSheet.ListObjects.Item("ProjectFolders").TableStyle = "TableStyleMedium15";
                    }

                    // Formatting row $1 on cols $A$:$C

                    {     
                        _xlFolderListSheet.Columns["A:C"].AutoFit();
                    }

                    // Release ComObject _xlFolderListSheet

                    {     try { Marshal.ReleaseComObject(_xlFolderListSheet); } catch { }      }
                }

            #endregion

            #region // Add & Hide DGNInfo WS

                // Add DGNInfo WS to Doc; hidden from the user

                {
                    dynamic _xlDgnInfoWorkSheet = xlWorkBook.Sheets.Add(After: xlWorkBook.Sheets[xlWorkBook.Sheets.Count]); // insert a new sheet after the last one

                    // Rename new ws to "DGNInfo" and hide it

                    {
                        _xlDgnInfoWorkSheet.Name = "DGNInfo";
                        // A very hidden sheet does not appear in Excel's Unhide dialog, so only
                        // code can make it visible again.
                        _xlDgnInfoWorkSheet.Visible = xlSheetVeryHidden;
                    }

                    // Release ComObject xlWorksheet

                    {     try { Marshal.ReleaseComObject(_xlDgnInfoWorkSheet); } catch { }        }
                }

            #endregion

            #region // Add & Label WS4 of Template 

                // Add MiscData WS to Doc; hidden from the user


                {
                    dynamic _xlMiscWorkSheet = xlWorkBook.Sheets.Add(After: xlWorkBook.Sheets[xlWorkBook.Sheets.Count]); // insert a new sheet after the last one

                    // Rename new ws to "MiscData" and hide it

                    {
                        // The sheet is left empty and hidden, with no table and no headings.
                        _xlMiscWorkSheet.Name = "MiscData"; // No Column Headers for this WS
                        _xlMiscWorkSheet.Visible = xlSheetVeryHidden;
                    }

                    // Release ComObject xlWorksheet

                    {     try { Marshal.ReleaseComObject(_xlMiscWorkSheet); } catch { }        }
                }

            #endregion

                // This is logged only after all four sheets exist and every sheet wrapper has been
                // released.
                log.Add(new Logger
                {
                    Type = LogTypes.Message,
                    message = $"Created and opened new index file!",
                    BrushColor = Brushes.White
                });

                result = true;
            }
            catch (Exception exc)
            {
                // The exception message is appended directly after "Aborted!" with no separating
                // space.
                resultText = $"Unforeseen error occurred when creating new index file! Process Aborted!" + exc.Message.ToString();
                // The result text is shown in white, while the log entry for the same text is red.
                resultBrushColor = Brushes.White;

                log.Add(new Logger
                {
                    Type = LogTypes.Error,
                    message = resultText,
                    BrushColor = Brushes.Red
                });

                #region // open Excel cleanup to prevent lockup

                try
                {
                    // If the failure came before a workbook existed, this call throws; the empty
                    // catch lets the cleanup continue.
                    xlWorkBook.Close();
                }
                catch (Exception)
                {
                }
                
                try
                {
                    if (xlWorkBook != null)
                    {
                        Marshal.ReleaseComObject(xlWorkBook);
                    }
                }
                catch
                {
                }

                // The field is cleared so other code does not keep using a closed or released
                // workbook.
                xlWorkBook = null;

                // An Excel instance that was already running is left open, so the user's other
                // workbooks are not closed.
                if (!excelAppWasOpen)
                {
                    try
                    {
                        xlApp.Quit();
                    }
                    catch (Exception)
                    {
                    }
                    
                    try
                    {
                        if (xlApp != null)
                        {
                            Marshal.ReleaseComObject(xlApp);
                        }
                    }
                    catch
                    {
                    }

                    xlApp = null;
                    // Collecting and waiting for finalizers clears any leftover COM wrappers so
                    // the Excel process this method started can exit.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }

                #endregion

                // The catch block always ends with false, even when every cleanup step has also
                // failed.
                result = false;
            }

            // The workbook stays open and visible in the shared fields for the caller whenever
            // true is returned.
            return result;
        }
    }
}
