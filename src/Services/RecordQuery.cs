/*
 * Filters and sorts login and secure-note lists for display. An entry passes when its category
 * matches, or the category is ALL, and at least one searchable field contains the text, ignoring
 * case. A numeric sort code then picks the order, and the result is copied into a new list.
 */
using BrariZa.Models;

namespace BrariZa.Services;

public static class RecordQuery
{
    private static bool CategoryMatches(string value, string category) =>
        string.Equals(category, "ALL", StringComparison.OrdinalIgnoreCase)
        || string.Equals(value, category, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A null field never matches. An empty text matches any non-null field, so an empty search
    /// keeps every entry with at least one such field.
    /// </summary>
    private static bool Matches(string? value, string text) =>
        value?.Contains(text, StringComparison.OrdinalIgnoreCase) == true;

    public static List<LoginEntry> Logins(
        IEnumerable<LoginEntry> entries,
        string category,
        string text,
        int sort)
    {
        var filtered = entries.Where(entry =>
            CategoryMatches(entry.Category, category)
            && (Matches(entry.DisplayName, text)
                || Matches(entry.Url, text)
                || Matches(entry.Username, text)));

        // Codes 1 to 4 order by last used, name, newest created and oldest created. Any other
        // value, including 0, orders by use count, highest first.
        var ordered = sort switch
        {
            1 => filtered.OrderByDescending(entry => entry.LastUsed),
            2 => filtered.OrderBy(entry => entry.DisplayName, StringComparer.OrdinalIgnoreCase),
            3 => filtered.OrderByDescending(entry => entry.DateCreated),
            4 => filtered.OrderBy(entry => entry.DateCreated),
            _ => filtered.OrderByDescending(entry => entry.UseCount)
        };

        return ordered.ToList();
    }

    public static List<SecureInfoEntry> SecureInfo(
        IEnumerable<SecureInfoEntry> entries,
        string category,
        string text,
        int sort)
    {
        var filtered = entries.Where(entry =>
            CategoryMatches(entry.Category, category)
            && (Matches(entry.Topic, text) || Matches(entry.Note, text)));

        // For secure notes, code 1 sorts by category, codes 2 and 3 sort by modified date
        // descending and ascending, and any other value sorts by topic.
        var ordered = sort switch
        {
            1 => filtered.OrderBy(entry => entry.Category, StringComparer.OrdinalIgnoreCase),
            2 => filtered.OrderByDescending(entry => entry.DateModified),
            3 => filtered.OrderBy(entry => entry.DateModified),
            _ => filtered.OrderBy(entry => entry.Topic, StringComparer.OrdinalIgnoreCase)
        };

        return ordered.ToList();
    }
}
