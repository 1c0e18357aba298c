/*
 * Derives a project ID from the selected folder's name, looks up that project's locale and name
 * through an ArcGIS REST query on two map service layers, and logs out of the datasource while
 * clearing connection and folder state. setPID writes PID and updateProjectInfo reads it, so
 * setPID must run first for the lookup to match the current folder. getTIMSPIDProp is the shared
 * lookup for each property, and it returns null for any non-result. Logout resets the same global
 * and view-model fields on success, on failure and on exception, differing only in the message and
 * color it logs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Net.Http;
using Newtonsoft.Json;
using System.Windows.Input;
using System.Windows.Media;
using System.Net;

using QuanoDex.Globals;
using QuanoDex.Models;

using static ODOTPWWrappers.PWWrappers;

namespace QuanoDex.ViewModels
{
    public partial class MainWindowViewModel : INotifyPropertyChanged, IDataErrorInfo
    {
        //Helper Methods
        public string? getTIMSPIDProp(int PID, string PropertyName)
        {
            try
            {
                // Query layer 1 first, filtering on PID_NBR equal to the PID (%3D is an encoded
                // '=') and asking only for the named field, in JSON.
                string PIDPropFetchQuery = @"http://gis.example/arcgis/rest/services/TIMS/Projects/MapServer/1/query?where=PID_NBR%3D" + PID.ToString() + "&text=&objectIds=&time=&geometry=&geometryType=esriGeometryEnvelope&inSR=&spatialRel=esriSpatialRelIntersects&relationParam=&outFields=" + PropertyName + "&returnGeometry=true&returnTrueCurves=false&maxAllowableOffset=&geometryPrecision=&outSR=&returnIdsOnly=false&returnCountOnly=false&orderByFields=&groupByFieldsForStatistics=&outStatistics=&returnZ=false&returnM=false&gdbVersion=&returnDistinctValues=false&resultOffset=&resultRecordCount=&queryByDistance=&returnExtentsOnly=false&datumTransformation=&parameterValues=&rangeValues=&f=json";
                // .Result blocks the calling thread until the response arrives; a network
                // exception lands in the catch and yields null.
                var response = GlobalVars.client.GetAsync(PIDPropFetchQuery).Result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = response.Content.ReadAsStringAsync().Result;
                    dynamic? jsonResult = JsonConvert.DeserializeObject(result);
                    // An empty features array means layer 1 has no record for this PID, so control
                    // falls through to the layer 0 query.
                    if ((jsonResult != null) && (jsonResult.features.Count > 0))
                    {
                        // Only the first matching feature's attribute is returned, even if several
                        // features match.
                        return jsonResult.features[0].attributes[PropertyName];
                    }
                }

                // Same query against layer 0, reached when layer 1 returned a non-OK status or no
                // features.
                PIDPropFetchQuery = @"http://gis.example/arcgis/rest/services/TIMS/Projects/MapServer/0/query?where=PID_NBR%3D" + PID.ToString() + "&text=&objectIds=&time=&geometry=&geometryType=esriGeometryEnvelope&inSR=&spatialRel=esriSpatialRelIntersects&relationParam=&outFields=" + PropertyName + "&returnGeometry=true&returnTrueCurves=false&maxAllowableOffset=&geometryPrecision=&outSR=&returnIdsOnly=false&returnCountOnly=false&orderByFields=&groupByFieldsForStatistics=&outStatistics=&returnZ=false&returnM=false&gdbVersion=&returnDistinctValues=false&resultOffset=&resultRecordCount=&queryByDistance=&returnExtentsOnly=false&datumTransformation=&parameterValues=&rangeValues=&f=json";
                response = GlobalVars.client.GetAsync(PIDPropFetchQuery).Result;
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var result = response.Content.ReadAsStringAsync().Result;
                    dynamic? jsonResult = JsonConvert.DeserializeObject(result);
                    // No features here means the PID was found in neither layer.
                    if (jsonResult.features.Count > 0)
                    {
                        return jsonResult.features[0].attributes[PropertyName];
                    }
                }
                // Null tells callers nothing was found; updateProjectInfo swaps in placeholder
                // text.
                return null;
            }
            catch
            {
                return null;
            }
        }

        public void setPID()
        {
            try
            {
                // An empty folder gives PID "-1"; a null folder throws in TrimEnd and the catch
                // also sets "-1".
                if (selectedPIDFolder != "")
                {
                    List<int> folderNameIntPArts = new List<int>();

                    // Trim trailing slash if any
                    string cleanPath = selectedPIDFolder.TrimEnd('\\');
                    
                    // Get just the folder name (last segment after last backslash)
                    string folderName = Path.GetFileName(cleanPath);

                    // Split by - and remove spaces
                    string[] parts = folderName.Split('-', '_', ' ');
                    
                    // Each part keeps only its digits, e.g. "C:\Proj\D01-FRA-12345 Widening"
                    // splits into "D01", "FRA", "12345", "Widening", which become "01", "",
                    // "12345", "", and parse to 1 and 12345.
                    foreach (var pN in parts)
                    {
                        // Remove potential spaces around and then remove non-digit
                        string element = new string(pN.Where(char.IsDigit).ToArray());
                        // TryParse rejects empty strings and digit runs too large for an int, so
                        // those parts are skipped.
                        if (int.TryParse(element, out int v))
                        {
                            folderNameIntPArts.Add(v);
                        }
                    }
                    if(folderNameIntPArts.Count > 0)
                    {
                        // First pass takes the first number with five or more digits, in
                        // folder-name order; 12345 wins in the example above.
                        foreach(int d in folderNameIntPArts)
                        {
                            if(d.ToString().Length > 4)
                            {
                                PID = d.ToString();
                                return;
                            }
                        }
                        // Second pass settles for four digits, since longer ones were already
                        // taken. Leading zeros are lost in parsing, so "0123" becomes 123 and is
                        // rejected.
                        foreach (int d in folderNameIntPArts)
                        {
                            if (d.ToString().Length > 3)
                            {
                                PID = d.ToString();
                                return;
                            }
                        }
                        // Only numbers of three digits or fewer were found, so no usable PID.
                        PID = "-1";
                    }
                    else
                    {
                        PID = "-1";
                    }
                }
                else
                {
                    PID = "-1";
                }
            }
            catch
            {
                PID = "-1";
            }
        }

        public void updateProjectInfo()
        {
            try
            {
                // An empty PID leaves cty and ProjectName unchanged. "-1" still parses, so a query
                // is sent and normally finds nothing, giving the placeholders.
                if(PID != "")
                {
                    if (int.TryParse(PID, out int v))
                    {
                        // Each property is its own lookup, so one update makes up to four blocking
                        // HTTP requests.
                        string? cty = getTIMSPIDProp(v, "LOCALE_SHORT_NME");
                        if (cty == null)
                        {
                            this.cty = "CTY";
                        }
                        else
                        {
                            this.cty = cty;
                        }

                        string? pName = getTIMSPIDProp(v, "PROJECT_NME");
                        if (pName == null)
                        {
                            ProjectName = "Not Found!";
                        }
                        else
                        {
                            ProjectName = pName;
                        }
                    }
                    else
                    {
                        this.cty = "CTY";
                        ProjectName = "Not Found!";
                    }
                }
            }
            catch (Exception ex)
            {
                this.cty = "CTY";
                ProjectName = "Not Found!";
                // Skips adding the warning when the newest log entry is already this warning, so
                // repeated failures don't flood the log.
                if(log.Last().message.StartsWith("Unforeseen error while obtaining Project Info from TIMS,"))
                {

                }
                else
                {
                    log.Add(new Logger() { Type = LogTypes.Warning, message = $"Unforeseen error while obtaining Project Info from TIMS, \n" + ex.Message.ToString(), BrushColor = Brushes.Orange });
                }
            }
        }

        //Logout of DS
        public ICommand LogoutPWDSCommand { get; private set; }
        /// <summary>
        /// Always true, so the logout command is never disabled.
        /// </summary>
        public bool canLogoutPWDSCommand => true;
        public void LogoutPWDSCommandMethod()
        {
            try
            {
                // Logs out the session held in the global handle; a false return means the API
                // reported failure.
                if (aaApi_LogoutByHandle(GlobalVars.PWDSHandle))
                {
                    GlobalVars.isPWLogedIn = false;
                    // new nint() is zero, clearing the stored handle.
                    GlobalVars.PWDSHandle = new nint();
                    GlobalVars.PWDSName = "";
                    GlobalVars.PWDSDisplayName = "";

                    PWDSLoggedIn = false;
                    DatasourceDisplay = "";
                    // Only a selection with a positive datasource ID is cleared; a selection with
                    // ID 0 or less is kept after logout.
                    if (selectedPIDFolderPWID > 0)
                    {
                        selectedPIDFolder = "";
                        selectedPIDFolderPWID = -1;
                    }
                    RootSubFolders.Clear();
                    resultText = "Logged out of Datasource";
                    resultBrushColor = Brushes.White;
                    log.Add(new Logger() { Type = LogTypes.Message, message = resultText, BrushColor = Brushes.White });
                }
                else
                {
                    // Local state is cleared even when the API logout fails, so the UI treats the
                    // session as ended either way.
                    GlobalVars.isPWLogedIn = false;
                    GlobalVars.PWDSHandle = new nint();
                    GlobalVars.PWDSName = "";
                    GlobalVars.PWDSDisplayName = "";

                    PWDSLoggedIn = false;
                    DatasourceDisplay = "";
                    if (selectedPIDFolderPWID > 0)
                    {
                        selectedPIDFolder = "";
                        selectedPIDFolderPWID = -1;
                    }
                    RootSubFolders.Clear();
                    // Message and detail come from the API's last-error calls and are joined with
                    // "; " for the log.
                    string error = aaApi_GetLastErrorMessage() + "; " + aaApi_GetLastErrorDetail();
                    resultText = "Failed to Logout of DataSource \n " + error;
                    resultBrushColor = Brushes.Red;


                    log.Add(new Logger() { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
                }
            }
            catch (Exception ex)
            {
                //lets not worry too much if this logout fails let below clear everything out and restart
                GlobalVars.isPWLogedIn = false;
                GlobalVars.PWDSHandle = new nint();
                GlobalVars.PWDSName = "";
                GlobalVars.PWDSDisplayName = "";

                PWDSLoggedIn = false;
                DatasourceDisplay = "";
                RootSubFolders.Clear();
                if (selectedPIDFolderPWID > 0)
                {
                    selectedPIDFolder = "";
                    selectedPIDFolderPWID = -1;
                }
                // Same reset as the other branches, but the exception text is logged instead of an
                // API error.
                resultText = "Unforeseen error occurred while logged out of DS\n" + ex.Message.ToString();
                resultBrushColor = Brushes.Red;


                log.Add(new Logger() { Type = LogTypes.Error, message = resultText, BrushColor = Brushes.Red });
            }
        }

        //SELECT PID FOLDER / INDEX
        public ICommand SelectPIDFolderCommand { get; private set; }
        /// <summary>
        /// Always true, so folder selection is never disabled.
        /// </summary>
        public bool canSelectPIDFolderCommand => true;
    }
}
