using System.Windows;
using System.Windows.Controls;

namespace Prinetro.FlashLed2.Servicetool.UI.Views;

/// <summary>
/// Interaction logic for UnknownDeviceView.xaml
/// </summary>
public partial class UnknownDeviceView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behaviour comes from bindings.
    /// </summary>
    public UnknownDeviceView()
    {
        InitializeComponent();
    }
}
