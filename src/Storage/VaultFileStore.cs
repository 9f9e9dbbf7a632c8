/*
 * Locates the vault file beside the executable and saves or loads it through VaultCodec. A save
 * writes a temporary file first, then replaces the vault in one move.
 */
namespace BrariZa.Storage;

public static class VaultFileStore
{
    public const string VaultFileName = "BrariZa.sec";

    public static string GetDefaultVaultPath() => Path.Combine(AppContext.BaseDirectory, VaultFileName);

    public static void Save(string path, Models.Vault vault, string password)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentNullException.ThrowIfNull(vault);
        byte[] encrypted = VaultCodec.Encode(vault, password);
        string temporaryPath = path + ".tmp";
        try
        {
            using (var stream = new FileStream(
                temporaryPath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                stream.Write(encrypted);
                // Flushing to disk before the move keeps the renamed file from holding buffered,
                // unwritten data.
                stream.Flush(flushToDisk: true);
            }
            // Atomic replacement prevents a failed save from tearing the vault.
            File.Move(temporaryPath, path, overwrite: true);
        }
        finally
        {
            // After a successful move the temporary file is gone, so this only removes a leftover
            // from a failed write.
            if (File.Exists(temporaryPath)) File.Delete(temporaryPath);
        }
    }

    public static Models.Vault Load(string path, string password)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        if (!File.Exists(path)) throw new FileNotFoundException("The vault file does not exist.", path);
        return VaultCodec.Decode(File.ReadAllBytes(path), password);
    }
}
