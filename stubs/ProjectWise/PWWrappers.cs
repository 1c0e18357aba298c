// Stand-in for the document server's client API (not a rebuild): the aaApi_* functions that parts 001,
// 002 and 004 call, over the local-folder datasource of Datasource.cs. Only the members the parts call.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ODOTPWWrappers
{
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

        public static bool aaApi_Initialize(uint ulModule) => false;
        public static IntPtr aaApi_LoginDlgExt(IntPtr hWnd, string title, int flags, string dataSource, int dataSourceLength, string user, string password, string schema) => IntPtr.Zero;
        public static bool aaApi_LogoutByHandle(IntPtr hDataSource) => false;
        public static IntPtr aaApi_GetActiveDatasource() => IntPtr.Zero;
        public static bool aaApi_GetActiveDatasourceName(StringBuilder name, int length) => false;
        public static IntPtr aaApi_SelectDataSourceDataBufferByHandle(IntPtr hDataSource) => IntPtr.Zero;
        public static string aaApi_GetLastErrorMessage() => "";
        public static string aaApi_GetLastErrorDetail() => "";

        public static int aaApi_SelectProject(int projectId) => -1;
        public static int aaApi_SelectChildProjects(int projectId) => -1;
        public static int aaApi_GetProjectNumericProperty(int propertyId, int index) => 0;
        public static string aaApi_GetProjectStringProperty(int propertyId, int index) => null;
        public static bool aaApi_GetProjectNamePath2(int projectId, bool useDesc, char separator, StringBuilder path, int length) => false;
        public static int aaApi_GetProjectIdByNamePath(string path) => -1;
        public static IntPtr aaApi_SelectProjectDataBufferChilds2(int projectId, bool recursive) => IntPtr.Zero;
        public static int aaApi_SelectProjectDlg2(IntPtr hWnd, string title, string reserved, uint flags, IntPtr reserved2, ref int projectId) => PWConstants.IDCANCEL;
        public static int aaApi_GetWorkspaceProfileId(int projectId, int documentId) => -1;
        public static bool aaApi_PurgeProjectCopy(int projectId, int userId, bool recursive) => false;
        public static uint aaApi_GetAccessMaskForUser(PWConstants.AccessObjectTypes objectType, int projectId, int documentId, int ancestorPIdPosition, int ancestorDocIdPosition, int userId) => 0;

        public static int aaApi_SelectDocumentsByProjectId(int projectId) => -1;
        public static int aaApi_SelectDocument(int projectId, int documentId) => -1;
        public static int aaApi_GetDocumentNumericProperty(int propertyId, int index) => 0;
        public static string aaApi_GetDocumentStringProperty(int propertyId, int index) => null;
        public static Guid aaApi_GetDocumentGuidProperty(int propertyId, int index) => Guid.Empty;
        public static bool aaApi_GetDocumentNamePath2(int projectId, int documentId, bool useDesc, char separator, StringBuilder path, int length) => false;
        public static bool aaApi_GetDocumentFileName(int projectId, int documentId, StringBuilder fileName, int length) => false;
        public static int aaApi_SelectDocumentDlg(IntPtr hWnd, StringBuilder title, int filter, ref int projectId, ref int documentId) => PWConstants.IDCANCEL;
        public static bool aaApi_CreateDocument(ref int documentId, int projectId, int storageId, int fileType, int itemType, int applicationId, int departmentId, int workspaceProfileId, string sourceFile, string fileName, string name, string description, string version, bool leaveOut, uint flags, StringBuilder workingFile, int length, ref int attributeId) => false;
        public static bool aaApi_CheckOutDocument(int projectId, int documentId, string workdir, StringBuilder fileName, int length) => false;
        public static bool aaApi_CheckInDocument(int projectId, int documentId) => false;
        public static bool aaApi_CopyOutDocument(int projectId, int documentId, string workdir, StringBuilder fileName, int length) => false;
        public static bool aaApi_CopyOutDocuments(ulong flags, int count, IntPtr items, StringBuilder workdir, StringBuilder fileName, int length) => false;
        public static bool aaApi_FetchDocumentFromServer(PWConstants.FetchDocumentFlags flags, int projectId, int documentId, string workdir, StringBuilder fileName, int length) => false;
        public static bool aaApi_IsDocumentCheckedOutToMe(int projectId, int documentId, ref bool checkedOutToMe) => false;
        public static bool aaApi_OpenDocument(int projectId, int documentId, bool readOnly) => false;
        public static bool aaApi_StartPartnerApplication(string application, string parameters, string localFile, int projectId, int documentId, int flags, bool wait) => false;
        public static int aaApi_GetFExtensionApplication(StringBuilder extension) => 0;

        public static int aaApi_SelectLocationsByProp(int projectId, int documentId, int userId, string type, string node, string path) => -1;
        public static int aaApi_GetLocationNumericProperty(int propertyId, int index) => 0;
        public static int aaApi_SelectUser(int userId) => -1;
        public static string aaApi_GetUserStringProperty(int propertyId, int index) => null;
        public static int aaApi_GetCurrentUserId() => 0;
        public static bool aaApi_GetUserStringSetting(int settingId, StringBuilder value, int length) => false;
        public static int aaApi_GetUserNumericSetting(int settingId) => 0;
        public static bool aaApi_SetUserNumericSetting(int settingId, int value) => false;

        public static IntPtr aaApi_PropValueDataBufferSelectByDoc(Guid documentGuid) => IntPtr.Zero;
        public static IntPtr aaApi_GUIDSelectNestedReferencesDataBuffer(ref Guid documentGuid, PWConstants.ReferenceListFlags flags, int depth) => IntPtr.Zero;
        public static int aaApi_DmsDataBufferGetCount(IntPtr buffer) => -1;
        public static int aaApi_DmsDataBufferGetNumericProperty(IntPtr buffer, int propertyId, int index) => 0;
        public static string aaApi_DmsDataBufferGetStringProperty(IntPtr buffer, int propertyId, int index) => null;
        public static Guid aaApi_DmsDataBufferGetGuidProperty(IntPtr buffer, int propertyId, int index) => Guid.Empty;
        public static ulong aaApi_DmsDataBufferGetUint64Property(IntPtr buffer, int propertyId, int index) => 0;
        public static void aaApi_DmsDataBufferFree(IntPtr buffer) { }
    }
}
