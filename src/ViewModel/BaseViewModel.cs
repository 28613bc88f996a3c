/*
 * Adds a busy flag with its inverse, overridable appearance hooks, and an alert request routed
 * through an internal event.
 */
using System.Threading.Tasks;

namespace CALDATO.Xamarin.Common.ViewModel
{
    public class BaseViewModel : ObservableObject
    {
        private bool isBusy;

        public bool IsBusy
        {
            get => isBusy;
            // IsNotBusy is announced through onChanged, before IsBusy itself, and only on a real
            // change.
            set => SetProperty<bool>(ref isBusy, value, "IsBusy", () => OnPropertyChanged("IsNotBusy"));
        }

        public bool IsNotBusy => !IsBusy;

        public virtual void OnAppearing() { }

        public virtual void OnDisappearing() { }

        internal event System.Func<string, Task> DoDisplayAlert;
        /// <summary>
        /// Returns a completed task when nothing subscribes.
        /// </summary>
        public Task DisplayAlertAsync(string message) => DoDisplayAlert?.Invoke(message) ?? Task.CompletedTask;
    }
}
