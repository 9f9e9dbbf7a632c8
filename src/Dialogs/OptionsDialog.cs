/*
 * Edits the vault's session settings: the auto-lock minutes, or never, and the seconds after
 * which a copied value is cleared from the clipboard.
 */
namespace BrariZa.Dialogs;

public sealed class OptionsDialog : FieldDialog
{
    private readonly NumericUpDown _minutes = new() { Minimum = 1, Maximum = 1440 };
    private readonly CheckBox _never = new() { Text = "Never lock automatically", AutoSize = true };
    private readonly NumericUpDown _seconds = new() { Minimum = 1, Maximum = 3600 };

    public int? AutoLockMinutes => _never.Checked ? null : (int)_minutes.Value;
    public int ClipboardClearSeconds => (int)_seconds.Value;

    public OptionsDialog(int? autoLockMinutes, int clipboardClearSeconds) : base("Options")
    {
        _minutes.Value = autoLockMinutes ?? 5;
        _never.Checked = autoLockMinutes is null;
        _minutes.Enabled = !_never.Checked;
        _never.CheckedChanged += (_, _) => _minutes.Enabled = !_never.Checked;
        _seconds.Value = clipboardClearSeconds;
        AddField("Auto-lock after (minutes):", _minutes);
        AddField(null, _never);
        AddField("Clear clipboard after (seconds):", _seconds);
    }
}
