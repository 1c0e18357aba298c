/*
 * Runs as a MicroStation add-in driven entirely by its command line: Run parses prefixed arguments
 * into a workspace name, a workset name, a method type and a list of design, cell and library
 * files, then performs the action the method type selects. CONFIGCHECK and INSTALLEDCONFIGCHECK
 * copy selected configuration variables into fixed-position text files in the temp folder.
 * RUNASSOCIATE copies the active workset's information from its dgnws file into every listed file.
 * Results reach the caller both as the integer Run returns and as report files in the temp folder,
 * each deleted before being rewritten.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.Internal;

namespace BelraVel
{
    /// <summary>
    /// The MdlTaskID in the attribute is the task name the host uses to identify this add-in.
    /// </summary>
    [AddIn(MdlTaskID = "BelraVelApp")]
    public class BelraVelApp : AddIn
    {
        ///<summary>The Addin to call by power shell to associate work set to seed design files.</summary>
        private static BelraVelApp s_BelraVelApp;

        /// <summary>
        /// Binds to the native entry point of the same name in ustation.dll using the C calling
        /// convention, and passes back its integer result unchanged.
        /// </summary>
        [DllImport("ustation.dll", EntryPoint = "mdlSystem_enterGraphics", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 mdlSystem_enterGraphics();

        /// <summary>
        /// The host creates the add-in through this private constructor and passes in the native
        /// descriptor, which is handed on to the AddIn base.
        /// </summary>
        private BelraVelApp(IntPtr mdlDesc) : base(mdlDesc)
        {
            // Keeps the instance reachable through the static field.
            s_BelraVelApp = this;
        }

        /// <summary>
        /// Returns the number of files associated when RUNASSOCIATE completes. It returns -3 when
        /// the workspace or workset argument is missing, -4 when the active workset name differs
        /// from the requested one, -5 when the dgnws file cannot be opened, and -1 on an exception
        /// outside the per-file loop. In every other case it returns 0, including when the host is
        /// not MicroStation or the method type matches none of the three actions.
        /// </summary>
        protected override int Run(string[] commandLine)
        {
            try
            {
                // When the application type is not MicroStation, everything is skipped and Run
                // falls through to return 0.
                if (this.ApplicationType == MdlApplicationType.MicroStation)
                {
                    string workSpace = "";
                    string workSet = "";
                    string methodType = "";
                    List<string> fileList = new List<string>();
                    // Each argument is tested against every prefix independently. A repeated -WK,
                    // -WW or -IMETHODTYPE overwrites the earlier value, while -IPATH and -IFILE
                    // keep appending, so a file named twice is processed twice.
                    foreach (string commandLineParam in commandLine)
                    {
                        // Prefixes are matched on the upper-cased argument, so they ignore case.
                        // The value is whatever follows the prefix after trimming; for example,
                        // -wwSite01 gives a workset of Site01.
                        if (commandLineParam.ToUpper().StartsWith("-WR"))
                        {
                            string workSpaceRoot = commandLineParam.Trim().Remove(0, 3);
                        }
                        if (commandLineParam.ToUpper().StartsWith("-WK"))
                        {
                            workSpace = commandLineParam.Trim().Remove(0, 3);
                        }
                        if (commandLineParam.ToUpper().StartsWith("-WW"))
                        {
                            workSet = commandLineParam.Trim().Remove(0, 3);
                        }
                        if (commandLineParam.ToUpper().StartsWith("-IMETHODTYPE"))
                        {
                            // The method type is upper-cased as well, so -IMethodTypeRunAssociate
                            // selects RUNASSOCIATE.
                            methodType = commandLineParam.Trim().Remove(0, 12).ToUpper();
                        }
                        if (commandLineParam.ToUpper().StartsWith("-IWPLOC"))
                        {
                            string workSpaceLocation = commandLineParam.Trim().Remove(0, 7);
                        }
                        if (commandLineParam.ToUpper().StartsWith("-IWSLOC"))
                        {
                            string worksetLocation = commandLineParam.Trim().Remove(0, 7);
                        }
                        // A folder argument is ignored unless the folder exists. When it does, its
                        // whole tree is searched and the matches for each pattern are appended in
                        // turn.
                        if ((commandLineParam.ToUpper().StartsWith("-IPATH")) && (System.IO.Directory.Exists(commandLineParam.Trim().Remove(0, 6))))
                        {
                            string filesPath = commandLineParam.Trim().Remove(0, 6);
                            fileList.AddRange(Directory.GetFiles(filesPath, "*.dgn", SearchOption.AllDirectories).ToList());
                            fileList.AddRange(Directory.GetFiles(filesPath, "*.cel", SearchOption.AllDirectories).ToList());
                            fileList.AddRange(Directory.GetFiles(filesPath, "*.dgnlib", SearchOption.AllDirectories).ToList());
                        }
                        // A single file is added only if it exists and its name ends in .dgn, .cel
                        // or .dgnlib in any case; any other file is dropped without a report line.
                        if ((commandLineParam.ToUpper().StartsWith("-IFILE")) && (System.IO.File.Exists(commandLineParam.Trim().Remove(0, 6))))
                        {
                            if ((commandLineParam.ToUpper().EndsWith(".DGN")) || (commandLineParam.ToUpper().EndsWith(".CEL")) || (commandLineParam.ToUpper().EndsWith(".DGNLIB")))
                            {
                                fileList.Add(commandLineParam.Trim().Remove(0, 6));
                            }
                        }
                    }
                    // Only the exact names CONFIGCHECK, INSTALLEDCONFIGCHECK and RUNASSOCIATE
                    // trigger an action. Any other value, including none, leaves Run to return 0
                    // without writing a report.
                    if (methodType == "CONFIGCHECK")
                    {
                        // File.Delete does not throw when the file is absent. Deleting first means
                        // a run that fails before writing leaves no report from an earlier run to
                        // be read as current.
                        System.IO.File.Delete(Path.GetTempPath() + "\\" + "CheckConfig.txt");
                        // Line positions are fixed: workspace name, workspace root, workset name,
                        // workset root. Any undefined variable gets an empty line, so a reader can
                        // pick values by line index.
                        string[] checkWorkSetConfig = new string[4];
                        if (ConfigurationManager.IsVariableDefined("_USTN_WorkSpaceName"))
                        {
                            checkWorkSetConfig[0] = ConfigurationManager.GetVariable("_USTN_WorkSpaceName");
                        }
                        else
                        {
                            checkWorkSetConfig[0] = "";
                        }
                        if (ConfigurationManager.IsVariableDefined("_USTN_WorkSpaceRoot"))
                        {
                            checkWorkSetConfig[1] = ConfigurationManager.GetVariable("_USTN_WorkSpaceRoot");
                        }
                        else
                        {
                            checkWorkSetConfig[1] = "";
                        }
                        if (ConfigurationManager.IsVariableDefined("_USTN_WorkSetName"))
                        {
                            checkWorkSetConfig[2] = ConfigurationManager.GetVariable("_USTN_WorkSetName");
                        }
                        else
                        {
                            checkWorkSetConfig[2] = "";
                        }
                        if (ConfigurationManager.IsVariableDefined("_USTN_WorkSetRoot"))
                        {
                            checkWorkSetConfig[3] = ConfigurationManager.GetVariable("_USTN_WorkSetRoot");
                        }
                        else
                        {
                            checkWorkSetConfig[3] = "";
                        }
                        System.IO.File.WriteAllLines(Path.GetTempPath() + "\\" + "CheckConfig.txt", checkWorkSetConfig);
                        return 0;
                    }
                    else if (methodType == "INSTALLEDCONFIGCHECK")
                    {
                        System.IO.File.Delete(Path.GetTempPath() + "\\" + "initConfigs.txt");
                        // Uses the same fixed-position scheme with three lines: installed
                        // configuration, custom configuration and home preferences.
                        string[] initConfigs = new string[3];
                        if (ConfigurationManager.IsVariableDefined("_USTN_INSTALLED_CONFIGURATION"))
                        {
                            initConfigs[0] = ConfigurationManager.GetVariable("_USTN_INSTALLED_CONFIGURATION");
                        }
                        else
                        {
                            initConfigs[0] = "";
                        }
                        if (ConfigurationManager.IsVariableDefined("_USTN_Custom_Configuration"))
                        {
                            initConfigs[1] = ConfigurationManager.GetVariable("_USTN_Custom_Configuration");
                        }
                        else
                        {
                            initConfigs[1] = "";
                        }
                        if (ConfigurationManager.IsVariableDefined("_USTN_HOMEPREFS"))
                        {
                            initConfigs[2] = ConfigurationManager.GetVariable("_USTN_HOMEPREFS");
                        }
                        else
                        {
                            initConfigs[2] = "";
                        }
                        System.IO.File.WriteAllLines(Path.GetTempPath() + "\\" + "initConfigs.txt", initConfigs);
                        return 0;
                    }
                    else if (methodType == "RUNASSOCIATE")
                    {
                        System.IO.File.Delete(Path.GetTempPath() + "\\" + "FilesAssociated.txt");
                        List<string> filesAssociated = new List<string>();
                        // An empty file list is not treated as an error: the report says no files
                        // were found and Run returns 0.
                        if (fileList.Count > 0)
                        {
                            // Both names must be given, but only the workset name is checked
                            // against the session below; the workspace name is used only in report
                            // lines.
                            if ((workSet != "") && (workSpace != ""))
                            {
                                // The comparison ignores case. The session must already have the
                                // requested workset active, because no code here switches
                                // worksets.
                                if (WorkSpaceManager.ActiveWorkSetName.ToUpper() == workSet.ToUpper())
                                {
                                    // The dgnws file of the active workset holds the workset
                                    // information that is later copied into each listed file.
                                    string workSetDgnwsPath = ConfigurationManager.GetVariable("_USTN_WORKSETDGNWS");
                                    WorkSpaceManager.ActiveWorkSet = WorkSpaceManager.ActiveWorkSet;
                                    string activeWorkSpaceName = WorkSpaceManager.ActiveWorkSet.WorkSpaceName;
                                    StatusInt openStatus;
                                    DgnWorkSetInfo currentWorkSetInfo;
                                    //open the dgnws file for the active workset.
                                    DgnFile workSetFile = DgnFile.Create(DgnDocument.CreateForLocalFile(workSetDgnwsPath), DgnFileOpenMode.ReadOnly).DgnFile;
                                    // LoadDgnFile reports failure through openStatus rather than
                                    // by throwing, so the status must be checked before the file
                                    // is used.
                                    workSetFile.LoadDgnFile(out openStatus);
                                    if (openStatus == StatusInt.Success)
                                    {
                                        //get the workset info from it
                                        currentWorkSetInfo = DgnWorkSetInfo.ExtractFromDgnFile(workSetFile);
                                        //Close the dgnws file
                                        workSetFile.Release();

                                        // Counts only files whose changes were saved, and this
                                        // count becomes Run's return value.
                                        int workSetAssociatedCount = 0;
                                        //Save the Work set info to each seed file
                                        foreach (string fileToUpdate in fileList)
                                        {
                                            // Each file has its own try block, so one file's
                                            // exception is logged and the loop moves on to the
                                            // next file.
                                            try
                                            {
                                                // The file is opened read-write because the workset
                                                // information is written back into it.
                                                DgnFile designFile = DgnFile.Create(DgnDocument.CreateForLocalFile(fileToUpdate), DgnFileOpenMode.ReadWrite).DgnFile;
                                                designFile.LoadDgnFile(out openStatus);
                                                if (openStatus == StatusInt.Success)
                                                {
                                                    //write the workset info into the file
                                                    currentWorkSetInfo.Write(designFile);
                                                    // ProcessChanges with SaveDesignFile writes the
                                                    // change to disk, and only on success is the file
                                                    // counted and reported as associated.
                                                    if (designFile.ProcessChanges(DgnSaveReason.SaveDesignFile) == StatusInt.Success)
                                                    {
                                                        designFile.Release();
                                                        workSetAssociatedCount++;
                                                        filesAssociated.Add("Associated " + workSpace + "-" + workSet + " to " + fileToUpdate);
                                                    }
                                                    else
                                                    {
                                                        filesAssociated.Add("Failed to Save " + fileToUpdate + ", File not Associated with " + workSpace + "/" + workSet);
                                                        designFile.Release();
                                                    }
                                                }
                                                else
                                                {
                                                    filesAssociated.Add("Failed to Open " + fileToUpdate + ", File not Associated with " + workSpace + "/" + workSet);
                                                    designFile.Release();
                                                }
                                            }
                                            catch (Exception err)
                                            {
                                                filesAssociated.Add("Failed to Associate " + workSpace + " / " + workSet + " to " + fileToUpdate + ", Unforeseen Error: " + err.Message.ToString());
                                            }
                                        }

                                        // The report has one line per listed file, in list order,
                                        // with success and failure lines mixed.
                                        File.WriteAllLines(Path.GetTempPath() + "\\" + "FilesAssociated.txt", filesAssociated);

                                        return workSetAssociatedCount;
                                    }
                                    else
                                    {
                                        workSetFile.Release();
                                        filesAssociated.Add("Failed to Associate seed files with " + workSpace + " / " + workSet + ", Unable to open workset dgnws file");
                                        File.WriteAllLines(Path.GetTempPath() + "\\" + "FilesAssociated.txt", filesAssociated);
                                        return -5;
                                    }
                                }
                                else
                                {
                                    // This branch is reached when the session's active workset is
                                    // not the one named by -WW.
                                    filesAssociated.Add("Failed to Associate seed files with " + workSpace + " / " + workSet + ", Unable to find correct configuration");
                                    File.WriteAllLines(Path.GetTempPath() + "\\" + "FilesAssociated.txt", filesAssociated);
                                    return -4;
                                }
                            }
                            else
                            {
                                filesAssociated.Add("Failed to Associate seed files with " + workSpace + " / " + workSet + ", Unable to find correct WorkSpace/Workset");
                                File.WriteAllLines(Path.GetTempPath() + "\\" + "FilesAssociated.txt", filesAssociated);
                                return -3;
                            }

                        }
                        else
                        {
                            filesAssociated.Add("Failed to Associate seed files with " + workSpace + " / " + workSet + ", No Files found to update!");
                            File.WriteAllLines(Path.GetTempPath() + "\\" + "FilesAssociated.txt", filesAssociated);
                            return 0;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Any other failure, such as an undefined dgnws variable, returns -1 rather than the
                // 0 of a run with nothing to do, and is logged when the log can be written.
                try
                {
                    // The failure is always written to FilesAssociated.txt, whatever the method
                    // type, so a failed configuration check is reported there too.
                    File.WriteAllLines(Path.GetTempPath() + "\\" + "FilesAssociated.txt", new[] { "Failed to Associate seed files, Unforeseen Error: " + err.Message });
                }
                catch { }
                return -1;
            }
            return 0;
        }
    }
}
