/*
 * Avalonia user control whose constructor only builds its XAML-declared content.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace SyleLin.Views.Settings;

public partial class SettingsProfileView : UserControl
{
    public SettingsProfileView()
    {
        InitializeComponent();
    }
}
