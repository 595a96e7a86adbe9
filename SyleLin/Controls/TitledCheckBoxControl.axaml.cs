/*
 * Shows a title and a description in two labels beside a checkbox. Each setter pushes its value
 * straight into the named element instead of using bindings.
 */
using Avalonia.Controls;

namespace SyleLin.Controls;

public partial class TitledCheckBoxControl : UserControl
{
    private string _title = "Title";
    private string _description = "Description Description Description";
    private bool _checked;

    public TitledCheckBoxControl()
    {
        InitializeComponent();
        // The labels exist only after InitializeComponent has run. This step therefore copies the
        // field defaults into them afterwards, and any setter called earlier would touch labels
        // that are not yet created.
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
    /// Reads CheckBox.IsChecked, so a user's click shows here as well as a value assigned here.
    /// </summary>
    public bool Checked
    {
        get => CheckBox.IsChecked == true;
        set
        {
            _checked = value;
            CheckBox.IsChecked = value;
        }
    }
}
