using System.Windows;

namespace QuanoDex.Views
{
    /// <summary>
    /// Interaction logic for MainWindowView.xaml: the view model, set as DataContext in the XAML,
    /// does the work.
    /// </summary>
    public partial class MainWindowView : Window
    {
        public MainWindowView()
        {
            InitializeComponent();
        }
    }
}
