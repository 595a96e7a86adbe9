/*
 * Animates a bar that grows while the pointer is over it and shrinks otherwise, driven by a
 * dispatcher timer stepping its height by 5 between 10 and 60. The grid shows only at full height,
 * and the queue list hides whenever the bar is shrinking. Leaving the bar starts a 5-second delay
 * before collapse, and entering cancels that delay through the shared token source. The first
 * property change on the bar opens it once.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using System;
using System.Threading;
using Avalonia.Interactivity;

namespace SyleLin.Views;

public partial class DownloadManagerView : UserControl
{
    private readonly bool _gridVisable;
    
    private const double BarMaxHeight = 60;
    private const double BarMinHeight = 10;

    private double _barHeight;
    private bool _isPointerOver;

    private CancellationTokenSource _cts = new();
    
    private bool _isInitialDownloadStart = true;
    
    public DownloadManagerView()
    {
        InitializeComponent();
        
        QueListbox.IsVisible = false;
        Grid.IsVisible = _gridVisable;
        
        Bar.Height = BarMinHeight;
        
        // An interval of 1/60 s gives about 60 ticks per second, so a full 10-to-60 change at 5
        // per tick takes 10 ticks.
        var barTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1.0 / 60)
        };
        barTimer.Tick += BarTimerOnTick;
        barTimer.Start();
    }

    private void BarTimerOnTick(object? sender, EventArgs e)
    {
        if (!_isPointerOver)
        {
            Bar.Height -= 5;
            QueListbox.IsVisible = false;
        }

        if (_isPointerOver)
        {
            Bar.Height += 5;
        }
        
        // Clamping after the step keeps the height in [10, 60], so 58 + 5 = 63 becomes 60.
        Bar.Height = double.Clamp(Bar.Height, BarMinHeight, BarMaxHeight);

        Grid.IsVisible = !(Bar.Height < BarMaxHeight); // I love bool inverse logic, it just makes so much sense
    }

    private void InputElement_OnPointerEntered(object? sender, PointerEventArgs e)
    {
        _isPointerOver = true;
        // Cancelling the pending delay makes the exit handler throw before it clears the flag, so
        // the bar stays open.
        _cts.Cancel();
    }

    private async void InputElement_OnPointerExited(object? sender, PointerEventArgs e)
    {
        try
        {
            // Each exit gets a new source, because a cancelled one cannot be used again.
            _cts = new();
            
            await System.Threading.Tasks.Task.Delay(5000, _cts.Token);
            
            _isPointerOver = false;
        }
        catch (Exception exception)
        {
            
        }
    }

    private void Bar_OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Only the first change event opens the bar, and later ones return here.
        if (!_isInitialDownloadStart)
        {
            return;
        }
        
        _isPointerOver = true;
        _isInitialDownloadStart = false;
    }

    private void QueButtonClicked(object? sender, RoutedEventArgs e)
    {
        QueListbox.IsVisible = !QueListbox.IsVisible;
    }
}
