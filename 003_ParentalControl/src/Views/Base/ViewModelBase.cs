/*
 * Base for view models: RaisePropertyChangedEvent raises PropertyChanged for the given property
 * name (the calling property's when none is given) so WPF bindings refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ParentalControl.Views.Base
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void RaisePropertyChangedEvent([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
