/*
 * Implements an interactive MicroStation tool that places a signature block and registers it as a
 * digital-signature field in the workset's design script. While the tool runs, Dynamics rebuilds
 * the preview around the cursor: a 5 by 0.7 rectangle cell named by a GUID, a baseline, and three
 * text labels (the first title, "DATE" and the second title). On a data point, DataPoint adds
 * those same element objects to the active model and clears the annotation flag on the texts. It
 * then has updatedscript append a field block keyed to the GUID, and draws a new GUID. The
 * elements pass from Dynamics to DataPoint through static fields, so a data point relies on
 * Dynamics having run first. The script is either a plain file or a ProjectWise document that is
 * checked out, appended and checked in, or created when none is found.
 */
using Bentley.Interop.MicroStationDGN;
using MicroStationDGN = Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using System;
using System.Linq;
using ODOTPWWrappers;
using System.IO;
using System.Text;

namespace EvraZo.Views
{
    /// <summary>
    /// MicroStation drives this class through its primitive-command callbacks: Start begins
    /// dynamics, Dynamics draws the preview, DataPoint commits it, and Reset ends the tool.
    /// </summary>
    class placeSignaturePrimitiveClass : IPrimitiveCommandEvents
    {
        // Object to reference MicroStation session
        MicroStationDGN.Application app = Utilities.ComApp;
        /// <summary>
        /// _Title1 is the first label under the line and also becomes the action_spec text of the
        /// script block; _Title2 is drawn only in the drawing.
        /// </summary>
        private string _Title1;
        private string _Title2;

        /// <summary>
        /// The rectangle is held in a one-element array because CreateCellElement1 takes its child
        /// elements as an array by ref; the cell built from it is the only element that carries the
        /// GUID as its name.
        /// </summary>
        public static MicroStationDGN.Element[] oShape = new MicroStationDGN.Element[1];
        /// <summary>
        /// These statics are replaced on every Dynamics call, and DataPoint adds whichever set was
        /// built last; they are shared by every instance of the class.
        /// </summary>
        public static MicroStationDGN.CellElement oCellSignature;
        public static MicroStationDGN.LineElement oLine1;
        public static MicroStationDGN.TextElement txtTitle1;
        public static MicroStationDGN.TextElement txtTitle2;
        public static MicroStationDGN.TextElement txtlblDate;
        /// <summary>
        /// asf divides the preview text size. For example, with a factor of 2 the preview height is
        /// 0.14 / 2 = 0.07, and DataPoint later sets the texts back to 0.14.
        /// </summary>
        public static double asf;
        /// <summary>
        /// Every piece is given this graphic group number so the cell, line and texts form one
        /// group.
        /// </summary>
        public static int intGG;
        /// <summary>
        /// curGUID is both the cell name and the field name written to the script, so the two must
        /// match. It is renewed in Start and Reset, and after a successful placement only once the
        /// script has been written.
        /// </summary>
        public static string curGUID = System.Guid.NewGuid().ToString();

        /// <summary>
        /// Stores both titles without checking them; an empty title is handled later by drawing a
        /// single space.
        /// </summary>
        public placeSignaturePrimitiveClass(string Title1, string Title2)
        {
            _Title1 = Title1;
            _Title2 = Title2;
        }

        public void Start()
        {
            // A new tool session gets a fresh name, so its cell never reuses a name already
            // written to the script.
            curGUID = System.Guid.NewGuid().ToString();
            //Show in the staus bar in MicroStation what command the tool started with
            app.ShowCommand("Place Signature");

            //Show an input prompt in the status bar in MicroStation for basic instructions how to use the tool
            app.ShowPrompt("Data Point to Place Signature, Reset to cancel tool");

            //Enable AccuSnap so you can snap to elements in the MicroStation drawing using the mouse
            app.CommandState.EnableAccuSnap();

            //Start the Tool
            app.CommandState.StartDynamics();
        }

        public void Keyin(string Keyin)
        {
            //do nothing
        }

