/*
 * Lets the user drag this window by holding the left button anywhere on it, and provides minimize
 * and close actions. A press records the start point and sets a flag, each move shifts the window
 * by the pointer's offset from that point, and a release clears the flag.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;

namespace SyleLin.Views;

public partial class LoginWindow : Window
{
    private bool _mouseDownForWindowMoving;
    private PointerPoint _originalPoint;

    public LoginWindow()
    {
        InitializeComponent();
    }

    private void Window_OnPointerPressed(object sender, PointerPressedEventArgs e)
    {
        if (e.Properties.IsLeftButtonPressed.Equals(false))
        {
            return;
        }
        
        _mouseDownForWindowMoving = true;
        _originalPoint = e.GetCurrentPoint(this);
    }

    private void Window_OnPointerReleased(object sender, PointerReleasedEventArgs e)
    {
        _mouseDownForWindowMoving = false;
    }

    private void Window_OnPointerMoved(object sender, PointerEventArgs e)
    {
        if (!_mouseDownForWindowMoving)
        {
            return;
        }
        
        PointerPoint currentPoint = e.GetCurrentPoint(this);
        // The point is taken relative to the window, which itself moves, so the original point
        // stays valid. For example, pressed at (10,10) and moved to (15,12) shifts the window by
        // (5,2); fractional offsets are truncated by the int casts.
        Position = new PixelPoint(Position.X + (int)(currentPoint.Position.X - _originalPoint.Position.X), Position.Y + (int)(currentPoint.Position.Y - _originalPoint.Position.Y));
        
    }

    private void Minimize_Button_OnClick(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void Close_Button_OnClick(object sender, RoutedEventArgs e)
    {
        // Ends the whole process with exit code 0, not only this window.
        Environment.Exit(0);
    }
}
