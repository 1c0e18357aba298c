// Stand-in for the CAD host's EC data of design files (not a rebuild). A loaded file's properties
// are one instance of the class DgnFileProperties, kept in the file's <FileProperties> element
// (see DgnFile.cs): SetAsString changes a value of the instance, WriteChanges writes the values
// into the loaded file, and the file's ProcessChanges saves them.
using System;
using System.Collections;
using System.Collections.Generic;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;

namespace Bentley.DgnPlatformNET.DgnEC
{
    [Flags]
    public enum ECQueryProcessFlags
    {
        WithDefaultProperties = 1,
        RemoveBaseClasses = 2,
    }

    public interface IDgnECInstance : IECInstance
    {
        StatusInt WriteChanges();
    }

    public sealed class DgnECInstanceCollection : IEnumerable<IDgnECInstance>
    {
        private readonly List<IDgnECInstance> instances;

        internal DgnECInstanceCollection(List<IDgnECInstance> instances)
        {
            this.instances = instances;
        }

        public IEnumerator<IDgnECInstance> GetEnumerator() => instances.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class DgnECManager
    {
        private DgnECManager()
        {
        }

        public static DgnECManager Manager { get; } = new DgnECManager();

        /// <summary>The file's properties instance; none when the file is not loaded.</summary>
        public DgnECInstanceCollection GetFileProperties(DgnFile file, ECQueryProcessFlags flags)
        {
            var instances = new List<IDgnECInstance>();
            if (file.IsLoaded)
                instances.Add(new FilePropertiesInstance(file));
            return new DgnECInstanceCollection(instances);
        }

        private sealed class FilePropertiesInstance : IDgnECInstance, IECNamedValueContainer, IECClass
        {
            private readonly DgnFile file;
            private readonly Dictionary<string, string> changes = new Dictionary<string, string>();

            public FilePropertiesInstance(DgnFile file)
            {
                this.file = file;
            }

            public IECClass ClassDefinition => this;

            public string Name => "DgnFileProperties";

            public void SetAsString(string propertyName, string value)
            {
                changes[propertyName] = value;
            }

            public StatusInt WriteChanges()
            {
                if (!file.IsLoaded)
                    return StatusInt.Error;
                foreach (KeyValuePair<string, string> change in changes)
                    file.SetFileProperty(change.Key, change.Value);
                changes.Clear();
                return StatusInt.Success;
            }
        }
    }
}
