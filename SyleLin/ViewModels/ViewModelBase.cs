using CommunityToolkit.Mvvm.ComponentModel;

namespace SyleLin.ViewModels;

/// <summary>
/// Base of every view model; the ViewLocator builds a view for any instance of it.
/// </summary>
public class ViewModelBase : ObservableObject
{
}
