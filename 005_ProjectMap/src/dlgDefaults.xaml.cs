using System.Windows;
using System.Windows.Controls;

namespace ProjectMap
{
    /// <summary>
    /// Interaction logic for dlgDefaults.xaml
    /// </summary>
    public partial class dlgDefaults : Window
    {
        /// <summary>
        /// Loads the window's XAML layout; nothing else is set up here.
        /// </summary>
        public dlgDefaults()
        {
            InitializeComponent();
        }
    }
}
