// Stand-in for the Xamarin.Forms platform (the renderers of a phone), which this machine lacks.
// Init sets Device.PlatformServices and the system resources; Show runs an Application as a
// platform would: pages that are shown get IsPlatformEnabled, Appearing and Disappearing follow
// pushes and pops, modal or not, and alerts, action sheets and prompts get the answers a run sets.
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CALDATO.Xamarin.Common.StandIns
{
    public static class FormsPlatform
    {
        private static readonly object _subscriber = new object();
        private static bool _initialized;

        public static string RuntimePlatform { get; set; } = Device.Android;

        /// <summary>The answers the user gives next; each is kept until a run changes it.</summary>
        public static bool AlertAnswer { get; set; } = true;
        public static string ActionSheetAnswer { get; set; }
        public static string PromptAnswer { get; set; }

        /// <summary>What was shown, for a run to read: alert title and message, action sheet title, prompt title.</summary>
        public static List<(Page Page, string Title, string Message)> Alerts { get; } = new List<(Page, string, string)>();
        public static List<(Page Page, string Title)> ActionSheets { get; } = new List<(Page, string)>();
        public static List<(Page Page, string Title)> Prompts { get; } = new List<(Page, string)>();

        public static void Init(string runtimePlatform = null)
        {
            RuntimePlatform = runtimePlatform ?? RuntimePlatform;
            Alerts.Clear();
            ActionSheets.Clear();
            Prompts.Clear();
            if (_initialized) return;
            _initialized = true;
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            MessagingCenter.Subscribe<Page, AlertArguments>(_subscriber, Page.AlertSignalName, (page, args) =>
            {
                Alerts.Add((page, args.Title, args.Message));
                args.SetResult(args.Accept == null || AlertAnswer);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(_subscriber, Page.ActionSheetSignalName, (page, args) =>
            {
                ActionSheets.Add((page, args.Title));
                args.SetResult(ActionSheetAnswer);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(_subscriber, Page.PromptSignalName, (page, args) =>
            {
                Prompts.Add((page, args.Title));
                args.SetResult(PromptAnswer);
            });
        }

        /// <summary>Makes the app current and shows its main page.</summary>
        public static Application Show(Application app)
        {
            Application.Current = app;
            app.ModalPushed += (sender, e) => Appear(e.Modal);
            app.ModalPopped += (sender, e) => e.Modal.SendDisappearing();
            Appear(app.MainPage);
            return app;
        }

        private static void Appear(Page page)
        {
            page.IsPlatformEnabled = true;
            if (page is NavigationPage navigationPage)
            {
                foreach (var child in navigationPage.Pages) child.IsPlatformEnabled = true;
                navigationPage.Pushed += (sender, e) => Appear(e.Page);
                navigationPage.Popped += (sender, e) => e.Page.SendDisappearing();
            }
            page.SendAppearing();
        }

        private class PlatformServices : IPlatformServices
        {
            /// <summary>
            /// Always false here, while on a device it is true off the UI thread.
            /// </summary>
            public bool IsInvokeRequired => false;

            public string RuntimePlatform => FormsPlatform.RuntimePlatform;

            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

            /// <summary>Main-thread calls run in order on the calling thread.</summary>
            public void BeginInvokeOnMainThread(Action action) => action();

            /// <summary>
            /// EnableTimer does nothing, so this ticker never fires and animations get no frames,
            /// unlike a device, where the ticker fires each frame.
            /// </summary>
            public Ticker CreateTicker() => new StandInTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
            {
                NamedSize.Micro => 10,
                NamedSize.Small => 12,
                NamedSize.Large => 22,
                _ => 14
            };

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// Throws here, while a device downloads the stream; OpenUriAction below likewise
            /// throws instead of opening the link.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => throw new NotSupportedException();

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => { if (!callback()) timer.Dispose(); }, null, interval, interval);
            }

            public void QuitApplication()
            {
            }

            /// <summary>
            /// Every view measures as zero by zero here, while a device measures the native
            /// control.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        }

        private class StandInTicker : Ticker
        {
            protected override void EnableTimer()
            {
            }

            protected override void DisableTimer()
            {
            }
        }

        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
