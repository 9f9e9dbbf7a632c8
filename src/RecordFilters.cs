/*
 * Builds a filter bar of category, search and sort controls, and calls the given refresh callback
 * whenever the user changes any of them. The _updating flag mutes those callbacks while the code
 * rewrites the controls itself, so such a batch causes at most one explicit refresh.
 */
namespace BrariZa;

public sealed class RecordFilters : FlowLayoutPanel
{
    private bool _updating;
    private readonly ComboBox _category = new() { Width = 160, DropDownStyle = ComboBoxStyle.DropDownList };
    private readonly TextBox _search = new() { Width = 200 };
    private readonly ComboBox _sort = new() { Width = 180, DropDownStyle = ComboBoxStyle.DropDownList };

    /// <summary>
    /// Falls back to "ALL" when nothing is selected, as happens after ClearSensitiveValues empties
    /// the list.
    /// </summary>
    public string Category => _category.SelectedItem?.ToString() ?? "ALL";
    public string Search => _search.Text;
    public int Sort => _sort.SelectedIndex;

    public RecordFilters(string[] sorts, Action refresh)
    {
        AutoSize = true;
        Dock = DockStyle.Fill;
        WrapContents = true;
        _category.Items.Add("ALL");
        _category.SelectedIndex = 0;
        _sort.Items.AddRange(sorts);
        _sort.SelectedIndex = 0;
        Controls.Add(new Label { Text = "Category:", AutoSize = true });
        Controls.Add(_category);
        Controls.Add(new Label { Text = "Search:", AutoSize = true });
        Controls.Add(_search);
        Controls.Add(new Label { Text = "Sort:", AutoSize = true });
        Controls.Add(_sort);
        var clear = new Button { Text = "Clear", AutoSize = true };
        Controls.Add(clear);
        _category.SelectedIndexChanged += (_, _) => { if (!_updating) refresh(); };
        _search.TextChanged += (_, _) => { if (!_updating) refresh(); };
        _sort.SelectedIndexChanged += (_, _) => { if (!_updating) refresh(); };
        // Sort is left as chosen, while category and search are reset with callbacks muted, so
        // refresh then runs once instead of twice.
        clear.Click += (_, _) =>
        {
            _updating = true;
            _category.SelectedIndex = 0;
            _search.Clear();
            _updating = false;
            refresh();
        };
    }

    public void UpdateCategories(string[] categories)
    {
        // The current choice is captured before the list is cleared, then reselected ignoring
        // case. If that category is gone, the selection returns to "ALL". No refresh is raised.
        string selected = Category;
        _updating = true;
        _category.Items.Clear();
        _category.Items.Add("ALL");
        _category.Items.AddRange(categories);
        _category.SelectedItem = _category.Items.Cast<string>()
            .FirstOrDefault(name => string.Equals(name, selected, StringComparison.OrdinalIgnoreCase)) ?? "ALL";
        _updating = false;
    }

    public void ClearSensitiveValues()
    {
        _updating = true;
        _category.Items.Clear();
        _search.Clear();
        _updating = false;
    }
}
