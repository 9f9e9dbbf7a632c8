/*
 * Shows a login's fields for adding or editing it. ApplyTo copies the entered values into an
 * entry, and Generate fills the password field from the password generator.
 */
using BrariZa.Models;

namespace BrariZa.Dialogs;

public sealed class LoginDialog : FieldDialog
{
    /// <summary>
    /// These are the fixed browser choices. Index 0 is the fallback in the constructor and also the
    /// browser that MainForm gives a new login.
    /// </summary>
    public static readonly string[] Browsers = ["Default Browser", "Chrome", "Edge", "Firefox"];
    private readonly TextBox _displayName;
    private readonly ComboBox _category;
    private readonly TextBox _url;
    private readonly TextBox _username;
    private readonly TextBox _password;
    /// <summary>
    /// A DropDownList can only hold one of the Browsers, which is why ApplyTo can cast SelectedItem
    /// to a string.
    /// </summary>
    private readonly ComboBox _browser = new() { Width = 300, DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly TextBox _note;

    public LoginDialog(string title, LoginEntry login, string[] categories) : base(title)
    {
        _displayName = AddField("Display name:", new TextBox { Width = 300, Text = login.DisplayName });
        _category = AddField("Category:", CategoryBox(categories, login.Category));
        _url = AddField("URL:", new TextBox { Width = 300, Text = login.Url });
        _username = AddField("Username:", new TextBox { Width = 300, Text = login.Username });
        // The password box is built outside AddField so that it can share one row with the
        // Generate button.
        _password = new TextBox { Width = 200, UseSystemPasswordChar = true, Text = login.Password };
        var generate = new Button { Text = "Generate...", AutoSize = true };
        // The generated password replaces the field only when the generator closes with Use;
        // Cancel keeps the current text.
        generate.Click += (_, _) =>
        {
            using var generator = new PasswordGeneratorDialog();
            if (generator.ShowDialog(this) == DialogResult.OK) _password.Text = generator.Password;
        };
        var passwordRow = new FlowLayoutPanel { AutoSize = true, Margin = Padding.Empty };
        passwordRow.Controls.AddRange([_password, generate]);
        AddField("Password:", passwordRow);
        _browser.Items.AddRange(Browsers);
        // The stored browser is matched ignoring case, so "chrome" selects "Chrome". An unknown or
        // null name falls back to Browsers[0], so an item is always selected.
        _browser.SelectedItem = Browsers.FirstOrDefault(name =>
            string.Equals(name, login.PreferredBrowser, StringComparison.OrdinalIgnoreCase)) ?? Browsers[0];
        AddField("Preferred browser:", _browser);
        _note = AddField("Note:", NoteBox(login.Note));
    }

    public void ApplyTo(LoginEntry login)
    {
        // The display name, category and URL are trimmed. The username, password and note are kept
        // exactly as typed.
        login.DisplayName = _displayName.Text.Trim();
        login.Category = _category.Text.Trim();
        login.Url = _url.Text.Trim();
        login.Username = _username.Text;
        login.Password = _password.Text;
        login.PreferredBrowser = (string)_browser.SelectedItem!;
        login.Note = _note.Text;
    }
}
