/*
 * Starts the WPF application. It first stops if another process with the same executable name is
 * already running. It then routes ReactiveUI scheduling to the dispatcher and loads the
 * localization JSON, either from the working directory or from an embedded copy written to the
 * temp folder. A background task initializes the settings and limits handlers, registers them and
 * the user-rights handler in Splat's locator, and builds the main view model and window on the
 * dispatcher before awaiting the view model's own initialization.
 */
using CodingSeb.Localization.Loaders;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Prinetro.FlashLed2.Servicetool.UI.Helpers;
using Prinetro.FlashLed2.Servicetool.UI.Configuration;
using Prinetro.FlashLed2.Servicetool.UI.ViewModels;
using ReactiveUI;
using Splat;

namespace Prinetro.FlashLed2.Servicetool.UI;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        // The current process is counted too, so a count above one means another instance with
        // this executable's name is running.
        if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName)).Count() > 1)
        {
            MessageBox.Show("Software is already running, please open only one instance!");
            // Killing ends the process at once, so none of the startup below runs for the
            // duplicate instance.
            Process.GetCurrentProcess().Kill();
        }

        // ReactiveUI runs command and property notifications on its main-thread scheduler, which
        // must be the dispatcher so the bound controls are only touched on the UI thread.
        RxApp.MainThreadScheduler = new SynchronizationContextScheduler(new DispatcherSynchronizationContext(Dispatcher));

        LocalizationLoader.Instance.FileLanguageLoaders.Add(new JsonFileLoader());
        if (File.Exists("./default.loc.json"))
            LocalizationLoader.Instance.AddFile("./default.loc.json");
        else
        {
            // FileMode.Create overwrites any earlier copy in the temp folder on every start.
            string defaultPath = Path.Combine(Path.GetTempPath(), "default.loc.json");
            using (Stream source = Assembly.GetExecutingAssembly().GetManifestResourceStream("Prinetro.FlashLed2.Servicetool.UI.Assets.default.loc.json"))
                using (var dest = new FileStream(defaultPath, FileMode.Create, FileAccess.Write))
                    source.CopyTo(dest);
            LocalizationLoader.Instance.AddFile(defaultPath);
        }

        var settings = new SettingsHandler();
        var limits = new LimitsHandler();
        var user = new UserRightsHandler();

        // Settings finish initializing before limits, and both run off the UI thread.
        Task.Run(async () =>
        {
            await settings.InitAsync();
            await limits.InitAsync();

            // Registration waits until both InitAsync calls have completed, so anything that
            // resolves these handlers afterwards receives initialized instances.
            Locator.CurrentMutable.RegisterConstant(user, typeof(UserRightsHandler));
            Locator.CurrentMutable.RegisterConstant(settings, typeof(SettingsHandler));
            Locator.CurrentMutable.RegisterConstant(limits, typeof(LimitsHandler));

            MainViewModel vm = null;

            // WPF objects must be created on the UI thread; vm is assigned inside this callback
            // and read only after the await returns.
            await Dispatcher.InvokeAsync(() =>
            {
                vm = new MainViewModel();
                Locator.CurrentMutable.RegisterConstant(vm, typeof(MainViewModel));
                base.OnStartup(e);

                MainWindow = new MainWindow();
                MainWindow.DataContext = vm;
                MainWindow.Show();
            });

            // The view model is initialized after the window is shown, and a failure here also
            // reaches the faulted continuation below.
            await vm.InitAsync();
        }).ContinueWith(t => Dispatcher.Invoke(() =>
        {
            // A failed start is shown and ends the program, so it does not keep running without a
            // window.
            MessageBox.Show("Software could not be started: " + t.Exception!.GetBaseException().Message);
            Shutdown();
        }), TaskContinuationOptions.OnlyOnFaulted);
    }
}
