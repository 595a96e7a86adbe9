using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using SyleLin.Services;

namespace SyleLin.ViewModels;

/// <summary>
/// The games page is kept for the window's life, so the store list is fetched once; the settings
/// page is built afresh on each open.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
	private readonly IServiceProvider _services;
	private readonly GameWindowViewModel _gamesPage;

	[ObservableProperty] private ViewModelBase _currentPage;
	[ObservableProperty] private string _profileImageUrl;

	/// <summary>
	/// The download bar, resolved once so the download service's notifications always reach it.
	/// </summary>
	[ObservableProperty] private ViewModelBase _statusContent;

	public MainWindowViewModel(IServiceProvider services, IAccountService accountService)
	{
		_services = services;
		_gamesPage = services.GetRequiredService<GameWindowViewModel>();
		_currentPage = _gamesPage;
		_statusContent = services.GetRequiredService<DownloadManagerViewModel>();
		_profileImageUrl = accountService.UserData.ProfilePictureUrl;
	}

	[RelayCommand]
	private void ShowGames() => CurrentPage = _gamesPage;

	[RelayCommand]
	private void ShowSettings() => CurrentPage = _services.GetRequiredService<SettingsViewModel>();
}
