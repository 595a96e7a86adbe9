/*
 * Holds the settings window's current page. Each Show command resolves a page view model from the
 * service provider into CurrentPage, and IsLinux reports the platform once at construction.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using SyleLin.ViewModels.Settings;

namespace SyleLin.ViewModels;

/// <summary>
/// Each side button shows a fresh page view model; the General page shows first.
/// </summary>
public partial class SettingsViewModel(IServiceProvider services) : ViewModelBase
{
	[ObservableProperty] private ViewModelBase _currentPage = services.GetRequiredService<SettingsGeneralViewModel>();

	public bool IsLinux { get; } = OperatingSystem.IsLinux();

	[RelayCommand]
	private void ShowGeneral() => Show<SettingsGeneralViewModel>();

	[RelayCommand]
	private void ShowProfile() => Show<SettingsProfileViewModel>();

	[RelayCommand]
	private void ShowUpdates() => Show<SettingsUpdatesViewModel>();

	[RelayCommand]
	private void ShowNetwork() => Show<SettingsNetworkViewModel>();

	[RelayCommand]
	private void ShowLibrary() => Show<SettingsLibraryViewModel>();

	[RelayCommand]
	private void ShowLinux() => Show<SettingsLinuxViewModel>();

	/// <summary>
	/// Whether a page keeps its state between visits depends on how T is registered;
	/// GetRequiredService throws if T is not registered.
	/// </summary>
	private void Show<T>() where T : ViewModelBase => CurrentPage = services.GetRequiredService<T>();
}
