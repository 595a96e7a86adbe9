/*
 * Backs a crash window by holding error text to display and closing through a callback the view
 * supplies.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace SyleLin.ViewModels;

public partial class CrashWindowViewModel : ViewModelBase
{
    public Action? CloseAction { get; set; }
    [RelayCommand]
    private void OnCloseButtonClicked() => CloseAction?.Invoke();

    /// <summary>
    /// Shown until a caller sets the real details.
    /// </summary>
    [ObservableProperty] private string _crashDetails = "Unknown Error";

    public CrashWindowViewModel()
    {
    }
}
