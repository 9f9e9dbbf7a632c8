/*
 * Asks for the current master password and the new one twice. A new password that differs from
 * its confirmation is refused here; MasterPasswordService checks the rest.
 */
namespace BrariZa.Dialogs;

public sealed class ChangeMasterPasswordDialog : FieldDialog
{
    private readonly TextBox _current;
    private readonly TextBox _new;
    private readonly TextBox _confirm;

    public string CurrentPassword => _current.Text;
    public string NewPassword => _new.Text;

    public ChangeMasterPasswordDialog() : base("Change Master Password")
    {
        _current = AddField("Current password:", new TextBox { Width = 240, UseSystemPasswordChar = true });
        _new = AddField("New password:", new TextBox { Width = 240, UseSystemPasswordChar = true });
        _confirm = AddField("Confirm new password:", new TextBox { Width = 240, UseSystemPasswordChar = true });
    }

    protected override string? ValidationError() =>
        NewPassword == _confirm.Text ? null : "The new password and its confirmation do not match.";
}
