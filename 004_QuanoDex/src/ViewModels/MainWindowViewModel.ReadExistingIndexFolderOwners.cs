/*
 * Builds a list of folder owners from the "ProjectFolders" table on the "FolderOwners" sheet of
 * the workbook held in GlobalVars, using late-bound Excel COM calls. The table's cells are read in
 * one block, blank cells become empty strings, and rows are de-duplicated by their upper-cased
 * first column so the first row for each folder wins. The table and sheet COM references are
 * released before returning. With no workbook, no matching table or an empty table, the result is
 * an empty list.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using QuanoDex.Globals;
using QuanoDex.Models;
using ODOTPWWrappers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Metadata;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Services;
using System.Windows;
using System.Windows.Controls;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel: INotifyPropertyChanged, IDataErrorInfo
    {
        //START existing index point
        /// <summary>
        /// read an existing index file 
        /// </summary>
        public List<FolderOwner> readExistingIndexfolderOwners()
        {
            List<FolderOwner> folderOwners = new List<FolderOwner>();
            // Holds the upper-cased folder names seen so far; only key membership is used, and
            // each value just mirrors its key.
            Dictionary<string, string> currentDict = new Dictionary<string, string>();
            if (GlobalVars.xlWorkBook != null)
            {
                dynamic currentSheet = GlobalVars.xlWorkBook.Sheets["FolderOwners"];
                dynamic listObject;
                // Excel collections are 1-based, so the loop runs from 1 through Count inclusive.
                for (int listIndex = 1; listIndex <= currentSheet.ListObjects.Count; listIndex++)
                {
                    if (currentSheet.ListObjects[listIndex].Name == "ProjectFolders")
                    {
                        listObject = currentSheet.ListObjects[listIndex];
                        if (listObject.DataBodyRange != null)
                        {
                            // Reading Value once returns the whole body as a 1-based 2D array,
                            // which avoids one COM call per cell.
                            dynamic dataValues = listObject.DataBodyRange.Value;
                            //replace empty cells with empty strings
                            for (int rowNum = 1; rowNum <= dataValues.GetLength(0); rowNum++)
                            {
                                for (int columnNum = 1; columnNum <= dataValues.GetLength(1); columnNum++)
                                {
                                    // Blank cells come back as null; replacing them with empty
                                    // strings keeps the later ToUpper and ToString calls from
                                    // failing.
                                    if (dataValues[rowNum, columnNum] == null)
                                    {
                                        dataValues[rowNum, columnNum] = "";
                                    }
                                }
                            }

                            //read the rows into the list, first come first serve by short name
                            for (int dataRow = 1; dataRow <= dataValues.GetLength(0); dataRow++)
                            {
                                // Upper-casing makes the duplicate check case-insensitive, so
                                // "Admin" followed by "ADMIN" yields one owner, taken from the
                                // first row.
                                string shortName = dataValues[dataRow, 1].ToUpper();

                                //add the data to the dictionary
                                if (!currentDict.ContainsKey(shortName))
                                {
                                    // The owner built next maps column 1, in its original casing,
                                    // to RootSubFolderName, column 2 to OwnerFullName and column 3
                                    // to OwnerShortName.
                                    currentDict.Add(shortName, shortName);

                                    //add the data to the list
                                    FolderOwner folderOwner = new FolderOwner
                                    {
                                        OwnerFullName = dataValues[dataRow, 2].ToString(),
                                        OwnerShortName = dataValues[dataRow, 3].ToString(),
                                        RootSubFolderName = dataValues[dataRow, 1].ToString()
                                    };
                                    folderOwners.Add(folderOwner);
                                }
                            }
                        }
                        //clean up
                        if (listObject != null)
                        {
                            Marshal.ReleaseComObject(listObject);
                        }
                        // Only the first table named ProjectFolders is read, so the search stops
                        // here.
                        break;
                    }
                }
                //clean up
                if (currentSheet != null)
                {
                    // Releasing the sheet reference drops this code's COM hold on it.
                    Marshal.ReleaseComObject(currentSheet);
                }
            }
            return folderOwners;
        }  
    }
}
