/*
 * Asks for the master password: once to unlock an existing vault, or twice to create a new one,
 * where it must have at least 6 characters and both entries must be equal.
 */
namespace BrariZa.Dialogs;

public sealed class MasterPasswordDialog : FieldDialog
{
    private readonly TextBox _password;
    private readonly TextBox? _confirm;

    public string Password => _password.Text;

    public MasterPasswordDialog(bool createNew) : base(createNew ? "Create Master Password" : "Unlock Vault")
    {
        StartPosition = FormStartPosition.CenterScreen;
        _password = AddField("Master password:", new TextBox { Width = 240, UseSystemPasswordChar = true });
        if (createNew)
            _confirm = AddField("Confirm password:", new TextBox { Width = 240, UseSystemPasswordChar = true });
    }

    protected override string? ValidationError()
    {
        if (Password.Length == 0) return "Enter the master password.";
        if (_confirm is null) return null;
        if (Password.Length < 6) return "The master password must contain at least 6 characters.";
        return Password == _confirm.Text ? null : "The two passwords do not match.";
    }
}
