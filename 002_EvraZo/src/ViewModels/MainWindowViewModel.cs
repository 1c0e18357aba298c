using System.Collections.Generic;
using System.Windows.Input;
using Bentley.DgnPlatformNET;
using Bentley.MstnPlatformNET.InteropServices;
using EvraZo.Globals;
using EvraZo.Views;

namespace EvraZo.ViewModels
{
    /// <summary>
    /// The window's inputs for the two tools, and the commands that start them in the host. The
    /// window creates it as its DataContext, and the session settings are read then.
    /// </summary>
    public class MainWindowViewModel
    {
        public MainWindowViewModel()
        {
            // Under ProjectWise the work set folder is a local working copy (PW_WORKDIR defined).
            GlobalVars.isPW = ConfigurationManager.IsVariableDefined("PW_WORKDIR");
            GlobalVars.dscriptPath = ConfigurationManager.GetVariable("_USTN_WORKSETROOT").TrimEnd('\\', '/') + "\\";
            PlaceSealCommand = new RelayCommand(PlaceSeal);
            PlaceSignatureCommand = new RelayCommand(PlaceSignature);
        }

        // Place Seal
        public bool IsEngineer { get; set; } = true;
        public bool IsSurveyor { get; set; }
        public bool IsLandscapeArchitect { get; set; }
        public string Title { get; set; } = "";
        public string SubTitle { get; set; } = "";
        public string Name1 { get; set; } = "";
        public string Name2 { get; set; } = "";
        public string Name3 { get; set; } = "";
        public string LicenseNo { get; set; } = "";
        public double Scale { get; set; } = 1;
        public List<string> PlacementLocations { get; } = new List<string> { "Bottom Left", "Bottom Right" };
        public string PlacementLocation { get; set; } = "Bottom Left";
        public List<string> SealColors { get; } = new List<string> { "Black", "Blue" };
        public string SealColor { get; set; } = "Black";
        public ICommand PlaceSealCommand { get; }

        // Place Signature
        public string Title1 { get; set; } = "";
        public string Title2 { get; set; } = "";
        public ICommand PlaceSignatureCommand { get; }

        private void PlaceSeal()
        {
            Utilities.ComApp.CommandState.StartPrimitive(new placeCellPrimitiveClass(IsEngineer, IsSurveyor, IsLandscapeArchitect, Title, SubTitle, Name1, Name2, Name3, LicenseNo, Scale, PlacementLocation, SealColor));
        }

        private void PlaceSignature()
        {
            Utilities.ComApp.CommandState.StartPrimitive(new placeSignaturePrimitiveClass(Title1, Title2));
        }
    }
}
