/*
 * Lists one domain's categories and adds or removes them through CategoryService, which saves the
 * vault under the session's password and conflict check. Refusals and failed saves are shown as
 * messages, and the list follows every change.
 */
using BrariZa.Models;
using BrariZa.Services;

namespace BrariZa.Dialogs;

public sealed class CategoryDialog : FieldDialog
{
    private readonly ListBox _list = new() { Width = 300, Height = 160 };
    private readonly TextBox _name = new() { Width = 300 };
    private readonly Vault _vault;
    private readonly CategoryDomain _domain;

    public CategoryDialog(string title, string path, Vault vault, string password, CategoryDomain domain,
        VaultRevisionConflictDetector detector) : base(title)
    {
        _vault = vault;
        _domain = domain;
        // The dialog has one exit: OK is relabelled Close and also answers Escape, because each
        // add or remove is saved as it happens and there is nothing left to cancel.
        OkButton.Text = "Close";
        CloseButton.Visible = false;
        CancelButton = OkButton;
        AddField("Categories:", _list);
        AddField("Name:", _name);
        var add = new Button { Text = "Add", AutoSize = true };
        var remove = new Button { Text = "Remove", AutoSize = true };
        var buttons = new FlowLayoutPanel { AutoSize = true };
        buttons.Controls.AddRange([add, remove]);
        AddField(null, buttons);
        // Enter adds, so typing a name and pressing Enter creates it.
        AcceptButton = add;
        // Picking a row only copies its name into the box; Add and Remove both act on the box's
        // text, not on the selection.
        _list.SelectedIndexChanged += (_, _) => { if (_list.SelectedItem is string name) _name.Text = name; };
        add.Click += (_, _) => Change(() => CategoryService.Add(path, vault, password, domain, _name.Text, detector));
        remove.Click += (_, _) => Change(() => CategoryService.Remove(path, vault, password, domain, _name.Text, detector));
        ShowNames();
    }

    /// <summary>
    /// The name box is cleared only when the change succeeds, so a refused name stays for
    /// correcting. Any exception is shown as a warning, and the list is reloaded in both cases.
    /// </summary>
    private void Change(Action change)
    {
        try
        {
            change();
            _name.Clear();
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
        ShowNames();
    }

    private void ShowNames()
    {
        _list.Items.Clear();
        _list.Items.AddRange(CategoryService.Names(_vault, _domain));
    }
}
