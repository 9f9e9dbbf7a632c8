/*
 * The decrypted contents of a vault file: the logins, the secure notes, the two category lists and
 * the session settings. AutoLockMinutes null means the session never locks by itself.
 */
namespace BrariZa.Models;

public sealed class Vault
{
    public List<LoginEntry> Logins { get; set; } = [];
    public List<SecureInfoEntry> SecureInfo { get; set; } = [];
    public List<string> LoginCategories { get; set; } = [];
    public List<string> SecureInfoCategories { get; set; } = [];
    public int? AutoLockMinutes { get; set; } = 5;
    public int ClipboardClearSeconds { get; set; } = 30;
}

public enum CategoryDomain { Logins, SecureInformation }

public enum CsvExportType { Logins, SecureInformation }
