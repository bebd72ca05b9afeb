/*
 * Fetches a JSON version definition from a URL, then downloads the service-tool or firmware
 * binaries it points to, checks each against an optional SHA-256 hash, and writes them to uniquely
 * named files in the temp folder. DownloadDefinitions has to run first, because the VersionInfo it
 * returns supplies the URLs and hashes for the other downloads. Firmware files are cached by URL
 * for the lifetime of the instance, but software downloads are written anew each time.
 * SoftwareIsUpToDate compares two version strings one character at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text.Json;
using System.Threading.Tasks;

namespace Prinetro.FlashLed2.Servicetool.UI.Update;

public class SoftwareUpdater
{
    /// <summary>
    /// Maps a firmware URL to the temp file already written for it. Only DownloadFirmware fills it,
    /// and nothing ever clears it.
    /// </summary>
    private readonly Dictionary<string, string> _tmpFileCache = new();

    public async Task<VersionInfo> DownloadDefinitions(string address)
    {
        using var client = new HttpClient();
        using var response = await client.GetAsync(address);

        if (response.StatusCode == HttpStatusCode.OK)
        {
            var content = await response.Content.ReadAsStringAsync();
            var options = new JsonSerializerOptions
            {
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
                WriteIndented = true
            };

            // The camel-case policy lets lower-case JSON keys bind to the PascalCase properties;
            // WriteIndented only affects writing, so it does nothing here.
            return JsonSerializer.Deserialize<VersionInfo>(content, options);
        }

        // Any status other than exactly 200 ends here, including other 2xx codes.
        throw new CommunicationException("Something went wrong during downloading the version definitions.");
    }

    public async Task<string> DownloadSoftware(VersionInfo versionInfo)
    {
        var content = await DownloadContent(versionInfo.ServiceTool);
        // Path.GetTempPath ends with a separator, so direct concatenation gives a path like
        // "<temp>\<guid>.exe".
        var tmpFilePath = $"{Path.GetTempPath()}{Guid.NewGuid()}.exe";
        await File.WriteAllBytesAsync(tmpFilePath, content);
        return tmpFilePath;
    }

    public async Task<string> DownloadFirmware(VersionInfo info, string type, string subType)
    {
        var firmware = info.GetFirmware(type, subType);
        // On a cache hit the earlier path is returned without downloading again or checking that
        // the file still exists.
        if (_tmpFileCache.ContainsKey(firmware.Url))
            return _tmpFileCache[firmware.Url];

        var content = await DownloadContent(firmware);
        var tmpFilePath = $"{Path.GetTempPath()}{Guid.NewGuid()}.hex";
        await File.WriteAllBytesAsync(tmpFilePath, content);
        _tmpFileCache[firmware.Url] = tmpFilePath;

        return tmpFilePath;
    }

    private async Task<byte[]> DownloadContent(DownloadInfo info)
    {
        using var client = new HttpClient();
        using var response = await client.GetAsync(info.Url);

        if (response.StatusCode != HttpStatusCode.OK)
            throw new Exception("Something with the communication went wrong.");

        var content = await response.Content.ReadAsByteArrayAsync();

        // Convert.ToHexString gives upper-case hex without separators, and HashIsWrong compares it
        // ignoring case.
        if (HashIsWrong(info.Hash, Convert.ToHexString(SHA256.HashData(content))))
            throw new Exception("The downloaded content is corrupt.");

        return content;
    }

    private bool HashIsWrong(string expectedHash, string actualHash)
    {
        // A null or empty expected hash turns verification off, so any content is accepted.
        if (string.IsNullOrEmpty(expectedHash))
            return false;

        return !string.Equals(actualHash, expectedHash.Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Two strings of different length are always reported as not up to date, so "1.10" against
    /// "1.9" returns false. At the first differing character the result is newest &lt; actual: with
    /// actual "1.2.3" and newest "1.2.4", '4' &lt; '3' is false, so the result is not up to date.
    /// Identical strings return true.
    /// </summary>
    public static bool SoftwareIsUpToDate(string actualVersionNumber, string newestVersionNumber)
    {
        if (newestVersionNumber.Length != actualVersionNumber.Length)
            return false;

        for (var i = 0; i < actualVersionNumber.Length; i++)
            if (newestVersionNumber[i] != actualVersionNumber[i])
                return newestVersionNumber[i] < actualVersionNumber[i];

        return true;
    }
}
