/*
 * Represents one attached device, either reachable over a serial port or sitting in DFU mode, and
 * drives its JSON command protocol and firmware flashing. Commands and parameter reads are
 * serialized to JSON, sent through the inherited WriteAsync, and a field is picked out of the JSON
 * reply. SetFirmwareFile records a firmware path and reset flag in static maps keyed by serial
 * number, so a later instance with the same serial number, such as one created for the device in
 * DFU mode, picks them up in InitAsync. UpdateFirmwareAsync then flashes through StmCmd and clears
 * the recorded path.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace Prinetro.FlashLed2.SerialCom
{
    public class FlashledInfo : SerialPortInfo
    {
        /// <summary>
        /// Shared across all instances and keyed by SerialNumber, so state set through one object
        /// outlives it; a null or empty entry counts as no firmware file.
        /// </summary>
        private static Dictionary<string, string> _firmwareFiles = new Dictionary<string, string>();
        private static Dictionary<string, bool> _reset = new Dictionary<string, bool>();
        /// <summary>
        /// One static gate for all devices, so only one firmware update at a time runs its driver
        /// check, port lookup and flashing.
        /// </summary>
        private static SemaphoreSlim _sync = new SemaphoreSlim(1);

        public event EventHandler<Exception> Error;

        public bool DfuMode { get; internal set; }

        public bool HasFirmwareFile => _firmwareFiles.ContainsKey(SerialNumber) && !string.IsNullOrEmpty(_firmwareFiles[SerialNumber]);

        /// <summary>
        /// The last backslash-separated segment of DeviceId, e.g. "A\B\C" gives "C"; an empty
        /// DeviceId gives an empty string.
        /// </summary>
        public string SerialNumber => DeviceId.Split("\\").LastOrDefault();

        public bool IsFlashled { get; internal set; }

        public FlashledInfo(ManagementObject device) : base(device)
        {
            ConnectSerial();
        }

        /// <summary>
        /// DFU-mode instance: it skips ConnectSerial, so it has no serial port and only the
        /// firmware step of InitAsync applies to it.
        /// </summary>
        public FlashledInfo(ManagementObject device, bool instantUpdate) : base(device)
        {
            DfuMode = true;
        }

        public async Task InitAsync()
        {
            // A DFU-mode instance never acts on this flag, so it stays stored until a later
            // serial-mode instance with the same serial number runs InitAsync.
            var reset = _reset.ContainsKey(SerialNumber) && _reset[SerialNumber];
            if (DfuMode)
            {
                await UpdateFirmwareAsync();
            }

            if (!DfuMode & reset)
            {
                // Cleared before sending, so the factory command goes out once per SetFirmwareFile
                // call made with reset set.
                _reset.Remove(SerialNumber);
                await Task.Delay(100);
                // The reply is discarded and not awaited, so InitAsync returns without it and its
                // failures never reach the caller.
                _ = SendCommandAsync("factory");
            }
        }

        public async Task<string> ReadParameterAsync(string parameter)
        {
            try
            {
                // Sends {"param":{"parameter":...,"cmd":"read"}} and returns param.value from the
                // reply; a timeout, port failure or unparsable reply gives null instead of an
                // exception.
                var json = JsonConvert.SerializeObject(new { param = new { parameter, cmd = "read" } });
                var result = await WriteAsync(json);

                return JObject.Parse(result)["param"]?["value"]?.Value<string>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<string> SendCommandAsync(string command, string value)
        {
            // Sends {"cmd":{"command":...,"value":...}} and returns command.state, or null if that
            // field is missing; unlike ReadParameterAsync, failures propagate to the caller.
            var json = JsonConvert.SerializeObject(new { cmd = new { command, value } });
            var result = await WriteAsync(json);

            return JObject.Parse(result)["command"]?["state"]?.ToString();
        }

        public async Task<string> SendCommandAsync(string command)
        {
            var json = JsonConvert.SerializeObject(new { cmd = new { command } });
            var result = await WriteAsync(json);

            return JObject.Parse(result)["command"]?["state"]?.ToString();
        }

        public void SetFirmwareFile(string file, bool reset = false)
        {
            // The driver check comes first, so if it throws, no file or reset flag is stored.
            StmCmd.CheckAndInstallDriver();
            _reset[SerialNumber] = reset;
            _firmwareFiles[SerialNumber] = file;
        }

        public async Task UpdateFirmwareAsync()
        {
            // Up to three attempts, only for the two retryable exceptions; any other failure, or
            // the third retryable one, raises Error once and stops.
            var times = 0;

            await Task.Run(async () =>
            {
                while (times < 3)
                {
                    // Checked on every pass, so a firmware entry cleared between attempts ends the
                    // loop.
                    if (!HasFirmwareFile)
                    {
                        return;
                    }

                    try
                    {
                        await _sync.WaitAsync();

                        StmCmd.CheckAndInstallDriver();
                        var ports = StmCmd.GetUsbByDeviceIds();

                        if (!ports.ContainsKey(SerialNumber))
                        {
                            throw new Exception("Port not found for Serial Number: " + SerialNumber);
                        }

                        StmCmd.UpdateFirmware(ports[SerialNumber], _firmwareFiles[SerialNumber]);
                        break;
                    }
                    catch (OldVersionException)
                    {
                        await Task.Delay(1000);
                        times++;
                    }
                    catch (UnknownUsbPortException)
                    {
                        await Task.Delay(1000);
                        times++;
                    }
                    catch (Exception exception)
                    {
                        Error?.Invoke(this, exception);
                        break;
                    }
                    finally
                    {
                        _sync.Release();
                    }
                }

                // times reaches 3 only through three retryable failures; a success or any other
                // failure breaks out earlier.
                if (times == 3)
                {
                    Error?.Invoke(this, new Exception("Firmware update failed after 3 attempts."));
                }

                // After the wait the path is cleared, so HasFirmwareFile turns false and a later
                // InitAsync for this serial number doesn't flash again.
                await Task.Delay(5000);
                _firmwareFiles[SerialNumber] = null;
            });
        }

        private void Device_DeviceError(object sender, System.IO.ErrorEventArgs e)
        {
        }

    }
}
