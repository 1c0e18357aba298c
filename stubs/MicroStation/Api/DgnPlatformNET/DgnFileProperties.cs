// Stand-in for the CAD host's design files (not a rebuild): a file's properties (Title, Comments),
// kept as attributes of its <FileProperties> element.
using System.Xml.Linq;

namespace Bentley.DgnPlatformNET
{
    public sealed partial class DgnFile
    {
        /// <summary>True while the file is loaded.</summary>
        public bool IsOpen => IsLoaded;

        /// <summary>A property of the loaded file; an empty string when it has none.</summary>
        internal string GetFileProperty(string name)
        {
            return (string)Xml.Root.Element("FileProperties")?.Attribute(name) ?? "";
        }

        /// <summary>Sets a property of the loaded file; ProcessChanges saves it.</summary>
        internal void SetFileProperty(string name, string value)
        {
            XElement properties = Xml.Root.Element("FileProperties");
            if (properties == null)
                Xml.Root.AddFirst(properties = new XElement("FileProperties"));
            properties.SetAttributeValue(name, value ?? "");
        }
    }
}
