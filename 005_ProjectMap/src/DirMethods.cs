/*
 * Declares two native entry points from client DLLs at fixed install paths and wraps them in small
 * helpers, alongside a WinForms save dialog. Failures come back as return values: null for a
 * cancelled save and false from initialization.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;

namespace ProjectMap
{
    //DLLs to be imported by users to perform main functions

    internal class DirMethods
    {

        [DllImport(@"c:\Program Files\Bentley\ProjectWise\bin\dmscli.dll")]
        public static extern bool aaApi_Initialize(uint ulModule);

        /// <summary>
        /// CharSet.Unicode marshals each StringBuilder as a wide-character buffer; the returned
        /// IntPtr is handed unchanged to PWLogIn's caller.
        /// </summary>
        [DllImport(@"c:\Program Files\Bentley\ProjectWise\bin\dmawin.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr aaApi_LoginDlgExt(IntPtr hWndParent, StringBuilder lpctstrTitle, uint ulFlags, StringBuilder lptstrDataSource, int lDSLength, StringBuilder lpctstrUsername, StringBuilder lpctstrPassword, StringBuilder lpctstrSchema);

        /// <summary>
        /// The window argument is not used, so the dialog opens without an owner. Returns the
        /// chosen full path, or null on Cancel or close, so callers must check for null.
        /// </summary>
        public string getSaveLoc(Window window, string filtervalue, string DefaultFileName)
        {
            System.Windows.Forms.SaveFileDialog theDialog = new System.Windows.Forms.SaveFileDialog();
            theDialog.Filter = filtervalue;
            // RestoreDirectory puts the process's current directory back after the dialog closes.
            theDialog.RestoreDirectory = true;
            theDialog.FileName = DefaultFileName;
            if (theDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
               
                return theDialog.FileName;
            }
            else
            {
                return null;
            }


        }


        public bool SaveFile()
        {
            bool IsSuccessfulInitialize = true;
            return IsSuccessfulInitialize;
        }


        public bool PWIntial()
        {
            UInt32 ulModule = 0;
            try
            {
                return aaApi_Initialize(ulModule);
            }


            catch (Exception)
            {
                return false;
            }
        }


        public IntPtr PWLogIn(IntPtr hWnd)
        {
            // Passes null for every string buffer and 0 for flags, so no title, data source or
            // credentials are prefilled from here.
            return aaApi_LoginDlgExt(hWnd, null, 0, null, 50, null, null, null);
        }

    }
}
