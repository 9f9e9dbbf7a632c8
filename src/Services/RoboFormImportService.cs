/*
 * Imports logins from a CSV export in two steps. Preview parses the text, maps header names to
 * column positions, and turns each usable row into a candidate, reporting rows that lack both a
 * name and a URL. Commit turns the candidates into login entries, adds them and any new categories
 * to the vault, and calls the supplied save. If save returns false, it undoes both additions.
 */
using System.IO;
using BrariZa.Models;

namespace BrariZa.Services;

public sealed record RoboFormImportCandidate(
    string DisplayName,
    string Url,
    string Username,
    string Password,
    string Note,
    string Category);

public sealed class RoboFormImportPreview
{
    public IReadOnlyList<RoboFormImportCandidate> Candidates { get; init; } = Array.Empty<RoboFormImportCandidate>();
    public IReadOnlyList<int> SkippedRows { get; init; } = Array.Empty<int>();
}

public static class RoboFormImportService
{
    public static RoboFormImportPreview PreviewFile(string path) =>
        Preview(File.ReadAllText(path));

    public static RoboFormImportPreview Preview(string csv)
    {
        ArgumentNullException.ThrowIfNull(csv);
        var rows = ParseCsv(csv);
        if (rows.Count == 0)
            throw new InvalidDataException("The CSV file is empty.");

        // Header names are trimmed and compared ignoring case. Blank headers are dropped, and when
        // a name repeats, its first column wins.
        var columns = rows[0]
            .Select((name, index) => (Name: name.Trim(), Index: index))
            .Where(column => column.Name.Length > 0)
            .GroupBy(column => column.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First().Index, StringComparer.OrdinalIgnoreCase);

        if (!columns.ContainsKey("Name") && !columns.ContainsKey("Url"))
            throw new InvalidDataException("The CSV file must include a Name or Url column.");

        var candidates = new List<RoboFormImportCandidate>();
        var skipped = new List<int>();
        for (var index = 1; index < rows.Count; ++index)
        {
            var row = rows[index];
            // Fully blank rows, such as an empty line, are dropped without being reported as
            // skipped.
            if (row.All(string.IsNullOrWhiteSpace)) continue;

            var name = Value(row, columns, "Name").Trim();
            var url = Value(row, columns, "Url").Trim();
            if (name.Length == 0 && url.Length == 0)
            {
                // Reported numbers count the header as record 1, so rows[1] is reported as 2. A
                // quoted field that contains a line break makes this number differ from the file's
                // line number.
                skipped.Add(index + 1);
                continue;
            }

            // A row with only a URL uses the URL as its display name. The password comes from Pwd,
            // or from Password when Pwd is empty, and the password and note are kept untrimmed.
            candidates.Add(new RoboFormImportCandidate(
                DisplayName: name.Length == 0 ? url : name,
                Url: url,
                Username: Value(row, columns, "Login").Trim(),
                Password: ValueAny(row, columns, "Pwd", "Password"),
                Note: Value(row, columns, "Note"),
                Category: NormalizeCategory(Value(row, columns, "Folder"))));
        }

        return new RoboFormImportPreview { Candidates = candidates, SkippedRows = skipped };
    }

