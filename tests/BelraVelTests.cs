/*
 * Runs the BelraVel add-in through the host loader with command-line options, then checks the text
 * files it leaves in the temp folder and the design files it rewrites. Each test sets work space
 * variables on a TestEnvironment, calls Run, and compares the return code with the contents of
 * CheckConfig.txt, initConfigs.txt or FilesAssociated.txt. The association tests share WorkSet,
 * which builds an active work set with its dgnws file and a seeds folder of two design files, and
 * Associate, which builds the options naming that work space, work set, method and seed folder.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Bentley.MstnPlatformNET.Internal;
using Xunit;

namespace Toolset.Tests
{
    /// <summary>BelraVel, run as the host runs it: its AddIn class created and Run given the script's options.</summary>
    public class BelraVelTests
    {
        /// <summary>
        /// Returns the add-in's exit code. The tests read it as the count of seed files saved (2 or
        /// 1), as zero for a config check or a missing seed folder, or as a negative code naming
        /// the stage that failed (-1, -3, -4, -5).
        /// </summary>
        private static int Run(params string[] commandLine)
        {
            // An output left by an earlier run must not pass for this one's.
            foreach (string output in new[] { "CheckConfig.txt", "initConfigs.txt", "FilesAssociated.txt" })
                File.Delete(TempFile(output));
            return AddInLoader.Create(typeof(BelraVel.BelraVelApp).Assembly).Run(commandLine);
        }

        /// <summary>
        /// All three outputs live in the system temp folder, not in env's folder, so they are
        /// shared by every test and every environment; Run's deletes are what keep them apart.
        /// </summary>
        private static string TempFile(string name) => Path.Combine(Path.GetTempPath(), name);

        /// <summary>
        /// Builds the XML form of a design file that these tests use: a DesignFile root with one
        /// model (ID 0, named Default). When workSetName is given, a WorkSet element naming that
        /// set in work space Space is placed first. With null there is no WorkSet, which is the
        /// state the seed files start in.
        /// </summary>
        private static void WriteDesignFile(string path, string workSetName = null)
        {
            var root = new XElement("DesignFile", new XElement("Model", new XAttribute("ID", 0), new XAttribute("Name", "Default")));
            if (workSetName != null)
                root.AddFirst(new XElement("WorkSet", new XAttribute("Name", workSetName), new XAttribute("WorkSpace", "Space")));
            new XDocument(root).Save(path);
        }

        /// <summary>A work space "Space" with the active work set "Set1" and its dgnws file, and a folder of two seed files.</summary>
        private static TestEnvironment WorkSet()
        {
            var env = new TestEnvironment();
            env.Set("_USTN_WorkSpaceName", "Space");
            env.Set("_USTN_WorkSetName", "Set1");
            // The variable names the dgnws file written on the next line, and that file names Set1
            // as well, so the variable and the file agree until a test changes one of them.
            env.Set("_USTN_WORKSETDGNWS", env.PathOf("Set1.dgnws"));
            WriteDesignFile(env.PathOf("Set1.dgnws"), "Set1");
            Directory.CreateDirectory(env.PathOf("seeds"));
            WriteDesignFile(env.PathOf("seeds/a.dgn"));
            WriteDesignFile(env.PathOf("seeds/b.dgn"));
            return env;
        }

        /// <summary>
        /// Builds the options: -WK with the work space name, -WW with the work set, the method
        /// type, and -IPATH with the seed folder. Passing plain "-WK" leaves the work space name
        /// empty, which is how the stage test reaches -3.
        /// </summary>
        private static string[] Associate(TestEnvironment env, string workSpace = "-WKSpace") =>
            new[] { workSpace, "-WWSet1", "-iMethodTypeRunAssociate", "-IPATH" + env.PathOf("seeds") };

        [Fact]
        public void ConfigCheckWritesTheFourVariablesInOrder()
        {
            using (var env = new TestEnvironment())
            {
                env.Set("_USTN_WorkSpaceName", "Space");
                env.Set("_USTN_WorkSpaceRoot", "/ws/Space/");
                // A null work set name is expected to come out as an empty third line, so each of
                // the four values keeps its own line.
                env.Set("_USTN_WorkSetName", null);
                env.Set("_USTN_WorkSetRoot", "/ws/Space/Set1/");

                // The method type is given in lower case here and in upper case in the other
                // tests, so it is expected to match regardless of case.
                Assert.Equal(0, Run("-iMethodTypeconfigcheck"));

                Assert.Equal(new[] { "Space", "/ws/Space/", "", "/ws/Space/Set1/" }, File.ReadAllLines(TempFile("CheckConfig.txt")));
            }
        }

        [Fact]
        public void InstalledConfigCheckWritesTheThreeConfigurations()
        {
            using (var env = new TestEnvironment())
            {
                env.Set("_USTN_INSTALLED_CONFIGURATION", "/ms/Configuration/");
                env.Set("_USTN_Custom_Configuration", null);
                env.Set("_USTN_HOMEPREFS", "/home/prefs/");

                Assert.Equal(0, Run("-IMETHODTYPEINSTALLEDCONFIGCHECK"));

                Assert.Equal(new[] { "/ms/Configuration/", "", "/home/prefs/" }, File.ReadAllLines(TempFile("initConfigs.txt")));
            }
        }

        [Fact]
        public void RunAssociateWritesTheActiveWorkSetIntoEachFile()
        {
            using (var env = WorkSet())
            {
                // Both seed files are saved, so the return is 2, their count.
                Assert.Equal(2, Run(Associate(env)));

                foreach (string file in new[] { "seeds/a.dgn", "seeds/b.dgn" })
                    Assert.Equal("Set1", (string)XDocument.Load(env.PathOf(file)).Root.Element("WorkSet").Attribute("Name"));
                string[] log = File.ReadAllLines(TempFile("FilesAssociated.txt"));
                Assert.Equal(2, log.Length);
                // Each log line names the work space and work set joined by a hyphen, followed by
                // the file.
                Assert.All(log, line => Assert.StartsWith("Associated Space-Set1 to ", line));
            }
        }

        [Fact]
        public void RunAssociateCountsOnlyTheFilesItSaves()
        {
            using (var env = WorkSet())
            {
                // A read-only file can be opened but not saved, and a file that is not XML cannot
                // be opened at all. Of the three seeds, only a.dgn is therefore counted.
                File.SetAttributes(env.PathOf("seeds/b.dgn"), FileAttributes.ReadOnly);
                File.WriteAllText(env.PathOf("seeds/c.dgn"), "not a design file");

                Assert.Equal(1, Run(Associate(env)));

                string[] log = File.ReadAllLines(TempFile("FilesAssociated.txt"));
                Assert.Contains(log, line => line.StartsWith("Failed to Save ") && line.Contains("b.dgn"));
                Assert.Contains(log, line => line.StartsWith("Failed to Open ") && line.Contains("c.dgn"));
                // A read-only file cannot be deleted on Windows, so the attribute is reset before
                // the environment is disposed.
                File.SetAttributes(env.PathOf("seeds/b.dgn"), FileAttributes.Normal);
            }
        }

        [Fact]
        public void RunAssociateStopsWithTheStageThatFailed()
        {
            using (var env = WorkSet())
            {
                // Each step breaks one stage and checks its code and message. An empty work space
                // name gives -3.
                Assert.Equal(-3, Run(Associate(env, "-WK")));
                Assert.Contains("Unable to find correct WorkSpace/Workset", File.ReadAllText(TempFile("FilesAssociated.txt")));

                // A work set name that differs from the -WW option gives -4.
                env.Set("_USTN_WorkSetName", "Set2");
                Assert.Equal(-4, Run(Associate(env)));
                Assert.Contains("Unable to find correct configuration", File.ReadAllText(TempFile("FilesAssociated.txt")));

                // In lower case, "set1" passes the name check, so the name is compared ignoring
                // case. The dgnws file then holds text that is not XML, which gives -5.
                env.Set("_USTN_WorkSetName", "set1");
                File.WriteAllText(env.PathOf("Set1.dgnws"), "not a design file");
                Assert.Equal(-5, Run(Associate(env)));
                Assert.Contains("Unable to open workset dgnws file", File.ReadAllText(TempFile("FilesAssociated.txt")));

                // With the dgnws variable removed entirely, the run ends in the catch-all code -1.
                env.Set("_USTN_WORKSETDGNWS", null);
                Assert.Equal(-1, Run(Associate(env)));
                Assert.Contains("Unforeseen Error", File.ReadAllText(TempFile("FilesAssociated.txt")));

                // None of the failed runs reached the seeds: every one of them still lacks a
                // WorkSet element.
                Assert.All(Directory.GetFiles(env.PathOf("seeds")), f => Assert.Null(XDocument.Load(f).Root.Element("WorkSet")));
            }
        }

        [Fact]
        public void RunAssociateWithNoFilesLogsItAndReturnsZero()
        {
            using (var env = WorkSet())
            {
                // A missing seed folder is not treated as an error: the run returns 0 and writes
                // one log line.
                Assert.Equal(0, Run("-WKSpace", "-WWSet1", "-IMETHODTYPERUNASSOCIATE", "-IPATH" + env.PathOf("missing")));

                Assert.Equal(new[] { "Failed to Associate seed files with Space / Set1, No Files found to update!" }, File.ReadAllLines(TempFile("FilesAssociated.txt")));
            }
        }
    }
}
