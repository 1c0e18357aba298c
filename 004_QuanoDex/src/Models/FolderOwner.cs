/*
 * Holds a folder owner's root subfolder name, full name and short name, and validates the two
 * names for data binding through IDataErrorInfo. The indexer, the IsValid property and the
 * ValidatedProperties list all route through GetValidationError, which returns null for a valid
 * property and a message for an empty one.
 */
using System.ComponentModel;

namespace QuanoDex.Models
{
    public class FolderOwner : INotifyPropertyChanged, IDataErrorInfo
    {

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        

        private string _RootSubFolderName = "";
        public string RootSubFolderName {
            get { return _RootSubFolderName; }
            set { _RootSubFolderName = value; OnPropertyChanged("RootSubFolderName"); }
        }
        private string _OwnerFullName = "";
        /// <summary>
        /// Setting either name also raises IsValid, so anything bound to it re-reads the aggregate
        /// after each edit; RootSubFolderName is not validated and does not raise it.
        /// </summary>
        public string OwnerFullName { get { return _OwnerFullName; } set { _OwnerFullName = value; OnPropertyChanged("OwnerFullName"); OnPropertyChanged("IsValid"); } }
        private string _OwnerShortName = "";
        public string OwnerShortName { get { return _OwnerShortName; } set { _OwnerShortName = value; OnPropertyChanged("OwnerShortName"); OnPropertyChanged("IsValid"); } }

        /// <summary>
        /// No object-level error is reported; only per-property messages come from the indexer.
        /// </summary>
        string IDataErrorInfo.Error => null;
        string IDataErrorInfo.this[string propertyName] => GetValidationError(propertyName);

        public bool IsValid
        {
            get
            {
                foreach (string property in ValidatedProperties)
                {
                    if (GetValidationError(property) != null)
                        return false;
                }


                return true;
            }
        }

        /// <summary>
        /// Property names outside the switch, such as RootSubFolderName, fall through and return
        /// null, which counts as valid.
        /// </summary>
        private string GetValidationError(string propertyName)
        {
            string error = null;

            switch (propertyName)
            {
                case "OwnerFullName":
                    error = ValidateOwnerFullName();
                    break;

                case "OwnerShortName":
                    error = ValidateOwnerShortName();
                    break;
            }

            return error;
        }

        private string ValidateOwnerFullName()
        {
            // Compares against "" only: a value of " " passes, and so does null, because null !=
            // "" is true.
            if (this.OwnerFullName != "")
                return null;
            return "Owner full name cant be blank!";
        }
        private string ValidateOwnerShortName()
        {
            if (this.OwnerShortName != "")
                return null;
            return "Owner short name cant be blank!";
        }
       


       private static readonly string[] ValidatedProperties =
       {
            "OwnerFullName",
            "OwnerShortName"
        };
    }
}