    public static int Commit(Vault vault, RoboFormImportPreview preview, Func<bool> save)
    {
        ArgumentNullException.ThrowIfNull(vault);
        ArgumentNullException.ThrowIfNull(preview);
        ArgumentNullException.ThrowIfNull(save);

        // All entries from one import share a single creation and modification time.
        var importedAt = DateTime.Now;
        var entries = preview.Candidates
            .Select(candidate => new LoginEntry
            {
                DisplayName = candidate.DisplayName,
                Url = candidate.Url,
                Username = candidate.Username,
                Password = candidate.Password,
                Note = candidate.Note,
                Category = ResolveCategory(vault, candidate.Category),
                PreferredBrowser = "Default Browser",
                DateCreated = importedAt,
                DateModified = importedAt,
                LastUsed = null,
                UseCount = 0
            })
            .ToList();

        // An empty preview returns before save is called, so nothing is written.
        if (entries.Count == 0) return 0;
        // The category list is copied before any change so that a failed save can restore it
        // exactly.
        var categories = vault.LoginCategories.ToArray();
        vault.Logins.AddRange(entries);
        // New categories are those that are not reserved and not already present, ignoring case,
        // so Work and work add only one category, and each entry then takes the list's spelling.
        var createdCategories = entries.Select(entry => entry.Category)
            .Where(category => !CategoryService.IsReserved(category)
                && !vault.LoginCategories.Contains(category, StringComparer.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase);
        foreach (var category in createdCategories) vault.LoginCategories.Add(category);
        foreach (var entry in entries) entry.Category = ResolveCategory(vault, entry.Category);

        if (save()) return entries.Count;

        // Rollback removes the added entries and replaces the category list with the snapshot.
        foreach (var entry in entries) vault.Logins.Remove(entry);
        vault.LoginCategories.Clear();
        vault.LoginCategories.AddRange(categories);
        return 0;
    }

    /// <summary>
    /// Reserved names map to &lt;Unspecified&gt;. A name that matches an existing category except
    /// for case reuses the existing spelling, so work becomes Work when Work exists.
    /// </summary>
    private static string ResolveCategory(Vault vault, string category)
    {
        if (CategoryService.IsReserved(category)) return "<Unspecified>";
        var existing = CategoryService.Names(vault, CategoryDomain.Logins)
            .FirstOrDefault(name => string.Equals(name, category, StringComparison.OrdinalIgnoreCase));
        return existing ?? category;
    }

    private static string NormalizeCategory(string value)
    {
        var trimmed = value.Trim();
        return trimmed.Length == 0 || CategoryService.IsReserved(trimmed)
            ? "<Unspecified>"
            : trimmed;
    }

    /// <summary>
    /// A missing column, or a row shorter than the header, yields an empty string.
    /// </summary>
    private static string Value(IReadOnlyList<string> row, Dictionary<string, int> columns, string name) =>
        columns.TryGetValue(name, out var index) && index < row.Count ? row[index] : string.Empty;

    private static string ValueAny(IReadOnlyList<string> row, Dictionary<string, int> columns, params string[] names) =>
        names.Select(name => Value(row, columns, name)).FirstOrDefault(value => value.Length > 0) ?? string.Empty;

    /// <summary>
    /// A quote opens only at the start of a field. Inside quotes, commas and line breaks are kept
    /// and a doubled quote becomes one quote, so a,"b""c",d gives the fields a, b"c and d.
    /// </summary>
    private static List<string[]> ParseCsv(string csv)
    {
        var rows = new List<string[]>();
        var fields = new List<string>();
        var field = new System.Text.StringBuilder();
        var quoted = false;
        for (var index = 0; index < csv.Length; ++index)
        {
            var character = csv[index];
            if (quoted)
            {
                if (character == '"' && index + 1 < csv.Length && csv[index + 1] == '"')
                {
                    field.Append('"');
                    ++index;
                }
                else if (character == '"') quoted = false;
                else field.Append(character);
            }
            else if (character == '"' && field.Length == 0)
                quoted = true;
            else if (character == ',')
            {
                fields.Add(field.ToString());
                field.Clear();
            }
            else if (character == '\r' || character == '\n')
            {
                // CRLF counts as one row break, and a lone CR or LF also ends a row.
                if (character == '\r' && index + 1 < csv.Length && csv[index + 1] == '\n') ++index;
                fields.Add(field.ToString());
                field.Clear();
                rows.Add(fields.ToArray());
                fields.Clear();
            }
            else field.Append(character);
        }
        if (quoted) throw new InvalidDataException("The CSV file contains an unterminated quoted value.");
        // The last row is added only if something is pending, so a trailing line break adds no
        // empty row.
        if (field.Length > 0 || fields.Count > 0)
        {
            fields.Add(field.ToString());
            rows.Add(fields.ToArray());
        }
        return rows;
    }
}
