using CALDATO.Xamarin.Common.Xamarin;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace CALDATO.Xamarin.Common.Pages
{
    /// <summary>
    /// A page holding the camera's scanner view. As the page goes away the camera stops and the
    /// waiting party is told through INotifyComplete.
    /// </summary>
    public class AVScannerPage : ContentPage
    {
        private readonly INotifyComplete _notifyComplete;

        public ZXingScannerView ScannerView { get; }

        public AVScannerPage(MobileBarcodeScanningOptions options, INotifyComplete notifyComplete)
        {
            _notifyComplete = notifyComplete;
            ScannerView = new ZXingScannerView { Options = options ?? new MobileBarcodeScanningOptions() };
            Content = ScannerView;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ScannerView.IsScanning = false;
            _notifyComplete?.NotifyComplete();
        }
    }
}
