/*
 * Keeps at most one WPF main window through a static reference. OpenWindow creates and shows a
 * window only when none exists, and CloseWindow closes the current one. OnClosed then releases the
 * interop helper and clears the reference, so a later open builds a fresh window.
 */
using System;
using Bentley.MstnPlatformNET.WPF;

namespace EvraZo.Views
{
    /// <summary>
    /// Interaction logic for MainWindowView.xaml
    /// </summary>
    public partial class MainWindowView : System.Windows.Window
    {
        static MainWindowView s_window;
        WPFInteropHelper m_wndHelper;

        // Constructor for WPF window. 
        public MainWindowView()
        {
            InitializeComponent();
            m_wndHelper = new WPFInteropHelper(this);
            // Attaching ties the window to the add-in instance under this name; OnClosed undoes it
            // with Detach and Dispose.
            m_wndHelper.Attach(EvraZoApp.Instance, true, "EvraZoWindow");
        }

        public static void OpenWindow(string unparsed)
        {
            // Opening while a window already exists does nothing, not even bringing it forward.
            if (null == s_window)
            {
                s_window = new MainWindowView();
                s_window.Show();
            }
        }

        // Closes WPF window 
        public static void CloseWindow(string unparsed)
        {
            if (s_window != null)
            {
                s_window.Close();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            m_wndHelper.Detach();
            m_wndHelper.Dispose();
            s_window = null;
        }
    }
}
