using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ODOTPWWrappers;
using QuanoDex.Globals;
using QuanoDex.Models;
using QuanoDex.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Windows.Interop;
using System.Xml;
using System.Xml.Serialization;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Reads the XML rows of the DGNInfo sheet into a FilesList. Every failure path returns an
        /// empty list instead of throwing.
        /// </summary>
        public FilesList readExistingIndexDGNData()
        {
            //global vars for excel
            //global vars for excel
            //global vars for excel
            dynamic xlWorkBook = GlobalVars.xlWorkBook;
            dynamic xlWorkSheet = null;
            int i;
            int intLastRow = 1;
            dynamic indexEntries = null;
            // This empty list is what every failure path returns.
            FilesList existingIndexedDGN = new FilesList();


            try
            {

                if (xlWorkBook != null)
                {

                    //try...catch, in the case the excel loading didn't work
                    try
                    {
                        //fill the collection of drgs from the DGNInfo sheet

                        xlWorkSheet = xlWorkBook.Sheets["DGNInfo"];

                        //get row information
                        intLastRow = xlWorkSheet.Cells(1048576, 1).End(-4162).Row;
                        // Keeps the range at least A1:A1.
                        if(intLastRow == 0)
                        {
                            intLastRow = 1;
                        }

                        // A multi-row range returns a 1-based two-dimensional array. A single cell
                        // returns one value, so the indexing below throws and the empty list is
                        // returned.
                        indexEntries = xlWorkSheet.Range("A1:A" + intLastRow.ToString()).Value;

                        List<string> xmlStr = new List<string>() { };

                        //build our xml string as we go
                        if (indexEntries != null)
                        {


                            for (i = 1; i <= intLastRow; i++)//
                            {
                                // Empty cells come back null. An empty string keeps them as blank
                                // lines, so the line order is preserved.
                                if (indexEntries[i, 1] == null)
                                {
                                    indexEntries[i, 1] = "";
                                }
                                xmlStr.Add(indexEntries[i, 1].ToString());
                            }
                        }

                        //break out here and deserialize. null values will throw an exception on the binder
                        string strValue = string.Join(Environment.NewLine, xmlStr);
                        // LoadXml throws on empty or malformed text, which also ends in the empty
                        // list.
                        XmlDocument doc = new XmlDocument();
                        // In case of invalid xml you will get an exception here
                        doc.LoadXml(strValue);
                        var serializer = new XmlSerializer(typeof(FilesList));

                        using (var reader = new StringReader(doc.InnerXml))
                        {
                            existingIndexedDGN = (FilesList)serializer.Deserialize(reader);
                        }

                        try
                        {
                            //release our Excel Objects
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(xlWorkSheet);
                        }
                        catch
                        {
                            //do nothing
                        }

                        existingIndexedDGN = removeNulls(existingIndexedDGN);

                        return existingIndexedDGN;

                    }
                    catch
                    {

                        // xlWorkSheet is still null if the sheet lookup failed. The release then
                        // throws, and that is swallowed here.
                        try
                        {
                            //no data Found release our Excel Objects
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(xlWorkSheet);
                        }
                        catch
                        {
                            //do nothing
                        }


                        return existingIndexedDGN;
                    }
                }
                else
                {
                    return existingIndexedDGN;
                }
            }
            catch
            {
                return existingIndexedDGN;
            }
        }
    }
}
