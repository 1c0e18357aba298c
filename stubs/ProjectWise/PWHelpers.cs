// Stand-in for the document server's client API (not a rebuild): the wrapper library's helpers that the
// parts call, built on PWWrappers.
using System;

namespace ODOTPWWrappers
{
    public static class PWHelpers
    {
        public static bool GetIdsFromGuidString(string guid, ref int projectId, ref int documentId) => false;
        public static string getPWFolderAddress(int projectId) => null;
        public static string[,] getPWdocs(int projectId, bool recursive, PWConstants.getPWDocsreturnOptions option) => new string[0, 2];
    }
}
