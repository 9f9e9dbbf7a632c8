/*
 * Changes the master password in a fixed order: it checks the caller's revision, proves the
 * current password still opens the file, backs the file up, saves the in-memory vault under the
 * new password, and then accepts the saved file as the current revision.
 */
using BrariZa.Models;
using BrariZa.Storage;

namespace BrariZa.Services;

public static class MasterPasswordService
{
    /// <summary>
    /// Re-encrypts a file known to have been decryptable with <paramref name="currentPassword"/>.
    /// The vault supplied by the caller is assumed to contain the current in-memory data.
    /// </summary>
    public static void Change(
        string path,
        Vault vault,
        string currentPassword,
        string newPassword,
        VaultRevisionConflictDetector? conflictDetector = null)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(currentPassword);
        ArgumentNullException.ThrowIfNull(newPassword);

        // Five characters are rejected and six are accepted.
        if (newPassword.Length < 6)
            throw new ArgumentException("The master password must contain at least 6 characters.", nameof(newPassword));

        // Re-authentication proves the file is still valid, but does not detect another actor's saved
        // change. The caller must still supply its last accepted revision for conflict detection.
        conflictDetector?.EnsureUnchanged();
        // The loaded vault is discarded, so this call only checks the current password. If it
        // throws, no backup is made and nothing is overwritten.
        _ = VaultFileStore.Load(path, currentPassword);
        _ = VaultBackupStore.Create(path);
        VaultService.Save(path, vault, newPassword);
        conflictDetector?.AcceptCurrentVersion();
    }
}
