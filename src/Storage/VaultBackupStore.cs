/*
 * Makes a numbered backup copy of the vault file beside it, named like the vault with ".bak." and
 * a sequence number appended. The bytes are first copied to a uniquely named temporary file and
 * flushed to disk. That file is then moved to the next free sequence number, and it is deleted if
 * anything fails along the way.
 */
using System.Globalization;
using System.Numerics;

namespace BrariZa.Storage;

public static class VaultBackupStore
{
    /// <summary>
    /// Copies an encrypted vault file without decrypting,
    /// serializing, or rewriting its contents.
    /// </summary>
    public static string Create(string vaultPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(vaultPath);
        string fullPath = Path.GetFullPath(vaultPath);
        string directory = Path.GetDirectoryName(fullPath)!;
        string backupPrefix = Path.GetFileName(fullPath) + ".bak.";

        string temporaryPath =
            fullPath + ".backup-" + Guid.NewGuid().ToString() + ".tmp";
        using var source = new FileStream(
            fullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        bool temporaryCreated = false;
        try
        {
            // CreateNew fails if the name already exists. The flag then stays false, so the
            // finally block leaves that other file alone.
            using (var temporary = new FileStream(
                temporaryPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
            {
                temporaryCreated = true;
                source.CopyTo(temporary);
                temporary.Flush(flushToDisk: true);
            }

            while (true)
            {
                // The next number is one past the highest numeric suffix found, so vault.sec.bak.1
                // and vault.sec.bak.7 give 8. BigInteger cannot overflow, and suffixes with signs
                // or other characters are skipped.
                BigInteger nextSequence = BigInteger.Zero;
                foreach (string existingPath in Directory.EnumerateFileSystemEntries(directory))
                {
                    string name = Path.GetFileName(existingPath);
                    if (name.StartsWith(backupPrefix, StringComparison.OrdinalIgnoreCase) &&
                        BigInteger.TryParse(
                            name.Substring(backupPrefix.Length), NumberStyles.None,
                            CultureInfo.InvariantCulture, out BigInteger existingSequence) &&
                        existingSequence > nextSequence)
                        nextSequence = existingSequence;
                }

                string candidate = Path.Combine(
                    directory, backupPrefix +
                    (nextSequence + 1).ToString(CultureInfo.InvariantCulture));
                try
                {
                    // Moving without overwrite claims the name. If the name exists already, the
                    // loop scans again and tries the following number.
                    File.Move(temporaryPath, candidate, overwrite: false);
                    return candidate;
                }
                catch (IOException) when (File.Exists(candidate) || Directory.Exists(candidate))
                {
                    // Another session may reserve the same sequence after enumeration.
                }
            }
        }
        finally
        {
            if (temporaryCreated && File.Exists(temporaryPath)) File.Delete(temporaryPath);
        }
    }
}
