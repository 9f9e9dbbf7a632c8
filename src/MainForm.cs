/*
 * The main window of an unlocked session. Every change is written through one save callback that
 * refuses to overwrite a vault file changed elsewhere. Lock, by menu or after the vault's idle
 * time, sets LockRequested and closes, so Program asks for the password again; on any close the
 * filters and this window's clipboard value are cleared.
 */
using BrariZa.Dialogs;
using BrariZa.Models;
using BrariZa.Services;
using BrariZa.Storage;

namespace BrariZa;

public sealed class MainForm : Form
{
    // The sort labels follow RecordQuery's sort codes, so a label's index is its code.
    private static readonly string[] LoginSorts = ["Use count", "Last used", "Name", "Newest created", "Oldest created"];
    /// <summary>
    /// The secure information sorts follow the same rule: a label's index is its sort code.
    /// </summary>
    private static readonly string[] SecureInfoSorts = ["Topic", "Category", "Newest modified", "Oldest modified"];
    private readonly Vault _vault;
    private readonly string _path;
    /// <summary>
    /// The session password is not readonly: ChangeMasterPassword replaces it after a successful
    /// change, so later saves and category dialogs use the new password.
    /// </summary>
    private string _password;
    /// <summary>
    /// This one detector is shared with the category dialog and the master password change, so
    /// every write checks against and then accepts the same known file version.
    /// </summary>
    private readonly VaultRevisionConflictDetector _detector;
    private readonly SessionLockMonitor _lockMonitor;
    private readonly BrowserLauncher _launcher = new();
    /// <summary>
    /// Tracks the value this window put on the clipboard and when that value expires; the
    /// one-second timer below polls it.
    /// </summary>
    private readonly ClipboardLifecycle _clipboard = new(new WindowsClipboardAccess());
    private readonly System.Windows.Forms.Timer _clipboardTimer = new() { Interval = 1000 };
    private readonly RecordFilters _loginFilters;
    /// <summary>
    /// Columns bind by property name. Only the columns flagged true can be edited in the grid, and
    /// those edits are saved through SaveCellEdits.
    /// </summary>
    private readonly DataGridView _loginGrid = CreateGrid(
        ("DisplayName", "Display Name", true), ("Category", "Category", true), ("Url", "URL", true),
        ("Username", "Username", true), ("PreferredBrowser", "Browser", false), ("Note", "Note", true),
        ("DateCreated", "Created", false), ("DateModified", "Modified", false), ("LastUsed", "Last Used", false),
        ("UseCount", "Use Count", false));
    private readonly RecordFilters _secureFilters;
    private readonly DataGridView _secureGrid = CreateGrid(
        ("Topic", "Topic", true), ("Category", "Category", true), ("Note", "Note", true),
        ("DateModified", "Modified", false));

    /// <summary>
    /// Tells a lock apart from an ordinary close; only LockSession sets it.
    /// </summary>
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

        // Each filter bar is given its own tab's refresh method to call back.
        _loginFilters = new RecordFilters(LoginSorts, RefreshLogins);
        _secureFilters = new RecordFilters(SecureInfoSorts, RefreshSecureInfo);
        var tabs = new TabControl { Dock = DockStyle.Fill };
        // The Edit button and a double-click or Enter on the grid all run EditLogin. Both copy
        // buttons share CopyFromLogin and pass a selector for the field they copy.
        tabs.TabPages.Add(CreateTab("Logins", _loginFilters, _loginGrid, EditLogin,
            ("Add", AddLogin), ("Edit", EditLogin), ("Delete", DeleteLogin), ("Launch", LaunchLogin),
            ("Copy Username", () => CopyFromLogin(login => login.Username)),
            ("Copy Password", () => CopyFromLogin(login => login.Password)),
            ("Categories...", () => ManageCategories("Login Categories", CategoryDomain.Logins))));
        tabs.TabPages.Add(CreateTab("Secure Information", _secureFilters, _secureGrid, EditSecureInfo,
            ("Add", AddSecureInfo), ("Edit", EditSecureInfo), ("Delete", DeleteSecureInfo),
            ("Categories...", () => ManageCategories("Secure Information Categories", CategoryDomain.SecureInformation))));
        Controls.Add(tabs);
        // Cell edits are wired after both grids exist, each with its entry type's copy and
        // grid-save functions.
        SaveCellEdits<LoginEntry>(_loginGrid, LoginPersistence.CloneLogin, LoginPersistence.SaveGridEdit);
        SaveCellEdits<SecureInfoEntry>(_secureGrid, SecureInfoPersistence.Clone, SecureInfoPersistence.SaveGridEdit);

