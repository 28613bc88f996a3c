using CALDATO.Xamarin.Common.Services;
using CALDATO.Xamarin.Common.Utils;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xunit;
using StandInDevice = Xamarin.Essentials.StandInDevice;

namespace CALDATO.Xamarin.Common.Tests;

public class LoggingTests
{
    /// <summary>
    /// Resolved after Start, so this is whatever TestApp registered for ILogging.
    /// </summary>
    private readonly ILogging _logging;

    public LoggingTests()
    {
        // Start must come before the Get below, because the static TestApp constructor does the
        // registrations when TestApp is first used.
        TestApp.Start();
        _logging = DependencyService.Get<ILogging>();
        // These lists are static and shared by all tests, so clearing them keeps checks such as
        // Assert.Single from counting earlier tests' events. TestApp turns off parallel test runs,
        // so nothing else writes to them in the meantime.
        Analytics.Events.Clear();
        Crashes.Errors.Clear();
    }

    [Fact]
    public void EventAtOrAboveTheLevelReachesAnalytics()
    {
        _logging.LogEvent(AppLogLevel.Info, "started");
        // At the Info level that Start sets, an Info event is sent, and its name is the level and
        // the message joined by a colon.
        Assert.Equal("Info: started", Assert.Single(Analytics.Events).Name);
    }

    [Fact]
    public void EventsBelowTheLevelOrFromAVirtualDeviceAreNotSent()
    {
        // Debug is below Info, so this event is dropped.
        _logging.LogEvent(AppLogLevel.Debug, "detail");
        // Once the device reports itself as virtual, even an Error event and an exception are
        // dropped, so both lists stay empty.
        StandInDevice.DeviceType = global::Xamarin.Essentials.DeviceType.Virtual;
        _logging.LogEvent(AppLogLevel.Error, "emulated");
        _logging.LogException(new Exception("emulated"));
        Assert.Empty(Analytics.Events);
        Assert.Empty(Crashes.Errors);
    }

    [Fact]
    public void DictionaryEventAddsInstallIdOnceAndStopsOnTestCloud()
    {
        var dict = new Dictionary<string, string> { ["k"] = "v" };
        _logging.LogEvent(AppLogLevel.Warn, "with dict", dict);
        var sent = Assert.Single(Analytics.Events);
        Assert.Equal(TestAppState.InstallId.ToString(), sent.Properties["InstallId"]);
        Assert.Equal("v", sent.Properties["k"]);
        // The same dictionary instance goes in a second time, after the first call put InstallId
        // on the sent event. The call must still send one more event rather than fail on a key
        // that already exists.
        _logging.LogEvent(AppLogLevel.Warn, "again", dict);
        Assert.Equal(2, Analytics.Events.Count);

        // While XAMARIN_TEST_CLOUD is set, the dictionary overload sends nothing, so the count
        // stays at 2. The finally block clears the variable even if the call throws, so later
        // tests do not inherit it.
        Environment.SetEnvironmentVariable("XAMARIN_TEST_CLOUD", "1");
        try { _logging.LogEvent(AppLogLevel.Warn, "cloud", new Dictionary<string, string>()); }
        finally { Environment.SetEnvironmentVariable("XAMARIN_TEST_CLOUD", null); }
        Assert.Equal(2, Analytics.Events.Count);
    }

    [Fact]
    public void ExceptionGoesToCrashesAndAnalyticsWithTheSameDictionary()
    {
        var exception = new InvalidOperationException("outer", new Exception("inner"));
        _logging.LogException(exception, "while saving");
        // This exception has no message argument and no inner exception, so its event name falls
        // back to the exception's own message.
        _logging.LogException(new Exception("untitled"));

        // Crashes records the very same exception instance, with InstallId, the inner exception's
        // message and the caller's message. The first Analytics event must carry an equal
        // dictionary.
        var (error, properties) = Crashes.Errors.First();
        Assert.Same(exception, error);
        Assert.Equal(TestAppState.InstallId.ToString(), properties["InstallId"]);
        Assert.Equal("inner", properties["InnerExceptionMessage"]);
        Assert.Equal("while saving", properties["Message"]);
        Assert.Equal(new[] { "Error: while saving", "Error: untitled" }, Analytics.Events.Select(e => e.Name));
        Assert.Equal(properties, Analytics.Events.First().Properties);
    }

    [Fact]
    public void ExDictHoldsTypeVersionsAndCallerAndIncludeKeepsExistingKeys()
    {
        // The key URL already exists, so Include keeps its value and skips the new one. Extra is
        // added, and the trailing Odd has no value to pair with, so it is dropped.
        var dict = new TimeoutException().ExDict("http://host/x").Include("URL", "other", "Extra", "1", "Odd");
        Assert.Equal("TimeoutException", dict["ExType"]);
        Assert.StartsWith(global::Xamarin.Essentials.VersionTracking.CurrentVersion + " (build ", dict["App Version"]);
        Assert.Equal("Version:True, Build:True", dict["First Time On"]);
        // The caller fields describe whoever called ExDict, so they name this test method and this
        // file.
        Assert.Equal(nameof(ExDictHoldsTypeVersionsAndCallerAndIncludeKeepsExistingKeys), dict["Calling Method"]);
        Assert.EndsWith("LoggingTests.cs", dict["Calling File"]);
        Assert.True(int.Parse(dict["Calling Line Number"]) > 0);
        Assert.Equal("http://host/x", dict["URL"]);
        Assert.Equal("1", dict["Extra"]);
        Assert.False(dict.ContainsKey("Odd"));
    }

    [Fact]
    public async Task ConcurrentOperationsOverlapAndAnExclusiveOneWaitsForThem()
    {
        var service = new ExclusiveOperationService();
        var first = await service.ConcurrentOperationAsync();
        var second = await service.ConcurrentOperationAsync();
        // AsTask turns the ValueTask into a task whose IsCompleted can be checked more than once.
        // The 50 ms delays give a request that was wrongly granted time to finish, so a pending
        // task shows it is really waiting.
        var exclusive = service.ExclusiveOperationAsync().AsTask();
        await Task.Delay(50);
        Assert.False(exclusive.IsCompleted);
        first.Dispose();
        second.Dispose();
        var held = await exclusive;
        // While the exclusive hold is active, a new concurrent request also waits, until held is
        // disposed.
        var concurrent = service.ConcurrentOperationAsync().AsTask();
        await Task.Delay(50);
        Assert.False(concurrent.IsCompleted);
        held.Dispose();
        (await concurrent).Dispose();
    }
}
