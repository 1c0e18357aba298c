/*
 * Fetches map images and project geometry from remote map services and packages the geometry as a
 * KMZ file in MyGlobals.TempFolder. getBasemap and getProjectMap each download a PNG for a given
 * bounding box and pixel size and keep it in MyGlobals as a byte array plus a MemoryStream over
 * it; the project image is filtered by MyGlobals.selGISIDs. getKMZ downloads the point and linear
 * KMZ archives of a PID, depending on which of MyGlobals.PointAttList and LinearAttList have
 * items. It extracts them, merges and renames their doc.kml, and repacks the result as PID.kmz.
 * The two attribute methods fill MyGlobals field-name lists and report success as a bool, and
 * every network call blocks on the shared MyGlobals.client.
 */
using System;
using System.Windows;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using System.Xml.Schema;
using System.Windows.Markup;
using Ionic.Zip;

namespace ProjectMap
{
    partial class Methods
    {        
        /// <summary>
        /// Downloads an opaque PNG of the street basemap for the box and size given. SizeW and
        /// SizeH are joined with an encoded comma, so 800 and 600 are sent as "800%2C600".
        /// </summary>
        public void getBasemap(string boundary, string DPI, string SizeW, string SizeH)
        {
            //Get Tile Map Layers from server
            string uri = "http://server.arcgisonline.com/arcgis/rest/services/World_Street_Map/MapServer/export?" +
                         "bbox=" + boundary + "&bboxSR=&layers=&layerDefs=&size=" + SizeW + "%2C" + SizeH + "&imageSR=&format=png&transparent=false&dpi=" + DPI + "&time=&layerTimeOptions=&dynamicLayers=&gdbVersion=&mapScale=&f=image";
            // The download finishes before the old stream is touched, so if it throws, the
            // previous basemap bytes and stream are left in place.
            MyGlobals.basemapbytes = MyGlobals.client.GetByteArrayAsync(uri).Result;
            try {
                // On the first call basemapMS may not exist yet. Closing it then throws, and the
                // catch swallows that so a new stream can still be made.
                MyGlobals.basemapMS.Close();
            } catch (Exception) { }

            // The stream wraps the same array held in basemapbytes, so both globals describe one
            // image until the next call replaces them.
            MyGlobals.basemapMS = new MemoryStream(MyGlobals.basemapbytes);
        }

        /// <summary>
        /// Works like getBasemap but asks for a transparent PNG of the project layers.
        /// MyGlobals.selGISIDs must be set before the call, because it is spliced into the encoded
        /// dynamicLayers parameter twice, once for each layer entry.
        /// </summary>
        public void getProjectMap(string PID, string DPI, string boundary, string SizeW, string SizeH)
        {
            //Get Tile Map Layers from server
            string uri = "http://gis.dot.state.oh.us/arcgis/rest/services/TIMS/Projects/MapServer/export?" +
                         "bbox=" + boundary + "&bboxSR=&layers=&layerDefs=&size=" + SizeW + "%2C" + SizeH + "&imageSR=&format=png&transparent=true&dpi=" + DPI + "&time=&layerTimeOptions=&dynamicLayers=%5B%0D%0A%7B%0D%0A++++%22id%22%3A+1%2C%0D%0A++++%22source%22%3A%0D%0A++++%7B%0D%0A++++++%22type%22%3A+%22mapLayer%22%2C%0D%0A++++++%22mapLayerId%22%3A+1%0D%0A++++%7D%2C%0D%0A++++%22drawingInfo%22%3A%0D%0A++++%7B%0D%0A" + 
                         "++%22showLabels%22%3A+false%0D%0A++++%7D%2C%0D%0A++++%22definitionExpression%22%3A%22" + MyGlobals.selGISIDs + "%22%0D%0A++%7D%2C%0D%0A%7B%0D%0A++++%22id%22%3A+0%2C%0D%0A++++%22source%22%3A%0D%0A++++%7B%0D%0A++++++%22type%22%3A+%22mapLayer%22%2C%0D%0A++++++%22mapLayerId%22%3A+0%0D%0A++++%7D%2C%0D%0A++++%22drawingInfo%22%3A%0D%0A++++%7B%0D%0A" +
                         "++%22showLabels%22%3A+false%0D%0A++++%7D%2C%0D%0A++++%22definitionExpression%22%3A%22" + MyGlobals.selGISIDs + "%22%0D%0A++%7D%0D%0A%5D&gdbVersion=&mapScale=&rotation=&datumTransformations=&layerParameterValues=&mapRangeValues=&layerRangeValues=&f=image";
            MyGlobals.projectbytes = MyGlobals.client.GetByteArrayAsync(uri).Result;
            try
            {
                // As in getBasemap, an exception from closing a missing or earlier stream is
                // ignored.
                MyGlobals.projectmapMS.Close();
            }
            catch (Exception) { }

            MyGlobals.projectmapMS = new MemoryStream(MyGlobals.projectbytes);
        }

