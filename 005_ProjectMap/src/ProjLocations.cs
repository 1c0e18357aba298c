/*
 * Gathers the linear and point coordinates for the current PID into one observable collection that
 * views can bind to. A single lazily created instance serves as the shared access point. Replacing
 * the collection raises PropertyChanged, and a caller-supplied callback then runs once loading
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace ProjectMap
{
    class ProjLocations : INotifyPropertyChanged
    {
        public ProjLocations() { projectLocation = new ObservableCollection<Location>(); }

        private ObservableCollection<Location> projectLocation;
        public ObservableCollection<Location> ProjectLocations { get { return projectLocation; } set { projectLocation = value; NotifyPropertyChanged("ProjectLocations"); } }

        /// <summary>
        /// Created on first access to Instance and reused after that.
        /// </summary>
        private static ProjLocations instance;
        public static ProjLocations Instance
        {
            get
            {
                if (instance == null)
                    instance = new ProjLocations();
                return instance;
            }
        }

        public void GetLocations(Action<EventArgs> callback)
        {
            Methods meth = new Methods();
            List<Location> getLin = meth.getLinearCoordinates(MyGlobals.curPIDValue);
            List<Location> getPt = meth.getPointCoordinates(MyGlobals.curPIDValue);
            List<Location> locations = new List<Location>();

            // If both lookups return null, the user is told, and locations stays an empty list.
            // The collection is then still replaced, so bound views are cleared.
            if (getLin == null && getPt == null)
            {
                ShowMessage("No Locations found for entered PID");
            }
            else if (getLin != null && getPt == null)
            {
                locations = getLin;
            }
            else if (getLin == null && getPt != null)
            {
                locations = getPt;
            }
            else
            {
                // Linear entries come first, then point entries. For example, 3 linear and 2 point
                // locations give 5 items in that order.
                locations = getLin.Concat(getPt).ToList();
            }

            // A new collection is built rather than mutating the old one, so the setter fires
            // PropertyChanged for ProjectLocations.
            ProjectLocations = new ObservableCollection<Location>(locations);
            // The callback runs only after ProjectLocations has been replaced, and a null callback
            // is skipped.
            if (callback != null)
                callback(EventArgs.Empty);
        }
        /// <summary>
        /// Tells the user: a message box. Kept apart from GetLocations, so that the lookup itself
        /// also runs where WPF is missing (tests under Mono).
        /// </summary>
        internal static Action<string> ShowMessage = text => MessageBox.Show(text);

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
