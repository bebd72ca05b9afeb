/*
 * Wraps the bundled STM32_Programmer_CLI tool and the Windows pnputil driver installer. The tool
 * and the bootloader driver come from an embedded zip, extracted once per process into a
 * PrinetroFlashled2 folder under the temp path. UpdateFirmware and GetUsbByDeviceIds run the CLI
 * under one static lock, so only one of them runs it at a time, and turn its text output into a
 * result or an exception. OldVersionException and UnknownUsbPortException mark the two outcomes
 * that FlashledInfo retries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace Prinetro.FlashLed2.SerialCom
{
    public class OldVersionException : Exception
    {
        public OldVersionException()
        {
        }

    }
    public class UnknownUsbPortException : Exception
    {
        public UnknownUsbPortException()
        {
        }
    }

    public class StmCmd
    {
        private static object _lock = new object();
        private static bool _filesInstalled = false;

        public static void UpdateFirmware(string port, string file)
        {

            lock (_lock)
            {
                CheckAndInstallFiles();

                Thread.Sleep(500);

                // port is the device index from GetUsbByDeviceIds; -w writes the file and -s
                // starts it, which the success text checked below confirms.
                Process process = Process.Start(new ProcessStartInfo(Path.Combine(Path.GetTempPath(), "PrinetroFlashled2/Tools/bin/STM32_Programmer_CLI.exe"), $"-c port=\"{port}\" -w \"{file}\" -s")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                });

                var response = process.StandardOutput.ReadToEnd().TrimEnd();

                var error = process.StandardError.ReadToEnd().TrimEnd();

                process.WaitForExit();

                // Checks run in order: any stderr text fails generically; "IAP" in the output
                // gives OldVersionException before the empty-output test; empty output gives
                // UnknownUsbPortException; otherwise the output must lack "Error" and contain the
                // start confirmation.
                if (!string.IsNullOrEmpty(error)) throw new Exception(error);

                if (response.Contains("IAP"))
                    throw new OldVersionException();

                if (string.IsNullOrEmpty(response))
                    throw new UnknownUsbPortException();

                if (response.Contains("Error") || !response.Contains("Start operation achieved successfully")) throw new Exception("Firmware update failed: " + response);
            }
        }

        public static Dictionary<string, string> GetUsbByDeviceIds()
        {
            lock (_lock)
            {
                CheckAndInstallFiles();

                // -l lists connected devices, and the listing is parsed as plain text below.
                Process process = Process.Start(new ProcessStartInfo(Path.Combine(Path.GetTempPath(), "PrinetroFlashled2\\Tools\\bin\\STM32_Programmer_CLI.exe"), "-l")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                });
                var response = process.StandardOutput.ReadToEnd().TrimEnd();

                var error = process.StandardError.ReadToEnd().TrimEnd();

                process.WaitForExit();

                if (!string.IsNullOrEmpty(error)) throw new Exception(error);

                // Both patterns need the exact label spacing and CRLF line endings; e.g. "Serial
                // number          : X1\r\n" and "Device Index           : D1\r\n" yield X1 mapped
                // to D1.
                var serialnumbers = Regex.Matches(response, @"Serial number          :(.*?)\r\n").Select(x => x.Groups[1].Value?.Trim()).ToList();
                var ports = Regex.Matches(response, @"Device Index           :(.*?)\r\n").Select(x => x.Groups[1].Value?.Trim()).ToList();

                // Pairs the i-th serial number with the i-th device index by position; a repeated
                // serial number makes ToDictionary throw.
                return Enumerable.Range(0, serialnumbers.Count).ToDictionary(i => serialnumbers[i], i => ports[i]);
            }
        }

        public static bool CheckDriver()
        {

            // Treats the driver as installed if any driver store folder name starts with
            // stm32bootloader, compared case-sensitively.
            return Directory.GetDirectories("C:\\Windows\\System32\\DriverStore\\FileRepository\\").Any(x => Path.GetFileName(x).StartsWith("stm32bootloader"));
        }

        public static void CheckAndInstallDriver()
        {
            if (CheckDriver())
            {
                return;
            }
            CheckAndInstallFiles();

            // An elevated ShellExecute start can't redirect output, so cmd writes pnputil's output
            // to this temp file, which is read back after exit.
            var outputFile = Path.GetTempFileName();
            var args = $"/C C:\\Windows\\System32\\pnputil.exe -i -a \"{Path.Combine(Path.GetTempPath(), "PrinetroFlashled2\\Driver\\STM32Bootloader.inf")}\" > \"{outputFile}\"";

            // SysNative lets a 32-bit process reach the 64-bit pnputil past WOW64 file system
            // redirection.
            if (!Environment.Is64BitProcess)  // 32 bit mode
                args = $"/C C:\\Windows\\SysNative\\pnputil.exe -i -a \"{Path.Combine(Path.GetTempPath(), "PrinetroFlashled2\\Driver\\STM32Bootloader.inf")}\" > \"{outputFile}\"";

            var process = Process.Start(new ProcessStartInfo("cmd.exe", args)
            {
                Verb = "runas",
                UseShellExecute = true
            });

            process.WaitForExit();

            var output = File.ReadAllText(outputFile);
            File.Delete(outputFile);

            // Success is judged only by this English phrase in the output; anything else throws
            // with the full text.
            if (!output.Contains("Successfully installed the driver"))
            {
                throw new Exception("PNPUtil failed: " + output);
            }
        }

        private static void CheckAndInstallFiles()
        {
            var targetFolder = Path.Combine(Path.GetTempPath(), "PrinetroFlashled2");

            // Static flag: extraction happens once per process, and later calls return even if the
            // folder has since been removed.
            if (_filesInstalled)
            {
                return;
            }

            // The embedded zip is copied to a temp file because ExtractToDirectory takes a path;
            // overwrite is on, so files left from an earlier run are replaced.
            var zipFile = Path.GetTempFileName();

            using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream("Prinetro.FlashLed2.SerialCom.Resources.zip"))
            {
                using (FileStream file = new FileStream(zipFile, FileMode.Create, FileAccess.Write))
                {
                    resource.CopyTo(file);
                }
            }

            ZipFile.ExtractToDirectory(zipFile, targetFolder, true);
            File.Delete(zipFile);
            _filesInstalled = true;
        }
    }
}
