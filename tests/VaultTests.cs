/*
 * Checks that a vault saves and opens again with the same password, and that a wrong password, one
 * changed bit or a cut-short file each throw CryptographicException. Also checks that the conflict
 * detector lets the fixture's own saves through but refuses a file rewritten without it.
 */
using System.Security.Cryptography;
using BrariZa.Models;
using BrariZa.Services;
using Xunit;

namespace BrariZa.Tests;

public sealed class VaultTests : VaultFixture
{
    [Fact]
    public void CreatedVaultIsSavedAndOpensWithItsPassword()
    {
        Vault.Logins.Add(new LoginEntry { DisplayName = "Mail" });
        // A null auto-lock must survive the round trip as null, not be replaced by a number.
        Vault.AutoLockMinutes = null;
        Assert.True(Save());

        var opened = Reopen();

        Assert.Equal("Mail", Assert.Single(opened.Logins).DisplayName);
        Assert.Null(opened.AutoLockMinutes);
        // Thirty seconds is what a new vault holds; this test never sets it.
        Assert.Equal(30, opened.ClipboardClearSeconds);
    }

    [Fact]
    public void WrongPasswordChangedByteAndShortFileAreRefused()
    {
        Assert.Throws<CryptographicException>(() => Reopen("secret2"));

        byte[] bytes = File.ReadAllBytes(VaultPath);
        // Flips the lowest bit of the middle byte, so the file keeps its length but no longer
        // matches what was saved.
        bytes[bytes.Length / 2] ^= 1;
        File.WriteAllBytes(VaultPath, bytes);
        Assert.Throws<CryptographicException>(() => Reopen());

        // Keeps only the first 40 bytes of the already changed data.
        File.WriteAllBytes(VaultPath, bytes.Take(40).ToArray());
        Assert.Throws<CryptographicException>(() => Reopen());
    }

    [Fact]
    public void ConflictDetectorRefusesOnlyFilesRewrittenElsewhere()
    {
        Assert.True(Save());
        // The second save passes because the first one accepted its own write.
        Assert.True(Save());

        // Writes without the detector, just as another process would, so the next check fails and
        // Save returns false.
        VaultService.Save(VaultPath, Vault, Password);
        Assert.Throws<InvalidOperationException>(Detector.EnsureUnchanged);
        Assert.False(Save());
    }
}
