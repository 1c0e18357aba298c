/*
 * Holds one connected program's name, version, application path, a single config path and a list
 * of config paths as bindable properties. Each setter stores the value and raises PropertyChanged
 * with the property's exact name, and every string starts empty, not null.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace QuanoDex.Models
{
    public class ConnectPrograms : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }



        private string _Name = "";
        public string Name { 
            get { return _Name; }
            set { _Name = value; OnPropertyChanged("Name"); }
        }

        /// <summary>
        /// _versionNum backs versionNum further down, and _apppath below backs apppath, so each
        /// field sits beside a different property.
        /// </summary>
        private string _versionNum = "";
        public string apppath 
        {
            get { return _apppath; }
            set { _apppath = value; OnPropertyChanged("apppath"); }
        }

        private string _apppath = "";
        public string ConfigPath
        {
            get { return _ConfigPath; }
            set { _ConfigPath = value; OnPropertyChanged("ConfigPath"); }
        }
        private string _ConfigPath = "";
        public string versionNum { 
            get { return _versionNum; }
            set { _versionNum = value; OnPropertyChanged("versionNum"); }
        }


        private List<string> _configPaths = new List<string>();
        public List<string> configPaths
        {
            get { return _configPaths; }
            // Only replacing the whole list notifies; adding to or removing from the List itself
            // raises no event.
            set { _configPaths = value; OnPropertyChanged("configPaths"); }
        }

    }
}
