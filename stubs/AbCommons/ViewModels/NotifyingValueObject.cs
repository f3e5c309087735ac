// Stand-in for the maker's AbCommons library: base of the view models that notify bindings.
using System.ComponentModel;

namespace AbCommons.ViewModels
{
    public abstract class NotifyingValueObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
