using System.Diagnostics;
using BrariZa.Models;
using BrariZa.Services;
using Xunit;

namespace BrariZa.Tests;

public sealed class LaunchAndClipboardTests : VaultFixture
{
    [Fact]
    public void LaunchStartsTheNamedBrowserAndRecordsTheUse()
    {
        var login = new LoginEntry { Url = " example.com/a ", PreferredBrowser = "Firefox" };
        Vault.Logins.Add(login);
        var started = new List<ProcessStartInfo>();
        var launcher = new BrowserLauncher(started.Add);

        Assert.True(BrowserLauncher.TryNormalizeUrl(login.Url, out string url));
        Assert.True(LoginLaunchWorkflow.LaunchAndRecordUse(login, () => launcher.Launch(url, login.PreferredBrowser), Save));

        Assert.Equal("firefox.exe", Assert.Single(started).FileName);
        Assert.Equal("\"https://example.com/a\"", started[0].Arguments);
        var saved = Assert.Single(Reopen().Logins);
        Assert.Equal(1, saved.UseCount);
        Assert.NotNull(saved.LastUsed);
    }

    [Fact]
    public void FailedStartOrSaveRecordsNoUse()
    {
        var login = new LoginEntry { Url = "example.com", PreferredBrowser = "Chrome" };
        var launcher = new BrowserLauncher(_ => throw new System.ComponentModel.Win32Exception());

        var error = Assert.Throws<BrowserUnavailableException>(() =>
            LoginLaunchWorkflow.LaunchAndRecordUse(login, () => launcher.Launch("https://example.com/", login.PreferredBrowser), Save));
        Assert.Equal("Chrome could not be started.", error.Message);
        Assert.False(LoginLaunchWorkflow.LaunchAndRecordUse(login, () => { }, FailedSave));
        Assert.Equal(0, login.UseCount);
        Assert.Null(login.LastUsed);

        Assert.False(BrowserLauncher.TryNormalizeUrl("  ", out _));
        Assert.False(BrowserLauncher.TryNormalizeUrl("ftp://example.com", out _));
    }

    [Fact]
    public void ClipboardIsClearedWhenDueUnlessAnotherProgramReplacedIt()
    {
        var clock = new ManualClock();
        var clipboard = new FakeClipboard();
        var lifecycle = new ClipboardLifecycle(clipboard, clock);
        lifecycle.Configure(TimeSpan.FromSeconds(5));

        Assert.True(lifecycle.TryCopy("password"));
        clock.Now += TimeSpan.FromSeconds(4);
        Assert.Equal(ClipboardClearResult.NotDue, lifecycle.TryClearExpired());
        Assert.Equal("password", clipboard.Text);
        clock.Now += TimeSpan.FromSeconds(1);
        Assert.Equal(ClipboardClearResult.Cleared, lifecycle.TryClearExpired());
        Assert.Null(clipboard.Text);

        Assert.True(lifecycle.TryCopy("password"));
        clipboard.Text = "copied elsewhere";
        Assert.Equal(ClipboardClearResult.Replaced, lifecycle.TryClearOwnedValue());
        Assert.Equal("copied elsewhere", clipboard.Text);

        Assert.True(lifecycle.TryCopy("password"));
        clipboard.Broken = true;
        Assert.Equal(ClipboardClearResult.Unavailable, lifecycle.TryClearOwnedValue());
        Assert.False(lifecycle.TryCopy("username"));
    }

    private sealed class ManualClock : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
        public override DateTimeOffset GetUtcNow() => Now;
    }

    private sealed class FakeClipboard : IClipboardAccess
    {
        public string? Text { get; set; }
        public bool Broken { get; set; }
        public string? GetText() => Broken ? throw new InvalidOperationException() : Text;
        public void SetText(string value) => Text = Broken ? throw new InvalidOperationException() : value;
        public void Clear() => Text = null;
    }
}
