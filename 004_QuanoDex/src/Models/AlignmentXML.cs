using System.Collections.Generic;

/// <description>
/// Used to hold the horizontal name and a list of profile names for each alignment in the index file
/// </description>
namespace QuanoDex.Models
{
    public class AlignmentXML
    {
        public string HorzName { get; set; } = "";
        /// <summary>
        /// Starts empty, not null, so profile names can be added directly.
        /// </summary>
        public List<string> ProfileNames { get; set; } = new List<string>();
    }
}
