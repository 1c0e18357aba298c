/*
 * Writes the selected PID folder, PID and cty into cells B1, C1 and D1 of the DGNInfo sheet of the
 * workbook held in GlobalVars, then releases the sheet's COM reference; the workbook must already
 * be open.
 */
using System;
using System.ComponentModel;
using System.Windows;
using QuanoDex.Globals;
using QuanoDex.Models;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// A failure is logged as an error. Returns true when the cells were written.
        /// </summary>
        public bool placeDGNInfoMiscDatatoExcel()
        {
            // Declared outside the try so the catch can release a sheet obtained before a later
            // failure.
            dynamic xlWorkSheet = null;

            try
            {
                xlWorkSheet =  GlobalVars.xlWorkBook.Sheets["DGNInfo"];

                xlWorkSheet.Range["B1"].Value =  selectedPIDFolder;
                xlWorkSheet.Range["C1"].Value =  PID;
                xlWorkSheet.Range["D1"].Value =  cty;

                try
                {
                    // Release errors are swallowed so they cannot turn a completed write into
                    // false.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(xlWorkSheet);
                }
                catch
                {

                }

                return true;
            }
            catch
            {
                log.Add(new Logger { Type = LogTypes.Error, message = "Unable to write the PID folder, PID and county to the DGNInfo sheet!", BrushColor = System.Windows.Media.Brushes.Red });
                try
                {
                    // The sheet is still null if the lookup failed; that release error is ignored
                    // too.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(xlWorkSheet);
                }
                catch
                {

                }

                return false;
            }
        }
    }




}
