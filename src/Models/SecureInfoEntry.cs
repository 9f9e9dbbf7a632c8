/*
 * One secure note: a topic, its category and the protected text.
 */
namespace BrariZa.Models;

public sealed class SecureInfoEntry
{
    public Guid Id { get; set; }
    public string Topic { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
    public DateTime DateModified { get; set; }
}
