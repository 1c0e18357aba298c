/*
 * Registers a MicroStation add-in whose Run method stores the loaded instance and the project's
 * resource manager in static fields and returns 0. The static Instance and ResourceManager
 * properties hand those out to other code.
 */
using System;
using Bentley.MicroStation.AddIn;
using Bentley.MstnPlatformNET;
using CreateDesignFiles.Properties;
using System.Resources;

namespace CreateDesignFiles
{
	[AddIn(MdlTaskID = "CreateDesignFilesApp", KeyinTree = "CreateDesignFiles.commands.xml")]
	public class CreateDesignFilesApp : AddIn
    {
		static CreateDesignFilesApp s_CreateDesignFilesApp;
		static ResourceManager s_ResourceManager;
		CreateDesignFilesApp(IntPtr mdlDesc)
		: base(mdlDesc)
		{
		}
		protected override int Run(String[] commandLine)
		{
			// Instance and ResourceManager return null until Run has set them.
			s_CreateDesignFilesApp = this;

			s_ResourceManager = Resources.ResourceManager;

			return 0;
		}
		internal static CreateDesignFilesApp Instance
		{
			get { return s_CreateDesignFilesApp; }
		}

		internal static ResourceManager ResourceManager
		{ 
			get { return s_ResourceManager; }
		}
	}
}
