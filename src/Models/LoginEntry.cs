/*
 * One stored login: the site, its credentials, the browser to open it with, and its usage record.
 */
namespace BrariZa.Models;

public sealed class LoginEntry
{
    public Guid Id { get; set; }
    public string DisplayName { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Url { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string PreferredBrowser { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
    public DateTime DateCreated { get; set; }
    public DateTime DateModified { get; set; }
    public DateTime? LastUsed { get; set; }
    public int UseCount { get; set; }
}
