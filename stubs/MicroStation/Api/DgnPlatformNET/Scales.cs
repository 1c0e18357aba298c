// Stand-in for the CAD host's named drawing scales (not a rebuild): the host's list of standard
// scales, full size and the engineering scales 1"=N' (one inch on paper for N feet). A scale's
// Prescale is the factor that annotation is scaled by: N feet in inches, 12 * N.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Bentley.DgnPlatformNET
{
    public sealed class ScaleIteratorOptions
    {
    }

    public sealed class ScaleDefinition
    {
        internal ScaleDefinition(string name, double prescale)
        {
            Name = name;
            Prescale = prescale;
        }

        public string Name { get; }

        public double Prescale { get; }
    }

    /// <summary>The scales the host knows, in order.</summary>
    public sealed class ScaleCollection : IEnumerable<ScaleDefinition>
    {
        private static readonly int[] EngineeringFeet = { 1, 2, 5, 10, 20, 25, 30, 40, 50, 60, 100, 200, 400, 500, 1000 };

        public ScaleCollection(ScaleIteratorOptions options)
        {
        }

        public IEnumerator<ScaleDefinition> GetEnumerator()
        {
            return new[] { new ScaleDefinition("Full Size 1 = 1", 1) }
                .Concat(EngineeringFeet.Select(feet => new ScaleDefinition("1\"=" + feet + "'", 12 * feet)))
                .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
