/*
 * The clipboard operations that ClipboardLifecycle needs, and the outcomes of its clearing.
 */
namespace BrariZa.Services;

public interface IClipboardAccess
{
    string? GetText();
    void SetText(string value);
    void Clear();
}

public enum ClipboardClearResult { NotDue, Cleared, Replaced, Unavailable }
