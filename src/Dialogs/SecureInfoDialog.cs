/*
 * Shows a secure note's topic, category and text for adding or editing it. ApplyTo copies the
 * entered values into an entry or a draft.
 */
using BrariZa.Models;

namespace BrariZa.Dialogs;

public sealed class SecureInfoDialog : FieldDialog
{
    private readonly TextBox _topic;
    private readonly ComboBox _category;
    private readonly TextBox _note;

    public SecureInfoDialog(string title, SecureInfoEntry entry, string[] categories) : base(title)
    {
        _topic = AddField("Topic:", new TextBox { Width = 300, Text = entry.Topic });
        _category = AddField("Category:", CategoryBox(categories, entry.Category));
        _note = AddField("Note:", NoteBox(entry.Note));
        _note.Height = 200;
    }

    public void ApplyTo(SecureInfoEntry entry)
    {
        entry.Topic = _topic.Text.Trim();
        entry.Category = _category.Text.Trim();
        entry.Note = _note.Text;
    }
}
