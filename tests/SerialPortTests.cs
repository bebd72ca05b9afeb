/*
 * Exercises FlashledInfo's requests and replies against a FakeDevice on a Linux pseudo terminal,
 * and each test is skipped off Linux. The tests cover parameter values under a German culture, an
 * unanswered request, slow replies and a port that cannot be opened at first. Each test builds its
 * own device, plugs it in where the port should open, and connects through it.
 */
using System.Globalization;
using Xunit;

namespace Prinetro.FlashLed2.Tests;

public class SerialPortTests
{
    private const string Done = "{\"command\":{\"state\":\"done\"}}";

    [FakeDeviceFact]
    public async Task AParameterIsReadAsTheDeviceWritesItAndANumberWithAPointOnAGermanSystem()
    {
        // The numeric reply 45.5 must come back as "45.5" under de-DE, where formatting with the
        // current culture would give "45,5".
        using var device = new FakeDevice(request => (0, request.Contains("maxledtemp") ? "{\"param\":{\"value\":45.5}}" : "{\"param\":{\"value\":\"V1B5\"}}"));
        device.Plug();
        var info = device.Connect();
        var previous = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal("V1B5", await info.ReadParameterAsync("fwv"));
            Assert.Equal("45.5", await info.ReadParameterAsync("maxledtemp"));
        }
        finally
        {
            CultureInfo.CurrentCulture = previous;
        }
    }

    [FakeDeviceFact]
    public async Task AnUnansweredRequestTimesOutAndThePortServesTheNextOne()
    {
        using var device = new FakeDevice(request => (0, request.Contains("lightflash") ? null : Done));
        device.Plug();
        var info = device.Connect();

        // ThrowsAsync demands exactly Exception, not a subclass, with the message "Request
        // Timeout".
        var timeout = await Assert.ThrowsAsync<Exception>(() => info.SendCommandAsync("lightflash"));
        Assert.Equal("Request Timeout", timeout.Message);

        Assert.Equal("done", await info.SendCommandAsync("hello"));
    }

    [FakeDeviceFact]
    public async Task AReplyAfterTwoSecondsLeavesTheNextRequestToItsOwnTimeout()
    {
        // lightflash is answered after 2500 ms and hello after 2000 ms. Both must still give
        // "done", although Connect set 2000 ms read and write timeouts on the port.
        using var device = new FakeDevice(request => (request.Contains("lightflash") ? 2500 : 2000, Done));
        device.Plug();
        var info = device.Connect();

        Assert.Equal("done", await info.SendCommandAsync("lightflash"));
        Assert.Equal("done", await info.SendCommandAsync("hello"));
    }

    [FakeDeviceFact]
    public async Task AfterAFailedOpenTwoRequestsStillGoOutOneAfterTheOther()
    {
        using var device = new FakeDevice(request => (300, Done));
        // Plug has not run yet, so nothing exists at PortName and opening the port fails.
        var info = device.Connect();

        await Assert.ThrowsAnyAsync<Exception>(() => info.SendCommandAsync("hello"));
        await Task.Delay(4500);
        device.Plug();

        // The two calls start together, yet the device must see two separate requests. Had both
        // been written at once, one read would have caught them and the count would be 1.
        var replies = await Task.WhenAll(info.SendCommandAsync("hello"), info.SendCommandAsync("lightflash"));
        Assert.Equal(new[] { "done", "done" }, replies);
        Assert.Equal(2, device.Requests.Count);
    }
}
