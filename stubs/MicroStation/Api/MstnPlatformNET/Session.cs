// Stand-in for the CAD host's session (not a rebuild): the active design file, which the host
// program opens from a .dgn file named on its command line, and the COM application object.
using Bentley.DgnPlatformNET;

namespace Bentley.MstnPlatformNET
{
    public sealed class Session
    {
        private Session()
        {
        }

        public static Session Instance { get; } = new Session();

        /// <summary>Set when an add-in ends the session (the COM application's Quit).</summary>
        internal bool QuitRequested { get; set; }

        /// <summary>The active design file, loaded; null when none is open.</summary>
        internal DgnFile ActiveFile { get; private set; }

        public DgnFile GetActiveDgnFile()
        {
            return ActiveFile;
        }

        /// <summary>Makes a design file the active one; false when it does not load.</summary>
        internal bool Open(string fileName, bool readOnly)
        {
            DgnFile file = DgnFile.Create(DgnDocument.CreateForLocalFile(fileName), readOnly ? DgnFileOpenMode.ReadOnly : DgnFileOpenMode.ReadWrite).DgnFile;
            file.LoadDgnFile(out StatusInt status);
            if (status != StatusInt.Success)
                return false;
            ActiveFile = file;
            return true;
        }
    }
}

namespace Bentley.MstnPlatformNET.InteropServices
{
    public static class Utilities
    {
        /// <summary>The host's COM application object.</summary>
        public static Bentley.Interop.MicroStationDGN.Application ComApp { get; } = new Bentley.Interop.MicroStationDGN.ApplicationObject();
    }
}
