using Xunit;

namespace Prinetro.FlashLed2.Tests;

[CollectionDefinition(WorkingFolder.Name, DisableParallelization = true)]
public class WorkingFolderCollection
{
}

/// <summary>
/// Base of the tests that change the working folder, the environment or the shared translations:
/// they run one after another, each in a new empty working folder with a settings folder of its own.
/// </summary>
[Collection(Name)]
public abstract class WorkingFolder : IDisposable
{
    public const string Name = "Working folder";

    private readonly string _previous = Environment.CurrentDirectory;

    protected WorkingFolder()
    {
        Environment.CurrentDirectory = Directory.CreateTempSubdirectory().FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = _previous;
    }
}
