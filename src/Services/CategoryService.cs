/*
 * Manages a vault's two category lists, one for logins and one for secure information, including
 * the reserved "<Unspecified>" default and the virtual "ALL" filter. Names merges the stored list
 * with the categories entries actually use. Add and Remove change the list in memory, save the
 * whole vault, then confirm the saved version with the optional conflict detector. If any step
 * throws, the list and every touched entry are put back before the exception is rethrown.
 */
using BrariZa.Models;

namespace BrariZa.Services;

public static class CategoryService
{
    public const string Unspecified = "<Unspecified>";
    public const string All = "ALL";

    /// <summary>
    /// Returns the live list held by the vault, so changing it changes the vault.
    /// </summary>
    public static List<string> Categories(Vault vault, CategoryDomain domain) => domain switch
    {
        CategoryDomain.Logins => vault.LoginCategories,
        CategoryDomain.SecureInformation => vault.SecureInfoCategories,
        _ => throw new ArgumentOutOfRangeException(nameof(domain))
    };

    /// <summary>
    /// Stored and in-use names are merged, blanks and reserved names dropped, duplicates collapsed
    /// ignoring case, and the rest sorted, with "&lt;Unspecified&gt;" always first. For example,
    /// stored ["Work"] plus entries using "work" and "Bank" gives ["&lt;Unspecified&gt;", "Bank",
    /// "Work"].
    /// </summary>
    public static string[] Names(Vault vault, CategoryDomain domain)
    {
        var usedNames = domain == CategoryDomain.Logins
            ? vault.Logins.Select(entry => entry.Category)
            : vault.SecureInfo.Select(entry => entry.Category);
        return
        [
            Unspecified,
            .. Categories(vault, domain).Concat(usedNames)
                .Where(name => !string.IsNullOrWhiteSpace(name) && !IsReserved(name))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
        ];
    }

    public static bool IsReserved(string name) =>
        string.Equals(name, Unspecified, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(name, All, StringComparison.OrdinalIgnoreCase);

    public static void Add(string path, Vault vault, string password,
        CategoryDomain domain, string name, VaultRevisionConflictDetector? conflictDetector = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        name = name.Trim();
        if (IsReserved(name))
            throw new ArgumentException("That category name is reserved.", nameof(name));
        // Checking Names rather than the stored list also rejects a name that appears only on
        // entries.
        if (Names(vault, domain).Contains(name, StringComparer.OrdinalIgnoreCase))
            throw new ArgumentException("That category already exists in this list.", nameof(name));

        var categories = Categories(vault, domain);
        // A snapshot of the list lets the catch block undo both EnsureDefault and the addition.
        string[] original = categories.ToArray();
        try
        {
            // The conflict check runs before anything changes, and AcceptCurrentVersion runs only
            // after the save succeeds.
            conflictDetector?.EnsureUnchanged();
            EnsureDefault(categories);
            categories.Add(name);
            VaultService.Save(path, vault, password);
            conflictDetector?.AcceptCurrentVersion();
        }
        catch
        {
            categories.Clear(); categories.AddRange(original);
            throw;
        }
    }

    public static void Remove(string path, Vault vault, string password,
        CategoryDomain domain, string name, VaultRevisionConflictDetector? conflictDetector = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name);
        if (IsReserved(name.Trim()))
            throw new ArgumentException("The default and virtual categories cannot be removed.", nameof(name));
        if (!Names(vault, domain).Contains(name, StringComparer.OrdinalIgnoreCase))
            throw new ArgumentException("The category no longer exists.", nameof(name));

        var categories = Categories(vault, domain);
        string[] original = categories.ToArray();
        // Each matching entry is captured with its old category and modification time, so a failed
        // save can restore them exactly.
        var loginAssignments = domain == CategoryDomain.Logins
            ? vault.Logins.Where(entry => string.Equals(entry.Category, name, StringComparison.OrdinalIgnoreCase))
                .Select(entry => (entry, entry.Category, entry.DateModified)).ToArray()
            : [];
        var secureAssignments = domain == CategoryDomain.SecureInformation
            ? vault.SecureInfo.Where(entry => string.Equals(entry.Category, name, StringComparison.OrdinalIgnoreCase))
                .Select(entry => (entry, entry.Category, entry.DateModified)).ToArray()
            : [];
        try
        {
            conflictDetector?.EnsureUnchanged();
            // Removal ignores case, so "work" also removes a stored "Work".
            categories.RemoveAll(value => string.Equals(value, name, StringComparison.OrdinalIgnoreCase));
            EnsureDefault(categories);
            // One timestamp is shared by all reassigned entries, so they all show the same
            // modification time.
            DateTime timestamp = DateTime.Now;
            foreach (var assignment in loginAssignments)
            {
                assignment.entry.Category = Unspecified;
                assignment.entry.DateModified = timestamp;
            }
            foreach (var assignment in secureAssignments)
            {
                assignment.entry.Category = Unspecified;
                assignment.entry.DateModified = timestamp;
            }
            VaultService.Save(path, vault, password);
            conflictDetector?.AcceptCurrentVersion();
        }
        catch
        {
            categories.Clear(); categories.AddRange(original);
            foreach (var assignment in loginAssignments)
            {
                assignment.entry.Category = assignment.Category;
                assignment.entry.DateModified = assignment.DateModified;
            }
            foreach (var assignment in secureAssignments)
            {
                assignment.entry.Category = assignment.Category;
                assignment.entry.DateModified = assignment.DateModified;
            }
            throw;
        }
    }

    /// <summary>
    /// Inserts the default at the front when it is missing, keeping it first in the stored list.
    /// </summary>
    private static void EnsureDefault(List<string> categories)
    {
        if (!categories.Contains(Unspecified, StringComparer.OrdinalIgnoreCase))
            categories.Insert(0, Unspecified);
    }
}
