/*
 * Adds to the parameter view model a source file and a checksum-validity flag, with an inverted
 * flag kept in sync.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace Prinetro.FlashLed2.Servicetool.UI.ViewModels;

public class SnapshotViewModel : ParameterableViewModel
{
    [Reactive]
    public string File { get; set; }

    /// <summary>
    /// These two flags are constants and never change.
    /// </summary>
    public bool IsFlashled => true;

    public bool IsNotFlashled => false;

    [Reactive]
    public bool HasValidChecksum { get; set; }

    public bool HasNoValidChecksum => !HasValidChecksum;

    public SnapshotViewModel()
    {
        // Reports HasNoValidChecksum as changed whenever HasValidChecksum changes.
        this.WhenAnyValue(x => x.HasValidChecksum)
            .ToProperty(this, nameof(HasNoValidChecksum));
    }
}
