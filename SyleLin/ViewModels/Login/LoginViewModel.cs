/*
 * Backs the login page. The login command sends the typed credentials to the account service. Only
 * on success does it save the returned tokens and the remember-me choice, and then it asks the
 * login window to finish. Each failure leaves a message in ErrorMessage. The other commands switch
 * to registration or open the password page.
 */
using System.Diagnostics;
using System.Net;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SketchyLibrary.Services.Logger;
using SyleLin.Models;
using SyleLin.Services;

namespace SyleLin.ViewModels.Login;

public partial class LoginViewModel(
	LoginWindowViewModel loginWindow,
	IAccountService accountService,
	ITokenStorage tokenStorage,
	ISettingsService settingsService) : ViewModelBase
{
	/// <summary>
	/// Both fields notify IsLoginEnabled, so the login button re-evaluates whenever either one
	/// changes.
	/// </summary>
	[ObservableProperty, NotifyPropertyChangedFor(nameof(IsLoginEnabled))]
	private string? _username;

	[ObservableProperty, NotifyPropertyChangedFor(nameof(IsLoginEnabled))]
	private string? _password;

	/// <summary>
	/// Starts from the saved setting, so the box shows the choice made at the last successful
	/// login.
	/// </summary>
	[ObservableProperty] private bool _rememberMe = settingsService.Settings.RememberMe;
	[ObservableProperty] private string? _errorMessage;

	public bool IsLoginEnabled => !string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password);

	[RelayCommand]
	private async Task Login()
	{
		// Cleared before the request, so an earlier attempt's message is gone while this one runs.
		ErrorMessage = string.Empty;
		var result = await accountService.Login(new NetworkCredential(Username, Password));
		if (!result.Success)
		{
			ErrorMessage = result.ResultMessage;
			return;
		}

		tokenStorage.Save(new JwtModel
		{
			Token = result.accessToken,
			RefreshToken = result.refreshToken,
			Expiry = result.expiry
		});
		settingsService.Settings.RememberMe = RememberMe;
		settingsService.Save();
		// The tokens and setting are already saved when this step fails; only the message reports
		// it.
		if (!await loginWindow.CompleteLogin()) ErrorMessage = "Failed to load the user's data!";
	}

	[RelayCommand]
	private void CreateAccount() => loginWindow.ShowRegister();

	/// <summary>
	/// Opens the account server's password page in the system browser. Where no browser can be
	/// started, that is logged.
	/// </summary>
	[RelayCommand]
	private void ForgotPassword()
	{
		var address = AccountService.RequestUrl + "/account/forgot-password";
		try
		{
			Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });
		}
		catch (Exception exception)
		{
			SketchyLogger.Log().Warning("Could not open {Address}: {Message}", address, exception.Message);
		}
	}
}
