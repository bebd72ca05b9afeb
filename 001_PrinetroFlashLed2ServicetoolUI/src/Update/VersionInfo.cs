/*
 * Holds a list of downloadable versions and picks entries by type and subtype, comparing both
 * case-insensitively. FlashLed2s and ServiceTool are recomputed on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Net.Http;

namespace Prinetro.FlashLed2.Servicetool.UI.Update
{
    public class VersionInfo
    {
        public List<DownloadInfo>? Versions { get; set; }

        public List<DownloadInfo>? FlashLed2s => Versions?.Where(x => x.Type?.ToLower() == "flashled2").ToList();

        public DownloadInfo? ServiceTool => Versions?.FirstOrDefault(x => x.Type?.ToLower() == "servicetool");

        /// <summary>
        /// Searches only FlashLed2s, whose Type is already "flashled2", so type must equal that, in
        /// any case, for a match. Entries with no Subtype never match.
        /// </summary>
        public DownloadInfo? GetFirmware(string type, string subtype)
        {
            return FlashLed2s?.FirstOrDefault(x=>x.Type.ToLower() == type.ToLower() && x.Subtype?.ToLower() == subtype.ToLower());
        }



    }


    public class DownloadInfo
    {
        public string Type { get; set; }
        public string Subtype { get; set; }
        public string Version { get; set; }
        public string Url { get; set; }
        public string Hash { get; set; }
    }
}   
