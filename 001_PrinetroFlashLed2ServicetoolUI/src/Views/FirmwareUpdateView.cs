using System.Windows;
using System.Windows.Controls;

namespace Prinetro.FlashLed2.Servicetool.UI.Views;

/// <summary>
/// Interaction logic for FirmwareUpdateView.xaml
/// </summary>
public partial class FirmwareUpdateView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behaviour comes from bindings.
    /// </summary>
    public FirmwareUpdateView()
    {
        InitializeComponent();
    }
}
