using Avalonia.Controls;

namespace SyleLin.Controls;

public partial class TitledCheckBoxControl : UserControl
{
    private string _title = "Title";
    private string _description = "Description Description Description";
    private bool _checked;

    public TitledCheckBoxControl()
    {
        // The named labels exist only after InitializeComponent, so the default texts are pushed
        // to them afterwards.
        InitializeComponent();
        LabelTitle.Content = Title;
        LabelDescription.Content = Description;
    }

    public string Title
    {
        get => _title;
        set
        {
            _title = value;
            LabelTitle.Content = value;
        }
    }

    public string Description
    {
        get => _description;
        set
        {
            _description = value;
            LabelDescription.Content = value;
        }
    }

    /// <summary>
    /// Returns the last value assigned here, not CheckBox.IsChecked, so user clicks do not change
    /// it.
    /// </summary>
    public bool Checked
    {
        get => _checked;
        set
        {
            _checked = value;
            CheckBox.IsChecked = value;
        }
    }
}
