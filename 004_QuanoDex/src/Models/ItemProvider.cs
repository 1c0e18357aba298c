using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using ODOTPWWrappers;

namespace QuanoDex.Models
{
    /// <summary>
    /// Builds the file tree of one root sub-folder, from disk or from the document server, and reads
    /// what the index records about each file. RelPath is the path after rootPath (the PID folder,
    /// ending in a backslash); a folder's RelPath and FullPath end in a backslash too.
    /// </summary>
    public static class ItemProvider
    {
        /// <summary>
        /// The folders (each with its own tree) and files inside path, on disk.
        /// </summary>
        public static ObservableCollection<Item> GetItems(string path, string rootPath)
        {
            var items = new ObservableCollection<Item>();
            string folderPath = path.EndsWith("\\") ? path : path + "\\";
            var dirInfo = new DirectoryInfo(folderPath);

            foreach (DirectoryInfo directory in dirInfo.GetDirectories())
            {
                string fullPath = folderPath + directory.Name + "\\";
                items.Add(new FolderItem
                {
                    Name = directory.Name,
                    FullPath = fullPath,
                    RelPath = relativePath(fullPath, rootPath),
                    LocalPath = fullPath,
                    Items = GetItems(fullPath, rootPath)
                });
            }

            foreach (FileInfo file in dirInfo.GetFiles())
            {
                string fullPath = folderPath + file.Name;
                string relPath = relativePath(fullPath, rootPath);
                string fileExtention = Path.GetExtension(file.Name);
                string fileTitle;
                string fileComment;
                getTitleComments(fullPath, out fileTitle, out fileComment);
                string dgnXMLDesc = "";
                bool gotfile = true;
                FileTypes typeFile = fileTypeFromPath(relPath, fileExtention);
                if (isDesignFile(fileExtention))
                {
                    // Design files are fully loaded only once their DGN info is read.
                    gotfile = false;
                }
                else if (typeFile == FileTypes.XML)
                {
                    typeFile = checkXMLFile(fullPath, out string descrip);
                    if (typeFile == FileTypes.AlignmentXML || typeFile == FileTypes.SurfaceXML)
                    {
                        dgnXMLDesc = descrip;
                    }
                }

                string[] alldirs = relPath.Split('\\');
                items.Add(new FileItem
                {
                    Name = file.Name,
                    FullPath = fullPath,
                    RelPath = relPath,
                    LocalPath = fullPath,
                    fileExtention = fileExtention,
                    fileType = typeFile,
                    Category = alldirs[0],
                    Discipline = alldirs.Length > 1 ? alldirs[1] : "",
                    FileTitle = fileTitle,
                    FileComments = fileComment,
                    Desc = fileTitle + " " + fileComment,
                    xmlDesc = dgnXMLDesc,
                    fullyLoaded = gotfile
                });
            }
            return items;
        }

