// Stand-in for the CAD host's namespace Bentley.MicroStation.AddIn (not a rebuild): part 001 imports
// it and calls nothing in it.
namespace Bentley.MicroStation.AddIn
{
    internal static class NamespaceHolder
    {
    }
}
