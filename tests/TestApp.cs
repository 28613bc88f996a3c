using CALDATO.Xamarin.Common.Services;
using CALDATO.Xamarin.Common.StandIns;
using Xamarin.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CALDATO.Xamarin.Common.Tests;

/// <summary>The app's own state, as an app registers it.</summary>
public class TestAppState : IAppState
{
    public static readonly Guid InstallId = Guid.NewGuid();
    public static AppLogLevel Level { get; set; } = AppLogLevel.Info;
    public Task Init() => Task.CompletedTask;
    public Guid GetInstallId() => InstallId;
    public AppLogLevel GetAppLogLevel() => Level;
    public void SetAppLogLevel(AppLogLevel level) => Level = level;
}

/// <summary>Starts the platform stand-in and registers the app's services, as an app does at start.</summary>
public static class TestApp
{
    static TestApp()
    {
        FormsPlatform.Init();
        DependencyService.Register<IAppState, TestAppState>();
        DependencyService.Register<ILogging, Logging>();
        DependencyService.Register<IExclusiveOperationService, ExclusiveOperationService>();
        DependencyService.Register<IHapticFeedbackService, HapticFeedback>();
        DependencyService.Register<ISharedSecureStorageService, SharedKeychain>();
    }

    /// <summary>A fresh app whose main page is a NavigationPage around the given page.</summary>
    public static Application Start(Page page = null, string runtimePlatform = Device.Android)
    {
        FormsPlatform.Init(runtimePlatform);
        global::Xamarin.Essentials.StandInDevice.Reset();
        TestAppState.Level = AppLogLevel.Info;
        FormsPlatform.AlertAnswer = true;
        return FormsPlatform.Show(new Application { MainPage = new NavigationPage(page ?? new ContentPage()) });
    }

    /// <summary>Waits up to five seconds for work on other threads to reach a state.</summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 500 && !condition(); i++) await Task.Delay(10);
        Xunit.Assert.True(condition());
    }
}
