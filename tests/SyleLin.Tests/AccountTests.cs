/*
 * Exercises the login and registration view models against the services from StandIn. The tests
 * check enabled states, error messages, stored tokens and settings, remember-me sign-in on a
 * second provider, and the forgot-password browser call. LoginWindow swaps in a completion
 * callback that counts calls, which is how each test tells a finished sign-in from a refused one.
 */
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using SyleLin.Services;
using SyleLin.ViewModels;
using SyleLin.ViewModels.Login;

namespace SyleLin.Tests;

public class AccountTests
{
	/// <summary>
	/// Eight hex digits of a new Guid, as in user3f9a01bc, make a name unlikely to be taken
	/// already, since the server refuses a taken name.
	/// </summary>
	private static string NewName() => "user" + Guid.NewGuid().ToString("N")[..8];

	private static (LoginWindowViewModel Window, Func<int> Completed) LoginWindow(IServiceProvider services)
	{
		var window = services.GetRequiredService<LoginWindowViewModel>();
		var completed = 0;
		window.OnLoginCompleteCallback = () =>
		{
			completed++;
			return Task.CompletedTask;
		};
		return (window, () => completed);
	}

	[AvaloniaFact]
	public async Task Login_needs_both_fields_refuses_wrong_credentials_and_signs_in_with_the_right_ones()
	{
		StandIn.NewHome();
		var services = StandIn.Services();
		var accounts = services.GetRequiredService<IAccountService>();
		var name = NewName();
		await accounts.Register(name, name + "@example.com", "pw");
		var (window, completed) = LoginWindow(services);
		var login = Assert.IsType<LoginViewModel>(window.CurrentPage);

		login.Username = name;
		// One filled field leaves login disabled; a second enables it even when the password is
		// wrong.
		Assert.False(login.IsLoginEnabled);
		login.Password = "wrong";
		Assert.True(login.IsLoginEnabled);
		await login.LoginCommand.ExecuteAsync(null);
		// The text is the account service's ResultMessage, which LoginViewModel shows unchanged.
		Assert.Equal("Invalid Credentials!", login.ErrorMessage);
		Assert.Equal(0, completed());

		login.Password = "pw";
		login.RememberMe = true;
		await login.LoginCommand.ExecuteAsync(null);
		Assert.Equal(1, completed());
		Assert.Equal(name, accounts.UserData.UserName);
		Assert.NotEmpty(services.GetRequiredService<ITokenStorage>().Load().Token);
		Assert.True(services.GetRequiredService<ISettingsService>().Settings.RememberMe);
	}

	[AvaloniaFact]
	public async Task Login_without_a_server_says_it_could_not_connect()
	{
		StandIn.NewHome();
		Environment.SetEnvironmentVariable("SYLELIN_API_URL", StandIn.ClosedAddress());
		var login = (LoginViewModel)LoginWindow(StandIn.Services()).Window.CurrentPage!;
		login.Username = "anyone";
		login.Password = "pw";

		await login.LoginCommand.ExecuteAsync(null);

		Assert.Equal("Failed to Connect to the server!", login.ErrorMessage);
	}

	[AvaloniaFact]
	public async Task Remember_me_signs_in_at_the_next_start_with_a_refreshed_token()
	{
		var first = await StandIn.SignedIn(rememberMe: true);
		// The refresh token stored by the first sign-in. The server accepts a refresh token only
		// once, so auto-login must store a different one.
		var spent = first.GetRequiredService<ITokenStorage>().Load().RefreshToken;

		// A second provider plays the next start of the app.
		var next = StandIn.Services();
		var (window, completed) = LoginWindow(next);
		await window.TriggerAutoLogin();

		Assert.Equal(1, completed());
		Assert.Equal(first.GetRequiredService<IAccountService>().UserData.Id, next.GetRequiredService<IAccountService>().UserData.Id);
		Assert.NotEqual(spent, next.GetRequiredService<ITokenStorage>().Load().RefreshToken);
	}

	[AvaloniaFact]
	public async Task Without_remember_me_the_next_start_shows_the_login_form()
	{
		await StandIn.SignedIn(rememberMe: false);
		var (window, completed) = LoginWindow(StandIn.Services());

		await window.TriggerAutoLogin();

		Assert.Equal(0, completed());
		Assert.IsType<LoginViewModel>(window.CurrentPage);
	}

	[AvaloniaFact]
	public async Task Register_needs_every_field_and_equal_passwords_and_refuses_a_taken_name()
	{
		StandIn.NewHome();
		var (window, _) = LoginWindow(StandIn.Services());
		// The register page makes the window taller, and a finished registration must restore the
		// login height exactly.
		var loginHeight = window.WindowHeight;
		((LoginViewModel)window.CurrentPage!).CreateAccountCommand.Execute(null);
		var register = Assert.IsType<RegisterViewModel>(window.CurrentPage);
		Assert.True(window.WindowHeight > loginHeight);

		var name = NewName();
		register.Username = name;
		register.Email = name + "@example.com";
		register.Password = "one";
		// Three fields leave CanRegister false; the fourth makes it true even though the passwords
		// differ, which the command itself then refuses.
		Assert.False(register.CanRegister);
		register.ConfirmPassword = "two";
		Assert.True(register.CanRegister);
		await register.RegisterCommand.ExecuteAsync(null);
		Assert.Equal("Passwords do not match!", register.ErrorMessage);

		register.ConfirmPassword = "one";
		await register.RegisterCommand.ExecuteAsync(null);
		Assert.IsType<LoginViewModel>(window.CurrentPage);
		Assert.Equal(loginHeight, window.WindowHeight);

		// The same name with another email must be refused by the server, which keeps this
		// register page shown.
		window.ShowRegister();
		var again = (RegisterViewModel)window.CurrentPage!;
		(again.Username, again.Email, again.Password, again.ConfirmPassword) = (name, "other@example.com", "pw", "pw");
		await again.RegisterCommand.ExecuteAsync(null);
		Assert.Contains("already taken", again.ErrorMessage);
		Assert.Same(again, window.CurrentPage);
	}

	[AvaloniaFact]
	public async Task Forgot_password_opens_the_account_page_and_a_missing_browser_is_not_fatal()
	{
		var home = StandIn.NewHome();
		var login = (LoginViewModel)StandIn.Services().GetRequiredService<LoginWindowViewModel>().CurrentPage!;
		var path = Environment.GetEnvironmentVariable("PATH");
		try
		{
			// A browser that writes down the address it was given.
			var opened = Path.Combine(home, "opened");
			var browser = Path.Combine(home, "xdg-open");
			File.WriteAllText(browser, $"#!/bin/sh\necho \"$1\" > {opened}\n");
			File.SetUnixFileMode(browser, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			// With PATH holding only the home folder, Process.Start with UseShellExecute on Linux
			// finds this script under the name xdg-open instead of a real browser.
			Environment.SetEnvironmentVariable("PATH", home);
			login.ForgotPasswordCommand.Execute(null);
			// The script runs in its own process, so the test polls until it has written the file.
			await StandIn.Until(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0);
			Assert.Equal(AccountService.RequestUrl + "/account/forgot-password", File.ReadAllText(opened).Trim());

			File.Delete(browser);
			// With the script deleted no opener can be found; the command must only log a warning,
			// and the test passes as long as nothing throws.
			login.ForgotPasswordCommand.Execute(null);
		}
		finally
		{
			// PATH is process-wide, so it is restored for the tests that follow, even when an
			// assertion fails.
			Environment.SetEnvironmentVariable("PATH", path);
		}
	}
}
