/*
 * A modal dialog of labelled fields above OK and Cancel buttons, on which the other dialogs are
 * built. OK closes the dialog only when ValidationError finds nothing; otherwise the message is
 * shown and the dialog stays open.
 */
namespace BrariZa.Dialogs;

public class FieldDialog : Form
{
    private readonly TableLayoutPanel _fields = new()
    {
        AutoSize = true, ColumnCount = 2, Location = new Point(8, 8), AutoSizeMode = AutoSizeMode.GrowAndShrink
    };
    private readonly FlowLayoutPanel _buttons = new()
    {
        AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Anchor = AnchorStyles.Right
    };
    protected readonly Button OkButton = new() { Text = "OK", Width = 90 };
    protected readonly Button CloseButton = new() { Text = "Cancel", Width = 90, DialogResult = DialogResult.Cancel };

    public FieldDialog(string title)
    {
        Text = title;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = false;
        MaximizeBox = false;
        ShowInTaskbar = false;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        AcceptButton = OkButton;
        CancelButton = CloseButton;
        _buttons.Controls.Add(CloseButton);
        _buttons.Controls.Add(OkButton);
        Controls.Add(_fields);
        OkButton.Click += (_, _) =>
        {
            string? error = ValidationError();
            if (error is null) DialogResult = DialogResult.OK;
            else MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        };
    }

    /// <summary>
    /// Adds a row of a label and a control, or of the control alone across both columns when the
    /// label is null, and returns the control.
    /// </summary>
    protected T AddField<T>(string? label, T control) where T : Control
    {
        if (label is null)
        {
            _fields.Controls.Add(control);
            _fields.SetColumnSpan(control, 2);
        }
        else
        {
            _fields.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            _fields.Controls.Add(control);
        }
        return control;
    }

    /// <summary>
    /// An editable list of the given categories that shows the entry's current one.
    /// </summary>
    protected static ComboBox CategoryBox(string[] categories, string category)
    {
        var box = new ComboBox { Width = 300, DropDownStyle = ComboBoxStyle.DropDown };
        box.Items.AddRange(categories);
        box.Text = category;
        return box;
    }

    protected static TextBox NoteBox(string note) => new()
    {
        Width = 300, Height = 100, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical, Text = note
    };

    protected virtual string? ValidationError() => null;

    protected override void OnLoad(EventArgs e)
    {
        AddField(null, _buttons);
        base.OnLoad(e);
    }
}
