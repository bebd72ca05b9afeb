/*
 * Main window view model that keeps connected devices, devices in DFU mode and opened parameter
 * files in one sorted Items list, and drives the software, driver and firmware updates. Change
 * events from the serial port manager call UpdateListAsync, which matches Items against the
 * connected ports and then assigns a new list so that bindings refresh. InitAsync must run after
 * construction to start the manager and fetch the version definitions. The VersionInfo it gets is
 * then pushed into every device view model. Errors go to MessageQueue with an action that copies
 * the exception text to the clipboard.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using System.Collections.Generic;
using Prinetro.FlashLed2.SerialCom;
using System.Reactive;
using System.Reactive.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Threading;
using System.Threading.Tasks;
using ReactiveUI;
using System;
using Prinetro.FlashLed2.Servicetool.UI.Update;
using System.IO;
using Prinetro.FlashLed2.Servicetool.UI.Helpers;
using System.Linq;
using System.Text.Json;
using ReactiveUI.Fody.Helpers;
using Prinetro.FlashLed2.Servicetool.UI.Configuration;
using Splat;

namespace Prinetro.FlashLed2.Servicetool.UI.ViewModels
{
    public class MainViewModel : ReactiveObject
    {
        private const string _updateUrl = "https://www.vendor.example/data/media/ServiceTool/Update/version.json";

        private readonly SoftwareUpdater _updater;
        private readonly SerialPortManager _manager;
        /// <summary>
        /// Count of one, so the background DfuViewModel.InitAsync calls started in UpdateListAsync
        /// run one at a time.
        /// </summary>
        private readonly SemaphoreSlim _connectionLock;

        [Reactive]
        public List<SelectableViewModel> Items { get; set; } = default!;
        /// <summary>
        /// Computed on each read; the ToProperty subscription in the constructor raises its change
        /// notification whenever Items is reassigned.
        /// </summary>
        public bool HasItems => Items.Count > 0;

        [Reactive]
        public List<string> AvailablePorts { get; set; } = default!;

        [Reactive]
        public string SelectedLanguage { get; set; } = default!;

        public ReactiveCommand<Unit, Unit> OpenFileCommand { get; init; }
        public ReactiveCommand<SelectableViewModel, Unit> CloseFileCommand { get; init; }
        public ReactiveCommand<Unit, Unit> InstallDriverCommand { get; init; }
        public ReactiveCommand<Unit, Unit> RefreshCommand { get; init; }
        public ReactiveCommand<Unit, Unit> UpdateAllFirmwareCommand { get;init; }
        public ReactiveCommand<Unit, Unit> UpdateSoftwareCommand { get;init; }
        public ReactiveCommand<Unit, Unit> PrintCommand { get; init; }
        public ReactiveCommand<SelectableViewModel, Unit> BlinkCommand { get; init; }

        [Reactive]
        public SelectableViewModel? SelectedItem { get; set; }

        [Reactive]
        public VersionInfo? VersionInfo { get; set; }

        [Reactive]
        public bool VersionCheckFailed { get; set; }

        [Reactive]
        public PersonalDataViewModel? PersonalData { get; set; }

        [Reactive]
        public NoItemViewModel? NoItemViewModel { get; set; }

        public SnackbarMessageQueue MessageQueue { get; set; } = default!;

        public bool IsParameterItem => SelectedItem is not DfuViewModel;
        public bool IsNotParameterItem => SelectedItem is DfuViewModel;
        public bool IsItemSelected => SelectedItem is not null;
        public bool IsItemNotSelected => SelectedItem is null;
        /// <summary>
        /// Calls StmCmd.CheckDriver on every read; InstallDriverAsync raises the change
        /// notification so bindings read it again after an install.
        /// </summary>
        public bool IsDriverNotInstalled => !StmCmd.CheckDriver();
        public string Version => (Assembly.GetExecutingAssembly().GetName().Version ?? default).ToString(3);

        [Reactive]
        public Visibility SuperUser { get; set; }
        public Visibility NotSuperUser => SuperUser == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;

        [Reactive]
        public bool NewVersionAvailable { get; set; }

        [Reactive]
        public bool IsUpdating { get; set; }

        [Reactive]
        public bool IsAllUpdating { get; set; }

        public MainViewModel()
        {
            var settings = Locator.Current.GetService<SettingsHandler>()!;
            _updater = new SoftwareUpdater();
            _manager = new SerialPortManager();
            _connectionLock = new SemaphoreSlim(1);

            Items = new List<SelectableViewModel>();
            MessageQueue = new SnackbarMessageQueue();
            PersonalData = new PersonalDataViewModel(settings.Settings);
            NoItemViewModel = new NoItemViewModel(this);
            SuperUser = Locator.Current.GetService<UserRightsHandler>()!.IsSuperUserVisible;
            SelectedLanguage = settings.Settings.Language;

            OpenFileCommand = ReactiveCommand.CreateFromTask(OpenFileAsync);
            CloseFileCommand = ReactiveCommand.Create<SelectableViewModel>(Close);
            InstallDriverCommand = ReactiveCommand.CreateFromTask(InstallDriverAsync);
            RefreshCommand = ReactiveCommand.CreateFromTask(RefreshAsync);
            UpdateAllFirmwareCommand = ReactiveCommand.CreateFromTask(RunUpdateAllFirmwareAsync);
            UpdateSoftwareCommand = ReactiveCommand.CreateFromTask(UpdateSoftware);
            PrintCommand = ReactiveCommand.CreateFromTask(PrintAsync);
            BlinkCommand = ReactiveCommand.CreateFromTask<SelectableViewModel>(BlinkAsync);

            // Subscribing attaches a handler to _manager.ChangeDetected through StartTracking, so
            // every change the manager reports runs ChangeDetected.
            Observable.FromEventPattern<EventArgs>(StartTracking, StopTracking).Subscribe(ChangeDetected);
            _manager.DeviceError += Manager_DeviceError;

            // WhenAnyValue also emits the current value on subscription, so SetVersions runs once
            // at construction while VersionInfo is still null.
            this.WhenAnyValue(x => x.VersionInfo).Subscribe(SetVersions!);
            this.WhenAnyValue(x => x.SelectedItem).Subscribe(ChangeSelectedItem);
            // Skip(1) drops the initial value read from the settings, so only later user choices
            // are written back through SetLanguage.
            this.WhenAnyValue(x => x.SelectedLanguage).Skip(1).Subscribe(settings.SetLanguage);
            // Fires for each new list assignment, not for in-place Add or Remove, so the port list
            // refreshes only where Items is reassigned.
            this.WhenAnyValue(x => x.Items).Subscribe(_ => AvailablePorts = _manager.GetAllAvailablePorts());

            // These ToProperty helpers feed nothing but change notifications: each emission raises
            // PropertyChanged for the named computed property, whose getter then reads the live
            // value.
            this.WhenAnyValue(x => x.Items)
                .ToProperty(this, nameof(HasItems));
            this.WhenAnyValue(x => x.SelectedItem)
                .ToProperty(this, nameof(IsParameterItem));
            this.WhenAnyValue(x => x.SelectedItem)
                .ToProperty(this, nameof(IsNotParameterItem));
            this.WhenAnyValue(x => x.SelectedItem)
                .ToProperty(this, nameof(IsItemSelected));
            this.WhenAnyValue(x => x.SelectedItem)
                .ToProperty(this, nameof(IsItemNotSelected));
            this.WhenAnyValue(x => x.SuperUser)
                .ToProperty(this, nameof(NotSuperUser));
        }

        private async Task BlinkAsync(SelectableViewModel item)
        {
            try
            {
                // Only connected devices can blink; DFU items and snapshots are ignored, and
                // exceptions are discarded so the command never faults.
                if (item is DeviceViewModel d)
                {
                    await d.BlinkAsync();
                }
            }
            catch (Exception)
            {
            }
        }
        
        private async Task UpdateSoftware()
        {
            try
            {
                IsUpdating = true;
                var file = await _updater.DownloadSoftware(VersionInfo!);
                var localPath = Process.GetCurrentProcess().MainModule!.FileName;
                // Overwrite is true so a backup left by an earlier update is replaced instead of
                // making the move throw.
                File.Move(localPath, localPath + ".bak", true);
                try
                {
                    File.Move(file, localPath);
                }
                catch (Exception)
                {
                    // The program file is put back, so the tool still starts next time.
                    File.Move(localPath + ".bak", localPath, true);
                    throw;
                }
                // Shutting down here lets the new executable, now at the original path, be started
                // next time.
                Application.Current.Shutdown();
            }
            catch (Exception e)
            {
                MessageQueue.Enqueue("Update failed. Please try again later.", "OK", () => Clipboard.SetText(e.ToString()));
            }
            finally
            {
                IsUpdating = default;
            }
        }
        public void CreateLicense(DateTime dateTime)
        {
            try
            {
                var dialog = new SaveFileDialog()
                {
                     FileName = $"{dateTime:yyyy-MM-dd}.gsl",
                     Filter = "Prinetro Servicetool License File (*.gsl)|*.gsl"
                };
                if (dialog.ShowDialog() == true)
                {
                    var file = dialog.FileName;
                    var handler = Locator.Current.GetService<UserRightsHandler>();
                    // Only the date part is passed; the file name defaults to the date as
                    // year-month-day with the .gsl extension.
                    handler.CreateUserRightsFile(dateTime.Date, file);
                }
            }
            catch (Exception e)
            {
                MessageQueue.Enqueue("Cannot create license file.", "OK", () => Clipboard.SetText(e.ToString()));
            }
        }

        public async Task ReloadAsync()
        {
            try
            {
                // With Items empty, UpdateListAsync treats every port as new and rebuilds every
                // view model; opened snapshot files are dropped as well.
                Items.Clear();
                await UpdateListAsync();
                // Keeps the refresh command running two more seconds after the list is rebuilt.
                await Task.Delay(2000);
            }
            catch (Exception e)
            {
                MessageQueue.Enqueue("Cannot refresh device list - please try again.", "OK", () => Clipboard.SetText(e.ToString()));
            }
        }

        public async Task InitAsync()
        {
            // The manager is started before the version check, so device tracking works even when
            // the download fails.
            await _manager.StartAsync();

            try
            {
                VersionInfo = await _updater.DownloadDefinitions(_updateUrl);
                // Example: running "1.4.2" against a remote "1.5.0" gives true. A failed download
                // or a missing service tool version throws and ends in VersionCheckFailed instead.
                NewVersionAvailable = new Version(Version) < new Version(VersionInfo.ServiceTool?.Version!);
            }
            catch (Exception)
            {
                VersionCheckFailed = true;
            }
        }

        public async Task OpenFile()
        {
            try
            {
                var openFileDialog = new OpenFileDialog
                {
                    Multiselect = false,
                    Filter = "Prinetro FlashLED Parameters (*.gfl)|*.gfl|All files (*.*)|*.*"
                };
                if (openFileDialog.ShowDialog() == true)
                {
                    // Multiselect is false, so the first entry is the only chosen file.
                    var snap = PersistenceHandler.FromGlf(openFileDialog.FileNames[0]);
                    Items.Add(snap);
                    // Add alone raises no notification; the new sorted list is what refreshes
                    // bindings and AvailablePorts.
                    Items = new List<SelectableViewModel>(Items.OrderBy(x => x is SnapshotViewModel).ThenBy(x => x is DfuViewModel).ThenBy(x => x is DfuViewModel d ? d.SerialNumber : ((ParameterableViewModel)x).SerialNumber));
                    SelectedItem = snap;
                }
            }
            catch (Exception e)
            {
                MessageQueue.Enqueue("Cannot open selected file.", "OK", () => Clipboard.SetText(e.ToString()));
            }
        }

        /// <summary>
        /// Needs downloaded definitions plus at least one DFU item or device with old firmware.
        /// Nothing observes this getter's inputs, so callers raise its change notification by hand.
        /// </summary>
        public bool CanUpdateAllFirmware => VersionInfo is not null && Items.Any(x=> x is DfuViewModel || (x is DeviceViewModel d && d.HasOldFirmware));

        private async Task UpdateAllFirmwareFromFileAsync()
        {
            try
            {
                var openFileDialog = new OpenFileDialog
                {
                    Multiselect = false,
                    Filter = "Hex Files (*.hex)|*.hex|All files (*.*)|*.*"
                };
                if (openFileDialog.ShowDialog() == true)
                {
                    // The chosen file goes to every device and DFU item in list order, whatever
                    // their firmware version; the first failure stops the remaining ones.
                    foreach (var device in Items)
                    {
                        if (device is DeviceViewModel d)
                        {
                            await d.UpdateFirmwareAsync(openFileDialog.FileNames[0]);
                        }
                        else if (device is DfuViewModel dfu)
                        {
                            await dfu.UpdateFirmwareAsync(openFileDialog.FileNames[0]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Locator.Current.GetService<MainViewModel>()!.MessageQueue.Enqueue("Firmware Update failed. Please try again.", "OK", () => Clipboard.SetText(e.ToString()));
            }
        }

        public async Task UpdateAllFirmwareAsync()
        {
            // Without definitions or anything outdated, the user is asked for a local hex file
            // instead.
            if (!CanUpdateAllFirmware)
            {
                await UpdateAllFirmwareFromFileAsync();
                return;
            }
            try
            {
                IsAllUpdating = true;
                // Devices are updated one after another; current devices are skipped, DFU items
                // get a firmware download chosen by their type and subtype.
                foreach (var device in Items)
                {
                    if (device is DeviceViewModel d)
                    {
                        if (d.HasOldFirmware)
                        {
                            await d.DownloadAndUpdateFirmwareAsync();
                        }
                    }
                    else if (device is DfuViewModel dfu)
                    {
                        var file = await _updater.DownloadFirmware(VersionInfo!, dfu.Type, dfu.SubType);
                        await dfu.UpdateFirmwareAsync(file);
                    }
                }
            }
            catch (Exception e)
            {
                Locator.Current.GetService<MainViewModel>()!.MessageQueue.Enqueue("Firmware Update failed. Please try again.", "OK", () => Clipboard.SetText(e.ToString()));
            }
            IsAllUpdating = false;
        }

        private async Task PrintAsync()
        {
            await PrintHelper.Print(PersonalData!);
            // Closes the open dialog host, using the default identifier and result.
            DialogHost.Close(default, default);
        }

        private async Task UpdateListAsync()
        {
            var ports = await _manager.CheckForNewPortsAsync();
            // Works on a copy and assigns a new list at the end, so bindings see a single change.
            var items = Items.ToList();
            items.RemoveAll(x =>
            {
                if (x is SnapshotViewModel)
                {
                    return false;
                }
                // Snapshots always stay. Other items are dropped when no port has their serial
                // number, or when the port's DFU mode no longer matches the item kind. The first
                // clause short-circuits, so First always finds a port.
                return !ports.Any(p => p.SerialNumber == x.SerialNumber) || (x is DeviceViewModel && ports.First(p => p.SerialNumber == x.SerialNumber).DfuMode) || (x is DfuViewModel && !ports.First(p => p.SerialNumber == x.SerialNumber).DfuMode);
            });
            foreach (var port in ports.Where(x => !items.Any(i => i.SerialNumber == x.SerialNumber)))
            {
                if (port.DfuMode)
                {
                    var dfu = new DfuViewModel(port);
                    items.Add(dfu);
                    // Not awaited: DFU initialisation runs in the background, queued on
                    // _connectionLock, so the list appears before DFU items finish initialising.
                    _ = Task.Run(async () =>
                    {
                        await _connectionLock.WaitAsync();
                        try
                        {
                            await dfu.InitAsync();
                        }
                        finally
                        {
                            _connectionLock.Release();
                        }
                    });
                }
                else
                {
                    var device = new DeviceViewModel(port);
                    if (device.HasFirmwareFile)
                    {
                        // A device with a firmware file gets a two-second pause before its
                        // properties are read.
                        await Task.Delay(2000);
                    }
                    await device.ReloadPropertiesAsync();
                    await device.InitAsync();
                    items.Add(device);
                    // Devices added later still get the definitions, as SetVersions only reaches
                    // items present when VersionInfo changed.
                    device.VersionInfo = VersionInfo;
                }
            }
            // false sorts before true: connected devices first, then DFU items, then snapshots,
            // each group by serial number. Every non-DFU item must be a ParameterableViewModel or
            // the cast throws.
            Items = new List<SelectableViewModel>(items.OrderBy(x => x is SnapshotViewModel).ThenBy(x => x is DfuViewModel).ThenBy(x => x is DfuViewModel d ? d.SerialNumber : ((ParameterableViewModel)x).SerialNumber));
            // The selection is kept when it survived the rebuild; otherwise the first item is
            // selected, or null for an empty list.
            if (!IsItemSelected || !Items.Contains(SelectedItem!))
            {
                SelectedItem = Items.FirstOrDefault();
            }
            this.RaisePropertyChanged(nameof(CanUpdateAllFirmware));
        }

        private void StartTracking(EventHandler<EventArgs> handler)
        {
           _manager.ChangeDetected += handler;
        }

        private void StopTracking(EventHandler<EventArgs> handler)
        {
            _manager.ChangeDetected -= handler;
        }

        /// <summary>
        /// async void handler: exceptions are caught here because otherwise they would be rethrown
        /// on the synchronization context.
        /// </summary>
        private async void ChangeDetected(EventPattern<EventArgs> _)
        {
            try
            {
                await UpdateListAsync();
            }
            catch (Exception e)
            {
                MessageQueue.Enqueue("Cannot refresh device list - please try again.", "OK", () => Clipboard.SetText(e.ToString()));
            }
        }

        private async void Manager_DeviceError(object? _, Tuple<string, Exception> e)
        {
            // Runs on the UI dispatcher so Items and the DFU item's flag are touched on the UI
            // thread whatever thread raised the event.
            await Application.Current.Dispatcher.InvokeAsync(() => 
            {
                // Item1 carries the serial number; only a matching DFU item is flagged.
                var dfu = Items.OfType<DfuViewModel>().FirstOrDefault(x => x.SerialNumber == e.Item1);
                if (dfu is not null)
                {
                    dfu.HasError = true;
                }
                MessageQueue.Enqueue("Firmware Update failed. Please try again.", "OK",() => Clipboard.SetText(e.ToString()));
            });
        }

        private async Task InstallDriverAsync()
        {
            try
            {
                // The list is rescanned after the driver step because ports may only become
                // visible once a driver is present.
                await _manager.CheckDriverAndSearch();
                await UpdateListAsync();
                this.RaisePropertyChanged(nameof(IsDriverNotInstalled));
            }
            catch (Exception e)
            {
                MessageQueue.Enqueue("Driver Installation failed.", "OK", () => Clipboard.SetText(e.ToString()));
            }
        }

        private async Task RefreshAsync()
        {
            await ReloadAsync();
        }

        private async Task RunUpdateAllFirmwareAsync()
        {
            await UpdateAllFirmwareAsync();
        }

        private async Task OpenFileAsync()
        {
            await OpenFile();
        }

        private void Close(SelectableViewModel item)
        {
            Items.Remove(item);
            Items = new List<SelectableViewModel>(Items.OrderBy(x => x is SnapshotViewModel).ThenBy(x => x is DfuViewModel).ThenBy(x => x is DfuViewModel d ? d.SerialNumber : ((ParameterableViewModel)x).SerialNumber));
            // The selection is cleared only when the closed item was the selected one.
            if (!Items.Contains(SelectedItem!))
            {
                SelectedItem = null;
            }
        }

        private void SetVersions(VersionInfo info)
        {
            foreach (var item in Items.OfType<DeviceViewModel>())
            {
                // Only items present now are updated; UpdateListAsync sets VersionInfo on devices
                // created later.
                item.VersionInfo = info;
            }
            this.RaisePropertyChanged(nameof(CanUpdateAllFirmware));
        }

        private void ChangeSelectedItem(SelectableViewModel? item)
        {
            if (PersonalData is not null)
            {
                // Selecting a device fills the print data from its production date and order
                // number; selecting a DFU item or snapshot leaves the data unchanged.
                if (item is DeviceViewModel dvm)
                {
                    PersonalData.Amount = 1;
                    PersonalData.OrderDate = dvm.ProductionDate;
                    PersonalData.OrderNumber = dvm.ProductionOrderNumber;
                }
            }
            // With no selection, the print data goes back to one piece with empty date and order
            // number.
            if (item is null)
            {
                PersonalData!.Amount = 1;
                PersonalData!.OrderDate = string.Empty;
                PersonalData!.OrderNumber = string.Empty;
            }
        }
    }
}
