// Stand-in for the Xceed WPF toolkit's ColorPicker (not a rebuild): a drop-down of the named colours
// whose choice is SelectedColor, with only the members that 005's windows set.
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public enum ColorSortingMode
    {
        HueSaturationBrightness
    }

    public class ColorPicker : ComboBox
    {
        public ColorPicker()
        {
            ItemsSource = typeof(Colors).GetProperties().Select(p => (Color)p.GetValue(null)).ToList();
        }

        public Color? SelectedColor
        {
            get { return (Color?)SelectedItem; }
            set { SelectedItem = value; }
        }

        public ColorSortingMode AvailableColorsSortingMode { get; set; }

        public string AvailableColorsHeader { get; set; }

        public bool UsingAlphaChannel { get; set; } = true;
    }
}
