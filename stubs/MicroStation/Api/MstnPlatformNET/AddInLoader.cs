// Stand-in for the CAD host's add-in loading (not a rebuild): finds an add-in assembly, creates its
// AddIn class, runs it, and dispatches key-ins through the key-in table (commands.xml) that the
// AddIn attribute names. The host program and the tests use it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Bentley.MstnPlatformNET.Internal
{
    public sealed class AddInLoader
    {
        private readonly Dictionary<string, string> keyins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public AddIn AddIn { get; }

        private AddInLoader(AddIn addIn)
        {
            AddIn = addIn;
            Type type = addIn.GetType();
            AddInAttribute attribute = type.GetCustomAttribute<AddInAttribute>();
            if (attribute?.KeyinTree == null)
                return;
            Stream stream = type.Assembly.GetManifestResourceStream(attribute.KeyinTree)
                ?? throw new InvalidOperationException("Key-in table resource not found: " + attribute.KeyinTree);
            using (stream)
            {
                foreach (XElement handler in XDocument.Load(stream).Descendants().Where(e => e.Name.LocalName == "KeyinHandler"))
                {
                    keyins[Normalize((string)handler.Attribute("Keyin"))] = (string)handler.Attribute("Function");
                }
            }
        }

        /// <summary>Loads the add-in from an assembly file and creates its AddIn class.</summary>
        public static AddInLoader Load(string assemblyPath)
        {
            return Create(Assembly.LoadFrom(Path.GetFullPath(assemblyPath)));
        }

        /// <summary>Creates the AddIn class of an assembly, as the host does when it loads it.</summary>
        public static AddInLoader Create(Assembly assembly)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // An add-in's WPF windows do not load under Mono; its other types do.
                types = ex.Types.Where(t => t != null).ToArray();
            }
            Type type = types.FirstOrDefault(t => typeof(AddIn).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<AddInAttribute>() != null)
                ?? throw new InvalidOperationException("No AddIn class in " + assembly.FullName);
            AddIn addIn = (AddIn)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero }, null);
            return new AddInLoader(addIn);
        }

        /// <summary>Opens a design file as the session's active one, as the host does with a file named on its command line.</summary>
        public static bool OpenDesignFile(string fileName)
        {
            return Session.Instance.Open(fileName, false);
        }

        public int Run(string[] commandLine)
        {
            Session.Instance.QuitRequested = false;
            return AddIn.InvokeRun(commandLine);
        }

        /// <summary>True once the add-in has ended the session; the host then exits.</summary>
        public bool QuitRequested => Session.Instance.QuitRequested;

        /// <summary>Runs a key-in: the longest table entry that starts the line gets the rest as its unparsed text.</summary>
        public bool Keyin(string line)
        {
            string text = Normalize(line);
            string match = keyins.Keys.Where(k => text.Equals(k, StringComparison.OrdinalIgnoreCase) || text.StartsWith(k + " ", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(k => k.Length).FirstOrDefault();
            if (match == null)
                return false;
            Handler(keyins[match]).Invoke(null, new object[] { text.Substring(match.Length).Trim() });
            return true;
        }

        /// <summary>
        /// The static method(string) that a table entry names, found when its key-in runs: a handler's
        /// class may need what this machine lacks (an add-in's WPF window under Mono).
        /// </summary>
        private MethodInfo Handler(string function)
        {
            int dot = function.LastIndexOf('.');
            Type owner = AddIn.GetType().Assembly.GetType(function.Substring(0, dot), true);
            return owner.GetMethod(function.Substring(dot + 1), BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(string) }, null)
                ?? throw new InvalidOperationException("Key-in handler not found: " + function);
        }

        private static string Normalize(string keyin)
        {
            return string.Join(" ", keyin.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
