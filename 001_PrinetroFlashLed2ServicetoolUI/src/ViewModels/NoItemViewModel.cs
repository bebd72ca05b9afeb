/*
 * View model shown when nothing is selected; it only holds the main view model so its view can
 * bind through it.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Prinetro.FlashLed2.Servicetool.UI.ViewModels
{
    public class NoItemViewModel : ReactiveObject
    {
        [Reactive]
        public MainViewModel MainViewModel { get; set; }

        public NoItemViewModel(MainViewModel main)
        {
            this.MainViewModel = main;
        }
    }
}
