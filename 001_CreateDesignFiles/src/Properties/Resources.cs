/*
 * Gives the add-in one ResourceManager over its embedded Properties.Resources set.
 */
using System.Resources;

namespace CreateDesignFiles.Properties
{
    /// <summary>
    /// The add-in's resources (Resources.resx).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Created once, at type initialization, and shared by every caller.
        /// </summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager("CreateDesignFiles.Properties.Resources", typeof(Resources).Assembly);
    }
}
