/*
 * Code-behind for an Avalonia user control whose constructor loads the visual layout defined in
 * its paired markup.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.TextFormatting;
using Avalonia.Platform;
using Avalonia.Threading;

namespace SyleLin.Views.Login;

public partial class RegisterView : UserControl
{
    public RegisterView()
    {
        // Builds the control tree from the markup, so named child controls cannot be used before
        // this call returns.
        InitializeComponent();
    }
}
