// Stand-in for the CAD host's add-in base (not a rebuild): the host stand-in creates the add-in
// through its IntPtr constructor and calls Run with the command line.
using System;

namespace Bentley.MstnPlatformNET
{
    public enum MdlApplicationType
    {
        MicroStation = 0,
        InitApp = 1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }

        /// <summary>Name of the embedded key-in table (commands.xml) resource.</summary>
        public string KeyinTree { get; set; }
    }

    public abstract class AddIn
    {
        protected AddIn(IntPtr mdlDesc)
        {
        }

        public MdlApplicationType ApplicationType { get; internal set; } = MdlApplicationType.MicroStation;

        protected abstract int Run(string[] commandLine);

        internal int InvokeRun(string[] commandLine)
        {
            return Run(commandLine);
        }
    }
}
