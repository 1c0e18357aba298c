/*
 * Reads the ProjectFiles table on the open Excel workbook's Files sheet through late-bound COM
 * calls and turns each table row into a FileItem. It also gathers the distinct top-level folder
 * names. The method finds the table by name and pulls its data body into one two-dimensional
 * array. It blanks empty cells, then builds one item per row. Finally it releases the table and
 * sheet COM wrappers it used.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using QuanoDex.Models;
using QuanoDex.Globals;
using QuanoDex.Commands;
using Newtonsoft.Json.Linq;
using System.Drawing;
using Point = System.Windows.Point;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        #region Public methods

        /// <summary>
        /// Returns one FileItem per row of the ProjectFiles table on the Files sheet, and fills
        /// indexRootSubFolders with each distinct top-level folder, keyed and valued by the same
        /// uppercased name. With no open workbook, both come back empty.
        /// </summary>
        public List<FileItem> readExistingIndexData( out Dictionary<string, string> indexRootSubFolders)
        {
            FileTypes fileType = default(FileTypes);
            List<FileItem> Files = new List<FileItem>();
            indexRootSubFolders = new Dictionary<string, string>();

            // With no open workbook, the empty list and dictionary created above are returned as
            // they are.
            if (GlobalVars.xlWorkBook != null)
            {
                dynamic filesSheet = GlobalVars.xlWorkBook.Sheets["Files"];
                dynamic tblFiles = null;

                // Excel's ListObjects collection is 1-based, so the loop runs from 1 to Count
                // inclusive.
                for (int n = 1; n <= filesSheet.ListObjects.Count; n++)
                {
                    if (filesSheet.ListObjects[n].Name == "ProjectFiles")
                    {
                        tblFiles = filesSheet.ListObjects[n];
                        // DataBodyRange is null when the table has a header but no data rows, and
                        // then no items are produced.
                        if (tblFiles.DataBodyRange != null)
                        {
                            // For a multi-cell range, Value comes back as a 1-based object array
                            // indexed [row, column], which is why both loops below start at 1.
                            dynamic tf = tblFiles.DataBodyRange.Value;

                            // Empty cells arrive as null. Turning them into "" lets the IndexOf,
                            // Substring and ToString calls below run on any cell.
                            for (int irowc = 1; irowc <= tf.GetLength(0); irowc++)
                            {
                                for (int icolc = 1; icolc <= tf.GetLength(1); icolc++)
                                {
                                    if (tf[irowc, icolc] == null){
                                        tf[irowc, icolc] = "";
                                    }
                                }
                            }

                            // Columns are read by fixed position: 1 is the relative path, 6 the
                            // file type name, and 2 to 13 feed the remaining FileItem fields in
                            // order.
                            for (int pnfile = 1; pnfile <= tf.GetLength(0); pnfile++)
                            {
                                // The top-level folder is the text before the first backslash,
                                // uppercased so case variants count once; "Arch\Plans\a.dwg" gives
                                // "ARCH". A blank row or a file at the project root has none.
                                int slash = tf[pnfile, 1].IndexOf("\\");
                                string subf = slash < 0 ? "" : tf[pnfile, 1].Substring(0, slash).ToUpper();
                                // The ContainsKey check keeps Add from throwing on a repeat key.
                                // Two files under "ARCH" add one entry.
                                if (subf != "" && !indexRootSubFolders.ContainsKey(subf))
                                {
                                    indexRootSubFolders.Add(subf, subf);
                                }

                                // When the text does not parse, TryParse sets fileType to
                                // default(FileTypes), so a blank or unknown type yields the
                                // default value rather than the previous row's value.
                                Enum.TryParse(tf[pnfile, 6], out fileType);

                                var item = new FileItem
                                {
                                    RelPath = tf[pnfile, 1].ToString(),
                                    Category = tf[pnfile, 2].ToString(),
                                    Discipline = tf[pnfile, 3].ToString(),
                                    Name = tf[pnfile, 4].ToString(),
                                    fileExtention = tf[pnfile, 5].ToString(),
                                    fileType = fileType,
                                    Desc = tf[pnfile, 7].ToString(),
                                    xmlDesc = tf[pnfile, 8].ToString(),
                                    FileTitle = tf[pnfile, 9].ToString(),
                                    FileComments = tf[pnfile, 10].ToString(),
                                    SheetNum = tf[pnfile, 11].ToString(),
                                    SheetSubNum = tf[pnfile, 12].ToString(),
                                    SheetTitle = tf[pnfile, 13].ToString()
                                };
                                // Items keep the table's row order.
                                Files.Add(item);
                            }
                        }

                        if (tblFiles != null)
                        {
                            // This drops the runtime's reference to the Excel table object.
                            Marshal.ReleaseComObject(tblFiles);
                        }

                        // Only the first table named ProjectFiles is read; the search stops here.
                        break;
                    }

                }

                if (filesSheet != null)
                {
                    // The sheet wrapper is released after the table search, whether or not a
                    // matching table was found.
                    Marshal.ReleaseComObject(filesSheet);
                }
            }

            return Files;
        }



        #endregion


    }
}
