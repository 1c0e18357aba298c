using System.Windows;
using Bentley.MstnPlatformNET.WPF;
using Bentley.MstnPlatformNET.InteropServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System;
using System.IO;
using System.Windows.Media;
using Bentley.Interop.MicroStationDGN;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Bentley.DgnPlatformNET.DgnEC;
using Bentley.ECObjects;
using Bentley.ECObjects.Instance;
using Bentley.DgnPlatformNET;
using System.Text;
using ODOTPWWrappers;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Windows.Documents;
using Bentley.MstnPlatformNET;
using Application = Bentley.Interop.MicroStationDGN.Application;
using System.Diagnostics;
using Binding = System.Windows.Data.Binding;
using TextElement = System.Windows.Documents.TextElement;
using System.ComponentModel;
using ProjectMap;

namespace CreateDesignFiles
{
    public partial class CreateFiles : Window
    {
        /// <summary>
        /// The one open window. OpenWindow builds a window only while this is null, and OnClosed
        /// sets it back to null. The static helpers (filters, validators, CreateFile,
        /// updateProgressBar) reach every control through it, so they can only run while a window
        /// is open.
        /// </summary>
        private static CreateFiles s_window;
        /// <summary>
        /// Static so that it survives closing and reopening the window; the constructor tests it
        /// and sets it after the one registration.
        /// </summary>
        private static bool s_gridHandlerRegistered = false;
        /// <summary>
        /// Created in the constructor and attached to the host application there; OnClosed detaches
        /// and disposes it after base.OnClosed has run.
        /// </summary>
        private WPFInteropHelper m_wndHelper;

        /// <summary>
        /// Starting values for the suffix search, bound to cboxSuffix. OpenWindow fills it with ten
        /// values, one per hundred. FindNextSuffix converts the selected one with Convert.ToInt32,
        /// so "301" starts the search at 301 and "001" starts it at 1.
        /// </summary>
        public static List<string> SuffixOptions = new List<string>();

        /// <summary>
        /// One ProjectData per engineering folder found by RefreshData through
        /// GetEngFolderStructures, each carrying its structure and wall subfolder lists. Its order
        /// matches EngOptionsSimple and the items of cboxEngFolder, so handlers use a combo index
        /// directly as an index into this list.
        /// </summary>
        public static List<ProjectData> EngOptions = new List<ProjectData>();
        /// <summary>
        /// Survey folders found by RefreshData and bound to cboxSurveyFolder. The survey handler
        /// and processTBListFocus cast the selected item to ProjectData and take propName as the
        /// base folder of a row.
        /// </summary>
        public static List<ProjectData> SurveyOptions = new List<ProjectData>();
        /// <summary>
        /// Folder names only, in the same order as EngOptions and SurveyOptions. Rows get these
        /// lists as propBaseList, and the row base-folder handlers read EngOptions at the same
        /// index, so the name list and the ProjectData list must be filled together, as
        /// GetEngFolderStructures and RefreshData do.
        /// </summary>
        public static List<string> EngOptionsSimple = new List<string>();
        public static List<string> SurveyOptionsSimple = new List<string>();

        /// <summary>
        /// Seed names and full paths held as two parallel lists, where the entry at one index in
        /// each list describes the same file. GetWorkSetSeeds fills both in step; the row seed
        /// combos and CreateFile depend on that shared index.
        /// </summary>
        public static List<string> WorkSetSeedNames = new List<string>();
        public static List<string> WorkSetSeedLocs = new List<string>();
        /// <summary>
        /// Default seed names read from configuration by GetWorkSetSeeds; GetData copies them into
        /// rows according to the seed kind column. When a configured name matches no seed file, it
        /// is replaced by a fallback name.
        /// </summary>
        public static string DefaultDesignSeed = "";
        public static string DefaultDrawingSeed = "";
        public static string DefaultSheetSeed = "";
        public static string Default3DDesignSeed = "";
        /// <summary>
        /// Set while the seed files are scanned when a file name equals the matching default; a
        /// flag left false makes GetWorkSetSeeds swap in the fallback name at the end.
        /// </summary>
        public static bool foundDefaultDesignSeed = false;
        public static bool foundDefaultDrawingSeed = false;
        public static bool foundDefaultSheetSeed = false;
        public static bool foundDefault3DDesignSeed = false;

        /// <summary>
        /// Scale names and their prescale factors from the host's scale list, filled together by
        /// RefreshData so the same index links a name to its factor. CreateFile finds the row scale
        /// by name and uses 1 when the name is missing.
        /// </summary>
        public static List<string> AvailableScales = new List<string>();
        public static List<double> dblAvailableScales = new List<double>();


        /// <summary>
        /// The view the grid shows. The filter handlers of this class are attached to its Filter
        /// event one at a time as the user first touches each filter control, and together they
        /// decide which rows are visible.
        /// </summary>
        public static CollectionViewSource CVSFiles = new CollectionViewSource();
        /// <summary>
        /// Rows read from the CSV by GetData, each a primary file carrying its own collection of
        /// secondary files. It is the one collection the view, the row handlers, the validators and
        /// workerthread all walk.
        /// </summary>
        public static ObservableCollection<SOLRIMEXFile> FileList = new ObservableCollection<SOLRIMEXFile>();
        /// <summary>
        /// Distinct categories and types met while reading the CSV, in the order first met.
        /// TypeList starts with "All", which CVS_TypeFilter treats as no filter.
        /// </summary>
        public static List<string> CategoryList = new List<string>();
        public static List<string> TypeList = new List<string>();

        /// <summary>
        /// Folder paths for bridge and wall rows, rebuilt with Clear and Add in
        /// cboxEngFolder_SelectionChanged from the selected engineering folder, with "Basemaps\" or
        /// "Sheets\" appended to each subfolder. processTBListFocus indexes them with the structure
        /// and wall combo indexes, so their order follows those combos.
        /// </summary>
        private List<string> BridgeBasemapList = new List<string>();
        private List<string> BridgeSheetList = new List<string>();
        private List<string> WallBasemapList = new List<string>();
        private List<string> WallSheetList = new List<string>();

        /// <summary>
        /// Loads the XAML, registers the DataGrid click handler once per process and hands window
        /// parenting to WPFInteropHelper. Bindings, data loading and the edit guard are set up
        /// later by OpenWindow, after the window is shown.
        /// </summary>
        public CreateFiles()
        {
            InitializeComponent();


            // Registered for every DataGrid through EventHelper, not only this one. A class handler
            // cannot be removed, so it is registered once for all the windows opened.
            if (!s_gridHandlerRegistered)
            {
                EventManager.RegisterClassHandler(typeof(DataGrid), DataGrid.PreviewMouseLeftButtonDownEvent, new RoutedEventHandler(EventHelper.DataGridPreviewMouseLeftButtonDownEvent));
                s_gridHandlerRegistered = true;
            }


            // let WPFInteropHelper manage Mstn window parenting
            m_wndHelper = new WPFInteropHelper(this);

            // Attach makes the host application own the window under the given name; Detach in
            // OnClosed undoes it before the helper is disposed.
            m_wndHelper.Attach(CreateDesignFilesApp.Instance, true, "CreateDesignFilesWindow");
        }

        /// <summary>
        /// Tear-down runs in this order: rows are cleared, the five filter handlers and the two
        /// column-width handlers are removed, the base close runs, the interop helper is detached
        /// and disposed, and s_window is reset so the next OpenWindow builds a fresh window and
        /// reloads.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // Any exception from clearing the rows is caught and ignored, so the rest of the
                // tear-down still runs.
                FileList.Clear();
            }
            catch
            {

            }
            // The view and the width descriptor are static and outlive the window, so the handlers
            // bound to this window are removed from them.
            CVSFiles.Filter -= CVS_CreateFilter;
            // Removing a Filter handler that was never attached does nothing, so all five removals
            // are made whether or not the user touched each filter.
            CVSFiles.Filter -= CVS_CategoryFilter;
            CVSFiles.Filter -= CVS_TypeFilter;
            CVSFiles.Filter -= CVS_DescFilter;
            CVSFiles.Filter -= CVS_CodeFilter;
            // The same descriptor and handler used in OpenWindow are needed here;
            // RemoveValueChanged removes only a matching column and handler pair, and the columns
            // are read from the grid that is closing.
            DependencyPropertyDescriptor prop = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            prop.RemoveValueChanged(dataGrid.Columns[0], ColumnWidthPropertyChanged);
            prop.RemoveValueChanged(dataGrid.Columns[1], ColumnWidthPropertyChanged);
            base.OnClosed(e);

            if (null != m_wndHelper)
            {
                m_wndHelper.Detach();
                m_wndHelper.Dispose();
            }

            // Only the window reference is reset. The static lists keep their contents until
            // RefreshData clears and refills them on the next open, and the filter flags in
            // MyGlobals stay as they were.
            s_window = null;
        }
        /// <summary>
        /// Walks up the visual tree starting at the parent of the element, not the element itself,
        /// and returns the first ancestor of type T, or null on reaching the root. The edit guard
        /// uses it to reach the nested DataGrid of a secondary row, whose DataContext is the owning
        /// SOLRIMEXFile.
        /// </summary>
        private static T FindVisualParent<T>(UIElement element)
