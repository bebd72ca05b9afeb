// Stand-in for MaterialDesignThemes' DialogHost (package not served here): shows its Content and,
// while open, a dialog over it. OpenDialogCommand (its parameter becomes the dialog content) and
// CloseDialogCommand reach it from any element inside it; Close closes the open dialog of the host
// with that identifier. Its look is in Themes/Generic.xaml.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand OpenDialogCommand = new RoutedCommand();
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost), new PropertyMetadata(false));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
            nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        private static readonly HashSet<DialogHost> _loadedHosts = new HashSet<DialogHost>();

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(OpenDialogCommand, (s, e) =>
            {
                DialogContent = e.Parameter ?? DialogContent;
                IsOpen = true;
            }));
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (s, e) => IsOpen = false));
            Loaded += (s, e) => _loadedHosts.Add(this);
            Unloaded += (s, e) => _loadedHosts.Remove(this);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public object DialogContent
        {
            get => GetValue(DialogContentProperty);
            set => SetValue(DialogContentProperty, value);
        }

        public object Identifier
        {
            get => GetValue(IdentifierProperty);
            set => SetValue(IdentifierProperty, value);
        }

        /// <summary>
        /// In this stub the parameter is ignored, and a call that finds no open host with the
        /// identifier does nothing. MaterialDesignThemes instead hands the parameter on as the
        /// dialog's result and throws when no single loaded host matches.
        /// </summary>
        public static void Close(object dialogIdentifier, object parameter)
        {
            foreach (var host in _loadedHosts.Where(h => h.IsOpen && Equals(h.Identifier, dialogIdentifier)).ToList())
            {
                host.IsOpen = false;
            }
        }
    }
}
