using System;
using System.ComponentModel;
using System.Windows;
using QuanoDex.Globals;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Failures are swallowed, so callers cannot tell whether the cells were written.
        /// </summary>
        public void placeDGNInfoMiscDatatoExcel()
        {
            dynamic xlWorkSheet = null;

            try
            {
                xlWorkSheet =  GlobalVars.xlWorkBook.Sheets["DGNInfo"];

                xlWorkSheet.Range["B1"].Value =  selectedPIDFolder;
                xlWorkSheet.Range["C1"].Value =  PID;
                xlWorkSheet.Range["D1"].Value =  cty;

                try
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(xlWorkSheet);
                }
                catch
                {

                }


            }
            catch
            {
                try
                {
                    // Reached if the lookup or a write fails; the sheet is still null if the
                    // lookup failed, and the resulting release exception is swallowed.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(xlWorkSheet);
                }
                catch
                {

                }

            }
        }
    }




}