where T : UIElement
        {
            UIElement parent = System.Windows.Media.VisualTreeHelper.GetParent(element) as UIElement;
            while (parent != null)
            {
                var correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return null;
        }

        /// <summary>
        /// Opens the window when none is open and does nothing otherwise, so a second call neither
        /// reloads data nor brings the window forward; the argument is not read. Setup order: show,
        /// bind controls to the static lists, install the edit guard, fill suffixes, find the
        /// project folder, load data, then align the category expander.
        /// </summary>
        public static void OpenWindow(string unparsed)
        {
            if (s_window == null)
            {
                // create the dialog
                s_window = new CreateFiles();
                s_window.Show();

                // Restores the menu check from the saved settings; setting IsChecked can raise the
                // Checked or Unchecked handler, which writes and saves the same value again.
                s_window.menuItemOpenLastFile.IsChecked = Properties.Settings.Default.boolOpenLastFile;

                AssemblyInfo thisApp = new AssemblyInfo();
                // The version text is the application name and the assembly version joined with a
                // dot.
                MyGlobals.AppVersion = MyGlobals.AppName + "." + thisApp.AssemblyVersion;

                // Each binding sets Source to a static list object itself with no path. These are
                // plain Lists, so later Clear and Add calls change the same objects the controls
                // hold rather than replacing them.
                Binding b = new Binding();
                b.Source = SuffixOptions;
                BindingOperations.SetBinding(s_window.cboxSuffix, ItemsControl.ItemsSourceProperty, b);

                Binding b2 = new Binding();
                // A binding to a CollectionViewSource resolves to its View, so the grid shows
                // FileList through CVSFiles and the Filter handlers added later act on the grid.
                b2.Source = CVSFiles;
                BindingOperations.SetBinding(s_window.dataGrid, ItemsControl.ItemsSourceProperty, b2);

                Binding b3 = new Binding();
                b3.Source = CategoryList;
                BindingOperations.SetBinding(s_window.catlist, ItemsControl.ItemsSourceProperty, b3);

                Binding b4 = new Binding();
                b4.Source = TypeList;
                BindingOperations.SetBinding(s_window.cboxTypes, ItemsControl.ItemsSourceProperty, b4);

                Binding b5 = new Binding();
                // The engineering and survey combos hold ProjectData objects, which is why their
                // handlers and processTBListFocus cast the selection to ProjectData.
                b5.Source = EngOptions;
                BindingOperations.SetBinding(s_window.cboxEngFolder, ItemsControl.ItemsSourceProperty, b5);

                Binding b6 = new Binding();
                b6.Source = SurveyOptions;
                BindingOperations.SetBinding(s_window.cboxSurveyFolder, ItemsControl.ItemsSourceProperty, b6);

                Binding b7 = new Binding();
                // seedlist_SelectionChanged maps a row seed combo index straight into
                // WorkSetSeedLocs, so the seed names listed there must keep the order of
                // WorkSetSeedNames.
                b7.Source = WorkSetSeedNames;
                BindingOperations.SetBinding(s_window.hiddenseedlist, ItemsControl.ItemsSourceProperty, b7);

                Binding b8 = new Binding();
                b8.Source = AvailableScales;
                BindingOperations.SetBinding(s_window.hiddenscalelist, ItemsControl.ItemsSourceProperty, b8);

                //-------------------------------------------------------------
                //Command that checks if new edit box to be shown within the 
                //  datagrid is actually editable.
                //  Some transition states causes new edit box to be shown that
                //  shouldn't, this will prevent that from happening and will 
                //  prevent unintential transitions off the create column cell to 
                //  the other cells.
                s_window.dataGrid.AddHandler(System.Windows.Input.CommandManager.PreviewExecutedEvent, new ExecutedRoutedEventHandler(
                    (sender, args) =>
                    {
                        // Only BeginEditCommand is examined. Setting Handled cancels the edit
                        // before the cell enters edit mode, and every other command passes through
                        // untouched.
                        if (args.Command == DataGrid.BeginEditCommand)
                        {
                            FrameworkElement t_focusedElem = (FrameworkElement)FocusManager.GetFocusedElement(FocusManager.GetFocusScope((DataGrid)sender));
                            // The column is identified by its header text, so the rules below
                            // match header strings; renaming a header in XAML changes which rule
                            // applies to that column.
                            string t_columnname = (string)((System.Windows.Controls.DataGridCell)t_focusedElem).Column.Header;
                            // The row object is taken from the focused cell's DataContext, so the
                            // rules judge the row whose cell would be edited.
                            var t_data = t_focusedElem.DataContext;

                            // Rows of the outer grid hold SOLRIMEXFile and rows of the nested
                            // details grid hold SOLRIMEX2ndaryFile; the full type name tells the
                            // two apart.
                            if (t_data.GetType().ToString() == "CreateDesignFiles.SOLRIMEXFile")
                            {
                                SOLRIMEXFile t_curFile = (SOLRIMEXFile)t_data;

                                // An unticked row accepts edits only in the Create column. A
                                // ticked row blocks Category, Type, Description, Code and File
                                // Name, allows Folder and Scale unless the CSV locked them, and
                                // allows every other column, such as the suffix, seed, comments
                                // and count.
                                if (t_curFile.propCreate == false)
                                {
                                    if (t_columnname != "Create")
                                    {
                                        args.Handled = true;
                                        return;
                                    }
                                    else
                                    {
                                        //allow editing
                                    }
                                }
                                else
                                {
                                    // For a ticked row the identity columns keep the values
                                    // GetData read from the CSV; only the handlers change Folder
                                    // and File Name.
                                    if (t_columnname == "Category")
                                    {
                                        args.Handled = true;
                                        return;
                                    }
                                    else if (t_columnname == "Type")
                                    {
                                        args.Handled = true;
                                        return;
                                    }
                                    else if (t_columnname == "Description")
                                    {
                                        args.Handled = true;
                                        return;
                                    }
                                    else if (t_columnname == "Code")
                                    {
                                        args.Handled = true;
                                        return;
                                    }
                                    else if (t_columnname == "Folder")
                                    {
                                        // The folder lock comes from column 12 of the row's CSV
                                        // line, read by GetData.
                                        if (t_curFile.propisFolderLocked == true)
                                        {
                                            args.Handled = true;
                                            return;
                                        }
                                        else
                                        {
                                            //allow editing
                                        }

                                    }
                                    else if (t_columnname == "File Name")
                                    {
                                        args.Handled = true;
                                        return;
                                    }
                                    else if (t_columnname == "Scale")
                                    {
                                        // The scale lock comes from column 11 of the row's CSV
                                        // line.
                                        if (t_curFile.propisScaleLocked == true)
                                        {
                                            args.Handled = true;
                                            return;
                                        }
                                        else
                                        {
                                            //allow editing
                                        }
                                    }
                                    else
                                    {
                                        //allow editing
                                    }
                                }
                            }
                            else if (t_data.GetType().ToString() == "CreateDesignFiles.SOLRIMEX2ndaryFile")
                            {
                                // Secondary rows have no create flag of their own and no lock
                                // flags, so the Folder and Scale locks are read from the owning
                                // row, reached through the DataContext of the nested grid.
                                SOLRIMEX2ndaryFile t_curFile = (SOLRIMEX2ndaryFile)t_data;
                                var parent = FindVisualParent<DataGrid>(t_focusedElem);
                                SOLRIMEXFile t_parentFile = (SOLRIMEXFile)parent.DataContext;

                                // Secondaries block the same identity columns as a ticked primary;
                                // they are only shown for ticked rows with more than one file.
                                if (t_columnname == "Category")
                                {
                                    args.Handled = true;
                                    return;
                                }
                                else if (t_columnname == "Type")
                                {
                                    args.Handled = true;
                                    return;
                                }
                                else if (t_columnname == "Description")
                                {
                                    args.Handled = true;
                                    return;
                                }
                                else if (t_columnname == "Code")
                                {
                                    args.Handled = true;
                                    return;
                                }
                                else if (t_columnname == "Folder")
                                {
                                    if (t_parentFile.propisFolderLocked == true)
                                    {
                                        args.Handled = true;
                                        return;
                                    }
                                    else
                                    {
                                        //allow editing
                                    }

                                }
                                else if (t_columnname == "File Name")
                                {
                                    args.Handled = true;
                                    return;
                                }
                                else if (t_columnname == "Scale")
                                {
                                    if (t_parentFile.propisScaleLocked == true)
                                    {
                                        args.Handled = true;
                                        return;
                                    }
                                    else
                                    {
                                        //allow editing
                                    }
                                }
                                else
                                {
                                    //allow editing
                                }
                            }
                        }
                    }
                    ));
                //-------------------------------------------------------------

                MyGlobals.alreadyBinded = true;

                // Ten starting values, one per hundred, each ending in 01. The hundreds themselves
                // are not offered because FindNextSuffix reserves 000, 100 up to 900 for collector
                // rows and for types other than "Sheet".
                SuffixOptions.Clear();
                SuffixOptions.Add("001");
                SuffixOptions.Add("101");
                SuffixOptions.Add("201");
                SuffixOptions.Add("301");
                SuffixOptions.Add("401");
                SuffixOptions.Add("501");
                SuffixOptions.Add("601");
                SuffixOptions.Add("701");
                SuffixOptions.Add("801");
                SuffixOptions.Add("901");
                // Index 0 selects "001", so by default the suffix search starts at 1.
                s_window.cboxSuffix.SelectedIndex = 0;

                // Setting Source after the grid binding works because the binding targets the view
                // source object, which builds its view over FileList once a source is set.
                CVSFiles.Source = FileList;


                // Stays false unless one of the branches below resolves both the project folder
                // and its path.
                bool PIDFoldersFound = false;

                //check if PW
                if (ConfigurationManager.IsVariableDefined("PW_WORKDIR"))
                {
                    // PW mode is chosen once, by whether PW_WORKDIR is defined. isPIDPW then picks
                    // PW API calls or plain Directory and File calls in each method that reads or
                    // writes folders.
                    MyGlobals.isPIDPW = true;
                }
                else
                {
                    MyGlobals.isPIDPW = false;
                }

                //Get the project folder
                if (ConfigurationManager.IsVariableDefined("_USTN_WORKSETROOT"))
                {
                    // The workset root gives the project folder in both modes; without it nothing
                    // is loaded and only a message is shown.
                    var varUSTN_WORKSETROOT = (ConfigurationManager.GetVariable("_USTN_WORKSETROOT"));
                    if (MyGlobals.isPIDPW)
                    {
                        // The PW folder ID is taken from the digits in the last segment of the
                        // root. For example, a root ending in "dms12345\" is trimmed to
                        // "dms12345", whose digits give "12345" and so the ID 12345.
                        MyGlobals.PIDFolderID = Convert.ToInt32(new string(Path.GetFileName(varUSTN_WORKSETROOT.TrimEnd('\\')).Where(c => char.IsDigit(c)).ToArray()));
                        // A null address means the folder was not found, and PIDFoldersFound stays
                        // false.
                        MyGlobals.PIDFolder = PWHelpers.getPWFolderAddress(MyGlobals.PIDFolderID);
                        if (MyGlobals.PIDFolder != null)
                        {
                            System.Text.StringBuilder curProjectpath = new System.Text.StringBuilder(1024);
                            // The full project path is written into a 1024-character buffer.
                            // PIDPath gets a trailing backslash so base folder names, which end in
                            // a backslash, can be appended straight after it.
                            if (PWWrappers.aaApi_GetProjectNamePath2(MyGlobals.PIDFolderID, false, '\\', curProjectpath, (1024)) == false)
                            {
                                PIDFoldersFound = false;
                            }
                            else
                            {
                                MyGlobals.PIDPath = curProjectpath.ToString() + "\\";
                                PIDFoldersFound = true;
                            }
                        }
                    }
                    else
                    {
                        if (Directory.Exists(varUSTN_WORKSETROOT))
                        {
                            // ID -1 marks a local folder with no PW ID. PIDPath is the root text
                            // as given, so later concatenations assume it already ends with a
                            // separator.
                            MyGlobals.PIDFolderID = -1;
                            MyGlobals.PIDFolder = varUSTN_WORKSETROOT;
                            PIDFoldersFound = true;
                            MyGlobals.PIDPath = varUSTN_WORKSETROOT;
                        }
                    }
                    // The PID text becomes the prefix of every file name. Setting it raises
                    // txtPID_TextChanged, which rebuilds the names of unticked rows in FileList;
                    // "000000" is used when SOLRIMEX_PID is not defined.
                    if (ConfigurationManager.IsVariableDefined("SOLRIMEX_PID"))
                    {
                        s_window.txtPID.Text = ConfigurationManager.GetVariable("SOLRIMEX_PID");
                    }
                    else
                    {
                        s_window.txtPID.Text = "000000";
                    }
                    if (PIDFoldersFound)
                    {
                        s_window.txtPIDDir.Text = MyGlobals.PIDFolder;
                        // RefreshData returns the string "true" on success and a message
                        // otherwise; only a message is shown in the progress text.
                        var t_res = RefreshData();
                        if (t_res != "true")
                        {
                            s_window.txtProgress.Text = t_res;
                        }

                    }
                    else
                    {
                        // Shown when the PW lookups or the local directory check fail; the lists
                        // stay empty and no rows are loaded.
                        s_window.txtProgress.Text = "Could not find Project Folder!";
                    }

                }
                else
                {
                    s_window.txtProgress.Text = "The _USTN_WORKSETROOT variable is not defined!";
                }

                //------------------------------------
                //To be able to bind the width of the details column with the file name column below
                DependencyPropertyDescriptor prop = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
                // Changes in the width of the first two columns move the category expander so it
                // stays over the category column; OnClosed removes these two handlers.
                prop.AddValueChanged(s_window.dataGrid.Columns[0], ColumnWidthPropertyChanged);
                prop.AddValueChanged(s_window.dataGrid.Columns[1], ColumnWidthPropertyChanged);

                // The left margin is the sum of the first two column widths plus 18; widths of 60
                // and 150 give a margin of 228.
                double dblnewMargin = s_window.dataGrid.Columns[0].ActualWidth + s_window.dataGrid.Columns[1].ActualWidth + 18;
                //set the expander for the category column accordingly
                Thickness newMargin = s_window.expander.Margin;
                // Thickness is a struct, so the margin is copied, changed and assigned back to
                // take effect.
                newMargin.Left = dblnewMargin;
                s_window.expander.Margin = newMargin;
            }
        }

        //resize event for the column width of the details column
        private static void ColumnWidthPropertyChanged(object sender, EventArgs e)
        {
            double dblnewMargin = s_window.dataGrid.Columns[0].ActualWidth + s_window.dataGrid.Columns[1].ActualWidth + 18;
            //set the expander for the category column accordingly
            Thickness newMargin = s_window.expander.Margin;
            newMargin.Left = dblnewMargin;
            s_window.expander.Margin = newMargin;
        }

        /// <summary>
        /// Clears the rows and closes the window; Close raises OnClosed, which clears again,
        /// removes the handlers and resets s_window. Nothing happens when no window is open.
        /// </summary>
        public static void CloseWindow(string unparsed)
        {
            if (s_window != null)
            {
                try
                {
                    FileList.Clear();
                }
                catch (Exception)
                {

                }
                s_window.Close();
            }
        }

        //=======================================================================================
        // Event Handlers
        //=======================================================================================
        private void MenuItemWikiPage_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help page through the shell's default handler; any exception from starting
            // the process is caught and ignored.
            try
            {
                System.Diagnostics.Process.Start("https://wiki.example/create-design-files");
            }
            catch { }
        }
        /// <summary>
        /// Opens a help page through the shell; this handler has no try block around the call.
        /// </summary>
        private void MenuItemPDF_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://cadd.example/Links/CreateDesignFiles.html");
        }
        /// <summary>
        /// Opens the same page as the PDF menu item.
        /// </summary>
        private void MenuItemVideo_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://cadd.example/Links/CreateDesignFiles.html");
        }
        /// <summary>
        /// Shows the About window modally, so the main window waits until it closes.
        /// </summary>
        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            About formAbout = new About();
            formAbout.ShowDialog();
        }

        /// <summary>
        /// Adding or removing a Filter handler makes a CollectionViewSource refresh its view, so
        /// removing and re-adding the same handler re-filters with the new choice while keeping it
        /// attached once. Removing a handler that is not attached does nothing, which covers the
        /// case where OnClosed detached it but the flag in MyGlobals stayed true.
        /// </summary>
        private void cboxCreate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MyGlobals.createFiltered)
            {
                CVSFiles.Filter -= CVS_CreateFilter;
                CVSFiles.Filter += CVS_CreateFilter;
                MyGlobals.createFiltered = true;
            }
            else
            {
                // First use: the handler is attached, which also refreshes the view, and the flag
                // records that it is attached.
                CVSFiles.Filter += CVS_CreateFilter;
                MyGlobals.createFiltered = true;
            }
        }

        /// <summary>
        /// Empty: nothing happens when the category drop-down opens; filtering waits until it
        /// collapses.
        /// </summary>
        private void expander_Expanded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The category filter is applied when the drop-down closes, not on each pick, using the
        /// same re-attach pattern as the other filters. The header then lists the picks, or
        /// "Categories" when nothing is picked.
        /// </summary>
        private void expander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (MyGlobals.categoryFiltered)
            {
                CVSFiles.Filter -= CVS_CategoryFilter;
                CVSFiles.Filter += CVS_CategoryFilter;
                MyGlobals.categoryFiltered = true;
            }
            else
            {
                CVSFiles.Filter += CVS_CategoryFilter;
                MyGlobals.categoryFiltered = true;
            }
            string t_header = "";
            if (s_window.catlist.SelectedItems.Count == 0)
            {
                t_header = "Categories";
            }
            else
            {
                foreach (string t_item in s_window.catlist.SelectedItems)
                {
                    t_header = t_header + t_item + ", ";
                }
                // Picks "Bridge" and "Wall" build "Bridge, Wall, ", and TrimEnd removes the
                // trailing comma and space to give "Bridge, Wall".
                t_header = t_header.TrimEnd(' ', ',');
            }
            s_window.expander.Header = t_header;
        }

        /// <summary>
        /// When keyboard focus leaves the expander it is collapsed, which raises expander_Collapsed
        /// and so applies the category filter.
        /// </summary>
        private void expander_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(false))
            {
                if (sender is Expander myExpander)
                {
                    myExpander.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Same attach pattern as the create filter; the view re-filters against the type just
        /// chosen.
        /// </summary>
        private void cboxTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (MyGlobals.typeFiltered)
            {
                CVSFiles.Filter -= CVS_TypeFilter;
                CVSFiles.Filter += CVS_TypeFilter;
                MyGlobals.typeFiltered = true;
            }
            else
            {
                CVSFiles.Filter += CVS_TypeFilter;
                MyGlobals.typeFiltered = true;
            }
        }

        /// <summary>
        /// Re-filters on each keystroke in the description box, using the box text at that moment.
        /// </summary>
        private void tboxDesc_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (MyGlobals.descFiltered)
            {
                CVSFiles.Filter -= CVS_DescFilter;
                CVSFiles.Filter += CVS_DescFilter;
                MyGlobals.descFiltered = true;
            }
            else
            {
                CVSFiles.Filter += CVS_DescFilter;
                MyGlobals.descFiltered = true;
            }
        }

        /// <summary>
        /// Re-filters on each keystroke in the code box.
        /// </summary>
        private void tboxCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (MyGlobals.codeFiltered)
            {
                CVSFiles.Filter -= CVS_CodeFilter;
                CVSFiles.Filter += CVS_CodeFilter;
                MyGlobals.codeFiltered = true;
            }
            else
            {
                CVSFiles.Filter += CVS_CodeFilter;
                MyGlobals.codeFiltered = true;
            }
        }

        /// <summary>
        /// Applies the chosen engineering folder to unticked rows that are not survey rows and to
        /// their secondaries; ticked rows keep the user's choices. It then feeds the structure and
        /// wall combos from that folder, rebuilds the bridge and wall path lists, gives unticked
        /// bridge and wall rows the list for their type, and selects the first structure and wall
        /// entries.
        /// </summary>
        private void cboxEngFolder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (s_window.cboxEngFolder.SelectedIndex != -1)
            {
                foreach (SOLRIMEXFile curfile in FileList)
                {
                    if (!curfile.propCreate)
                    {
                        // Survey rows are skipped here; cboxSurveyFolder_SelectionChanged sets
                        // their base folder.
                        if (curfile.propCategory.ToUpper() != "SURVEY")
                        {
                            // SelectedValue is cast to ProjectData, the item type held by this
                            // combo.
                            ProjectData t_folder = (ProjectData)s_window.cboxEngFolder.SelectedValue;
                            curfile.propBaseFolder = t_folder.propName;
                            curfile.propBaseSelIndex = s_window.cboxEngFolder.SelectedIndex;

                            foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                            {
                                curfile2.propBaseFolder2 = t_folder.propName;
                                curfile2.propBaseSelIndex2 = s_window.cboxEngFolder.SelectedIndex;
                            }
                        }
                    }
                }
                // The combo index doubles as the index into EngOptions, since both come from the
                // same RefreshData pass.
                int selIndex = s_window.cboxEngFolder.SelectedIndex;
                // The structure and wall combos now list the plain subfolder paths of the chosen
                // folder, in the order of the path lists rebuilt below.
                s_window.cboxStructureFolder.ItemsSource = EngOptions[selIndex].propStructures;
                s_window.cboxWallFolder.ItemsSource = EngOptions[selIndex].propWalls;

                //Change structures for all bridge files accordingly
                BridgeBasemapList.Clear();
                BridgeSheetList.Clear();
                WallBasemapList.Clear();
                WallSheetList.Clear();
                foreach (string t_subitem in EngOptions[selIndex].propStructures)
                {
                    // Each subfolder gets a type folder appended: "Structures\BR_01\" becomes
                    // "Structures\BR_01\Basemaps\" and "Structures\BR_01\Sheets\", and "Roadway\"
                    // becomes "Roadway\Basemaps\" and "Roadway\Sheets\".
                    BridgeBasemapList.Add(t_subitem + @"Basemaps\");
                    BridgeSheetList.Add(t_subitem + @"Sheets\");
                }
                foreach (string t_subitem in EngOptions[selIndex].propWalls)
                {
                    WallBasemapList.Add(t_subitem + @"Basemaps\");
                    WallSheetList.Add(t_subitem + @"Sheets\");
                }

                foreach (SOLRIMEXFile curfile in FileList)
                {
                    if (!curfile.propCreate)
                    {
                        // Basemap rows get the Basemaps list; any other type, sheets included,
                        // gets the Sheets list. The structure and wall handlers then index these
                        // lists by the combo index.
                        if (curfile.propCategory.ToUpper() == "BRIDGE")
                        {
                            if (curfile.propType.ToUpper() == "BASEMAP")
                            {
                                curfile.propStructures = BridgeBasemapList;
                                foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                                {
                                    curfile2.propStructures2 = BridgeBasemapList;
                                }
                            }
                            else
                            {
                                curfile.propStructures = BridgeSheetList;
                                foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                                {
                                    curfile2.propStructures2 = BridgeSheetList;
                                }
                            }
                        }
                        else if (curfile.propCategory.ToUpper() == "WALL")
                        {
                            if (curfile.propType.ToUpper() == "BASEMAP")
                            {
                                curfile.propStructures = WallBasemapList;
                                foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                                {
                                    curfile2.propStructures2 = WallBasemapList;
                                }
                            }
                            else
                            {
                                curfile.propStructures = WallSheetList;
                                foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                                {
                                    curfile2.propStructures2 = WallSheetList;
                                }
                            }
                        }
                    }
                }
                // Selecting the first entries lets cboxStructureFolder_SelectionChanged and
                // cboxWallFolder_SelectionChanged put that folder and a matching file name into
                // unticked bridge and wall rows.
                cboxStructureFolder.SelectedIndex = 0;
                cboxWallFolder.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Only unticked survey rows and their secondaries take the new survey folder; folders
        /// below it are left unchanged.
        /// </summary>
        private void cboxSurveyFolder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (s_window.cboxSurveyFolder.SelectedIndex != -1)
            {
                foreach (SOLRIMEXFile curfile in FileList)
                {
                    if (!curfile.propCreate)
                    {
                        if (curfile.propCategory.ToUpper() == "SURVEY")
                        {
                            ProjectData t_folder = (ProjectData)s_window.cboxSurveyFolder.SelectedItem;
                            curfile.propBaseFolder = t_folder.propName;
                            curfile.propBaseSelIndex = s_window.cboxSurveyFolder.SelectedIndex;
                            foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                            {
                                curfile2.propBaseFolder2 = t_folder.propName;
                                curfile2.propBaseSelIndex2 = s_window.cboxSurveyFolder.SelectedIndex;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the folder of each unticked bridge row to the entry of its own path list at the
        /// combo index, so each row list must be at least as long as the combo list. A folder under
        /// Structures puts its second segment into the name: PID "123456", folder
        /// "Structures\BR_01\Sheets\" and code "GEN" give "123456_BR_01_GEN", while
        /// "Roadway\Sheets\" gives "123456_GEN".
        /// </summary>
        private void cboxStructureFolder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (s_window.cboxStructureFolder.SelectedIndex != -1)
            {
                int selIndex = cboxStructureFolder.SelectedIndex;

                if (selIndex == -1)
                {
                    return;
                }
                foreach (SOLRIMEXFile curfile in FileList)
                {
                    if (!curfile.propCreate)
                    {
                        if (curfile.propCategory.ToUpper() == "BRIDGE")
                        {
                            curfile.propFolder = curfile.propStructures[selIndex];
                            curfile.propFolderSelIndex = selIndex;
                            if (curfile.propFolder.ToUpper().StartsWith(@"STRUCTURES\"))
                            {
                                var t_holder = curfile.propFolder.Split('\\');
                                // Splitting on backslashes makes t_holder[0] "Structures" and
                                // t_holder[1] the structure folder name; the bridge name keeps it
                                // as it is.
                                curfile.propFile = s_window.txtPID.Text + "_" + t_holder[1] + "_" + curfile.propCode;
                            }
                            else
                            {
                                curfile.propFile = s_window.txtPID.Text + "_" + curfile.propCode;
                            }
                            foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                            {
                                // Secondaries use their own path list at the same index but take
                                // the code of the owning row.
                                curfile2.propFolder2 = curfile2.propStructures2[selIndex];
                                curfile2.propFolderSelIndex2 = selIndex;
                                if (curfile2.propFolder2.ToUpper().StartsWith(@"STRUCTURES\"))
                                {
                                    var t_holder = curfile2.propFolder2.Split('\\');
                                    curfile2.propFile2 = s_window.txtPID.Text + "_" + t_holder[1] + "_" + curfile.propCode;
                                }
                                else
                                {
                                    curfile2.propFile2 = s_window.txtPID.Text + "_" + curfile.propCode;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like the structure handler for unticked wall rows, except that a leading "WALL_"
        /// is cut from the structure name. "Structures\Wall_A\Basemaps\" with PID "123456" and code
        /// "GEN" gives "123456_A_GEN": the prefix test ignores case and Substring(5) drops exactly
        /// those five characters.
        /// </summary>
        private void cboxWallFolder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (s_window.cboxWallFolder.SelectedIndex != -1)
            {
                int selIndex = cboxWallFolder.SelectedIndex;

                if (selIndex == -1)
                {
                    return;
                }
                foreach (SOLRIMEXFile curfile in FileList)
                {
                    if (!curfile.propCreate)
                    {
                        if (curfile.propCategory.ToUpper() == "WALL")
                        {
                            curfile.propFolder = curfile.propStructures[selIndex];
                            curfile.propFolderSelIndex = selIndex;
                            if (curfile.propFolder.ToUpper().StartsWith(@"STRUCTURES\"))
                            {
                                var t_holder = curfile.propFolder.Split('\\');
                                if (t_holder[1].ToUpper().StartsWith(@"WALL_"))
                                {
                                    curfile.propFile = s_window.txtPID.Text + "_" + t_holder[1].Substring(5) + "_" + curfile.propCode;
                                }
                                else
                                {
                                    curfile.propFile = s_window.txtPID.Text + "_" + t_holder[1] + "_" + curfile.propCode;
                                }
                            }
                            else
                            {
                                curfile.propFile = s_window.txtPID.Text + "_" + curfile.propCode;
                            }
                            foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                            {
                                curfile2.propFolder2 = curfile2.propStructures2[selIndex];
                                curfile2.propFolderSelIndex2 = selIndex;
                                if (curfile2.propFolder2.ToUpper().StartsWith(@"STRUCTURES\"))
                                {
                                    var t_holder = curfile2.propFolder2.Split('\\');

                                    if (t_holder[1].ToUpper().StartsWith(@"WALL_"))
                                    {
                                        curfile2.propFile2 = s_window.txtPID.Text + "_" + t_holder[1].Substring(5) + "_" + curfile.propCode;
                                    }
                                    else
                                    {
                                        curfile2.propFile2 = s_window.txtPID.Text + "_" + t_holder[1] + "_" + curfile.propCode;
                                    }
                                }
                                else
                                {
                                    curfile2.propFile2 = s_window.txtPID.Text + "_" + curfile.propCode;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds file names of unticked rows and their secondaries from the new PID text; ticked
        /// rows keep names built with the old PID. The "WALL_" cut is applied here to every folder
        /// under Structures, bridge ones included, and secondaries keep the owning row's code.
        /// </summary>
        private void txtPID_TextChanged(object sender, TextChangedEventArgs e)
        {
            var SenderTB = (TextBox)sender;

            foreach (SOLRIMEXFile curfile in FileList)
            {
                if (!curfile.propCreate)
                {
                    if (curfile.propFolder.ToUpper().StartsWith(@"STRUCTURES\"))
                    {
                        var t_holder = curfile.propFolder.Split('\\');
                        if (t_holder[1].ToUpper().StartsWith(@"WALL_"))
                        {
                            curfile.propFile = SenderTB.Text + "_" + t_holder[1].Substring(5) + "_" + curfile.propCode;
                        }
                        else
                        {
                            curfile.propFile = SenderTB.Text + "_" + t_holder[1] + "_" + curfile.propCode;
                        }
                    }
                    else
                    {
                        curfile.propFile = SenderTB.Text + "_" + curfile.propCode;
                    }
                    foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                    {
                        if (curfile2.propFolder2.ToUpper().StartsWith(@"STRUCTURES\"))
                        {
                            var t_holder = curfile2.propFolder2.Split('\\');

                            if (t_holder[1].ToUpper().StartsWith(@"WALL_"))
                            {
                                curfile2.propFile2 = SenderTB.Text + "_" + t_holder[1].Substring(5) + "_" + curfile.propCode;
                            }
                            else
                            {
                                curfile2.propFile2 = SenderTB.Text + "_" + t_holder[1] + "_" + curfile.propCode;
                            }
                        }
                        else
                        {
                            curfile2.propFile2 = SenderTB.Text + "_" + curfile.propCode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty; the start value is read each time a suffix is looked up, not when the selection
        /// changes.
        /// </summary>
        private void cboxSuffix_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Copies the default comment into unticked rows and their secondaries; processTBListFocus
        /// also reads this box for secondaries added later.
        /// </summary>
        private void tboxDefaultComment_TextChanged(object sender, TextChangedEventArgs e)
        {
            var SenderTB = (TextBox)sender;

            foreach (SOLRIMEXFile curfile in FileList)
            {
                if (!curfile.propCreate)
                {
                    curfile.propComments = SenderTB.Text;
                    foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                    {
                        curfile2.propComments2 = SenderTB.Text;
                    }
                }
            }
        }

        /// <summary>
        /// Every scroll event greys the suffix box of unticked rows. On a horizontal scroll the top
        /// scroll bar follows, and the expander moves left by the offset: widths 60 and 150 with an
        /// offset of 40 give a margin of 228 − 40 = 188.
        /// </summary>
        private void dataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            foreach (SOLRIMEXFile curfile in FileList)
            {
                if (!curfile.propCreate)
                {
                    curfile.propSuffixValidationColor = Colors.LightGray;
                }
            }
            if (e.HorizontalChange != 0)
            {
                s_window.topscroll.ScrollToHorizontalOffset(e.HorizontalOffset);

                double dblnewMargin = s_window.dataGrid.Columns[0].ActualWidth + s_window.dataGrid.Columns[1].ActualWidth + 18 - e.HorizontalOffset;
                //set the expander for the category column accordingly
                Thickness newMargin = s_window.expander.Margin;
                newMargin.Left = dblnewMargin;
                s_window.expander.Margin = newMargin;
            }
        }

        /// <summary>
        /// Opening the results pane makes the row 160 high and rebuilds the coloured results text
        /// from MyGlobals.results.
        /// </summary>
        private void expendResults_Expanded(object sender, RoutedEventArgs e)
        {
            s_window.resultsrow.Height = new GridLength(160);
            formatResults();
        }

        /// <summary>
        /// Collapsing only shrinks the row to 40; the text is rebuilt on the next expand.
        /// </summary>
        private void expendResults_Collapsed(object sender, RoutedEventArgs e)
        {
            resultsrow.Height = new GridLength(40);
        }

        /// <summary>
        /// workerthread runs on a pool thread through Task.Run; the await frees the UI thread so
        /// the worker's Dispatcher.Invoke calls can run, and the rest of this method resumes on the
        /// UI thread once the run ends. The string passed to workerthread is not read.
        /// </summary>
        private async void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            // The window takes no input while the run works through the shared lists and counters.
            s_window.IsEnabled = false;
            s_window.progressBar1.IsIndeterminate = true;
            s_window.expendResults.Visibility = Visibility.Hidden;
            txtProgress.Text = "Process Started...";

            MyGlobals.startTime = DateTime.Now;
            // Results are replaced, not appended, at each run; every progress message then adds
            // one line through updateProgressBar.
            MyGlobals.results = "Process Started..." + MyGlobals.startTime.ToString(@"MM\/dd\/yyyy h\:mm tt");
            await Task.Run(() => workerthread("TEST"));

            txtProgress.Text = "";

            TimeSpan ts1 = DateTime.Now - MyGlobals.startTime;
            // Elapsed time is measured from startTime and appended in seconds; the pane is shown
            // again, but its text is only formatted when it is expanded.
            MyGlobals.results = MyGlobals.results + " \nProcess Complete, Processing Time: " + ts1.TotalSeconds + " secs";
            s_window.expendResults.Visibility = Visibility.Visible;
            progressBar1.Value = 0;
            s_window.IsEnabled = true;
        }

        /// <summary>
        /// Toggles the details area of the clicked row and flips its glyph between "+" and "-".
        /// </summary>
        private void ShowHideDetails_Click(object sender, RoutedEventArgs e)
        {
            var rowContainer = DataGridRow.GetRowContainingElement((Button)sender);
            var curFile = (SOLRIMEXFile)rowContainer.Item;

            if (curFile.propShowRowDetails == true)
            {
                curFile.propExpandValue = "+";
                curFile.propShowRowDetails = false;
            }
            else
            {
                curFile.propExpandValue = "-";
                curFile.propShowRowDetails = true;
            }
        }

        /// <summary>
        /// Ticking a row makes its count at least 1, checks access, picks the next free suffix and
        /// checks the seed, for the row and for each secondary. Secondaries are shown when there is
        /// more than one file, and those the count lacks are added as when the count is edited.
        /// </summary>
        private void OnChecked(object sender, RoutedEventArgs e)
        {

            var rowContainer = DataGridRow.GetRowContainingElement((DataGridCell)sender);
            var curFile = (SOLRIMEXFile)rowContainer.Item;
            curFile.propBackgroundColor = Colors.White;
            curFile.propTextboxFocus = true;
            curFile.propSuffixValidationColor = Colors.White;
            curFile.propSeedValidationColor = Colors.White;

            // A count of 0 becomes 1 through processTBListFocus, which also sets propCreate and
            // drops any secondaries; a count above 1 opens the details area. A count of exactly 1
            // changes nothing here.
            var t_numfiles = curFile.propNoFiles;
            if (t_numfiles == 0)
            {
                curFile.propNoFiles = 1;
                processTBListFocus(curFile, 1);
            }
            else if (t_numfiles != 1)
            {
                curFile.propShowRowDetails = true;
                curFile.propExpandVisibility = true;
                curFile.propExpandValue = "-";
            }
            // -1 selects the primary file in the helpers below, and 0 or more selects that
            // secondary. Order matters: CheckAccess colours the folder, UpdateUsedSuffixList reads
            // the target folder, FindNextSuffix picks from that list, and verifyseed colours the
            // seed.
            int secondindex = -1;
            CheckAccess(curFile, secondindex);
            UpdateUsedSuffixList(curFile, secondindex);
            FindNextSuffix(curFile, secondindex);
            verifyseed(curFile, secondindex);
            // With a CSV count of 3 and no secondaries yet, the current total is 1 and two
            // secondaries are added, each checked as it is added.
            processTBListFocus(curFile, curFile.propNoFiles);
            // Re-checks every secondary after the primary has its suffix, so a secondary aimed at
            // the same folder and name steps past the primary's suffix.
            for (int i = 0; i <= (curFile.propSecondaryFiles.Count() - 1); i++)
            {
                CheckAccess(curFile, i);
                UpdateUsedSuffixList(curFile, i);
                FindNextSuffix(curFile, i);
                verifyseed(curFile, i);
            }
        }

        /// <summary>
        /// Resets the row's colours, details and suffix. The secondaries and propNoFiles are left
        /// as they are, so ticking again compares the count with the secondaries still held.
        /// </summary>
        private void OnUnchecked(object sender, RoutedEventArgs e)
        {
            var rowContainer = DataGridRow.GetRowContainingElement((DataGridCell)sender);
            var curFile = (SOLRIMEXFile)rowContainer.Item;
            curFile.propBackgroundColor = Colors.LightGray;
            curFile.propTextboxFocus = false;
            curFile.propShowRowDetails = false;
            curFile.propExpandValue = "+";
            curFile.propExpandVisibility = false;
            curFile.propValidationColor = Colors.LightGray;
            curFile.propFileSuffix = "";
            curFile.propSuffixValidationColor = Colors.LightGray;
            curFile.propSeedValidationColor = Colors.LightGray;
        }

        /// <summary>
        /// Handles the base folder combo of a primary row. Bridge and wall rows get a fresh path
        /// list from EngOptions at the same index, which assumes the row's base list is
        /// EngOptionsSimple, and their folder moves to its first entry; survey and other rows
        /// change only the base folder. The name is then rebuilt and access and suffix are checked
        /// again; the seed is unchanged, so verifyseed is not called.
        /// </summary>
        private void basefolderlistmain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var myComboBox = (ComboBox)sender;
            int selIndex = myComboBox.SelectedIndex;
            var rowContainer = DataGridRow.GetRowContainingElement(myComboBox);
            var curFile = (SOLRIMEXFile)rowContainer.Item;
            var newFolder = "";

            // A repeated selection of the stored index returns at once, so setting the same index
            // from a binding does not redo the checks.
            if (selIndex == -1 || selIndex == curFile.propBaseSelIndex)
            {
                return;
            }
            curFile.propBaseSelIndex = selIndex;
            if (curFile.propCategory.ToUpper() == "BRIDGE")
            {
                if (curFile.propType.ToUpper() == "BASEMAP")
                {
                    var t_subStruct = new List<String>();
                    foreach (string t_subitem in EngOptions[selIndex].propStructures)
                    {
                        t_subStruct.Add(t_subitem + @"Basemaps\");
                    }
                    // A new list is built for this row alone rather than assigning the shared
                    // bridge and wall lists, so later Clear and Add calls on those lists leave
                    // this row's folders as they are.
                    curFile.propStructures = t_subStruct;
                    // Taking the first entry needs at least one subfolder or a Roadway folder
                    // under the chosen engineering folder.
                    curFile.propFolder = t_subStruct[0];
                    newFolder = t_subStruct[0];
                    curFile.propFolderSelIndex = 0;
                    curFile.propBaseFolder = curFile.propBaseList[selIndex];
                }
                else
                {
                    var t_subStruct = new List<String>();
                    foreach (string t_subitem in EngOptions[selIndex].propStructures)
                    {
                        t_subStruct.Add(t_subitem + @"Sheets\");
                    }
                    curFile.propStructures = t_subStruct;
                    curFile.propFolder = t_subStruct[0];
                    newFolder = t_subStruct[0];
                    curFile.propFolderSelIndex = 0;
                    curFile.propBaseFolder = curFile.propBaseList[selIndex];
                }
            }
            else if (curFile.propCategory.ToUpper() == "WALL")
            {
                if (curFile.propType.ToUpper() == "BASEMAP")
                {
                    var t_subStruct = new List<String>();
                    foreach (string t_subitem in EngOptions[selIndex].propWalls)
                    {
                        t_subStruct.Add(t_subitem + @"Basemaps\");
                    }
                    curFile.propStructures = t_subStruct;
                    curFile.propFolder = t_subStruct[0];
                    newFolder = t_subStruct[0];
                    curFile.propFolderSelIndex = 0;
                    curFile.propBaseFolder = curFile.propBaseList[selIndex];
                }
                else
                {
                    var t_subStruct = new List<String>();
                    foreach (string t_subitem in EngOptions[selIndex].propWalls)
                    {
                        t_subStruct.Add(t_subitem + @"Sheets\");
                    }
                    curFile.propStructures = t_subStruct;
                    curFile.propFolder = t_subStruct[0];
                    newFolder = t_subStruct[0];
                    curFile.propFolderSelIndex = 0;
                    curFile.propBaseFolder = curFile.propBaseList[selIndex];
                }
            }
            else if (curFile.propCategory.ToUpper() == "SURVEY")
            {
                // Survey rows have no subfolder list, so their folder stays as it was and only the
                // base folder changes.
                curFile.propBaseFolder = curFile.propBaseList[selIndex];

            }
            else
            {
                curFile.propBaseFolder = curFile.propBaseList[selIndex];
            }
            // newFolder stays empty for survey and other rows, giving "PID_code"; a Structures
            // folder adds its name with a leading "WALL_" cut, as in the wall handler.
            if (newFolder == "")
            {
                curFile.propFile = s_window.txtPID.Text + "_" + curFile.propCode;
            }
            else if (newFolder.ToUpper().StartsWith(@"STRUCTURES\"))
            {
                var t_holder = newFolder.Split('\\');
                if (t_holder[1].ToUpper().StartsWith(@"WALL_"))
                {
                    curFile.propFile = s_window.txtPID.Text + "_" + t_holder[1].Substring(5) + "_" + curFile.propCode;
                }
                else
                {
                    curFile.propFile = s_window.txtPID.Text + "_" + t_holder[1] + "_" + curFile.propCode;
                }
            }
            else
            {
                curFile.propFile = s_window.txtPID.Text + "_" + curFile.propCode;
            }


            int secondindex = -1;
            // With the new target folder and name, the used suffixes are read again and the next
            // free suffix replaces the old one.
            CheckAccess(curFile, secondindex);
            UpdateUsedSuffixList(curFile, secondindex);
            FindNextSuffix(curFile, secondindex);
        }

        /// <summary>
        /// Same as the primary handler for a secondary row. The owning row is found by reference
        /// among the secondaries of FileList; when it is not found a message is shown and nothing
        /// changes. The checks then run on the owner with the secondary's position.
        /// </summary>
        private void basefolderlistsub_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var myComboBox = (ComboBox)sender;
            int selIndex = myComboBox.SelectedIndex;
            var rowContainer = DataGridRow.GetRowContainingElement(myComboBox);
            var curFile = (SOLRIMEX2ndaryFile)rowContainer.Item;
            var newFolder = "";

            bool found = false;
            // Placeholder that is replaced when the owner is found; it is read only when found is
            // true.
            SOLRIMEXFile t_parent = new SOLRIMEXFile();
            foreach (SOLRIMEXFile temp in FileList)
            {
                if (found)
                {
                    break;
                }
                foreach (SOLRIMEX2ndaryFile temp2 in temp.propSecondaryFiles)
                {
                    if (temp2 == curFile)
                    {
                        t_parent = temp;
                        found = true;
                        break;
                    }
                }
            }
            // The owner search runs before the unchanged-index check, so a failed lookup is
            // reported even for a repeated selection.
            if (!found)
            {
                MessageBox.Show("Unknown error!");
                return;
            }

            if (selIndex == -1 || selIndex == curFile.propBaseSelIndex2)
            {
                return;
            }
            // Category and type are read from the owner, since secondaries have neither.
            curFile.propBaseSelIndex2 = selIndex;
            if (t_parent.propCategory.ToUpper() == "BRIDGE")
            {
                if (t_parent.propType.ToUpper() == "BASEMAP")
                {
                    var t_subStruct = new List<String>();
                    foreach (string t_subitem in EngOptions[selIndex].propStructures)
                    {
                        t_subStruct.Add(t_subitem + @"Basemaps\");
                    }
                    curFile.propStructures2 = t_subStruct;
                    curFile.propFolder2 = t_subStruct[0];
                    newFolder = t_subStruct[0];
                    curFile.propFolderSelIndex2 = 0;
                    curFile.propBaseFolder2 = curFile.propBaseList2[selIndex];
                }
                else
                {
                    var t_subStruct = new List<String>();
                    foreach (string t_subitem in EngOptions[selIndex].propStructures)
                    {
                        t_subStruct.Add(t_subitem + @"Sheets\");
                    }
                    curFile.propStructures2 = t_subStruct;
                    curFile.propFolder2 = t_subStruct[0];
                    newFolder = t_subStruct[0];
                    curFile.propFolderSelIndex2 = 0;
                    curFile.propBaseFolder2 = curFile.propBaseList2[selIndex];
                }
            }
            else if (t_parent.propCategory.ToUpper() == "WALL")
            {
                if (t_parent.propType.ToUpper() == "BASEMAP")
                {
                    var t_subStruct = new List<String>();
                    foreach (string t_subitem in EngOptions[selIndex].propWalls)
                    {
                        t_subStruct.Add(t_subitem + @"Basemaps\");
                    }
                    curFile.propStructures2 = t_subStruct;
                    curFile.propFolder2 = t_subStruct[0];
                    newFolder = t_subStruct[0];
                    curFile.propFolderSelIndex2 = 0;
                    curFile.propBaseFolder2 = curFile.propBaseList2[selIndex];
                }
                else
                {
                    var t_subStruct = new List<String>();
                    foreach (string t_subitem in EngOptions[selIndex].propWalls)
                    {
                        t_subStruct.Add(t_subitem + @"Sheets\");
                    }
                    curFile.propStructures2 = t_subStruct;
                    curFile.propFolder2 = t_subStruct[0];
                    newFolder = t_subStruct[0];
                    curFile.propFolderSelIndex2 = 0;
                    curFile.propBaseFolder2 = curFile.propBaseList2[selIndex];
                }
            }
            else if (t_parent.propCategory.ToUpper() == "SURVEY")
            {
                curFile.propBaseFolder2 = curFile.propBaseList2[selIndex];

            }
            else
            {
                curFile.propBaseFolder2 = curFile.propBaseList2[selIndex];
            }
            if (newFolder == "")
            {
                curFile.propFile2 = s_window.txtPID.Text + "_" + t_parent.propCode;
            }
            else if (newFolder.ToUpper().StartsWith(@"STRUCTURES\"))
            {
                var t_holder = newFolder.Split('\\');
                if (t_holder[1].ToUpper().StartsWith(@"WALL_"))
                {
                    curFile.propFile2 = s_window.txtPID.Text + "_" + t_holder[1].Substring(5) + "_" + t_parent.propCode;
                }
                else
                {
                    curFile.propFile2 = s_window.txtPID.Text + "_" + t_holder[1] + "_" + t_parent.propCode;
                }
            }
            else
            {
                curFile.propFile2 = s_window.txtPID.Text + "_" + t_parent.propCode;
            }


            // FindIndex compares with ==, here reference equality, giving the position the helpers
            // index by.
            int secondindex = t_parent.propSecondaryFiles.ToList().FindIndex(num => num == curFile);
            CheckAccess(t_parent, secondindex);
            UpdateUsedSuffixList(t_parent, secondindex);
            FindNextSuffix(t_parent, secondindex);
        }

        /// <summary>
        /// Handles the folder combo of a primary row: stores the folder text and index, rebuilds
        /// the name from it and checks access and suffix. The early return skips a selection equal
        /// to the stored index.
        /// </summary>
        private void folderlistmain_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var myComboBox = (ComboBox)sender;
            int selIndex = myComboBox.SelectedIndex;
            var rowContainer = DataGridRow.GetRowContainingElement(myComboBox);
            var curFile = (SOLRIMEXFile)rowContainer.Item;

            if (selIndex == -1 || selIndex == curFile.propFolderSelIndex)
            {
                return;
            }
            // The selected value is the relative folder text: "Structures\Wall_A\Sheets\" with the
            // "WALL_" cut gives "123456_A_GEN" for PID "123456" and code "GEN".
            var selValue = myComboBox.SelectedValue.ToString();
            curFile.propFolderSelIndex = selIndex;
            curFile.propFolder = selValue;
            if (selValue.ToUpper().StartsWith(@"STRUCTURES\"))
            {
                var t_holder = selValue.Split('\\');
                if (t_holder[1].ToUpper().StartsWith(@"WALL_"))
                {
                    curFile.propFile = s_window.txtPID.Text + "_" + t_holder[1].Substring(5) + "_" + curFile.propCode;
                }
                else
                {
                    curFile.propFile = s_window.txtPID.Text + "_" + t_holder[1] + "_" + curFile.propCode;
                }
            }
            else
            {
                curFile.propFile = s_window.txtPID.Text + "_" + curFile.propCode;
            }


            int secondindex = -1;
            CheckAccess(curFile, secondindex);
            UpdateUsedSuffixList(curFile, secondindex);
            FindNextSuffix(curFile, secondindex);
        }

        /// <summary>
        /// Folder combo of a secondary row, with the same owner lookup as
        /// basefolderlistsub_SelectionChanged; the name uses the owner's code.
        /// </summary>
        private void folderlistsub_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var myComboBox = (ComboBox)sender;
            int selIndex = myComboBox.SelectedIndex;
            var rowContainer = DataGridRow.GetRowContainingElement(myComboBox);
            var curFile = (SOLRIMEX2ndaryFile)rowContainer.Item;

            bool found = false;
            SOLRIMEXFile t_parent = new SOLRIMEXFile();
            foreach (SOLRIMEXFile temp in FileList)
            {
                if (found)
                {
                    break;
                }
                foreach (SOLRIMEX2ndaryFile temp2 in temp.propSecondaryFiles)
                {
                    if (temp2 == curFile)
                    {
                        t_parent = temp;
                        found = true;
                        break;
                    }
                }
            }
            if (!found)
            {
                MessageBox.Show("Unknown error!");
                return;
            }
            if (selIndex == -1 || selIndex == curFile.propFolderSelIndex2)
            {
                return;
            }
            curFile.propFolderSelIndex2 = selIndex;
            var selValue = myComboBox.SelectedValue.ToString();
            curFile.propFolder2 = selValue;
            if (selValue.ToUpper().StartsWith(@"STRUCTURES\"))
            {
                var t_holder = selValue.Split('\\');
                if (t_holder[1].ToUpper().StartsWith(@"WALL_"))
                {
                    curFile.propFile2 = s_window.txtPID.Text + "_" + t_holder[1].Substring(5) + "_" + t_parent.propCode;
                }
                else
                {
                    curFile.propFile2 = s_window.txtPID.Text + "_" + t_holder[1] + "_" + t_parent.propCode;
                }
            }
            else
            {
                curFile.propFile2 = s_window.txtPID.Text + "_" + t_parent.propCode;
            }


            int secondindex = t_parent.propSecondaryFiles.ToList().FindIndex(num => num == curFile);
            CheckAccess(t_parent, secondindex);
            UpdateUsedSuffixList(t_parent, secondindex);
            FindNextSuffix(t_parent, secondindex);
        }
        /// <summary>
        /// Stores the chosen seed name and the path at the same index in WorkSetSeedLocs;
        /// CreateFile uses this stored path before any lookup by name. Transparent is not Red, so
        /// workerthread accepts the row's seed.
        /// </summary>
        private void seedlist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var myComboBox = (ComboBox)sender;
            var rowContainer = DataGridRow.GetRowContainingElement(myComboBox);
            var curFile = (SOLRIMEXFile)rowContainer.Item;
            curFile.propSeed = myComboBox.SelectedItem.ToString();
            curFile.propSelSeedPath = CreateFiles.WorkSetSeedLocs[myComboBox.SelectedIndex];
            curFile.propSeedValidationColor = Colors.Transparent;
        }

        /// <summary>
        /// Same as seedlist_SelectionChanged for a secondary row, using its own seed fields.
        /// </summary>
        private void seedlistsub_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var myComboBox = (ComboBox)sender;
            var rowContainer = DataGridRow.GetRowContainingElement(myComboBox);
            var curFile = (SOLRIMEX2ndaryFile)rowContainer.Item;
            curFile.propSeed2 = myComboBox.SelectedItem.ToString();
            curFile.propSelSeedPath2 = CreateFiles.WorkSetSeedLocs[myComboBox.SelectedIndex];
            curFile.propSeedValidationColor2 = Colors.Transparent;
        }

        /// <summary>
        /// Rejects typed text that contains a character other than a digit or a control character.
        /// </summary>
        private void tb_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!IsTextAllowed(e.Text))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Space is blocked at the key level as well as through the text filter.
        /// </summary>
        private void tb_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// Count box lost focus: an empty box becomes 1; otherwise its digits are converted and
        /// passed to processTBListFocus, which adds or removes secondaries to match.
        /// </summary>
        private void tb_LostFocus(object sender, RoutedEventArgs e)
        {
            var t_textbox = (TextBox)sender;
            var rowContainer = DataGridRow.GetRowContainingElement(t_textbox);
            var curFile = (SOLRIMEXFile)rowContainer.Item;
            int NewValue = 0;
            if (t_textbox.Text == "")
            {
                curFile.propNoFiles = 1;
                NewValue = 1;
            }
            else
            {
                NewValue = Convert.ToInt32(t_textbox.Text);
            }
            processTBListFocus(curFile, NewValue);
        }
        /// <summary>
        /// Makes the secondaries match a new total count, where the primary counts as one, so the
        /// current total is the number of secondaries plus one. A total of 1 ticks the row and
        /// drops every secondary; 0 unticks and drops them; a lower total removes from the end; a
        /// higher total adds secondaries. propNoFiles is set last.
        /// </summary>
        private void processTBListFocus(SOLRIMEXFile curfile, int newvalue)
        {
            int MyOldValue = curfile.propSecondaryFiles.Count() + 1;

            // A value of 1 ticks the row even when the total does not change.
            if (newvalue == 1)
            {
                curfile.propCreate = true;
            }
            if (newvalue != MyOldValue)
            {
                if (newvalue == 1)
                {
                    curfile.propShowRowDetails = false;
                    curfile.propExpandValue = "+";
                    curfile.propExpandVisibility = false;
                    // Dropping every secondary leaves only the primary, which matches a total of
                    // 1.
                    curfile.propSecondaryFiles.Clear();
                }
                else if (newvalue == 0)
                {
                    curfile.propShowRowDetails = false;
                    curfile.propExpandValue = "+";
                    curfile.propExpandVisibility = false;
                    // A total of 0 clears the create flag here, but the colours and suffix are
                    // reset only through OnUnchecked.
                    curfile.propCreate = false;
                    curfile.propSecondaryFiles.Clear();
                }
                else if (MyOldValue > newvalue)
                {
                    curfile.propShowRowDetails = true;
                    curfile.propExpandVisibility = true;
                    curfile.propExpandValue = "-";
                    curfile.propExpandVisibility = true;
                    // Removal runs from the end: going from 5 to 2, i takes 5, 4 and 3 and removes
                    // positions 3, 2 and 1, leaving one secondary at position 0.
                    for (int i = MyOldValue; i > newvalue; i--)
                    {
                        curfile.propSecondaryFiles.RemoveAt(i - 2);
                    }
                }
                else
                {
                    curfile.propShowRowDetails = true;
                    curfile.propExpandVisibility = true;
                    curfile.propExpandValue = "-";


                    // New secondaries take the window-level choices, not the owning row's: survey
                    // rows use the survey combo, bridge and wall rows use the structure or wall
                    // combo index into the shared path lists, and other rows use the engineering
                    // combo with the owner's folder.
                    ProjectData survey = (ProjectData)s_window.cboxSurveyFolder.SelectedItem;
                    int curSurveyindex = s_window.cboxSurveyFolder.SelectedIndex;
                    ProjectData Eng = (ProjectData)s_window.cboxEngFolder.SelectedItem;
                    int curEngindex = s_window.cboxEngFolder.SelectedIndex;

                    // loopTo is the number to add: going from 1 to 4 adds three secondaries.
                    for (int i = 1, loopTo = newvalue - MyOldValue; i <= loopTo; i++)
                    {
                        SOLRIMEX2ndaryFile newFile = new SOLRIMEX2ndaryFile();


                        if (curfile.propCategory.ToUpper() == "SURVEY")
                        {
                            newFile.propBaseList2 = SurveyOptionsSimple;
                            newFile.propBaseSelIndex2 = curSurveyindex;
                            newFile.propBaseFolder2 = survey.propName;
                            newFile.propFolder2 = curfile.propFolder;
                            newFile.propFile2 = s_window.txtPID.Text + "_" + curfile.propCode;
                        }
                        else if (curfile.propCategory.ToUpper() == "BRIDGE")
                        {
                            newFile.propBaseList2 = EngOptionsSimple;
                            newFile.propBaseSelIndex2 = curEngindex;
                            newFile.propBaseFolder2 = Eng.propName;
                            if (curfile.propType.ToUpper() == "BASEMAP")
                            {
                                newFile.propStructures2 = BridgeBasemapList;
                                newFile.propFolder2 = BridgeBasemapList[s_window.cboxStructureFolder.SelectedIndex];
                                newFile.propFolderSelIndex2 = s_window.cboxStructureFolder.SelectedIndex;
                            }
                            else
                            {
                                newFile.propStructures2 = BridgeSheetList;
                                newFile.propFolder2 = BridgeSheetList[s_window.cboxStructureFolder.SelectedIndex];
                                newFile.propFolderSelIndex2 = s_window.cboxStructureFolder.SelectedIndex;
                            }
                            // The bridge name keeps the structure name as it is, without the
                            // "WALL_" cut used for walls.
                            if (s_window.cboxStructureFolder.SelectedValue.ToString().ToUpper().StartsWith(@"STRUCTURES\"))
                            {
                                var t_holder = s_window.cboxStructureFolder.SelectedValue.ToString().Split('\\');
                                newFile.propFile2 = s_window.txtPID.Text + "_" + t_holder[1] + "_" + curfile.propCode;
                            }
                            else
                            {
                                newFile.propFile2 = s_window.txtPID.Text + "_" + curfile.propCode;
                            }
                        }
                        else if (curfile.propCategory.ToUpper() == "WALL")
                        {
                            newFile.propBaseList2 = EngOptionsSimple;
                            newFile.propBaseSelIndex2 = curEngindex;
                            newFile.propBaseFolder2 = Eng.propName;
                            if (curfile.propType.ToUpper() == "BASEMAP")
                            {
                                newFile.propStructures2 = WallBasemapList;
                                newFile.propFolder2 = WallBasemapList[s_window.cboxWallFolder.SelectedIndex];
                                newFile.propFolderSelIndex2 = s_window.cboxWallFolder.SelectedIndex;
                            }
                            else
                            {
                                newFile.propStructures2 = WallSheetList;
                                newFile.propFolder2 = WallSheetList[s_window.cboxWallFolder.SelectedIndex];
                                newFile.propFolderSelIndex2 = s_window.cboxWallFolder.SelectedIndex;
                            }
                            if (s_window.cboxWallFolder.SelectedValue.ToString().ToUpper().StartsWith(@"STRUCTURES\"))
                            {
                                var t_holder = s_window.cboxWallFolder.SelectedValue.ToString().Split('\\');
                                if (t_holder[1].ToUpper().StartsWith(@"WALL_"))
                                {
                                    newFile.propFile2 = s_window.txtPID.Text + "_" + t_holder[1].Substring(5) + "_" + curfile.propCode;
                                }
                                else
                                {
                                    newFile.propFile2 = s_window.txtPID.Text + "_" + t_holder[1] + "_" + curfile.propCode;
                                }
                            }
                            else
                            {
                                newFile.propFile2 = s_window.txtPID.Text + "_" + curfile.propCode;
                            }
                        }
                        else
                        {
                            newFile.propBaseList2 = EngOptionsSimple;
                            newFile.propBaseSelIndex2 = curEngindex;
                            newFile.propBaseFolder2 = Eng.propName;
                            newFile.propFolder2 = curfile.propFolder;
                            newFile.propFile2 = s_window.txtPID.Text + "_" + curfile.propCode;
                        }

                        // Scale and seed come from the row defaults, not from values the user
                        // changed on the primary. propSelSeedPath2 is not set here, so CreateFile
                        // finds the seed by name unless one is picked in the row.
                        newFile.propScale2 = curfile.propDefaultScale;
                        newFile.propSeed2 = curfile.propDefaultSeed;
                        newFile.propComments2 = s_window.tboxDefaultComment.Text;
                        newFile.propValidationColor2 = Colors.Transparent;
                        newFile.propTitle2 = curfile.propTitle;
                        newFile.propUseCollector2 = curfile.propUseCollector;

                        // Each new secondary is checked right after it is added, so the next one's
                        // FindNextSuffix sees its suffix among the siblings.
                        curfile.propSecondaryFiles.Add(newFile);

                        int secondIndex = curfile.propSecondaryFiles.Count() - 1;
                        CheckAccess(curfile, secondIndex);
                        UpdateUsedSuffixList(curfile, secondIndex);
                        FindNextSuffix(curfile, secondIndex);
                        verifyseed(curfile, secondIndex);
                    }
                }
            }
            curfile.propNoFiles = newvalue;
        }
        /// <summary>
        /// Empty; the suffix is checked when the box loses focus.
        /// </summary>
        private void tbFileSuffix_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        private void tbFileSuffixSub_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Suffix box lost focus: one or two digits are padded to three, so "7" becomes "007" and
        /// "42" becomes "042". A value not in use is stored; a used, empty or longer value is
        /// replaced by FindNextSuffix with the next free one. The check reads propUsedSuffixList
        /// from the last UpdateUsedSuffixList call.
        /// </summary>
        private void tbFileSuffix_LostFocus(object sender, RoutedEventArgs e)
        {
            var t_textbox = (TextBox)sender;
            string t_text = t_textbox.Text;
            var rowContainer = DataGridRow.GetRowContainingElement(t_textbox);
            var curFile = (SOLRIMEXFile)rowContainer.Item;
            var t_validvalue = false;
            if (t_text.Length == 3)
            {
                t_validvalue = verifyEnteredSuffix(curFile, -1, t_text);
            }
            else if (t_text.Length == 2)
            {
                t_text = "0" + t_text;
                t_validvalue = verifyEnteredSuffix(curFile, -1, t_text);
            }
            else if (t_text.Length == 1)
            {
                t_text = "00" + t_text;
                t_validvalue = verifyEnteredSuffix(curFile, -1, t_text);
            }
            // Only a free value is kept; otherwise the box is refilled by the search, which starts
            // at the selected start value.
            if (t_validvalue)
            {
                curFile.propFileSuffix = t_text;
            }
            else
            {
                FindNextSuffix(curFile, -1);
            }

        }
        /// <summary>
        /// Same as tbFileSuffix_LostFocus for a secondary, checked on the owning row with the
        /// secondary's position.
        /// </summary>
        private void tbFileSuffixSub_LostFocus(object sender, RoutedEventArgs e)
        {
            var t_textbox = (TextBox)sender;
            string t_text = t_textbox.Text;
            var rowContainer = DataGridRow.GetRowContainingElement(t_textbox);
            var curFile = (SOLRIMEX2ndaryFile)rowContainer.Item;

            bool found = false;
            SOLRIMEXFile t_parent = new SOLRIMEXFile();
            foreach (SOLRIMEXFile temp in FileList)
            {
                if (found)
                {
                    break;
                }
                foreach (SOLRIMEX2ndaryFile temp2 in temp.propSecondaryFiles)
                {
                    if (temp2 == curFile)
                    {
                        t_parent = temp;
                        found = true;
                        break;
                    }
                }
            }
            if (!found)
            {
                MessageBox.Show("Unknown error!");
                return;
            }
            // The position is found again by reference, so it matches the index the helpers use.
            var secondindex = t_parent.propSecondaryFiles.ToList().FindIndex(num => num == curFile);
            var t_validvalue = false;
            if (t_text.Length == 3)
            {
                t_validvalue = verifyEnteredSuffix(t_parent, secondindex, t_text);
            }
            else if (t_text.Length == 2)
            {
                t_text = "0" + t_text;
                t_validvalue = verifyEnteredSuffix(t_parent, secondindex, t_text);
            }
            else if (t_text.Length == 1)
            {
                t_text = "00" + t_text;
                t_validvalue = verifyEnteredSuffix(t_parent, secondindex, t_text);
            }
            if (t_validvalue)
            {
                curFile.propFileSuffix2 = t_text;
            }
            else
            {
                FindNextSuffix(t_parent, secondindex);
            }

        }
        /// <summary>
        /// Applies the same digit filter to pasted text; a paste without string data is cancelled.
        /// </summary>
        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!IsTextAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        /// <summary>
        /// True when every character is a digit or a control character, so an empty string passes.
        /// Char.IsDigit accepts any Unicode decimal digit, not only 0 to 9.
        /// </summary>
        public static bool IsTextAllowed(string text)
        {
            foreach (var character in text.ToCharArray())
            {
                if (!Char.IsDigit(character) && !Char.IsControl(character))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns a wildcard into an anchored pattern: Regex.Escape turns ? and * into \? and \*,
        /// which then become . and .*. "4??-ENGINEERING*" becomes "^4..-ENGINEERING.*$", which
        /// matches "401-ENGINEERING\".
        /// </summary>
        private static string WildCardToRegular(string value)
        {
            return "^" + Regex.Escape(value).Replace("\\?", ".").Replace("\\*", ".*") + "$";
        }
        /// <summary>
        /// Rebuilds the folder options, seeds, rows and scales for the current project, in that
        /// order; a missing piece stops there and returns a message instead of "true". Rows are
        /// loaded after seeds because GetData copies the default seed names into them.
        /// </summary>
        private static string RefreshData()
        {
            EngOptions.Clear();
            SurveyOptions.Clear();
            EngOptionsSimple.Clear();
            SurveyOptionsSimple.Clear();
            // PW mode lists the child folders of the project selected by aaApi_SelectChildProjects
            // and reads each by its position in that selection; local mode lists subdirectories.
            // Names get a trailing backslash either way.
            if (MyGlobals.isPIDPW)
            {
                int iCount = PWWrappers.aaApi_SelectChildProjects(MyGlobals.PIDFolderID);
                for (int i = 0; i <= iCount - 1; i++)
                {
                    string t_foldername = PWWrappers.aaApi_GetProjectStringProperty(12, i) + "\\";
                    int t_folderID = PWWrappers.aaApi_GetProjectNumericProperty(1, i);
                    // Names are upper-cased before matching, so "401-Engineering\" counts as an
                    // engineering folder; a name that matches neither pattern is ignored.
                    if (Regex.IsMatch(t_foldername.ToUpper(), WildCardToRegular("4??-ENGINEERING*")))
                    {
                        GetEngFolderStructures(t_foldername, t_folderID);
                    }
                    else if (Regex.IsMatch(t_foldername.ToUpper(), WildCardToRegular("3??-SURVEY*")))
                    {
                        ProjectData temp = new ProjectData();
                        temp.propID = t_folderID;
                        temp.propName = t_foldername;
                        SurveyOptions.Add(temp);
                        SurveyOptionsSimple.Add(t_foldername);
                    }

                }
            }
            else
            {
                // Local mode reads only the direct subdirectories of the project folder.
                var subDirectories = Directory.GetDirectories(MyGlobals.PIDFolder);
                foreach (var t_strng in subDirectories)
                {
                    var t_foldername = Path.GetFileName(t_strng) + "\\";
                    if (Regex.IsMatch(t_foldername.ToUpper(), WildCardToRegular("4??-ENGINEERING*")))
                    {
                        GetEngFolderStructures(t_foldername, -1);
                    }
                    else if (Regex.IsMatch(t_foldername.ToUpper(), WildCardToRegular("3??-SURVEY*")))
                    {
                        ProjectData temp = new ProjectData();
                        temp.propID = -1;
                        temp.propName = t_foldername;
                        SurveyOptions.Add(temp);
                        SurveyOptionsSimple.Add(t_foldername);
                    }
                }
            }
            // Both an engineering folder and a survey folder are required before anything else is
            // loaded.
            if (EngOptions.Count() > 0 && SurveyOptions.Count() > 0)
            {
                if (GetWorkSetSeeds())
                {
                    if (GetData())
                    {
                        AvailableScales.Clear();
                        dblAvailableScales.Clear();
                        Bentley.MstnPlatformNET.Session Session = Bentley.MstnPlatformNET.Session.Instance;
                        DgnFile file = Session.GetActiveDgnFile();
                        ScaleCollection scales = new ScaleCollection(new ScaleIteratorOptions());

                        // Scale names and prescales are added in step so they share indexes.
                        foreach (ScaleDefinition curScale in scales)
                        {

                            AvailableScales.Add(curScale.Name);
                            dblAvailableScales.Add(curScale.Prescale);
                        }

                        // GetData has just reloaded FileList, so this skips rows whose CSV create
                        // flag was true; those rows get no base list here.
                        foreach (SOLRIMEXFile curfile in FileList)
                        {
                            if (!curfile.propCreate)
                            {
                                if (curfile.propCategory.ToUpper() == "SURVEY")
                                {
                                    curfile.propBaseList = SurveyOptionsSimple;
                                    foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                                    {
                                        curfile2.propBaseList2 = SurveyOptionsSimple;
                                    }
                                }
                                else
                                {
                                    curfile.propBaseList = EngOptionsSimple;
                                    foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                                    {
                                        curfile2.propBaseList2 = EngOptionsSimple;
                                    }
                                }

                            }
                        }
                        // Selecting the first folders can raise the combo handlers, which push
                        // folders, structure lists and names into unticked rows.
                        s_window.cboxEngFolder.SelectedIndex = 0;
                        s_window.cboxSurveyFolder.SelectedIndex = 0;
                        return "true";
                    }
                    else
                    {
                        return "The NORVERIO_ADDINLOC configuration variable is not define!";
                    }
                }
                else
                {
                    return "Failed to get project seed files!";
                }
            }
            else
            {
                return "Selected PID folder does not contain the standard Project folder structure";
            }
        }
        /// <summary>
        /// Collects the Structures subfolders of one engineering folder, split into wall and other
        /// lists by whether the relative path contains "WALL" in any case, with IDs kept in
        /// parallel lists (-1 locally). "Roadway\" is added to both lists when that folder exists.
        /// The folder and its name are appended to EngOptions and EngOptionsSimple in one call,
        /// keeping their indexes aligned.
        /// </summary>
        private static void GetEngFolderStructures(string EngFolderName, int EngFolderID)
        {
            ProjectData t_folder = new ProjectData();
            t_folder.propName = EngFolderName;
            t_folder.propID = EngFolderID;
            var t_strings = new List<String>();
            var t_ints = new List<int>();
            var t_strings2 = new List<String>();
            var t_ints2 = new List<int>();
            if (MyGlobals.isPIDPW)
            {
                try
                {
                    System.Text.StringBuilder curProjectpath = new System.Text.StringBuilder(1024);
                    if (PWWrappers.aaApi_GetProjectNamePath2(MyGlobals.PIDFolderID, false, '\\', curProjectpath, (1024)) == true)
                    {
                        // The Structures folder is looked up by its full PW path; -1 means it does
                        // not exist.
                        int t_structuresid = PWWrappers.aaApi_GetProjectIdByNamePath(curProjectpath.ToString() + @"\" + EngFolderName + "Structures");
                        if (t_structuresid != -1)
                        {
                            // The children are read from a data buffer, which is freed after the
                            // loop.
                            IntPtr t_structures = PWWrappers.aaApi_SelectProjectDataBufferChilds2(t_structuresid, false);
                            int t_count = PWWrappers.aaApi_DmsDataBufferGetCount(t_structures);
                            if (t_count != 0 && t_count != -1)
                            {
                                for (int i = 0; i <= t_count - 1; i++)
                                {
                                    String t_foldername = PWWrappers.aaApi_DmsDataBufferGetStringProperty(t_structures, 12, i);
                                    int t_folderID = PWWrappers.aaApi_DmsDataBufferGetNumericProperty(t_structures, 1, i);
                                    // Paths are stored relative to the engineering folder with a
                                    // trailing backslash: a child "BR_01" becomes
                                    // "Structures\BR_01\".
                                    var t_holder = @"Structures\" + t_foldername + @"\";
                                    if (t_holder.ToUpper().Contains("WALL"))
                                    {
                                        t_strings2.Add(t_holder);
                                        t_ints2.Add(t_folderID);
                                    }
                                    else
                                    {
                                        t_strings.Add(t_holder);
                                        t_ints.Add(t_folderID);
                                    }
                                }
                            }
                            //Free up all resources
                            PWWrappers.aaApi_DmsDataBufferFree(t_structures);
                        }
                    }
                    // The project path is read again into the same buffer before the Roadway
                    // lookup.
                    if (PWWrappers.aaApi_GetProjectNamePath2(MyGlobals.PIDFolderID, false, '\\', curProjectpath, (1024)) == true)
                    {
                        int t_RoadwayID = PWWrappers.aaApi_GetProjectIdByNamePath(curProjectpath.ToString() + @"\" + EngFolderName + @"Roadway");
                        if (t_RoadwayID != -1)
                        {
                            t_strings.Add("Roadway\\");
                            t_ints.Add(t_RoadwayID);
                            t_strings2.Add("Roadway\\");
                            t_ints2.Add(t_RoadwayID);
                        }
                    }
                }
                catch (Exception)
                {
                    // Errors are caught and the last PW error is read; the lists gathered so far
                    // are still stored below.
                    var testtemp = PWWrappers.aaApi_GetLastErrorDetail();
                }

            }
            else
            {
                string structFolder = MyGlobals.PIDFolder + EngFolderName + @"Structures\";
                if (Directory.Exists(structFolder))
                {
                    var t_outStructFolders = Directory.GetDirectories(structFolder);

                    foreach (string t_strng in t_outStructFolders)
                    {
                        // Cuts the absolute path at "Structures\":
                        // "C:\P\401-Engineering\Structures\BR_01" becomes "Structures\BR_01\". The
                        // search is case-sensitive and finds the segment because structFolder was
                        // built with that literal.
                        var t_holder = t_strng.Substring(t_strng.IndexOf(@"Structures\")) + "\\";

                        if (t_holder.ToUpper().Contains("WALL"))
                        {
                            t_strings2.Add(t_holder);
                            t_ints2.Add(-1);
                        }
                        else
                        {
                            t_strings.Add(t_holder);
                            t_ints.Add(-1);
                        }
                    }
                }
                // Roadway is a folder of its own, not a subfolder, so it is added once to each
                // list when it exists.
                string roadwayFolder = MyGlobals.PIDFolder + EngFolderName + @"Roadway\";
                if (Directory.Exists(roadwayFolder))
                {
                    t_strings.Add("Roadway\\");
                    t_ints.Add(-1);
                    t_strings2.Add("Roadway\\");
                    t_ints2.Add(-1);
                }
            }

            // For subfolders BR_01 and Wall_A plus a Roadway folder, the structure list is
            // "Structures\BR_01\", "Roadway\" and the wall list is "Structures\Wall_A\",
            // "Roadway\".
            t_folder.propStructures = t_strings;
            t_folder.propStructureIDs = t_ints;
            t_folder.propWalls = t_strings2;
            t_folder.propWallIDs = t_ints2;
            EngOptions.Add(t_folder);
            EngOptionsSimple.Add(EngFolderName);
        }

        /// <summary>
        /// Rebuilds the seed lists and default names and returns false when no seed is found. With
        /// MS_SEEDFILES it reads each listed folder; without it, it uses the project's
        /// 990-WorkSetStandards\Seed folder. A default name that matches no seed file is replaced
        /// by a fallback name after the scan.
        /// </summary>
        private static bool GetWorkSetSeeds()
        {
            // Both lists and every default are reset first, so a failed scan leaves nothing from a
            // previous window.
            WorkSetSeedNames.Clear();
            WorkSetSeedLocs.Clear();
            DefaultDesignSeed = "";
            DefaultDrawingSeed = "";
            DefaultSheetSeed = "";
            Default3DDesignSeed = "";
            foundDefaultDesignSeed = false;
            foundDefaultDrawingSeed = false;
            foundDefaultSheetSeed = false;
            foundDefault3DDesignSeed = false;

            //Find default seed names
            if (ConfigurationManager.IsVariableDefined("MS_DESIGNMODELSEED"))
            {
                DefaultDesignSeed = ConfigurationManager.GetVariable("MS_DESIGNMODELSEED");
            }
            if (ConfigurationManager.IsVariableDefined("MS_DRAWINGMODELSEED"))
            {
                DefaultDrawingSeed = ConfigurationManager.GetVariable("MS_DRAWINGMODELSEED");
            }
            if (ConfigurationManager.IsVariableDefined("MS_SHEETMODELSEED"))
            {
                DefaultSheetSeed = ConfigurationManager.GetVariable("MS_SHEETMODELSEED");
            }
            if (ConfigurationManager.IsVariableDefined("SOLRIMEX_DESIGN3DMODELSEED"))
            {
                Default3DDesignSeed = ConfigurationManager.GetVariable("SOLRIMEX_DESIGN3DMODELSEED");
            }

            if (ConfigurationManager.IsVariableDefined("MS_SEEDFILES"))
            {
                // MS_SEEDFILES may list several folders separated by ';'. Seeds are collected from
                // each one in order, so the same name can appear more than once. A seed picked in a
                // row is therefore kept by its path.
                foreach (var seedFolder in ConfigurationManager.GetVariable("MS_SEEDFILES").Split(';'))
                {
                    // In PW mode a listed folder is refreshed from its PW counterpart before its
                    // local files are read.
                    if (MyGlobals.isPIDPW)
                    {
                        List<String> t_list = new List<string>();
                        // The PW folder ID is the digits of the folder's last segment, found the
                        // same way as for the workset root in OpenWindow.
                        var t_projectid = Convert.ToInt32(new string(Path.GetFileName(seedFolder.TrimEnd('\\')).Where(c => char.IsDigit(c)).ToArray()));
                        //Force Download
                        var curUser = PWWrappers.aaApi_GetCurrentUserId();
                        // The local copy is purged and each document is then copied out, so the
                        // local folder is refreshed from PW before it is scanned.
                        PWWrappers.aaApi_PurgeProjectCopy(t_projectid, curUser, false);

                        int DocCount = PWWrappers.aaApi_SelectDocumentsByProjectId(t_projectid);
                        if (DocCount > 0)
                        {
                            for (int i = 0; i <= DocCount - 1; i++)
                            {
                                int t_docid = PWWrappers.aaApi_GetDocumentNumericProperty(1, i);
                                String t_foldername = PWWrappers.aaApi_GetDocumentStringProperty(21, i);
                                System.Text.StringBuilder copiedFile = new System.Text.StringBuilder(1024);
                                PWWrappers.aaApi_CopyOutDocument(t_projectid, t_docid, null, copiedFile, (1024));
                                t_list.Add(t_foldername.ToUpper());
                            }
                        }
                        if (Directory.Exists(seedFolder))
                        {
                            foreach (var seedfile in Directory.GetFiles(seedFolder, "*.*", SearchOption.TopDirectoryOnly))
                            {
                                // Files whose names are in the PW document list are kept as seeds,
                                // and other files in that local folder are deleted. The comparison
                                // upper-cases both sides.
                                if (t_list.Contains(Path.GetFileName(seedfile).ToUpper()))
                                {
                                    WorkSetSeedLocs.Add(seedfile);
                                    WorkSetSeedNames.Add(Path.GetFileName(seedfile));
                                    // The else-if chain sets at most one found flag per file.
                                    if (Path.GetFileName(seedfile) == DefaultDesignSeed)
                                    {
                                        foundDefaultDesignSeed = true;
                                    }
                                    else if (Path.GetFileName(seedfile) == DefaultDrawingSeed)
                                    {
                                        foundDefaultDrawingSeed = true;
                                    }
                                    else if (Path.GetFileName(seedfile) == DefaultSheetSeed)
                                    {
                                        foundDefaultSheetSeed = true;
                                    }
                                    else if (Path.GetFileName(seedfile) == Default3DDesignSeed)
                                    {
                                        foundDefault3DDesignSeed = true;
                                    }
                                }
                                else
                                {
                                    File.Delete(seedfile);
                                }

                            }
                        }
                    }
                    else
                    {
                        // Local mode reads the top level of each listed folder and keeps every
                        // file found there as a seed.
                        if (Directory.Exists(seedFolder))
                        {
                            foreach (var seedfile in Directory.GetFiles(seedFolder, "*.*", SearchOption.TopDirectoryOnly))
                            {
                                WorkSetSeedLocs.Add(seedfile);
                                WorkSetSeedNames.Add(Path.GetFileName(seedfile));
                                if (Path.GetFileName(seedfile) == DefaultDesignSeed)
                                {
                                    foundDefaultDesignSeed = true;
                                }
                                else if (Path.GetFileName(seedfile) == DefaultDrawingSeed)
                                {
                                    foundDefaultDrawingSeed = true;
                                }
                                else if (Path.GetFileName(seedfile) == DefaultSheetSeed)
                                {
                                    foundDefaultSheetSeed = true;
                                }
                                else if (Path.GetFileName(seedfile) == Default3DDesignSeed)
                                {
                                    foundDefault3DDesignSeed = true;
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                if (MyGlobals.isPIDPW)
                {
                    try
                    {
                        System.Text.StringBuilder curProjectpath = new System.Text.StringBuilder(1024);
                        PWWrappers.aaApi_GetProjectNamePath2(MyGlobals.PIDFolderID, false, '\\', curProjectpath, (1024));
                        // The seed folder is found under the project's own PW path.
                        int t_projectid = PWWrappers.aaApi_GetProjectIdByNamePath(curProjectpath.ToString() + @"\990-WorkSetStandards\Seed");
                        // docinfo rows hold a project ID in column 0 and a document ID in column
                        // 1, used to select and copy out each document.
                        string[,] docinfo = PWHelpers.getPWdocs(t_projectid, true, PWConstants.getPWDocsreturnOptions.retDocIDProjID);
                        int workDirSettingId = 100 + 71;
                        System.Text.StringBuilder strVal = new System.Text.StringBuilder(1024);
                        bool isValid = PWWrappers.aaApi_GetUserStringSetting(workDirSettingId, strVal, 1024);
                        string workDir = strVal.ToString();
                        int count = docinfo.GetLength(0);
                        // Documents are copied out only when the working folder setting is read;
                        // strDocName starts as that folder and receives the copied file path.
                        if (isValid)
                        {
                            for (int i = 0; i <= count - 1; i++)
                            {
                                if (PWWrappers.aaApi_SelectDocument(Convert.ToInt32(docinfo[i, 0]), Convert.ToInt32(docinfo[i, 1])) == 1)
                                {
                                    PWWrappers.AADOC_ITEM item;
                                    //Download the File Version specified in a Project folder
                                    item = new PWWrappers.AADOC_ITEM();
                                    item.lProjectId = Convert.ToInt32(docinfo[i, 0]);
                                    item.lDocumentId = Convert.ToInt32(docinfo[i, 1]);
                                    //Marshal Struct to IntPtr
                                    IntPtr itemItr = System.Runtime.InteropServices.Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PWWrappers.AADOCSELECT_ITEM)));
                                    Marshal.StructureToPtr(item, itemItr, false);
                                    StringBuilder strDocPath = new StringBuilder(1024);
                                    StringBuilder strDocName = new StringBuilder(1024);
                                    strDocName.Append(workDir);
                                    ulong lFlags = 0;
                                    PWWrappers.aaApi_CopyOutDocuments(lFlags, 1, itemItr, strDocPath, strDocName, (1024));
                                    //free the unmanaged pointer
                                    Marshal.FreeHGlobal(itemItr); itemItr = IntPtr.Zero;
                                    // The copied path and its file name are added in step, keeping
                                    // the two seed lists aligned.
                                    WorkSetSeedLocs.Add(strDocName.ToString());
                                    WorkSetSeedNames.Add(Path.GetFileName(strDocName.ToString()));
                                    if (Path.GetFileName(strDocName.ToString()) == DefaultDesignSeed)
                                    {
                                        foundDefaultDesignSeed = true;
                                    }
                                    else if (Path.GetFileName(strDocName.ToString()) == DefaultDrawingSeed)
                                    {
                                        foundDefaultDrawingSeed = true;
                                    }
                                    else if (Path.GetFileName(strDocName.ToString()) == DefaultSheetSeed)
                                    {
                                        foundDefaultSheetSeed = true;
                                    }
                                    else if (Path.GetFileName(strDocName.ToString()) == Default3DDesignSeed)
                                    {
                                        foundDefault3DDesignSeed = true;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // Local mode without MS_SEEDFILES searches the seed folder and all its
                    // subfolders.
                    var seedFolder = MyGlobals.PIDFolder + "990-WorkSetStandards\\Seed\\";
                    if (Directory.Exists(seedFolder))
                    {
                        foreach (var seedfile in Directory.GetFiles(seedFolder, "*.*", SearchOption.AllDirectories))
                        {
                            WorkSetSeedLocs.Add(seedfile);
                            WorkSetSeedNames.Add(Path.GetFileName(seedfile));
                            if (Path.GetFileName(seedfile) == DefaultDesignSeed)
                            {
                                foundDefaultDesignSeed = true;
                            }
                            else if (Path.GetFileName(seedfile) == DefaultDrawingSeed)
                            {
                                foundDefaultDrawingSeed = true;
                            }
                            else if (Path.GetFileName(seedfile) == DefaultSheetSeed)
                            {
                                foundDefaultSheetSeed = true;
                            }
                            else if (Path.GetFileName(seedfile) == Default3DDesignSeed)
                            {
                                foundDefault3DDesignSeed = true;
                            }
                        }
                    }
                }
            }

            // With at least one seed, each default that was not found takes a fallback name; for
            // example, when the configured sheet seed names no file in the lists, DefaultSheetSeed
            // becomes "2DSheet".
            if (WorkSetSeedNames.Count > 0)
            {
                if (foundDefaultDesignSeed == false)
                {
                    DefaultDesignSeed = "2DDesign";
                }
                if (foundDefaultDrawingSeed == false)
                {
                    DefaultDrawingSeed = "2DDrawing";
                }
                if (foundDefaultSheetSeed == false)
                {
                    DefaultSheetSeed = "2DSheet";
                }
                if (foundDefault3DDesignSeed == false)
                {
                    Default3DDesignSeed = "3DDesign";
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reloads FileList, CategoryList and TypeList from DesignFilesList.csv in the
        /// NORVERIO_ADDINLOC folder, one row per line split on '~'. Fields: 0 create flag, 1
        /// category, 2 type, 3 description, 4 code, 5 folder, 6 count, 7 comments, 8 scale, 9 seed
        /// kind, 10 title, 11 scale lock, 12 folder lock, 13 collector flag. Returns false when the
        /// variable or the file is missing.
        /// </summary>
        private static bool GetData()
        {
            FileList.Clear();
            CategoryList.Clear();
            TypeList.Clear();
            TypeList.Add("All");
            if (ConfigurationManager.IsVariableDefined("NORVERIO_ADDINLOC"))
            {
                string loc = ConfigurationManager.GetVariable("NORVERIO_ADDINLOC") + "DesignFilesList.csv";
                if (System.IO.File.Exists(loc))
                {
                    using (StreamReader srReadFile = new StreamReader(loc))
                    {
                        while (!srReadFile.EndOfStream)
                        {

                            var line = srReadFile.ReadLine();

                            // Every line, the first included, is read as data: a line with fewer
                            // than 14 fields, or a flag or count that Convert cannot parse, throws
                            // and ends the load.
                            var values = line.Split('~');

                            SOLRIMEXFile t_File = new SOLRIMEXFile();
                            t_File.propCreate = Convert.ToBoolean(values[0]);
                            t_File.propCategory = values[1];
                            // Categories and types are collected as they are first met, with case
                            // kept, so "Bridge" and "BRIDGE" are listed separately.
                            if (!CategoryList.Contains(values[1]))
                            {
                                CategoryList.Add(values[1]);
                            }
                            t_File.propType = values[2];
                            if (!TypeList.Contains(values[2]))
                            {
                                TypeList.Add(values[2]);
                            }
                            t_File.propDescription = values[3];
                            t_File.propCode = values[4];
                            t_File.propTemplateFolderName = values[5];
                            t_File.propFolder = values[5];
                            // The name is the current PID text plus the code, with no suffix until
                            // the row is ticked.
                            t_File.propFile = s_window.txtPID.Text + "_" + values[4];
                            t_File.propFileSuffix = "";
                            t_File.propNoFiles = Convert.ToInt32(values[6]);
                            t_File.propComments = values[7];
                            t_File.propScale = values[8];
                            t_File.propDefaultScale = values[8];
                            // The seed kind picks a default seed: text with "2D" and "DESIGN",
                            // "DRAWING" or "SHEET", or with "3D" and "DESIGN". Other text leaves
                            // propSeed unset. "2D Sheet" gives DefaultSheetSeed.
                            if (values[9].ToUpper().Contains("2D"))
                            {
                                if (values[9].ToUpper().Contains("DESIGN"))
                                {
                                    t_File.propSeed = DefaultDesignSeed;
                                    t_File.propDefaultSeed = DefaultDesignSeed;
                                }
                                else if (values[9].ToUpper().Contains("DRAWING"))
                                {
                                    t_File.propSeed = DefaultDrawingSeed;
                                    t_File.propDefaultSeed = DefaultDrawingSeed;
                                }
                                else if (values[9].ToUpper().Contains("SHEET"))
                                {
                                    t_File.propSeed = DefaultSheetSeed;
                                    t_File.propDefaultSeed = DefaultSheetSeed;
                                }
                            }
                            else if (values[9].ToUpper().Contains("3D"))
                            {
                                if (values[9].ToUpper().Contains("DESIGN"))
                                {
                                    t_File.propSeed = Default3DDesignSeed;
                                    t_File.propDefaultSeed = Default3DDesignSeed;
                                }
                            }
                            t_File.propTitle = values[10];
                            t_File.propValidationColor = Colors.LightGray;
                            t_File.propisScaleLocked = Convert.ToBoolean(values[11]);
                            t_File.propisFolderLocked = Convert.ToBoolean(values[12]);
                            t_File.propUseCollector = Convert.ToBoolean(values[13]);
                            t_File.propExpandVisibility = false;
                            t_File.propExpandValue = "+";
                            t_File.propShowRowDetails = false;
                            t_File.propBackgroundColor = Colors.LightGray;
                            t_File.propSuffixValidationColor = Colors.LightGray;
                            t_File.propTextboxFocus = false;

                            // Each row starts with an empty secondary collection;
                            // processTBListFocus fills it when the row is ticked.
                            t_File.propSecondaryFiles = new ObservableCollection<SOLRIMEX2ndaryFile>();
                            FileList.Add(t_File);
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Checks the target folder of the primary (-1) or a secondary and colours it: Transparent
        /// when writable, Orange when not writable, Red when the folder is missing. workerthread
        /// creates a file only when the colour is Transparent; the returned text is not read by the
        /// callers here.
        /// </summary>
        private static string CheckAccess(SOLRIMEXFile curFile, int secondindex)
        {
            string fullPath;
            if (secondindex == -1)
            {
                // The full path is PIDPath plus base folder plus folder; each part ends with a
                // backslash, so no separators are added.
                fullPath = MyGlobals.PIDPath + curFile.propBaseFolder + curFile.propFolder;
            }
            else
            {
                fullPath = MyGlobals.PIDPath + curFile.propSecondaryFiles[secondindex].propBaseFolder2 + curFile.propSecondaryFiles[secondindex].propFolder2;
            }

            if (MyGlobals.isPIDPW)
            {
                // -1 from the lookup means the folder does not exist in PW.
                var projectid = PWWrappers.aaApi_GetProjectIdByNamePath(fullPath);

                if (projectid == -1)
                {
                    if (secondindex == -1)
                    {
                        curFile.propValidationColor = Colors.Red;
                    }
                    else
                    {
                        curFile.propSecondaryFiles[secondindex].propValidationColor2 = Colors.Red;
                    }
                    return "false-missingdirectory";
                }
                try
                {
                    int iCurUserId = PWWrappers.aaApi_GetCurrentUserId();

                    //Select another project first so the access mask is read fresh, PW does not always update its cache
                    PWWrappers.aaApi_SelectProject(1234567);
                    // Selecting the target folder makes its properties readable by position 0
                    // below.
                    int selectResult = PWWrappers.aaApi_SelectProject(projectid);

                    //Ancestor positions are needed by aaApi_GetAccessMaskForUser
                    int t_folderAncestorPIdPosition = 0;
                    int t_folderAncestorDocIdPosition = 0;
                    // The ancestor positions are read from the selection only when it succeeds;
                    // otherwise zeros go to the access call.
                    if (selectResult == 1)
                    {
                        t_folderAncestorPIdPosition = PWWrappers.aaApi_GetProjectNumericProperty((int)PWConstants.ePWProject_NumericPropId.ePWProject_NumericPropId_ProjectAncestorPId, 0);
                        t_folderAncestorDocIdPosition = PWWrappers.aaApi_GetProjectNumericProperty((int)PWConstants.ePWProject_NumericPropId.ePWProject_NumericPropId_ProjectAncestorDocId, 0);
                    }
                    PWConstants.AccessRightsFlags t_maskforuser = (PWConstants.AccessRightsFlags)PWWrappers.aaApi_GetAccessMaskForUser(PWConstants.AccessObjectTypes.ePWAccessObject_Project, projectid, 0, t_folderAncestorPIdPosition, t_folderAncestorDocIdPosition, iCurUserId);
                    // The Delete right is the test for write access; without it the folder counts
                    // as read-only.
                    if (t_maskforuser.HasFlag(PWConstants.AccessRightsFlags.ePWAccessRight_Delete))
                    {
                        if (secondindex == -1)
                        {
                            curFile.propValidationColor = Colors.Transparent;
                        }
                        else
                        {
                            curFile.propSecondaryFiles[secondindex].propValidationColor2 = Colors.Transparent;
                        }
                        return "true";
                    }
                    else
                    {
                        if (secondindex == -1)
                        {
                            curFile.propValidationColor = Colors.Orange;
                        }
                        else
                        {
                            curFile.propSecondaryFiles[secondindex].propValidationColor2 = Colors.Orange;
                        }
                        return "false-noaccess";
                    }



                }
                catch
                {
                    // Any exception from the PW calls is treated as no access.
                    if (secondindex == -1)
                    {
                        curFile.propValidationColor = Colors.Orange;
                    }
                    else
                    {
                        curFile.propSecondaryFiles[secondindex].propValidationColor2 = Colors.Orange;
                    }
                    return "false-noaccess";
                }

            }
            else
            {
                if (Directory.Exists(fullPath))
                {
                    try
                    {
                        // A write test: a temporary file is created and deleted, and Dispose
                        // closes its handle first so the delete can succeed. Any exception means
                        // no write access.
                        File.Create(fullPath + @"tempcheckaccess.txt").Dispose();
                        File.Delete(fullPath + @"tempcheckaccess.txt");
                        if (secondindex == -1)
                        {
                            curFile.propValidationColor = Colors.Transparent;
                        }
                        else
                        {
                            curFile.propSecondaryFiles[secondindex].propValidationColor2 = Colors.Transparent;
                        }
                        return "true";
                    }
                    catch (Exception)
                    {
                        if (secondindex == -1)
                        {
                            curFile.propValidationColor = Colors.Orange;
                        }
                        else
                        {
                            curFile.propSecondaryFiles[secondindex].propValidationColor2 = Colors.Orange;
                        }
                        return "false-noaccess";
                    }

                }
                else
                {
                    // A missing local folder gets Red, as a missing PW folder does.
                    if (secondindex == -1)
                    {
                        curFile.propValidationColor = Colors.Red;
                    }
                    else
                    {
                        curFile.propSecondaryFiles[secondindex].propValidationColor2 = Colors.Red;
                    }
                    return "false-missingdirectory";
                }
            }
        }

        /// <summary>
        /// Sets only the seed colour. The four names checked here are the fallback defaults that
        /// GetWorkSetSeeds assigns when a configured seed was not found. Red therefore means there
        /// is no real seed behind the name, and workerthread skips that file.
        /// </summary>
        private static void verifyseed(SOLRIMEXFile curFile, int secondindex)     // also is the setter
        {
            if (secondindex == -1)
            {
                switch (curFile.propSeed.ToUpper())
                {
                    case "2DDESIGN":
                    case "3DDESIGN":
                    case "2DDRAWING":
                    case "2DSHEET":
                        curFile.propSeedValidationColor = Colors.Red;
                        break;
                    default:
                        curFile.propSeedValidationColor = Colors.White;
                        break;
                }
            }
            else
            {
                switch (curFile.propSecondaryFiles[secondindex].propSeed2.ToUpper())
                {
                    case "2DDESIGN":
                    case "3DDESIGN":
                    case "2DDRAWING":
                    case "2DSHEET":
                        curFile.propSecondaryFiles[secondindex].propSeedValidationColor2 = Colors.Red;
                        break;
                    default:
                        curFile.propSecondaryFiles[secondindex].propSeedValidationColor2 = Colors.White;
                        break;
                }
            }
        }
        /// <summary>
        /// Fills the used-suffix list of the primary (-1) or a secondary with the suffixes of .dgn
        /// files in its target folder whose names start with its base name; for base
        /// "123456_BR_01_GEN", "123456_BR_01_GEN105.dgn" gives "105". The stored list is emptied
        /// first, so a missing folder leaves it empty and returns false.
        /// </summary>
        private static bool UpdateUsedSuffixList(SOLRIMEXFile curFile, int secondindex)     // also is the setter
        {
            string t_path;
            string FilterFileName;
            var t_usedSuffixList = new List<String>();
            if (secondindex == -1)
            {
                t_path = MyGlobals.PIDPath + curFile.propBaseFolder + curFile.propFolder;
                FilterFileName = curFile.propFile;
                curFile.propUsedSuffixList = new List<String>();
            }
            else
            {
                t_path = MyGlobals.PIDPath + curFile.propSecondaryFiles[secondindex].propBaseFolder2 + curFile.propSecondaryFiles[secondindex].propFolder2;
                FilterFileName = curFile.propSecondaryFiles[secondindex].propFile2;
                curFile.propSecondaryFiles[secondindex].propUsedSuffixList2 = new List<String>();
            }

            if (MyGlobals.isPIDPW)
            {
                var projectid = PWWrappers.aaApi_GetProjectIdByNamePath(t_path);

                if (projectid == -1)
                {
                    return false;
                }

                // The documents of the folder are selected once and then read by their position in
                // that selection.
                int DocCount = PWWrappers.aaApi_SelectDocumentsByProjectId(projectid);
                if (DocCount > 0)
                {
                    for (int i = 0; i <= DocCount - 1; i++)
                    {
                        String t_filename = PWWrappers.aaApi_GetDocumentStringProperty(21, i);
                        String t_docdesc = PWWrappers.aaApi_GetDocumentStringProperty(20, i);


                        //Test if file name matches any file in folder, if so, get the end number and add to the list
                        if (Path.GetExtension(t_filename).ToUpper() == ".DGN")      //test file name convention again
                        {
                            // A name needs at least three characters after the base name. The
                            // prefix test ignores case and the rest is kept as it is, so
                            // "…GEN105A" gives "105A", which no three-digit candidate equals.
                            var t_newfilename = Path.GetFileNameWithoutExtension(t_filename);
                            if (t_newfilename.Length >= FilterFileName.Length + 3)
                            {
                                if (t_newfilename.Substring(0, FilterFileName.Length).ToUpper() == FilterFileName.ToUpper())
                                {
                                    t_usedSuffixList.Add(t_newfilename.Substring(FilterFileName.Length, t_newfilename.Length - FilterFileName.Length));
                                }
                            }
                        }

                        //Test if file name matches any file in PW by file description, if so, get the end number and add to the list
                        if (t_docdesc.Length >= FilterFileName.Length + 3)
                        {
                            // PW documents are also matched by description: "123456_GEN204.dgn"
                            // after the base "123456_GEN" leaves "204.dgn", which has at least
                            // seven characters and ends in ".dgn", and the extension is cut to
                            // give "204".
                            if (t_docdesc.Substring(0, FilterFileName.Length).ToUpper() == FilterFileName.ToUpper())
                            {
                                var t_newdesc = t_docdesc.Substring(FilterFileName.Length, t_docdesc.Length - FilterFileName.Length);
                                if (t_newdesc.ToUpper().EndsWith(".DGN") && t_newdesc.Length >= 7) 
                                {
                                    t_newdesc = t_newdesc.Substring(0, t_newdesc.Length - 4);
                                    t_usedSuffixList.Add(t_newdesc);
                                }
                            }
                        }
                    }
                }

            }
            else
            {
                if (Directory.Exists(t_path))
                {
                    //Select only the .dgn files
                    foreach (var FullFilePathName in Directory.GetFiles(t_path, "*.*", SearchOption.TopDirectoryOnly))
                    {
                        // Locally, only top-level files with a .dgn extension, in any case, are
                        // read.
                        if (Path.GetExtension(FullFilePathName).ToUpper() == ".DGN")   //test file name convention again
                        {
                            var t_newfilename = Path.GetFileNameWithoutExtension(FullFilePathName);
                            if (t_newfilename.Length >= FilterFileName.Length + 3)
                            {
                                if (t_newfilename.Substring(0, FilterFileName.Length).ToUpper() == FilterFileName.ToUpper())
                                {
                                    t_usedSuffixList.Add(t_newfilename.Substring(FilterFileName.Length, t_newfilename.Length - FilterFileName.Length));
                                }
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            // The new list replaces the stored one only after a successful read.
            if (secondindex == -1)
            {
                curFile.propUsedSuffixList = t_usedSuffixList;
            }
            else
            {
                curFile.propSecondaryFiles[secondindex].propUsedSuffixList2 = t_usedSuffixList;
            }
            return true;
        }

        /// <summary>
        /// Picks the lowest free suffix for the primary (-1) or a secondary. Used suffixes are the
        /// folder's list plus those of siblings with the same base folder, folder and name,
        /// compared as exact strings. The reserved hundreds are added for collector rows and for
        /// types other than "Sheet", compared with case. The search runs upward from the selected
        /// start value to 999.
        /// </summary>
        private static bool FindNextSuffix(SOLRIMEXFile curFile, int secondindex)     // also is the setter
        {
            string t_startindex = (string)s_window.cboxSuffix.SelectedValue;
            var t_usedSuffixList = new List<String>();
            string t_newSuffix;
            if (secondindex == -1)
            {
                // A copy, so the additions below leave the stored list unchanged.
                t_usedSuffixList = new List<String>(curFile.propUsedSuffixList);
                if (curFile.propSecondaryFiles != null)
                {
                    foreach (var curFile2 in curFile.propSecondaryFiles)
                    {
                        if (curFile2.propBaseFolder2 == curFile.propBaseFolder)
                        {
                            if (curFile2.propFolder2 == curFile.propFolder)
                            {
                                if (curFile2.propFile2 == curFile.propFile)
                                {
                                    // Secondaries aimed at the same folder and name count as used,
                                    // so the primary steps past suffixes they already hold.
                                    t_usedSuffixList.Add(curFile2.propFileSuffix2);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                t_usedSuffixList = new List<String>(curFile.propSecondaryFiles[secondindex].propUsedSuffixList2);
                // For a secondary, the primary counts when it targets the same place, and so do
                // the other secondaries. The secondary's own old suffix is not added, so it keeps
                // that suffix when it is still the lowest free one.
                if (curFile.propSecondaryFiles[secondindex].propBaseFolder2 == curFile.propBaseFolder)
                {
                    if (curFile.propSecondaryFiles[secondindex].propFolder2 == curFile.propFolder)
                    {
                        if (curFile.propSecondaryFiles[secondindex].propFile2 == curFile.propFile)
                        {
                            t_usedSuffixList.Add(curFile.propFileSuffix);
                        }
                    }
                }
                for (int i = 0; i <= curFile.propSecondaryFiles.Count() - 1; i++)
                {
                    if (i != secondindex)
                    {
                        if (curFile.propSecondaryFiles[secondindex].propBaseFolder2 == curFile.propSecondaryFiles[i].propBaseFolder2)
                        {
                            if (curFile.propSecondaryFiles[secondindex].propFolder2 == curFile.propSecondaryFiles[i].propFolder2)
                            {
                                if (curFile.propSecondaryFiles[secondindex].propFile2 == curFile.propSecondaryFiles[i].propFile2)
                                {
                                    t_usedSuffixList.Add(curFile.propSecondaryFiles[i].propFileSuffix2);
                                }
                            }
                        }
                    }
                }
            }


            //add in the infrastructure break points and collector numbers if one of them are used.
            if (curFile.propUseCollector || curFile.propType != "Sheet")
            {
                // A "Basemap" row or a row with the collector flag can never take 000, 100 up to
                // 900; a "Sheet" row without the flag can.
                t_usedSuffixList.Add("000");
                t_usedSuffixList.Add("100");
                t_usedSuffixList.Add("200");
                t_usedSuffixList.Add("300");
                t_usedSuffixList.Add("400");
                t_usedSuffixList.Add("500");
                t_usedSuffixList.Add("600");
                t_usedSuffixList.Add("700");
                t_usedSuffixList.Add("800");
                t_usedSuffixList.Add("900");
            }

            // Start "101" with "101" and "102" used gives "103". Start "001" for a Basemap row
            // with "001" to "099" used skips the reserved "100" and gives "101". When nothing from
            // the start value to 999 is free, false is returned and the suffix is left unchanged;
            // lower values are not tried.
            for (int i = Convert.ToInt32(t_startindex); i <= 999; i++)
            {
                t_newSuffix = Convert.ToString(i);
                // Values below 100 are zero-padded: 7 becomes "007" and 42 becomes "042".
                if (t_newSuffix.Length == 1)
                {
                    t_newSuffix = "00" + t_newSuffix;
                }
                else if (t_newSuffix.Length == 2)
                {
                    t_newSuffix = "0" + t_newSuffix;
                }
                if (!t_usedSuffixList.Contains(t_newSuffix))
                {
                    if (secondindex == -1)
                    {
                        curFile.propFileSuffix = t_newSuffix;
                    }
                    else
                    {
                        curFile.propSecondaryFiles[secondindex].propFileSuffix2 = t_newSuffix;
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Builds the same used list as FindNextSuffix and accepts the entered value when it is not
        /// in that list. The start value does not limit the entered value, so "050" is accepted
        /// with start "101" when it is free.
        /// </summary>
        public static bool verifyEnteredSuffix(SOLRIMEXFile curFile, int secondindex, string enteredValue)
        {
            string t_startindex = (string)s_window.cboxSuffix.SelectedValue;
            var t_usedSuffixList = new List<String>();
            if (secondindex == -1)
            {
                t_usedSuffixList = new List<String>(curFile.propUsedSuffixList);
                if (curFile.propSecondaryFiles != null)
                {
                    foreach (var curFile2 in curFile.propSecondaryFiles)
                    {
                        if (curFile2.propBaseFolder2 == curFile.propBaseFolder)
                        {
                            if (curFile2.propFolder2 == curFile.propFolder)
                            {
                                if (curFile2.propFile2 == curFile.propFile)
                                {
                                    t_usedSuffixList.Add(curFile2.propFileSuffix2);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                t_usedSuffixList = new List<String>(curFile.propSecondaryFiles[secondindex].propUsedSuffixList2);
                if (curFile.propSecondaryFiles[secondindex].propBaseFolder2 == curFile.propBaseFolder)
                {
                    if (curFile.propSecondaryFiles[secondindex].propFolder2 == curFile.propFolder)
                    {
                        if (curFile.propSecondaryFiles[secondindex].propFile2 == curFile.propFile)
                        {
                            t_usedSuffixList.Add(curFile.propFileSuffix);
                        }
                    }
                }
                for (int i = 0; i <= curFile.propSecondaryFiles.Count() - 1; i++)
                {
                    if (i != secondindex)
                    {
                        if (curFile.propSecondaryFiles[secondindex].propBaseFolder2 == curFile.propSecondaryFiles[i].propBaseFolder2)
                        {
                            if (curFile.propSecondaryFiles[secondindex].propFolder2 == curFile.propSecondaryFiles[i].propFolder2)
                            {
                                if (curFile.propSecondaryFiles[secondindex].propFile2 == curFile.propSecondaryFiles[i].propFile2)
                                {
                                    t_usedSuffixList.Add(curFile.propSecondaryFiles[i].propFileSuffix2);
                                }
                            }
                        }
                    }
                }
            }
            if (curFile.propUseCollector || curFile.propType != "Sheet")
            {
                t_usedSuffixList.Add("000");
                t_usedSuffixList.Add("100");
                t_usedSuffixList.Add("200");
                t_usedSuffixList.Add("300");
                t_usedSuffixList.Add("400");
                t_usedSuffixList.Add("500");
                t_usedSuffixList.Add("600");
                t_usedSuffixList.Add("700");
                t_usedSuffixList.Add("800");
                t_usedSuffixList.Add("900");
            }

            // The entered value must already be padded to three digits, as the lost-focus handlers
            // do, to compare equal to listed suffixes.
            if (t_usedSuffixList.Contains(enteredValue))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Creates one primary file and returns "noSeed", "Failed", "noScale" or "true". It finds
        /// the seed, creates the file from it in PW or by copying, writes title, comments and
        /// annotation scale into it, and with the collector flag attaches it to the collector file
        /// of its hundred, creating that collector first when missing. Each file uses three
        /// progress steps: one in workerthread and two here.
        /// </summary>
        private static string CreateFile(SOLRIMEXFile curFile)
        {
            bool t_myresult = true;
            bool t_myresult2 = true;
            // The last file is recorded before any check, so the file opened after the run is the
            // last one attempted, even when its creation failed.
            MyGlobals.lastFile = curFile;
            MyGlobals.lastSecondaryFile = null;
            // The seed picked in the row is used by its kept path. A default seed is looked up by
            // name, and its path is taken from the same index in WorkSetSeedLocs.
            int seedIndex = CreateFiles.WorkSetSeedNames.FindIndex(name => name == curFile.propSeed);
            if (seedIndex == -1)
            {
                // No seed name matched, so two steps are added to complete the file's three and
                // the file is reported as not created.
                MyGlobals.numcurProcess = MyGlobals.numcurProcess + 2;
                updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed to get seed file, Could not create " + curFile.propFile + curFile.propFileSuffix + ".dgn in " + curFile.propBaseFolder + curFile.propFolder + "!"));
                return "noSeed";
            }
            else
            {
                var SeedPath = curFile.propSelSeedPath ?? WorkSetSeedLocs[seedIndex];
                // An unknown scale name leaves the annotation scale factor at 1.
                int ScaleIndex = CreateFiles.AvailableScales.FindIndex(name => name == curFile.propScale);
                double newscale;
                if (ScaleIndex == -1)
                {
                    newscale = 1;
                }
                else
                {
                    newscale = dblAvailableScales[ScaleIndex];
                }

                // In PW mode the document is created through the PW API; in local mode the seed
                // file is copied.
                if (MyGlobals.isPIDPW)
                {
                    string fullpath = "";
                    int pathID = -1;
                    int docid = -1;

                    try
                    {
                        // PW calls and host file work run on the UI thread through
                        // Dispatcher.Invoke, which waits until the work is done. docid, pathID and
                        // fullpath are set inside and read after it returns.
                        s_window.Dispatcher.Invoke(() =>
                        {
                            System.Text.StringBuilder tmpExt2 = new System.Text.StringBuilder();
                            tmpExt2.Append("dgn");
                            docid = 0;
                            int ExtID = PWWrappers.aaApi_GetFExtensionApplication(tmpExt2);

                            var t_pathname = MyGlobals.PIDPath + curFile.propBaseFolder + curFile.propFolder;
                            pathID = PWWrappers.aaApi_GetProjectIdByNamePath(t_pathname);

                            int prProfileId = PWWrappers.aaApi_GetWorkspaceProfileId(pathID, 0);

                            int newid = 0;
                            var t_filename = curFile.propFile + curFile.propFileSuffix + ".dgn";
                            var t_docName = t_filename;
                            var t_description = curFile.propTitle + " " + curFile.propComments;
                            StringBuilder workingFile = new StringBuilder(1024);
                            // The document is created in the folder from the seed path, named
                            // after the file, with title plus comments as description; workingFile
                            // receives the local path of the copy.
                            bool t_result = PWWrappers.aaApi_CreateDocument(ref docid, pathID, 0, 0, 0, ExtID, 0,
                            prProfileId, SeedPath, t_filename, t_docName, t_description, null, true, 0, workingFile, (1024), ref newid);
                            //Purge the folder and try making the file again if it fails to create.  Common issue when attempting re make deleted files
                            if (t_result == false)
                            {
                                // On failure the local copy of the folder is purged and a leftover
                                // file of the same name in the working folder is deleted, then
                                // creation is tried once more.
                                var curUser = PWWrappers.aaApi_GetCurrentUserId();
                                PWWrappers.aaApi_PurgeProjectCopy(pathID, curUser, false);


                                int workDirSettingId = 100 + 71;
                                System.Text.StringBuilder strVal = new System.Text.StringBuilder(1024);
                                bool isValid = PWWrappers.aaApi_GetUserStringSetting(workDirSettingId, strVal, 1024);
                                string workDir = strVal.ToString();
                                string dmsdir;
                                // The local subfolder name is built from the folder ID: up to five
                                // digits gives "dms" and five padded digits, so 123 gives
                                // "dms00123"; more digits give "d" and at least seven digits, so
                                // 1234567 gives "d1234567".
                                if (pathID.ToString().Length <= 5)
                                {
                                    dmsdir = "dms" + pathID.ToString("00000");
                                }
                                else
                                {
                                    dmsdir = "d" + pathID.ToString("0000000");
                                }
                                string checkPath = workDir + "\\" + dmsdir;
                                if (Directory.Exists(checkPath))
                                {
                                    if (File.Exists(checkPath + "\\" + t_filename))
                                    {
                                        File.Delete(checkPath + "\\" + t_filename);
                                    }
                                }
                                t_result = PWWrappers.aaApi_CreateDocument(ref docid, pathID, 0, 0, 0, ExtID, 0,
                                prProfileId, SeedPath, t_filename, t_docName, t_description, null, true, 0, workingFile, (1024), ref newid);
                            }

                            if (t_result)
                            {
                                fullpath = workingFile.ToString();
                                // The outcome leaves the lambda through MyGlobals.pwDoccreated.
                                MyGlobals.pwDoccreated = true;
                            }
                            else
                            {
                                MyGlobals.pwDoccreated = false;
                            }
                        });



                        if (MyGlobals.pwDoccreated)
                        {
                            updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Created " + curFile.propFile + curFile.propFileSuffix + ".dgn in " + curFile.propBaseFolder + curFile.propFolder + " successfully!"));
                        }
                        else
                        {
                            MyGlobals.numcurProcess = MyGlobals.numcurProcess + 2;
                            updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed to create " + curFile.propFile + curFile.propFileSuffix + ".dgn in " + curFile.propBaseFolder + curFile.propFolder + "!"));
                            return "Failed";
                        }
                    }
                    catch (Exception)
                    {
                        // Exceptions are handled like a failed creation, with the remaining two
                        // steps added.
                        MyGlobals.numcurProcess = MyGlobals.numcurProcess + 2;
                        updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed to create " + curFile.propFile + curFile.propFileSuffix + ".dgn in " + curFile.propBaseFolder + curFile.propFolder + "!"));
                        return "Failed";
                    }
                    try
                    {
                        //try to update the scale and comments for the current file

                        MyGlobals.numcurProcess = MyGlobals.numcurProcess + 1;
                        // The property update starts after creation succeeds; its first progress
                        // step is added just before.
                        updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ",  Updating Drawing Scale, Title and Comments Properties in " + curFile.propFile + curFile.propFileSuffix + ".dgn...");
                        s_window.Dispatcher.Invoke(() =>
                        {
                            // The created local file is opened read-write; the DgnFileProperties
                            // instance gets Title and Comments, then each model gets the
                            // annotation scale factor and the comments as DefaultRefLogical, and
                            // ProcessChanges writes the changes before Release.
                            var t_file = DgnFile.Create(DgnDocument.CreateForLocalFile(fullpath), DgnFileOpenMode.ReadWrite).DgnFile;
                            var t_result = t_file.LoadDgnFile(out _);
                            Boolean isLoaded = t_file.IsLoaded;
                            Boolean isOpen = t_file.IsOpen;
                            DgnECInstanceCollection instances = DgnECManager.Manager.GetFileProperties(t_file, ECQueryProcessFlags.WithDefaultProperties | ECQueryProcessFlags.RemoveBaseClasses);
                            IDgnECInstance instance = null;
                            // This second step completes the file's three progress steps.
                            MyGlobals.numcurProcess = MyGlobals.numcurProcess + 1;

                            foreach (IDgnECInstance tmpinstance in instances)
                            {
                                instance = tmpinstance;
                                if ("DgnFileProperties" == (instance.ClassDefinition.Name))
                                {
                                    Console.WriteLine("Class name: " + instance.ClassDefinition.Name);
                                    (instance as IECNamedValueContainer).SetAsString("Comments", curFile.propComments);

                                    (instance as IECNamedValueContainer).SetAsString("Title", curFile.propTitle);
                                    instance.WriteChanges();
                                    break;
                                }
                            }

                            foreach (ModelIndex modelIndex in t_file.GetModelIndexCollection())
                            {
                                StatusInt t_stat;
                                var t_newmodel = t_file.LoadRootModelById(out t_stat, modelIndex.Id);
                                ModelInfo t_newmodelinfo = (t_newmodel as DgnModelRef).GetModelInfo();
                                t_newmodelinfo.AnnotationScaleFactor = newscale;
                                t_newmodelinfo.DefaultRefLogical = curFile.propComments;
                                t_newmodel.SetModelInfo(t_newmodelinfo);
                            }
                            // Changes are written to the local copy; the check-in below returns
                            // them to PW.
                            var t_stat2 = t_file.ProcessChanges(DgnSaveReason.ApplInitiated);
                            t_file.Release();
                        });
                    }
                    catch
                    {
                        updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ",  Failed to update Drawing Scale, Title and Comments Properties in " + curFile.propFile + curFile.propFileSuffix + ".dgn...");
                        // A failure here keeps the created file but makes the method return
                        // "noScale".
                        t_myresult = false;
                    }
                    try
                    {
                        s_window.Dispatcher.Invoke(() =>
                        {
                            // Check-in follows the property update so the changed local copy goes
                            // back to PW; errors are ignored.
                            PWWrappers.aaApi_CheckInDocument(pathID, docid);
                        });
                    }
                    catch
                    {
                    }


                    //Attach the new file to its collector file.
                    //The suffix of a collector file is the first digit of the suffix followed by '00', example 100, 500, etc.
                    if (curFile.propUseCollector)
                    {
                        // Collector work is wrapped so that no failure in it changes the result of
                        // the file already created.
                        try
                        {
                            string collectorSuffix = curFile.propFileSuffix.Substring(0, 1) + "00";
                            string newfilename = curFile.propFile;
                            var suffixList = new List<String>();
                            // The folder's documents are scanned as in UpdateUsedSuffixList to
                            // learn whether the collector already exists.
                            s_window.Dispatcher.Invoke(() =>
                            {
                                int DocCount = PWWrappers.aaApi_SelectDocumentsByProjectId(pathID);
                                if (DocCount > 0)
                                {
                                    for (int i = 0; i <= DocCount - 1; i++)
                                    {
                                        String t_filename = PWWrappers.aaApi_GetDocumentStringProperty(21, i);
                                        String t_docdesc = PWWrappers.aaApi_GetDocumentStringProperty(20, i);


                                        //Test if file name matches any file in folder, if so, get the end number and add to the list
                                        if (Path.GetExtension(t_filename).ToUpper() == ".DGN")      //test file name convention again
                                        {
                                            var t_newfilename = Path.GetFileNameWithoutExtension(t_filename);
                                            if (t_newfilename.Length >= newfilename.Length + 3)
                                            {
                                                if (t_newfilename.Substring(0, newfilename.Length).ToUpper() == newfilename.ToUpper())
                                                {
                                                    suffixList.Add(t_newfilename.Substring(newfilename.Length, t_newfilename.Length - newfilename.Length));
                                                }
                                            }
                                        }

                                        //Test if file name matches any file in PW by file description, if so, get the end number and add to the list
                                        if (t_docdesc.Length >= newfilename.Length + 3)
                                        {
                                            if (t_docdesc.Substring(0, newfilename.Length).ToUpper() == newfilename.ToUpper())
                                            {
                                                var t_newdesc = t_docdesc.Substring(newfilename.Length, t_docdesc.Length - newfilename.Length);
                                                if (t_newdesc.ToUpper().EndsWith(".DGN") && t_newdesc.Length >= 7)
                                                {
                                                    t_newdesc = t_newdesc.Substring(0, t_newdesc.Length - 4);
                                                    suffixList.Add(t_newdesc);
                                                }
                                            }
                                        }
                                    }
                                }
                            });

                            //do attach if file exist
                            if (suffixList.Contains(collectorSuffix))
                            {
                                // The collector exists, so it is found by name and the new file is
                                // attached to it.
                                try
                                {
                                    updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Attaching " + curFile.propFile + curFile.propFileSuffix + ".dgn to collector file, " + curFile.propFile + collectorSuffix + ".dgn"));
                                    s_window.Dispatcher.Invoke(() =>
                                    {
                                        int DocCount = PWWrappers.aaApi_SelectDocumentsByProjectId(pathID);
                                        if (DocCount > 0)
                                        {
                                            for (int i = 0; i <= DocCount - 1; i++)
                                            {
                                                String t_filename = PWWrappers.aaApi_GetDocumentStringProperty(21, i);
                                                String collectorName = curFile.propFile + collectorSuffix + ".dgn";
                                                // The collector is matched by its exact file name,
                                                // ignoring case.
                                                if (t_filename.ToUpper() == collectorName.ToUpper())
                                                {
                                                    int t_docid = PWWrappers.aaApi_GetDocumentNumericProperty(1, i);

                                                    int workDirSettingId = 100 + 71;
                                                    System.Text.StringBuilder strVal = new System.Text.StringBuilder(1024);
                                                    bool isValid = PWWrappers.aaApi_GetUserStringSetting(workDirSettingId, strVal, 1024);
                                                    string workDir = strVal.ToString();
                                                    PWWrappers.AADOC_ITEM item;
                                                    item = new PWWrappers.AADOC_ITEM();
                                                    item.lProjectId = pathID;
                                                    item.lDocumentId = t_docid;
                                                    IntPtr itemItr = System.Runtime.InteropServices.Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PWWrappers.AADOCSELECT_ITEM)));
                                                    Marshal.StructureToPtr(item, itemItr, false);
                                                    Marshal.FreeHGlobal(itemItr); itemItr = IntPtr.Zero;
                                                    StringBuilder strDocPath = new StringBuilder(1024);
                                                    StringBuilder strDocName = new StringBuilder(1024);
                                                    // The COM application object gives access to the
                                                    // active file and to opening files for program use.
                                                    Application MyApplication = Utilities.ComApp;
                                                    //Check if the file is already opened and editable.
                                                    if (MyApplication.ActiveDesignFile.FullName.ToUpper().Contains(collectorName.ToUpper()) && MyApplication.ActiveModelReference.IsReadOnly == false)
                                                    {
                                                        // When the collector is the active editable file it
                                                        // is changed in place; otherwise it is checked out
                                                        // to the working folder, opened, attached to, saved,
                                                        // closed and checked in.
                                                        DesignFile t_miscFile = MyApplication.ActiveDesignFile;
                                                        // The new file is attached coincident, with the
                                                        // comments as logical name and new levels displayed.
                                                        Attachment t_myattachment = t_miscFile.Models[1].Attachments.AddCoincident(fullpath, "Design", "",
                                                        curFile.propComments, true);
                                                        t_myattachment.NewLevelDisplay = MsdNewLevelDisplay.msdNewLevelDisplayAlways;
                                                        t_myattachment.Rewrite();
                                                        t_miscFile.Save();
                                                    }
                                                    else
                                                    {
                                                        if (PWWrappers.aaApi_CheckOutDocument(pathID, t_docid, workDir, strDocName, (1024)))
                                                        {
                                                            DesignFile t_miscFile = MyApplication.OpenDesignFileForProgram(strDocName.ToString(), false);
                                                            Attachment t_myattachment = t_miscFile.Models[1].Attachments.AddCoincident(fullpath, "Design", "",
                                                            curFile.propComments, true);
                                                            t_myattachment.NewLevelDisplay = MsdNewLevelDisplay.msdNewLevelDisplayAlways;
                                                            t_myattachment.Rewrite();
                                                            t_miscFile.Save();

                                                            bool t_boolval = false;
                                                            long modRefPtr = t_myattachment.MdlModelRefP();            //< Returns pointer to MicroStation C Api "ModelReferenceInfo"

                                                            mdlRefFile_getBooleanParameters(
                                                                ref t_boolval,
                                                                (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                                                modRefPtr);

                                                            t_boolval = true;

                                                            if (t_boolval == false)
                                                            {
                                                                mdlRefFile_setBooleanParameters(
                                                                    t_boolval,
                                                                    (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                                                    modRefPtr);
                                                                t_myattachment.Rewrite();
                                                                t_miscFile.Save();
                                                            }

                                                            t_miscFile.Close();
                                                            PWWrappers.aaApi_CheckInDocument(pathID, t_docid);
                                                        }
                                                        else
                                                        {
                                                            //Can't check out file, it could be checked out by someone else.
                                                            //Give out warning if locked
                                                            var t_owner = "";
                                                            // When check-out fails, the holder is found through
                                                            // the check-out location and named in the warning
                                                            // when known.
                                                            if (PWWrappers.aaApi_SelectLocationsByProp(pathID, t_docid, -1, "CO", null, null) > 0)
                                                            {
                                                                int uId = PWWrappers.aaApi_GetLocationNumericProperty(5, 0); //ePWLocation_NumericPropId_PId
                                                                if (uId != 0)
                                                                {
                                                                    if (PWWrappers.aaApi_SelectUser(uId) == 1)
                                                                    {
                                                                        t_owner = PWWrappers.aaApi_GetUserStringProperty(2, 0);

                                                                    }
                                                                }
                                                            }
                                                            if (t_owner != "")
                                                            {
                                                                updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Warning, cannot open collector file to attach " + curFile.propFile + curFile.propFileSuffix + ".dgn to collector file, " + curFile.propFile + collectorSuffix + ".dgn, File checked out by " + t_owner));
                                                            }
                                                            else
                                                            {
                                                                updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Warning, cannot open collector file to attach " + curFile.propFile + curFile.propFileSuffix + ".dgn to collector file, " + curFile.propFile + collectorSuffix + ".dgn"));
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    });
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // With no collector yet, a new document is created from the same
                                // seed, titled and marked "Collector File", the new file is
                                // attached to it and it is checked in. docid and pathID are
                                // assigned again here; the main document was checked in above, so
                                // this later check-in refers to the collector.
                                s_window.Dispatcher.Invoke(() =>
                                {
                                    System.Text.StringBuilder tmpExt = new System.Text.StringBuilder();
                                    tmpExt.Append("dgn");
                                    docid = 0;
                                    int ExtID = PWWrappers.aaApi_GetFExtensionApplication(tmpExt);

                                    var t_pathname = MyGlobals.PIDPath + curFile.propBaseFolder + curFile.propFolder;
                                    pathID = PWWrappers.aaApi_GetProjectIdByNamePath(t_pathname);

                                    int prProfileId = PWWrappers.aaApi_GetWorkspaceProfileId(pathID, 0);


                                    int newid = 0;
                                    var t_filename = curFile.propFile + collectorSuffix + ".dgn";
                                    var t_docName = t_filename;
                                    var t_description = curFile.propTitle + " Collector File";
                                    StringBuilder workingFile = new StringBuilder(1024);
                                    bool t_result = PWWrappers.aaApi_CreateDocument(ref docid, pathID, 0, 0, 0, ExtID, 0,
                                    prProfileId, SeedPath, t_filename, t_docName, t_description, null, true, 0, workingFile, (1024), ref newid);
                                    if (t_result)
                                    {
                                        updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Created collector file named " + curFile.propFile + collectorSuffix + ".dgn in " + curFile.propBaseFolder + curFile.propFolder + " successfully!"));
                                        string collectorPath = workingFile.ToString();


                                        updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Attaching " + curFile.propFile + curFile.propFileSuffix + ".dgn to collector file, " + curFile.propFile + collectorSuffix + ".dgn"));
                                        Application MyApplication = Utilities.ComApp;
                                        DesignFile t_miscFile = MyApplication.OpenDesignFileForProgram(collectorPath, false);
                                        t_miscFile.Title = curFile.propTitle;
                                        t_miscFile.Comments = "Collector File";
                                        Attachment t_myattachment = t_miscFile.Models[1].Attachments.AddCoincident(fullpath, "Design", "",
                                        curFile.propComments, true);
                                        t_myattachment.NewLevelDisplay = MsdNewLevelDisplay.msdNewLevelDisplayAlways;
                                        t_myattachment.Rewrite();
                                        t_miscFile.Save();

                                        bool t_boolval = false;
                                        long modRefPtr = t_myattachment.MdlModelRefP();            //< Returns pointer to MicroStation C Api "ModelReferenceInfo"

                                        mdlRefFile_getBooleanParameters(
                                            ref t_boolval,
                                            (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                            modRefPtr);

                                        t_boolval = true;

                                        if (t_boolval == false)
                                        {
                                            mdlRefFile_setBooleanParameters(
                                                t_boolval,
                                                (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                                modRefPtr);
                                            t_myattachment.Rewrite();
                                            t_miscFile.Save();
                                        }

                                        t_miscFile.Close();
                                        PWWrappers.aaApi_CheckInDocument(pathID, docid);


                                    }
                                    else
                                    {
                                        updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Warning, could not create collector file" + curFile.propFile + collectorSuffix + ".dgn in " + curFile.propBaseFolder + curFile.propFolder + "!"));
                                    }
                                });
                            }
                        }
                        catch
                        {

                        }
                    }




                }
                else
                {
                    // Local mode copies the seed to the target without overwriting, so an existing
                    // file of that name makes creation fail with "Failed".
                    var pathname = MyGlobals.PIDPath + curFile.propBaseFolder + curFile.propFolder + curFile.propFile + curFile.propFileSuffix + ".dgn";
                    try
                    {
                        File.Copy(SeedPath, pathname, false);
                        updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Created " + curFile.propFile + curFile.propFileSuffix + ".dgn in " + curFile.propBaseFolder + curFile.propFolder + " successfully!"));

                    }
                    catch
                    {
                        MyGlobals.numcurProcess = MyGlobals.numcurProcess + 2;
                        updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed to create " + curFile.propFile + curFile.propFileSuffix + ".dgn in " + curFile.propBaseFolder + curFile.propFolder + "!"));

                        return "Failed";
                    }
                    try
                    {
                        //try to update the scale and comments for the current file

                        MyGlobals.numcurProcess = MyGlobals.numcurProcess + 1;
                        updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ",  Updating Drawing Scale, Title and Comments Properties in " + curFile.propFile + curFile.propFileSuffix + ".dgn...");
                        s_window.Dispatcher.Invoke(() =>
                        {
                            // Same property update as in PW mode, applied to the local target
                            // file.
                            var t_file = DgnFile.Create(DgnDocument.CreateForLocalFile(pathname), DgnFileOpenMode.ReadWrite).DgnFile;
                            var t_result = t_file.LoadDgnFile(out _);
                            bool isLoaded = t_file.IsLoaded;
                            bool isOpen = t_file.IsOpen;
                            DgnECInstanceCollection instances = DgnECManager.Manager.GetFileProperties(t_file, ECQueryProcessFlags.WithDefaultProperties | ECQueryProcessFlags.RemoveBaseClasses);
                            IDgnECInstance instance = null;
                            MyGlobals.numcurProcess = MyGlobals.numcurProcess + 1;

                            foreach (IDgnECInstance tmpinstance in instances)
                            {
                                instance = tmpinstance;
                                if ("DgnFileProperties" == (instance.ClassDefinition.Name))
                                {
                                    Console.WriteLine("Class name: " + instance.ClassDefinition.Name);
                                    (instance as IECNamedValueContainer).SetAsString("Comments", curFile.propComments);

                                    (instance as IECNamedValueContainer).SetAsString("Title", curFile.propTitle);
                                    instance.WriteChanges();
                                    break;
                                }
                            }

                            foreach (ModelIndex modelIndex in t_file.GetModelIndexCollection())
                            {
                                StatusInt t_stat;
                                var t_newmodel = t_file.LoadRootModelById(out t_stat, modelIndex.Id);
                                ModelInfo t_newmodelinfo = (t_newmodel as DgnModelRef).GetModelInfo();
                                t_newmodelinfo.AnnotationScaleFactor = newscale;
                                t_newmodelinfo.DefaultRefLogical = curFile.propComments;
                                t_newmodel.SetModelInfo(t_newmodelinfo);
                            }
                            var t_stat2 = t_file.ProcessChanges(DgnSaveReason.ApplInitiated);
                            t_file.Release();
                        });
                    }
                    catch
                    {
                        updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ",  Failed to update Drawing Scale, Title and Comments Properties in " + curFile.propFile + curFile.propFileSuffix + ".dgn...");
                        t_myresult = false;
                    }



                    //Attach the new file to its collector file.
                    //The suffix of a collector file is the first digit of the suffix followed by '00', example 100, 500, etc.
                    if (curFile.propUseCollector)
                    {
                        try
                        {
                            string collectorSuffix = curFile.propFileSuffix.Substring(0, 1) + "00";
                            string fullPath = MyGlobals.PIDPath + curFile.propBaseFolder + curFile.propFolder + curFile.propFile + curFile.propFileSuffix + ".dgn";
                            // The new file and its collector share the folder, so the attachments
                            // below use only the new file's name.
                            string collectorPath = MyGlobals.PIDPath + curFile.propBaseFolder + curFile.propFolder + curFile.propFile + collectorSuffix + ".dgn";
                            //Update collector file or create and open collector file
                            if (File.Exists(collectorPath))
                            {
                                try
                                {
                                    updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Attaching " + curFile.propFile + curFile.propFileSuffix + ".dgn to collector file, " + curFile.propFile + collectorSuffix + ".dgn"));
                                    s_window.Dispatcher.Invoke(() =>
                                    {
                                        DesignFile t_miscFile = Utilities.ComApp.OpenDesignFileForProgram(collectorPath, false);
                                        // AddCoincident1 attaches by file name with its elements
                                        // visible, and the attachment's display flag is set before
                                        // it is rewritten.
                                        Attachment t_myattachment = t_miscFile.Models[1].Attachments.AddCoincident1(Path.GetFileName(fullPath), "Design", "",
                                        curFile.propComments, MsdAddAttachmentFlags.msdAddAttachmentElementsVisible);
                                        t_myattachment.NewLevelDisplay = MsdNewLevelDisplay.msdNewLevelDisplayAlways;
                                        t_myattachment.DisplayFlag = true;
                                        t_myattachment.Rewrite();
                                        t_miscFile.Save();

                                        bool t_boolval = false;
                                        long modRefPtr = t_myattachment.MdlModelRefP();            //< Returns pointer to MicroStation C Api "ModelReferenceInfo"

                                        mdlRefFile_getBooleanParameters(
                                            ref t_boolval,
                                            (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                            modRefPtr);

                                        t_boolval = true;

                                        if (t_boolval == false)
                                        {
                                            mdlRefFile_setBooleanParameters(
                                                t_boolval,
                                                (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                                modRefPtr);
                                            t_myattachment.Rewrite();
                                            t_miscFile.Save();
                                        }

                                        t_miscFile.Close();
                                    });
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                try
                                {
                                    // A failed copy is reported, but the attach below is still
                                    // tried; opening a missing collector then throws and the empty
                                    // catch ignores it.
                                    File.Copy(SeedPath, collectorPath, false);
                                    updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Created collector file named " + curFile.propFile + collectorSuffix + ".dgn in " + curFile.propBaseFolder + curFile.propFolder + " successfully!"));
                                }
                                catch
                                {
                                    updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed to create collector file" + curFile.propFile + collectorSuffix + ".dgn in " + curFile.propBaseFolder + curFile.propFolder + "!"));
                                }
                                try
                                {
                                    updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Attaching " + curFile.propFile + curFile.propFileSuffix + ".dgn to collector file, " + curFile.propFile + collectorSuffix + ".dgn"));
                                    s_window.Dispatcher.Invoke(() =>
                                    {
                                        DesignFile t_miscFile = Utilities.ComApp.OpenDesignFileForProgram(collectorPath, false);
                                        t_miscFile.Title = curFile.propTitle;
                                        t_miscFile.Comments = "Collector File";
                                        Attachment t_myattachment = t_miscFile.Models[1].Attachments.AddCoincident1(Path.GetFileName(fullPath), "Design", "",
                                        curFile.propComments, MsdAddAttachmentFlags.msdAddAttachmentElementsVisible);
                                        t_myattachment.NewLevelDisplay = MsdNewLevelDisplay.msdNewLevelDisplayAlways;
                                        t_myattachment.DisplayFlag = true;
                                        t_myattachment.Rewrite();
                                        t_miscFile.Save();

                                        bool t_boolval = false;
                                        long modRefPtr = t_myattachment.MdlModelRefP();            //< Returns pointer to MicroStation C Api "ModelReferenceInfo"

                                        mdlRefFile_getBooleanParameters(
                                            ref t_boolval,
                                            (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                            modRefPtr);

                                        t_boolval = true;

                                        if (t_boolval == false)
                                        {
                                            mdlRefFile_setBooleanParameters(
                                                t_boolval,
                                                (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                                modRefPtr);
                                            t_myattachment.Rewrite();
                                            t_miscFile.Save();
                                        }

                                        t_miscFile.Close();
                                    });
                                }
                                catch
                                {
                                }
                            }

                        }

                        catch
                        {

                        }
                    }

                }
                // The result code is built from the two flags; workerthread does not read it.
                if (t_myresult == false && t_myresult2 == false)
                {
                    return "noScalenoProps";
                }
                else if (t_myresult == false)
                {
                    if (t_myresult2 == true)
                    {
                        return "noScale";
                    }
                }
                else if (t_myresult == true && t_myresult2 == false)
                {
                    return "noProps";
                }

                return "true";
            }
        }
        /// <summary>
        /// Same steps as the primary overload, for a secondary, using the secondary's own fields
        /// and the name built from the owner's code. It records itself as the last file and clears
        /// lastFile. Unlike the primary overload, a failed PW creation is not retried.
        /// </summary>
        private static string CreateFile(SOLRIMEX2ndaryFile curFile)
        {
            bool t_myresult = true;
            bool t_myresult2 = true;
            MyGlobals.lastFile = null;
            MyGlobals.lastSecondaryFile = curFile;
            int seedIndex = CreateFiles.WorkSetSeedNames.FindIndex(name => name == curFile.propSeed2);
            if (seedIndex == -1)
            {
                MyGlobals.numcurProcess = MyGlobals.numcurProcess + 2;
                updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed to get seed file, Could not create " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn in " + curFile.propBaseFolder2 + curFile.propFolder2 + "!"));
                return "noSeed";
            }
            else
            {
                // As for primaries, a path picked in the row comes first; otherwise the path at
                // the name's index in WorkSetSeedLocs is used.
                var SeedPath = curFile.propSelSeedPath2 ?? CreateFiles.WorkSetSeedLocs[seedIndex];
                int ScaleIndex = CreateFiles.AvailableScales.FindIndex(name => name == curFile.propScale2);
                double newscale;
                if (ScaleIndex == -1)
                {
                    newscale = 1;
                }
                else
                {
                    newscale = dblAvailableScales[ScaleIndex];
                }

                if (MyGlobals.isPIDPW)
                {

                    string fullpath = "";
                    int pathID = -1;
                    int docid = -1;

                    try
                    {
                        s_window.Dispatcher.Invoke(() =>
                        {
                            System.Text.StringBuilder tmpExt2 = new System.Text.StringBuilder();
                            tmpExt2.Append("dgn");
                            docid = 0;
                            int ExtID = PWWrappers.aaApi_GetFExtensionApplication(tmpExt2);

                            var t_pathname = MyGlobals.PIDPath + curFile.propBaseFolder2 + curFile.propFolder2;
                            pathID = PWWrappers.aaApi_GetProjectIdByNamePath(t_pathname);

                            int prProfileId = PWWrappers.aaApi_GetWorkspaceProfileId(pathID, 0);

                            int newid = 0;
                            var t_filename = curFile.propFile2 + curFile.propFileSuffix2 + ".dgn";
                            var t_docName = t_filename;
                            var t_description = curFile.propTitle2 + " " + curFile.propComments2;
                            StringBuilder workingFile = new StringBuilder(1024);
                            // A single attempt; a failure completes the file's steps and returns
                            // "Failed".
                            if (PWWrappers.aaApi_CreateDocument(ref docid, pathID, 0, 0, 0, ExtID, 0,
                            prProfileId, SeedPath, t_filename, t_docName, t_description, null, true, 0, workingFile, (1024), ref newid))
                            {
                                fullpath = workingFile.ToString();
                                MyGlobals.pwDoccreated = true;
                            }
                            else
                            {
                                MyGlobals.pwDoccreated = false;
                            }
                        });


                        if (MyGlobals.pwDoccreated)
                        {
                            updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Created " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn in " + curFile.propBaseFolder2 + curFile.propFolder2 + " successfully!"));
                        }
                        else
                        {
                            MyGlobals.numcurProcess = MyGlobals.numcurProcess + 2;
                            updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed to create " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn in " + curFile.propBaseFolder2 + curFile.propFolder2 + "!"));
                            return "Failed";
                        }
                    }
                    catch (Exception)
                    {
                        MyGlobals.numcurProcess = MyGlobals.numcurProcess + 2;
                        updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed to create " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn in " + curFile.propBaseFolder2 + curFile.propFolder2 + "!"));
                        return "Failed";
                    }

                    try
                    {
                        //try to update the scale and comments for the current file

                        MyGlobals.numcurProcess = MyGlobals.numcurProcess + 1;
                        updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ",  Updating Drawing Scale, Title and Comments properties in " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn...");
                        // Writes title, comments and scale into the new secondary file before it
                        // is checked in.
                        s_window.Dispatcher.Invoke(() =>
                        {
                            var t_file = DgnFile.Create(DgnDocument.CreateForLocalFile(fullpath), DgnFileOpenMode.ReadWrite).DgnFile;
                            var t_result = t_file.LoadDgnFile(out _);
                            bool isLoaded = t_file.IsLoaded;
                            bool isOpen = t_file.IsOpen;
                            DgnECInstanceCollection instances = DgnECManager.Manager.GetFileProperties(t_file, ECQueryProcessFlags.WithDefaultProperties | ECQueryProcessFlags.RemoveBaseClasses);
                            MyGlobals.numcurProcess = MyGlobals.numcurProcess + 1;
                            IDgnECInstance instance = null;

                            foreach (IDgnECInstance tmpinstance in instances)
                            {
                                instance = tmpinstance;
                                if ("DgnFileProperties" == (instance.ClassDefinition.Name))
                                {
                                    Console.WriteLine("Class name: " + instance.ClassDefinition.Name);
                                    (instance as IECNamedValueContainer).SetAsString("Comments", curFile.propComments2);

                                    (instance as IECNamedValueContainer).SetAsString("Title", curFile.propTitle2);
                                    instance.WriteChanges();
                                    break;
                                }
                            }

                            foreach (ModelIndex modelIndex in t_file.GetModelIndexCollection())
                            {
                                StatusInt t_stat;
                                var t_newmodel = t_file.LoadRootModelById(out t_stat, modelIndex.Id);
                                ModelInfo t_newmodelinfo = (t_newmodel as DgnModelRef).GetModelInfo();
                                t_newmodelinfo.AnnotationScaleFactor = newscale;
                                t_newmodelinfo.DefaultRefLogical = curFile.propComments2;
                                t_newmodel.SetModelInfo(t_newmodelinfo);
                            }
                            var t_stat2 = t_file.ProcessChanges(DgnSaveReason.ApplInitiated);
                            t_file.Release();
                        });
                    }
                    catch
                    {
                        updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ",  Failed to update Drawing Scale, Title and Comments Properties in " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn...");
                        t_myresult = false;
                    }
                    try
                    {
                        s_window.Dispatcher.Invoke(() =>
                        {
                            // Check-in of the secondary document; errors are ignored.
                            PWWrappers.aaApi_CheckInDocument(pathID, docid);
                        });
                    }
                    catch
                    {
                    }
                    //Attach the new file to its collector file.
                    //The suffix of a collector file is the first digit of the suffix followed by '00', example 100, 500, etc.

                    if (curFile.propUseCollector2)
                    {
                        // The collector suffix comes from the secondary's own suffix, so
                        // secondaries in other hundreds go to other collectors.
                        try
                        {
                            string collectorSuffix = curFile.propFileSuffix2.Substring(0, 1) + "00";
                            string newfilename = curFile.propFile2;
                            var suffixList = new List<String>();
                            s_window.Dispatcher.Invoke(() =>
                            {
                                int DocCount = PWWrappers.aaApi_SelectDocumentsByProjectId(pathID);
                                if (DocCount > 0)
                                {
                                    for (int i = 0; i <= DocCount - 1; i++)
                                    {
                                        String t_filename = PWWrappers.aaApi_GetDocumentStringProperty(21, i);
                                        String t_docdesc = PWWrappers.aaApi_GetDocumentStringProperty(20, i);


                                        //Test if file name matches any file in folder, if so, get the end number and add to the list
                                        if (Path.GetExtension(t_filename).ToUpper() == ".DGN")      //test file name convention again
                                        {
                                            var t_newfilename = Path.GetFileNameWithoutExtension(t_filename);
                                            if (t_newfilename.Length >= newfilename.Length + 3)
                                            {
                                                if (t_newfilename.Substring(0, newfilename.Length).ToUpper() == newfilename.ToUpper())
                                                {
                                                    suffixList.Add(t_newfilename.Substring(newfilename.Length, t_newfilename.Length - newfilename.Length));
                                                }
                                            }
                                        }

                                        //Test if file name matches any file in PW by file description, if so, get the end number and add to the list
                                        if (t_docdesc.Length >= newfilename.Length + 3)
                                        {
                                            if (t_docdesc.Substring(0, newfilename.Length).ToUpper() == newfilename.ToUpper())
                                            {
                                                var t_newdesc = t_docdesc.Substring(newfilename.Length, t_docdesc.Length - newfilename.Length);
                                                if (t_newdesc.ToUpper().EndsWith(".DGN") && t_newdesc.Length >= 7)
                                                {
                                                    t_newdesc = t_newdesc.Substring(0, t_newdesc.Length - 4);
                                                    suffixList.Add(t_newdesc);
                                                }
                                            }
                                        }
                                    }
                                }
                            });

                            //do attach if file exist
                            if (suffixList.Contains(collectorSuffix))
                            {
                                try
                                {
                                    updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Attaching " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn to collector file, " + curFile.propFile2 + collectorSuffix + ".dgn"));
                                    s_window.Dispatcher.Invoke(() =>
                                    {
                                        int DocCount = PWWrappers.aaApi_SelectDocumentsByProjectId(pathID);
                                        if (DocCount > 0)
                                        {
                                            for (int i = 0; i <= DocCount - 1; i++)
                                            {
                                                String t_filename = PWWrappers.aaApi_GetDocumentStringProperty(21, i);
                                                String collectorName = curFile.propFile2 + collectorSuffix + ".dgn";
                                                if (t_filename.ToUpper() == collectorName.ToUpper())
                                                {
                                                    int t_docid = PWWrappers.aaApi_GetDocumentNumericProperty(1, i);

                                                    int workDirSettingId = 100 + 71;
                                                    System.Text.StringBuilder strVal = new System.Text.StringBuilder(1024);
                                                    bool isValid = PWWrappers.aaApi_GetUserStringSetting(workDirSettingId, strVal, 1024);
                                                    string workDir = strVal.ToString();
                                                    PWWrappers.AADOC_ITEM item;
                                                    item = new PWWrappers.AADOC_ITEM();
                                                    item.lProjectId = pathID;
                                                    item.lDocumentId = t_docid;
                                                    IntPtr itemItr = System.Runtime.InteropServices.Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PWWrappers.AADOCSELECT_ITEM)));
                                                    Marshal.StructureToPtr(item, itemItr, false);
                                                    Marshal.FreeHGlobal(itemItr); itemItr = IntPtr.Zero;
                                                    StringBuilder strDocPath = new StringBuilder(1024);
                                                    StringBuilder strDocName = new StringBuilder(1024);
                                                    Application MyApplication;
                                                    MyApplication = Utilities.ComApp;
                                                    //Check if the file is already opened and editable.
                                                    if (MyApplication.ActiveDesignFile.FullName.ToUpper().Contains(collectorName.ToUpper()) && MyApplication.ActiveModelReference.IsReadOnly == false)
                                                    {
                                                        // As for primaries, an active editable collector is
                                                        // changed in place.
                                                        DesignFile t_miscFile = MyApplication.ActiveDesignFile;
                                                        Attachment t_myattachment = t_miscFile.Models[1].Attachments.AddCoincident(fullpath, "Design", "",
                                                        curFile.propComments2, true);

                                                        t_myattachment.NewLevelDisplay = MsdNewLevelDisplay.msdNewLevelDisplayAlways;
                                                        t_myattachment.Rewrite();
                                                        t_miscFile.Save();
                                                    }
                                                    else
                                                    {
                                                        // Otherwise the collector is checked out, changed,
                                                        // saved, closed and checked in.
                                                        if (PWWrappers.aaApi_CheckOutDocument(pathID, t_docid, workDir, strDocName, (1024)))
                                                        {
                                                            DesignFile t_miscFile = MyApplication.OpenDesignFileForProgram(strDocName.ToString(), false);
                                                            Attachment t_myattachment = t_miscFile.Models[1].Attachments.AddCoincident(fullpath, "Design", "",
                                                            curFile.propComments2, true);
                                                            t_myattachment.NewLevelDisplay = MsdNewLevelDisplay.msdNewLevelDisplayAlways;
                                                            t_myattachment.Rewrite();
                                                            t_miscFile.Save();

                                                            bool t_boolval = false;
                                                            long modRefPtr = t_myattachment.MdlModelRefP();            //< Returns pointer to MicroStation C Api "ModelReferenceInfo"

                                                            mdlRefFile_getBooleanParameters(
                                                                ref t_boolval,
                                                                (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                                                modRefPtr);

                                                            t_boolval = true;

                                                            if (t_boolval == false)
                                                            {
                                                                mdlRefFile_setBooleanParameters(
                                                                    t_boolval,
                                                                    (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                                                    modRefPtr);
                                                                t_myattachment.Rewrite();
                                                                t_miscFile.Save();
                                                            }

                                                            t_miscFile.Close();
                                                            PWWrappers.aaApi_CheckInDocument(pathID, t_docid);
                                                        }
                                                        else
                                                        {
                                                            //Give out warning if locked
                                                            var t_owner = "";
                                                            if (PWWrappers.aaApi_SelectLocationsByProp(pathID, t_docid, -1, "CO", null, null) > 0)
                                                            {
                                                                int uId = PWWrappers.aaApi_GetLocationNumericProperty(5, 0); //ePWLocation_NumericPropId_PId
                                                                if (uId != 0)
                                                                {
                                                                    if (PWWrappers.aaApi_SelectUser(uId) == 1)
                                                                    {
                                                                        t_owner = PWWrappers.aaApi_GetUserStringProperty(2, 0);

                                                                    }
                                                                }
                                                            }
                                                            if (t_owner != "")
                                                            {
                                                                updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Warning, cannot open collector file to attach " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn to collector file, " + curFile.propFile2 + collectorSuffix + ".dgn, File checked out by " + t_owner));
                                                            }
                                                            else
                                                            {
                                                                updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Warning, cannot open collector file to attach " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn to collector file, " + curFile.propFile2 + collectorSuffix + ".dgn"));
                                                            }

                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    });
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                // Creates the missing collector for a secondary; docid and pathID
                                // are reassigned as in the primary overload.
                                s_window.Dispatcher.Invoke(() =>
                                {
                                    System.Text.StringBuilder tmpExt = new System.Text.StringBuilder();
                                    tmpExt.Append("dgn");
                                    docid = 0;
                                    int ExtID = PWWrappers.aaApi_GetFExtensionApplication(tmpExt);
                                    var t_pathname = MyGlobals.PIDPath + curFile.propBaseFolder2 + curFile.propFolder2;
                                    pathID = PWWrappers.aaApi_GetProjectIdByNamePath(t_pathname);
                                    int prProfileId = PWWrappers.aaApi_GetWorkspaceProfileId(pathID, 0);
                                    int newid = 0;
                                    var t_filename = curFile.propFile2 + collectorSuffix + ".dgn";
                                    var t_docName = t_filename;
                                    var t_description = curFile.propTitle2 + " Collector File";
                                    StringBuilder workingFile = new StringBuilder(1024);
                                    if (PWWrappers.aaApi_CreateDocument(ref docid, pathID, 0, 0, 0, ExtID, 0,
                                    prProfileId, SeedPath, t_filename, t_docName, t_description, null, true, 0, workingFile, (1024), ref newid))
                                    {
                                        updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Created collector file named " + curFile.propFile2 + collectorSuffix + ".dgn in " + curFile.propBaseFolder2 + curFile.propFolder2 + " successfully!"));
                                        string collectorPath = workingFile.ToString();
                                        updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Attaching " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn to collector file, " + curFile.propFile2 + collectorSuffix + ".dgn"));
                                        Application MyApplication = Utilities.ComApp;
                                        DesignFile t_miscFile = MyApplication.OpenDesignFileForProgram(collectorPath, false);
                                        t_miscFile.Title = curFile.propTitle2;
                                        t_miscFile.Comments = "Collector File";
                                        Attachment t_myattachment = t_miscFile.Models[1].Attachments.AddCoincident(fullpath, "Design", "",
                                        curFile.propComments2, true);
                                        t_myattachment.NewLevelDisplay = MsdNewLevelDisplay.msdNewLevelDisplayAlways;
                                        t_myattachment.Rewrite();
                                        t_miscFile.Save();

                                        bool t_boolval = false;
                                        long modRefPtr = t_myattachment.MdlModelRefP();            //< Returns pointer to MicroStation C Api "ModelReferenceInfo"

                                        mdlRefFile_getBooleanParameters(
                                            ref t_boolval,
                                            (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                            modRefPtr);

                                        t_boolval = true;

                                        if (t_boolval == false)
                                        {
                                            mdlRefFile_setBooleanParameters(
                                                t_boolval,
                                                (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                                modRefPtr);
                                            t_myattachment.Rewrite();
                                            t_miscFile.Save();
                                        }

                                        t_miscFile.Close();
                                        PWWrappers.aaApi_CheckInDocument(pathID, docid);
                                    }
                                    else
                                    {
                                        updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Warning, could not create collector file" + curFile.propFile2 + collectorSuffix + ".dgn in " + curFile.propBaseFolder2 + curFile.propFolder2 + "!"));
                                    }
                                });
                            }
                        }
                        catch
                        {

                        }
                    }




                }
                else
                {
                    // Local mode copies the seed without overwriting, so an existing file of that
                    // name fails the secondary.
                    var fullpath = MyGlobals.PIDPath + curFile.propBaseFolder2 + curFile.propFolder2 + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn";
                    try
                    {
                        File.Copy(SeedPath, fullpath, false);
                        updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Created " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn in " + curFile.propBaseFolder2 + curFile.propFolder2 + " successfully!"));
                    }
                    catch
                    {
                        MyGlobals.numcurProcess = MyGlobals.numcurProcess + 2;
                        updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed to create " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn in " + curFile.propBaseFolder2 + curFile.propFolder2 + "!"));
                        return "Failed";
                    }
                    try
                    {
                        //try to update the scale and comments for the current file

                        MyGlobals.numcurProcess = MyGlobals.numcurProcess + 1;
                        updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ",  Updating Drawing Scale, Title and Comments Properties in " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn...");
                        s_window.Dispatcher.Invoke(() =>
                        {
                            // Same local property update as for primaries, with the secondary's
                            // comments and title.
                            var t_file = DgnFile.Create(DgnDocument.CreateForLocalFile(fullpath), DgnFileOpenMode.ReadWrite).DgnFile;
                            var t_result = t_file.LoadDgnFile(out _);
                            bool isLoaded = t_file.IsLoaded;
                            bool isOpen = t_file.IsOpen;
                            DgnECInstanceCollection instances = DgnECManager.Manager.GetFileProperties(t_file, ECQueryProcessFlags.WithDefaultProperties | ECQueryProcessFlags.RemoveBaseClasses);
                            IDgnECInstance instance = null;
                            MyGlobals.numcurProcess = MyGlobals.numcurProcess + 1;
                            foreach (IDgnECInstance tmpinstance in instances)
                            {
                                instance = tmpinstance;
                                if ("DgnFileProperties" == (instance.ClassDefinition.Name))
                                {
                                    Console.WriteLine("Class name: " + instance.ClassDefinition.Name);
                                    (instance as IECNamedValueContainer).SetAsString("Comments", curFile.propComments2);
                                    (instance as IECNamedValueContainer).SetAsString("Title", curFile.propTitle2);
                                    instance.WriteChanges();
                                    break;
                                }
                            }

                            foreach (ModelIndex modelIndex in t_file.GetModelIndexCollection())
                            {
                                StatusInt t_stat;
                                var t_newmodel = t_file.LoadRootModelById(out t_stat, modelIndex.Id);
                                ModelInfo t_newmodelinfo = (t_newmodel as DgnModelRef).GetModelInfo();
                                t_newmodelinfo.AnnotationScaleFactor = newscale;
                                t_newmodelinfo.DefaultRefLogical = curFile.propComments2;
                                t_newmodel.SetModelInfo(t_newmodelinfo);
                            }
                            var t_stat2 = t_file.ProcessChanges(DgnSaveReason.ApplInitiated);
                            t_file.Release();
                        });
                    }
                    catch
                    {
                        updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ",  Failed to update Drawing Scale, Title and Comments Properties in " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn...");
                        t_myresult = false;
                    }

                    if (curFile.propUseCollector2)
                    {
                        try
                        {
                            string collectorSuffix = curFile.propFileSuffix2.Substring(0, 1) + "00";
                            // The collector sits next to the secondary file in its own target
                            // folder.
                            string collectorPath = MyGlobals.PIDPath + curFile.propBaseFolder2 + curFile.propFolder2 + curFile.propFile2 + collectorSuffix + ".dgn";

                            //Update collector file or create and open collector file
                            if (File.Exists(collectorPath))
                            {
                                try
                                {
                                    updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Attaching " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn to collector file, " + curFile.propFile2 + collectorSuffix + ".dgn"));
                                    s_window.Dispatcher.Invoke(() =>
                                    {
                                        DesignFile t_miscFile = Utilities.ComApp.OpenDesignFileForProgram(collectorPath, false);
                                        Attachment t_myattachment = t_miscFile.Models[1].Attachments.AddCoincident1(Path.GetFileName(fullpath), "Design", "",
                                        curFile.propComments2, MsdAddAttachmentFlags.msdAddAttachmentElementsVisible);
                                        t_myattachment.NewLevelDisplay = MsdNewLevelDisplay.msdNewLevelDisplayAlways;
                                        t_myattachment.DisplayFlag = true;
                                        t_myattachment.Rewrite();
                                        t_miscFile.Save();

                                        bool t_boolval = false;
                                        long modRefPtr = t_myattachment.MdlModelRefP();            //< Returns pointer to MicroStation C Api "ModelReferenceInfo"

                                        mdlRefFile_getBooleanParameters(
                                            ref t_boolval,
                                            (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                            modRefPtr);

                                        t_boolval = true;

                                        if (t_boolval == false)
                                        {
                                            mdlRefFile_setBooleanParameters(
                                                t_boolval,
                                                (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                                modRefPtr);
                                            t_myattachment.Rewrite();
                                            t_miscFile.Save();
                                        }

                                        t_miscFile.Close();
                                    });
                                }
                                catch
                                {
                                }
                            }
                            else
                            {
                                try
                                {
                                    // A failed copy is reported, and the attach is still tried
                                    // below.
                                    File.Copy(SeedPath, collectorPath, false);
                                    updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Created collector file named " + curFile.propFile2 + collectorSuffix + ".dgn in " + curFile.propBaseFolder2 + curFile.propFolder2 + " successfully!"));
                                }
                                catch
                                {
                                    updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed to create collector file" + curFile.propFile2 + collectorSuffix + ".dgn in " + curFile.propBaseFolder2 + curFile.propFolder2 + "!"));
                                }
                                try
                                {
                                    updateProgressBar(MyGlobals.numcurProcess, string.Format("Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Attaching " + curFile.propFile2 + curFile.propFileSuffix2 + ".dgn to collector file, " + curFile.propFile2 + collectorSuffix + ".dgn"));
                                    s_window.Dispatcher.Invoke(() =>
                                    {
                                        DesignFile t_miscFile = Utilities.ComApp.OpenDesignFileForProgram(collectorPath, false);
                                        t_miscFile.Title = curFile.propTitle2;
                                        t_miscFile.Comments = "Collector File";
                                        Attachment t_myattachment = t_miscFile.Models[1].Attachments.AddCoincident1(Path.GetFileName(fullpath), "Design", "",
                                        curFile.propComments2, MsdAddAttachmentFlags.msdAddAttachmentElementsVisible);
                                        t_myattachment.NewLevelDisplay = MsdNewLevelDisplay.msdNewLevelDisplayAlways;
                                        t_myattachment.DisplayFlag = true;
                                        t_myattachment.Rewrite();
                                        t_miscFile.Save();

                                        bool t_boolval = false;
                                        long modRefPtr = t_myattachment.MdlModelRefP();            //< Returns pointer to MicroStation C Api "ModelReferenceInfo"

                                        mdlRefFile_getBooleanParameters(
                                            ref t_boolval,
                                            (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                            modRefPtr);

                                        t_boolval = true;

                                        if (t_boolval == false)
                                        {
                                            mdlRefFile_setBooleanParameters(
                                                t_boolval,
                                                (int)RefBooleanParams.REFERENCE_USEANNOTATIONSCALE,
                                                modRefPtr);
                                            t_myattachment.Rewrite();
                                            t_miscFile.Save();
                                        }

                                        t_miscFile.Close();
                                    });
                                }
                                catch
                                {
                                }
                            }

                        }

                        catch
                        {

                        }
                    }

                }
                // Same result mapping as the primary overload.
                if (t_myresult == false && t_myresult2 == false)
                {
                    return "noScalenoProps";
                }
                else if (t_myresult == false)
                {
                    if (t_myresult2 == true)
                    {
                        return "noScale";
                    }
                }
                else if (t_myresult == true && t_myresult2 == false)
                {
                    return "noProps";
                }

                return "true";
            }
        }
        /// <summary>
        /// Rebuilds the results box from MyGlobals.results, one paragraph per line: a line
        /// containing "FAILED" in any case is red, one containing "WARNING" dark orange, others
        /// black. Each line is added at the end of the document as its own range so its colour
        /// applies to it alone.
        /// </summary>
        private static void formatResults()
        {
            s_window.txtResults.SelectAll();
            s_window.txtResults.Selection.Text = "";

            string[] stringSeparators = new string[] { "\r\n", "\r", "\n" };
            // Any of the three line-break forms splits lines; the results text itself joins
            // messages with " \n".
            string[] lines = MyGlobals.results.Split(stringSeparators, StringSplitOptions.None);

            foreach (var line in lines)
            {
                // The "FAILED" test comes first, so a line with both words is red.
                if (line.ToUpper().Contains("FAILED"))
                {
                    TextRange textRange1 = new TextRange(s_window.txtResults.Document.ContentEnd, s_window.txtResults.Document.ContentEnd);
                    textRange1.Text = line + Convert.ToChar(11);
                    textRange1.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Red);
                }
                else if (line.ToUpper().Contains("WARNING"))
                {
                    TextRange textRange1 = new TextRange(s_window.txtResults.Document.ContentEnd, s_window.txtResults.Document.ContentEnd);
                    textRange1.Text = line + Convert.ToChar(11);
                    textRange1.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.DarkOrange);
                }
                else
                {
                    TextRange textRange1 = new TextRange(s_window.txtResults.Document.ContentEnd, s_window.txtResults.Document.ContentEnd);
                    textRange1.Text = line + Convert.ToChar(11);
                    textRange1.ApplyPropertyValue(TextElement.ForegroundProperty, Brushes.Black);
                }
            }
        }

        /// <summary>
        /// Opens the last attempted primary file after a run when the setting is on. PW mode runs
        /// on the UI thread, finds the folder by its full PW path, looks for a document whose name
        /// or description matches name plus suffix, and opens it: in place when already active and
        /// editable, after check-out otherwise, naming the holder when check-out fails. Local mode
        /// opens the file when it exists.
        /// </summary>
        private static void openlastFile(SOLRIMEXFile lastFile)
        {
            if (MyGlobals.isPIDPW)
            {
                s_window.Dispatcher.Invoke(() =>
                {
                    bool t_fileExists = false;
                    var lastFileName = lastFile.propFile + lastFile.propFileSuffix + ".dgn";
                    System.Text.StringBuilder curProjectpath = new System.Text.StringBuilder(1024);
                    PWWrappers.aaApi_GetProjectNamePath2(MyGlobals.PIDFolderID, false, '\\', curProjectpath, (1024));
                    var t_pathname = curProjectpath.ToString() + @"\" + lastFile.propBaseFolder + lastFile.propFolder;
                    var checkfile = lastFile.propFile + lastFile.propFileSuffix;
                    var t_tempid = PWWrappers.aaApi_GetProjectIdByNamePath(t_pathname);
                    // A missing folder ends the search with a message in the progress text.
                    if (t_tempid == -1)
                    {
                        updateProgressBar(MyGlobals.numcurFile, string.Format("Failed to find last created file, folder missing, can not open last created file per user settings"));
                        return;
                    }
                    int DocCount = PWWrappers.aaApi_SelectDocumentsByProjectId(t_tempid);
                    if (DocCount > 0)
                    {
                        for (int i = 0; i <= DocCount - 1; i++)
                        {
                            string t_filename = "";
                            String t_filename2 = PWWrappers.aaApi_GetDocumentStringProperty(21, i);
                            String t_docdesc = PWWrappers.aaApi_GetDocumentStringProperty(20, i);
                            int t_tempdocid = PWWrappers.aaApi_GetDocumentNumericProperty(1, i);


                            //Test if file name matches the last created file
                            if (Path.GetExtension(t_filename2).ToUpper() == ".DGN")      //test file name convention again
                            {
                                t_filename = Path.GetFileNameWithoutExtension(t_filename2);
                                // The name match compares the name without its extension, ignoring
                                // case.
                                if (t_filename.ToUpper() == checkfile.ToUpper())
                                {
                                    t_fileExists = true;
                                }
                            }

                            //Test if the PW file description matches the last created file
                            if (t_fileExists == false)
                            {
                                // A description at least three characters longer than the name and
                                // containing ".DGN" loses its last four characters before the
                                // comparison: "123456_GEN101.dgn" becomes "123456_GEN101".
                                if (t_docdesc.Length >= checkfile.Length + 3)
                                {
                                    if (t_docdesc.ToUpper().Contains(".DGN"))
                                    {
                                        t_docdesc = t_docdesc.Substring(0, t_docdesc.Length - 4);
                                    }
                                    if (t_docdesc.ToUpper() == checkfile.ToUpper())
                                    {
                                        t_fileExists = true;
                                    }
                                }
                            }

                            // The first match is opened, and the loop stops at the break below.
                            if (t_fileExists)
                            {
                                //Download the file for MicroStation to open using the specified copy to path and permission level so that the file can be opened for edit.
                                int workDirSettingId = 100 + 71;
                                System.Text.StringBuilder strVal = new System.Text.StringBuilder(1024);
                                bool isValid = PWWrappers.aaApi_GetUserStringSetting(workDirSettingId, strVal, 1024);
                                string workDir = strVal.ToString();
                                PWWrappers.AADOC_ITEM item;
                                item = new PWWrappers.AADOC_ITEM();
                                item.lProjectId = t_tempid;
                                item.lDocumentId = t_tempdocid;
                                IntPtr itemItr = System.Runtime.InteropServices.Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PWWrappers.AADOCSELECT_ITEM)));
                                Marshal.StructureToPtr(item, itemItr, false);
                                Marshal.FreeHGlobal(itemItr); itemItr = IntPtr.Zero;
                                StringBuilder strDocPath = new StringBuilder(1024);
                                StringBuilder strDocName = new StringBuilder(1024);
                                Application MyApplication;
                                MyApplication = Utilities.ComApp;
                                //Check if the file is already opened and editable. As in it's the last file created
                                if (MyApplication.ActiveDesignFile.FullName.ToUpper().Contains(t_filename.ToUpper()) && MyApplication.ActiveModelReference.IsReadOnly == false)
                                {
                                    DesignFile t_miscFile = MyApplication.ActiveDesignFile;
                                    updateProgressBar(MyGlobals.numcurFile, string.Format("Last created file already opened, " + MyApplication.ActiveDesignFile.Name));
                                }
                                else
                                {
                                    // The file is checked out to the working folder before
                                    // MicroStation opens it for editing.
                                    if (PWWrappers.aaApi_CheckOutDocument(t_tempid, t_tempdocid, workDir, strDocName, (1024)))
                                    {
                                        DesignFile t_miscFile = MyApplication.OpenDesignFile(strDocName.ToString(), false, MsdV7Action.msdV7ActionAskUser);
                                        updateProgressBar(MyGlobals.numcurFile, string.Format("Checked out and opened Last created file, " + t_miscFile.Name));
                                    }
                                    else
                                    {
                                        //Give out warning if locked
                                        var t_owner = "";
                                        // The holder of the check-out is looked up and named in
                                        // the message when found.
                                        if (PWWrappers.aaApi_SelectLocationsByProp(t_tempid, t_tempdocid, -1, "CO", null, null) > 0)
                                        {
                                            int uId = PWWrappers.aaApi_GetLocationNumericProperty(5, 0); //ePWLocation_NumericPropId_PId
                                            if (uId != 0)
                                            {
                                                if (PWWrappers.aaApi_SelectUser(uId) == 1)
                                                {
                                                    t_owner = PWWrappers.aaApi_GetUserStringProperty(2, 0);

                                                }
                                            }
                                        }
                                        if (t_owner != "")
                                        {
                                            updateProgressBar(MyGlobals.numcurFile, string.Format("Failed to Check out and open Last created file, " + lastFile.propFile + lastFile.propFileSuffix + ".dgn" + ", File checked out by " + t_owner));
                                        }
                                        else
                                        {
                                            updateProgressBar(MyGlobals.numcurFile, string.Format("Failed to Check out and open Last created file, " + lastFile.propFile + lastFile.propFileSuffix + ".dgn"));
                                        }
                                    }
                                }
                                break;
                            }
                        }

                    }
                    else
                    {
                        // A folder with no documents gets the "failed to find" message.
                        updateProgressBar(MyGlobals.numcurFile, string.Format("Failed to find last created file, can not open last created file per user settings"));
                        return;
                    }
                });


            }
            else
            {
                var pathname = MyGlobals.PIDPath + lastFile.propBaseFolder + lastFile.propFolder + lastFile.propFile + lastFile.propFileSuffix + ".dgn";
                // The local path is built as in CreateFile, so a renamed or moved file is reported
                // as not found.
                if (File.Exists(pathname))
                {
                    try
                    {
                        s_window.Dispatcher.Invoke(() =>
                        {
                            Utilities.ComApp.OpenDesignFile(pathname, false, MsdV7Action.msdV7ActionAskUser);
                            updateProgressBar(MyGlobals.numcurFile, string.Format("Opened last created file, " + lastFile.propFile + lastFile.propFileSuffix + ".dgn"));
                        });
                    }
                    catch (Exception)
                    {
                        updateProgressBar(MyGlobals.numcurFile, string.Format("Failed to open last created file per user settings"));
                    }
                }
                else
                {
                    updateProgressBar(MyGlobals.numcurFile, string.Format("Failed to find last created file, can not open last created file per user settings"));
                    return;
                }
            }
        }
        /// <summary>
        /// Same as the primary overload for a secondary; its messages use the name with suffix and
        /// extension.
        /// </summary>
        private static void openlastFile(SOLRIMEX2ndaryFile lastFile)
        {
            if (MyGlobals.isPIDPW)
            {
                s_window.Dispatcher.Invoke(() =>
                {
                    bool t_fileExists = false;
                    var lastFileName = lastFile.propFile2 + lastFile.propFileSuffix2 + ".dgn";
                    System.Text.StringBuilder curProjectpath = new System.Text.StringBuilder(1024);
                    PWWrappers.aaApi_GetProjectNamePath2(MyGlobals.PIDFolderID, false, '\\', curProjectpath, (1024));
                    var t_pathname = curProjectpath.ToString() + @"\" + lastFile.propBaseFolder2 + lastFile.propFolder2;
                    var checkfile = lastFile.propFile2 + lastFile.propFileSuffix2;
                    var t_tempid = PWWrappers.aaApi_GetProjectIdByNamePath(t_pathname);
                    if (t_tempid == -1)
                    {
                        updateProgressBar(MyGlobals.numcurFile, string.Format("Failed to find last created file, folder missing, can not open last created file per user settings"));
                        return;
                    }
                    int DocCount = PWWrappers.aaApi_SelectDocumentsByProjectId(t_tempid);
                    if (DocCount > 0)
                    {
                        for (int i = 0; i <= DocCount - 1; i++)
                        {
                            string t_filename = "";
                            String t_filename2 = PWWrappers.aaApi_GetDocumentStringProperty(21, i);
                            String t_docdesc = PWWrappers.aaApi_GetDocumentStringProperty(20, i);
                            int t_tempdocid = PWWrappers.aaApi_GetDocumentNumericProperty(1, i);


                            //Test if file name matches the last created file
                            if (Path.GetExtension(t_filename2).ToUpper() == ".DGN")      //test file name convention again
                            {
                                t_filename = Path.GetFileNameWithoutExtension(t_filename2);
                                if (t_filename.ToUpper() == checkfile.ToUpper())
                                {
                                    t_fileExists = true;
                                }
                            }

                            //Test if the PW file description matches the last created file
                            if (t_fileExists == false)
                            {
                                if (t_docdesc.Length >= checkfile.Length + 3)
                                {
                                    if (t_docdesc.ToUpper().Contains(".DGN"))
                                    {
                                        t_docdesc = t_docdesc.Substring(0, t_docdesc.Length - 4);
                                    }
                                    if (t_docdesc.ToUpper() == checkfile.ToUpper())
                                    {
                                        t_fileExists = true;
                                    }
                                }
                            }

                            if (t_fileExists)
                            {
                                //Download the file for MicroStation to open using the specified copy to path and permission level so that the file can be opened for edit.
                                int workDirSettingId = 100 + 71;
                                System.Text.StringBuilder strVal = new System.Text.StringBuilder(1024);
                                bool isValid = PWWrappers.aaApi_GetUserStringSetting(workDirSettingId, strVal, 1024);
                                string workDir = strVal.ToString();
                                PWWrappers.AADOC_ITEM item;
                                item = new PWWrappers.AADOC_ITEM();
                                item.lProjectId = t_tempid;
                                item.lDocumentId = t_tempdocid;
                                IntPtr itemItr = System.Runtime.InteropServices.Marshal.AllocHGlobal(Marshal.SizeOf(typeof(PWWrappers.AADOCSELECT_ITEM)));
                                Marshal.StructureToPtr(item, itemItr, false);
                                Marshal.FreeHGlobal(itemItr); itemItr = IntPtr.Zero;
                                StringBuilder strDocPath = new StringBuilder(1024);
                                StringBuilder strDocName = new StringBuilder(1024);
                                Application MyApplication;
                                MyApplication = Utilities.ComApp;
                                //Check if the file is already opened and editable. As in it's the last file created
                                if (MyApplication.ActiveDesignFile.FullName.ToUpper().Contains(t_filename.ToUpper()) && MyApplication.ActiveModelReference.IsReadOnly == false)
                                {
                                    DesignFile t_miscFile = MyApplication.ActiveDesignFile;
                                    updateProgressBar(MyGlobals.numcurFile, string.Format("Last created file already opened, " + MyApplication.ActiveDesignFile.Name));
                                }
                                else
                                {
                                    if (PWWrappers.aaApi_CheckOutDocument(t_tempid, t_tempdocid, workDir, strDocName, (1024)))
                                    {
                                        DesignFile t_miscFile = MyApplication.OpenDesignFile(strDocName.ToString(), false, MsdV7Action.msdV7ActionAskUser);
                                        updateProgressBar(MyGlobals.numcurFile, string.Format("Checked out and opened Last created file, " + t_miscFile.Name));
                                    }
                                    else
                                    {
                                        //Give out warning if locked
                                        var t_owner = "";
                                        if (PWWrappers.aaApi_SelectLocationsByProp(t_tempid, t_tempdocid, -1, "CO", null, null) > 0)
                                        {
                                            int uId = PWWrappers.aaApi_GetLocationNumericProperty(5, 0); //ePWLocation_NumericPropId_PId
                                            if (uId != 0)
                                            {
                                                if (PWWrappers.aaApi_SelectUser(uId) == 1)
                                                {
                                                    t_owner = PWWrappers.aaApi_GetUserStringProperty(2, 0);

                                                }
                                            }
                                        }
                                        if (t_owner != "")
                                        {
                                            updateProgressBar(MyGlobals.numcurFile, string.Format("Failed to Check out and open Last created file, " + lastFileName + ", File checked out by " + t_owner));
                                        }
                                        else
                                        {
                                            updateProgressBar(MyGlobals.numcurFile, string.Format("Failed to Check out and open Last created file, " + lastFileName));
                                        }
                                    }
                                }
                                break;
                            }
                        }

                    }
                    else
                    {
                        updateProgressBar(MyGlobals.numcurFile, string.Format("Failed to find last created file, can not open last created file per user settings"));
                        return;
                    }
                });


            }
            else
            {
                var pathname = MyGlobals.PIDPath + lastFile.propBaseFolder2 + lastFile.propFolder2 + lastFile.propFile2 + lastFile.propFileSuffix2 + ".dgn";
                if (File.Exists(pathname))
                {
                    try
                    {
                        s_window.Dispatcher.Invoke(() =>
                        {
                            Utilities.ComApp.OpenDesignFile(pathname, false, MsdV7Action.msdV7ActionAskUser);

                            updateProgressBar(MyGlobals.numcurFile, string.Format("Opened last created file, " + lastFile.propFile2 + lastFile.propFileSuffix2 + ".dgn"));
                        });
                    }
                    catch (Exception)
                    {
                        updateProgressBar(MyGlobals.numcurFile, string.Format("Failed to open last created file per user settings"));
                    }
                }
                else
                {
                    updateProgressBar(MyGlobals.numcurFile, string.Format("Failed to find last created file, can not open last created file per user settings"));
                    return;
                }
            }
        }
        /// <summary>
        /// Sets the bar and the status text on the UI thread and appends the text to
        /// MyGlobals.results as a new line, which formatResults colours later. Dispatcher.Invoke
        /// runs the work at once when called from the UI thread and makes the worker wait when
        /// called from it.
        /// </summary>
        private static void updateProgressBar(double percent, string text)
        {
            s_window.Dispatcher.Invoke(() =>
            {
                s_window.progressBar1.Value = percent;
                s_window.txtProgress.Text = text;
                MyGlobals.results = MyGlobals.results + " \n" + text;
            });
        }
        /// <summary>
        /// After a run, unticks rows that were ticked and resets their colours, details and suffix;
        /// their secondaries and counts stay. Every row's suffix box is greyed.
        /// </summary>
        private static void checkoffcreatedFile()
        {
            foreach (SOLRIMEXFile curfile in FileList)
            {
                curfile.propSuffixValidationColor = Colors.LightGray;
                if (curfile.propCreate)
                {
                    curfile.propCreate = false;
                    curfile.propBackgroundColor = Colors.LightGray;
                    curfile.propTextboxFocus = false;
                    curfile.propShowRowDetails = false;
                    curfile.propExpandValue = "+";
                    curfile.propExpandVisibility = false;
                    curfile.propValidationColor = Colors.LightGray;
                    curfile.propFileSuffix = "";
                    curfile.propSuffixValidationColor = Colors.LightGray;
                }
            }
        }
        /// <summary>
        /// Runs the creation pass on a pool thread. The file total is the sum of counts of ticked
        /// rows, and the bar gets three steps per file plus one: rows with counts 1 and 3 give 4
        /// files and a maximum of 13. Each primary, then its secondaries, is created or reported by
        /// colour; afterwards the last attempted file may be opened and the rows are unticked.
        /// </summary>
        internal void workerthread(string e)
        {
            MyGlobals.numFiles = 0;
            MyGlobals.numcurFile = 0;
            MyGlobals.numProcesstotal = 0;
            MyGlobals.numcurProcess = 0;
            foreach (SOLRIMEXFile curfile in FileList)
            {
                if (curfile.propCreate)
                {
                    // propNoFiles counts the primary and its secondaries together.
                    MyGlobals.numFiles = MyGlobals.numFiles + curfile.propNoFiles;
                }
            }
            MyGlobals.numProcesstotal = MyGlobals.numFiles * 3 + 1;
            s_window.Dispatcher.Invoke(() =>
            {
                s_window.progressBar1.Minimum = 0;
                s_window.progressBar1.Maximum = MyGlobals.numProcesstotal;
            });


            foreach (SOLRIMEXFile curfile in FileList)
            {
                if (curfile.propCreate == true)
                {
                    // The bar leaves its indeterminate state when the first file starts.
                    if (MyGlobals.numcurFile == 0)
                    {
                        s_window.Dispatcher.Invoke(() =>
                        {
                            s_window.progressBar1.IsIndeterminate = false;
                        });
                    }
                    MyGlobals.numcurFile = MyGlobals.numcurFile + 1;
                    MyGlobals.numcurProcess = MyGlobals.numcurProcess + 1;
                    updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", " + curfile.propFile + curfile.propFileSuffix + ".dgn...");
                    // A file is created only when its folder check gave Transparent and its seed
                    // is not red; a skipped file takes its two remaining steps at once.
                    if (curfile.propValidationColor == Colors.Transparent && curfile.propSeedValidationColor != Colors.Red)
                    {
                        CreateFile(curfile);
                    }
                    else
                    {
                        MyGlobals.numcurProcess = MyGlobals.numcurProcess + 2;
                        // Red means a missing folder and Orange no write access; with neither, a
                        // red seed gives the seed message. Any other folder colour with a good
                        // seed logs nothing.
                        if (curfile.propValidationColor == Colors.Red)
                        {
                            updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed, Cannot create " + curfile.propFile + curfile.propFileSuffix + ".dgn in " + curfile.propBaseFolder + curfile.propFolder + " because the directory does not exist!");
                        }
                        else if (curfile.propValidationColor == Colors.Orange)
                        {
                            updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed, Cannot create " + curfile.propFile + curfile.propFileSuffix + ".dgn in " + curfile.propBaseFolder + curfile.propFolder + " due to write access restriction!");
                        }
                        else if (curfile.propSeedValidationColor == Colors.Red)
                        {
                            updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed, Cannot create " + curfile.propFile + curfile.propFileSuffix + ".dgn in " + curfile.propBaseFolder + curfile.propFolder + "  due to valid seed file not being selected!");
                        }
                    }
                    // Secondaries are walked in order; the count from propNoFiles matches them
                    // when processTBListFocus kept both in step.
                    foreach (SOLRIMEX2ndaryFile curfile2 in curfile.propSecondaryFiles)
                    {
                        MyGlobals.numcurFile = MyGlobals.numcurFile + 1;
                        MyGlobals.numcurProcess = MyGlobals.numcurProcess + 1;
                        updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", " + curfile2.propFile2 + curfile2.propFileSuffix2 + ".dgn...");
                        if (curfile2.propValidationColor2 == Colors.Transparent && curfile2.propSeedValidationColor2 != Colors.Red)
                        {
                            CreateFile(curfile2);
                        }
                        else
                        {
                            MyGlobals.numcurProcess = MyGlobals.numcurProcess + 2;
                            if (curfile2.propValidationColor2 == Colors.Red)
                            {
                                updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed, Cannot create " + curfile2.propFile2 + curfile2.propFileSuffix2 + ".dgn in " + curfile2.propBaseFolder2 + curfile2.propFolder2 + " because the directory does not exist!");
                            }
                            else if (curfile2.propValidationColor2 == Colors.Orange)
                            {
                                updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed, Cannot create " + curfile2.propFile2 + curfile2.propFileSuffix2 + ".dgn in " + curfile2.propBaseFolder2 + curfile2.propFolder2 + " due to write access restriction!");
                            }
                            else if (curfile2.propSeedValidationColor2 == Colors.Red)
                            {
                                updateProgressBar(MyGlobals.numcurProcess, "Processing file " + MyGlobals.numcurFile + " of " + MyGlobals.numFiles + ", Failed, Cannot create " + curfile2.propFile2 + curfile2.propFileSuffix2 + ".dgn in " + curfile2.propBaseFolder2 + curfile2.propFolder2 + " due to valid seed file not being selected!");
                            }
                        }
                    }
                }
            }
            // The saved setting decides whether the last attempted file is opened; a secondary is
            // opened only when it was attempted last, since each CreateFile overload clears the
            // other reference.
            if (CreateDesignFiles.Properties.Settings.Default.boolOpenLastFile == true)
            {
                if (MyGlobals.lastFile != null || MyGlobals.lastSecondaryFile != null)
                {
                    if (MyGlobals.lastFile == null)
                    {
                        openlastFile(MyGlobals.lastSecondaryFile);
                    }
                    else
                    {
                        openlastFile(MyGlobals.lastFile);
                    }
                }
            }
            // Unticking comes last, after the last file has been opened.
            checkoffcreatedFile();
        }

        /// <summary>
        /// Filters by the Create combo: "On" keeps ticked rows, "Off" unticked rows, and "All" or
        /// no selection keeps every row. The handler only sets Accepted to false, so with several
        /// Filter handlers attached a row stays visible only when none rejects it.
        /// </summary>
        public void CVS_CreateFilter(object sender, FilterEventArgs e)
        {

            if (s_window.cboxCreate.SelectedIndex != -1)
            {
                var t_item = (SOLRIMEXFile)e.Item;
                var t_mycreatebool = t_item.propCreate;
                var t_selItem = s_window.cboxCreate.SelectedItem as ComboBoxItem;
                var t_mycreatetype = t_selItem.Content.ToString();
                if (t_mycreatetype.ToUpper() != "ALL")
                {
                    if (t_mycreatetype.ToUpper() == "ON")
                    {
                        if (t_mycreatebool != true)
                        {
                            e.Accepted = false;
                        }
                    }
                    else if (t_mycreatetype.ToUpper() == "OFF")
                    {
                        if (t_mycreatebool == true)
                        {
                            e.Accepted = false;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// With categories picked, a row stays only when its category is among them, compared with
        /// case; with none picked every row stays.
        /// </summary>
        public void CVS_CategoryFilter(object sender, FilterEventArgs e)
        {
            var t_item = (SOLRIMEXFile)e.Item;
            var t_mycategory = t_item.propCategory;
            List<string> t_selItems = new List<string>();
            if (s_window.catlist.SelectedItems.Count != 0)
            {
                foreach (string t_tempitem in s_window.catlist.SelectedItems)
                {
                    t_selItems.Add(t_tempitem);
                }
                if (!t_selItems.Contains(t_mycategory))
                {
                    e.Accepted = false;
                }
            }

        }
        /// <summary>
        /// "All" or no selection keeps every row; otherwise the row type must equal the pick,
        /// ignoring case.
        /// </summary>
        public void CVS_TypeFilter(object sender, FilterEventArgs e)
        {
            if (s_window.cboxTypes.SelectedIndex != -1)
            {
                var t_item = (SOLRIMEXFile)e.Item;
                var t_mytype = t_item.propType;
                var t_comparetext = (string)s_window.cboxTypes.SelectedItem;
                if (t_comparetext.ToUpper() != "ALL")
                {
                    if (t_comparetext.ToUpper() != t_mytype.ToUpper())
                    {
                        e.Accepted = false;
                    }
                }
            }
        }
        /// <summary>
        /// Keeps rows whose description contains the box text, ignoring case; an empty box keeps
        /// every row.
        /// </summary>
        public void CVS_DescFilter(object sender, FilterEventArgs e)
        {
            var t_item = (SOLRIMEXFile)e.Item;
            var t_mydesc = t_item.propDescription;
            var t_comparetext = s_window.tboxDesc.Text;
            if (!t_mydesc.ToUpper().Contains(t_comparetext.ToUpper()))
            {
                e.Accepted = false;
            }

        }
        /// <summary>
        /// Same rule for the code column: a case-insensitive substring match, and an empty box
        /// keeps every row.
        /// </summary>
        public void CVS_CodeFilter(object sender, FilterEventArgs e)
        {
            var t_item = (SOLRIMEXFile)e.Item;
            var t_mycode = t_item.propCode;
            var t_comparetext = s_window.tboxCode.Text;
            if (!t_mycode.ToUpper().Contains(t_comparetext.ToUpper()))
            {
                e.Accepted = false;
            }
        }

        /// <summary>
        /// The setting is saved at once, so workerthread and the next OpenWindow read the new
        /// value.
        /// </summary>
        private void menuItemOpenLastFile_Checked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.boolOpenLastFile = true;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Saved at once, like the Checked handler.
        /// </summary>
        private void menuItemOpenLastFile_Unchecked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.boolOpenLastFile = false;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Native call that reads a Boolean reference parameter, chosen by its ID, for the model
        /// reference pointer given by MdlModelRefP; the library is found by name through the normal
        /// DLL search.
        /// </summary>
        [DllImport("stdmdlbltin.dll")]
        public static extern Bentley.DgnPlatformNET.StatusInt mdlRefFile_getBooleanParameters(ref bool value, int paramName, long modelRef);

        /// <summary>
        /// The setter is loaded from a fixed install path with Unicode marshalling; the only
        /// parameter passed to it in this file is REFERENCE_USEANNOTATIONSCALE.
        /// </summary>
        [DllImport(@"C:\Program Files\Bentley\MicroStation CONNECT Edition\MicroStation\stdmdlbltin.dll", CharSet = CharSet.Unicode)]
        public static extern Bentley.DgnPlatformNET.StatusInt mdlRefFile_setBooleanParameters(bool value, int paramName, long modelRef);


        /// <summary>
        /// Parameter IDs for the two native calls, cast to int when passed; the members are not in
        /// numeric order, so each value is given explicitly.
        /// </summary>
        public enum RefBooleanParams : long
        {
            REFERENCE_DISPLAY = 1,                        // bool - Is reference displayed?
            REFERENCE_DISPLAYFLAG = 45,                        // bool - Is reference displayFlagF?
            REFERENCE_SNAP = 2,                        // bool - Is reference and its contents snappable?
            REFERENCE_LOCATE = 3,                        // bool - Is reference and its contents locatable?
            REFERENCE_SCALELINESTYLES = 5,                        // bool - Are element lines scaled by scale factors?
            REFERENCE_FILENOTFOUND = 6,                        // bool - File could not be found.
            REFERENCE_HIDDEN_LINE = 18,                        // bool - Use hidden line display in this reference?
            REFERENCE_DISPLAY_HIDDEN = 19,                        // bool - Display hidden lines in this reference?
            REFERENCE_SCALE_BY_UNITS = 24,                        // bool - Are element line weights based on file working units?
            REFERENCE_ANONYMOUS = 25,                        // bool - Is reference from a NULL path specification?
            REFERENCE_DISPLAYRASTERREFS = 30,                        // bool - Are raster references attached to this reference displayed?
            REFERENCE_USE_LIGHTS = 32,                        // bool - Use lights in the render of this reference?
            REFERENCE_DONOTNEST = 33,                        // bool - Display this model only as an reference?         
            REFERENCE_CLIPBACK = 34,                        // bool - Clip back?
            REFERENCE_CLIPFRONT = 35,                        // bool - Clip Front?
            REFERENCE_DONTDETACHONALL = 44,                        // bool - If true, mdlRefrences_detachAll should not detach this attachment.
            REFERENCE_REDUNDANT = 38,                        // bool - This attachment would create a redunbdant path. Part of a bridge. Do not save.
            REFERENCE_SLOTACTIVE = 4,                        // bool - Is reference and its contents active (a tie point)?
            REFERENCE_MODELNOTFOUND = 46,                        // mod - Error opening the model in the dgn.
            REFERENCE_RIGHTNOTGRANTED = 53,                        // mod - Access denied to model.
            REFERENCE_PRINTCOLORADJUST = 54,                        // bool - Color adjustment for print.
            REFERENCE_METADATAONLY = 55,                        // bool - Attachment is only for metadata.
            REFERENCE_EXTENDED = 56,                        // bool - Extended reference (file context is controlled by parent).
            REFERENCE_PLOT_3D = 63,                        // bool - Use the model range z for plotting 3D.
            REFERENCE_TREAT_AS_ELEMENT = 67,                        // Treat as element
            REFERENCE_USEANNOTATIONSCALE = 71,                // bool - reference is eligible to use annotation scale
            REFERENCE_REVISIONNOTFOUND = 70,
            REFERENCE_USEVIEWFLAGS = 76,
            REFERENCE_LEVELCONTROLSDISPLAY = 79,
            REFERENCE_APPLICATIONLOCKED = 80,


        };
    }
}
