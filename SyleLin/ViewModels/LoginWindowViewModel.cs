using CommunityToolkit.Mvvm.ComponentModel;
using SyleLin.Services;
using SyleLin.ViewModels.Login;

namespace SyleLin.ViewModels;

/// <summary>
/// Holds the login window's page, the login or the register page, and finishes a login.
/// </summary>
public partial class LoginWindowViewModel : ViewModelBase
{
	private readonly IAccountService _accountService;
	private readonly ITokenStorage _tokenStorage;
	private readonly ISettingsService _settingsService;

	[ObservableProperty] private ViewModelBase? _currentPage;

	/// <summary>
	/// The window's height, which fits the page shown.
	/// </summary>
	[ObservableProperty] private double _windowHeight;

	/// <summary>
	/// Called once the user is signed in and the user's data is loaded.
	/// </summary>
	public Func<Task>? OnLoginCompleteCallback { get; set; }

	public LoginWindowViewModel(IAccountService accountService, ITokenStorage tokenStorage, ISettingsService settingsService)
	{
		_accountService = accountService;
		_tokenStorage = tokenStorage;
		_settingsService = settingsService;
		ShowLogin();
	}

	public void ShowLogin()
	{
		WindowHeight = 480;
		CurrentPage = new LoginViewModel(this, _accountService, _tokenStorage, _settingsService);
	}

	public void ShowRegister()
	{
		WindowHeight = 580;
		CurrentPage = new RegisterViewModel(this, _accountService);
	}

	/// <summary>
	/// With Remember me kept and a stored token, the token is refreshed and the login completes
	/// without the form; otherwise the login page stays.
	/// </summary>
	public async Task TriggerAutoLogin()
	{
		if (!_settingsService.Settings.RememberMe || _tokenStorage.Load() is null) return;
		await _accountService.RefreshToken();
		await CompleteLogin();
	}

	/// <summary>
	/// Loads the signed-in user's data and hands on to OnLoginCompleteCallback. Returns false when
	/// the data could not be loaded.
	/// </summary>
	public async Task<bool> CompleteLogin()
	{
		var userData = await _accountService.GetUserData();
		if (userData is null) return false;
		_accountService.UserData = userData;
		if (OnLoginCompleteCallback is not null) await OnLoginCompleteCallback();
		return true;
	}
}
