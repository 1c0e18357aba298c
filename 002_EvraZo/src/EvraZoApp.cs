/*
 * Registers a host add-in whose keyin table is named in the attribute. When the host calls Run, it
 * stores the loaded instance and the resource manager in statics. The Keyins handlers send the
 * open and close commands to the WPF main window.
 */
using System;
using System.Resources;
using Bentley.MstnPlatformNET;


namespace EvraZo
{
	[AddIn(MdlTaskID = "EvraZoApp", KeyinTree = "EvraZo.commands.xml")]
	public class EvraZoApp : AddIn
    {
        #region Variables

        private static EvraZoApp s_EvraZoApp;
            static ResourceManager s_ResourceManager;

        #endregion

        private EvraZoApp(IntPtr mdlDesc) : base(mdlDesc)
        {
        }

		#region Public Methods

		protected override int Run(String[] commandLine)
        {
            // Instance stays null until Run executes, and MainWindowView's constructor passes it
            // to the interop helper when attaching.
            s_EvraZoApp = this;
            s_ResourceManager = EvraZo.Properties.Resources.ResourceManager;

            return 0;
        }
        #endregion

        #region Properties

        internal static EvraZoApp Instance
        {
            get { return s_EvraZoApp; }
        }
        internal static ResourceManager ResourceManager
        {
            get { return s_ResourceManager; }
        }

        #endregion
    }

    class Keyins
    {
        /// <summary>
        /// Opens or displays the main wpf window.
        /// </summary>
        /// <param name="unparsed">Unparsed parameters are not used.</param>
        public static void Open(string unparsed)
        {
            // Both handlers forward the unparsed text unchanged, and the window methods never read
            // it.
            EvraZo.Views.MainWindowView.OpenWindow(unparsed);
        }

        public static void Close(string unparsed)
        {
            EvraZo.Views.MainWindowView.CloseWindow(unparsed);
        }
    }

}
