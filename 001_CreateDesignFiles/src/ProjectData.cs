using System.Collections.Generic;

namespace CreateDesignFiles
{
    /// <summary>
    /// A base folder of the project (an engineering or survey folder) with, for an engineering
    /// folder, its structure and wall subfolders and their document-server ids (-1 on disk).
    /// </summary>
    public class ProjectData
    {
        public int propID { get; set; }
        public string propName { get; set; }
        public List<string> propStructures { get; set; }
        public List<int> propStructureIDs { get; set; }
        public List<string> propWalls { get; set; }
        public List<int> propWallIDs { get; set; }
    }
}
