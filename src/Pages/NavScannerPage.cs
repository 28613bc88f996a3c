using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace CALDATO.Xamarin.Common.Pages
{
    /// <summary>
    /// The ZXing scanner page as it is pushed on a navigation stack: its title and an optional
    /// toolbar item in the navigation bar, the overlay over the camera.
    /// </summary>
    public class NavScannerPage : ZXingScannerPage
    {
        public NavScannerPage(MobileBarcodeScanningOptions options, string title, ToolbarItem toolbarItem, View overlay)
            : base(options, overlay)
        {
            Title = title;
            if (toolbarItem != null)
                ToolbarItems.Add(toolbarItem);
        }
    }
}
