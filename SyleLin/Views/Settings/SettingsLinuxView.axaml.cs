/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace SyleLin.Views.Settings;

public partial class SettingsLinuxView : UserControl
{
    public SettingsLinuxView()
    {
        InitializeComponent();
    }
}
