// Stand-in for the CAD host's WPF window helper (not a rebuild): in the host it parents an add-in's
// window to the host's main window and remembers its place under a name. WPF does not run under the
// host stand-in, so this keeps only the window and its name.
using System;
using System.Windows;

namespace Bentley.MstnPlatformNET.WPF
{
    public sealed class WPFInteropHelper : IDisposable
    {
        public WPFInteropHelper(Window window)
        {
            Window = window;
        }

        public Window Window { get; private set; }

        public string Name { get; private set; }

        public void Attach(AddIn addIn, bool manageSize, string name)
        {
            Name = name;
        }

        public void Detach()
        {
            Name = null;
        }

        public void Dispose()
        {
            Window = null;
        }
    }
}
