// Stand-in for the document server's client API (not a rebuild): the wrapper library's helpers that the
// parts call, over the datasource of Datasource.cs.
using System;
using System.IO;
using System.Linq;

namespace ODOTPWWrappers
{
    public static class PWHelpers
    {
        /// <summary>The project and document ids of the document with this GUID; false when there is none.</summary>
        public static bool GetIdsFromGuidString(string guid, ref int projectId, ref int documentId)
        {
            var d = PWWrappers.FindDocument(Datasource.Open(), Guid.TryParse(guid, out var g) ? g : Guid.Empty);
            if (d == null)
            {
                return false;
            }
            projectId = Datasource.Int(d, 2);
            documentId = Datasource.Int(d, 1);
            return true;
        }

        /// <summary>The project's address, pw:\\datasource\name path\; null when there is no such project.</summary>
        public static string getPWFolderAddress(int projectId)
        {
            var ds = Datasource.Open();
            var p = PWWrappers.FindProject(ds, projectId);
            return p == null ? null : "pw:\\\\" + Path.GetFileName(ds.Root) + "\\" + p[2] + "\\";
        }

        /// <summary>One row per document of the project (and of its subprojects when recursive):
        /// retDocIDProjID gives [project id, document id].</summary>
        public static string[,] getPWdocs(int projectId, bool recursive, PWConstants.getPWDocsreturnOptions option)
        {
            var ds = Datasource.Open();
            if (PWWrappers.FindProject(ds, projectId) == null)
            {
                return new string[0, 2];
            }
            var docs = ds.Documents(projectId, recursive).ToList();
            var result = new string[docs.Count, 2];
            for (int i = 0; i < docs.Count; i++)
            {
                result[i, 0] = docs[i][2];
                result[i, 1] = docs[i][1];
            }
            return result;
        }
    }
}
