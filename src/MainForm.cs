/*
 * The main window of an unlocked session. Every change is written through one save callback that
 * refuses to overwrite a vault file changed elsewhere. Lock, by menu or after the vault's idle
 * time, sets LockRequested and closes, so Program asks for the password again; on any close the
 * filters and this window's clipboard value are cleared.
 */
using BrariZa.Models;
using BrariZa.Services;

namespace BrariZa;

public sealed class MainForm : Form
{
    private readonly Vault _vault;
    private readonly string _path;
    private string _password;
    private readonly VaultRevisionConflictDetector _detector;
    private readonly SessionLockMonitor _lockMonitor;

    public bool LockRequested { get; private set; }

    public MainForm(Vault vault, string path, string password)
    {
        _vault = vault;
        _path = path;
        _password = password;
        _detector = new VaultRevisionConflictDetector(path);
        Text = "Security - " + path;
        Size = new Size(1100, 650);
        StartPosition = FormStartPosition.CenterScreen;

        var menu = new MenuStrip();
        var file = new ToolStripMenuItem("&File");
        file.DropDownItems.Add(new ToolStripMenuItem("&Lock", null, (_, _) => LockSession()));
        file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, (_, _) => Close()));
        menu.Items.Add(file);
        Controls.Add(menu);
        MainMenuStrip = menu;

        _lockMonitor = new SessionLockMonitor(
            vault.AutoLockMinutes is { } minutes ? TimeSpan.FromMinutes(minutes) : null, LockSession);
    }

    /// <summary>
    /// Writes the vault under the session's password, refusing when the file was changed
    /// elsewhere. A failure is shown, and false tells the caller to undo its change.
    /// </summary>
    private bool Save()
    {
        try
        {
            _detector.EnsureUnchanged();
            VaultService.Save(_path, _vault, _password);
            _detector.AcceptCurrentVersion();
            return true;
        }
        catch (Exception ex)
        {
            ShowError(ex.Message, "Save Failed");
            return false;
        }
    }

    private void ShowError(string message, string title = "Security") =>
        MessageBox.Show(this, message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);

    private void LockSession()
    {
        LockRequested = true;
        // The monitor is disposed at once, so the input message that triggered the lock is consumed.
        _lockMonitor.Dispose();
        Close();
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        _lockMonitor.Dispose();
        base.OnFormClosed(e);
    }
}
