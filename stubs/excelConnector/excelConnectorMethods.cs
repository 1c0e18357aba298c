// Stand-in for the in-house excelConnector library (not a rebuild): the three calls QuanoDex makes.
// Excel itself is reached late-bound through the running instance its ProgID registers; where none
// runs (or on a machine without Excel) the calls find nothing.
using System;
using System.Runtime.InteropServices;

namespace excelConnector
{
    public static class excelConnectorMethods
    {
        /// <summary>The running Excel application, or null when there is none.</summary>
        public static object getActiveExcelAppObject()
        {
            try
            {
                return Marshal.GetActiveObject("Excel.Application");
            }
            catch
            {
                return null;
            }
        }

        /// <summary>True when the running Excel has a workbook open whose full name ends with name
        /// (a path without its drive or share, e.g. "dir\a.xlsx"), ignoring case.</summary>
        public static bool isExcelOpenbyName(string name)
        {
            return getExcelWBObjectbyName(name) != null;
        }

        /// <summary>The open workbook whose full name ends with name, or null.</summary>
        public static object getExcelWBObjectbyName(string name)
        {
            dynamic app = getActiveExcelAppObject();
            if (app == null || string.IsNullOrEmpty(name))
                return null;
            try
            {
                foreach (dynamic workbook in app.Workbooks)
                {
                    string fullName = workbook.FullName;
                    if (fullName.EndsWith(name, StringComparison.OrdinalIgnoreCase))
                        return workbook;
                }
            }
            catch { }
            return null;
        }
    }
}
