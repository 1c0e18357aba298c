using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ProjectMap
{
    partial class Methods
    {
        /// <summary>
        /// Looks up every linear feature whose PID_NBR equals PID and returns one Location per
        /// feature. It returns null when the HTTP status is not OK, when the body holds an "error"
        /// member, or when no features come back, so callers must check for null, not for an empty
        /// list.
        /// </summary>
        public List<Location> getLinearCoordinates(string PID)
        {
            // PID is URL-escaped, and a null PID becomes an empty string, so the filter reads
            // PID_NBR= with no value. outFields asks only for the attributes read below, and
            // returnGeometry=true with f=json makes each feature carry its polyline paths.
            string URLString = "http://gis.dot.state.oh.us/arcgis/rest/services/TIMS/Projects/MapServer/1/query?where=PID_NBR%3D"+Uri.EscapeDataString(PID ?? string.Empty)+ "&text=&objectIds=&time=&geometry=&geometryType=esriGeometryEnvelope&inSR=&spatialRel=esriSpatialRelIntersects&relationParam=&outFields=NLF_ID%2CROUTE_TYPE%2CROUTE_ID%2CCTL_BEGIN%2CCTL_END%2CPROJECT_NME%2CSTRUCTURE_FILE_NBR%2CGIS_ID&returnGeometry=true&returnTrueCurves=false&maxAllowableOffset=&geometryPrecision=&outSR=&returnIdsOnly=false&returnCountOnly=false&orderByFields=&groupByFieldsForStatistics=&outStatistics=&returnZ=false&returnM=false&gdbVersion=&returnDistinctValues=false&resultOffset=&resultRecordCount=&queryByDistance=&returnExtentsOnly=false&datumTransformation=&parameterValues=&rangeValues=&f=json";
            // .Result blocks the calling thread until the shared client's request completes.
            HttpResponseMessage response = MyGlobals.client.GetAsync(URLString).Result;
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string responseresult = response.Content.ReadAsStringAsync().Result;
                // A service error object returns null.
                if (JObject.Parse(responseresult)["error"] == null)
                {
                    // The same text is parsed again as a dynamic object, so features, attributes
                    // and geometry can be reached by member name.
                    dynamic outerobject = JsonConvert.DeserializeObject(responseresult);
                    if (outerobject.features.Count > 0)
                    {
                        List<Location> TotalList = new List<Location>();
                        foreach (var entry in outerobject.features)
                        {
                            List<Point> AttributePointsList = new List<Point>();
                            // Appends a tilde-joined record of seven attributes to a shared list
                            // that this method never clears, so repeated calls keep adding to it;
                            // GIS_ID is not part of this record.
                            MyGlobals.LinearAttList.Add(entry.attributes.NLF_ID.ToString() + "~" + entry.attributes.ROUTE_TYPE.ToString() + "~" + entry.attributes.ROUTE_ID.ToString() + "~" + entry.attributes.CTL_BEGIN.ToString() + "~" + entry.attributes.CTL_END.ToString() + "~" + entry.attributes.PROJECT_NME.ToString() + "~" + entry.attributes.STRUCTURE_FILE_NBR.ToString());
                            foreach (var path in entry.geometry.paths) 
                            {
                                // A feature can hold several paths, and each path gets its own new
                                // inner list; the write below always goes to the last inner list,
                                // which is the one just added here.
                                MyGlobals.LinearLocPointsList.Add(new List<Point>());
                                foreach (var PointsObject in path)
                                {
                                    var newPoint = new Point();
                                    // Each point arrives as a two-element array, with element 0
                                    // taken as X and element 1 as Y.
                                    newPoint.X = PointsObject[0];
                                    newPoint.Y = PointsObject[1];
                                    // Each point is stored three times: in the flat PointList, in
                                    // the current path's list, and in AttributePointsList, which
                                    // merges all of this feature's paths into one sequence.
                                    MyGlobals.PointList.Add(newPoint);
                                    MyGlobals.LinearLocPointsList[MyGlobals.LinearLocPointsList.Count-1].Add(newPoint);
                                    AttributePointsList.Add(newPoint);
                                }
                            }
                            // For example, NLF_ID "A" with CTL_BEGIN 1.2 and CTL_END 3.4 gives the
                            // display name "A_1.2-3.4".
                            string displayName = entry.attributes.NLF_ID.ToString() + "_" + entry.attributes.CTL_BEGIN.ToString() + "-" + entry.attributes.CTL_END.ToString();
                            TotalList.Add(new Location
                            {
                                propNLFID = entry.attributes.NLF_ID.ToString(),
                                propRouteType = entry.attributes.ROUTE_TYPE.ToString(),
                                propRouteID = entry.attributes.ROUTE_ID.ToString(),
                                propCTLBegin = entry.attributes.CTL_BEGIN.ToString(),
                                propCTLEnd = entry.attributes.CTL_END.ToString(),
                                propProjectName = entry.attributes.PROJECT_NME.ToString(),
                                propSFN = entry.attributes.STRUCTURE_FILE_NBR.ToString(),
                                propType = "Linear",
                                propPoints = AttributePointsList,
                                propDisplayName = displayName,
                                propGISID = entry.attributes.GIS_ID.ToString()
                            });
                        }
                        // By this point the shared MyGlobals lists already hold entries for every
                        // feature in the response, in addition to anything left there by earlier
                        // calls.
                        return TotalList;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
            
        }
    }
}
