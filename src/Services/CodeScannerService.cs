/*
 * Runs a barcode scan on one of two scanner pages and hands each result to a handler the caller
 * supplies. The handler can then restart or close the scan, for example after an error. ScanAsync
 * pushes either an AVScannerPage or a ZXing NavScannerPage onto the page's navigation stack, or
 * onto its modal stack when Modal is set. Each page's result callback runs HandleScanResultAsync
 * on a pool thread. RestartScanAsync and CancelScanAsync act on the top of that same stack. A
 * waiting caller is released through CompletionSemaphore when NotifyComplete is called; the
 * service passes itself to AVScannerPage, so that page can reach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALDATO.Xamarin.Common.Helpers;
using CALDATO.Xamarin.Common.Pages;
using CALDATO.Xamarin.Common.Utils;
using CALDATO.Xamarin.Common.Xamarin;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using Device = Xamarin.Forms.Device;
using DependencyService = Xamarin.Forms.DependencyService;
using MainThread = Xamarin.Essentials.MainThread;
using Page = Xamarin.Forms.Page;

namespace CALDATO.Xamarin.Common.Services {

    public class CodeScannerService : IWaitForCompletion, INotifyComplete {

        protected readonly ILogging _logging;
        /// <summary>
        /// Set while a result is being handled on the AV path, so further results are dropped. It
        /// is cleared only when a restart was requested during the handling.
        /// </summary>
        protected bool _throttleScan;

        public ScannerImpl ScannerImpl { get; }
        public List<BarcodeFormat> PossibleFormats { get; }
        public Page Page { get; }
        protected Func<Result, Task> HandleScanResultAsync { get; set; }
        public bool Modal { get; }
        /// <summary>
        /// Starts at zero with a maximum of one, so a wait blocks until NotifyComplete. A second
        /// release before any wait throws SemaphoreFullException. ScanAsync replaces the semaphore
        /// for each scan.
        /// </summary>
        public SemaphoreSlim CompletionSemaphore { get; private set; } = new SemaphoreSlim(0, 1);
        // will not work while scan in progress or completed
        protected bool RestartScan { get; set; } = false;

        public CodeScannerService(ScannerImpl scannerImpl, List<BarcodeFormat> possibleFormats, Page page, bool modal, Func<Result, Task> handleScanResultAsync) {
            _logging = DependencyService.Get<ILogging>();
            ScannerImpl = scannerImpl;
            PossibleFormats = possibleFormats;
            Page = page;
            Modal = modal;
            HandleScanResultAsync = handleScanResultAsync;
        }

        /// <summary>
        /// Returns as soon as the scanner page is pushed, unless waitForScanCompletion is true. In
        /// that case it also waits for NotifyComplete and then pops the indicator entry it pushed,
        /// under the same class-name key. A ScannerImpl that matches no case pushes no page.
        /// </summary>
        public async Task ScanAsync(bool waitForScanCompletion = false) {
            CompletionSemaphore = new SemaphoreSlim(0, 1);
            var busyIndicator = Page as IWaitIndicator;
            // When waiting for completion, a non-busy entry keyed by class name turns any busy
            // indicator off while the scanner is up; the matching pop brings back what was there.
            if (busyIndicator != null && waitForScanCompletion) await busyIndicator.WaitIndicator.PushAsync(nameof(CodeScannerService), false);
            _logging.LogEvent(AppLogLevel.Info, $"{GetType().Name}.ScanAsync start {ScannerImpl} scan");
            // pushing async causes a delay in showing the scanning page, negligible in ZXing
            switch (ScannerImpl){
                case ScannerImpl.AVScanner: await ScanAVCaptureAsync(); break;
                case ScannerImpl.ZXingScanner: case ScannerImpl.ZXingNoBlackBoxScanner: await ScanZXingAsync(); break;
            }

            if (waitForScanCompletion) {
                await WaitForCompletionAsync();
                busyIndicator?.WaitIndicator.PopAsync(nameof(CodeScannerService));
                _logging.LogEvent(AppLogLevel.Info, $"{GetType().Name}.ScanAsync finish {ScannerImpl} scan");
            }
        }

        void INotifyComplete.NotifyComplete() => CompletionSemaphore.Release();

        public Task WaitForCompletionAsync() => CompletionSemaphore.WaitAsync();

        /// <summary>
        /// The overlay texts are fixed and ask for a login QR code, whatever PossibleFormats holds.
        /// </summary>
        protected virtual async Task ScanZXingAsync() {
            Console.WriteLine("Scanning ZXing pushed");
            var scannerOverlay = new ScannerOverlay { TopText = "Hold this phone up to the login QR Code", BottomText = "Scanning will happen automatically" };
            var options = new MobileBarcodeScanningOptions { PossibleFormats = PossibleFormats };
            var scanPage = new NavScannerPage(options, null, null, scannerOverlay);
            // Each result stops scanning at once and pauses analysis on the main thread before the
            // handler runs. Resuming is left to RestartScanAsync, and this path never pops the
            // page itself.
            scanPage.OnScanResult += (result) => {
                scanPage.IsScanning = false; // stop further callbacks
                Device.InvokeOnMainThreadAsync(async () => {
                    // Stop analysis until we navigate away so we don't keep reading barcodes
                    scanPage.PauseAnalysis();
                    Console.WriteLine("Scanner Paused");
                    Console.WriteLine(result.Text);
                    await Task.Run(async () =>
                        await HandleScanResultAsync(result));
                }); };
            scanPage.IsScanning = true;
            await NavigationUtils.PushAsync(Page.Navigation, scanPage, true, Modal);
        }

        protected virtual async Task ScanAVCaptureAsync() {
            // Both flags are reset for each new scan, so a previous scan's throttle or restart
            // request does not carry over.
            _throttleScan = false;
            RestartScan = false;
            Console.WriteLine("Scanning ACapture pushed");
            var scanPage = new AVScannerPage(null, this);
            // Results are queued to the main thread, where _throttleScan is both read and set, so
            // only the first of several quick results reaches the handler. The busy overlay covers
            // the scanner while the handler runs. Afterwards scanning stays on only if
            // RestartScanAsync set RestartScan while the handler was running.
            scanPage.ScannerView.OnScanResult += (result) => {
                Device.BeginInvokeOnMainThread(async () => {
                    // ignore further results while one is being handled
                    if (_throttleScan) return;
                    _throttleScan = true;
                    await BusyOverlayPage.TurnOnAsync();
                    Console.WriteLine(result.Text);
                    await Task.Run(async () => await HandleScanResultAsync(result));
                    await BusyOverlayPage.TurnOffAsync();
                    if (!RestartScan)
                        scanPage.ScannerView.IsScanning = false;
                    else
                        _throttleScan = false;
                });
            };
            scanPage.ScannerView.IsScanning = true;
            await NavigationUtils.PushAsync(Page.Navigation, scanPage, true, Modal);
        }

        /// <summary>
        /// Plays failure haptics and shows a two-button alert on the main thread; accept restarts
        /// the current scanner and cancel closes it. The returned task completes after the chosen
        /// action.
        /// </summary>
        public async Task ReportScanErrorAndHandleResponse(string title, string message, string accept, string cancel) {
            var hapticFeedback = DependencyService.Get<IHapticFeedbackService>();
            await MainThread.InvokeOnMainThreadAsync(async () => {
                hapticFeedback.ScanFailureFeedback();
                var response = await Page.DisplayAlert(title, message, accept, cancel);
                if (response) {
                    await RestartScanAsync();
                } else {
                    await CancelScanAsync();
                }
            });
        }

        /// <summary>
        /// One-button variant: whichever way the alert is dismissed, the scan is closed.
        /// </summary>
        public async Task ReportScanErrorAndCancelScanAsync(string title, string message, string cancel) {
            var hapticFeedback = DependencyService.Get<IHapticFeedbackService>();
            await MainThread.InvokeOnMainThreadAsync(async () => {
                hapticFeedback.ScanFailureFeedback();
                await Page.DisplayAlert(title, message, cancel);
                await CancelScanAsync();
            });
        }

        private Task RestartScanAsync() {
            // Modal picks the stack the scanner page was pushed onto, so the lookup matches how
            // ScanAsync opened it.
            var stack = Modal ? Page.Navigation.ModalStack : Page.Navigation.NavigationStack;
            switch (ScannerImpl){
                case ScannerImpl.AVScanner:
                    // Acts only when the scanner page is on top of the stack, below any busy overlay
                    // shown while a result is handled; otherwise nothing changes.
                    if (stack.LastOrDefault(p => !(p is BusyOverlayPage)) is AVScannerPage avScannerPage){
                        avScannerPage.ScannerView.IsScanning = true;
                        RestartScan = true;
                    }
                    break;
                case ScannerImpl.ZXingScanner: case ScannerImpl.ZXingNoBlackBoxScanner:
                    // Only the very top page is checked, since the ZXing path shows no busy
                    // overlay. The scanner is resumed only if that page is a NavScannerPage.
                    if (stack[stack.Count - 1] is NavScannerPage navScannerPage) {
                        navScannerPage.ResumeAnalysis();
                        navScannerPage.IsScanning = true;
                        Console.WriteLine("Scanner Resumed");
                    }
                    break;
            }
            return Task.CompletedTask;
        }

        public async Task CancelScanAsync() {
            var stack = Modal ? Page.Navigation.ModalStack : Page.Navigation.NavigationStack;
            switch (ScannerImpl){
                case ScannerImpl.AVScanner:
                    // The busy overlay shown while a result is handled goes first. Pops only when the
                    // scanner page is then on top, so other pages are never removed.
                    await BusyOverlayPage.TurnOffAsync();
                    if (stack[stack.Count - 1] is AVScannerPage avScannerPage)
                        await NavigationUtils.PopAsync(avScannerPage.Navigation, true, Modal);
                    break;
                case ScannerImpl.ZXingScanner: case ScannerImpl.ZXingNoBlackBoxScanner:
                    // The ZXing page is popped only when it is the top page, so other pages stay
                    // in place.
                    if (stack[stack.Count - 1] is NavScannerPage navScannerPage)
                        await NavigationUtils.PopAsync(navScannerPage.Navigation, true, Modal);
                    break;
            }
        }
    }
}
