using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// The tests set process-wide configuration variables, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Toolset.Tests
{
    /// <summary>A temporary folder and configuration variables that are put back when the test ends.</summary>
    public sealed class TestEnvironment : IDisposable
    {
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();

        public TestEnvironment()
        {
            Folder = Path.Combine(Path.GetTempPath(), "toolset-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; }

        public string PathOf(string name) => Path.Combine(Folder, name);

        public void Set(string name, string value)
        {
            if (!saved.ContainsKey(name))
                saved[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        public void Dispose()
        {
            foreach (var pair in saved)
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            Directory.Delete(Folder, true);
        }
    }
}
