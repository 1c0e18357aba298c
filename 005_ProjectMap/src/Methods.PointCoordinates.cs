/*
 * Queries a project map service for features whose PID matches the given PID, and turns each
 * returned point feature into a Location. Alongside that list, it appends each point's coordinates
 * to two shared MyGlobals point lists and a tilde-joined attribute string to
 * MyGlobals.PointAttList. Requests go through the shared MyGlobals.client and block until they
 * finish. Nothing here clears the global lists, so repeated calls keep adding to them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Net.Http;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ionic.Zip;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit;
using System.Drawing.Imaging;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace ProjectMap
{
    partial class Methods
    {
        /// <summary>
        /// Returns null when the status is not OK, when the body is an error object, or when no
        /// features match, so callers never get an empty list.
        /// </summary>
        public List<Location> getPointCoordinates(string PID)
        {
            // The where clause compares PID_NBR with the PID as passed. The query asks for the
            // listed attribute fields plus geometry, returned as JSON.
            string url = "http://gis.dot.state.oh.us/arcgis/rest/services/TIMS/Projects/MapServer/0/query?where=PID_NBR%3D" + PID + "&text=&objectIds=&time=&geometry=&geometryType=esriGeometryEnvelope&inSR=&spatialRel=esriSpatialRelIntersects&relationParam=&outFields=NLF_ID%2CROUTE_TYPE%2CROUTE_ID%2CCTL_BEGIN%2CCTL_END%2CPROJECT_NME%2CSTRUCTURE_FILE_NBR%2CGIS_ID&returnGeometry=true&returnTrueCurves=false&maxAllowableOffset=&geometryPrecision=&outSR=&returnIdsOnly=false&returnCountOnly=false&orderByFields=&groupByFieldsForStatistics=&outStatistics=&returnZ=false&returnM=false&gdbVersion=&returnDistinctValues=false&resultOffset=&resultRecordCount=&queryByDistance=&returnExtentsOnly=false&datumTransformation=&parameterValues=&rangeValues=&f=json";
            // Reading .Result blocks the calling thread until the response arrives.
            HttpResponseMessage response = MyGlobals.client.GetAsync(url).Result;
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var result = response.Content.ReadAsStringAsync().Result;
                // The service reports a failure as an object with an "error" member.
                if (JObject.Parse(result)["error"] == null)
                {
                    dynamic outerobject = JsonConvert.DeserializeObject(result);
                    // This one Point struct is reused for every feature. Each Add stores its
                    // current X and Y, so later iterations don't alter earlier entries.
                    Point p = new Point();
                    if (outerobject.features.Count > 0)
                    {
                        List<Location> locList = new List<Location>();
                        foreach (var item in outerobject.features)
                        {
                            // Each Location gets its own list holding a single point.
                            List<Point> pointList = new List<Point> { };
                            p.X = item.geometry.x;
                            p.Y = item.geometry.y;
                            MyGlobals.PointList.Add(p);
                            MyGlobals.PointLocPointsList.Add(p);
                            // Joins seven attributes with "~" in the order NLF_ID, ROUTE_TYPE,
                            // ROUTE_ID, CTL_BEGIN, CTL_END, PROJECT_NME, STRUCTURE_FILE_NBR.
                            // GIS_ID is left out of this string.
                            MyGlobals.PointAttList.Add(item.attributes.NLF_ID.ToString() + "~" + item.attributes.ROUTE_TYPE.ToString() + "~" + item.attributes.ROUTE_ID.ToString() + "~" + item.attributes.CTL_BEGIN.ToString() + "~" + item.attributes.CTL_END.ToString() + "~" + item.attributes.PROJECT_NME.ToString() + "~" + item.attributes.STRUCTURE_FILE_NBR.ToString());
                            pointList.Add(p);
                            // For example, NLF_ID "A" with CTL_BEGIN "2" gives the display name
                            // "A_2".
                            string pointDispName = item.attributes.NLF_ID.ToString() + "_" + item.attributes.CTL_BEGIN.ToString();
                            locList.Add(new Location { propNLFID = item.attributes.NLF_ID.ToString(), propType = "Point", propPoints = pointList, propDisplayName = pointDispName, propRouteType = item.attributes.ROUTE_TYPE.ToString(), propRouteID = item.attributes.ROUTE_ID.ToString(), propCTLBegin = item.attributes.CTL_BEGIN.ToString(), propCTLEnd = item.attributes.CTL_END.ToString(), propProjectName = item.attributes.PROJECT_NME.ToString(), propSFN = item.attributes.STRUCTURE_FILE_NBR.ToString(), propGISID = item.attributes.GIS_ID.ToString() });
                        }
                        // Holds one Location per returned feature, in the service's order.
                        return locList;
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
            else
                return null;
        }
    }
}
