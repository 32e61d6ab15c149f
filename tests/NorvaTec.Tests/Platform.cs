using Microsoft.Maui;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace NorvaTec.Tests;

/// <summary>
/// Gives the tests the phone's platform services (the Android stand-in), each test class with a
/// fresh data folder.
/// </summary>
public abstract class PlatformTest : IDisposable
{
    protected readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "norvatec-tests", Guid.NewGuid().ToString("N"));

    protected PlatformTest()
    {
        MauiAndroidPlatform.InitEssentials(DataDirectory);
    }

    public void Dispose()
    {
        try { Directory.Delete(DataDirectory, true); } catch (IOException) { }
    }
}
