using System.Windows.Media;

namespace QuanoDex.Models
{
    public enum LogTypes
    {
        Message,
        Warning,
        Error,
        Success
    }

    /// <summary>
    /// One entry of the log list; BrushColor is the colour it is shown in.
    /// </summary>
    public class Logger
    {
        public LogTypes Type { get; set; }
        public string message { get; set; }
        public SolidColorBrush BrushColor { get; set; }
    }
}
