/*
 * Adds two header texts to a user control as dependency properties, so XAML can set, bind or style
 * them like built-in properties.
 */
using Prinetro.FlashLed2.Servicetool.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Prinetro.FlashLed2.Servicetool.UI.Views;

/// <summary>
/// Interaction logic for MinMaxActualView.xaml
/// </summary>
public partial class MinMaxActualView : UserControl
{
    public string FirstHeader
    {
        // The CLR wrapper only forwards to the dependency property, so values set through bindings
        // bypass this accessor.
        get { return (string)GetValue(FirstHeaderProperty); }
        set { SetValue(FirstHeaderProperty, value); }
    }
    /// <summary>
    /// No default metadata is given, so the header stays null until it is set.
    /// </summary>
    public static readonly DependencyProperty FirstHeaderProperty =
        DependencyProperty.Register(nameof(FirstHeader), typeof(string), typeof(MinMaxActualView));

    public string SecondHeader
    {
        get { return (string)GetValue(SecondHeaderProperty); }
        set { SetValue(SecondHeaderProperty, value); }
    }
    /// <summary>
    /// Registered the same way as FirstHeader.
    /// </summary>
    public static readonly DependencyProperty SecondHeaderProperty =
        DependencyProperty.Register(nameof(SecondHeader), typeof(string), typeof(MinMaxActualView));

    public MinMaxActualView()
    {
        InitializeComponent();
    }
}
