// Stand-in for ZXing.Net.Mobile.Forms, which the registry does not serve: the camera behind the
// scanner view and page. A run presents an image (BGRA32 pixels, as ZXing.Net's pixel data writer
// draws them); while scanning and not paused, it is decoded with ZXing.Net's reader, limited to the
// options' formats when they name any, and OnScanResult is raised with the real result.
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeValueProperty =
            BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView));

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }
    }

    public class ZXingScannerView : View
    {
        public event ScanResultDelegate OnScanResult;

        public MobileBarcodeScanningOptions Options { get; set; } = new MobileBarcodeScanningOptions();
        public bool IsScanning { get; set; }
        public bool IsAnalyzing { get; set; } = true;

        public void PauseAnalysis() => IsAnalyzing = false;

        public void ResumeAnalysis() => IsAnalyzing = true;

        /// <summary>
        /// The camera sees an image; returns the result raised, or null when none was.
        /// </summary>
        public Result Present(byte[] bgra32Pixels, int width, int height)
        {
            if (!IsScanning || !IsAnalyzing)
                return null;
            var reader = new BarcodeReaderGeneric();
            if (Options?.PossibleFormats?.Count > 0)
                reader.Options.PossibleFormats = Options.PossibleFormats;
            var result = reader.Decode(new RGBLuminanceSource(bgra32Pixels, width, height, RGBLuminanceSource.BitmapFormat.BGRA32));
            if (result != null)
                OnScanResult?.Invoke(result);
            return result;
        }
    }

    public class ZXingScannerPage : ContentPage
    {
        private readonly ZXingScannerView _scannerView;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            _scannerView = new ZXingScannerView { Options = options ?? new MobileBarcodeScanningOptions() };
            _scannerView.OnScanResult += result => OnScanResult?.Invoke(result);
            var grid = new Grid();
            grid.Children.Add(_scannerView);
            if (customOverlay != null)
                grid.Children.Add(customOverlay);
            Content = grid;
        }

        public event ScanResultDelegate OnScanResult;

        public bool IsScanning
        {
            get => _scannerView.IsScanning;
            set => _scannerView.IsScanning = value;
        }

        public bool IsAnalyzing => _scannerView.IsAnalyzing;

        public void PauseAnalysis() => _scannerView.PauseAnalysis();

        public void ResumeAnalysis() => _scannerView.ResumeAnalysis();

        public Result Present(byte[] bgra32Pixels, int width, int height) => _scannerView.Present(bgra32Pixels, width, height);
    }
}
