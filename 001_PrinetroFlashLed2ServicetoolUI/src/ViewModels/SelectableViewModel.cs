using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Prinetro.FlashLed2.Servicetool.UI.ViewModels;

/// <summary>
/// Provides a base with type, subtype, name and serial number for selectable items, plus a computed
/// flag for a non-default subtype that refreshes when SubType changes.
/// </summary>
public abstract class SelectableViewModel : ReactiveObject
{
    [Reactive]
    public string Type { get; set; }

    [Reactive]
    public string SubType { get; set; }

    /// <summary>
    /// The comparison is lower-cased, so "Standard" counts as the default subtype, while a null
    /// SubType counts as not default.
    /// </summary>
    public bool IsNotDefaultSubType => SubType?.ToLower() != "standard";

    public string Name { get; init; }

    public virtual string SerialNumber { get; set; }

    public SelectableViewModel()
    {
        this.WhenAnyValue(x => x.SubType)
            .ToProperty(this, nameof(IsNotDefaultSubType));
    }
}
