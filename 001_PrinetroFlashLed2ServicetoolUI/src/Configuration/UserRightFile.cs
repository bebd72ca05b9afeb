/*
 * Stores an expiry date and a checksum as JSON and reads them back. The checksum is the date's
 * hash XORed with a fixed salt. A record is valid only while the checksum still matches its date
 * and the current time is before that date.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace Prinetro.FlashLed2.Servicetool.UI.Configuration
{
    public class UserRightFile
    {
        private const int Salt = 64222;

        public DateTimeOffset DueDate { get; set; }

        public int Checksum { get; set; }

        /// <summary>
        /// Computed on every read and left out of the JSON, so a file holds only DueDate and
        /// Checksum.
        /// </summary>
        [JsonIgnore]
        public bool IsValid => (DueDate.GetHashCode() ^ Salt) == Checksum
                               && DateTimeOffset.Now < DueDate;

        public static UserRightFile? GetUserRightFile(string fileContent)
        {
            return JsonConvert.DeserializeObject<UserRightFile>(fileContent);
        }

        public static void WriteUserRightFile(string path, DateTimeOffset validUntil)
        {
            var content = JsonConvert.SerializeObject(GetUserRightFile(validUntil));
            File.WriteAllText(path, content);
        }

        /// <summary>
        /// The public writer builds its record here, so the checksum always comes from the same
        /// date it is stored with.
        /// </summary>
        private static UserRightFile GetUserRightFile(DateTimeOffset validUntil)
        {
            var rightsFile = new UserRightFile { DueDate = validUntil };

            rightsFile.Checksum = rightsFile.DueDate.GetHashCode() ^ Salt;
            return rightsFile;
        }
    }
}
