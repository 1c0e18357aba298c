/*
 * Code-behind for a dialog that edits the KMZ export settings held in the static
 * ProjectMap.KMZSettingValues fields. On initialization it binds the point and linear attribute
 * lists to MyGlobals, but only when the matching flags say they were loaded. It then calls
 * setKMZDefaults and copies each setting into its text box. Okay writes the text boxes back and
 * Cancel leaves the settings untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;


namespace ProjectMap
{
    /// <summary>
    /// Interaction logic for KMZSettings.xaml
    /// </summary>
    public partial class KMZSettings : Window
    {
        public KMZSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Also reused by btnDefaults_Click to reload every control, so it must stay callable more
        /// than once.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            // With a false flag the list box keeps its previous source.
            if (ProjectMap.MyGlobals.gotTIMSPointAttr == true)
            {
                lboxPointAttr.ItemsSource = ProjectMap.MyGlobals.TIMSPointAttributes;
            }
            if (ProjectMap.MyGlobals.gotTIMSLinearAttr == true)
            {
                lboxLinearAttr.ItemsSource = ProjectMap.MyGlobals.TIMSLinearAttributes;
            }
           
            // Called with no argument before the fields are read, so the boxes show whatever state
            // this call leaves in KMZSettingValues.
            ProjectMap.Methods.setKMZDefaults();

            txtFileName.Text = ProjectMap.KMZSettingValues.kmzFileName;
            txtPlaceName.Text = ProjectMap.KMZSettingValues.kmzPlaceName;
            txtPointFolderName.Text = ProjectMap.KMZSettingValues.kmzPointFolderName;
            txtIconScale.Text = ProjectMap.KMZSettingValues.kmzIconScale;
            txtLabelScale.Text = ProjectMap.KMZSettingValues.kmzLabelScale;
            txtPointName.Text = ProjectMap.KMZSettingValues.kmzPointName;
            txtLinearFolderName.Text = ProjectMap.KMZSettingValues.kmzLineFolderName;
            txtLineWidth.Text = ProjectMap.KMZSettingValues.kmzLineWidth;
            txtLineName.Text = ProjectMap.KMZSettingValues.kmzLineName;
        }

        /// <summary>
        /// Restore and Set Defaults both bring back the defaults and show them.
        /// </summary>
        private void btnDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Passes true, then reruns the initializer so the text boxes pick up the new values.
            // That rerun calls setKMZDefaults again without an argument and rebinds both lists.
            ProjectMap.Methods.setKMZDefaults(true);
            Window_Initialized(sender, e);
        }

        private void btnOkay_Click(object sender, RoutedEventArgs e)
        {
            // Copies are taken as raw strings with no parsing. A non-numeric icon scale, label
            // scale or line width is stored unchanged.
            ProjectMap.KMZSettingValues.kmzFileName = txtFileName.Text;
            ProjectMap.KMZSettingValues.kmzPlaceName = txtPlaceName.Text;
            ProjectMap.KMZSettingValues.kmzPointFolderName = txtPointFolderName.Text;
            ProjectMap.KMZSettingValues.kmzIconScale = txtIconScale.Text;
            ProjectMap.KMZSettingValues.kmzLabelScale = txtLabelScale.Text;
            ProjectMap.KMZSettingValues.kmzPointName = txtPointName.Text;
            ProjectMap.KMZSettingValues.kmzLineFolderName = txtLinearFolderName.Text;
            ProjectMap.KMZSettingValues.kmzLineWidth = txtLineWidth.Text;
            ProjectMap.KMZSettingValues.kmzLineName = txtLineName.Text;
            // Setting DialogResult closes a window opened with ShowDialog, which then returns true
            // to the caller.
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, and none of the
            // edited text reaches KMZSettingValues.
            Close();
        }
    }
}
