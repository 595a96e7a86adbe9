/*
 * Avalonia user control; constructing it builds the content declared in its XAML.
 */
using Avalonia.Controls;

namespace SyleLin.Views.Settings;

public partial class SettingsNetworkView : UserControl
{
    public SettingsNetworkView()
    {
        InitializeComponent();
    }
}
