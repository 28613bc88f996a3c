using System.Threading.Tasks;
using Xamarin.Forms;

namespace CALDATO.Xamarin.Common.Pages
{
    /// <summary>
    /// A busy page shown modally over the app's main page while on. Turning it on again while it is
    /// shown changes nothing.
    /// </summary>
    public class BusyOverlayPage : ContentPage
    {
        private static BusyOverlayPage _shown;

        public BusyOverlayPage()
        {
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.4);
            Content = new ActivityIndicator
            {
                IsRunning = true,
                Color = SBColor.SBOrange,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
        }

        public static Task TurnOnAsync() => Device.InvokeOnMainThreadAsync(async () =>
        {
            if (_shown != null) return;
            _shown = new BusyOverlayPage();
            await Application.Current.MainPage.Navigation.PushModalAsync(_shown, false);
        });

        public static Task TurnOffAsync() => Device.InvokeOnMainThreadAsync(async () =>
        {
            if (_shown == null) return;
            _shown = null;
            await Application.Current.MainPage.Navigation.PopModalAsync(false);
        });
    }
}