        var menu = new MenuStrip();
        var file = new ToolStripMenuItem("&File");
        file.DropDownItems.Add(new ToolStripMenuItem("&Import RoboForm CSV...", null, (_, _) => ImportRoboForm()));
        file.DropDownItems.Add(new ToolStripMenuItem("&Export Logins CSV...", null,
            (_, _) => ExportCsv(CsvExportType.Logins, "logins.csv")));
        file.DropDownItems.Add(new ToolStripMenuItem("Export &Secure Information CSV...", null,
            (_, _) => ExportCsv(CsvExportType.SecureInformation, "secure-information.csv")));
        file.DropDownItems.Add(new ToolStripMenuItem("&Back Up Vault", null, (_, _) => BackUpVault()));
        file.DropDownItems.Add(new ToolStripMenuItem("&Change Master Password...", null, (_, _) => ChangeMasterPassword()));
        file.DropDownItems.Add(new ToolStripMenuItem("&Options...", null, (_, _) => ShowOptions()));
        file.DropDownItems.Add(new ToolStripSeparator());
        file.DropDownItems.Add(new ToolStripMenuItem("&Lock", null, (_, _) => LockSession()));
        file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, (_, _) => Close()));
        menu.Items.Add(file);
        var help = new ToolStripMenuItem("&Help");
        help.DropDownItems.Add(new ToolStripMenuItem("&User Guide", null, (_, _) => OpenUserGuide()));
        menu.Items.Add(help);
        Controls.Add(menu);
        MainMenuStrip = menu;

        // Clipboard expiry starts from the vault's stored seconds and is configured again when
        // Options saves a new value.
        _clipboard.Configure(TimeSpan.FromSeconds(vault.ClipboardClearSeconds));
        _clipboardTimer.Tick += (_, _) =>
        {
            // The timer waits while a failure is shown, so only one message is open at a time.
            _clipboardTimer.Stop();
            ShowIfUnavailable(_clipboard.TryClearExpired());
            // The timer restarts only while the window is visible, so the polling stops once the
            // window is hidden or closed.
            if (Visible) _clipboardTimer.Start();
        };
        _clipboardTimer.Start();
        _lockMonitor = new SessionLockMonitor(AutoLockTimeout, LockSession);
        // Fills both category filters and both grids before the window is first shown.
        RefreshAll();
    }

    /// <summary>
    /// This is null when the vault has auto-lock turned off; otherwise, for example, 5 stored
    /// minutes become a five-minute span.
    /// </summary>
    private TimeSpan? AutoLockTimeout =>
        _vault.AutoLockMinutes is { } minutes ? TimeSpan.FromMinutes(minutes) : null;

    /// <summary>
    /// Columns are declared rather than generated, so only the listed properties appear, in the
    /// listed order. A column is read-only unless it is flagged editable.
    /// </summary>
    private static DataGridView CreateGrid(params (string Property, string Header, bool Editable)[] columns)
    {
        var grid = new DataGridView
        {
            Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false,
            AllowUserToDeleteRows = false, MultiSelect = false, RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
        };
        foreach (var (property, header, editable) in columns)
            grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = property, HeaderText = header, ReadOnly = !editable
            });
        return grid;
    }

    /// <summary>
    /// Lays out a tab of the filter bar, a row of buttons and the grid. A double-click or Enter on
    /// the grid runs the edit action.
    /// </summary>
    private static TabPage CreateTab(string title, RecordFilters filters, DataGridView grid, Action edit,
        params (string Text, Action Click)[] actions)
    {
        var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
        foreach (var (text, click) in actions)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (_, _) => click();
            buttons.Controls.Add(button);
        }
        grid.CellDoubleClick += (_, e) =>
        {
            // A double-click on the header row reports row index -1 and is ignored.
            if (e.RowIndex < 0) return;
            // A double-click can also start a cell edit, which is dropped so that it does not
            // write its old value over the dialog's.
            grid.CancelEdit();
            edit();
        };
        grid.KeyDown += (_, e) =>
        {
            if (e.KeyCode != Keys.Enter) return;
            // Marking the key handled stops the grid from also acting on Enter, such as moving
            // down a row, as the edit dialog opens.
            e.Handled = true;
            edit();
        };
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3 };
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        // The grid takes all the height left over after the filter bar and the button row.
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.Controls.Add(filters, 0, 0);
        layout.Controls.Add(buttons, 0, 1);
        layout.Controls.Add(grid, 0, 2);
        var page = new TabPage(title);
        page.Controls.Add(layout);
        return page;
    }

    /// <summary>
    /// Saves a grid cell edit through the given SaveGridEdit, with a copy of the entry taken when
    /// the edit began, so a failed save restores it.
    /// </summary>
    private void SaveCellEdits<T>(DataGridView grid, Func<T, T> clone, Func<T, T, Func<bool>, bool> saveGridEdit)
        where T : class
    {
        // This copy is shared by the grid's three handlers. It is set when an edit begins, used
        // and cleared by the first value change, and cleared at edit end, so an edit that changed
        // nothing leaves no stale copy behind.
        T? original = null;
        grid.CellBeginEdit += (_, e) => original = clone((T)grid.Rows[e.RowIndex].DataBoundItem);
        grid.CellValueChanged += (_, e) =>
        {
            // A value change that is not part of a user's cell edit finds no copy and saves
            // nothing.
            if (original is null) return;
            // Save is passed in without being called, so SaveGridEdit decides when to write. Its
            // result is not used here.
            saveGridEdit((T)grid.Rows[e.RowIndex].DataBoundItem, original, Save);
            original = null;
            // The grid cannot be rebound while it is still ending the edit.
            BeginInvoke(new Action(RefreshAll));
        };
        grid.CellEndEdit += (_, _) => original = null;
    }

    /// <summary>
    /// Returns the entry bound to the current row, or null when there is none; edit, delete, launch
    /// and copy all return early on null.
    /// </summary>
    private LoginEntry? SelectedLogin => _loginGrid.CurrentRow?.DataBoundItem as LoginEntry;
    private SecureInfoEntry? SelectedSecureInfo => _secureGrid.CurrentRow?.DataBoundItem as SecureInfoEntry;

    /// <summary>
    /// Rebinds the grid to a fresh query of the vault's logins, using the filter bar's category,
    /// search text and sort.
    /// </summary>
    private void RefreshLogins() =>
        _loginGrid.DataSource = RecordQuery.Logins(
            _vault.Logins, _loginFilters.Category, _loginFilters.Search, _loginFilters.Sort);

    private void RefreshSecureInfo() =>
        _secureGrid.DataSource = RecordQuery.SecureInfo(
            _vault.SecureInfo, _secureFilters.Category, _secureFilters.Search, _secureFilters.Sort);

    /// <summary>
    /// Follows any change to the vault: the category filters take the current names, then the
    /// grids are queried again.
    /// </summary>
    private void RefreshAll()
    {
        _loginFilters.UpdateCategories(CategoryService.Names(_vault, CategoryDomain.Logins));
        _secureFilters.UpdateCategories(CategoryService.Names(_vault, CategoryDomain.SecureInformation));
        RefreshLogins();
        RefreshSecureInfo();
    }

    private void AddLogin()
    {
        // A new login starts with a fresh Id, the unspecified category and the first browser, and
        // the dialog shows those values.
        var login = new LoginEntry
        {
            Id = Guid.NewGuid(), Category = CategoryService.Unspecified, PreferredBrowser = LoginDialog.Browsers[0]
        };
        using var dialog = new LoginDialog("Add Login", login, CategoryService.Names(_vault, CategoryDomain.Logins));
        // Cancelling leaves nothing behind, because the entry has not yet been handed to the
        // vault.
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        dialog.ApplyTo(login);
        // A new login gets a single timestamp for both its created and modified dates.
        login.DateCreated = login.DateModified = DateTime.Now;
        LoginPersistence.Add(_vault, login, Save);
        RefreshAll();
    }

    private void EditLogin()
    {
        if (SelectedLogin is not { } login) return;
        using var dialog = new LoginDialog("Edit Login", login, CategoryService.Names(_vault, CategoryDomain.Logins));
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // The copy is taken after OK but before ApplyTo changes the entry in place, so SaveEdit
        // receives the pre-edit values alongside the changed entry.
        var original = LoginPersistence.CloneLogin(login);
        dialog.ApplyTo(login);
        login.DateModified = DateTime.Now;
        LoginPersistence.SaveEdit(login, original, Save);
        RefreshAll();
    }

    private void DeleteLogin()
    {
        if (SelectedLogin is not { } login || !Confirm($"Delete the login \"{login.DisplayName}\"?")) return;
        LoginPersistence.Delete(_vault, login, Save);
        RefreshAll();
    }

    private void AddSecureInfo()
    {
        var entry = new SecureInfoEntry { Id = Guid.NewGuid(), Category = CategoryService.Unspecified };
        using var dialog = new SecureInfoDialog("Add Secure Information", entry,
            CategoryService.Names(_vault, CategoryDomain.SecureInformation));
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        dialog.ApplyTo(entry);
        // Secure information keeps only a modified time, so that time is also set when the entry
        // is created.
        entry.DateModified = DateTime.Now;
        SecureInfoPersistence.Add(_vault, entry, Save);
        RefreshAll();
    }

    private void EditSecureInfo()
    {
        if (SelectedSecureInfo is not { } entry) return;
        using var dialog = new SecureInfoDialog("Edit Secure Information", entry,
            CategoryService.Names(_vault, CategoryDomain.SecureInformation));
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // Unlike logins, the dialog's values go into a blank draft. The entry shown in the grid is
        // not changed here; Edit receives it together with the draft.
        var draft = new SecureInfoEntry();
        dialog.ApplyTo(draft);
        SecureInfoPersistence.Edit(entry, draft, Save);
        RefreshAll();
    }

    private void DeleteSecureInfo()
    {
        if (SelectedSecureInfo is not { } entry || !Confirm($"Delete the secure information \"{entry.Topic}\"?")) return;
        SecureInfoPersistence.Delete(_vault, entry, Save);
        RefreshAll();
    }

    private void ManageCategories(string title, CategoryDomain domain)
    {
        // The category dialog saves its own changes using the current password and the shared
        // detector. RefreshAll runs once the dialog closes, whatever happened inside it.
        using (var dialog = new CategoryDialog(title, _path, _vault, _password, domain, _detector))
            dialog.ShowDialog(this);
        RefreshAll();
    }

    private void ImportRoboForm()
    {
        using var open = new OpenFileDialog
        {
            Title = "Import RoboForm CSV", Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*"
        };
        if (open.ShowDialog(this) != DialogResult.OK) return;
        RoboFormImportPreview preview;
        try
        {
            preview = RoboFormImportService.PreviewFile(open.FileName);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message, "Import Failed");
            return;
        }
        // For example, if rows 3 and 7 were skipped, the message gains a line naming "3, 7"; if no
        // rows were skipped, this text is empty.
        string skipped = preview.SkippedRows.Count == 0 ? string.Empty
            : "\n\nRows skipped for having neither a name nor a URL: " + string.Join(", ", preview.SkippedRows) + ".";
        if (preview.Candidates.Count == 0)
        {
            MessageBox.Show(this, "The file holds no logins to import." + skipped, "Import",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }
        // Nothing is written until the user confirms; Commit then receives the preview and the
        // Save callback.
        if (!Confirm($"Import {preview.Candidates.Count} logins?{skipped}")) return;
        RoboFormImportService.Commit(_vault, preview, Save);
        RefreshAll();
    }

    private void ExportCsv(CsvExportType type, string fileName)
    {
        using var saveFile = new SaveFileDialog
        {
            Title = "Export CSV", FileName = fileName, Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*"
        };
        // Exporting needs both a chosen file and an OK to the unencrypted-file warning. Cancelling
        // either one returns before anything is written.
        if (saveFile.ShowDialog(this) != DialogResult.OK ||
            MessageBox.Show(this, "The exported file is not encrypted: anyone who can read it sees every value in it, " +
                "passwords included. Export anyway?", "Export", MessageBoxButtons.OKCancel,
                MessageBoxIcon.Warning) != DialogResult.OK)
            return;
        try
        {
            CsvExportService.Export(saveFile.FileName, type, _vault);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message, "Export Failed");
        }
    }

    private void BackUpVault()
    {
        try
        {
            // Only the file path is passed, so the backup is made from what is on disk. The
            // returned path of the backup is shown to the user.
            string backup = VaultBackupStore.Create(_path);
            MessageBox.Show(this, "The vault was backed up to " + backup, "Back Up Vault",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message, "Backup Failed");
        }
    }

    private void ChangeMasterPassword()
    {
        using var dialog = new ChangeMasterPasswordDialog();
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            // The session password is replaced only after Change returns, so if Change throws,
            // later saves keep using the old password.
            MasterPasswordService.Change(_path, _vault, dialog.CurrentPassword, dialog.NewPassword, _detector);
            _password = dialog.NewPassword;
            MessageBox.Show(this, "The master password was changed.", "Change Master Password",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message, "Change Failed");
        }
    }

    private void ShowOptions()
    {
        using var dialog = new OptionsDialog(_vault.AutoLockMinutes, _vault.ClipboardClearSeconds);
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // The old values are kept so that a failed save can put them back, keeping the vault in
        // memory matching the file.
        var (minutes, seconds) = (_vault.AutoLockMinutes, _vault.ClipboardClearSeconds);
        _vault.AutoLockMinutes = dialog.AutoLockMinutes;
        _vault.ClipboardClearSeconds = dialog.ClipboardClearSeconds;
        if (!Save())
        {
            (_vault.AutoLockMinutes, _vault.ClipboardClearSeconds) = (minutes, seconds);
            return;
        }
        // The lock monitor and the clipboard are reconfigured only after a successful save. For
        // example, switching to never lock takes effect only once it has been written.
        _lockMonitor.Configure(AutoLockTimeout);
        _clipboard.Configure(TimeSpan.FromSeconds(_vault.ClipboardClearSeconds));
    }

    private void OpenUserGuide()
    {
        try
        {
            new UserGuideLauncher().Open();
        }
        catch (Exception ex)
        {
            ShowError(ex.Message, "User Guide");
        }
    }

    private void LaunchLogin()
    {
        if (SelectedLogin is not { } login) return;
        // A login whose address cannot be normalised is refused before any browser is started.
        if (!BrowserLauncher.TryNormalizeUrl(login.Url, out string url))
        {
            ShowError("This login has no usable web address.");
            return;
        }
        try
        {
            // The workflow is given the launch and Save as callbacks. Afterwards only the logins
            // grid is refreshed, because a launch does not touch categories; the refresh runs even
            // when the launch fails.
            LoginLaunchWorkflow.LaunchAndRecordUse(login, () => _launcher.Launch(url, login.PreferredBrowser), Save);
        }
        catch (Exception ex)
        {
            ShowError(ex.Message, "Launch Failed");
        }
        RefreshLogins();
    }

    private void CopyFromLogin(Func<LoginEntry, string> value)
    {
        // Nothing is copied when no row is selected. A copy that the clipboard refuses is reported
        // to the user.
        if (SelectedLogin is { } login && !_clipboard.TryCopy(value(login)))
            ShowError("The value could not be copied to the clipboard.");
    }

    private void ShowIfUnavailable(ClipboardClearResult result)
    {
        // Only the Unavailable result is reported; every other result is silent.
        if (result == ClipboardClearResult.Unavailable)
            ShowError("The clipboard could not be cleared. Clear it yourself if it holds a password.");
    }

    private bool Confirm(string question) =>
        MessageBox.Show(this, question, "Security", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

    /// <summary>
    /// Writes the vault under the session's password, refusing when the file was changed
    /// elsewhere. A failure is shown, and false tells the caller to undo its change.
    /// </summary>
    private bool Save()
    {
        try
        {
            // The order matters. The check runs before the write, and the file's new version is
            // accepted only after the write succeeds, so this session's own save is never mistaken
            // for a change made elsewhere.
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
        // The flag is set before anything closes, so that by the time the window has closed it
        // reads as a lock rather than an exit.
        LockRequested = true;
        // The monitor is disposed at once, so the input message that triggered the lock is consumed.
        _lockMonitor.Dispose();
        // Every open form other than this window is treated as a dialog of the session.
        var dialogs = Application.OpenForms.Cast<Form>().Where(form => form != this).ToArray();
        if (dialogs.Length == 0)
        {
            Close();
            return;
        }
        // Dialogs still open, such as a login being edited, are cancelled first, so nothing of the
        // session stays on screen. Under Mono a main window closed inside a dialog's message loop
        // does not end Application.Run, so this window closes on a timer tick, after those loops.
        foreach (var dialog in dialogs) dialog.Close();
        // For example, with an edit dialog open, that dialog closes now and this window closes
        // about 100 ms later. The timer disposes itself on its first tick, so Close runs only
        // once.
        var closeTimer = new System.Windows.Forms.Timer { Interval = 100 };
        closeTimer.Tick += (_, _) =>
        {
            closeTimer.Dispose();
            Close();
        };
        closeTimer.Start();
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // This runs on every close, Exit included, so auto-lock and clipboard polling stop
        // together with the window.
        _lockMonitor.Dispose();
        _clipboardTimer.Dispose();
        // Only the value this window copied is cleared. A failure is still shown here, since a
        // password may be left on the clipboard.
        ShowIfUnavailable(_clipboard.TryClearOwnedValue());
        _loginFilters.ClearSensitiveValues();
        _secureFilters.ClearSensitiveValues();
        base.OnFormClosed(e);
    }
}