        /// <summary>
        /// The preview is discarded here, so its GUID never reaches the script and is replaced.
        /// </summary>
        public void Reset()
        {
            curGUID = System.Guid.NewGuid().ToString();
            // This is an extra line of error handling - so the Dynamic view in MicroStation does not remain when a reset is pressed
            app.CadInputQueue.SendCommand("Null", false);

            //Call the StartDefaultCommand() Method to resolve cancelling the commmand
            app.CommandState.StartDefaultCommand();
        }

        public void Cleanup()
        {
            //do nothing
        }

        /// <summary>
        /// Runs for each cursor position. It builds every element afresh at Point and draws it only
        /// in DrawMode without adding anything to the model. It also switches the active text style
        /// three times and restores the user's style at the end. If anything throws, the restore
        /// steps are skipped and Reset ends the tool.
        /// </summary>
        public void Dynamics(ref Point3d Point, MicroStationDGN.View View, MicroStationDGN.MsdDrawingMode DrawMode)
        {
            try
            {
                //Save current text style parameters
                TextStyle ts = app.ActiveSettings.TextStyle;
                // Height, width and italic are saved separately because each text step below
                // overwrites these active settings.
                double curheight = app.ActiveSettings.TextStyle.Height;
                double curwidth = app.ActiveSettings.TextStyle.Width;
                bool IsItalic = app.ActiveSettings.TextStyle.IsItalic;

                // The group number is read once per call so all five pieces share the same value.
                intGG = app.CurrentGraphicGroup;

                //Use Data Points as the first and second verticies of the rectangle
                Point3d[] arPnts = new Point3d[5];
                // Point is the lower-left corner, and the outline runs up, across and down, with
                // the fifth vertex repeating the first to close it. For example, Point (10,20)
                // gives (10,20), (10,20.7), (15,20.7), (15,20), (10,20). Corners 1 to 3 keep the
                // struct's default Z of 0.
                arPnts[0] = Point;
                arPnts[1].X = Point.X;
                arPnts[1].Y = Point.Y + .7;
                arPnts[2].X = Point.X + 5.0;
                arPnts[2].Y = Point.Y + .7;
                arPnts[3].X = Point.X + 5.0;
                arPnts[3].Y = Point.Y;
                arPnts[4] = Point;

                var mBaseLevel = app.ActiveDesignFile.Levels["SH_Data"];

                //Create the Element in memory but do not draw it
                oShape[0] = app.CreateShapeElement1(null, ref arPnts, MsdFillMode.msdFillModeNotFilled);
                // The rectangle is put on the SH_Data level with weight 0, line style "0" and
                // color 255 before it goes into the cell.
                oShape[0].Level = mBaseLevel;
                oShape[0].LineWeight = 0;
                oShape[0].LineStyle = app.ActiveDesignFile.LineStyles["0"];
                oShape[0].Color = 255;

                Point3d cellOrigin = Point;
                // The GUID becomes the cell's name, with the cell origin at the cursor point; this
                // name is what the script's cellname test later matches.
                oCellSignature = app.CreateCellElement1(curGUID, ref oShape, ref cellOrigin, false);
                oCellSignature.GraphicGroup = intGG;
                // Redraw with the callback's DrawMode only draws the temporary preview; nothing is
                // written to the file here.
                oCellSignature.Redraw(DrawMode);

                // The line lies on the rectangle's bottom edge, 5 units long. For example, Point
                // (10,20) gives a line from (10,20) to (15,20). Its origin keeps Point.Z.
                Point3d Origin1 = new Point3d();
                Point3d End1 = new Point3d();
                Origin1 = Point;
                Origin1.X = Point.X;
                Origin1.Y = Point.Y;
                End1.X = Point.X + 5;
                End1.Y = Point.Y + 0;
                oLine1 = app.CreateLineElement2(null, ref Origin1, ref End1);
                oLine1.LineWeight = 0;
                oLine1.LineStyle = app.ActiveDesignFile.LineStyles["0"];
                oLine1.Level = mBaseLevel;
                oLine1.GraphicGroup = intGG;
                oLine1.Redraw(DrawMode);

                // The factor comes from the active model's sheet definition and is read again on
                // every call, so a scale change shows up on the next cursor move.
                asf = app.ActiveModelReference.GetSheetDefinition().AnnotationScaleFactor;
                Point3d pt = new Point3d();
                Matrix3d rotation;

                string txtToPlace = _Title1;
                // An empty title is replaced by one space so the text element still has content
                // and the block keeps the same three labels.
                if (txtToPlace == "")
                {
                    txtToPlace = " ";
                }

                //Place Title1
                pt.X = Point.X;
                // Title1 starts at the left end, 0.1 below the line, using the LeftTop label
                // style. For example, Point.Y 20 puts it at Y 19.9.
                pt.Y = Point.Y - 0.1;
                // The text is created from the active settings, so they are set first. The
                // element's own style, size and italic flag are then set to the same values.
                app.ActiveSettings.TextStyle = app.ActiveDesignFile.TextStyles[Globals.GlobalVars.strTextStylePrefix + "Label - LeftTop"];
                app.ActiveSettings.TextStyle.Height = 0.14 / asf;
                app.ActiveSettings.TextStyle.Width = 0.14 / asf;
                app.ActiveSettings.TextStyle.IsItalic = true;
                rotation = app.Matrix3dIdentity();
                txtTitle1 = app.CreateTextElement1(null, txtToPlace, ref pt, ref rotation);
                txtTitle1.Level = mBaseLevel;
                txtTitle1.TextStyle = app.ActiveDesignFile.TextStyles[Globals.GlobalVars.strTextStylePrefix + "Label - LeftTop"];
                txtTitle1.TextStyle.Height = 0.14 / asf;
                txtTitle1.TextStyle.Width = 0.14 / asf;
                txtTitle1.TextStyle.IsItalic = true;
                txtTitle1.GraphicGroup = intGG;
                txtTitle1.Redraw(DrawMode);

                //Place DATE
                txtToPlace = "DATE";
                // The DATE label sits at the right end, on the same 0.1 drop as Title1, using the
                // RightTop style so it is placed relative to that end point.
                pt.X = Point.X + 5;
                pt.Y = Point.Y - 0.1;

                app.ActiveSettings.TextStyle = app.ActiveDesignFile.TextStyles[Globals.GlobalVars.strTextStylePrefix + "Label - RightTop"];
                app.ActiveSettings.TextStyle.Height = 0.14 / asf;
                app.ActiveSettings.TextStyle.Width = 0.14 / asf;
                app.ActiveSettings.TextStyle.IsItalic = true;
                rotation = app.Matrix3dIdentity();
                txtlblDate = app.CreateTextElement1(null, txtToPlace, ref pt, ref rotation);
                txtlblDate.Level = mBaseLevel;
                txtlblDate.TextStyle = app.ActiveDesignFile.TextStyles[Globals.GlobalVars.strTextStylePrefix + "Label - RightTop"];
                txtlblDate.TextStyle.Height = 0.14 / asf;
                txtlblDate.TextStyle.Width = 0.14 / asf;
                txtlblDate.TextStyle.IsItalic = true;
                txtlblDate.GraphicGroup = intGG;
                txtlblDate.Redraw(DrawMode);

                //Place Title 2
                txtToPlace = _Title2;
                if (txtToPlace == "")
                {
                    txtToPlace = " ";
                }

                pt.X = Point.X;
                // Title2 forms a second row 0.31 below the line. For example, Point.Y 20 gives Y
                // 19.69, about 0.21 below Title1.
                pt.Y = Point.Y - .31;

                app.ActiveSettings.TextStyle = app.ActiveDesignFile.TextStyles[Globals.GlobalVars.strTextStylePrefix + "Label - LeftTop"];
                app.ActiveSettings.TextStyle.Height = 0.14 / asf;
                app.ActiveSettings.TextStyle.Width = 0.14 / asf;
                app.ActiveSettings.TextStyle.IsItalic = true;
                rotation = app.Matrix3dIdentity();
                txtTitle2 = app.CreateTextElement1(null, txtToPlace, ref pt, ref rotation);
                txtTitle2.Level = mBaseLevel;
                txtTitle2.TextStyle = app.ActiveDesignFile.TextStyles[Globals.GlobalVars.strTextStylePrefix + "Label - LeftTop"];
                txtTitle2.TextStyle.Height = 0.14 / asf;
                txtTitle2.TextStyle.Width = 0.14 / asf;
                txtTitle2.TextStyle.IsItalic = true;
                txtTitle2.GraphicGroup = intGG;
                txtTitle2.Redraw(DrawMode);

                // This runs after every piece has been given intGG.
                app.UpdateGraphicGroupNumber();

                // The user's saved text style, height, width and italic flag are put back, so the
                // preview leaves the active settings unchanged after each frame.
                app.ActiveSettings.TextStyle = ts;
                app.ActiveSettings.TextStyle.Height = curheight;
                app.ActiveSettings.TextStyle.Width = curwidth;
                app.ActiveSettings.TextStyle.IsItalic = IsItalic;
            }
            catch (System.Exception)
            {
                // Any failure while building the preview shows this message, and Reset then stops
                // the tool.
                app.ShowError("EvraZo: Unknown error occurred in dynamics of Placing Signature, Tool aborted");
                Reset();
            }
        }

