// Stand-in for SharedLib's PropertyChangedBase and PropertyChangedNotificator (outside library, not
// available): INotifyPropertyChanged bases that raise PropertyChanged for a property name.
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
    }

    public abstract class PropertyChangedNotificator : PropertyChangedBase
    {
    }
}
