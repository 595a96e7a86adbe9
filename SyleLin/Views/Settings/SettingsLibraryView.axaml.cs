/*
 * Code-behind for a settings user control; construction only loads its markup layout.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace SyleLin.Views.Settings;

public partial class SettingsLibraryView : UserControl
{
    public SettingsLibraryView()
    {
        InitializeComponent();
    }
}
