/*
 * Wraps one FlashledInfo connection for firmware flashing only. The user picks a file, which is
 * set on the connection and then flashed by awaiting the connection's UpdateFirmwareAsync.
 * HasFirmwareFile and HasNoFirmwareFile combine the connection's file state with HasError. They
 * are raised by hand after each step that can change that state. InitAsync initialises the
 * connection and fixes Type and SubType.
 */
using Prinetro.FlashLed2.SerialCom;
using Microsoft.Win32;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Splat;
using System;
using System.Reactive;
using System.Threading.Tasks;
using System.Windows;

namespace Prinetro.FlashLed2.Servicetool.UI.ViewModels
{
    public class DfuViewModel : SelectableViewModel
    {
        /// <summary>
        /// The single connection this view model reports on and flashes through.
        /// </summary>
        private FlashledInfo _serialPortInfo;

        [Reactive]
        public bool HasError { get; set; } = false;

        /// <summary>
        /// Both read the connection's file state on each access and combine it with HasError. An
        /// error makes HasFirmwareFile false and HasNoFirmwareFile true, so exactly one of the two
        /// is true at any time.
        /// </summary>
        public bool HasFirmwareFile { get => _serialPortInfo.HasFirmwareFile && !HasError; }
        public bool HasNoFirmwareFile { get => !_serialPortInfo.HasFirmwareFile || HasError; }

        public override string SerialNumber { get { return _serialPortInfo.SerialNumber; } }

        public ReactiveCommand<Unit, Unit> UpdateFirmwareCommand { get; init; }

        public DfuViewModel(FlashledInfo serialPortInfo)
        {
            _serialPortInfo = serialPortInfo;

            // Both depend on HasError, so a change of the error flag refreshes them.
            this.WhenAnyValue(x => x.HasError)
                .ToProperty(this, nameof(HasFirmwareFile));
            this.WhenAnyValue(x => x.HasError)
                .ToProperty(this, nameof(HasNoFirmwareFile));

            Name = _serialPortInfo.Name;
            UpdateFirmwareCommand = ReactiveCommand.CreateFromTask(async _ =>
            {
                await UpdateFirmwareAsync();
            });
        }

        /// <summary>
        /// Lets the user choose one file and hands its path on. Cancelling does nothing, and
        /// exceptions are shown in the message queue with the exception text copyable.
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
        /// Clears the error flag, sets the file, then awaits the connection's update. Both file
        /// properties are raised before and after the update so the view reflects the file state at
        /// each step.
        /// </summary>
        public async Task UpdateFirmwareAsync(string file)
        {
            HasError = false;
            _serialPortInfo.SetFirmwareFile(file, false);
            this.RaisePropertyChanged(nameof(HasFirmwareFile));
            this.RaisePropertyChanged(nameof(HasNoFirmwareFile));
            await _serialPortInfo.UpdateFirmwareAsync();
            this.RaisePropertyChanged(nameof(HasFirmwareFile));
            this.RaisePropertyChanged(nameof(HasNoFirmwareFile));
        }

        public async Task InitAsync()
        {
            await _serialPortInfo.InitAsync();

            // Type and SubType are fixed here rather than read from the device.
            SubType = "Standard";
            Type = "FlashLed2";
            this.RaisePropertyChanged(nameof(HasFirmwareFile));
            this.RaisePropertyChanged(nameof(HasNoFirmwareFile));
        }
    }
}
