/*
 * Checks that every window and user control of the app can be built and shown, then runs a full
 * start: OnFrameworkInitializationCompleted on a desktop lifetime shows the stored crash report,
 * then the login window, the splash and the main window. Open windows are tracked through
 * class-wide opened and closed handlers, so the test sees which windows are still up after each
 * step.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using SketchyLibrary;
using SketchyLibrary.Models;
using SketchyLibrary.Services.Crash;
using SyleLin.Services;
using SyleLin.ViewModels;
using SyleLin.ViewModels.Login;
using SyleLin.Views;

namespace SyleLin.Tests;

public class StartTests
{
	[AvaloniaFact]
	public void Every_window_and_view_loads_with_its_resources()
	{
		var types = typeof(App).Assembly.GetTypes()
			.Where(type => type.IsSubclassOf(typeof(Window)) || type.IsSubclassOf(typeof(UserControl)));
		foreach (var type in types)
		{
			// Each type needs a public parameterless constructor; a user control is put into a
			// window so it is shown as well.
			var control = (Control)Activator.CreateInstance(type)!;
			var window = control as Window ?? new Window { Content = control };
			window.Show();
			// Showing and then closing is enough to load each control's markup and resources.
			window.Close();
		}
	}

	[AvaloniaFact]
	public async Task Start_shows_the_crash_report_then_login_goes_through_the_splash_to_the_main_window()
	{
		StandIn.NewHome();
		var name = "user" + Guid.NewGuid().ToString("N")[..8];
		// The account is registered through a separate service set so the login below can succeed;
		// the random suffix keeps the name unique.
		await StandIn.Services().GetRequiredService<IAccountService>().Register(name, name + "@example.com", "pw");
		CrashService.SetCrashData(new InvalidOperationException("An earlier crash"));
		var shown = new List<Window>();
		using var opened = Window.WindowOpenedEvent.AddClassHandler<Window>((window, _) => shown.Add(window));
		using var closed = Window.WindowClosedEvent.AddClassHandler<Window>((window, _) => shown.Remove(window));
		// The session's application is set up already, so a fresh App takes the desktop lifetime.
		var lifetime = new ClassicDesktopStyleApplicationLifetime { ShutdownMode = ShutdownMode.OnExplicitShutdown };
		// OnExplicitShutdown keeps the lifetime running while windows close between the steps
		// below.
		new App { ApplicationLifetime = lifetime }.OnFrameworkInitializationCompleted();

		var crashWindow = shown.OfType<CrashWindow>().Single();
		var crash = (CrashWindowViewModel)crashWindow.DataContext!;
		Assert.Contains("An earlier crash", crash.CrashDetails);
		crash.CloseButtonClickedCommand.Execute(null);
		Assert.DoesNotContain(crashWindow, shown);

		var loginWindow = Assert.IsType<LoginWindow>(lifetime.MainWindow);
		var login = Assert.IsType<LoginViewModel>(((LoginWindowViewModel)loginWindow.DataContext!).CurrentPage);
		login.Username = name;
		login.Password = "pw";
		// A good login swaps the lifetime's MainWindow to the splash at once and closes the login
		// window.
		await login.LoginCommand.ExecuteAsync(null);
		Assert.IsType<SplashWindow>(lifetime.MainWindow);
		Assert.DoesNotContain(loginWindow, shown);

		await StandIn.Until(() => lifetime.MainWindow is MainWindow);
		var mainWindow = (MainWindow)lifetime.MainWindow!;
		// By now the crash, login and splash windows are all closed.
		Assert.Single(shown);
		var games = (GameWindowViewModel)((MainWindowViewModel)mainWindow.DataContext!).CurrentPage;
		await StandIn.Until(() => games.AvailableGames.Count > 0);
		games.LibraryGames.Add(new LibraryGame { Name = "Kept on close" });
		mainWindow.Close();
		// Closing the main window writes the library, including the game added just before, to
		// settings.json.
		Assert.Contains("Kept on close", File.ReadAllText(Path.Combine(SketchyHelpers.AppDataDirectory, "settings.json")));

		// The crash record is kept for 10 s after the start, then cleared.
		Assert.NotNull(CrashService.GetCrashData());
		await StandIn.Until(() => CrashService.GetCrashData() is null, 15);
	}
}
