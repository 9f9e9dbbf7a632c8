using System.Security.Cryptography;
using BrariZa.Models;
using BrariZa.Services;
using Xunit;

namespace BrariZa.Tests;

public sealed class VaultTests : IDisposable
{
    private readonly string _directory = Directory.CreateDirectory(
        Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid())).FullName;

    private string VaultPath => Path.Combine(_directory, "BrariZa.sec");

    public void Dispose() => Directory.Delete(_directory, true);

    [Fact]
    public void CreatedVaultIsSavedAndOpensWithItsPassword()
    {
        var vault = VaultService.CreateNew(VaultPath, "secret1");
        vault.Logins.Add(new LoginEntry { DisplayName = "Mail" });
        vault.AutoLockMinutes = null;
        VaultService.Save(VaultPath, vault, "secret1");

        var opened = VaultService.Open(VaultPath, "secret1");

        Assert.Equal("Mail", Assert.Single(opened.Logins).DisplayName);
        Assert.Null(opened.AutoLockMinutes);
        Assert.Equal(30, opened.ClipboardClearSeconds);
    }

    [Fact]
    public void WrongPasswordChangedByteAndShortFileAreRefused()
    {
        VaultService.CreateNew(VaultPath, "secret1");
        Assert.Throws<CryptographicException>(() => VaultService.Open(VaultPath, "secret2"));

        byte[] bytes = File.ReadAllBytes(VaultPath);
        bytes[bytes.Length / 2] ^= 1;
        File.WriteAllBytes(VaultPath, bytes);
        Assert.Throws<CryptographicException>(() => VaultService.Open(VaultPath, "secret1"));

        File.WriteAllBytes(VaultPath, bytes.Take(40).ToArray());
        Assert.Throws<CryptographicException>(() => VaultService.Open(VaultPath, "secret1"));
    }

    [Fact]
    public void ConflictDetectorRefusesOnlyFilesRewrittenElsewhere()
    {
        var vault = VaultService.CreateNew(VaultPath, "secret1");
        var detector = new VaultRevisionConflictDetector(VaultPath);

        detector.EnsureUnchanged();
        VaultService.Save(VaultPath, vault, "secret1");
        detector.AcceptCurrentVersion();
        detector.EnsureUnchanged();

        VaultService.Save(VaultPath, vault, "secret1");
        Assert.Throws<InvalidOperationException>(detector.EnsureUnchanged);
    }
}
