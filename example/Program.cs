// Types each argument into an e-mail field on a validated page and prints whether the page is valid.
using CALDATO.Xamarin.Common.Behaviors;
using CALDATO.Xamarin.Common.Services;
using CALDATO.Xamarin.Common.StandIns;
using Xamarin.Forms;

// Comes before any view is built: it sets Device.PlatformServices, registers the system resources
// provider and clears the alerts, action sheets and prompts recorded earlier.
FormsPlatform.Init();
DependencyService.Register<IAppState, ExampleAppState>();
DependencyService.Register<ILogging, Logging>();
DependencyService.Register<IExclusiveOperationService, ExclusiveOperationService>();

var pageValidator = new ExamplePageValidator();
var email = new Entry();
var page = new ContentPage { Content = email };
page.Behaviors.Add(pageValidator);
// GroupBehavior links the field's validator to the page validator whose IsValid the loop prints.
email.Behaviors.Add(new EmailValidatorBehavior { GroupBehavior = pageValidator });
// Show makes the app current, marks the navigation page and its pages as platform-enabled and
// sends Appearing before any text is typed.
FormsPlatform.Show(new Application { MainPage = new NavigationPage(page) });

foreach (var text in args)
{
    email.Text = text;
    Console.WriteLine($"{text}: {(pageValidator.IsValid ? "valid" : "invalid")}");
}

class ExamplePageValidator : PageValidatorBehavior<ExamplePageValidator>
{
    public override void ValidityChanged(bool isValid) { }
}

class ExampleAppState : IAppState
{
    private AppLogLevel _level = AppLogLevel.Info;
    /// <summary>
    /// A new id for each instance, so it differs from run to run but stays the same within one run.
    /// </summary>
    private readonly Guid _installId = Guid.NewGuid();
    public Task Init() => Task.CompletedTask;
    public Guid GetInstallId() => _installId;
    public AppLogLevel GetAppLogLevel() => _level;
    public void SetAppLogLevel(AppLogLevel level) => _level = level;
}
