using CALDATO.Xamarin.Common.Helpers;
using CALDATO.Xamarin.Common.Pages;
using CALDATO.Xamarin.Common.Services;
using CALDATO.Xamarin.Common.StandIns;
using CALDATO.Xamarin.Common.Xamarin;
using Xamarin.Forms;
using Xunit;
using ZXing;
using ZXing.Net.Mobile.Forms;

namespace CALDATO.Xamarin.Common.Tests;

public class ScanningTests
{
    /// <summary>
    /// A 200 by 200 QR code rendered once to raw pixels and shared by every test; only its decoded
    /// text is checked.
    /// </summary>
    private static readonly ZXing.Rendering.PixelData Qr = new BarcodeWriterPixelData
    {
        Format = BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 }
    }.Write("login-code");

    private readonly ContentPage _page = new BasePage();
    private readonly Application _app;
    private readonly List<string> _handled = new();
    /// <summary>
    /// Tests replace these when a handler must run again, because a completed TaskCompletionSource
    /// cannot be reset.
    /// </summary>
    private TaskCompletionSource _handling = new();
    private TaskCompletionSource _release = new();

    public ScanningTests()
    {
        _app = TestApp.Start(_page);
    }

    /// <summary>
    /// Builds a service for the given scanner that accepts only QR codes, scans from _page, and
    /// pushes its page modally when modal is true.
    /// </summary>
    private CodeScannerService Service(ScannerImpl scanner, bool modal = false) =>
        new(scanner, new List<BarcodeFormat> { BarcodeFormat.QR_CODE }, _page, modal, async result =>
        {
            _handled.Add(result.Text);
            _handling.TrySetResult();
            await _release.Task;
        });

    private IReadOnlyList<Page> Stack => _app.MainPage.Navigation.NavigationStack;

    [Fact]
    public async Task ZXingScanHandsAPresentedCodeToTheHandlerOnce()
    {
        // Completing _release first lets the handler return at once.
        _release.SetResult();
        var service = Service(ScannerImpl.ZXingNoBlackBoxScanner);
        await service.ScanAsync();
        var scanPage = Assert.IsType<NavScannerPage>(Stack.Last());
        var overlay = ((Grid)scanPage.Content).Children.OfType<ScannerOverlay>().Single();
        Assert.Equal("Hold this phone up to the login QR Code", overlay.TopText);
        // The first presentation yields a result and the second yields null, so one scan is
        // handled only once. Analysing stays off after the result.
        Assert.NotNull(scanPage.Present(Qr.Pixels, Qr.Width, Qr.Height));
        Assert.Null(scanPage.Present(Qr.Pixels, Qr.Width, Qr.Height));
        await _handling.Task;
        Assert.Equal(new[] { "login-code" }, _handled);
        Assert.False(scanPage.IsAnalyzing);

        FormsPlatform.AlertAnswer = true;
        await service.ReportScanErrorAndHandleResponse("Bad code", "Try again?", "Yes", "No");
        Assert.True(scanPage.IsScanning && scanPage.IsAnalyzing);
        Assert.Same(scanPage, Stack.Last());
        FormsPlatform.AlertAnswer = false;
        await service.ReportScanErrorAndHandleResponse("Bad code", "Try again?", "Yes", "No");
        Assert.Same(_page, Stack.Last());
        Assert.Equal(new[] { "failure", "failure" }, ((HapticFeedback)DependencyService.Get<IHapticFeedbackService>()).Played.TakeLast(2));
    }

    [Fact]
    public async Task ModalScanIgnoresOtherFormatsAndIsCancelled()
    {
        var service = Service(ScannerImpl.ZXingScanner, modal: true);
        await service.ScanAsync();
        var scanPage = Assert.IsType<NavScannerPage>(_app.MainPage.Navigation.ModalStack.Single());
        var ean = new BarcodeWriterPixelData { Format = BarcodeFormat.EAN_13, Options = { Width = 200, Height = 100 } }.Write("5901234123457");
        // EAN-13 is not an accepted format, so presenting it yields null and the handler never
        // runs.
        Assert.Null(scanPage.Present(ean.Pixels, ean.Width, ean.Height));
        Assert.Empty(_handled);
        await service.CancelScanAsync();
        // Cancelling removes the modal scanner page.
        Assert.Empty(_app.MainPage.Navigation.ModalStack);
    }

    [Fact]
    public async Task AVScanShowsTheOverlayWhileHandlingAndStopsOrRestarts()
    {
        var service = Service(ScannerImpl.AVScanner);
        await service.ScanAsync();
        var scanPage = Assert.IsType<AVScannerPage>(Stack.Last());
        scanPage.ScannerView.Present(Qr.Pixels, Qr.Width, Qr.Height);
        await _handling.Task;
        // While the handler is blocked on _release, a BusyOverlayPage sits on the modal stack.
        Assert.IsType<BusyOverlayPage>(Assert.Single(_app.MainPage.Navigation.ModalStack));
        scanPage.ScannerView.Present(Qr.Pixels, Qr.Width, Qr.Height);
        FormsPlatform.AlertAnswer = true;
        // The error is reported while the handler is still blocked. Answering retry and then
        // releasing must leave the overlay gone and the view scanning again.
        await service.ReportScanErrorAndHandleResponse("Bad code", "Try again?", "Yes", "No");
        _handling = new();
        _release.SetResult();
        await TestApp.Until(() => _app.MainPage.Navigation.ModalStack.Count == 0);
        // The extra delay lets any late stop of the scanner take effect before IsScanning is
        // checked.
        await Task.Delay(50);
        Assert.True(scanPage.ScannerView.IsScanning);

        scanPage.ScannerView.Present(Qr.Pixels, Qr.Width, Qr.Height);
        await _handling.Task;
        await TestApp.Until(() => _app.MainPage.Navigation.ModalStack.Count == 0);
        Assert.Equal(new[] { "login-code", "login-code" }, _handled);
        Assert.True(scanPage.ScannerView.IsScanning);

        // A second AV service is pushed above the first. Its handler returns at once because
        // _release is already complete, and its view then stops scanning. Reporting an error with
        // cancel pops it back to the first scanner page.
        var stopping = Service(ScannerImpl.AVScanner);
        await stopping.ScanAsync();
        var second = (AVScannerPage)Stack.Last();
        second.ScannerView.Present(Qr.Pixels, Qr.Width, Qr.Height);
        await TestApp.Until(() => !second.ScannerView.IsScanning);
        await stopping.ReportScanErrorAndCancelScanAsync("Bad code", "Cancelled", "OK");
        Assert.Same(scanPage, Stack.Last());
        await service.CancelScanAsync();
        // The second cancel does not pop _page itself, so _page stays on top.
        await service.CancelScanAsync();
        Assert.Same(_page, Stack.Last());
    }

    [Fact]
    public async Task ModalAVScanErrorRestartsOrCancelsTheScanner()
    {
        var modalStack = _app.MainPage.Navigation.ModalStack;
        var service = Service(ScannerImpl.AVScanner, modal: true);
        await service.ScanAsync();
        var scanPage = Assert.IsType<AVScannerPage>(Assert.Single(modalStack));
        // Each round needs fresh sources, since the previous ones are already complete. A true
        // answer leaves the modal view scanning, while false stops it, and after the false round
        // the modal stack is empty.
        foreach (var retry in new[] { true, false })
        {
            _handling = new();
            _release = new();
            scanPage.ScannerView.Present(Qr.Pixels, Qr.Width, Qr.Height);
            await _handling.Task;
            FormsPlatform.AlertAnswer = retry;
            await service.ReportScanErrorAndHandleResponse("Bad code", "Try again?", "Yes", "No");
            _release.SetResult();
            // Waits for the busy overlay to leave before checking the scanner.
            await TestApp.Until(() => modalStack.LastOrDefault() is not BusyOverlayPage);
            await Task.Delay(50);
            Assert.Equal(retry, scanPage.ScannerView.IsScanning);
        }
        Assert.Empty(modalStack);
    }

    [Fact]
    public async Task WaitingScanTurnsTheWaitIndicatorOffUntilTheScannerPageGoes()
    {
        var modalStack = _app.MainPage.Navigation.ModalStack;
        var service = Service(ScannerImpl.AVScanner, modal: true);
        // Not awaited here, because with waitForScanCompletion the task stays pending until the
        // scanner page is gone rather than until a code is handled.
        var scanning = service.ScanAsync(waitForScanCompletion: true);
        var scanPage = Assert.IsType<AVScannerPage>(Assert.Single(modalStack));
        scanPage.ScannerView.Present(Qr.Pixels, Qr.Width, Qr.Height);
        await _handling.Task;
        Assert.IsType<BusyOverlayPage>(modalStack.Last());
        _release.SetResult();
        // After handling, the view stops but the page stays, so scanning stays pending until
        // CancelScanAsync removes the page.
        await TestApp.Until(() => !scanPage.ScannerView.IsScanning);
        Assert.Same(scanPage, Assert.Single(modalStack));
        Assert.False(scanning.IsCompleted);
        await service.CancelScanAsync();
        await scanning;
        Assert.Empty(modalStack);

        // The page's wait indicator is turned on first, and starting the ZXing scan turns it off,
        // so the overlay leaves the modal stack. The scan task completes only after
        // NotifyComplete, which brings the overlay back until the matching pop.
        var busy = ((IWaitIndicator)_page).WaitIndicator;
        await busy.PushAsync("loading");
        var zxing = Service(ScannerImpl.ZXingScanner);
        scanning = zxing.ScanAsync(waitForScanCompletion: true);
        Assert.Empty(modalStack);
        await zxing.CancelScanAsync();
        Assert.False(scanning.IsCompleted);
        ((INotifyComplete)zxing).NotifyComplete();
        await scanning;
        Assert.IsType<BusyOverlayPage>(Assert.Single(modalStack));
        await busy.PopAsync("loading");
        Assert.Empty(modalStack);
    }

    [Fact]
    public async Task BusyStackSwitchesTheIndicatorOnlyOnChanges()
    {
        var indicator = new ActivityIndicator();
        int pushes = 0, pops = 0;
        // Pushes are counted by key, so only the first push and the last pop switch the indicator
        // and call the callbacks. Running sets Scale 1.5 and HeightRequest 42, and stopping sets
        // both to 0.
        var spinner = new BusySpinner(indicator, () => pushes++, () => pops++);
        await spinner.PushAsync("a");
        await spinner.PushAsync("b");
        Assert.Equal((1, true, 1.5, 42.0), (pushes, indicator.IsRunning, indicator.Scale, indicator.HeightRequest));
        await spinner.PopAsync("b");
        await spinner.PopAsync("a");
        Assert.Equal((1, false, 0.0, 0.0), (pops, indicator.IsRunning, indicator.Scale, indicator.HeightRequest));

        // PushDeferred records a key without turning the indicator on or calling the push
        // callback. After a real push turns the indicator on, the deferred key keeps it running
        // past that push's pop, until the deferred key is popped.
        spinner.PushDeferred("deferred");
        Assert.Equal(1, pushes);
        await spinner.PushAsync("on");
        await spinner.PopAsync("on");
        Assert.True(indicator.IsRunning);
        await spinner.PopAsync("deferred");
        Assert.False(indicator.IsRunning);

        spinner.PushDeferred("deferred");
        await spinner.PushAsync("on");
        // PopDeferredAsync on "on" leaves the indicator running while "deferred" is still held.
        // This round adds one push and one pop, so both counts reach 3.
        await spinner.PopDeferredAsync("on");
        Assert.True(indicator.IsRunning);
        await spinner.PopAsync("deferred");
        Assert.Equal((3, 3), (pushes, pops));

        // Without callbacks or keys, push and pop still toggle the indicator.
        var bare = new BusySpinner(indicator = new ActivityIndicator());
        await bare.PushAsync();
        Assert.Equal((true, 1.5), (indicator.IsRunning, indicator.Scale));
        await bare.PopAsync();
        Assert.Equal((false, 0.0), (indicator.IsRunning, indicator.HeightRequest));

        // Nested pushes show a single BusyOverlayPage. Calling TurnOnAsync while it is up adds no
        // second one, and the two pops remove it. Each count rises by one, to 4.
        var popup = new BusyPopup(() => pushes++, () => pops++);
        await popup.PushAsync();
        await popup.PushAsync();
        await BusyOverlayPage.TurnOnAsync();
        Assert.IsType<BusyOverlayPage>(Assert.Single(_app.MainPage.Navigation.ModalStack));
        await popup.PopAsync();
        await popup.PopAsync();
        Assert.Empty(_app.MainPage.Navigation.ModalStack);
        Assert.Equal((4, 4), (pushes, pops));
    }
}
