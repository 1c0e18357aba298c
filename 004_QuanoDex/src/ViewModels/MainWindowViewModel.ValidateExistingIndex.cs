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

        /// <summary>
        /// Checks the open workbook for the sheets, header rows and named tables the index relies
        /// on. Returns true only when the FolderOwners and DGNInfo sheets exist, the ProjectFiles
        /// and ProjectFolders tables are found and no header is wrong. storedIndexFileValid is set
        /// to the same result on every path.
        /// </summary>
        public bool validateExistingIndex()
        {
            dynamic worksheet = null;
            try
            {
                if (GlobalVars.xlWorkBook != null)
                {
                    bool files_lr_legend_is_ok = false;
                    bool project_files_is_correct = false;
                    bool project_folders_is_correct = false;
                    bool folder_owners_sheet_links_is_correct = false;
                    bool key_values_is_correct = false;
                    bool is_key_values_format_sheet = false;
                    bool links_are_broken = false;

                    // Reset first so that a workbook with no MiscData sheet, or an empty A1 on it,
                    // leaves the flag false.
                    gotOHDOTPIDFromIndex = false;

                    // Excel collections are 1-based, so the loop runs from 1 through Count
                    // inclusive.
                    for (int ws_num = 1; ws_num <= GlobalVars.xlWorkBook.Worksheets.Count; ws_num++)
                    {
                        worksheet = GlobalVars.xlWorkBook.Worksheets[ws_num];

                        // Sheet names are compared case-sensitively here, so a sheet whose name
                        // differs only in case is not recognised.
                        if (worksheet.Name == "Files")
                        {
                            files_lr_legend_is_ok = true;

							// Each header must match exactly, including spelling such as
							// "Extention" and letter case. An empty cell counts as a mismatch.
							if (worksheet.Cells[1,1].Value != "RelativePath")
							{
								// This flag is only ever set to true, so one wrong header on
								// either sheet fails the whole index.
								links_are_broken = true;
							}

							if (worksheet.Cells[1,2].Value != "Category")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,3].Value != "Discipline")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,4].Value != "Name")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,5].Value != "Extention")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,6].Value != "Type")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,7].Value != "Desc")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,8].Value != "XML Contents")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,9].Value != "File Title")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,10].Value != "File Comments")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,11].Value != "Page Num")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,12].Value != "SubPage Num")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,13].Value != "Sheet Title")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,14].Value != "# Missing Refs")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,15].Value != "# Broken Refs")
							{
								links_are_broken = true;
							}

                            // The first table with this name is enough.
                            for (int lostbl = 1; lostbl <= worksheet.ListObjects.Count; lostbl++)
                            {
                                if (worksheet.ListObjects[lostbl].Name == "ProjectFiles")
                                {
                                    project_files_is_correct = true;
                                    break;
                                }
                            }
                        }
                        else if (worksheet.Name == "FolderOwners")
                        {
                            folder_owners_sheet_links_is_correct = true;

							if (worksheet.Cells[1,1].Value != "RootSubFolderName")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,2].Value != "OwnerFullName")
							{
								links_are_broken = true;
							}

							if (worksheet.Cells[1,3].Value != "OwnerShortName")
							{
								links_are_broken = true;
							}

                            for (int lostbl = 1; lostbl <= worksheet.ListObjects.Count; lostbl++)
                            {
                                if (worksheet.ListObjects[lostbl].Name == "ProjectFolders")
                                {
                                    project_folders_is_correct = true;
                                    break;
                                }
                            }
                        }
                        else if (worksheet.Name == "DGNInfo")
                        {
                            key_values_is_correct = true;
                        }
                        else if (worksheet.Name == "MiscData")
                        {
                            is_key_values_format_sheet = true;
                            string indexOHDOTPID = "";

                            try {
                                // An empty A1 gives a null Value, and the call on it throws. The
                                // catch treats that as no ID.
                                indexOHDOTPID = worksheet.Range("A1").Value.ToString();
                            } catch {
                                indexOHDOTPID = "";
                            }

                            if(!String.IsNullOrEmpty(indexOHDOTPID))
                            {
                                gotOHDOTPIDFromIndex = true;
                                // An existing OHDOTPIDVar is replaced only when the workbook holds
                                // a non-empty ID.
                                OHDOTPIDVar = indexOHDOTPID;
                            }
                            else
                            {
                                gotOHDOTPIDFromIndex = false;
                            }
                        }


                        try
                        {
                            if (worksheet != null)
                            {
                                // Releases this iteration's COM reference so it does not keep
                                // Excel alive. A failed release is ignored so the scan continues.
                                Marshal.ReleaseComObject(worksheet);
                            }
                        }
                        catch { }
                    }


                    bool isIndexFileLinksValid = (folder_owners_sheet_links_is_correct && project_files_is_correct && project_folders_is_correct && key_values_is_correct && !links_are_broken);

                    if (!isIndexFileLinksValid)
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
