using System.ComponentModel;

namespace Weldefen.Coolendar2InstallerApi.ViewModels
{
    /// <summary>
    /// Provides support for notifying the UI that a property value has changed.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        protected ViewModel()
        {
        }

        /// <summary>
        /// Assigns the value and raises PropertyChanged for each name; returns false, raising
        /// nothing, when the value equals the current one.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T target, T value, params string[] changedPropertyNames)
        {
            if (target == null && value == null)
                return false;
            if (target != null && value != null && target.Equals(value))
                return false;
            target = value;
            OnPropertyChanged(changedPropertyNames);
            return true;
        }

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyNames">The properties that have a new value.</param>
        protected virtual void OnPropertyChanged(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                    handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
