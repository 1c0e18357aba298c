/*
 * Fills the About window's labels and description from the assembly metadata exposed by
 * AssemblyInfo when the window initializes.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;



namespace ProjectMap
{
    /// <summary>
    /// Interaction logic for about.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            InitializeComponent();
        }

        private void Window_Initialized(object sender, EventArgs e)
        {
            AssemblyInfo ai = new AssemblyInfo();

            lblName.Content = ai.Title;
            // The version text is prefixed with "Version " before display.
            lblVersion.Content = "Version " + ai.AssemblyVersion;
            lblCopyright.Content = ai.Copyright;
            lblCompany.Content = ai.Company;
            txtBlockDesc.Text = ai.Description;
        }
    }
}