        /// <summary>
        /// Commits the elements built by the last Dynamics call. If Dynamics never ran, the statics
        /// are null and the catch reports an error. In that case the tool stays active and curGUID
        /// is not renewed.
        /// </summary>
        public void DataPoint(ref Point3d Point, MicroStationDGN.View View)
        {
            try
            {
                //Send the Mark command, then reset text heights to the proper visible settings (0.14).
                app.CadInputQueue.SendCommand("mark", false);
                // Before the elements are added to the model, the title and date heights are set
                // back to the unscaled 0.14.
                txtTitle1.TextStyle.Height = .14;
                txtTitle1.TextStyle.Width = .14;
                // Each text is redrawn in normal mode right after its size change, before it is
                // added.
                txtTitle1.Redraw(MsdDrawingMode.msdDrawingModeNormal);
                txtTitle2.TextStyle.Height = .14;
                txtTitle2.TextStyle.Width = .14;
                txtTitle2.Redraw(MsdDrawingMode.msdDrawingModeNormal);
                txtlblDate.TextStyle.Height = .14;
                txtlblDate.TextStyle.Width = .14;
                txtlblDate.Redraw(MsdDrawingMode.msdDrawingModeNormal);

                // Create Plan Seals in MicroStation
                app.ActiveModelReference.AddElement(oCellSignature);
                app.ActiveModelReference.AddElement(txtTitle1);
                app.ActiveModelReference.AddElement(txtTitle2);
                app.ActiveModelReference.AddElement(oLine1);
                app.ActiveModelReference.AddElement(txtlblDate);

                // The texts already in the model are written again after AddElement.
                txtTitle1.Rewrite();
                txtTitle2.Rewrite();
                txtlblDate.Rewrite();

                //Turn off IsAnnotation to make sure MicroStation settings do not chang this during other operations in MicroStation for open cells.
                PropertyHandler php = app.CreatePropertyHandler(txtTitle1);
                php.SelectByAccessString("IsAnnotation");
                object obj = false;
                php.SetValue(ref obj);
                php = app.CreatePropertyHandler(txtTitle2);
                php.SelectByAccessString("IsAnnotation");
                obj = false;
                php.SetValue(ref obj);
                php = app.CreatePropertyHandler(txtlblDate);
                php.SelectByAccessString("IsAnnotation");
                obj = false;
                php.SetValue(ref obj);

                // The script must be updated before the GUID is renewed, because the block it
                // writes names the cell just placed.
                updatedscript();

                // A new GUID means the next placement in this session produces a differently named
                // cell and a separate script block.
                curGUID = System.Guid.NewGuid().ToString();
            }
            catch (System.Exception)
            {
                // The tool is not reset, so the next data point retries with the same elements and
                // GUID.
                app.ShowError("EvraZo: Unknown error occurred when placing Plan Signature, restarting tool");
            }
        }

