using System.Windows;
using System.Windows.Controls;

namespace Prinetro.FlashLed2.Servicetool.UI.Views;

/// <summary>
/// Interaction logic for ParameterableView.xaml
/// </summary>
public partial class ParameterableView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behaviour comes from bindings.
    /// </summary>
    public ParameterableView()
    {
        InitializeComponent();
    }
}
