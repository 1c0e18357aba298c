// Stand-in for the CAD host's WPF window helper (not a rebuild): in the host it parents an add-in's
// window to the host's main window and remembers its place under a name. WPF does not run under the
// host stand-in, so this does nothing.
using System;
using System.Windows;

namespace Bentley.MstnPlatformNET.WPF
{
    public sealed class WPFInteropHelper : IDisposable
    {
        public WPFInteropHelper(Window window)
        {
        }

        public void Attach(AddIn addIn, bool manageSize, string name)
        {
        }

        public void Detach()
        {
        }

        public void Dispose()
        {
        }
    }
}