        /// <summary>
        /// Needs at least one of PointAttList and LinearAttList to have items. The archive built
        /// from them ends up as TempFolder\PID.kmz, and every other file it creates is removed
        /// again at the end.
        /// </summary>
        public void getKMZ(string PID)
        {
            string pointDir = Path.Combine(MyGlobals.TempFolder, "point"), linearDir = Path.Combine(MyGlobals.TempFolder, "linear");
            string pointZip = Path.Combine(pointDir, "point.zip"), linearZip = Path.Combine(linearDir, "linear.zip");
            string docKml = Path.Combine(MyGlobals.TempFolder, "doc.kml"), kmzFile = Path.Combine(MyGlobals.TempFolder, PID + ".kmz");
            // The folder-renaming step below writes kmzPointFolderName and kmzLineFolderName, so
            // defaults are filled in first when they are unset.
            setKMZDefaults();
            // CreateDirectory does nothing when the folder already exists. WriteAllBytes needs
            // these folders before it can save the downloads into them.
            Directory.CreateDirectory(pointDir);
            Directory.CreateDirectory(linearDir);

            byte[] bytes;
            // Layer 1 is the linear layer. It is queried by PID_NBR, and the service is asked to
            // answer in KMZ format, which is a zip archive holding doc.kml.
            string uri = "http://gis.dot.state.oh.us/arcgis/rest/services/TIMS/Projects/MapServer/1/query?" +
                          "where=PID_NBR%3D" + PID + "&text=&objectIds=&time=&geometry=&geometryType=esriGeometryEnvelope&inSR=&spatialRel=esriSpatialRelIntersects&relationParam=&outFields=NLF_ID%2CROUTE_TYPE%2CROUTE_ID%2CCTL_BEGIN%2CCTL_END%2CPROJECT_NME%2CSTRUCTURE_FILE_NBR&returnGeometry=true&returnTrueCurves=false&maxAllowableOffset=&geometryPrecision=&outSR=&returnIdsOnly=false&returnCountOnly=false&orderByFields=&groupByFieldsForStatistics=&outStatistics=&returnZ=false&returnM=false&gdbVersion=&returnDistinctValues=false&resultOffset=&resultRecordCount=&queryByDistance=&returnExtentsOnly=false&datumTransformation=&parameterValues=&rangeValues=&f=kmz";
            Shell32.Shell shl;
            Shell32.Folder pointShellFolder, linearShellFolder;
           
            // Linear data is fetched only when linear attributes are listed. Every later branch
            // tests the same counts, so the files it reads exist exactly when they were
            // downloaded.
            if (MyGlobals.LinearAttList.Count > 0)
            {
                bytes = MyGlobals.client.GetByteArrayAsync(uri).Result;
                System.IO.File.WriteAllBytes(linearZip, bytes);
            }

            // The same query as above against layer 0, which holds the points.
            uri = "http://gis.dot.state.oh.us/arcgis/rest/services/TIMS/Projects/MapServer/0/query?" +
                  "where=PID_NBR%3D" + PID + "&text=&objectIds=&time=&geometry=&geometryType=esriGeometryEnvelope&inSR=&spatialRel=esriSpatialRelIntersects&relationParam=&outFields=NLF_ID%2CROUTE_TYPE%2CROUTE_ID%2CCTL_BEGIN%2CCTL_END%2CPROJECT_NME%2CSTRUCTURE_FILE_NBR&returnGeometry=true&returnTrueCurves=false&maxAllowableOffset=&geometryPrecision=&outSR=&returnIdsOnly=false&returnCountOnly=false&orderByFields=&groupByFieldsForStatistics=&outStatistics=&returnZ=false&returnM=false&gdbVersion=&returnDistinctValues=false&resultOffset=&resultRecordCount=&queryByDistance=&returnExtentsOnly=false&datumTransformation=&parameterValues=&rangeValues=&f=kmz";
            if (MyGlobals.PointAttList.Count() > 0)
            {
                bytes = MyGlobals.client.GetByteArrayAsync(uri).Result;
                System.IO.File.WriteAllBytes(pointZip, bytes);
            }

            // The Windows shell treats a zip path as a folder, which is how the archives are
            // unpacked here without a zip library.
            shl = new Shell32.Shell();
            pointShellFolder = shl.NameSpace(pointDir);
            linearShellFolder = shl.NameSpace(linearDir);

            if (MyGlobals.PointAttList.Count > 0)
            {
                Shell32.Folder SrcFlder = shl.NameSpace(pointZip);
                Shell32.FolderItems items = SrcFlder.Items();
                foreach (Shell32.FolderItem item in items)
                {
                    // Option 20 combines 4, which hides the progress dialog, and 16, which answers
                    // yes to every prompt. Items from the archive are copied into pointDir.
                    pointShellFolder.CopyHere(item, 20);
                }
            }
            if (MyGlobals.LinearAttList.Count() > 0)
            {
                Shell32.Folder SrcFlder = shl.NameSpace(linearZip);
                Shell32.FolderItems items = SrcFlder.Items();
                foreach (Shell32.FolderItem item in items)
                {
                    linearShellFolder.CopyHere(item, 20);
                }
            }
            // With both kinds present, the linear document's content is grafted into the point
            // document. Other files in linear.zip do not reach the final archive, because only
            // point.zip is repacked.
            if (MyGlobals.PointAttList.Count > 0 && MyGlobals.LinearAttList.Count > 0)
            {
                // Now we combine the 2 kml files. One into the other.
                XmlDocument pTKMLdoc = new XmlDocument();
                XmlDocument lineKMLdoc = new XmlDocument();
                pTKMLdoc.Load(Path.Combine(pointDir, "doc.kml"));
                lineKMLdoc.Load(Path.Combine(linearDir, "doc.kml"));
                // Each child of the linear root, normally its Document, is walked one level down.
                // Its name and snippet elements are skipped so the merged document keeps only the
                // point file's ones.
                foreach (XmlNode node in lineKMLdoc.DocumentElement.ChildNodes)
                {
                    foreach (XmlNode child in node.ChildNodes)
                    {
                        if (child.Name == "name" || child.Name == "snippet") // We don't need two names
                        {
                            // Do nothing.
                        }
                        else
                        {
                            XmlNode copy = pTKMLdoc.ImportNode(child, true);
                            // Deep-imported nodes are appended to the last child of the point
                            // root, so the linear folders land after the point folders in the same
                            // container.
                            pTKMLdoc.DocumentElement.LastChild.AppendChild(copy);
                        }
                    }
                }
                pTKMLdoc.Save(docKml);
            }
            else
            {
                if (MyGlobals.PointAttList.Count > 0)
                {
                    // The temp folder's doc.kml may be left over from an earlier run that did not
                    // finish, so it is overwritten.
                    System.IO.File.Copy(Path.Combine(pointDir, "doc.kml"), docKml, true);
                }
                else
                {
                    // Reached when there are no points, and also when both lists are empty; in
                    // that case linearDir holds no doc.kml to copy.
                    System.IO.File.Copy(Path.Combine(linearDir, "doc.kml"), docKml, true);
                }
            }

            // We need to change Names 
            XmlDocument kmlWithNames = new XmlDocument();
            kmlWithNames.Load(docKml);
            // Renaming only looks inside Document elements directly under the root: the document
            // name becomes the PID, and each Folder's name and placemarks are rewritten.
            foreach (XmlNode node in kmlWithNames.DocumentElement.ChildNodes)
            {
                if (node.Name == "Document")
                {
                    foreach (XmlNode child in node)
                    {
                        if (child.Name == "name")
                        {
                            child.InnerText = PID;
                        }
                        else if (child.Name == "Folder")
                        {
                            foreach (XmlNode kid in child)
                            {
                                if (kid.Name == "name")
                                {
                                    // A folder named "All Project Points" gets kmzPointFolderName.
                                    // Any other folder name is taken to be the linear folder and
                                    // gets kmzLineFolderName.
                                    if (kid.InnerText == "All Project Points")
                                    {
                                        kid.InnerText = KMZSettingValues.kmzPointFolderName;
                                    }
                                    else
                                    {
                                        kid.InnerText = KMZSettingValues.kmzLineFolderName;
                                    }
                                }
                                else if (kid.Name == "Placemark")
                                {
                                    foreach (XmlNode childPlace in kid)
                                    {
                                        if (childPlace.Name == "description")
                                        {
                                            string htmlstuff = childPlace.InnerText;
                                            // The description is HTML, and the 15 skips "NLF_ID"
                                            // (6 characters) plus a 9-character gap before the
                                            // value. Of those 14 characters, the next line keeps
                                            // the 9 starting at offset 4.
                                            string tempNLFID = htmlstuff.Substring(htmlstuff.IndexOf("NLF_ID") + 15, 14);
                                            tempNLFID = tempNLFID.Substring(4, 9);
                                            // Asterisks in the 9-character ID are trimmed.
                                            // "ABCDEFG**" gives "ABCDEFG", "ABCDEFGH*" gives
                                            // "ABCDEFGH", "ABCDEFG*H" drops the asterisk to give
                                            // "ABCDEFGH", and an ID with no asterisk there is kept
                                            // whole.
                                            if (tempNLFID.Substring(7, 2) == "**")
                                            {
                                                tempNLFID = tempNLFID.Substring(0, 7);
                                            }
                                            else if (tempNLFID.Substring(8, 1) == "*")
                                            {
                                                tempNLFID = tempNLFID.Substring(0, 8);
                                            }
                                            else if (tempNLFID.Substring(7, 1) == "*")
                                            {
                                                tempNLFID = tempNLFID.Substring(0, 7) + tempNLFID.Substring(8, 1);
                                            }
                                            else
                                            {
                                                tempNLFID = tempNLFID.Substring(0, 9);
                                            }
                                            // The 18 is "CTL_BEGIN" (9 characters) plus the same
                                            // 9-character gap. The value runs up to the marker
                                            // that starts the CTL_END row; CTL_END below is read
                                            // the same way with 7 + 9 = 16, up to the ROUTE_TYPE
                                            // row.
                                            string tempBegin = htmlstuff.Substring(htmlstuff.IndexOf("CTL_BEGIN") + 18, htmlstuff.IndexOf("</td></tr><tr><td>CTL_END<") -
                                                                                  (htmlstuff.IndexOf("CTL_BEGIN") + 18));
                                            string tempEnd = htmlstuff.Substring(htmlstuff.IndexOf("CTL_END") + 16, htmlstuff.IndexOf("</td></tr><tr><td>ROUTE_TYPE<") -
                                                                                  (htmlstuff.IndexOf("CTL_END") + 16));
                                            // An end value of the literal text "Null" marks a
                                            // single point, giving "ABCDEFGH: 1.25". Otherwise the
                                            // name is a range such as "ABCDEFGH: 1.25-3.50".
                                            if (tempEnd == "Null")
                                            {
                                                MyGlobals.curName = "" + tempNLFID + ": " + tempBegin + "";
                                            }
                                            else
                                            {
                                                MyGlobals.curName = "" + tempNLFID + ": " + tempBegin + "-" + tempEnd + "";
                                            }
                                            break; // We don't care about the rest of the children.
                                        }
                                    }
                                    // MyGlobals.curName carries the name built above into this
                                    // loop. A placemark without a description therefore gets
                                    // whatever value curName still holds.
                                    foreach (XmlNode childPlace in kid)
                                    {
                                        if (childPlace.Name == "name")
                                        {
                                            childPlace.InnerText = MyGlobals.curName;
                                        }
                                        // The loop always stops after the first child, so the name
                                        // is replaced only when name is the placemark's first
                                        // element.
                                        break; // We only want the place's name.
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The renamed KML overwrites the temp doc.kml, which is the file put into the archive
            // next.
            kmlWithNames.Save(docKml);

            if (MyGlobals.PointAttList.Count > 0 && MyGlobals.LinearAttList.Count > 0)
            {
                // When points exist, point.zip is reused as the container, keeping its other
                // entries. Its doc.kml entry is swapped for the merged or renamed one.
                using (ZipFile zip = ZipFile.Read(pointZip))
                {
                    zip.RemoveEntry("doc.kml");
                    // An empty folder in the archive stores the entry at the root as doc.kml.
                    zip.AddFile(docKml, "");
                    zip.Save();
                }
            }
            else if (MyGlobals.PointAttList.Count > 0)
            {
                using (ZipFile zip = ZipFile.Read(pointZip))
                {
                    zip.RemoveEntry("doc.kml");
                    zip.AddFile(docKml, "");
                    zip.Save();
                }
            }
            else
            {
                using (ZipFile zip = ZipFile.Read(linearZip))
                {
                    zip.RemoveEntry("doc.kml");
                    zip.AddFile(docKml, "");
                    zip.Save();
                }
            }

            // File.Move fails if the target exists, so any earlier PID.kmz is deleted first;
            // deleting a missing file does not throw.
            System.IO.File.Delete(kmzFile);
            if (MyGlobals.PointAttList.Count > 0 && MyGlobals.LinearAttList.Count > 0)
            {
                // Renaming the repacked zip to .kmz is the whole conversion, since a KMZ is a zip
                // archive.
                System.IO.File.Move(pointZip, kmzFile);
            }
            else if (MyGlobals.PointAttList.Count > 0)
            {
                System.IO.File.Move(pointZip, kmzFile);
            }
            else
            {
                System.IO.File.Move(linearZip, kmzFile);
            }


            // Both work folders are removed recursively, together with whatever zip and extracted
            // files are left in them.
            Directory.Delete(pointDir, true);
            Directory.Delete(linearDir, true);

            System.IO.File.Delete(docKml);
        }

        /// <summary>
        /// Reads the point layer's description as JSON and replaces MyGlobals.TIMSPointAttributes
        /// with its field names. It returns false on a non-200 status, when the text contains
        /// "error" anywhere, or when the field list is empty.
        /// </summary>
        public bool getTIMSPointsAttributes()
        {
            //Get the Relevant Key Fields
            string uri = "http://gis.dot.state.oh.us/arcgis/rest/services/TIMS/Projects/MapServer/0?f=pjson";
            HttpResponseMessage response = MyGlobals.client.GetAsync(uri).Result;

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string data = response.Content.ReadAsStringAsync().Result;
                if (data.IndexOf("error") == -1)
                {
                    dynamic TIMSinfo = JsonConvert.DeserializeObject(data);

                    // The list is cleared only after the status and error checks pass. A failed
                    // request therefore keeps the old names, while an empty field list clears them
                    // and returns false.
                    MyGlobals.TIMSPointAttributes.Clear();
                    if (TIMSinfo.fields.Count > 0)
                    {
                        foreach (var attrib in TIMSinfo.fields)
                        {
                            MyGlobals.TIMSPointAttributes.Add((string)attrib.name);
                        }
                        return true;
                    }
                    else { return false; }
                }
                else { return false; }
            }
            else { return false; }
        }
        /// <summary>
        /// The same steps as getTIMSPointsAttributes, but for layer 1, filling
        /// MyGlobals.TIMSLinearAttributes.
        /// </summary>
        public bool getTIMSLinearAttributes()
        {
            //Get the Relevant Key Fields
            string uri = "http://gis.dot.state.oh.us/arcgis/rest/services/TIMS/Projects/MapServer/1?f=pjson";
            HttpResponseMessage response = MyGlobals.client.GetAsync(uri).Result;

            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                string data = response.Content.ReadAsStringAsync().Result;
                if (data.IndexOf("error") == -1)
                {
                    dynamic TIMSinfo = JsonConvert.DeserializeObject(data);

                    // As in the point version, the old list survives the status and error checks
                    // but is cleared before the field count is tested.
                    MyGlobals.TIMSLinearAttributes.Clear();
                    if (TIMSinfo.fields.Count > 0)
                    {
                        foreach (var attrib in TIMSinfo.fields)
                        {
                            MyGlobals.TIMSLinearAttributes.Add((string)attrib.name);
                        }
                        return true;
                    }
                    else { return false; }
                }
                else { return false; }
            }
            else { return false; }
        }
        /// <summary>
        /// Gives the KMZ settings their defaults, the names getKMZ writes without settings: when they
        /// have none yet, or always when restore is set. Only the two folder names are fixed texts in
        /// getKMZ; the document and placemark names come from the PID and each placemark's
        /// description, the file name from the PID, and it writes no scale or width (the service's KML
        /// keeps its own), so the other seven defaults are empty. Always returns true.
        /// </summary>
        public static bool setKMZDefaults(bool restore = false)
        {
            // Only kmzPointFolderName is checked for null. If it has a value and other settings
            // are still null, none of them are filled unless restore is true.
            if (restore || KMZSettingValues.kmzPointFolderName == null)
            {
                KMZSettingValues.kmzFileName = "";
                KMZSettingValues.kmzPlaceName = "";
                KMZSettingValues.kmzPointFolderName = "Points";
                KMZSettingValues.kmzIconScale = "";
                KMZSettingValues.kmzLabelScale = "";
                KMZSettingValues.kmzPointName = "";
                KMZSettingValues.kmzLineFolderName = "Linear";
                KMZSettingValues.kmzLineWidth = "";
                KMZSettingValues.kmzLineName = "";
            }

            return true;
        }
    }
}
