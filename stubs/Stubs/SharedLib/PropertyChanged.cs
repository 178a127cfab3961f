// Stand-in for SharedLib's PropertyChangedBase and PropertyChangedNotificator (outside library, not
// available): INotifyPropertyChanged bases that raise PropertyChanged for a property name, and set a
// property's field and raise it.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SharedLib
{
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            RaisePropertyChanged(propertyName);
        }
    }

    public abstract class PropertyChangedNotificator : PropertyChangedBase
    {
    }
}
