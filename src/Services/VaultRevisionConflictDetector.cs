/*
 * Remembers the revision of the vault file that this session last read or wrote, as a SHA-256 hash
 * of its bytes, so that a save can refuse to overwrite a file that was changed elsewhere.
 */
using System.Security.Cryptography;

namespace BrariZa.Services;

public sealed class VaultRevisionConflictDetector
{
    private readonly string _path;
    private string? _revision;

    public VaultRevisionConflictDetector(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        _path = path;
        AcceptCurrentVersion();
    }

    public void EnsureUnchanged()
    {
        if (ReadRevision() != _revision)
            throw new InvalidOperationException(
                "The vault file was changed outside this session. Lock and unlock the vault to load the current version.");
    }

    public void AcceptCurrentVersion() => _revision = ReadRevision();

    private string? ReadRevision()
    {
        if (!File.Exists(_path)) return null;
        using var sha = SHA256.Create();
        return Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(_path)));
    }
}
