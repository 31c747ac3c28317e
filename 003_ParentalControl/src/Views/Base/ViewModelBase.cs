/*
 * Base for view models: RaisePropertyChangedEvent raises PropertyChanged for the given property
 * name so WPF bindings refresh.
 */
using System.ComponentModel;

namespace ParentalControl.Views.Base
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChangedEvent(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
