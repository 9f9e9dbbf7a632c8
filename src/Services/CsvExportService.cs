/*
 * Writes logins or secure notes to a CSV file as one header row, then one row per entry, in UTF-8
 * with a byte order mark. Dates use the round-trip format. Fields containing commas, quotes or
 * line breaks are quoted.
 */
using System.Globalization;
using System.Text;
using BrariZa.Models;

namespace BrariZa.Services;

public static class CsvExportService
{
    public static void Export(string path, CsvExportType type, Vault vault)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentNullException.ThrowIfNull(vault);
        // The false argument overwrites any existing file rather than appending to it.
        using var writer = new StreamWriter(path, false, new UTF8Encoding(true));
        if (type == CsvExportType.Logins)
            WriteLogins(writer, vault.Logins);
        else
            WriteSecureInformation(writer, vault.SecureInfo);
    }

    public static void WriteLogins(TextWriter writer, IEnumerable<LoginEntry> entries)
    {
        WriteRow(writer, ["Display Name", "Category", "URL", "Username/Email", "Password",
            "Preferred Browser", "Note", "Date Created", "Date Modified", "Last Used", "Use Count"]);
        foreach (var item in entries)
            WriteRow(writer, [item.DisplayName, item.Category, item.Url, item.Username, item.Password,
                item.PreferredBrowser, item.Note, Date(item.DateCreated), Date(item.DateModified),
                item.LastUsed is { } last ? Date(last) : "", item.UseCount.ToString(CultureInfo.InvariantCulture)]);
    }

    public static void WriteSecureInformation(TextWriter writer, IEnumerable<SecureInfoEntry> entries)
    {
        WriteRow(writer, ["Topic", "Category", "Note", "Date Modified"]);
        foreach (var item in entries)
            WriteRow(writer, [item.Topic, item.Category, item.Note, Date(item.DateModified)]);
    }

    private static string Date(DateTime value) => value.ToString("O", CultureInfo.InvariantCulture);
    private static void WriteRow(TextWriter writer, IEnumerable<string> values) =>
        writer.WriteLine(string.Join(",", values.Select(Quote)));
    private static string Quote(string value)
    {
        value ??= string.Empty;
        // Fields without special characters stay bare. Otherwise quotes are doubled and the field
        // is wrapped, so a"b,c is written as "a""b,c".
        if (value.IndexOfAny([',', '"', '\r', '\n']) < 0) return value;
        return "\"" + value.Replace("\"", "\"\"") + "\"";
    }
}
