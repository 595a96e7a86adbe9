/*
 * Code-behind for the login user control, whose layout comes entirely from its paired markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using IconPacks.Avalonia.CircumIcons;

namespace SyleLin.Views.Login;

public partial class LoginView : UserControl
{
    public LoginView()
    {
        // Loads the paired markup and builds its visual tree.
        InitializeComponent();
    }
}
