/*
 * Avalonia user control whose constructor only builds its XAML-declared content.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace SyleLin.Views.Settings;

public partial class SettingsUpdatesView : UserControl
{
    public SettingsUpdatesView()
    {
        InitializeComponent();
    }
}
