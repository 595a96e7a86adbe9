/*
 * Code-behind for a settings user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using SyleLin.ViewModels.Settings;

namespace SyleLin.Views.Settings;

public partial class SettingsGeneralView : UserControl
{
    public SettingsGeneralView()
    {
        InitializeComponent();
    }
}
