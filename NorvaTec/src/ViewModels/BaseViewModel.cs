/*
 * Raises PropertyChanged when a property's value changes and gives every view model the shared
 * dialog service.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;

namespace NorvaTec.ViewModels
{
    /// <summary>
    /// Property change notification and the dialogs every view model shows.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every view model reads the same UserDialogs.Instance.
        /// </summary>
        protected IUserDialogs Dialog = UserDialogs.Instance;

        bool isBusy;
        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            // Setting the same value again raises no event and returns false, so setters can tell
            // that nothing changed.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
