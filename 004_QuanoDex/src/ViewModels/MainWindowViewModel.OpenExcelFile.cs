/*
 * Opens an Excel workbook through COM and stores the workbook and application objects in shared
 * global fields for use elsewhere in the view model. It first drops any references kept from an
 * earlier call. It then builds a workbook name from the path and reuses the workbook if the
 * connector finds it already open. Otherwise it attaches to a running Excel or starts a new one
 * and opens the file there. The hidden flags record whether the app and workbook stay invisible,
 * and on failure it logs the error, closes the workbook and quits Excel only if this call started
 * it.
 */
using QuanoDex.Globals;
using QuanoDex.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// When visible is true, the Excel window is shown and both hidden flags are cleared; when
        /// false, the workbook is opened without changing visibility and only a background message
        /// is logged.
        /// </summary>
        public void openExcelFile(string LocalPath, bool visible)
        {
            // Set only when this call creates the Excel instance, so the error path quits that
            // instance and leaves an Excel that was already running alone.
            bool temporaryOpen = false;
            #region Close previously opened object
            try
            {
                if (GlobalVars.xlWorkBook != null)
                {
                    // Releasing drops this process's COM reference only; the workbook itself is
                    // not closed in Excel.
                    Marshal.ReleaseComObject(GlobalVars.xlWorkBook);
                }
            }
            catch
            { }
            GlobalVars.xlWorkBook = null;

            try
            {
                if (GlobalVars.xlApp != null)
                {
                    Marshal.ReleaseComObject(GlobalVars.xlApp);
                }
            }
            catch
            { }
            GlobalVars.xlApp = null;
            #endregion

            try
            {
                //Create sheet name from selected...
                string fileName = "";
                // A drive path such as "C:\Data\Index.xlsx" gives "Data\Index.xlsx"; a path
                // shorter than two characters throws here and is handled by the catch below.
                if (LocalPath.Substring(1, 1) == ":")
                {
                    //replace first 3 chars containing "(e.g.) C:\"
                    fileName = LocalPath.Substring(3, LocalPath.Length - 3);
                }
                else
                {
                    //replace first 2 slashes "(e.g.) \\XXXXX.XXXX.XXXX\"
                    int index = LocalPath.IndexOf(@"\", 2);
                    //find and additional orphan slash
                    int index2 = LocalPath.IndexOf(@"\", index + 1);
                    // For "\\server\share\dir\Index.xlsx", index points at the slash after server
                    // and index2 at the slash after share, so fileName becomes "dir\Index.xlsx".
                    fileName = LocalPath.Substring(index2 + 1, LocalPath.Length - index2 - 1);
                }

                // The lookup uses the path with the drive or server and share removed, not the
                // full LocalPath.
                bool opened = excelConnector.excelConnectorMethods.isExcelOpenbyName(fileName);
                if (opened == true)
                {
                    //get excel workbook object
                    GlobalVars.xlWorkBook = excelConnector.excelConnectorMethods.getExcelWBObjectbyName(fileName);
                    //get excel app object (from parent property)
                    GlobalVars.xlApp = GlobalVars.xlWorkBook.Parent;
                    log.Add(
                    new Logger()
                    {
                        Type = LogTypes.Message,
                        message = "Selected index file already opened!",
                        BrushColor = System.Windows.Media.Brushes.White
                    });
                    // A workbook found already open is treated as not hidden, so both flags are
                    // cleared.
                    GlobalVars.hiddenxlApp = false;
                    GlobalVars.hiddenxlWorkBook = false;
                }
                else
                {
                    //get excel app object (2 ways, check active)
                    GlobalVars.xlApp = excelConnector.excelConnectorMethods.getActiveExcelAppObject();
                    // Null means no running instance was returned, so a new Excel is created from
                    // the ProgID.
                    if(GlobalVars.xlApp == null)
                    {
                        //create new instance
                        GlobalVars.xlApp = Activator.CreateInstance(Type.GetTypeFromProgID(GlobalVars.ExcelprogID));
                        // Pauses two seconds after creating the instance, before Workbooks.Open is
                        // called on it.
                        Thread.Sleep(2000);

                        temporaryOpen = true;
                        GlobalVars.hiddenxlApp = true;
                    }

                    //add file to this excel app
                    GlobalVars.xlWorkBook = GlobalVars.xlApp.Workbooks.Open(LocalPath);
                    // Counted as hidden until the visible branch below clears the flag.
                    GlobalVars.hiddenxlWorkBook = true;

                    if(visible == true)
                    {
                        GlobalVars.xlApp.Visible = true;
                        GlobalVars.hiddenxlApp = false;
                        GlobalVars.hiddenxlWorkBook = false;
                        log.Add(
                        new Logger()
                        {
                            Type = LogTypes.Message,
                            message = "Opened selected index file!",
                            BrushColor = System.Windows.Media.Brushes.White
                        });
                    }
                    else
                    {
                        log.Add(
                        new Logger()
                        {
                            Type = LogTypes.Message,
                            message = "Opened selected index file in background!",
                            BrushColor = System.Windows.Media.Brushes.White
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // The exception text is appended directly after the fixed message, with no
                // separator.
                resultText = "Unforeseen error occurred when opening index file!" + e.Message.ToString();
                resultBrushColor = System.Windows.Media.Brushes.Red;
                log.Add(
                new Logger()
                {
                    Type = LogTypes.Error,
                    message = resultText,
                    BrushColor = System.Windows.Media.Brushes.Red
                });

                #region Close whats open
                try
                {
                    // Throws if opening failed and xlWorkBook is still null; the empty catch
                    // absorbs that.
                    GlobalVars.xlWorkBook.Close();
                }
                catch (Exception)
                { }

                try
                {
                    if (GlobalVars.xlWorkBook != null)
                    {
                        Marshal.ReleaseComObject(GlobalVars.xlWorkBook);
                    }
                }
                catch
                { }
                GlobalVars.xlWorkBook = null;

                // An Excel that was already running is never quit here, only one created by this
                // call.
                if (temporaryOpen)
                {
                    try
                    {
                        GlobalVars.xlApp.Quit();
                    }
                    catch (Exception)
                    { }

                    try
                    {
                        if (GlobalVars.xlApp != null)
                        {
                            Marshal.ReleaseComObject(GlobalVars.xlApp);
                        }
                    }
                    catch
                    { }
                    GlobalVars.xlApp = null;

                    // Forcing collection and waiting for finalizers lets remaining COM wrappers
                    // release their references so the Excel process can exit.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                #endregion
            }
        }
    }
}
