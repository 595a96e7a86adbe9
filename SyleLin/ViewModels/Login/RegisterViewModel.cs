/*
 * Backs the registration page. All four fields notify CanRegister. The register command passes the
 * fields to the account service and shows its reply as ErrorMessage, and going back uses the login
 * window's page switch.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyleLin.Services;

namespace SyleLin.ViewModels.Login;

public partial class RegisterViewModel(LoginWindowViewModel loginWindow, IAccountService accountService) : ViewModelBase
{
	[ObservableProperty, NotifyPropertyChangedFor(nameof(CanRegister))]
	private string? _username;

	[ObservableProperty, NotifyPropertyChangedFor(nameof(CanRegister))]
	private string? _email;

	[ObservableProperty, NotifyPropertyChangedFor(nameof(CanRegister))]
	private string? _password;

	[ObservableProperty, NotifyPropertyChangedFor(nameof(CanRegister))]
	private string? _confirmPassword;

	[ObservableProperty] private string? _errorMessage;

	/// <summary>
	/// Only emptiness counts here, so unequal passwords still pass and are caught inside Register.
	/// </summary>
	public bool CanRegister => new[] { Username, Email, Password, ConfirmPassword }.All(value => !string.IsNullOrEmpty(value));

	/// <summary>
	/// Unequal passwords are refused here, without a request. A created account returns to the
	/// login page; a refusal shows the server's reason.
	/// </summary>
	[RelayCommand]
	private async Task Register()
	{
		if (Password != ConfirmPassword)
		{
			ErrorMessage = "Passwords do not match!";
			return;
		}

		// The reply is also the success flag: a null both clears the message and means the account
		// exists.
		ErrorMessage = await accountService.Register(Username!, Email!, Password!);
		if (ErrorMessage is null) loginWindow.ShowLogin();
	}

	[RelayCommand]
	private void GoToLogin() => loginWindow.ShowLogin();
}
