using System.Windows;
using System.Windows.Controls;

namespace Prinetro.FlashLed2.Servicetool.UI.Views;

/// <summary>
/// Interaction logic for StatusDialog.xaml
/// </summary>
public partial class StatusDialog : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behaviour comes from bindings.
    /// </summary>
    public StatusDialog()
    {
        InitializeComponent();
    }
}
