/*
 * Tests the clock-accuracy service against a local time server running five seconds behind this
 * clock. One test traces the measured sample and delta; the other covers the background count,
 * failing and missing servers and the fire-and-forget check. The constructor points the static
 * TimeUrl at each test's own server before building the service.
 */
using System.Net;
using CALDATO.Xamarin.Common.Services;
using CALDATO.Xamarin.Common.StandIns;
using Microsoft.AppCenter.Crashes;
using Xunit;

namespace CALDATO.Xamarin.Common.Tests;

public class ClockTests : IDisposable
{
    private readonly WorldTimeServer _server = new() { Offset = TimeSpan.FromSeconds(-5) };
    private readonly ClockAccuracyService _clock;

    public ClockTests()
    {
        TestApp.Start();
        ClockAccuracyService.TimeUrl = _server.Url;
        _clock = new ClockAccuracyService();
    }

    public void Dispose() => _server.Dispose();

    [Fact]
    public async Task SampleAgainstAServerFiveSecondsBehind()
    {
        var before = DateTime.UtcNow;
        await _clock.CheckExternalTimeAsync();
        var elapsed = DateTime.UtcNow - before;
        Assert.InRange(_clock.LastSampleTime, before.AddSeconds(-5).AddMilliseconds(-1), before.Add(elapsed).AddSeconds(-5));
        // With the server five seconds behind, the delta should be about 5000 ms, widened by the
        // call's length: a 40 ms call allows 4999 to 5041 ms.
        Assert.InRange(_clock.DeviceTimeDeltaMs, 4999, 5001 + (long)elapsed.TotalMilliseconds);
        Assert.InRange(_clock.SecsSinceSample, 5, 6 + (long)(DateTime.UtcNow - before).TotalSeconds);
    }

    [Fact]
    public async Task BackgroundCountFailingStatusMissingServerAndFireAndForget()
    {
        _clock.OnSleep();
        _clock.OnSleep();
        Assert.Equal(2, _clock.BackgroundCount);
        await _clock.CheckExternalTimeAsync();
        // A successful check brings the background count back to zero.
        Assert.Equal(0, _clock.BackgroundCount);
        var sample = _clock.LastSampleTime;

        _clock.OnSleep();
        _server.Status = HttpStatusCode.ServiceUnavailable;
        await _clock.CheckExternalTimeAsync();
        // A 503 answer must leave both the last sample and the count of one sleep unchanged.
        Assert.Equal((sample, 1), (_clock.LastSampleTime, _clock.BackgroundCount));

        _server.Dispose();
        // Cleared so that the one error expected is that of the call to the closed server.
        Crashes.Errors.Clear();
        await _clock.CheckExternalTimeAsync();
        var (error, properties) = Assert.Single(Crashes.Errors);
        Assert.IsType<HttpRequestException>(error);
        Assert.Equal(_server.Url, properties["URL"]);
        Assert.EndsWith("ms", properties["Elapsed Time"]);
        Assert.Equal(sample, _clock.LastSampleTime);

        using var server = new WorldTimeServer();
        ClockAccuracyService.TimeUrl = server.Url;
        _clock.CheckExternalTimeFireAndForget();
        // The new server has no offset, so a delta below one second shows the background check has
        // finished.
        await TestApp.Until(() => _clock.DeviceTimeDeltaMs < 1000);
        Assert.NotEqual(sample, _clock.LastSampleTime);
    }
}
