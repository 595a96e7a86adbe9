/*
 * Code-behind for an Avalonia user control whose constructor only loads its markup-defined
 * content.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace SyleLin.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
