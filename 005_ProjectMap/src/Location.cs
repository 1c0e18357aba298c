/*
 * Plain data holder for one project location: string attributes for the record plus the list of
 * points that forms its geometry, with no behavior of its own.
 */
using System.Collections.Generic;
using System.Windows;

namespace ProjectMap
{
    public class Location
    {
        public string propType { get; set; }
        public string propNLFID { get; set; }
        public string propRouteType { get; set; }
        public string propRouteID { get; set; }
        public string propCTLBegin { get; set; }
        public string propCTLEnd { get; set; }
        public string propProjectName { get; set; }
        public string propSFN { get; set; }
        public string propDisplayName { get; set; }

        /// <summary>
        /// Stays null until assigned; the class creates no list itself.
        /// </summary>
        public List<Point> propPoints { get; set; }

        public string propGISID { get; set; }

    }
}
