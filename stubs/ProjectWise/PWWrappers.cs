// Stand-in for the document server's client API (not a rebuild): the aaApi_* functions that parts 001,
// 002 and 004 call, over the local-folder datasource of Datasource.cs. Only the members the parts call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ODOTPWWrappers
{
    /// <summary>
    /// Imitates the document server's client calls over a local folder datasource. The Select calls
    /// that return a count replace one static row list per kind, which the matching Get*Property
    /// calls then read by row index. Data buffers are integer handles that map to row lists and
    /// stay held until aaApi_DmsDataBufferFree removes them.
    /// </summary>
    public static class PWWrappers
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct AADOC_ITEM
        {
            public int lProjectId;
            public int lDocumentId;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AADOCSELECT_ITEM
        {
            public int lProjectId;
            public int lDocumentId;
        }

        // Rows of the last Select* call of each kind, read by the Get*Property calls by row index, and the
        // data buffers handed out as handles. A row maps the callers' property numbers to values.
        private static List<Dictionary<int, object>> projects = new List<Dictionary<int, object>>(),
            documents = new List<Dictionary<int, object>>(), locations = new List<Dictionary<int, object>>(),
            users = new List<Dictionary<int, object>>();
        private static readonly Dictionary<IntPtr, List<Dictionary<int, object>>> buffers = new Dictionary<IntPtr, List<Dictionary<int, object>>>();
        private static int nextHandle;
        private static IntPtr activeDatasource = IntPtr.Zero;

        private static Dictionary<int, object> ProjectRow(Datasource ds, string[] p) => new Dictionary<int, object>
        {
            [1] = Datasource.Int(p, 1),
            [12] = p[2].Substring(p[2].LastIndexOf('\\') + 1),
            [(int)PWConstants.ePWProject_NumericPropId.ePWProject_NumericPropId_ProjectAncestorPId] = ds.ParentId(p)
        };

        private static Dictionary<int, object> DocumentRow(Datasource ds, string[] d) => new Dictionary<int, object>
        {
            [1] = Datasource.Int(d, 1),
            [18] = File.Exists(ds.ServerFile(d)) ? 0 : 1,   // 0: the document has its file
            [20] = d[5],
            [21] = d[4],
            [22] = d[6],
            [47] = Guid.Parse(d[3])
        };

        private static int Select(ref List<Dictionary<int, object>> selection, List<Dictionary<int, object>> rows)
        {
            selection = rows;
            return rows.Count;
        }

        private static IntPtr NewBuffer(List<Dictionary<int, object>> rows)
        {
            var handle = new IntPtr(++nextHandle);
            buffers[handle] = rows;
            return handle;
        }

        private static T Get<T>(List<Dictionary<int, object>> rows, int propertyId, int index, T none)
        {
            if (rows == null)
            {
                Datasource.Fail("Invalid buffer", "No data buffer with this handle");
                return none;
            }
            if (index < 0 || index >= rows.Count || !rows[index].TryGetValue(propertyId, out var value))
            {
                Datasource.Fail("No such property", "Row " + index + " of " + rows.Count + " has no property " + propertyId);
                return none;
            }
            return value is T t ? t : (T)Convert.ChangeType(value, typeof(T));
        }

        private static List<Dictionary<int, object>> Buffer(IntPtr buffer) => buffers.TryGetValue(buffer, out var rows) ? rows : null;

        private static bool Put(StringBuilder target, string value, int length)
        {
            target.Clear().Append(value.Length < length ? value : value.Substring(0, Math.Max(0, length - 1)));
            return true;
        }

        internal static string[] FindProject(Datasource ds, int projectId)
        {
            var p = ds?.Project(projectId);
            if (ds != null && p == null)
            {
                Datasource.Fail("Project not found", "No project with id " + projectId + " in " + ds.Root);
            }
            return p;
        }

        private static string[] FindDocument(Datasource ds, int projectId, int documentId)
        {
            var d = ds?.Document(projectId, documentId);
            if (ds != null && d == null)
            {
                Datasource.Fail("Document not found", "No document " + documentId + " in project " + projectId);
            }
            return d;
        }

        internal static string[] FindDocument(Datasource ds, Guid guid)
        {
            var d = ds?.DocumentByGuid(guid);
            if (ds != null && d == null)
            {
                Datasource.Fail("Document not found", "No document with GUID " + guid);
            }
            return d;
        }

        private static string NamePath(Datasource ds, string[] d, char separator) =>
            (ds.Project(Datasource.Int(d, 2))[2] + "\\" + d[5]).Replace('\\', separator);

        private static string Copy(string from, string to)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            if (!string.Equals(Path.GetFullPath(from), Path.GetFullPath(to), StringComparison.Ordinal))
            {
                File.Copy(from, to, true);
            }
            return to;
        }

        // Datasource, login and errors.

        public static bool aaApi_Initialize(uint ulModule) => true;

        /// <summary>Login stand-in: opens the datasource folder of PW_DATASOURCE; IDOK, or zero when it
        /// names no folder.</summary>
        public static IntPtr aaApi_LoginDlgExt(IntPtr hWnd, string title, int flags, string dataSource, int dataSourceLength, string user, string password, string schema)
        {
            // No dialog is shown and every argument is ignored: success depends only on whether
            // the datasource folder opens. The real call logs in with the datasource, user and
            // password it is given.
            if (Datasource.Open() == null)
            {
                return IntPtr.Zero;
            }
            activeDatasource = NewBuffer(null);
            return (IntPtr)PWConstants.IDOK;
        }

        public static bool aaApi_LogoutByHandle(IntPtr hDataSource)
        {
            if (hDataSource == IntPtr.Zero || hDataSource != activeDatasource)
            {
                return Datasource.Fail("Not logged in", "No datasource with this handle is open");
            }
            activeDatasource = IntPtr.Zero;
            return true;
        }

        public static IntPtr aaApi_GetActiveDatasource() => activeDatasource;

        public static bool aaApi_GetActiveDatasourceName(StringBuilder name, int length)
        {
            var ds = Datasource.Open();
            if (ds == null || activeDatasource == IntPtr.Zero)
            {
                return ds == null ? false : Datasource.Fail("Not logged in", "No datasource is open");
            }
            return Put(name, ds.Root, length);
        }

        public static IntPtr aaApi_SelectDataSourceDataBufferByHandle(IntPtr hDataSource)
        {
            var ds = Datasource.Open();
            if (ds == null || hDataSource == IntPtr.Zero || hDataSource != activeDatasource)
            {
                Datasource.Fail("Not logged in", "No datasource with this handle is open");
                return IntPtr.Zero;
            }
            return NewBuffer(new List<Dictionary<int, object>> { new Dictionary<int, object> { [3] = Path.GetFileName(ds.Root) } });
        }

        public static string aaApi_GetLastErrorMessage() => Datasource.LastMessage;
        public static string aaApi_GetLastErrorDetail() => Datasource.LastDetail;

        // Projects (the datasource's folders).

        public static int aaApi_SelectProject(int projectId)
        {
            var ds = Datasource.Open();
            var p = FindProject(ds, projectId);
            return ds == null ? -1 : Select(ref projects, p == null ? new List<Dictionary<int, object>>() : new List<Dictionary<int, object>> { ProjectRow(ds, p) });
        }

        public static int aaApi_SelectChildProjects(int projectId)
        {
            var ds = Datasource.Open();
            return FindProject(ds, projectId) == null ? -1 : Select(ref projects, ds.ChildProjects(projectId).Select(p => ProjectRow(ds, p)).ToList());
        }

        public static int aaApi_GetProjectNumericProperty(int propertyId, int index) => Get(projects, propertyId, index, 0);
        public static string aaApi_GetProjectStringProperty(int propertyId, int index) => Get<string>(projects, propertyId, index, null);

        public static bool aaApi_GetProjectNamePath2(int projectId, bool useDesc, char separator, StringBuilder path, int length)
        {
            var p = FindProject(Datasource.Open(), projectId);
            return p != null && Put(path, p[2].Replace('\\', separator), length);
        }

        public static int aaApi_GetProjectIdByNamePath(string path)
        {
            var ds = Datasource.Open();
            var p = ds?.ProjectByPath(path);
            if (ds != null && p == null)
            {
                Datasource.Fail("Project not found", "No project with the name path " + path);
            }
            return p == null ? -1 : Datasource.Int(p, 1);
        }

        public static IntPtr aaApi_SelectProjectDataBufferChilds2(int projectId, bool recursive)
        {
            var ds = Datasource.Open();
            if (FindProject(ds, projectId) == null)
            {
                return IntPtr.Zero;
            }
            var children = recursive ? ds.Descendants(projectId) : ds.ChildProjects(projectId);
            return NewBuffer(children.Select(p => ProjectRow(ds, p)).ToList());
        }

        /// <summary>Select dialog stand-in: the answer is the project name path in PW_SELECT_PROJECT;
        /// IDCANCEL when it is unset, IDABORT when it names no project.</summary>
        public static int aaApi_SelectProjectDlg2(IntPtr hWnd, string title, string reserved, uint flags, IntPtr reserved2, ref int projectId)
        {
            var answer = Environment.GetEnvironmentVariable("PW_SELECT_PROJECT");
            if (string.IsNullOrEmpty(answer))
            {
                return PWConstants.IDCANCEL;
            }
            var id = aaApi_GetProjectIdByNamePath(answer);
            if (id == -1)
            {
                return PWConstants.IDABORT;
            }
            projectId = id;
            return PWConstants.IDOK;
        }

        public static int aaApi_GetWorkspaceProfileId(int projectId, int documentId)
        {
            var p = FindProject(Datasource.Open(), projectId);
            return p == null ? -1 : Datasource.Int(p, 3);
        }

        /// <summary>Deletes the local copies of the project's documents that are not checked out to this user.</summary>
        public static bool aaApi_PurgeProjectCopy(int projectId, int userId, bool recursive)
        {
            var ds = Datasource.Open();
            if (FindProject(ds, projectId) == null)
            {
                return false;
            }
            var me = ds.CurrentUserId().ToString();
            foreach (var d in ds.Documents(projectId, recursive).Where(d => Datasource.Field(d, 9) != me))
            {
                // userId is ignored here. Documents checked out to the current datasource user are
                // kept, whatever user id is passed.
                File.Delete(ds.LocalFile(d));
            }
            return true;
        }

        /// <summary>The delete right when the project's folder is writable.</summary>
        public static uint aaApi_GetAccessMaskForUser(PWConstants.AccessObjectTypes objectType, int projectId, int documentId, int ancestorPIdPosition, int ancestorDocIdPosition, int userId)
        {
            var ds = Datasource.Open();
            var p = FindProject(ds, projectId);
            if (p == null)
            {
                return 0;
            }
            // Only the project folder's read-only attribute decides the answer, and delete is the
            // only right ever set. The user, document and ancestor arguments are ignored, whereas
            // the real call answers from that user's access rights.
            return (new DirectoryInfo(ds.ProjectFolder(p)).Attributes & FileAttributes.ReadOnly) == 0 ? (uint)PWConstants.AccessRightsFlags.ePWAccessRight_Delete : 0;
        }

        // Documents (the files in a project's folder).

        public static int aaApi_SelectDocumentsByProjectId(int projectId)
        {
            var ds = Datasource.Open();
            return FindProject(ds, projectId) == null ? -1 : Select(ref documents, ds.Documents(projectId).Select(d => DocumentRow(ds, d)).ToList());
        }

        public static int aaApi_SelectDocument(int projectId, int documentId)
        {
            var ds = Datasource.Open();
            var d = FindDocument(ds, projectId, documentId);
            return ds == null ? -1 : Select(ref documents, d == null ? new List<Dictionary<int, object>>() : new List<Dictionary<int, object>> { DocumentRow(ds, d) });
        }

        public static int aaApi_GetDocumentNumericProperty(int propertyId, int index) => Get(documents, propertyId, index, 0);
        public static string aaApi_GetDocumentStringProperty(int propertyId, int index) => Get<string>(documents, propertyId, index, null);
        public static Guid aaApi_GetDocumentGuidProperty(int propertyId, int index) => Get(documents, propertyId, index, Guid.Empty);

        public static bool aaApi_GetDocumentNamePath2(int projectId, int documentId, bool useDesc, char separator, StringBuilder path, int length)
        {
            var ds = Datasource.Open();
            var d = FindDocument(ds, projectId, documentId);
            return d != null && Put(path, NamePath(ds, d, separator), length);
        }

        public static bool aaApi_GetDocumentFileName(int projectId, int documentId, StringBuilder fileName, int length)
        {
            var ds = Datasource.Open();
            var d = FindDocument(ds, projectId, documentId);
            return d != null && Put(fileName, ds.LocalFile(d), length);
        }

        /// <summary>Select dialog stand-in: the answer is the document name path in PW_SELECT_DOCUMENT;
        /// IDCANCEL when it is unset, IDABORT when it names no document.</summary>
        public static int aaApi_SelectDocumentDlg(IntPtr hWnd, StringBuilder title, int filter, ref int projectId, ref int documentId)
        {
            var answer = (Environment.GetEnvironmentVariable("PW_SELECT_DOCUMENT") ?? "").Replace('/', '\\');
            if (answer == "")
            {
                return PWConstants.IDCANCEL;
            }
            var ds = Datasource.Open();
            var d = ds?.Of("D").FirstOrDefault(r => string.Equals(NamePath(ds, r, '\\'), answer, StringComparison.OrdinalIgnoreCase));
            if (d == null)
            {
                if (ds != null)
                {
                    Datasource.Fail("Document not found", "No document with the name path " + answer);
                }
                return PWConstants.IDABORT;
            }
            projectId = Datasource.Int(d, 2);
            documentId = Datasource.Int(d, 1);
            return PWConstants.IDOK;
        }

        /// <summary>Adds the local file sourceFile to the project as a new document (file name fileName,
        /// name, description); leaveOut keeps it checked out, with its local copy in workingFile.</summary>
        public static bool aaApi_CreateDocument(ref int documentId, int projectId, int storageId, int fileType, int itemType, int applicationId, int departmentId, int workspaceProfileId, string sourceFile, string fileName, string name, string description, string version, bool leaveOut, uint flags, StringBuilder workingFile, int length, ref int attributeId)
        {
            var ds = Datasource.Open();
            var p = FindProject(ds, projectId);
            if (p == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(sourceFile) || !File.Exists(sourceFile))
            {
                return Datasource.Fail("File not found", "No local file " + sourceFile);
            }
            fileName = string.IsNullOrEmpty(fileName) ? Path.GetFileName(sourceFile) : fileName;
            if (ds.Documents(projectId).Any(r => string.Equals(r[4], fileName, StringComparison.OrdinalIgnoreCase)))
            {
                return Datasource.Fail("Document exists", "Project " + p[2] + " already holds a document with the file name " + fileName);
            }
            Copy(sourceFile, Path.Combine(ds.ProjectFolder(p), fileName));
            var d = ds.AddDocument(projectId, fileName, string.IsNullOrEmpty(name) ? fileName : name, description ?? "");
            if (leaveOut)
            {
                d[10] = Copy(sourceFile, ds.LocalFile(d));
                d[9] = ds.CurrentUserId().ToString();
                Put(workingFile, d[10], length);
            }
            ds.Save();
            documentId = Datasource.Int(d, 1);
            return true;
        }

        /// <summary>Copies the document into the working folder (workdir, else setting 171) and checks it
        /// out to this user; fails when another user holds it.</summary>
        public static bool aaApi_CheckOutDocument(int projectId, int documentId, string workdir, StringBuilder fileName, int length)
        {
            var ds = Datasource.Open();
            var d = FindDocument(ds, projectId, documentId);
            if (d == null)
            {
                return false;
            }
            var me = ds.CurrentUserId().ToString();
            if (d[9] != "" && d[9] != me)
            {
                return Datasource.Fail("Document checked out", "Document " + d[4] + " is checked out to " + (ds.Of("U").FirstOrDefault(u => u[1] == d[9])?[2] ?? "user " + d[9]));
            }
            if (d[9] == "")
            {
                d[10] = Copy(ds.ServerFile(d), ds.LocalFile(d, workdir ?? ""));
                d[9] = me;
                ds.Save();
            }
            return Put(fileName, d[10], length);
        }

        /// <summary>Copies this user's checked-out local copy back into the datasource and releases it.</summary>
        public static bool aaApi_CheckInDocument(int projectId, int documentId)
        {
            var ds = Datasource.Open();
            var d = FindDocument(ds, projectId, documentId);
            if (d == null)
            {
                return false;
            }
            if (d[9] != ds.CurrentUserId().ToString())
            {
                return Datasource.Fail("Document not checked out", "Document " + d[4] + " is not checked out to " + Datasource.UserName);
            }
            if (!File.Exists(d[10]))
            {
                return Datasource.Fail("File not found", "The local copy " + d[10] + " is gone");
            }
            Copy(d[10], ds.ServerFile(d));
            d[9] = "";
            d[10] = "";
            ds.Save();
            return true;
        }

        /// <summary>Copies the document into the working folder without checking it out (a copy checked out
        /// to this user is left as it is).</summary>
        public static bool aaApi_CopyOutDocument(int projectId, int documentId, string workdir, StringBuilder fileName, int length)
        {
            var ds = Datasource.Open();
            var d = FindDocument(ds, projectId, documentId);
            if (d == null)
            {
                return false;
            }
            var local = d[9] == ds.CurrentUserId().ToString() ? d[10] : Copy(ds.ServerFile(d), ds.LocalFile(d, workdir ?? ""));
            return Put(fileName, local, length);
        }

        /// <summary>Copies out count documents, given as AADOC_ITEMs at items; fileName gets the last one's local copy.</summary>
        public static bool aaApi_CopyOutDocuments(ulong flags, int count, IntPtr items, StringBuilder workdir, StringBuilder fileName, int length)
        {
            var all = true;
            for (int i = 0; i < count; i++)
            {
                var item = (AADOC_ITEM)Marshal.PtrToStructure(items + i * Marshal.SizeOf(typeof(AADOC_ITEM)), typeof(AADOC_ITEM));
                all &= aaApi_CopyOutDocument(item.lProjectId, item.lDocumentId, workdir?.ToString(), fileName, length);
            }
            return all;
        }

        /// <summary>Copies the document into the folder workdir itself.</summary>
        public static bool aaApi_FetchDocumentFromServer(PWConstants.FetchDocumentFlags flags, int projectId, int documentId, string workdir, StringBuilder fileName, int length)
        {
            var ds = Datasource.Open();
            var d = FindDocument(ds, projectId, documentId);
            return d != null && Put(fileName, Copy(ds.ServerFile(d), Path.Combine(workdir ?? Datasource.WorkDir, d[4])), length);
        }

        public static bool aaApi_IsDocumentCheckedOutToMe(int projectId, int documentId, ref bool checkedOutToMe)
        {
            var ds = Datasource.Open();
            var d = FindDocument(ds, projectId, documentId);
            if (d == null)
            {
                return false;
            }
            checkedOutToMe = d[9] == ds.CurrentUserId().ToString();
            return true;
        }

        /// <summary>Opens the document's local copy (checked out unless readOnly) with the program the
        /// system associates with it.</summary>
        public static bool aaApi_OpenDocument(int projectId, int documentId, bool readOnly)
        {
            var file = new StringBuilder();
            if (!(readOnly ? aaApi_CopyOutDocument(projectId, documentId, null, file, 4096) : aaApi_CheckOutDocument(projectId, documentId, null, file, 4096)))
            {
                return false;
            }
            try
            {
                Process.Start(new ProcessStartInfo(file.ToString()) { UseShellExecute = true });
                return true;
            }
            catch (Exception e)
            {
                return Datasource.Fail("Cannot open document", e.Message);
            }
        }

        /// <summary>Starts application with the document's local copy (localFile, else copied out) followed by parameters.</summary>
        public static bool aaApi_StartPartnerApplication(string application, string parameters, string localFile, int projectId, int documentId, int flags, bool wait)
        {
            var file = new StringBuilder(localFile ?? "");
            if (!File.Exists(file.ToString()) && !aaApi_CopyOutDocument(projectId, documentId, null, file, 4096))
            {
                return false;
            }
            try
            {
                var process = Process.Start(new ProcessStartInfo(application, "\"" + file + "\" " + parameters) { UseShellExecute = false });
                if (wait)
                {
                    process.WaitForExit();
                }
                return true;
            }
            catch (Exception e)
            {
                return Datasource.Fail("Cannot start " + application, e.Message);
            }
        }

        /// <summary>The id of the application that the file extension is linked to (linked at first use).</summary>
        public static int aaApi_GetFExtensionApplication(StringBuilder extension)
        {
            var ds = Datasource.Open();
            if (ds == null)
            {
                return 0;
            }
            var ext = extension.ToString().TrimStart('.').ToLowerInvariant();
            var a = ds.Of("A").FirstOrDefault(r => r[2] == ext);
            if (a == null)
            {
                a = new[] { "A", ds.NextId("A").ToString(), ext };
                ds.Records.Add(a);
                ds.Save();
            }
            return Datasource.Int(a, 1);
        }

        // Check-out locations, users and user settings.

        /// <summary>Type "CO": the user holding the document checked out (any user when userId is -1).</summary>
        public static int aaApi_SelectLocationsByProp(int projectId, int documentId, int userId, string type, string node, string path)
        {
            var ds = Datasource.Open();
            var d = FindDocument(ds, projectId, documentId);
            if (d == null)
            {
                return -1;
            }
            var rows = new List<Dictionary<int, object>>();
            if (type == "CO" && d[9] != "" && (userId == -1 || d[9] == userId.ToString()))
            {
                rows.Add(new Dictionary<int, object> { [5] = Datasource.Int(d, 9) });
            }
            return Select(ref locations, rows);
        }

        public static int aaApi_GetLocationNumericProperty(int propertyId, int index) => Get(locations, propertyId, index, 0);

        public static int aaApi_SelectUser(int userId)
        {
            var ds = Datasource.Open();
            if (ds == null)
            {
                return -1;
            }
            var u = ds.Of("U").FirstOrDefault(r => Datasource.Int(r, 1) == userId);
            if (u == null)
            {
                Datasource.Fail("User not found", "No user with id " + userId);
            }
            return Select(ref users, u == null ? new List<Dictionary<int, object>>() : new List<Dictionary<int, object>> { new Dictionary<int, object> { [1] = userId, [2] = u[2] } });
        }

        public static string aaApi_GetUserStringProperty(int propertyId, int index) => Get<string>(users, propertyId, index, null);

        public static int aaApi_GetCurrentUserId() => Datasource.Open()?.CurrentUserId() ?? 0;

        /// <summary>Setting 171: the working folder.</summary>
        public static bool aaApi_GetUserStringSetting(int settingId, StringBuilder value, int length)
        {
            // Only setting 171 is held, and its value is the same working folder for every user.
            // Any other setting id fails here, whereas the real call returns the user's stored
            // string settings.
            if (settingId != 171)
            {
                return Datasource.Fail("No such setting", "User string setting " + settingId + " is not held");
            }
            return Put(value, Datasource.WorkDir, length);
        }

        public static int aaApi_GetUserNumericSetting(int settingId)
        {
            var ds = Datasource.Open();
            var me = ds?.CurrentUserId().ToString();
            var s = ds?.Of("S").FirstOrDefault(r => r[1] == me && r[2] == settingId.ToString());
            return s == null ? 0 : Datasource.Int(s, 3);
        }

        public static bool aaApi_SetUserNumericSetting(int settingId, int value)
        {
            var ds = Datasource.Open();
            if (ds == null)
            {
                return false;
            }
            var me = ds.CurrentUserId().ToString();
            ds.Records.RemoveAll(r => r[0] == "S" && r[1] == me && r[2] == settingId.ToString());
            ds.Records.Add(new[] { "S", me, settingId.ToString(), value.ToString() });
            ds.Save();
            return true;
        }

        // Data buffers: a document's attributes and references, and the buffers above.

        /// <summary>The document's attributes: property 2 the attribute (8 title, 11 comment), 4 its value.</summary>
        public static IntPtr aaApi_PropValueDataBufferSelectByDoc(Guid documentGuid)
        {
            var ds = Datasource.Open();
            var d = FindDocument(ds, documentGuid);
            if (d == null)
            {
                return IntPtr.Zero;
            }
            var rows = new List<Dictionary<int, object>>();
            if (d[7] != "") rows.Add(new Dictionary<int, object> { [2] = 8, [4] = d[7] });
            if (d[8] != "") rows.Add(new Dictionary<int, object> { [2] = 11, [4] = d[8] });
            return NewBuffer(rows);
        }

        /// <summary>The document's references (R records) and theirs, nested down to nest level depth (0: the document's own).
        /// Properties: 1 master element id, 2 master GUID, 3 master model id, 4 child GUID, 5 child model
        /// id, 6 nest depth (0 for the document's own), 7 reference type, 8 flags.</summary>
        public static IntPtr aaApi_GUIDSelectNestedReferencesDataBuffer(ref Guid documentGuid, PWConstants.ReferenceListFlags flags, int depth)
        {
            var ds = Datasource.Open();
            if (FindDocument(ds, documentGuid) == null)
            {
                return IntPtr.Zero;
            }
            var rows = new List<Dictionary<int, object>>();
            var seen = new HashSet<Guid> { documentGuid };
            var level = new List<Guid> { documentGuid };
            for (int nest = 0; level.Count > 0 && nest <= depth; nest++)
            {
                var next = new List<Guid>();
                foreach (var r in ds.Of("R").Where(r => Guid.TryParse(r[1], out var m) && level.Contains(m)))
                {
                    var child = Guid.Parse(r[2]);
                    rows.Add(new Dictionary<int, object>
                    {
                        [1] = ulong.Parse(Datasource.Field(r, 5) == "" ? "0" : r[5]),
                        [2] = Guid.Parse(r[1]),
                        [3] = Datasource.Int(r, 3),
                        [4] = child,
                        [5] = Datasource.Int(r, 4),
                        [6] = nest,
                        [7] = Datasource.Int(r, 6),
                        [8] = Datasource.Int(r, 7)
                    });
                    if (seen.Add(child))
                    {
                        next.Add(child);
                    }
                }
                level = next;
            }
            return NewBuffer(rows);
        }

        public static int aaApi_DmsDataBufferGetCount(IntPtr buffer)
        {
            var rows = Buffer(buffer);
            return rows == null ? -1 : rows.Count;
        }

        public static int aaApi_DmsDataBufferGetNumericProperty(IntPtr buffer, int propertyId, int index) => Get(Buffer(buffer), propertyId, index, 0);
        public static string aaApi_DmsDataBufferGetStringProperty(IntPtr buffer, int propertyId, int index) => Get<string>(Buffer(buffer), propertyId, index, null);
        public static Guid aaApi_DmsDataBufferGetGuidProperty(IntPtr buffer, int propertyId, int index) => Get(Buffer(buffer), propertyId, index, Guid.Empty);
        public static ulong aaApi_DmsDataBufferGetUint64Property(IntPtr buffer, int propertyId, int index) => Get(Buffer(buffer), propertyId, index, 0UL);

        public static void aaApi_DmsDataBufferFree(IntPtr buffer)
        {
            buffers.Remove(buffer);
        }
    }
}
