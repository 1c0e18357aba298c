using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CreateDesignFiles
{
    /// <summary>
    /// Holds the values of a grid row by property name. Every set raises PropertyChanged, also when
    /// the same list object is set again after it was refilled, so the grid shows the new content.
    /// </summary>
    public abstract class RowData : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T Get<T>([CallerMemberName] string name = null)
        {
            return values.TryGetValue(name, out object value) ? (T)value : default(T);
        }

        protected void Set(object value, [CallerMemberName] string name = null)
        {
            values[name] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
