using System.Diagnostics;
using BrariZa.Services;
using Xunit;

namespace BrariZa.Tests;

public sealed class OptionsAndGuideTests : VaultFixture
{
    [Fact]
    public void OptionsPersistAndTheLockMonitorFollowsTheirTimeout()
    {
        Vault.AutoLockMinutes = 1;
        Vault.ClipboardClearSeconds = 5;
        Assert.True(Save());
        var opened = Reopen();
        Assert.Equal((1, 5), (opened.AutoLockMinutes, opened.ClipboardClearSeconds));

        int locks = 0;
        using var monitor = new SessionLockMonitor(null, () => locks++);
        monitor.CheckTimeout();
        Assert.Equal(0, locks);
        monitor.Configure(TimeSpan.Zero);
        monitor.CheckTimeout();
        Assert.Equal(1, locks);
        monitor.Configure(null);
        monitor.CheckTimeout();
        Assert.Equal(1, locks);
        monitor.Configure(TimeSpan.Zero);
        monitor.Dispose();
        monitor.CheckTimeout();
        Assert.Equal(1, locks);
    }

    [Fact]
    public void BuildPlacesTheManualWhereTheLauncherLooks()
    {
        var started = new List<ProcessStartInfo>();
        var launcher = new UserGuideLauncher(started.Add);

        launcher.Open();

        Assert.Equal(launcher.ManualPath, Assert.Single(started).FileName);
        Assert.True(File.Exists(launcher.ManualPath));
        Assert.Throws<FileNotFoundException>(() => new UserGuideLauncher(started.Add, () => TempDirectory).Open());
    }
}
