/*
 * Gives settings classes change notification: a subclass calls OnPropertyChanged from a property
 * setter, and the caller's member name is reported automatically.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MonitorServer
{
    public abstract class AppSettingsBase :INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
