/*
 * Saves a model to an encrypted .glf file and reads one back as a snapshot whose integrity is
 * checked with a salted MD5 checksum.
 */
using Prinetro.FlashLed2.Servicetool.UI.ViewModels;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Prinetro.FlashLed2.Servicetool.UI.Helpers
{
    public static class PersistenceHandler
    {
        private static string _salt = "CHECKSUM_SALT_PLACEHOLDER";

        public static void ToGlf(ParameterableViewModel device, string file)
        {
            // The checksum is set before serialising, so it is written into the file. FromGlf
            // recomputes it from the loaded snapshot's ToString, so the check passes only when
            // that text matches what the saving model produced.
            device.Checksum = Md5(device.ToString() + _salt);
            var json = JsonSerializer.Serialize(device, new JsonSerializerOptions()
            {
                WriteIndented = true
            });
            File.WriteAllText(file, AesCryptoService.Encrypt(json));
        }

        public static SnapshotViewModel FromGlf(string file)
        {
            var model = JsonSerializer.Deserialize<SnapshotViewModel>(AesCryptoService.Decrypt(File.ReadAllText(file)));
            var checksum = Md5(model.ToString() + _salt);
            model.File = Path.GetFileName(file);
            // A mismatch does not throw; callers read HasValidChecksum.
            model.HasValidChecksum = (checksum == model.Checksum);
            return model;
        }

        /// <summary>
        /// Returns the 16-byte hash as 32 uppercase hex characters, with the dashes from
        /// BitConverter.ToString removed.
        /// </summary>
        public static string Md5(string input)
        {

            // Use input string to calculate MD5 hash
            using (MD5 md5 = MD5.Create())
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                byte[] hashBytes = md5.ComputeHash(inputBytes);

                // Convert the byte array to hexadecimal string
                return BitConverter.ToString(hashBytes).Replace("-", "");
            }

        }
    }
}
