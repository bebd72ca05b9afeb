/*
 * Holds the code-behind for the main window, which forwards clicks and date selections to the
 * MainViewModel set as its DataContext.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Prinetro.FlashLed2.Servicetool.UI.ViewModels;
using ReactiveUI;

namespace Prinetro.FlashLed2.Servicetool.UI;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Copies the available port names to the clipboard, one per line.
        Clipboard.SetText(string.Join(Environment.NewLine, ((MainViewModel)DataContext).AvailablePorts));
    }

    private void Calendar_SelectedDatesChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        ((MainViewModel)DataContext).CreateLicense((DateTime)e.AddedItems[0]);
    }

    /// <summary>
    /// Each Grid's Tag holds its item view model; Subscribe is needed because
    /// ReactiveCommand.Execute runs only when subscribed.
    /// </summary>
    private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
    {
        ((MainViewModel)DataContext).BlinkCommand.Execute((SelectableViewModel)((System.Windows.Controls.Grid)sender).Tag).Subscribe();
    }
}
