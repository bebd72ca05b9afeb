/*
 * Discovers attached devices through WMI and keeps the latest list of them. StartAsync subscribes
 * to every Win32_DeviceChangeEvent and only raises ChangeDetected, without device details, leaving
 * callers to rescan with CheckForNewPortsAsync. A scan builds fresh FlashledInfo objects from
 * Win32_PnPEntity, probes the serial-mode ones with a hello command, forwards each one's Error as
 * DeviceError tagged with its serial number, and replaces Ports with the new list.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace Prinetro.FlashLed2.SerialCom
{
    public class SerialPortManager
    {
        private List<FlashledInfo> _serialPorts = new List<FlashledInfo>();
        private ManagementEventWatcher _watcher;

        public event EventHandler<FlashledInfo> Connected;
        public event EventHandler<FlashledInfo> Disconnected;
        public event EventHandler<EventArgs> ChangeDetected;
        public event EventHandler<Tuple<string, Exception>> DeviceError;

        public List<FlashledInfo> Ports => _serialPorts;


        private SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        public SerialPortManager()
        {
        }


        /// <summary>
        /// Runs synchronously despite its signature; each call creates and starts a new watcher.
        /// </summary>
        public async Task StartAsync()
        {
            var query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent");
            _watcher = new ManagementEventWatcher(query);
            _watcher.EventArrived += async (s, e) =>
            {
                ChangeDetected?.Invoke(this, EventArgs.Empty);
            };

            _watcher.Start();
        }

        public async Task CheckDriverAndSearch()
        {
            StmCmd.CheckAndInstallDriver();
        }

        /// <summary>
        /// Names of every Win32_PnPEntity, not only ports; an entity without a Name adds a null
        /// entry.
        /// </summary>
        public List<string> GetAllAvailablePorts()
        {
            var managementClass = new ManagementClass("Win32_PnPEntity");
            var managementObjects = managementClass.GetInstances();

            var result = new List<string>();

            foreach (var device in managementObjects)
            {
                var name = device.GetPropertyValue("Name")?.ToString();

                result.Add(name);
            }

            return result;
        }

        /// <summary>
        /// Serial-mode ports are probed one after another, each after a 100 ms pause; a port whose
        /// hello fails or times out keeps IsFlashled false but still stays in the returned list.
        /// </summary>
        public async Task<List<FlashledInfo>> CheckForNewPortsAsync()
        {
            var ports = GetPortInformation();

            foreach (var port in ports)
            {
                try
                {
                    if (!port.DfuMode)
                    {
                        try
                        {
                            await Task.Delay(100);
                            var hello = await port.SendCommandAsync("hello");
                            // Only the reply state "done" sets IsFlashled; any other state leaves
                            // it false.
                            if (hello == "done")
                            {
                                port.IsFlashled = true;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    port.Error += (s, e) => { DeviceError?.Invoke(this, new Tuple<string, Exception>(((FlashledInfo)s).SerialNumber, e)); };
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            // The previous list is replaced as a whole, not merged; objects from earlier scans
            // keep their own Error subscriptions.
            _serialPorts = ports;
            return ports;
        }

        private List<FlashledInfo> GetPortInformation()
        {
            var managementClass = new ManagementClass("Win32_PnPEntity");
            var managementObjects = managementClass.GetInstances();

            var result = new List<FlashledInfo>();


            foreach (ManagementObject device in managementObjects)
            {
                // A device whose construction throws, e.g. when no PortName is registered for it
                // in ConnectSerial, is skipped silently.
                try
                {
                    var name = device.GetPropertyValue("Name")?.ToString();
                    var deviceId = device.GetPropertyValue("DeviceID")?.ToString();

                    // Case-insensitive name match: e.g. "USB Serial Device (COM3)" contains both
                    // words and becomes a serial-mode instance; a name starting with DFU or STM32
                    // becomes a DFU-mode instance; all other devices are skipped.
                    if (name?.ToUpper().Contains("USB") == true && name?.ToUpper().Contains("COM") == true)
                    {
                        var port = new FlashledInfo(device);
                        result.Add(port);
                    }
                    else if (name?.ToUpper().StartsWith("DFU") == true || name?.ToUpper().StartsWith("STM32") == true)
                    {
                        var port = new FlashledInfo(device, true);
                        result.Add(port);
                    }
                }
                catch (Exception)
                {
                }
            }

            return result;
        }
    }
}
