/*
 * Runs the main window of a map tool that looks up locations for the project ID typed into the
 * window, builds a map image and a KMZ file for the chosen locations, and places the saved image
 * into the open MicroStation design. Typing in the numeric boxes is checked as it happens, and
 * rejected edits are rolled back using the last accepted text and caret kept in MyGlobals. Leaving
 * the project ID box loads locations and enables map and KMZ creation. Generate fills the two
 * image streams that Save merges into a PNG, and Attach places that PNG, so the buttons are
 * enabled in that order.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;
using Microsoft.VisualBasic;
using MicroStationDGN = Bentley.Interop.MicroStationDGN;

namespace ProjectMap
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Win32 P/Invoke declaration of SetWindowLong from user32, which writes a window attribute
        /// at index nIndex and returns the previous value.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SetWindowLong(HandleRef hWnd, int nIndex, HandleRef dwNewLong);
        public MainWindow()
        {
            InitializeComponent();
        }
        private void Window_Initialized(object sender, EventArgs e)
        {
            // get App version
            AssemblyInfo ai = new AssemblyInfo();
            MyGlobals.AppVersion = MyGlobals.AppName + "." + ai.AssemblyVersion;

            // initialize varialbles for already selected values...
            MyGlobals.skiptriggerPID = false;
            // These flags are cleared before the default texts below are assigned, because each
            // assignment raises the matching TextChanged handler, and a set flag would make it
            // return without storing the value as the accepted one.
            MyGlobals.skiptriggerBuffer = false;
            MyGlobals.skiptriggerSizeW = false;
            MyGlobals.skiptriggerSizeH = false;

            // default variable values
            txtBuffer.Text = "20";
            txtSizeW.Text = "500";
            txtSizeH.Text = "500";
            txtDPI.Text = "200";

            // initialize variables
            MyGlobals.isPWInitialized = false;
            MyGlobals.isPWLogedIn = false;

            // controls settings..
            btnSave.IsEnabled = false;
            // Save, KMZ, Attach and Generate start disabled; the project ID lookup, a generated
            // map and a saved image each enable the next step.
            btnKMZ.IsEnabled = false;
            btnAttach.IsEnabled = false;
            btnGenerateMap.IsEnabled = false;

            // default color for location point and linear
            ColorPickerPoint.SelectedColor = System.Windows.Media.Colors.Green;
            ColorPickerLinear.SelectedColor = System.Windows.Media.Colors.Green;

            // The TIMS point and linear attribute lookups run once at start-up, and their results
            // are kept in MyGlobals for the rest of the session.
            Methods methods = new Methods();
            // get TIMS point attributes
            MyGlobals.gotTIMSPointAttr = methods.getTIMSPointsAttributes();
            // get TIMS linear attributes
            MyGlobals.gotTIMSLinearAttr = methods.getTIMSLinearAttributes();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void DialogSettings_Click(object sender, RoutedEventArgs e)
        {
            dlgDefaults dialogWindow = new dlgDefaults();
            dialogWindow.ShowDialog();
        }
        private void KMZSettings_Click(object sender, RoutedEventArgs e)
        {
            KMZSettings dialogWindow = new KMZSettings();
            dialogWindow.ShowDialog();
        }

        private void MenuItemPDF_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start with a web address opens it in the system's default handler; this item
            // opens the PDF guide.
            System.Diagnostics.Process.Start("https://docs.example/pub/Applications/Docs/ProjectMap.pdf");
        }
        private void MenuItemVideo_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://docs.example/pub/Links/ProjectMap.html");
        }
        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            About dialogWindow = new About();
            dialogWindow.ShowDialog();
        }
        private void txtPID_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The caret and selection are recorded on every move so that a rejected edit in
            // txtPID_TextChanged can put them back where they were before the edit.
            MyGlobals.curPIDPos = txtPID.SelectionStart;
            MyGlobals.curPIDSelLength = txtPID.SelectionLength;
        }
        private void txtBuffer_SelectionChanged(object sender, RoutedEventArgs e)
        {
            MyGlobals.curBufferPos = txtBuffer.SelectionStart;
            MyGlobals.curBufferSelLength = txtBuffer.SelectionLength;
        }
        private void txtSizeW_SelectionChanged(object sender, RoutedEventArgs e)
        {
            MyGlobals.curSizeWPos = txtSizeW.SelectionStart;
            MyGlobals.curSizeWSelLength = txtSizeW.SelectionLength;
        }
        private void txtSizeH_SelectionChanged(object sender, RoutedEventArgs e)
        {
            MyGlobals.curSizeHPos = txtSizeH.SelectionStart;
            MyGlobals.curSizeHSelLength = txtSizeH.SelectionLength;
        }
        private void txtDPI_SelectionChanged(object sender, RoutedEventArgs e)
        {
            MyGlobals.curDPIPos = txtDPI.SelectionStart;
            MyGlobals.curDPISelLength = txtDPI.SelectionLength;
        }
        /// <summary>
        /// Accepts or rolls back each edit of the project ID. An accepted edit becomes curPIDValue.
        /// A rejected one restores curPIDValue and the stored caret. Restoring sets Text, which
        /// raises this handler again at once, so skiptriggerPID is set around the restore to make
        /// that nested call return before validating.
        /// </summary>
        private void txtPID_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Methods methods = new Methods();
            var textValue = txtPID.Text;
            if (MyGlobals.skiptriggerPID == true)
            {
                return;
            }

            if (methods.IsTextAllowed(textValue) == false)
            {
                // if text not allowed...
                MyGlobals.skiptriggerPID = true;
                txtPID.Text = MyGlobals.curPIDValue;
                txtPID.SelectionStart = MyGlobals.curPIDPos;
                txtPID.SelectionLength = MyGlobals.curPIDSelLength;
                MyGlobals.skiptriggerPID = false;
            }
            else
            {
                // Only text that passed IsTextAllowed reaches curPIDValue, so curPIDValue always
                // holds the last accepted text.
                MyGlobals.curPIDValue = txtPID.Text;
                MyGlobals.curPIDPos = txtPID.SelectionStart;
                MyGlobals.curPIDSelLength = txtPID.SelectionLength;
            }
        }
        /// <summary>
        /// Same accept-or-rollback pattern as txtPID_TextChanged, for the buffer value that
        /// btnGenerateMap_Click passes to getBoundary.
        /// </summary>
        private void txtBuffer_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Methods methods = new Methods();
            var textValue = txtBuffer.Text;

            if (MyGlobals.skiptriggerBuffer == true)
            {
                return;
            }

            if (methods.IsTextAllowed(textValue) == false)
            {
                // if text not allowed...
                MyGlobals.skiptriggerBuffer = true;
                txtBuffer.Text = MyGlobals.curBufferValue;
                txtBuffer.SelectionStart = MyGlobals.curBufferPos;
                txtBuffer.SelectionLength = MyGlobals.curBufferSelLength;
                MyGlobals.skiptriggerBuffer = false;
            }
            else
            {
                MyGlobals.curBufferValue = txtBuffer.Text;
                MyGlobals.curBufferPos = txtBuffer.SelectionStart;
                MyGlobals.curBufferSelLength = txtBuffer.SelectionLength;
            }
        }
        /// <summary>
        /// Same accept-or-rollback pattern for the map width, which is later passed to the basemap
        /// and project map requests.
        /// </summary>
        private void txtSizeW_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Methods methods = new Methods();
            var textValue = txtSizeW.Text;

            if (MyGlobals.skiptriggerSizeW == true)
            {
                return;
            }

            if (methods.IsTextAllowed(textValue) == false)
            {
                // if text not allowed...
                MyGlobals.skiptriggerSizeW = true;
                txtSizeW.Text = MyGlobals.curSizeWValue;
                txtSizeW.SelectionStart = MyGlobals.curSizeWPos;
                txtSizeW.SelectionLength = MyGlobals.curSizeWSelLength;
                MyGlobals.skiptriggerSizeW = false;
            }
            else
            {
                MyGlobals.curSizeWValue = txtSizeW.Text;
                MyGlobals.curSizeWPos = txtSizeW.SelectionStart;
                MyGlobals.curSizeWSelLength = txtSizeW.SelectionLength;
            }
        }
        /// <summary>
        /// Same accept-or-rollback pattern for the map height, used together with the width in both
        /// map requests.
        /// </summary>
        private void txtSizeH_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Methods methods = new Methods();
            var textValue = txtSizeH.Text;

            if (MyGlobals.skiptriggerSizeH == true)
            {
                return;
            }

            if (methods.IsTextAllowed(textValue) == false)
            {
                // if text not allowed...
                MyGlobals.skiptriggerSizeH = true;
                txtSizeH.Text = MyGlobals.curSizeHValue;
                txtSizeH.SelectionStart = MyGlobals.curSizeHPos;
                txtSizeH.SelectionLength = MyGlobals.curSizeHSelLength;
                MyGlobals.skiptriggerSizeH = false;
            }
            else
            {
                MyGlobals.curSizeHValue = txtSizeH.Text;
                MyGlobals.curSizeHPos = txtSizeH.SelectionStart;
                MyGlobals.curSizeHSelLength = txtSizeH.SelectionLength;
            }
        }
        /// <summary>
        /// Same accept-or-rollback pattern for the DPI, which is used for the map requests and as
        /// the resolution of the saved PNG.
        /// </summary>
        private void txtDPI_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            Methods methods = new Methods();
            var textValue = txtDPI.Text;
            if (MyGlobals.skiptriggerDPI == true)
            {
                return;
            }

            if (methods.IsTextAllowed(textValue) == false)
            {
                // if text not allowed...
                MyGlobals.skiptriggerDPI = true;
                txtDPI.Text = MyGlobals.curDPIValue;
                txtDPI.SelectionStart = MyGlobals.curDPIPos;
                txtDPI.SelectionLength = MyGlobals.curDPISelLength;
                MyGlobals.skiptriggerDPI = false;
            }
            else
            {
                MyGlobals.curDPIValue = txtDPI.Text;
                MyGlobals.curDPIPos = txtDPI.SelectionStart;
                MyGlobals.curDPISelLength = txtDPI.SelectionLength;
            }
        }
        /// <summary>
        /// Paste guard for the text boxes: data with no string form is refused, and a string is
        /// refused when IsTextAllowed rejects it, so the paste never happens and no rollback is
        /// needed.
        /// </summary>
        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                Methods methods = new Methods();
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!methods.IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void txtPID_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the box without changing the ID since the last lookup does nothing, so
            // moving focus in and out does not reload the locations.
            if (MyGlobals.prevPIDValue == txtPID.Text)
                return;

            MyGlobals.prevPIDValue = txtPID.Text;

            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // All point, attribute and selection lists from the previous project are emptied
            // before the new lookup fills them.
            MyGlobals.PointList.Clear();
            MyGlobals.PointAttList.Clear();
            MyGlobals.PointLocPointsList.Clear();
            MyGlobals.LinearAttList.Clear();
            MyGlobals.LinearLocPointsList.Clear();
            MyGlobals.selPointList.Clear();

            // data set source
            if (MyObjectDataProvider != null) MyObjectDataProvider.ObjectInstance = ProjLocations.Instance;
            // The window binds to the provider from the "ProjLoc" resource, which wraps the shared
            // ProjLocations instance. If the resource is not found, DataContext becomes null.
            this.DataContext = MyObjectDataProvider;
            ProjLocations.Instance.GetLocations(null);
            // Map and KMZ buttons are enabled only when the lookup returned at least one location.
            // PIDValueGenerated records the ID these locations belong to, and the KMZ export reads
            // it.
            if (ProjLocations.Instance.ProjectLocations.Count > 0)
            {
                btnGenerateMap.IsEnabled = true;
                MyGlobals.PIDValueGenerated = MyGlobals.curPIDValue;
                btnKMZ.IsEnabled = true;
            }
            else
            {
                btnGenerateMap.IsEnabled = false;
                btnKMZ.IsEnabled = false;
            }

            Mouse.OverrideCursor = null;
        }

        private System.Windows.Data.ObjectDataProvider MyObjectDataProvider
        {
            get
            {
                return TryFindResource("ProjLoc") as System.Windows.Data.ObjectDataProvider;
            }
        }

        /// <summary>
        /// Collects the points and GIS IDs of the selected locations, requests a basemap and a
        /// project map for their bounding area, and shows both images. The order matters:
        /// getBoundary runs after selPointList is filled, and both map calls use its result.
        /// </summary>
        private void btnGenerateMap_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            Methods methods = new Methods();

            
            // clear previous selected points
            MyGlobals.selPointList.Clear();
            // clear previous selected GIS IDs
            MyGlobals.selGISIDs = null;

            // Check if  lbox items are selected, if not, display msgbox.
            if (lboxLocations.SelectedItems.Count > 0) 
            {
                // Every point of every selected location goes into selPointList, and each location
                // adds one "GIS_ID%3D<id>+OR+" clause (%3D is a URL-encoded '='). selGISIDs was
                // set to null above, and in C# null concatenated with a string gives that string.
                foreach (Location aLoc in lboxLocations.SelectedItems)
                {
                    foreach (System.Windows.Point pt in aLoc.propPoints)
                    {
                        MyGlobals.selPointList.Add(pt);
                    }

                    // build selGISIDs
                    MyGlobals.selGISIDs = MyGlobals.selGISIDs + "GIS_ID%3D" + aLoc.propGISID + "+OR+";
                }

                // removed OR at the end of selGISIDs
                MyGlobals.selGISIDs = MyGlobals.selGISIDs.Substring(0, MyGlobals.selGISIDs.Length - 4);
            }
            else
            {
                Mouse.OverrideCursor = null;
                System.Windows.MessageBox.Show("Please select location(s)!");
                return;
            }

            // get boundary
            var boundary = methods.getBoundary(MyGlobals.curBufferValue);

            // get basemap
            methods.getBasemap(boundary, MyGlobals.curDPIValue, MyGlobals.curSizeWValue, MyGlobals.curSizeHValue);

            // get project map
            methods.getProjectMap(MyGlobals.curPIDValue, MyGlobals.curDPIValue, boundary, MyGlobals.curSizeWValue, MyGlobals.curSizeHValue);


            // The displayed images are read from MyGlobals.basemapMS and projectmapMS, the streams
            // the two map requests above leave in MyGlobals.
            var imgOne = new System.Windows.Media.Imaging.BitmapImage();
            imgOne.BeginInit();
            imgOne.StreamSource = MyGlobals.basemapMS;
            imgOne.EndInit();
            imgMap.Source = imgOne;

            var imgTwo = new System.Windows.Media.Imaging.BitmapImage();
            imgTwo.BeginInit();
            imgTwo.StreamSource = MyGlobals.projectmapMS;
            imgTwo.EndInit();
            imgMap2.Source = imgTwo;

            MyGlobals.PIDValueGenerated = MyGlobals.curPIDValue;            
            btnSave.IsEnabled = true;

            // Any earlier saved PNG shows the previous map, so Attach stays off until this map is
            // saved.
            btnAttach.IsEnabled = false; // new image pending attach

            // return cursor to default
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Merges the basemap and the project map into one PNG at a path the user picks. That path
        /// is then stored for btnAttach_Click. Cancelling the dialog returns before the cursor
        /// changes.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            DirMethods methods = new DirMethods();

            Window parentWindow = Window.GetWindow(this);
            var saveLoc = methods.getSaveLoc(parentWindow, "Image files (*.png)|*.png", "ProjectLocationMap.png");

            if (saveLoc == null)
                return;

            // Mouse pointer to wait
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            // The map's images and an earlier save have read both streams, so they are rewound first
            MyGlobals.basemapMS.Seek(0, SeekOrigin.Begin);
            MyGlobals.projectmapMS.Seek(0, SeekOrigin.Begin);
            System.Drawing.Image imgOne = System.Drawing.Image.FromStream(MyGlobals.basemapMS); // background image
            System.Drawing.Image imgTwo = System.Drawing.Image.FromStream(MyGlobals.projectmapMS); // foreground image, project map

            // Seek to begin in order to open the image from the stream
            MyGlobals.projectmapMS.Seek(0, SeekOrigin.Begin);

            // get project map bitmap
            System.Drawing.Bitmap bm2 = new System.Drawing.Bitmap(MyGlobals.projectmapMS);

            // set project map resolution
            bm2.SetResolution(Convert.ToInt32(MyGlobals.curDPIValue), Convert.ToInt32(MyGlobals.curDPIValue));

            // create empty bitmap
            System.Drawing.Bitmap bm = new System.Drawing.Bitmap(imgOne.Width, imgOne.Height);

            // set bitmap resolution
            bm.SetResolution(Convert.ToInt32(MyGlobals.curDPIValue), Convert.ToInt32(MyGlobals.curDPIValue));

            // combine base image (baseman) and foreground (project map) image
            using (System.Drawing.Graphics grp = System.Drawing.Graphics.FromImage(bm))
            {
                // Drawing order sets layering: the basemap first, then the project map on top,
                // both at the top-left corner.
                grp.DrawImage(imgOne, 0, 0);
                grp.DrawImage(bm2, 0, 0);
                bm.Save(saveLoc);
            }
            imgOne.Dispose();
            imgTwo.Dispose();
            bm2.Dispose();
            bm.Dispose();

            // Attach uses this path, so Attach is enabled only after a successful save.
            MyGlobals.ImageSavedname = saveLoc;
            btnAttach.IsEnabled = true;

            System.Windows.MessageBox.Show("Process Complete");

            // Mouse pointer to normal
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
        /// <summary>
        /// Builds a KMZ for the ID whose locations were last loaded or mapped, then moves it from
        /// the temp folder to the chosen path. The suggested file name uses the ID currently typed,
        /// which may differ from that ID.
        /// </summary>
        private void btnKMZ_Click(object sender, RoutedEventArgs e)
        {
            DirMethods methods = new DirMethods();

            Window parentWindow = Window.GetWindow(this);
            var saveLoc = methods.getSaveLoc(parentWindow, "Google Earth (*.kmz)|*.kmz", MyGlobals.curPIDValue + "_ProjectLocations.kmz");

            if (saveLoc == null)
                return;

            // Mouse pointer to wait
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

            Methods mtds = new Methods();
            mtds.getKMZ(MyGlobals.PIDValueGenerated);

            // File.Move throws when the destination already exists, so an existing file at the
            // chosen path is deleted first.
            if (System.IO.File.Exists(saveLoc))
            {
                System.IO.File.Delete(saveLoc);
            }

            // move kmz file from temp to save folder location
            System.IO.File.Move(Path.Combine(MyGlobals.TempFolder, MyGlobals.PIDValueGenerated + ".kmz"), saveLoc);

            MyGlobals.KMZSavedname = saveLoc;

            System.Windows.MessageBox.Show("Process Complete");

            // Mouse pointer to normal
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Connects to a running MicroStation session through COM and places the saved map image
        /// with the interactive raster attach command. Interaction.GetObject throws if no such COM
        /// object can be obtained.
        /// </summary>
        private void btnAttach_Click(object sender, RoutedEventArgs e)
        {
            // Open an instance of MicroStation
            dynamic connector = Interaction.GetObject(null, "MicroStationDGN.ApplicationObjectConnector");
            MicroStationDGN.Application bApp = connector.Application();

            // These two corners are used only when no TITLE cell is found in the active model.
            MicroStationDGN.Point3d ptO;
            ptO.X = 0;
            ptO.Y = 0;
            ptO.Z = 0;
            
            MicroStationDGN.Point3d pt1;
            pt1.X = 10;
            pt1.Y = -10;
            pt1.Z = 0;

            string oldDGN = bApp.ActiveDesignFile.FullName;

            MicroStationDGN.ElementEnumerator cellEE = null;
            // The scan is limited to cell headers, so the loop below sees only cells.
            MicroStationDGN.ElementScanCriteria cellSC = new MicroStationDGN.ElementScanCriteria();
            cellSC.ExcludeAllTypes();
            cellSC.IncludeType(MicroStationDGN.MsdElementType.msdElementTypeCellHeader);
            MicroStationDGN.ModelReference graphicModelRef = bApp.ActiveModelReference;

            cellEE = graphicModelRef.Scan(cellSC);

            double height = 0;

            // Current holds a cell only after MoveNext has returned true, so a model without cells
            // keeps the defaults above.
            while (cellEE.MoveNext())
            {
                // The name check is case-sensitive, and the first matching cell ends the search.
                // Both corners are fixed offsets from that cell's origin. For an origin of (100,
                // 50) they become (102.6, 70.9) and (109.4, 64.1), and Z stays 0.
                if (cellEE.Current.AsCellElement.Name.Contains("TITLE"))
                {
                    MicroStationDGN.Point3d tmp = cellEE.Current.AsCellElement.Origin;
                    ptO.X = tmp.X + 2.6;
                    ptO.Y = tmp.Y + 20.9;
                    pt1.X = tmp.X + 9.4;
                    pt1.Y = tmp.Y + 14.1;

                    height = tmp.Y - cellEE.Current.AsCellElement.Range.High.Y;

                    break;
                }
            }

            // The keyin starts an interactive attach of the saved PNG, and the two data points
            // that follow are fed to it in order as if clicked, ptO first. If no image was saved
            // this session, ImageSavedname holds no path for the keyin.
            bApp.CadInputQueue.SendCommand("raster attach interactive " + MyGlobals.ImageSavedname);
            bApp.CadInputQueue.SendDataPoint(ptO, 1, 0);
            bApp.CadInputQueue.SendDataPoint(pt1, 1, 0);
        }

        /// <summary>
        /// Closes both map streams on exit. Any exception is swallowed, for example when a stream
        /// was never created because no map was generated.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                MyGlobals.basemapMS.Close();
                MyGlobals.projectmapMS.Close();
            }
            catch (Exception)
            { }
        }
    }
}
