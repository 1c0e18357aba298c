/*
 * Checks whether the workbook in GlobalVars.xlWorkBook has the layout of a project index: certain
 * sheets, exact header text in row one, and named tables. The single method walks every worksheet
 * once through Excel COM late binding, records what it finds in local flags, and combines them
 * into one verdict. Along the way it reads a project identifier from the MiscData sheet into the
 * view model. The verdict is both returned and cached in storedIndexFileValid, and each worksheet
 * COM object is released once it has been checked.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using QuanoDex.Globals;

namespace QuanoDex.ViewModels
{
	public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
	{
		#region "Functions"

        public bool validateExistingIndex()
        {
            // Declared outside the try so the catch below can release whichever sheet was being
            // examined when an exception was thrown.
            dynamic worksheet = null;
            try
            {
                if (GlobalVars.xlWorkBook != null)
                {
                    bool files_sheet_is_found = false;
                    bool project_files_is_correct = false;
                    bool project_folders_is_correct = false;
                    bool folder_owners_sheet_is_found = false;
                    bool dgn_info_sheet_is_found = false;
                    bool misc_data_sheet_is_found = false;
                    // One flag is shared by the Files and FolderOwners header checks; any mismatch
                    // in either sheet sets it, and nothing clears it again.
                    bool a_header_is_wrong = false;

                    // Reset before the scan so a workbook without a MiscData sheet leaves this
                    // false rather than carrying over an earlier result.
                    gotOHDOTPIDFromIndex = false;

                    // Excel collections are 1-based, so the loop runs from 1 to Count inclusive.
                    for (int ws_num = 1; ws_num <= GlobalVars.xlWorkBook.Worksheets.Count; ws_num++)
                    {
                        worksheet = GlobalVars.xlWorkBook.Worksheets[ws_num];

                        if (worksheet.Name == "Files")
                        {
                            files_sheet_is_found = true;

							// Each header must equal the expected text exactly, so any other
							// value, including a different spelling or case, marks the index
							// wrong. All fifteen checks run even after one has failed.
							if (worksheet.Cells[1,1].Value != "RelativePath")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,2].Value != "Category")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,3].Value != "Discipline")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,4].Value != "Name")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,5].Value != "Extention")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,6].Value != "Type")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,7].Value != "Desc")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,8].Value != "XML Contents")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,9].Value != "File Title")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,10].Value != "File Comments")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,11].Value != "Page Num")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,12].Value != "SubPage Num")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,13].Value != "Sheet Title")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,14].Value != "# Missing Refs")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,15].Value != "# Broken Refs")
							{
								a_header_is_wrong = true;
							}

                            // files_sheet_is_found is not part of the verdict, but the
                            // ProjectFiles table is only looked for on this sheet, so requiring
                            // the table also requires the sheet.
                            for (int table_num = 1; table_num <= worksheet.ListObjects.Count; table_num++)
                            {
                                if (worksheet.ListObjects[table_num].Name == "ProjectFiles")
                                {
                                    project_files_is_correct = true;
                                    break;
                                }
                            }
                        }
                        else if (worksheet.Name == "FolderOwners")
                        {
                            folder_owners_sheet_is_found = true;

							if (worksheet.Cells[1,1].Value != "RootSubFolderName")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,2].Value != "OwnerFullName")
							{
								a_header_is_wrong = true;
							}

							if (worksheet.Cells[1,3].Value != "OwnerShortName")
							{
								a_header_is_wrong = true;
							}

                            // The same table lookup as for Files, here for the ProjectFolders
                            // table on the FolderOwners sheet.
                            for (int table_num = 1; table_num <= worksheet.ListObjects.Count; table_num++)
                            {
                                if (worksheet.ListObjects[table_num].Name == "ProjectFolders")
                                {
                                    project_folders_is_correct = true;
                                    break;
                                }
                            }
                        }
                        else if (worksheet.Name == "DGNInfo")
                        {
                            // For this sheet only its presence is checked, not its headers or
                            // tables.
                            dgn_info_sheet_is_found = true;
                        }
                        else if (worksheet.Name == "MiscData")
                        {
                            misc_data_sheet_is_found = true;
                            string indexOHDOTPID = "";

                            // An empty A1 yields a null Value, and calling ToString on it throws,
                            // so the catch turns that case into an empty identifier.
                            try {
                                indexOHDOTPID = worksheet.Range("A1").Value.ToString();
                            } catch {
                                indexOHDOTPID = "";
                            }

                            if(!String.IsNullOrEmpty(indexOHDOTPID))
                            {
                                gotOHDOTPIDFromIndex = true;
                                OHDOTPIDVar = indexOHDOTPID;
                            }
                            else
                            {
                                // When A1 is empty, OHDOTPIDVar keeps whatever value it already
                                // had; only the flag records that the index supplied none.
                                gotOHDOTPIDFromIndex = false;
                            }
                        }


                        try
                        {
                            // Each sheet is released inside the loop, right after its checks, so
                            // COM references do not build up across iterations.
                            if (worksheet != null)
                            {
                                Marshal.ReleaseComObject(worksheet);
                            }
                        }
                        catch { }
                    }


                    // For example, a workbook with Files, FolderOwners and both tables and correct
                    // headers, but no DGNInfo sheet, evaluates to false. MiscData is not part of
                    // this condition.
                    bool isIndexFileValid = (folder_owners_sheet_is_found && project_files_is_correct && project_folders_is_correct && dgn_info_sheet_is_found && !a_header_is_wrong);

                    if (!isIndexFileValid)
                    {
                        storedIndexFileValid = false;
                        return false;
                    }
                    else
                    {
                        storedIndexFileValid = true;
                        return true;
                    }
                }
                else
                {
                    // With no workbook open, the index is marked invalid without any call into
                    // Excel.
                    storedIndexFileValid = false;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the COM calls or dynamic lookups marks the index invalid
                // instead of propagating. The sheet being checked is released here too.
                try { if (worksheet != null) Marshal.ReleaseComObject(worksheet); } catch { }
                storedIndexFileValid = false;
                return false;
            }
        }

		#endregion
	}
}
