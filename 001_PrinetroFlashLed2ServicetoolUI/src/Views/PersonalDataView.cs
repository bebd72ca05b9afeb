using System.Windows;
using System.Windows.Controls;

namespace Prinetro.FlashLed2.Servicetool.UI.Views;

/// <summary>
/// Interaction logic for PersonalDataView.xaml
/// </summary>
public partial class PersonalDataView : UserControl
{
    /// <summary>
    /// Code-behind only loads the XAML; behaviour comes from bindings.
    /// </summary>
    public PersonalDataView()
    {
        InitializeComponent();
    }
}
