/*
 * Gives each test a newly created vault file in its own temporary folder, removed again on
 * Dispose. Save runs the conflict check, the write and the version accept in that order and turns
 * any exception into false. FailedSave stands in for a save that did not happen, and Reopen
 * decrypts the file from disk again.
 */
using BrariZa.Models;
using BrariZa.Services;

namespace BrariZa.Tests;

/// <summary>
/// A new vault in a temporary folder, with the save callback that MainForm hands to the services.
/// </summary>
public abstract class VaultFixture : IDisposable
{
    protected const string Password = "secret1";
    protected readonly string TempDirectory = Directory.CreateDirectory(
        Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid())).FullName;
    protected readonly string VaultPath;
    protected readonly Vault Vault;
    protected readonly VaultRevisionConflictDetector Detector;

    protected VaultFixture()
    {
        VaultPath = Path.Combine(TempDirectory, "BrariZa.sec");
        Vault = VaultService.CreateNew(VaultPath, Password);
        Detector = new VaultRevisionConflictDetector(VaultPath);
    }

    protected bool Save()
    {
        try
        {
            // Throws if the file changed since the last accepted version, so a rewrite from
            // elsewhere is not overwritten.
            Detector.EnsureUnchanged();
            VaultService.Save(VaultPath, Vault, Password);
            // Records this write as the known version; without it, the next Save would treat the
            // fixture's own write as a conflict.
            Detector.AcceptCurrentVersion();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    protected static bool FailedSave() => false;

    protected Vault Reopen(string password = Password) => VaultService.Open(VaultPath, password);

    /// <summary>
    /// Deletes recursively, so the vault file goes too.
    /// </summary>
    public void Dispose() => Directory.Delete(TempDirectory, true);
}
