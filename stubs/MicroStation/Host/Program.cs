// Stand-in for the CAD host program (not a rebuild). Usage:
//
//   mono MicroStation.Host.exe <add-in.dll | -WA<add-in name>> [arguments...]
//
// A .dgn file named among the arguments is opened as the active design file.
// -WS<NAME>=<value> sets a configuration variable (configuration variables are the environment's).
// The add-in is the .dll named first, or the one that -WA names, looked up in the folders of
// MS_ADDINPATH. Its AddIn class is created and Run gets the other arguments; what Run returned is
// printed. Unless the add-in ended the session (Quit), each line of standard input is then a key-in,
// dispatched through the add-in's key-in table, or input for the running placement tool: `point X Y [Z]` (a data point in view 1) or `reset`.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Bentley.Interop.MicroStationDGN;
using Bentley.MstnPlatformNET.InteropServices;
using Bentley.MstnPlatformNET.Internal;

namespace MicroStationHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            foreach (string arg in args.Where(a => a.StartsWith("-WS", StringComparison.OrdinalIgnoreCase) && a.Contains("=")))
            {
                int equals = arg.IndexOf('=');
                Environment.SetEnvironmentVariable(arg.Substring(3, equals - 3), arg.Substring(equals + 1));
            }
            string addInPath = args.FirstOrDefault(a => a.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) && File.Exists(a));
            string[] commandLine = args.Where(a => a != addInPath).ToArray();
            if (addInPath == null)
            {
                string name = args.FirstOrDefault(a => a.StartsWith("-WA", StringComparison.OrdinalIgnoreCase))?.Substring(3);
                string folders = Environment.GetEnvironmentVariable("MS_ADDINPATH") ?? "";
                addInPath = name == null ? null : folders.Split(';').Where(f => f != "")
                    .Select(f => Path.Combine(f, name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? name : name + ".dll"))
                    .FirstOrDefault(File.Exists);
            }
            if (addInPath == null)
            {
                Console.Error.WriteLine("usage: MicroStation.Host.exe <add-in.dll | -WA<add-in name>> [arguments...]");
                return 2;
            }

            foreach (string designFile in args.Where(a => a.EndsWith(".dgn", StringComparison.OrdinalIgnoreCase) && File.Exists(a)))
            {
                if (!AddInLoader.OpenDesignFile(designFile))
                    Console.Error.WriteLine("Not a design file: " + designFile);
            }
            AddInLoader loader = AddInLoader.Load(addInPath);
            Console.WriteLine("Run returned " + loader.Run(commandLine));

            string line;
            while (!loader.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "")
                    continue;
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                try
                {
                    if (words[0].Equals("point", StringComparison.OrdinalIgnoreCase) && (words.Length == 3 || words.Length == 4))
                    {
                        double[] xyz = words.Skip(1).Select(w => double.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                        Point3d point = new Point3d { X = xyz[0], Y = xyz[1], Z = xyz.Length > 2 ? xyz[2] : 0 };
                        Utilities.ComApp.CadInputQueue.SendDataPoint(ref point, 1, 0);
                    }
                    else if (line.Trim().Equals("reset", StringComparison.OrdinalIgnoreCase))
                        Utilities.ComApp.CadInputQueue.SendReset();
                    else if (!loader.Keyin(line))
                        Console.WriteLine("Unknown key-in: " + line);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Key-in failed: " + (ex.InnerException ?? ex).Message);
                }
            }
            return 0;
        }
    }
}
