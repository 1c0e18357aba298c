/*
 * Holds the descriptive data of one sheet as bindable properties: model identifiers, sheet number
 * and sub-number in text and integer form, three title lines and element references. Every setter
 * stores the value and then raises PropertyChanged with the property's name, so bound controls
 * refresh on each assignment, even when the value is unchanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace QuanoDex.Models
{
    public class SheetInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// String fields start as an empty string, so bindings and string operations see a value
        /// before anything is assigned.
        /// </summary>
        private string _ModelID = "";
        public string ModelID
        {
            get { return _ModelID; }
            set { _ModelID = value; OnPropertyChanged("ModelID"); }
        }

        private string _ModelName = "";
        public string ModelName
        {
            get { return _ModelName; }
            set { _ModelName = value; OnPropertyChanged("ModelName"); }
        }

        private string _SheetNumber = "";

        public string SheetNumber
        {
            get { return _SheetNumber; }
            set { _SheetNumber = value; OnPropertyChanged("SheetNumber"); }
        }

        /// <summary>
        /// The text and integer forms of the sheet number are separate fields; nothing here keeps
        /// SheetNumber and SheetNumberINT in step, so whoever fills this object must set both.
        /// </summary>
        private int _SheetNumberINT = 0;
        public int SheetNumberINT
        {
            get { return _SheetNumberINT; }
            set { _SheetNumberINT = value; OnPropertyChanged("SheetNumberINT"); }
        }

        private string _SheetSubNumber = "";
        public string SheetSubNumber
        {
            get { return _SheetSubNumber; }
            set { _SheetSubNumber = value; OnPropertyChanged("SheetSubNumber"); }
        }

        /// <summary>
        /// Like SheetNumberINT, this defaults to 0 and is set independently of SheetSubNumber.
        /// </summary>
        private int _SheetSubNumberINT = 0;
        public int SheetSubNumberINT
        {
            get { return _SheetSubNumberINT; }
            set { _SheetSubNumberINT = value; OnPropertyChanged("SheetSubNumberINT"); }
        }



        private string _SheetTitle1 = "";
        public string SheetTitle1
        {
            get { return _SheetTitle1; }
            set { _SheetTitle1 = value; OnPropertyChanged("SheetTitle1"); }
        }

        private string _SheetTitle2 = "";
        public string SheetTitle2
        {
            get { return _SheetTitle2; }
            set { _SheetTitle2 = value; OnPropertyChanged("SheetTitle2"); }
        }

        private string _SheetTitle3 = "";
        public string SheetTitle3
        {
            get { return _SheetTitle3; }
            set { _SheetTitle3 = value; OnPropertyChanged("SheetTitle3"); }
        }


        private string _ItemTypeInstanceID = "";
        public string ItemTypeInstanceID
        {
            get { return _ItemTypeInstanceID; }
            set { _ItemTypeInstanceID = value; OnPropertyChanged("ItemTypeInstanceID"); }
        }

        private string _ElementID = "";
        public string ElementID
        {
            get { return _ElementID; }
            set { _ElementID = value; OnPropertyChanged("ElementID"); }
        }

        private string _CellName = "";
        public string CellName
        {
            get { return _CellName; }
            set { _CellName = value; OnPropertyChanged("CellName"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when at least one handler is attached. Listeners use the name
        /// passed in to tell which property changed, so it must match the property's name exactly.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }




    }

}
