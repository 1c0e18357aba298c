// Stand-in for the document server's client API (not a rebuild): the datasource, kept in a local folder.
//
// Environment variables:
//   PW_DATASOURCE       the datasource folder. Its folders, at any depth, are the projects; the files in
//                       them are the documents. Files directly in the datasource folder are not documents.
//   PW_WORKDIR          the working folder, user setting 171 (default: <temp folder>/pw_workdir). A
//                       document's local copy is <working folder>/dmsNNNNN/<file name>, NNNNN the
//                       project id (d + 7 digits above 99999).
//   PW_USER             the current user's name (default: the system user name).
//   PW_SELECT_PROJECT   the project select dialog's answer: a project's name path ("A\B"). Unset: cancel.
//   PW_SELECT_DOCUMENT  the document select dialog's answer: a document's name path ("A\B\file.xls").
//                       Unset: cancel.
//
// Index file: pwindex.txt in the datasource folder keeps ids and what the folder can't hold. Every call
// reads it, adds the folders and files that are new (next free id, in name order), drops those that are
// gone and writes it back. One record a line, fields separated by tabs, empty field = none:
//   P  id  name path ("A\B")  workspace profile id
//   D  id  project id  GUID  file name  name  description  title  comment  checked out to (user id)  local copy
//   U  id  user name
//   A  id  file extension (application of an extension)
//   S  user id  setting id  numeric value
//   R  master GUID  child GUID  master model id  child model id  master element id  reference type  flags
//      (a reference from one document to another; written by hand or by a test)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ODOTPWWrappers
{
    internal class Datasource
    {
        internal const string IndexFileName = "pwindex.txt";

        internal string Root;
        internal List<string[]> Records = new List<string[]>();
        private string loaded = "";

        internal static string LastMessage = "", LastDetail = "";

        internal static bool Fail(string message, string detail)
        {
            LastMessage = message;
            LastDetail = detail;
            return false;
        }

        internal static string WorkDir
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("PW_WORKDIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "pw_workdir") : dir;
            }
        }

        internal static string UserName
        {
            get
            {
                var user = Environment.GetEnvironmentVariable("PW_USER");
                return string.IsNullOrEmpty(user) ? Environment.UserName : user;
            }
        }

        /// <summary>Reads the index and brings it up to date with the folder; null (and the last error
        /// set) when no datasource folder is configured.</summary>
        internal static Datasource Open()
        {
            LastMessage = LastDetail = "";
            var root = Environment.GetEnvironmentVariable("PW_DATASOURCE");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                Fail("No datasource", "PW_DATASOURCE does not name a folder: " + root);
                return null;
            }
            var ds = new Datasource { Root = Path.GetFullPath(root) };
            var index = Path.Combine(ds.Root, IndexFileName);
            if (File.Exists(index))
            {
                ds.loaded = File.ReadAllText(index);
                ds.Records = ds.loaded.Split('\n').Where(l => l.Trim().Length > 0)
                    .Select(l => l.TrimEnd('\r').Split('\t')).ToList();
            }
            ds.Scan();
            ds.Save();
            return ds;
        }

        private void Scan()
        {
            Records.RemoveAll(r => r[0] == "P" && !Directory.Exists(ProjectFolder(r)));
            var gone = Of("D").Where(r => Project(Int(r, 2)) == null || !File.Exists(ServerFile(r))).ToList();
            Records.RemoveAll(gone.Contains);
            foreach (var dir in Directory.GetDirectories(Root, "*", SearchOption.AllDirectories).OrderBy(d => d, StringComparer.Ordinal))
            {
                var path = dir.Substring(Root.Length).Trim(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '\\');
                if (ProjectByPath(path) == null)
                {
                    Records.Add(new[] { "P", NextId("P").ToString(), path, "0" });
                }
            }
            foreach (var p in Of("P").ToList())
            {
                foreach (var file in Directory.GetFiles(ProjectFolder(p)).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var name = Path.GetFileName(file);
                    if (!Documents(Int(p, 1)).Any(d => d[4] == name))
                    {
                        AddDocument(Int(p, 1), name, name, "");
                    }
                }
            }
        }

        internal void Save()
        {
            var text = string.Concat(Records.Select(r => string.Join("\t", r.Select(f => (f ?? "").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' '))) + "\n"));
            if (text != loaded)
            {
                File.WriteAllText(Path.Combine(Root, IndexFileName), text);
                loaded = text;
            }
        }

        internal IEnumerable<string[]> Of(string kind) => Records.Where(r => r[0] == kind);

        internal static int Int(string[] r, int field) => field < r.Length && int.TryParse(r[field], out var v) ? v : 0;

        internal static string Field(string[] r, int field) => field < r.Length ? r[field] : "";

        internal int NextId(string kind) => Of(kind).Select(r => Int(r, 1)).DefaultIfEmpty(0).Max() + 1;

        internal string[] Project(int id) => Of("P").FirstOrDefault(r => Int(r, 1) == id);

        internal string[] ProjectByPath(string path)
        {
            path = (path ?? "").Replace('/', '\\').Trim('\\');
            return Of("P").FirstOrDefault(r => string.Equals(r[2], path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The projects under the project, at any depth.</summary>
        internal IEnumerable<string[]> Descendants(int id)
        {
            var parent = Project(id);
            return Of("P").Where(r => parent != null && r[2].StartsWith(parent[2] + "\\", StringComparison.OrdinalIgnoreCase));
        }

        internal IEnumerable<string[]> ChildProjects(int id) => Descendants(id).Where(r => ParentId(r) == id);

        internal int ParentId(string[] p)
        {
            var cut = p[2].LastIndexOf('\\');
            return cut < 0 ? 0 : Int(ProjectByPath(p[2].Substring(0, cut)), 1);
        }

        internal string ProjectFolder(string[] p) => Path.Combine(Root, p[2].Replace('\\', Path.DirectorySeparatorChar));

        internal IEnumerable<string[]> Documents(int projectId) => Of("D").Where(r => Int(r, 2) == projectId);

        /// <summary>The project's documents, and with recursive those of the projects under it.</summary>
        internal IEnumerable<string[]> Documents(int projectId, bool recursive) =>
            new[] { projectId }.Concat(recursive ? Descendants(projectId).Select(p => Int(p, 1)) : new int[0]).SelectMany(Documents);

        internal string[] Document(int projectId, int documentId) => Documents(projectId).FirstOrDefault(r => Int(r, 1) == documentId);

        internal string[] DocumentByGuid(Guid guid) => Of("D").FirstOrDefault(r => Guid.TryParse(r[3], out var g) && g == guid);

        internal string ServerFile(string[] d) => Path.Combine(ProjectFolder(Project(Int(d, 2))), d[4]);

        internal string[] AddDocument(int projectId, string fileName, string name, string description)
        {
            var d = new[] { "D", NextId("D").ToString(), projectId.ToString(), Guid.NewGuid().ToString(), fileName, name, description, "", "", "", "" };
            Records.Add(d);
            return d;
        }

        /// <summary>The document's local copy: where it is checked out to this user, else its place in the
        /// working folder (workdir, or setting 171 when null or empty).</summary>
        internal string LocalFile(string[] d, string workdir = null)
        {
            if (workdir == null && Field(d, 9) == CurrentUserId().ToString() && Field(d, 10) != "")
            {
                return d[10];
            }
            var id = Int(d, 2);
            var dms = id.ToString().Length <= 5 ? "dms" + id.ToString("00000") : "d" + id.ToString("0000000");
            return Path.Combine(string.IsNullOrEmpty(workdir) ? WorkDir : workdir, dms, d[4]);
        }

        internal int UserId(string name)
        {
            var u = Of("U").FirstOrDefault(r => string.Equals(r[2], name, StringComparison.OrdinalIgnoreCase));
            if (u == null)
            {
                u = new[] { "U", NextId("U").ToString(), name };
                Records.Add(u);
                Save();
            }
            return Int(u, 1);
        }

        internal int CurrentUserId() => UserId(UserName);
    }
}