        /// <summary>
        /// The folders (each with its own tree) and documents inside the document server's folder
        /// folderID. Every property read by position works on the latest selection, so each
        /// selection is read out in full before the next one is made.
        /// </summary>
        public static ObservableCollection<Item> GetPWItems(int folderID, string rootPath)
        {
            var items = new ObservableCollection<Item>();

            var children = new List<KeyValuePair<int, string>>();
            int childCount = PWWrappers.aaApi_SelectChildProjects(folderID);
            for (int i = 0; i < childCount; i++)
            {
                children.Add(new KeyValuePair<int, string>(PWWrappers.aaApi_GetProjectNumericProperty(1, i), PWWrappers.aaApi_GetProjectStringProperty(12, i)));
            }
            foreach (KeyValuePair<int, string> child in children)
            {
                StringBuilder folderPath = new StringBuilder(1024);
                if (!PWWrappers.aaApi_GetProjectNamePath2(child.Key, false, '\\', folderPath, 1024))
                {
                    continue;
                }
                string fullPath = folderPath.ToString() + "\\";
                items.Add(new FolderItem
                {
                    Name = child.Value,
                    FullPath = fullPath,
                    RelPath = relativePath(fullPath, rootPath),
                    PWFolderID = child.Key,
                    Items = GetPWItems(child.Key, rootPath)
                });
            }

            // Only documents whose property 18 is 0 are files of their own.
            var docs = new List<Tuple<int, string, string, Guid>>();
            int docCount = PWWrappers.aaApi_SelectDocumentsByProjectId(folderID);
            for (int i = 0; i < docCount; i++)
            {
                if (PWWrappers.aaApi_GetDocumentNumericProperty(18, i) != 0)
                {
                    continue;
                }
                string name = PWWrappers.aaApi_GetDocumentStringProperty(21, i);
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                docs.Add(Tuple.Create(PWWrappers.aaApi_GetDocumentNumericProperty(1, i), name, PWWrappers.aaApi_GetDocumentStringProperty(22, i) ?? "", PWWrappers.aaApi_GetDocumentGuidProperty(47, i)));
            }

            foreach (var doc in docs)
            {
                int PWDocID = doc.Item1;
                string fileName = doc.Item2;
                string fileDescription = doc.Item3;

                // Title and comment are the document's file attributes 8 and 11.
                string fileTitle = "";
                string fileComment = "";
                IntPtr dmsBuffer = PWWrappers.aaApi_PropValueDataBufferSelectByDoc(doc.Item4);
                int count = PWWrappers.aaApi_DmsDataBufferGetCount(dmsBuffer);
                for (int j = 0; j < count; j++)
                {
                    int attrType = PWWrappers.aaApi_DmsDataBufferGetNumericProperty(dmsBuffer, 2, j);
                    if (attrType == 8)
                    {
                        fileTitle = PWWrappers.aaApi_DmsDataBufferGetStringProperty(dmsBuffer, 4, j);
                    }
                    else if (attrType == 11)
                    {
                        fileComment = PWWrappers.aaApi_DmsDataBufferGetStringProperty(dmsBuffer, 4, j);
                    }
                }
                PWWrappers.aaApi_DmsDataBufferFree(dmsBuffer);

                StringBuilder docPath = new StringBuilder(1024);
                PWWrappers.aaApi_GetDocumentNamePath2(folderID, PWDocID, false, '\\', docPath, 1024);
                string fullPath = docPath.ToString();
                string relPath = relativePath(fullPath, rootPath);
                string fileExtention = Path.GetExtension(fileName);
                string dgnXMLDesc = "";
                bool gotfile = !isDesignFile(fileExtention);
                FileTypes typeFile = fileTypeFromPath(fullPath, fileExtention);
                if (typeFile == FileTypes.XML)
                {
                    typeFile = checkPWXMLFile(folderID, PWDocID, out dgnXMLDesc);
                }

                string[] alldirs = relPath.Split('\\');
                items.Add(new FileItem
                {
                    Name = fileName,
                    FullPath = fullPath,
                    RelPath = relPath,
                    LocalPath = "",
                    PWFolderID = folderID,
                    PWDocID = PWDocID,
                    fileExtention = fileExtention,
                    fileType = typeFile,
                    Category = alldirs[0],
                    Discipline = alldirs.Length > 1 ? alldirs[1] : "",
                    Desc = fileDescription,
                    PWDocDesc = fileDescription,
                    FileTitle = fileTitle,
                    FileComments = fileComment,
                    xmlDesc = dgnXMLDesc,
                    fullyLoaded = gotfile
                });
            }
            return items;
        }

        /// <summary>
        /// AlignmentXML when the file holds alignments, SurfaceXML when it holds surfaces (LandXML),
        /// else XML, also for a file that can't be read. The description lists what it holds: for
        /// alignments a JSON list of AlignmentXML (each horizontal alignment with its profile
        /// names), for surfaces a JSON list of surface names; it is empty for other XML.
        /// </summary>
        public static FileTypes checkXMLFile(string path, out string description)
        {
            description = "";
            var alignments = new List<AlignmentXML>();
            var surfaces = new List<string>();
            try
            {
                using (XmlReader reader = XmlReader.Create(path, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }
                        string name = reader.GetAttribute("name") ?? "";
                        if (reader.LocalName == "Alignment")
                        {
                            alignments.Add(new AlignmentXML { HorzName = name });
                        }
                        else if (reader.LocalName == "ProfAlign" && alignments.Count > 0)
                        {
                            alignments[alignments.Count - 1].ProfileNames.Add(name);
                        }
                        else if (reader.LocalName == "Surface")
                        {
                            surfaces.Add(name);
                        }
                    }
                }
            }
            catch
            {
                return FileTypes.XML;
            }

