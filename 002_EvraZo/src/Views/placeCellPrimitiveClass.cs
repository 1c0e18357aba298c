/*
 * Runs an interactive placement tool that shows a seal block following the cursor and commits it
 * on a data point. Start attaches the cell library and turns on dynamics. Each Dynamics call
 * rebuilds the whole block from nothing at the cursor: an outline cell named with the current
 * GUID, five frame lines, three text rows, and a seal cell from the library whose placeholder
 * texts are filled with the constructor's names and license number. DataPoint adds the elements
 * from the last Dynamics pass, held in static fields, to the active model. It then appends a
 * signature-field entry keyed by that same GUID to the workset design script, on disk or through
 * ProjectWise, and only after that draws a new GUID.
 */
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using EvraZo.Globals;
using ODOTPWWrappers;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace EvraZo.Views
{
    /// <summary>
    /// The host drives this primitive command: Start once, Dynamics on every cursor move, DataPoint
    /// on each accept click, and Reset on the reset button. Settings passed to the constructor stay
    /// fixed for the life of the instance, so every seal placed in one run of the tool carries the
    /// same text.
    /// </summary>
    internal class placeCellPrimitiveClass : IPrimitiveCommandEvents
    {
        /// <summary>
        /// COM application object, used for every element creation, setting change, prompt and
        /// message in this class.
        /// </summary>
        private readonly Application app = Utilities.ComApp;
        /// <summary>
        /// One-slot array because CreateCellElement1 takes its components as an element array by
        /// reference. Dynamics overwrites slot 0 on each pass.
        /// </summary>
        public static Element[] oShape = new Element[1];
        private bool _isEng;
        private bool _isSurv;
        private bool _isLandArch;
        private string _Title;
        private string _SubTitle;
        private string _Name1;
        private string _Name2;
        private string _Name3;
        private string _LicenseNo;
        private double _Scale;
        private string _PlacementLocation;
        private string _SealColor;
        public static string strCellName;
        /// <summary>
        /// The element fields are static and are shared between Dynamics, which fills them, and
        /// DataPoint, which adds them to the model. They stay null until the first Dynamics pass,
        /// so DataPoint depends on at least one cursor move having happened.
        /// </summary>
        public static CellElement oCellSignature;
        public static CellElement oSealCell;
        public static LineElement oLine1;
        public static LineElement oLine2;
        public static LineElement oLine3;
        public static LineElement oLine4;
        public static LineElement oLine5;
        public static LineElement oLine6;
        public static TextElement txtSeal;
        public static TextElement txtTitle;
        public static TextElement txtSubTitle;
        public static TextElement txtNameLine1;
        public static TextElement txtNameLine2;
        public static TextElement txtNameLine3;
        public static TextElement txtLicenseNo;


        /// <summary>
        /// Annotation scale factor of the active model's sheet definition, read on each Dynamics
        /// pass. Text heights are divided by it only while dynamics run.
        /// </summary>
        public static double asf;
        /// <summary>
        /// Graphic group read at the start of each Dynamics pass and stamped on every element built
        /// in that pass, so the pieces of one seal share a group.
        /// </summary>
        public static int intGG;
        /// <summary>
        /// Name of the outline cell and of its signature field in the design script. Because it is
        /// static, all instances share one value. It is renewed in Start, Reset and after a
        /// successful placement, so each placed seal gets its own key.
        /// </summary>
        public static string curGUID = Guid.NewGuid().ToString();

        /// <summary>
        /// The three flags are tested in order engineer, surveyor, landscape architect; the first
        /// true one wins, and with none set a generic header and the engineer seal cell are used.
        /// placementLoc and sealColor are compared case-insensitively later, and a null in either
        /// makes Dynamics throw.
        /// </summary>
        public placeCellPrimitiveClass(bool isEng, bool isSurv, bool isLandArch, string Title, string SubTitle, string Name1, string Name2, string Name3, string LicenseNo, double scale, string placementLoc, string sealColor)
        {
            _isEng = isEng;
            _isSurv = isSurv;
            _isLandArch = isLandArch;
            _Title = Title;
            _SubTitle = SubTitle;
            _Name1 = Name1;
            _Name2 = Name2;
            _Name3 = Name3;
            _LicenseNo = LicenseNo;
            _Scale = scale;
            _PlacementLocation = placementLoc;
            _SealColor = sealColor;
        }

        /// <summary>
        /// Opens the tool: it attaches the cell library, starts a fresh GUID, sets the command name
        /// and prompt, and turns on AccuSnap and dynamics so Dynamics starts receiving cursor
        /// points.
        /// </summary>
        public void Start()
        {
            // The seal cells SEAL_E, SEAL_S and SEAL_LA used in Dynamics are looked up in this
            // attached library. MsdConversionMode.Prompt lets the host ask the user when the
            // library needs conversion.
            app.AttachCellLibrary("SOLRIMEX_Sheets.cel", MsdConversionMode.Prompt);
            app.AttachedCellLibrary.FullName.Contains("SOLRIMEX_Sheets.cel");
            // A new GUID here keeps a fresh run of the tool from reusing the key of a seal placed
            // earlier.
            curGUID = Guid.NewGuid().ToString();
            app.ShowCommand("Place Seal");
            app.ShowPrompt("Data Point to Place Seal, Reset to cancel tool");
            app.CommandState.EnableAccuSnap();
            app.CommandState.StartDynamics();
        }

        /// <summary>
        /// Key-ins are ignored while this tool is active.
        /// </summary>
        public void Keyin(string Keyin)
        {
        }

        /// <summary>
        /// Ends the tool: it discards the current key, sends the Null command and returns to the
        /// host's default command. Dynamics also calls this after any failure.
        /// </summary>
        public void Reset()
        {
            curGUID = Guid.NewGuid().ToString();
            app.CadInputQueue.SendCommand("Null");
            app.CommandState.StartDefaultCommand();
        }

        /// <summary>
        /// There are no resources to release; every element is rebuilt on each Dynamics pass.
        /// </summary>
        public void Cleanup()
        {
            //Clean up. We currently don’t have language for it.
        }

        /// <summary>
        /// Rebuilds the full seal at the cursor on each call, and DataPoint later commits the last
        /// result. The block is 2.8 × scale wide and 3.25 × scale tall, with its lower corner at
        /// the cursor. It extends to the right of the cursor, or to the left for "Bottom Right".
        /// Any other placement value, including unknown ones, behaves like "Bottom Left". All parts
        /// are built in plain XY, then rotated to match the view and drawn with the given mode.
        /// </summary>
        public void Dynamics(ref Point3d Point, View View, MsdDrawingMode DrawMode)
        {
            try
            {
                // The active text style and its height, width and italic flag are saved here and
                // restored at the end. Text creation below replaces the active style and changes
                // those properties.
                TextStyle tStyle = app.ActiveSettings.TextStyle;

                var tstyleheight = app.ActiveSettings.TextStyle.Height;
                var tstylewidth = app.ActiveSettings.TextStyle.Width;
                var tstyleisitalic = app.ActiveSettings.TextStyle.IsItalic;

                intGG = app.CurrentGraphicGroup;
                // Indexing a level that does not exist throws, which ends up in the catch and
                // resets the tool. The same holds for SH_Seal and for the text style names below.
                Level oLevelData = app.ActiveDesignFile.Levels["SH_Data"];
                // Five vertices close the outline rectangle by repeating the cursor point. With
                // scale 1 and cursor (0,0), "Bottom Left" gives
                // (0,0),(0,0.5),(2.8,0.5),(2.8,0),(0,0); "Bottom Right" gives the same shape with
                // negative X.
                Point3d[] vertices = new Point3d[5];
                vertices[0] = Point;
                vertices[1].X = Point.X;
                vertices[1].Y = Point.Y + 0.5 * _Scale;
                if (_PlacementLocation.ToUpper() == "Bottom Left".ToUpper())
                {
                    vertices[2].X = Point.X + 2.8 * _Scale;
                    vertices[2].Y = Point.Y + 0.5 * _Scale;
                    vertices[3].X = Point.X + 2.8 * _Scale;
                    vertices[3].Y = Point.Y + 0d;
                }
                else if (_PlacementLocation.ToUpper() == "Bottom Right".ToUpper())
                {
                    vertices[2].X = Point.X - 2.8 * _Scale;
                    vertices[2].Y = Point.Y + 0.5 * _Scale;
                    vertices[3].X = Point.X - 2.8 * _Scale;
                    vertices[3].Y = Point.Y + 0d;
                }
                else
                {
                    vertices[2].X = Point.X + 2.8 * _Scale;
                    vertices[2].Y = Point.Y + 0.5 * _Scale;
                    vertices[3].X = Point.X + 2.8 * _Scale;
                    vertices[3].Y = Point.Y + 0d;
                }
                vertices[4] = Point;
                // The outline is only 0.5 × scale tall, which makes it the signature strip at the
                // bottom of the block. It is not filled.
                oShape[0] = app.CreateShapeElement1(null, ref vertices, MsdFillMode.NotFilled);
                oShape[0].Level = oLevelData;
                oShape[0].LineWeight = 0;
                oShape[0].LineStyle = app.ActiveDesignFile.LineStyles["2"]; 
                oShape[0].Color = 255;

                // The outline is wrapped in a cell named with curGUID. updatedscript writes the
                // design-script entry that matches on this same cell name, so the two must use the
                // same GUID.
                oCellSignature = app.CreateCellElement1(curGUID, ref oShape, ref Point, false);
                oCellSignature.GraphicGroup = intGG;

                Point3d ptStart = new Point3d();
                Point3d ptEnd = new Point3d();

                //header
                ptStart = Point;
                ptEnd.X = Point.X;
                ptEnd.Y = Point.Y + 3.25 * _Scale;
                oLine1 = app.CreateLineElement2(null, ref ptStart, ref ptEnd);
                oLine1.LineWeight = 2;
                oLine1.LineStyle = app.ActiveDesignFile.LineStyles["0"];
                oLine1.Level = oLevelData;
                oLine1.GraphicGroup = intGG;

                // Top edge at 3.25 × scale, running toward the far side of the block.
                ptStart.X = Point.X;
                ptStart.Y = Point.Y + 3.25 * _Scale;
                if (_PlacementLocation.ToUpper() == "Bottom Left".ToUpper())
                {
                    ptEnd.X = Point.X + 2.8 * _Scale;
                    ptEnd.Y = Point.Y + 3.25 * _Scale;
                }
                else if (_PlacementLocation.ToUpper() == "Bottom Right".ToUpper())
                {
                    ptEnd.X = Point.X - 2.8 * _Scale;
                    ptEnd.Y = Point.Y + 3.25 * _Scale;
                }
                else
                {
                    ptEnd.X = Point.X + 2.8 * _Scale;
                    ptEnd.Y = Point.Y + 3.25 * _Scale;
                }
                // The template argument gives this line oLine1's weight, style and level.
                oLine2 = app.CreateLineElement2(oLine1, ref ptStart, ref ptEnd);
                oLine2.GraphicGroup = intGG;

                //body
                ptStart.X = Point.X;
                ptStart.Y = Point.Y + 2.85 * _Scale;
                if (_PlacementLocation.ToUpper() == "Bottom Left".ToUpper())
                {
                    ptEnd.X = Point.X + 2.8 * _Scale;
                    ptEnd.Y = Point.Y + 2.85 * _Scale;
                }
                else if (_PlacementLocation.ToUpper() == "Bottom Right".ToUpper())
                {
                    ptEnd.X = Point.X - 2.8 * _Scale;
                    ptEnd.Y = Point.Y + 2.85 * _Scale;
                }
                else
                {
                    ptEnd.X = Point.X + 2.8 * _Scale;
                    ptEnd.Y = Point.Y + 2.85 * _Scale;
                }
                oLine3 = app.CreateLineElement2(oLine1, ref ptStart, ref ptEnd);
                oLine3.GraphicGroup = intGG;

                //sides
                if (_PlacementLocation.ToUpper() == "Bottom Left".ToUpper())
                {
                    ptStart.X = Point.X + 2.8 * _Scale;
                    ptStart.Y = Point.Y + 3.25 * _Scale;
                    ptEnd.X = Point.X + 2.8 * _Scale;
                    ptEnd.Y = Point.Y + 0d;
                }
                else if (_PlacementLocation.ToUpper() == "Bottom Right".ToUpper())
                {
                    ptStart.X = Point.X - 2.8 * _Scale;
                    ptStart.Y = Point.Y + 3.25 * _Scale;
                    ptEnd.X = Point.X - 2.8 * _Scale;
                    ptEnd.Y = Point.Y + 0d;
                }
                else
                {
                    ptStart.X = Point.X + 2.8 * _Scale;
                    ptStart.Y = Point.Y + 3.25 * _Scale;
                    ptEnd.X = Point.X + 2.8 * _Scale;
                    ptEnd.Y = Point.Y + 0d;
                }
                oLine4 = app.CreateLineElement2(oLine1, ref ptStart, ref ptEnd);
                oLine4.GraphicGroup = intGG;

                //bottom
                ptStart = Point;
                if (_PlacementLocation.ToUpper() == "Bottom Left".ToUpper())
                {
                    ptEnd.X = Point.X + 2.8 * _Scale;
                    ptEnd.Y = Point.Y + 0d;
                }
                else if (_PlacementLocation.ToUpper() == "Bottom Right".ToUpper())
                {
                    ptEnd.X = Point.X - 2.8 * _Scale;
                    ptEnd.Y = Point.Y + 0d;
                }
                else
                {
                    ptEnd.X = Point.X + 2.8 * _Scale;
                    ptEnd.Y = Point.Y + 0d;
                }
                oLine5 = app.CreateLineElement2(oLine1, ref ptStart, ref ptEnd);
                oLine5.GraphicGroup = intGG;

                //Annotation Scale
                asf = app.ActiveModelReference.GetSheetDefinition().AnnotationScaleFactor;

                //Texts
                Point3d centerpt = new Point3d();
                // Header wording follows the same flag priority as the seal cell chosen further
                // down.
                string strHeader = "";
                if (_isEng)
                {
                    strHeader = "ENGINEER'S SEAL";
                }
                else if (_isSurv)
                {
                    strHeader = "SURVEYOR'S SEAL";
                }
                else if (_isLandArch)
                {
                    strHeader= "ARCHITECT'S SEAL";
                }
                else
                {
                    strHeader = "SEAL";
                }
                // Text is centred on the block's midline. For "Bottom Right" the centre is (X −
                // 2.8s) + 1.4s = X − 1.4s; with scale 2 and X 10 that is 7.2, and for "Bottom
                // Left" it is 12.8.
                if (_PlacementLocation.ToUpper() == "Bottom Left".ToUpper())
                {
                    centerpt.X = Point.X + 1.4 * _Scale;
                    centerpt.Y = Point.Y + 3.05 * _Scale;
                }
                else if (_PlacementLocation.ToUpper() == "Bottom Right".ToUpper())
                {
                    centerpt.X = (Point.X - 2.8 * _Scale) + 1.4 * _Scale;
                    centerpt.Y = Point.Y + 3.05 * _Scale;
                }
                else
                {
                    centerpt.X = Point.X + 1.4 * _Scale;
                    centerpt.Y = Point.Y + 3.05 * _Scale;
                }
                // The active style is set before creation because CreateTextElement1 takes its
                // formatting from the active settings. The element's own style is then set again
                // below. With scale 1 and asf 2, the header height during dynamics is 0.17 / 2 =
                // 0.085.
                app.ActiveSettings.TextStyle = app.ActiveDesignFile.TextStyles[GlobalVars.strTextStylePrefix + "Label - CenterCenter"];
                app.ActiveSettings.TextStyle.Height = (0.17 * _Scale) / asf;
                app.ActiveSettings.TextStyle.Width = (0.17 * _Scale) / asf;
                app.ActiveSettings.TextStyle.IsItalic = true;
                txtSeal = app.CreateTextElement1(null, strHeader, ref centerpt, app.Matrix3dIdentity());
                txtSeal.Level = oLevelData;
                txtSeal.TextStyle = app.ActiveDesignFile.TextStyles[GlobalVars.strTextStylePrefix + "Label - CenterCenter"];
                txtSeal.TextStyle.Height = (0.17 * _Scale) / asf;
                txtSeal.TextStyle.Width = (0.17 * _Scale) / asf;
                txtSeal.TextStyle.IsItalic = true;
                txtSeal.GraphicGroup = intGG;

                // An empty title becomes a single space, so the element always gets some text.
                strHeader = _Title;
                if (strHeader == "")
                {
                    strHeader = " ";
                }
                // The title row sits at 2.7 × scale, below the divider at 2.85.
                if (_PlacementLocation.ToUpper() == "Bottom Left".ToUpper())
                {
                    centerpt.X = Point.X + 1.4 * _Scale;
                    centerpt.Y = Point.Y + 2.7 * _Scale;
                }
                else if (_PlacementLocation.ToUpper() == "Bottom Right".ToUpper())
                {
                    centerpt.X = (Point.X - 2.8 * _Scale) + 1.4 * _Scale;
                    centerpt.Y = Point.Y + 2.7 * _Scale;
                }
                else
                {
                    centerpt.X = Point.X + 1.4 * _Scale;
                    centerpt.Y = Point.Y + 2.7 * _Scale;
                }
                app.ActiveSettings.TextStyle = app.ActiveDesignFile.TextStyles[GlobalVars.strTextStylePrefix + "Label - CenterCenter"];
                app.ActiveSettings.TextStyle.Height = (0.14 * _Scale) / asf;
                app.ActiveSettings.TextStyle.Width = (0.14 * _Scale) / asf;
                app.ActiveSettings.TextStyle.IsItalic = true;
                txtTitle = app.CreateTextElement1(null, strHeader, ref centerpt, app.Matrix3dIdentity());
                txtTitle.Level = oLevelData;
                txtTitle.TextStyle = app.ActiveDesignFile.TextStyles[GlobalVars.strTextStylePrefix + "Label - CenterCenter"];
                txtTitle.TextStyle.Height = (0.14 * _Scale) / asf;
                txtTitle.TextStyle.Width = (0.14 * _Scale) / asf;
                txtTitle.TextStyle.IsItalic = true;
                txtTitle.GraphicGroup = intGG;

                // The subtitle gets the same empty-to-space rule as the title, and sits at 2.52 ×
                // scale.
                strHeader = _SubTitle;
                if (strHeader == "")
                {
                    strHeader = " ";
                }
                if (_PlacementLocation.ToUpper() == "Bottom Left".ToUpper())
                {
                    centerpt.X = Point.X + 1.4 * _Scale;
                    centerpt.Y = Point.Y + 2.52 * _Scale;
                }
                else if (_PlacementLocation.ToUpper() == "Bottom Right".ToUpper())
                {
                    centerpt.X = (Point.X - 2.8 * _Scale) + 1.4 * _Scale;
                    centerpt.Y = Point.Y + 2.52 * _Scale;
                }
                else
                {
                    centerpt.X = Point.X + 1.4 * _Scale;
                    centerpt.Y = Point.Y + 2.52 * _Scale;
                }
                app.ActiveSettings.TextStyle = app.ActiveDesignFile.TextStyles[GlobalVars.strTextStylePrefix + "Label - CenterCenter"];
                app.ActiveSettings.TextStyle.Height = (0.14 * _Scale) / asf;
                app.ActiveSettings.TextStyle.Width = (0.14 * _Scale) / asf;
                app.ActiveSettings.TextStyle.IsItalic = true;
                txtSubTitle = app.CreateTextElement1(null, strHeader, ref centerpt, app.Matrix3dIdentity());
                txtSubTitle.Level = oLevelData;
                txtSubTitle.TextStyle = app.ActiveDesignFile.TextStyles[GlobalVars.strTextStylePrefix + "Label - CenterCenter"];
                txtSubTitle.TextStyle.Height = (0.14 * _Scale) / asf;
                txtSubTitle.TextStyle.Width = (0.14 * _Scale) / asf;
                txtSubTitle.TextStyle.IsItalic = true;
                txtSubTitle.GraphicGroup = intGG;

                //Seals
                Point3d oOrigin = new Point3d();
                if (_PlacementLocation.ToUpper() == "Bottom Left".ToUpper())
                {
                    oOrigin.X = Point.X + 1.4 * _Scale;
                    oOrigin.Y = Point.Y + 1.5 * _Scale;
                }
                else if (_PlacementLocation.ToUpper() == "Bottom Right".ToUpper())
                {
                    oOrigin.X = (Point.X - 2.8 * _Scale) + 1.4 * _Scale;
                    oOrigin.Y = Point.Y + 1.5 * _Scale;
                }
                else
                {
                    oOrigin.X = Point.X + 1.4 * _Scale;
                    oOrigin.Y = Point.Y + 1.5 * _Scale;
                }

                // The seal cell is scaled uniformly by the drawing scale in all three axes.
                Point3d oScale = app.Point3dFromXYZ(_Scale, _Scale, _Scale);
                if (_isEng)
                {
                    oSealCell = app.CreateCellElement2("SEAL_E", ref oOrigin, ref oScale, true, app.Matrix3dIdentity());
                }
                else if (_isSurv)
                {
                    oSealCell = app.CreateCellElement2("SEAL_S", ref oOrigin, ref oScale, true, app.Matrix3dIdentity());
                }
                else if (_isLandArch)
                {
                    oSealCell = app.CreateCellElement2("SEAL_LA", ref oOrigin, ref oScale, true, app.Matrix3dIdentity());

                }
                else
                {
                    oSealCell = app.CreateCellElement2("SEAL_E", ref oOrigin, ref oScale, true, app.Matrix3dIdentity());
                }
                // The first MoveToNextElement steps from the cell header into its first component.
                // The do-while then visits each component in turn, including nested ones, and
                // stops when the move returns false.
                var nestDepth = 0;
                oSealCell.MoveToNextElement(false, ref nestDepth);
                do
                {
                    // A component is edited through a copy that is written back with
                    // ReplaceCurrentElement. Text is matched against the placeholders whole and
                    // case-sensitively, and any other text is left as it is.
                    Element oEl = oSealCell.CopyCurrentElement();
                    if (oEl.IsTextElement())
                    {
                        if (oEl.AsTextElement().Text == "NAME1")
                        {
                            oEl.AsTextElement().Text = _Name1;
                            oSealCell.ReplaceCurrentElement(oEl);
                        }
                        else if (oEl.AsTextElement().Text == "NAME2")
                        {
                            oEl.AsTextElement().Text = _Name2;
                            oSealCell.ReplaceCurrentElement(oEl);
                        }
                        else if (oEl.AsTextElement().Text == "NAME3")
                        {
                            oEl.AsTextElement().Text = _Name3;
                            oSealCell.ReplaceCurrentElement(oEl);
                        }
                        else if (oEl.AsTextElement().Text == "E-00000")
                        {
                            oEl.AsTextElement().Text = _LicenseNo;
                            oSealCell.ReplaceCurrentElement(oEl);
                        }
                        else if (oEl.AsTextElement().Text == "S-00000")
                        {
                            oEl.AsTextElement().Text = _LicenseNo;
                            oSealCell.ReplaceCurrentElement(oEl);
                        }
                        else if (oEl.AsTextElement().Text == "LA-00000")
                        {
                            oEl.AsTextElement().Text = _LicenseNo;
                            oSealCell.ReplaceCurrentElement(oEl);
                        }
                    }
                }
                while (oSealCell.MoveToNextElement(false, ref nestDepth));
                // The seal gets its own level, SH_Seal, while the frame and text use SH_Data.
                oSealCell.GraphicGroup = intGG;
                Level oLevelSeal = app.ActiveDesignFile.Levels["SH_Seal"];
                oSealCell.Level = oLevelSeal;
                // Only "BLUE", in any case, picks the second color index. "BLACK" and every other
                // value use index 0.
                if (_SealColor.ToUpper() == "BLACK")
                {
                    oSealCell.Color = 0;
                }
                else if (_SealColor.ToUpper() == "BLUE")
                {
                    oSealCell.Color = 1;
                }
                else
                {
                    oSealCell.Color = 0;
                }

                //transformation stuff
                Matrix3d oM = app.Matrix3dInverse(View.Rotation);
                Transform3d oT = app.Transform3dFromMatrix3dAndFixedPoint3d(oM, Point);
                oCellSignature.Transform(oT); oCellSignature.Redraw(DrawMode);
                oLine1.Transform(oT); oLine1.Redraw(DrawMode);
                oLine2.Transform(oT); oLine2.Redraw(DrawMode);
                oLine3.Transform(oT); oLine3.Redraw(DrawMode);
                oLine4.Transform(oT); oLine4.Redraw(DrawMode);
                oLine5.Transform(oT); oLine5.Redraw(DrawMode);
                txtSeal.Transform(oT); txtSeal.Redraw(DrawMode);
                txtTitle.Transform(oT); txtTitle.Redraw(DrawMode);
                txtSubTitle.Transform(oT); txtSubTitle.Redraw(DrawMode);
                oSealCell.Transform(oT); oSealCell.Redraw(DrawMode);
                app.UpdateGraphicGroupNumber();

                // Puts the user's text style back as it was before this pass.
                app.ActiveSettings.TextStyle = tStyle;
                app.ActiveSettings.TextStyle.Height = tstyleheight;
                app.ActiveSettings.TextStyle.Width = tstylewidth;
                app.ActiveSettings.TextStyle.IsItalic = tstyleisitalic;
            }
            catch (Exception)
            {
                //resetting the tool
                app.ShowError("EvraZo: Unknown error occurred in dynamics of Placing Seal, Tool aborted");
                // Any failure in building the preview, such as a missing level, text style or
                // cell, shows an error and ends the tool through Reset.
                Reset();
            }
        }

        /// <summary>
        /// Commits the seal built by the most recent Dynamics pass at that position. The Point
        /// argument itself is not used; the elements already sit where the last preview put them.
        /// </summary>
        public void DataPoint(ref Point3d Point, View View)
        {
            try
            { 
                // The mark key-in sets an undo mark before the elements are added.
                app.CadInputQueue.SendCommand("mark");
                // Text sizes are set back to the full scaled height, without the division by the
                // annotation scale used in the preview. With scale 1 and asf 2, the header grows
                // from 0.085 to 0.17.
                txtSeal.TextStyle.Height = 0.17 * _Scale;
                txtSeal.TextStyle.Width = 0.17 * _Scale;
                txtSeal.Redraw(MsdDrawingMode.Normal);
                txtTitle.TextStyle.Height = 0.14 * _Scale;
                txtTitle.TextStyle.Width = 0.14 * _Scale;
                txtTitle.Redraw(MsdDrawingMode.Normal);
                txtSubTitle.TextStyle.Height = 0.14 * _Scale;
                txtSubTitle.TextStyle.Width = 0.14 * _Scale;
                txtSubTitle.Redraw(MsdDrawingMode.Normal);

                // Every part is added as its own element, so the seal is a set of separate
                // elements linked only by their shared graphic group.
                app.ActiveModelReference.AddElement(oSealCell);
                app.ActiveModelReference.AddElement(oCellSignature);
                app.ActiveModelReference.AddElement(txtSeal);
                app.ActiveModelReference.AddElement(txtTitle);
                app.ActiveModelReference.AddElement(txtSubTitle);
                app.ActiveModelReference.AddElement(oLine1);
                app.ActiveModelReference.AddElement(oLine2);
                app.ActiveModelReference.AddElement(oLine3);
                app.ActiveModelReference.AddElement(oLine4);
                app.ActiveModelReference.AddElement(oLine5);

                // The three texts are rewritten after being added, before their properties are
                // changed below.
                txtSeal.Rewrite();
                txtTitle.Rewrite();
                txtSubTitle.Rewrite();

                // For each text, the property handler sets IsAnnotation to false, one element at a
                // time.
                PropertyHandler oPH = app.CreatePropertyHandler(txtSeal);
                oPH.SelectByAccessString("IsAnnotation");
                object obj = false;
                oPH.SetValue(ref obj);
                PropertyHandler oPH2 = app.CreatePropertyHandler(txtTitle);
                oPH2.SelectByAccessString("IsAnnotation");
                obj = false;
                oPH2.SetValue(ref obj);
                PropertyHandler oPH3 = app.CreatePropertyHandler(txtSubTitle);
                oPH3.SelectByAccessString("IsAnnotation");
                obj = false;
                oPH3.SetValue(ref obj);
                // The script entry is written while curGUID still holds the name of the cell just
                // added. The GUID is renewed only after that, so the next seal gets a different
                // key.
                updatedscript();
                curGUID = Guid.NewGuid().ToString();
            }
            catch (Exception)
            {
                // The error is shown but Reset is not called, so the tool stays active for another
                // placement.
                app.ShowError("EvraZo: Unknown error occurred when placing Plan Seal, restarting tool");
            }
        }

        /// <summary>
        /// Adds a signature-field entry for the current seal to the workset design script. In
        /// ProjectWise mode the script is found among the project's documents and checked out, or
        /// its local copy is used if the user already holds it. It is then appended to and checked
        /// back in. If no script is found, a new file is written with fixed entries plus this
        /// seal's entry, and it is registered as a new ProjectWise document. Outside ProjectWise, a
        /// file on disk is appended to, or created when it does not exist.
        /// </summary>
        private void updatedscript()
        {
            try
            {
                // The ID variables start at −1, and the IsDocAvailable flag decides between
                // appending to an existing script and creating a new one.
                int ProjWiseID = -1;
                int docIndexID = -1;
                bool IsDocAvailable = false;
                bool isCheckedOutByMe = false;
                if (GlobalVars.isPW)
                { 

                    // The project ID is made of the digits in the last folder name of dscriptPath.
                    // For example, a folder named "dms01234" gives "01234" and so ID 1234. A
                    // folder name with no digits makes int.Parse throw, which ends in the catch at
                    // the bottom.
                    ProjWiseID = int.Parse(new string(Path.GetFileName(GlobalVars.dscriptPath.TrimEnd('\\')).Where(c => char.IsDigit(c)).ToArray()));

                }
                // The file name is added to dscriptPath directly, so the path must already end
                // with a separator. Outside ProjectWise, or when no script document is found, this
                // path is the one written.
                string dscriptFilePath = GlobalVars.dscriptPath + "SOLRIMEX_WorkSet.dscript";
                if (GlobalVars.isPW) 
                {
                    // Selects the project's documents into the API's buffer. The per-row property
                    // calls below read from that buffer by index i.
                    int totalDocs = PWWrappers.aaApi_SelectDocumentsByProjectId(ProjWiseID);
                    if (totalDocs > 0)
                    {
                        // Scans the project's documents for the script by file name, ignoring
                        // case. Only the first match is used, because every path out of the match
                        // leaves the loop; a script that cannot be checked out is left unchanged.
                        for (int i = 0; i <= totalDocs - 1; i++)
                        {
                            // The row's document ID is kept in docIndexID, which the checkout,
                            // check-in and create calls below use.
                            docIndexID = PWWrappers.aaApi_GetDocumentNumericProperty(1, i);

                            if (PWWrappers.aaApi_GetDocumentStringProperty(21, i).ToUpper() == "SOLRIMEX_WorkSet.dscript".ToUpper())
                            {
                                // The user's working directory setting is read into a
                                // 1024-character buffer and used as the checkout target.
                                StringBuilder strWorkingDirectory = new StringBuilder(1024);
                                PWWrappers.aaApi_GetUserStringSetting(171, strWorkingDirectory, 1024);
                                var strLocalCopyPath = strWorkingDirectory.ToString();
                                StringBuilder strGetDocCopyPath = new StringBuilder(1024);
                                // If the status query itself fails, the document is treated as not
                                // checked out to this user.
                                if (!PWWrappers.aaApi_IsDocumentCheckedOutToMe(ProjWiseID, docIndexID, ref isCheckedOutByMe))
                                {
                                    isCheckedOutByMe = false;
                                }
                                bool isSuccessPW = false;
                                // A document the user already holds is not checked out again; only
                                // its local file name is looked up. Otherwise it is checked out to
                                // the working directory, and the local path comes back in
                                // strGetDocCopyPath.
                                if (!isCheckedOutByMe)
                                {
                                    isSuccessPW = PWWrappers.aaApi_CheckOutDocument(ProjWiseID, docIndexID, strLocalCopyPath, strGetDocCopyPath, 1024);
                                }
                                else
                                {
                                    isSuccessPW = PWWrappers.aaApi_GetDocumentFileName(ProjWiseID, docIndexID, strGetDocCopyPath, 1024);
                                }
                                if (isSuccessPW)
                                {
                                    app.ShowError("EvraZo: Checked out/got local copy of workset design script file");
                                    IsDocAvailable = true;
                                    // From here on the local copy is the file that gets appended
                                    // to.
                                    dscriptFilePath = strGetDocCopyPath.ToString();
                                    if (!isCheckedOutByMe)
                                    {
                                        break;
                                    }
                                    break;
                                }
                                else
                                {
                                    var strLockedBy = "";
                                    // On a failed checkout the current checkout location is looked
                                    // up, so the message can name who holds the document. The script
                                    // is then left alone: no new one is written or created.
                                    var nLocations = PWWrappers.aaApi_SelectLocationsByProp(ProjWiseID, docIndexID, -1, "CO", null, null);
                                    if (nLocations > 0)
                                    {
                                        var ownerUserID = PWWrappers.aaApi_GetLocationNumericProperty(5, 0);
                                        if (ownerUserID != 0)
                                        {
                                            if (PWWrappers.aaApi_SelectUser(ownerUserID) == 1)
                                            {
                                                strLockedBy = PWWrappers.aaApi_GetUserStringProperty(2, 0);
                                            }
                                        }
                                    }
                                    if (strLockedBy != "")
                                    {
                                        app.ShowError("EvraZo: Failed to check out design script file from ProjectWise, already checked out by " + strLockedBy);
                                        return;
                                    }
                                    else
                                    {
                                        app.ShowError("EvraZo: Failed to check out or copyout design script file from ProjectWise");
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without ProjectWise, an existing file on disk means append; a missing one
                    // means create.
                    if (File.Exists(dscriptFilePath)) 
                    {
                        IsDocAvailable = true;
                    }
                }
                if (IsDocAvailable) 
                {
                    // The file is opened for appending. Each placement adds one if/endif block
                    // keyed by curGUID.
                    using (TextWriter tw = new StreamWriter(dscriptFilePath, true))
                    {
                        // For a GUID g, the block reads: if(cellname == "g") then, then
                        // action_item = field, action_name = "g", action_type = digsig_field,
                        // action_spec = "…", and finally endif.
                        tw.WriteLine("if(cellname == \""+curGUID+"\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"" + curGUID + "\"");
                        tw.WriteLine("  action_type = digsig_field");
                        // Joins the three names with single spaces. Double spaces left by an empty
                        // middle name are collapsed: "A", "", "B" gives "A  B" and then "A B". If
                        // all names are empty, the result is " ", whose length of 1 skips the
                        // trim, so the spec is a single space.
                        string strToSpec = _Name1 + " " + _Name2 + " " + _Name3;
                        strToSpec = strToSpec.Replace("  ", " ");
                        if (strToSpec.Length > 1)
                        {
                            strToSpec = strToSpec.Trim(' ');
                        }
                        tw.WriteLine("  action_spec = \"" + strToSpec + "\"");
                        tw.WriteLine("endif");
                    }
                    // The script is checked back in only if this call checked it out. A document
                    // the user already held stays checked out.
                    if (GlobalVars.isPW && !isCheckedOutByMe)
                    {
                        if (!PWWrappers.aaApi_CheckInDocument(ProjWiseID, docIndexID))
                        {
                            app.ShowError("EvraZo: Unknown error occurred when checking design script File into ProjectWise!");
                        }
                        else
                        {
                            app.ShowError("EvraZo: Checked design script File into ProjectWise this this workset!");
                        }
                    }
                }
                else 
                {
                    // Create a new file
                    using (TextWriter tw = new StreamWriter(dscriptFilePath, true))
                    {
                        tw.WriteLine("!Create Digital Signature Fields");
                        tw.WriteLine("!Add in legacy fields for older signature cells");

                        // One if/else-if chain gives the signature cells numbered 0 to 19 a field
                        // each, named by their number. Only number 2 also gets a spec line.
                        tw.WriteLine("if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_0\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer0\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_1\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer1\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_2\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer2\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("  action_spec = \"Engineer Signature\"");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_3\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer3\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_4\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer4\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_5\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer5\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_6\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer6\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_7\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer7\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_8\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer8\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_9\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer9\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_10\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer10\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_11\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer11\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_12\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer12\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_13\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer13\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_14\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer14\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_15\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer15\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_16\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer16\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_17\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer17\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_18\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer18\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_19\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"Engineer19\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("endif");

                        tw.WriteLine("");
                        // These fixed entries give a separate signature cell a field, and attach
                        // web links to three logo cells.
                        tw.WriteLine("!Add digital signature field for DDD");
                        tw.WriteLine("if (cellname == \"DDD_SIGNATURE\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"DDD0\"");
                        tw.WriteLine("  action_type = digsig_field");
                        tw.WriteLine("  action_spec = \"DDD Signature\"");
                        tw.WriteLine("endif");

                        tw.WriteLine("");
                        tw.WriteLine("!Add link for OUPS website");
                        tw.WriteLine("if (cellname == \"OUPS Logo\") then");
                        tw.WriteLine("  action_item = LINK");
                        tw.WriteLine("  action_name = \"OUPS\"");
                        tw.WriteLine("  action_type = WEB_URL");
                        tw.WriteLine("  action_spec = \"https://www.oups.org/\"");
                        tw.WriteLine("endif");

                        tw.WriteLine("");
                        tw.WriteLine("!Add link for OUPS website");
                        tw.WriteLine("if (cellname == \"OUPS LOGO2\") then");
                        tw.WriteLine("  action_item = LINK");
                        tw.WriteLine("  action_name = \"OUPS\"");
                        tw.WriteLine("  action_type = WEB_URL");
                        tw.WriteLine("  action_spec = \"https://www.oups.org/\"");
                        tw.WriteLine("endif");

                        tw.WriteLine("");
                        tw.WriteLine("!Add link for ODOT website");
                        tw.WriteLine("if (cellname == \"ODOT_SEAL\") then");
                        tw.WriteLine("  action_item = LINK");
                        tw.WriteLine("  action_name = \"ODOTMain\"");
                        tw.WriteLine("  action_type = WEB_URL");
                        tw.WriteLine("  action_spec = \"https://www.roadagency.example/\"");
                        tw.WriteLine("endif");

                        tw.WriteLine("");
                        tw.WriteLine("!Add signature fields");
                        // The entry for the seal just placed is built the same way as in the
                        // append branch above.
                        tw.WriteLine("if(cellname == \"" + curGUID + "\") then");
                        tw.WriteLine("  action_item = field");
                        tw.WriteLine("  action_name = \"" + curGUID + "\"");
                        tw.WriteLine("  action_type = digsig_field");
                        string strToSpec = _Name1 + " " + _Name2 + " " + _Name3;
                        strToSpec = strToSpec.Replace("  ", " ");
                        if (strToSpec.Length > 1)
                        {
                            strToSpec = strToSpec.Trim(' ');
                        }
                        tw.WriteLine("  action_spec = \"" + strToSpec + "\"");
                        tw.WriteLine("endif");
                    }
                    // In ProjectWise mode, the file just written is registered as a new document
                    // in the project. The extension's application and the project's workspace
                    // profile are looked up first.
                    if (GlobalVars.isPW)
                    {
                        StringBuilder fileExt = new StringBuilder();
                        fileExt.Append(".dscript");
                        int nWkFileExtension = PWWrappers.aaApi_GetFExtensionApplication(fileExt);
                        int nWorkspaceId = PWWrappers.aaApi_GetWorkspaceProfileId(ProjWiseID, 0);
                        int nAttributeId = 0;
                        String strFullFileName = (dscriptFilePath);
                        String strFileName = "SOLRIMEX_WorkSet.dscript";
                        String strDocName = strFileName;
                        String strDescription = "";
                        StringBuilder strWorkingFile = new StringBuilder(1024);
                        // On success docIndexID receives the new document's ID. Whether it worked
                        // is reported in the message line either way.
                        bool isNewModifiedDocSuccess = PWWrappers.aaApi_CreateDocument(ref docIndexID, ProjWiseID, 0, 0, 0, nWkFileExtension, 0, nWorkspaceId, strFullFileName, strFileName, strDocName, strDescription, null, false, 0, strWorkingFile, 1024, ref nAttributeId);
                        if (isNewModifiedDocSuccess == false)
                        {
                            app.ShowError("EvraZo: Unknown error occurred when creating Design Script File in ProjectWise!");
                        }
                        else
                        {
                            app.ShowError("EvraZo: Create design script file for this workset!");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Every failure while updating the script ends here with one message, including a
                // folder name without digits, API errors and file write errors. The seal elements
                // added by DataPoint remain in the model.
                app.ShowError("EvraZo: Unknown error occurred when updating design script!");
            }
        }
    }
}
