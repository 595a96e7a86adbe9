/*
 * Code-behind for the window that shows crash details after a restart.
 */
using Avalonia.Controls;

namespace SyleLin.Views;

public partial class CrashWindow : Window
{
    public CrashWindow()
    {
        InitializeComponent();
    }
}
