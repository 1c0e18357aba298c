using System.Windows;
using QuanoDex.Views;

namespace QuanoDex
{
    /// <summary>
    /// Interaction logic for App.xaml: opens the main view, whose view model it creates itself.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindowView().Show();
        }
    }
}
