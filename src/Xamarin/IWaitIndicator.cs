/*
 * Offers an IBusy indicator and a text prompt whose defaults are OK and Cancel, a maxLength of -1,
 * a null keyboard and empty initial text.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Xamarin
{
    public interface IWaitIndicator
    {
        IBusy WaitIndicator { get; }

        System.Threading.Tasks.Task<string> DisplayPromptAsync(string title, string message, string accept = "OK",
            string cancel = "Cancel",
            string placeholder = null, int maxLength = -1, Keyboard keyboard = null, string initialValue = "");
    }
}
