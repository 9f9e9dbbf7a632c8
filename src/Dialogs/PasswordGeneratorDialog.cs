/*
 * Generates a password from a length and a choice of the four character sets. Use returns the
 * shown password; the generator's refusals are shown as messages.
 */
using BrariZa.Services;

namespace BrariZa.Dialogs;

public sealed class PasswordGeneratorDialog : FieldDialog
{
    /// <summary>
    /// The length can be set from 1 to 1000 and starts at the generator's default length.
    /// </summary>
    private readonly NumericUpDown _length = new()
    {
        Minimum = 1, Maximum = 1000, Value = PasswordGeneratorOptions.DefaultLength
    };
    private readonly CheckBox _uppercase = new() { Text = "Uppercase letters (A-Z)", Checked = true, AutoSize = true };
    private readonly CheckBox _lowercase = new() { Text = "Lowercase letters (a-z)", Checked = true, AutoSize = true };
    private readonly CheckBox _digits = new() { Text = "Digits (0-9)", Checked = true, AutoSize = true };
    private readonly CheckBox _symbols = new() { Text = "Symbols (!@#...)", Checked = true, AutoSize = true };
    private readonly TextBox _result = new() { Width = 300, ReadOnly = true };

    public string Password => _result.Text;

    public PasswordGeneratorDialog() : base("Generate Password")
    {
        OkButton.Text = "Use";
        AddField("Length:", _length);
        AddField(null, _uppercase);
        AddField(null, _lowercase);
        AddField(null, _digits);
        AddField(null, _symbols);
        // AddField returns the button it was given, so the Click handler is attached in the same
        // statement.
        AddField(null, new Button { Text = "Generate", AutoSize = true }).Click += (_, _) => Generate();
        AddField("Password:", _result);
        // Generating here fills the field when the dialog opens, so Use returns a password even if
        // Generate is never pressed.
        Generate();
    }

    /// <summary>
    /// The options are built from the controls on every call. An ArgumentException from the
    /// generator is shown as a warning and leaves the previous password in the field; other
    /// exceptions are not caught here.
    /// </summary>
    private void Generate()
    {
        try
        {
            _result.Text = PasswordGenerator.Generate(new PasswordGeneratorOptions
            {
                Length = (int)_length.Value,
                IncludeUppercase = _uppercase.Checked,
                IncludeLowercase = _lowercase.Checked,
                IncludeDigits = _digits.Checked,
                IncludeSymbols = _symbols.Checked
            });
        }
        catch (ArgumentException ex)
        {
            MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
