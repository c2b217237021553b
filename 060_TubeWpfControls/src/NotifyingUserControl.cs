/*
 * A UserControl base class that lets derived controls raise PropertyChanged, either with prepared
 * event args or with the calling member's name filled in by CallerMemberName; the empty delegate
 * means no null check is needed.
 */
namespace TubeWpfControls
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows.Controls;

    public class NotifyingUserControl : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected void NotifyPropertyChanged(PropertyChangedEventArgs e)
        {
            this.PropertyChanged(this, e);
        }

        protected void NotifyPropertyChange([CallerMemberName] string propertyName = "")
        {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    
}
