/*
 * Describes one referenced file as a bindable model: its file, model and logical names, full and
 * relative paths, parent model name, ID and type, and two missing flags. Each setter stores its
 * value and raises PropertyChanged under the property's own name, and the strings start empty
 * rather than null.
 */
using System.ComponentModel;



namespace QuanoDex.Models
{
    public class refFile : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached; without subscribers, setting a
        /// property just stores the value.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Both missing flags start true, so a new instance reads as missing file and missing model
        /// until code sets them to false.
        /// </summary>
        private bool _isMissingFile = true;
        private bool _isMissingModel = true;
        private string _FileName = "";
        private string _ModelName = "";
        private string _ParentModelName = "";
        /// <summary>
        /// ParentModelID is held as a string and is not parsed here.
        /// </summary>
        private string _ParentModelID = "";
        private string _ParentModelType = "";
        private string _FullFileName = "";
        private string _LogicalName = "";
        private string _RelPath = "";


        public bool isMissingFile { get { return _isMissingFile; } set { _isMissingFile = value; OnPropertyChanged("isMissingFile"); } }
        public bool isMissingModel { get { return _isMissingModel; } set { _isMissingModel = value; OnPropertyChanged("isMissingModel"); } }
        public string FileName { get { return _FileName; } set { _FileName = value; OnPropertyChanged("FileName"); } }
        public string ModelName { get { return _ModelName; } set { _ModelName = value; OnPropertyChanged("ModelName"); } }
        public string ParentModelName { get { return _ParentModelName; } set { _ParentModelName = value; OnPropertyChanged("ParentModelName"); } }
        public string ParentModelID { get { return _ParentModelID; } set { _ParentModelID = value; OnPropertyChanged("ParentModelID"); } }
        public string ParentModelType { get { return _ParentModelType; } set { _ParentModelType = value; OnPropertyChanged("ParentModelType"); } }
        public string FullFileName { get { return _FullFileName; } set { _FullFileName = value; OnPropertyChanged("FullFileName"); } }
        public string LogicalName { get { return _LogicalName; } set { _LogicalName = value; OnPropertyChanged("LogicalName"); } }
        public string RelPath { get { return _RelPath; } set { _RelPath = value; OnPropertyChanged("RelPath"); } }
    }
}
