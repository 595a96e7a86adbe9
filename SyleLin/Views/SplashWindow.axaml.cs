/*
 * Splash window that loads its markup, with an optional constructor that also sets the data
 * context.
 */
using Avalonia.Controls;
using SketchyLibrary.Models;
using SyleLin.Models;

namespace SyleLin.Views
{
    public partial class SplashWindow : Window
    {
        public SplashWindow()
        {
            InitializeComponent();
        }

        public SplashWindow(object dataContext)
        {
            InitializeComponent();
            // Set after markup loads, so the markup's bindings resolve against this object.
            DataContext = dataContext;
        }
    }
}
