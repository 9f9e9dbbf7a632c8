/*
 * Copies values to the clipboard and clears them after a set delay, but only while the clipboard
 * still holds the same text. Text placed there by anything else is left alone. Callers poll
 * TryClearExpired, and every clipboard failure becomes a return value instead of an exception.
 */
namespace BrariZa.Services;

public sealed class ClipboardLifecycle(IClipboardAccess clipboard, TimeProvider? clock = null)
{
    private readonly IClipboardAccess _clipboard = clipboard ?? throw new ArgumentNullException(nameof(clipboard));
    private readonly TimeProvider _clock = clock ?? TimeProvider.System;
    /// <summary>
    /// The last value copied. Null means there is nothing this instance still needs to clear.
    /// </summary>
    private string? _ownedValue;
    private DateTimeOffset _expiresAt;
    public TimeSpan ClearAfter { get; private set; } = TimeSpan.FromSeconds(30);
    public void Configure(TimeSpan clearAfter)
    {
        if (clearAfter <= TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(clearAfter));
        ClearAfter = clearAfter;
    }

    public bool TryCopy(string value)
    {
        try
        {
            _clipboard.SetText(value);
            _ownedValue = value;
            // Each new copy restarts the window. With the default 30 seconds, a second copy made
            // 10 seconds after the first moves the deadline 10 seconds later.
            _expiresAt = _clock.GetUtcNow() + ClearAfter;
            return true;
        }
        catch { return false; }
    }

    public ClipboardClearResult TryClearExpired() =>
        _ownedValue is not null && _clock.GetUtcNow() >= _expiresAt
            ? TryClearOwnedValue()
            : ClipboardClearResult.NotDue;

    public ClipboardClearResult TryClearOwnedValue()
    {
        if (_ownedValue is null) return ClipboardClearResult.NotDue;
        try
        {
            if (!string.Equals(_clipboard.GetText(), _ownedValue, StringComparison.Ordinal))
            {
                _ownedValue = null;
                return ClipboardClearResult.Replaced;
            }
            _clipboard.Clear();
            _ownedValue = null;
            return ClipboardClearResult.Cleared;
        }
        catch { return ClipboardClearResult.Unavailable; }
    }
}

public sealed class WindowsClipboardAccess : IClipboardAccess
{
    public string? GetText() => Clipboard.ContainsText() ? Clipboard.GetText() : null;
    public void SetText(string value) => Clipboard.SetText(value);
    public void Clear() => Clipboard.Clear();
}
