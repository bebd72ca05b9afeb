/*
 * Plays the update server with an HttpListener on a free loopback port and runs SoftwareUpdater
 * against it. ServeAsync answers from a fixed table: definitions whose firmware hash matches the
 * served bytes, a tool whose listed hash does not, and a firmware entry whose file is never
 * served. The download test counts firmware requests to show a repeated download is reused. The
 * second test calls the static version check and firmware lookup without the server.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.ServiceModel;
using Prinetro.FlashLed2.Servicetool.UI.Update;
using Xunit;

namespace Prinetro.FlashLed2.Tests;

/// <summary>
/// The update server, played by an HttpListener on this machine.
/// </summary>
public class SoftwareUpdaterTests : IDisposable
{
    private static readonly byte[] Firmware = "firmware"u8.ToArray();
    private readonly HttpListener _listener = new HttpListener();
    private readonly string _address;
    /// <summary>
    /// Incremented on the serve loop and read by the test thread, hence Interlocked.
    /// </summary>
    private int _firmwareRequests;

    public SoftwareUpdaterTests()
    {
        // Port 0 lets the system pick a free port; the socket is released at once so the
        // HttpListener can take that port.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        _address = $"http://127.0.0.1:{((IPEndPoint)socket.LocalEndpoint).Port}/";
        socket.Stop();
        _listener.Prefixes.Add(_address);
        _listener.Start();
        // Not awaited: the loop answers in the background until Dispose closes the listener.
        _ = ServeAsync();
    }

    private async Task ServeAsync()
    {
        var versions = $$"""
            { "versions": [
              { "type": "ServiceTool", "version": "9.9.9", "url": "{{_address}}tool.exe", "hash": "00" },
              { "type": "FlashLed2", "subtype": "Standard", "version": "V1B5", "url": "{{_address}}fw.hex", "hash": "{{Convert.ToHexString(SHA256.HashData(Firmware)).ToLower()}}" },
              { "type": "FlashLed2", "subtype": "Special", "version": "V1B4", "url": "{{_address}}missing.hex", "hash": "" }
            ] }
            """;
        while (_listener.IsListening)
        {
            var context = await _listener.GetContextAsync();
            var path = context.Request.Url!.AbsolutePath;
            if (path == "/fw.hex")
                Interlocked.Increment(ref _firmwareRequests);
            var body = path switch
            {
                "/version.json" => System.Text.Encoding.UTF8.GetBytes(versions),
                "/fw.hex" => Firmware,
                "/tool.exe" => "tool"u8.ToArray(),
                _ => null
            };
            // Paths outside the table, such as missing.hex or missing.json, get a 404 with an
            // empty body.
            context.Response.StatusCode = body is null ? 404 : 200;
            if (body is not null)
                await context.Response.OutputStream.WriteAsync(body);
            context.Response.Close();
        }
    }

    public void Dispose()
    {
        _listener.Close();
    }

    [Fact]
    public async Task DefinitionsFirmwareAndSoftwareAreDownloadedAndChecked()
    {
        var updater = new SoftwareUpdater();

        var info = await updater.DownloadDefinitions(_address + "version.json");
        Assert.Equal("9.9.9", info.ServiceTool!.Version);

        var file = await updater.DownloadFirmware(info, "FlashLed2", "Standard");
        Assert.Equal(Firmware, File.ReadAllBytes(file));
        // The same path comes back and the counter stays at one, so the second call uses the file
        // already downloaded.
        Assert.Equal(file, await updater.DownloadFirmware(info, "FlashLed2", "Standard"));
        Assert.Equal(1, _firmwareRequests);

        // tool.exe is served, but its listed hash cannot match its bytes, so the check rejects it.
        var corrupt = await Assert.ThrowsAsync<Exception>(() => updater.DownloadSoftware(info));
        Assert.Equal("The downloaded content is corrupt.", corrupt.Message);
        await Assert.ThrowsAsync<Exception>(() => updater.DownloadFirmware(info, "FlashLed2", "Special"));
        // A missing definitions file raises CommunicationException, unlike the plain Exception for
        // missing firmware.
        await Assert.ThrowsAsync<CommunicationException>(() => updater.DownloadDefinitions(_address + "missing.json"));
    }

    [Fact]
    public void VersionsCompareByPositionAndLengthAndFirmwareIsPickedByTypeAndSubtype()
    {
        Assert.True(SoftwareUpdater.SoftwareIsUpToDate("V1B5", "V1B5"));
        Assert.True(SoftwareUpdater.SoftwareIsUpToDate("V1B6", "V1B5"));
        Assert.False(SoftwareUpdater.SoftwareIsUpToDate("V1B4", "V1B5"));
        // "V1B50" is longer than "V1B5", so the first argument counts as older.
        Assert.False(SoftwareUpdater.SoftwareIsUpToDate("V1B5", "V1B50"));

        var info = new VersionInfo
        {
            Versions = new List<DownloadInfo>
            {
                new DownloadInfo { Type = "ServiceTool", Subtype = "Standard", Version = "1.0.0" },
                new DownloadInfo { Type = "FlashLed2", Subtype = "Standard", Version = "V1B5" },
                new DownloadInfo { Type = "FlashLed2", Subtype = "Special", Version = "V1B4" }
            }
        };
        // Type and subtype match regardless of case.
        Assert.Equal("V1B4", info.GetFirmware("FLASHLED2", "special").Version);
        Assert.Equal("V1B5", info.GetFirmware("flashled2", "STANDARD").Version);
    }
}
