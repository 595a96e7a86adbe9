/*
 * Lets the user move this Avalonia window by dragging it with the left mouse button, and handles
 * its own minimize and close buttons. A left press sets a flag and records the pointer position
 * relative to the window, each move while the flag is set shifts the window by the offset from
 * that position, and a release clears the flag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using System;

namespace SyleLin.Views;

public partial class MainWindow : Window
{
    private bool _mouseDownForWindowMoving;
    private PointerPoint _originalPoint;

    public MainWindow()
    {
        InitializeComponent();
    }

    private void Minimize_Button_OnClick(object? sender, RoutedEventArgs e)
    {
        // A maximized window also goes back to Normal here rather than to Minimized.
        WindowState = WindowState == WindowState.Normal
            ? WindowState.Minimized
            : WindowState.Normal;
    }

    private void Close_Button_OnClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    #region Code for Window moving

    private void Window_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (e.Properties.IsLeftButtonPressed.Equals(false))
            return;

        _mouseDownForWindowMoving = true;
        _originalPoint = e.GetCurrentPoint(this);
    }

    private void Window_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        _mouseDownForWindowMoving = false;
    }

    private void Window_OnPointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving)
            return;

        var currentPoint = e.GetCurrentPoint(this);
        // The offset is measured inside the window, so moving the window by it puts the grabbed
        // spot back under the pointer. For example, pressed at (10,10) with the pointer now at
        // (15,12), the window moves by (5,2). The casts drop any fractional part.
        Position = new PixelPoint(Position.X + (int)(currentPoint.Position.X - _originalPoint.Position.X),
            Position.Y + (int)(currentPoint.Position.Y - _originalPoint.Position.Y));
    }

    #endregion
}
