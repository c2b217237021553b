using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TS_Factory_Settings
{
    /// <summary>
    /// Base of every page of the acceptance record: raises PropertyChanged when a property is set
    /// through SetField.
    /// </summary>
    public class C_Std : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
