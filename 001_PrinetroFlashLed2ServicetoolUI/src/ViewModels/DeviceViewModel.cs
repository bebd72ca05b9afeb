/*
 * Wraps one connected FlashLED device for the UI. It reads the device's parameters over the serial
 * connection into inherited properties, and from those figures it works out a battery health
 * status and whether newer firmware is available. It exposes commands to reload, to flash firmware
 * from a chosen file or from a download, and to export the parameters to a .gfl file. All device
 * I/O goes through the single FlashledInfo passed to the constructor. HasOldFirmware combines
 * FirmwareVersion, which ReloadPropertiesAsync sets, with VersionInfo, which is set from outside.
 * Command failures are caught and shown in MainViewModel's message queue, with an OK action that
 * copies the exception text.
 */
using Prinetro.FlashLed2.SerialCom;
using Prinetro.FlashLed2.Servicetool.UI.Helpers;
using Prinetro.FlashLed2.Servicetool.UI.Update;
using Microsoft.Win32;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.Packaging;
using System.Linq;
using System.Reactive;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Prinetro.FlashLed2.Servicetool.UI.ViewModels
{
    public class DeviceViewModel : ParameterableViewModel
    {
        /// <summary>
        /// The one connection that every read, command and firmware file in this view model goes
        /// through; it is set once in the constructor. SerialNumber, IsFlashled, IsNotFlashled and
        /// HasFirmwareFile read straight from it on each access.
        /// </summary>
        private FlashledInfo _serialPortInfo;

        [JsonIgnore]
        public ReactiveCommand<Unit, Unit> UpdateFirmwareCommand { get; init; }
        [JsonIgnore]
        public ReactiveCommand<Unit, Unit> ReloadCommand { get; init; }
        [JsonIgnore]
        public ICommand ExportCsvCommand { get; init; }
        [JsonIgnore]
        public ICommand UpdateFirmwareToNewestCommand { get; }

        /// <summary>
        /// Used only to download the firmware matching VersionInfo, Type and SubType before
        /// flashing it.
        /// </summary>
        private SoftwareUpdater _updater = new SoftwareUpdater();
        VersionInfo? _versionInfo;

        /// <summary>
        /// Resolved from the Splat locator on every access rather than held in a field, so it
        /// returns whatever MainViewModel is registered at that moment.
        /// </summary>
        public MainViewModel MainViewModel
        {
            get
            {
                return Locator.Current.GetService<MainViewModel>();
            }
        }

        public override string SerialNumber { get { return _serialPortInfo.SerialNumber; } }
        public bool IsFlashled { get {return _serialPortInfo.IsFlashled; } }
        public bool IsNotFlashled { get {return !_serialPortInfo.IsFlashled; } }
        public bool HasFirmwareFile { get { return _serialPortInfo.HasFirmwareFile; } }

        /// <summary>
        /// Sends the device the lightflash command and completes when the send completes.
        /// </summary>
        public async Task BlinkAsync()
        {
            await _serialPortInfo.SendCommandAsync("lightflash");
        }

        /// <summary>
        /// Derived from the battery figures read by ReloadPropertiesAsync and checked in order.
        /// Under 3 loading cycles is Good whatever the capacity loss. More than 20% lost capacity
        /// is Broken below 300 cycles and Old from 300 cycles on. Anything else is Good. For
        /// example, 150 cycles with 25% lost gives Broken, 400 cycles with 25% lost gives Old, and
        /// 400 cycles with 10% lost gives Good.
        /// </summary>
        public DeviceStatus Status
        {
            get
            {
                if (Debugger.IsAttached) return DeviceStatus.Old;

                if (BatteryLoadingCycles < 3)
                {
                    return DeviceStatus.Good;
                }

                if (LostBatteryCapacityPercentage > 20 && BatteryLoadingCycles < 300)
                {
                    return DeviceStatus.Broken;
                }

                if (LostBatteryCapacityPercentage > 20)
                {
                    return DeviceStatus.Old;
                }

                return DeviceStatus.Good;
            }
        }

        /// <summary>
        /// Version catalogue used to look up the firmware for this device's Type and SubType.
        /// Setting it raises PropertyChanged, which the constructor watches for HasOldFirmware, and
        /// JsonIgnore keeps it out of System.Text.Json serialisation.
        /// </summary>
        [JsonIgnore]
        [Reactive]
        public VersionInfo? VersionInfo
        {
            get => _versionInfo;
            set => this.RaiseAndSetIfChanged(ref _versionInfo, value);
        }

        /// <summary>
        /// False when the firmware version is not read yet or no version info for the device's type
        /// is present, so a missing value never offers an update.
        /// </summary>
        public bool HasOldFirmware { get => !string.IsNullOrEmpty(FirmwareVersion) && VersionInfo?.GetFirmware(Type, SubType) is { } firmware && !SoftwareUpdater.SoftwareIsUpToDate(FirmwareVersion, firmware.Version); }

        /// <summary>
        /// Takes the name from the connection and wires each command to its method. The constructor
        /// does no device I/O, so the device figures are only filled in once ReloadPropertiesAsync
        /// runs.
        /// </summary>
        public DeviceViewModel(FlashledInfo serialPortInfo)
        {
            _serialPortInfo = serialPortInfo;
            Name = _serialPortInfo.Name;

            UpdateFirmwareCommand = ReactiveCommand.CreateFromTask(async _ =>
            {
                await UpdateFirmwareAsync();
            });

            ReloadCommand = ReactiveCommand.CreateFromTask(async _ =>
            {
                await ReloadPropertiesAsync();
            });

            ExportCsvCommand = ReactiveCommand.CreateFromTask(async _ =>
            {
                await ExportCsvAsync();
            });
            // This command has no catch of its own, because DownloadAndUpdateFirmwareAsync handles
            // its own errors.
            UpdateFirmwareToNewestCommand = ReactiveCommand.CreateFromTask(DownloadAndUpdateFirmwareAsync);
            // FirmwareVersion and VersionInfo are the two inputs of HasOldFirmware, so a change to
            // either one is linked to that property's name.
            this.WhenAnyValue(x => x.FirmwareVersion)
                .ToProperty(this, nameof(HasOldFirmware));
            this.WhenAnyValue(x => x.VersionInfo)
                .ToProperty(this, nameof(HasOldFirmware));
        }

        /// <summary>
        /// Downloads the firmware file for this device's Type and SubType as described by
        /// VersionInfo, then flashes it through UpdateFirmwareAsync(string). Any exception from the
        /// download or the update call is caught and shown in the main message queue with a hint to
        /// download manually, and its OK action copies the full exception text.
        /// </summary>
        public async Task DownloadAndUpdateFirmwareAsync()
        {
            try
            {
                var file = await _updater.DownloadFirmware(VersionInfo, this.Type, this.SubType);
                await UpdateFirmwareAsync(file);
            }
            catch (Exception e)
            {
                Locator.Current.GetService<MainViewModel>().MessageQueue.Enqueue("Download failed! Please manually download the latest firmware.", "OK", () => Clipboard.SetText(e.ToString()));
            }
        }

        /// <summary>
        /// Asks for a target path, proposing the serial number plus .gfl, and writes this view
        /// model's parameters there through PersistenceHandler.ToGlf. Cancelling the dialog writes
        /// nothing, and a failure is reported in the message queue with the exception text
        /// copyable.
        /// </summary>
        public async Task ExportCsvAsync()
        {
            try
            {
                var dialog = new SaveFileDialog
                {
                    FileName = SerialNumber + ".gfl",
                    Filter = "Prinetro FlashLED Parameters (*.gfl)|*.gfl"
                };
                if (dialog.ShowDialog() is true)
                {
                    var filename = dialog.FileName;
                    PersistenceHandler.ToGlf(this, filename);
                }
            }
            catch (Exception e)
            {
                Locator.Current.GetService<MainViewModel>().MessageQueue.Enqueue("Data Export failed. Please try again.", "OK", () => Clipboard.SetText(e.ToString()));
            }
        }

        /// <summary>
        /// Reads every parameter one at a time in a fixed order, awaiting each reply before asking
        /// for the next. The first read or parse that throws ends the whole reload, for example
        /// double.Parse on a null or non-numeric reply. Properties assigned before that point keep
        /// their new values, later ones keep their old values, and DateTime is not updated.
        /// </summary>
        public async Task ReloadPropertiesAsync()
        {
            try
            {
                var val = await _serialPortInfo.ReadParameterAsync("prodnr");
                this.ProductionOrderNumber = val;

                val = await _serialPortInfo.ReadParameterAsync("sernr");
                this.PCBSerialNumber = val;

                val = await _serialPortInfo.ReadParameterAsync("type");
                // A null or empty reply falls back to Standard, and Type is fixed whatever the
                // device sends.
                this.SubType = string.IsNullOrEmpty(val) ? "Standard" : val;

                this.Type = "FlashLed2";

                // A null reply leaves ProductionDate as it was. A six-character reply is read as
                // four year digits followed by two week digits, so 202314 becomes W14 / 2023. Any
                // other length gives -.
                val = await _serialPortInfo.ReadParameterAsync("pdate");
                if (val != null)
                {
                    if (val.Length == 6)
                    {
                        var week = val.Substring(4, 2);
                        var year = val.Substring(0, 4);
                        this.ProductionDate = "W" + week + " / " + year;
                    }
                    else
                    {
                        this.ProductionDate = "-";
                    }
                }

                val = await _serialPortInfo.ReadParameterAsync("cbat");
                // Invariant culture makes the dot the decimal separator whatever the PC's locale.
                // A null reply throws here and aborts the rest of the reload.
                CurrentBatteryPercentage = double.Parse(val, CultureInfo.InvariantCulture);

                val = await _serialPortInfo.ReadParameterAsync("cbatpro");
                MaxUsableBatteryCapacityPercentage = double.Parse(val, CultureInfo.InvariantCulture);

                val = await _serialPortInfo.ReadParameterAsync("maxledtemp");
                MaxLedTemp = double.Parse(val, CultureInfo.InvariantCulture);

                val = await _serialPortInfo.ReadParameterAsync("fwv");
                // Line-feed, carriage-return and form-feed characters are stripped so the version
                // compares exactly, both in HasOldFirmware and against the list in
                // UpdateFirmwareAsync(string).
                FirmwareVersion = val.Replace("\n", "").Replace("\r", "").Replace("\f", "");

                val = await _serialPortInfo.ReadParameterAsync("batcyc");
                LastCycleBatteryLoadingCycles = double.Parse(val, CultureInfo.InvariantCulture);

                val = await _serialPortInfo.ReadParameterAsync("cyc");
                BatteryLoadingCycles = double.Parse(val, CultureInfo.InvariantCulture);

                val = await _serialPortInfo.ReadParameterAsync("maxdiscu");
                LastCycleUnloadingCurrent = double.Parse(val, CultureInfo.InvariantCulture);

                val = await _serialPortInfo.ReadParameterAsync("maxdiscupro");
                UnloadingCurrent = double.Parse(val, CultureInfo.InvariantCulture);

                val = await _serialPortInfo.ReadParameterAsync("ophr");
                OperationHours = double.Parse(val, CultureInfo.InvariantCulture);

                val = await _serialPortInfo.ReadParameterAsync("batophr");
                BatteryOperationHours = double.Parse(val, CultureInfo.InvariantCulture);

                // From here ReadDouble is used, so a null reply yields null instead of aborting
                // the reload.
                LoadTimeProtectionPlus = await ReadDouble("hrotch");
                LoadTimeProtectionMinus = await ReadDouble("hrutch");
                LoadTimeProtectionBPlus = await ReadDouble("hrotop");
                LoadTimeProtectionBMinus = await ReadDouble("hrutop");

                // Five history values kept in read order; any entry may be null.
                BatteryHistory = new List<double?>()
                {
                    await ReadDouble("condays1"),
                    await ReadDouble("condays2"),
                    await ReadDouble("condays3"),
                    await ReadDouble("condays4"),
                    await ReadDouble("condays5")
                };

                // Only the voltage group has an ActualValue. Every field here is parsed strictly
                // and throws on a bad reply, just like the single values above.
                MinMaxActualBatteryVoltageValues = new MinMaxActualViewModel()
                {
                    ActualValue = double.Parse(await _serialPortInfo.ReadParameterAsync("ubat"), CultureInfo.InvariantCulture),
                    MinValue = double.Parse(await _serialPortInfo.ReadParameterAsync("uminbatpro"), CultureInfo.InvariantCulture),
                    MaxValue = double.Parse(await _serialPortInfo.ReadParameterAsync("umaxbatpro"), CultureInfo.InvariantCulture),
                    LastCycleMinValue = double.Parse(await _serialPortInfo.ReadParameterAsync("uminbat"), CultureInfo.InvariantCulture),
                    LastCycleMaxValue = double.Parse(await _serialPortInfo.ReadParameterAsync("umaxbat"), CultureInfo.InvariantCulture),
                };

                MinMaxActualBatteryTemperatureValues = new MinMaxActualViewModel()
                {
                    MinValue = double.Parse(await _serialPortInfo.ReadParameterAsync("mintbatpro"), CultureInfo.InvariantCulture),
                    MaxValue = double.Parse(await _serialPortInfo.ReadParameterAsync("maxtbatpro"), CultureInfo.InvariantCulture),
                    LastCycleMinValue = double.Parse(await _serialPortInfo.ReadParameterAsync("minbatt"), CultureInfo.InvariantCulture),
                    LastCycleMaxValue = double.Parse(await _serialPortInfo.ReadParameterAsync("maxbatt"), CultureInfo.InvariantCulture),
                };

                MinMaxLoadingTemperatureValues = new MinMaxActualViewModel()
                {
                    MinValue = double.Parse(await _serialPortInfo.ReadParameterAsync("minbatchtpro"), CultureInfo.InvariantCulture),
                    MaxValue = double.Parse(await _serialPortInfo.ReadParameterAsync("maxbatchtpro"), CultureInfo.InvariantCulture),
                    LastCycleMinValue = double.Parse(await _serialPortInfo.ReadParameterAsync("minbatcht"), CultureInfo.InvariantCulture),
                    LastCycleMaxValue = double.Parse(await _serialPortInfo.ReadParameterAsync("maxbatcht"), CultureInfo.InvariantCulture),
                };

                // Stamped only after every read has succeeded, so it marks the time of the last
                // complete reload.
                DateTime = DateTime.UtcNow;
            }
            catch (Exception e)
            {
                Locator.Current.GetService<MainViewModel>().MessageQueue.Enqueue("COM connection crashed. Please unplug and replug the device.", "OK", () => Clipboard.SetText(e.ToString()));
            }
        }

        /// <summary>
        /// Lets the user pick one file, with .hex as the default filter, and passes its path to
        /// UpdateFirmwareAsync(string). Cancelling does nothing, and exceptions from the dialog or
        /// the update are shown in the message queue.
        /// </summary>
        private async Task UpdateFirmwareAsync()
        {
            try
            {
                var dlg = new OpenFileDialog()
                {
                    Multiselect = false,
                    Filter = "Hex Files (*.hex)|*.hex|All files (*.*)|*.*",
                };
                var result = dlg.ShowDialog();
                if (result == true)
                {
                    await UpdateFirmwareAsync(dlg.FileNames[0]);
                }
            }
            catch (Exception e)
            {
                Locator.Current.GetService<MainViewModel>().MessageQueue.Enqueue("Firmware Update failed. Please try again.", "OK", () => Clipboard.SetText(e.ToString()));
            }
        }

        /// <summary>
        /// Initialises the underlying connection only; nothing is read into this view model here.
        /// </summary>
        public async Task InitAsync()
        {
            await _serialPortInfo.InitAsync();
        }

        /// <summary>
        /// Sets the firmware file on the connection and then sends fwu. The flag passed with the
        /// file is true only when the last firmware version read is one of the listed versions; a
        /// version never read is null and gives false. The send is started but not awaited, so the
        /// returned task completes without waiting for it.
        /// </summary>
        public Task UpdateFirmwareAsync(string file)
        {
            _serialPortInfo.SetFirmwareFile(file, new List<string>() { "V0A1", "V0B0", "V1A0", "V1A5", "V1B0", "V1B1", "V1B2", "V1B3", "V1B4", "V1B5" }.Contains(FirmwareVersion));
            _ = _serialPortInfo.SendCommandAsync("fwu");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null for a null reply. Otherwise TryParse is used, so a reply that doesn't parse
        /// yields 0 instead of throwing; for example, x gives 0.
        /// </summary>
        private async Task<double?> ReadDouble(string param)
        {
            string val = await _serialPortInfo.ReadParameterAsync(param);
            if (val == null) return null;
            double.TryParse(val, CultureInfo.InvariantCulture, out var res);
            return res;
        }
    }
}
