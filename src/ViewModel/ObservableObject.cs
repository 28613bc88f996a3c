/*
 * Implements INotifyPropertyChanged with a SetProperty helper that stores a value and raises
 * PropertyChanged only when the value differs and passes optional validation.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace CALDATO.Xamarin.Common.ViewModel
{
    public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Steps run in order: equality check, validateValue(old, new), store, onChanged, notify.
        /// Returns true only when the value was stored; CallerMemberName supplies the calling
        /// property's name.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null, Func<T, T, bool> validateValue = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            if (validateValue != null && !validateValue(backingStore, value))
                return false;

            backingStore = value;

            onChanged?.Invoke();

            OnPropertyChanged(propertyName);

            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