        /// <summary>
        /// Appends a field block for curGUID to the workset script. With ProjectWise, a document
        /// whose name matches the script is checked out or fetched locally, appended, and checked
        /// in if this call checked it out. If the checkout fails, it returns without writing
        /// anything. If no matching document exists, or without ProjectWise no local file exists,
        /// it writes the full script instead, and under ProjectWise creates it as a new document.
        /// Exceptions end in the catch below.
        /// </summary>
        private void updatedscript()
        {
            try
            {
                // The -1 defaults stay in place unless ProjectWise is active. checkedOutToMe later
                // decides whether this call checks the document back in.
                int projectid = -1;
                int docnum = -1;
                bool addToScript = false;
                bool checkedOutToMe = false;

                // Find a workset ID for the workset running this script
                if (Globals.GlobalVars.isPW)
                {
                    //Read the project id from the digits in the script folder name
                    projectid = int.Parse(new string(System.IO.Path.GetFileName(Globals.GlobalVars.dscriptPath.TrimEnd('\\')).Where(c => Char.IsDigit(c)).ToArray()));
                }

                //Locate solrimex_worksets.dscript file
                string strFilePath = Globals.GlobalVars.dscriptPath + "SOLRIMEX_WorkSet.dscript";
                if (Globals.GlobalVars.isPW)
                {
                    // The loop reads each row of this project selection by index, so the selection
                    // must not be changed inside it.
                    int iNumScriptFiles = PWWrappers.aaApi_SelectDocumentsByProjectId(projectid);
                    if (iNumScriptFiles > 0)
                    {
                        for (int iScriptFile = 0; iScriptFile <= iNumScriptFiles - 1; iScriptFile++)
                        {
                            // docnum is read for every row before the name test, so when the loop
                            // breaks it holds the matching document's number for the later
                            // check-in.
                            docnum = PWWrappers.aaApi_GetDocumentNumericProperty(1, iScriptFile);
                            // The name comparison is case-insensitive because both sides are
                            // upper-cased.
                            if (PWWrappers.aaApi_GetDocumentStringProperty(21, iScriptFile).ToUpper() == ("SOLRIMEX_WorkSet.dscript").ToUpper())
                            {
                                StringBuilder sbWorkingDirectory = new StringBuilder(1024);
                                // The user's working directory is read into a 1024-character
                                // buffer; the checkout below writes into it.
                                PWWrappers.aaApi_GetUserStringSetting(171, sbWorkingDirectory, 1024);
                                string workingdir = sbWorkingDirectory.ToString();

                                StringBuilder sbLocalFile = new StringBuilder(1024);
                                // If the checked-out query itself fails, the document is treated
                                // as not checked out to this user, so a checkout is attempted.
                                if (!PWWrappers.aaApi_IsDocumentCheckedOutToMe(projectid, docnum, ref checkedOutToMe))
                                {
                                    checkedOutToMe = false;
                                }

                                bool bResult = false;
                                // If the script is not yet checked out to this user, check it out
                                // into the working directory. Otherwise just fetch the path of the
                                // local copy. Either way sbLocalFile receives the local file path.
                                if (!checkedOutToMe)
                                {
                                    bResult = PWWrappers.aaApi_CheckOutDocument(projectid, docnum, workingdir, sbLocalFile, 1024);
                                }
                                else
                                {
                                    bResult = PWWrappers.aaApi_GetDocumentFileName(projectid, docnum, sbLocalFile, 1024);
                                }

                                // Success is reported through ShowError as well; the status bar
                                // shows it like the error messages.
                                if (bResult == true)
                                {
                                    app.ShowError("EvraZo: Checked out/got local copy of workset design script file");

                                    addToScript = true;
                                    strFilePath = sbLocalFile.ToString();
                                    // Both branches break at the first matching document;
                                    // checkedOutToMe carries the difference forward to the
                                    // check-in test.
                                    if (!checkedOutToMe)// found script file not checked out, check out/copyout and edit local version.
                                    {
                                        break;
                                    }
                                    else//found script file needs check in when done
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    // On failure, look up who holds the checkout so the message
                                    // can name them. When that lookup finds nobody, a generic
                                    // message is shown. The script is then left alone: no new one
                                    // is written or created.
                                    string checkedOutUser = "";
                                    int iNumLocations = PWWrappers.aaApi_SelectLocationsByProp(projectid, docnum, -1, "CO", null, null);  // "CO" check out
                                    if (iNumLocations > 0)
                                    {
                                        int ownerUserId = PWWrappers.aaApi_GetLocationNumericProperty(5, 0);  // index
                                        if (ownerUserId != 0)
                                        {
                                            if (PWWrappers.aaApi_SelectUser(ownerUserId) == 1)
                                            {
                                                checkedOutUser = PWWrappers.aaApi_GetUserStringProperty(2, 0);  // fullname
                                            }
                                        }
                                    }
                                    if (checkedOutUser != "")
                                    {
                                        app.ShowError("EvraZo: Failed to check out design script file from ProjectWise, already checked out by " + checkedOutUser);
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
                    // Without ProjectWise, only an existing file is appended to. A missing file
                    // falls through to the full-script branch, which creates it.
                    if (File.Exists(strFilePath))
                    {
                        addToScript = true;
                    }
                }

                // Only the GUID block is appended, because the fixed blocks are already in an
                // existing script.
                if (addToScript)
                {
                    // Opening the StreamWriter with append set to true keeps the existing script
                    // and adds lines at the end.
                    using (TextWriter twFileName = new StreamWriter(strFilePath, true))
                    {
                        twFileName.WriteLine("if(cellname == \"" + curGUID + "\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"" + curGUID + "\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        string spec = _Title1;
                        // One Replace pass turns each pair of spaces into one, and then outer
                        // spaces are trimmed. For example, "  Engineer  of Record " becomes "
                        // Engineer of Record " and then "Engineer of Record". Three spaces in a
                        // row leave two behind. A one-character title such as " " is kept as it
                        // is.
                        spec = spec.Replace("  ", " ");
                        if (spec.Length > 1)
                        {
                            spec = spec.Trim(' ');
                        }
                        twFileName.WriteLine("  action_spec = \"" + spec + "\"");
                        twFileName.WriteLine("endif");
                    }

                    // The document is checked in only when this call did the checkout. A copy
                    // already checked out to this user stays checked out.
                    if (Globals.GlobalVars.isPW == true && checkedOutToMe == false)
                    {
                        if (PWWrappers.aaApi_CheckInDocument(projectid, docnum) == false)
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
                    // The full script starts with fixed blocks for older signature cells and link
                    // cells, then ends with the same GUID block as the append path.
                    using (TextWriter twFileName = new StreamWriter(strFilePath, true))
                    {
                        twFileName.WriteLine("!Create Digital Signature Fields");
                        twFileName.WriteLine("!Add in legacy fields for older signature cells");
                        // This else-if chain gives each of the twenty fixed cell names, numbered 0
                        // to 19, its own field name. Only the one numbered 2 sets an action_spec.
                        twFileName.WriteLine("if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_0\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer0\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_1\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer1\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_2\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer2\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("  action_spec = \"Engineer Signature\"");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_3\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer3\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_4\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer4\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_5\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer5\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_6\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer6\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_7\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer7\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_8\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer8\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_9\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer9\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_10\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer10\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_11\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer11\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_12\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer12\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_13\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer13\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_14\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer14\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_15\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer15\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_16\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer16\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_17\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer17\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_18\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer18\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("else if (cellname == \"SOLRIMEX-SEAL-SIGNATURE_19\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"Engineer19\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("endif");
                        twFileName.WriteLine("");

                        // Each of these fixed blocks is a separate if/endif followed by a blank
                        // line, so they match independently of the chain above.
                        twFileName.WriteLine("!Add digital signature field for DDD");
                        twFileName.WriteLine("if (cellname == \"DDD_SIGNATURE\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"DDD0\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        twFileName.WriteLine("  action_spec = \"DDD Signature\"");
                        twFileName.WriteLine("endif");
                        twFileName.WriteLine("");

                        twFileName.WriteLine("!Add link for OUPS website");
                        twFileName.WriteLine("if (cellname == \"OUPS Logo\") then");
                        twFileName.WriteLine("  action_item = LINK");
                        twFileName.WriteLine("  action_name = \"OUPS\"");
                        twFileName.WriteLine("  action_type = WEB_URL");
                        twFileName.WriteLine("  action_spec = \"https://www.oups.org/\"");
                        twFileName.WriteLine("endif");
                        twFileName.WriteLine("");

                        twFileName.WriteLine("!Add link for OUPS website");
                        twFileName.WriteLine("if (cellname == \"OUPS LOGO2\") then");
                        twFileName.WriteLine("  action_item = LINK");
                        twFileName.WriteLine("  action_name = \"OUPS\"");
                        twFileName.WriteLine("  action_type = WEB_URL");
                        twFileName.WriteLine("  action_spec = \"https://www.oups.org/\"");
                        twFileName.WriteLine("endif");
                        twFileName.WriteLine("");

                        twFileName.WriteLine("!Add link for NORVERIO website");
                        twFileName.WriteLine("if (cellname == \"NORVERIO_SEAL\") then");
                        twFileName.WriteLine("  action_item = LINK");
                        twFileName.WriteLine("  action_name = \"NORVERIOMain\"");
                        twFileName.WriteLine("  action_type = WEB_URL");
                        twFileName.WriteLine("  action_spec = \"https://transportation.example/\"");
                        twFileName.WriteLine("endif");
                        twFileName.WriteLine("");

                        twFileName.WriteLine("!Add signature fields");
                        twFileName.WriteLine("if(cellname == \"" + curGUID + "\") then");
                        twFileName.WriteLine("  action_item = field");
                        twFileName.WriteLine("  action_name = \"" + curGUID + "\"");
                        twFileName.WriteLine("  action_type = digsig_field");
                        // The title is normalized the same way as in the append path, so both
                        // paths write identical action_spec text for the same title.
                        string spec = _Title1;
                        spec = spec.Replace("  ", " ");
                        if (spec.Length > 1)
                        {
                            spec = spec.Trim(' ');
                        }
                        twFileName.WriteLine("  action_spec = \"" + spec + "\"");
                        twFileName.WriteLine("endif");
                    }

                    // Under ProjectWise, the file just written at the default path is registered
                    // as a new document in the project. docnum receives the new document's number.
                    if (Globals.GlobalVars.isPW == true)
                    {
                        StringBuilder sbExt = new StringBuilder();
                        sbExt.Append(".dscript");
                        // The application tied to the .dscript extension and the project's
                        // workspace profile are looked up before the document is created with
                        // them.
                        int fileExtenstionApp = PWWrappers.aaApi_GetFExtensionApplication(sbExt);
                        int iWorkspaceId = PWWrappers.aaApi_GetWorkspaceProfileId(projectid, 0);
                        int attributeId = 0;
                        string filepath = strFilePath;
                        string filename = "SOLRIMEX_WorkSet.dscript";
                        string docName = filename;
                        string description = "";
                        StringBuilder workingFile = new StringBuilder(1024);
                        if (PWWrappers.aaApi_CreateDocument(ref docnum, projectid, 0, 0, 0, fileExtenstionApp, 0, iWorkspaceId, filepath, filename, docName, description, null, false, 0, workingFile, 1024, ref attributeId) == false)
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
            catch (System.Exception)
            {
                app.ShowError("EvraZo: Unknown error occurred when updating design script!");
            }
        }
    }
}