            if (alignments.Count > 0)
            {
                description = JsonConvert.SerializeObject(alignments);
                return FileTypes.AlignmentXML;
            }
            if (surfaces.Count > 0)
            {
                description = JsonConvert.SerializeObject(surfaces);
                return FileTypes.SurfaceXML;
            }
            return FileTypes.XML;
        }

        /// <summary>
        /// Reads a design file's title and comments. Returns false, with both empty, for a file that
        /// is not a design file or can't be read.
        /// </summary>
        public static bool getTitleComments(string path, out string title, out string comments)
        {
            title = "";
            comments = "";
            if (!Path.GetExtension(path).Equals(".dgn", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            try
            {
                var doc = new XmlDocument();
                doc.Load(path);
                if (doc.DocumentElement == null || doc.DocumentElement.Name != "DesignFile")
                {
                    return false;
                }
                title = fileProperty(doc.DocumentElement, "Title");
                comments = fileProperty(doc.DocumentElement, "Comments");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A design file keeps its properties as attributes of its FileProperties element (the
        /// format the CAD host stand-in defines in stubs/MicroStation/Api/DgnPlatformNET/DgnFile.cs).
        /// </summary>
        private static string fileProperty(XmlElement designFile, string name)
        {
            XmlElement properties = designFile["FileProperties"];
            return properties == null ? "" : properties.GetAttribute(name);
        }

        /// <summary>
        /// Copies the document out (raising user setting 151 for the copy-out when it is 0) and
        /// checks its XML; a document that can't be had locally counts as plain XML.
        /// </summary>
        private static FileTypes checkPWXMLFile(int folderID, int docID, out string description)
        {
            description = "";
            FileTypes typeFile = FileTypes.XML;
            bool wasTemp = false;
            if (PWWrappers.aaApi_GetUserNumericSetting(151) == 0)
            {
                wasTemp = true;
                PWWrappers.aaApi_SetUserNumericSetting(151, 1);
            }
            StringBuilder localPath = new StringBuilder(1024);
            bool gotLocal = PWWrappers.aaApi_CopyOutDocument(folderID, docID, null, localPath, 1024);
            if (!gotLocal)
            {
                // The document's own local file, when it is already on disk.
                localPath = new StringBuilder(1024);
                gotLocal = PWWrappers.aaApi_GetDocumentFileName(folderID, docID, localPath, 1024) && System.IO.File.Exists(localPath.ToString());
            }
            if (gotLocal)
            {
                typeFile = checkXMLFile(localPath.ToString(), out string descrip);
                if (typeFile == FileTypes.AlignmentXML || typeFile == FileTypes.SurfaceXML)
                {
                    description = descrip;
                }
            }
            if (wasTemp)
            {
                PWWrappers.aaApi_SetUserNumericSetting(151, 0);
            }
            return typeFile;
        }

        /// <summary>
        /// The type a file's path gives: design files (.dgn, .dwg) under BASEMAPS are basemaps (field
        /// book ones under -SURVEY), under SHEETS sheets, else Misc; .xml is XML until its content is
        /// checked; other files are survey or engineering data by their root sub-folder, else Misc.
        /// </summary>
        private static FileTypes fileTypeFromPath(string path, string fileExtention)
        {
            string upper = path.ToUpper();
            if (isDesignFile(fileExtention))
            {
                if (upper.Contains("BASEMAPS"))
                {
                    return upper.Contains("-SURVEY") ? FileTypes.Basemap_FieldBook : FileTypes.Basemap;
                }
                return upper.Contains("SHEETS") ? FileTypes.Sheet : FileTypes.Misc;
            }
            if (fileExtention.ToUpper() == ".XML")
            {
                return FileTypes.XML;
            }
            if (upper.Contains("-SURVEY"))
            {
                return FileTypes.SurvData;
            }
            return upper.Contains("-ENGINEERING") ? FileTypes.EngData : FileTypes.Misc;
        }

        private static bool isDesignFile(string fileExtention)
        {
            return fileExtention.ToUpper() == ".DGN" || fileExtention.ToUpper() == ".DWG";
        }

        /// <summary>
        /// The part of path after rootPath, or "" when path is not inside rootPath.
        /// </summary>
        private static string relativePath(string path, string rootPath)
        {
            if (path.ToUpper().StartsWith(rootPath.ToUpper()))
            {
                return path.Remove(0, rootPath.Length);
            }
            return "";
        }
    }
}
