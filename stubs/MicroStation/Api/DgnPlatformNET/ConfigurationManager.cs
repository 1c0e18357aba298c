// Stand-in for the CAD host's configuration and work-space managers (not a rebuild): configuration
// variables are the process environment's, looked up without regard to case; the active work set
// is the one that _USTN_WorkSetName names, in the work space that _USTN_WorkSpaceName names.
using System;
using System.Collections;
using System.Xml.Linq;

namespace Bentley.DgnPlatformNET
{
    public static class ConfigurationManager
    {
        public static bool IsVariableDefined(string name)
        {
            return Find(name) != null;
        }

        /// <summary>The variable's value, or an empty string when it is not defined.</summary>
        public static string GetVariable(string name)
        {
            return Find(name) ?? "";
        }

        private static string Find(string name)
        {
            string value = Environment.GetEnvironmentVariable(name);
            if (value != null)
                return value;
            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables())
            {
                if (string.Equals((string)entry.Key, name, StringComparison.OrdinalIgnoreCase))
                    return (string)entry.Value;
            }
            return null;
        }
    }

    public sealed class WorkSet
    {
        internal WorkSet(string name, string workSpaceName)
        {
            Name = name;
            WorkSpaceName = workSpaceName;
        }

        public string Name { get; }

        public string WorkSpaceName { get; }
    }

    public static class WorkSpaceManager
    {
        public static string ActiveWorkSetName => ActiveWorkSet.Name;

        /// <summary>Setting it makes the given work set the active one.</summary>
        public static WorkSet ActiveWorkSet
        {
            get => new WorkSet(ConfigurationManager.GetVariable("_USTN_WorkSetName"), ConfigurationManager.GetVariable("_USTN_WorkSpaceName"));
            set
            {
                Environment.SetEnvironmentVariable("_USTN_WorkSetName", value.Name);
                Environment.SetEnvironmentVariable("_USTN_WorkSpaceName", value.WorkSpaceName);
            }
        }
    }

    /// <summary>A work set's identity as it is stored in a design file.</summary>
    public sealed class DgnWorkSetInfo
    {
        private readonly XElement element;

        private DgnWorkSetInfo(XElement element)
        {
            this.element = element;
        }

        /// <summary>Reads the work set of a loaded file (a work set's .dgnws file); null when it holds none.</summary>
        public static DgnWorkSetInfo ExtractFromDgnFile(DgnFile file)
        {
            XElement element = file.Xml?.Root.Element("WorkSet");
            return element == null ? null : new DgnWorkSetInfo(new XElement(element));
        }

        /// <summary>Stores the work set in a loaded file, replacing the one it had; ProcessChanges saves it.</summary>
        public StatusInt Write(DgnFile file)
        {
            if (file.Xml == null)
                return StatusInt.Error;
            file.Xml.Root.Element("WorkSet")?.Remove();
            file.Xml.Root.AddFirst(new XElement(element));
            return StatusInt.Success;
        }
    }
}
