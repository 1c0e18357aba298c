// Stand-in for the document server's client API (not a rebuild): the constants and flag types that
// the parts pass to PWWrappers. Only the members the parts use.
using System;

namespace ODOTPWWrappers
{
    public static class PWConstants
    {
        // Dialog answers, as the Win32 dialog results.
        public const int IDOK = 1;
        public const int IDCANCEL = 2;
        public const int IDABORT = 3;

        [Flags]
        public enum FetchDocumentFlags
        {
            View = 1,
            GiveOut = 2
        }

        [Flags]
        public enum ReferenceListFlags
        {
            FromReferenceInfo = 1,
            FromSetInfo = 2
        }

        public enum AccessObjectTypes
        {
            ePWAccessObject_Project = 1
        }

        [Flags]
        public enum AccessRightsFlags : uint
        {
            ePWAccessRight_Delete = 4
        }

        // Project numeric property numbers beyond id (1): the parent folder's id and its document id.
        public enum ePWProject_NumericPropId
        {
            ePWProject_NumericPropId_ProjectAncestorPId = 30,
            ePWProject_NumericPropId_ProjectAncestorDocId = 31
        }

        // What PWHelpers.getPWdocs puts in each row.
        public enum getPWDocsreturnOptions
        {
            retDocIDProjID
        }
    }
}
