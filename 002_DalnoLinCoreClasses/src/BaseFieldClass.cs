/*
 * Base for bindable objects: NotifyPropertyChanged raises PropertyChanged with the given name, and
 * does nothing while nobody subscribes.
 */
using System.ComponentModel;

namespace DalnoLin.Devices.Classes
{
    public class BaseFieldClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string _propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_propertyName));
        }
    }
}
