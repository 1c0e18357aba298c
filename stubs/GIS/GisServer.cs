// Stand-in for the GIS map services (not a rebuild): the project layers' map service (TIMS Projects
// MapServer) and the street base map's export, as a small HTTP server on 127.0.0.1. It answers by
// path alone, whatever the host, so the programs keep the addresses they name and reach it as their
// HTTP proxy (it takes the absolute-URI requests a proxy gets) or directly.
//   .../MapServer/<layer>?f=pjson|json       the layer's field list
//   .../MapServer/<layer>/query?where=PID_NBR=<pid>&outFields=a,b&f=json|pjson|kmz
//       the layer's features of that project, with the asked fields (in the layer's field order) and
//       geometry in Web Mercator (wkid 3857); f=kmz gives a zip holding doc.kml, one folder named after
//       the layer with a placemark per feature: its NLF_ID as name and a description table of the
//       asked fields, "Null" for an empty value
//   .../MapServer/export?bbox=...&size=W,H&transparent=true|false&dpi=N&f=image   a blank PNG of the
//       asked size (a map renderer is not rebuilt)
// The data file (projects.json) holds the layers, each with its id, name, fields and
// features; a feature has attributes and its geometry in longitude/latitude, as "point": [lon, lat]
// or "paths": [[[lon, lat], ...], ...]. An unknown where clause or layer gives an error object.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GisStandIn
{
    public class GisServer
    {
        private static readonly XNamespace Kml = "http://www.opengis.net/kml/2.2";
        private readonly JArray layers;
        private TcpListener listener;

        public GisServer(string dataFile)
        {
            layers = (JArray)JObject.Parse(File.ReadAllText(dataFile))["layers"];
        }

        /// <summary>Starts listening on 127.0.0.1 at the port (0: a free one) and returns the port.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            Handle(client);
                        }
                        catch (IOException)
                        {
                            // The client left before its answer.
                        }
                    });
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void Handle(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string target = reader.ReadLine()?.Split(' ')[1];
                string host = "localhost";
                for (string line; !string.IsNullOrEmpty(line = reader.ReadLine());)
                    if (line.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                        host = line.Substring(5).Trim();
                string type = "application/json";
                byte[] body;
                int status = 200;
                try
                {
                    body = Answer(new Uri(target.StartsWith("/") ? "http://" + host + target : target), ref type, ref status);
                }
                catch (Exception e)
                {
                    status = 500;
                    body = Error(500, e.Message);
                }
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + (status == 200 ? " OK" : " Error") + "\r\nContent-Type: " + type +
                                                      "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }

        private byte[] Answer(Uri uri, ref string type, ref int status)
        {
            Dictionary<string, string> query = uri.Query.TrimStart('?').Split('&').Where(p => p.Length > 0).Select(p => p.Split(new[] { '=' }, 2))
                .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => Uri.UnescapeDataString((g.First().Length > 1 ? g.First()[1] : "").Replace('+', ' ')));
            string Get(string name) => query.TryGetValue(name, out string value) ? value : "";
            Match path = Regex.Match(uri.AbsolutePath, @"/MapServer/(export|(\d+)(/query)?)$");
            JObject layer = path.Groups[2].Success ? layers.Children<JObject>().FirstOrDefault(l => (string)l["id"] == path.Groups[2].Value) : null;
            if (path.Groups[1].Value == "export")
            {
                type = "image/png";
                return BlankPng(Get("size"), Get("transparent") != "false", Get("dpi"));
            }
            if (layer == null)
            {
                status = 404;
                return Error(404, "Requested layer or service not found");
            }
            Formatting formatting = Get("f") == "pjson" ? Formatting.Indented : Formatting.None;
            if (!path.Groups[3].Success)
                return Json(new JObject(new JProperty("fields", new JArray(layer["fields"].Select(f => new JObject(new JProperty("name", f)))))), formatting);

            Match where = Regex.Match(Get("where"), @"^\s*PID_NBR\s*=\s*'?(\d+)'?\s*$");
            if (!where.Success)
                return Error(400, "Unable to complete operation. Invalid where clause");
            List<string> fields = layer["fields"].Select(f => (string)f).Where(f => Get("outFields").Split(',').Contains(f)).ToList();
            List<JObject> features = layer["features"].Children<JObject>().Where(f => (string)f["attributes"]["PID_NBR"] == where.Groups[1].Value).ToList();
            if (Get("f") == "kmz")
            {
                type = "application/vnd.google-earth.kmz";
                return Kmz((string)layer["name"], features, fields);
            }
            return Json(new JObject(new JProperty("features", new JArray(features.Select(f => new JObject(
                new JProperty("attributes", new JObject(fields.Select(name => new JProperty(name, f["attributes"][name])))),
                new JProperty("geometry", Geometry(f))))))), formatting);
        }

        private static byte[] Json(JObject json, Formatting formatting) => Encoding.UTF8.GetBytes(json.ToString(formatting));

        private static byte[] Error(int code, string message) =>
            Json(new JObject(new JProperty("error", new JObject(new JProperty("code", code), new JProperty("message", message)))), Formatting.None);

        /// <summary>A feature's geometry in Web Mercator.</summary>
        private static JObject Geometry(JObject feature)
        {
            if (feature["point"] != null)
            {
                double[] xy = Mercator(feature["point"]);
                return new JObject(new JProperty("x", xy[0]), new JProperty("y", xy[1]));
            }
            return new JObject(new JProperty("paths", new JArray(feature["paths"].Select(path => new JArray(path.Select(p => new JArray(Mercator(p))))))));
        }

        private static double[] Mercator(JToken lonLat)
        {
            const double R = 6378137;
            double lon = (double)lonLat[0], lat = (double)lonLat[1];
            return new[] { R * lon * Math.PI / 180, R * Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360)) };
        }

        private static byte[] Kmz(string layerName, List<JObject> features, List<string> fields)
        {
            string Text(JToken value) => value == null || value.Type == JTokenType.Null ? "Null" : Convert.ToString(((JValue)value).Value, CultureInfo.InvariantCulture);
            string Coordinates(IEnumerable<JToken> points) => string.Join(" ", points.Select(p => Text(p[0]) + "," + Text(p[1])));
            var kml = new XDocument(new XElement(Kml + "kml", new XElement(Kml + "Document",
                new XElement(Kml + "name", layerName),
                new XElement(Kml + "Folder", new XElement(Kml + "name", layerName), features.Select(f => new XElement(Kml + "Placemark",
                    new XElement(Kml + "name", Text(f["attributes"]["NLF_ID"])),
                    new XElement(Kml + "description", "<table>" + string.Concat(fields.Select(name => "<tr><td>" + name + "</td><td>" + Text(f["attributes"][name]) + "</td></tr>")) + "</table>"),
                    f["point"] != null
                        ? new XElement(Kml + "Point", new XElement(Kml + "coordinates", Coordinates(new[] { f["point"] })))
                        : new XElement(Kml + "MultiGeometry", f["paths"].Select(path => new XElement(Kml + "LineString", new XElement(Kml + "coordinates", Coordinates(path)))))))))));
            using (var bytes = new MemoryStream())
            {
                using (var zip = new ZipArchive(bytes, ZipArchiveMode.Create))
                using (Stream entry = zip.CreateEntry("doc.kml").Open())
                    kml.Save(entry);
                return bytes.ToArray();
            }
        }

        private static byte[] BlankPng(string size, bool transparent, string dpi)
        {
            int[] wh = size.Split(',').Select(int.Parse).ToArray();
            using (var image = new Bitmap(wh[0], wh[1], PixelFormat.Format32bppArgb))
            using (var bytes = new MemoryStream())
            {
                if (!transparent)
                    using (Graphics g = Graphics.FromImage(image))
                        g.Clear(Color.White);
                if (dpi.Length > 0)
                    image.SetResolution(float.Parse(dpi, CultureInfo.InvariantCulture), float.Parse(dpi, CultureInfo.InvariantCulture));
                image.Save(bytes, ImageFormat.Png);
                return bytes.ToArray();
            }
        }
    }
}
