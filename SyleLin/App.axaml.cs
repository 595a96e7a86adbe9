/*
 * Sets up the desktop app's window flow and supporting services. It registers shared services tied
 * to the main window, then shows a login window. A completed login swaps it for a splash window,
 * and a completed load swaps that for the main window. Each window is made the lifetime's main
 * window before the previous one is closed. Crash data left from a prior run is shown in a crash
 * window and cleared after ten seconds. Settings are saved when the main window closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Microsoft.Extensions.DependencyInjection;
using SketchyLibrary;
using SyleLin.Services;
using SyleLin.ViewModels;
using SyleLin.Views;
using AsyncImageLoader.Loaders;
using SketchyLibrary.Services.Crash;
using SketchyLibrary.Services.Logger;
using IApplicationLifetime = Avalonia.Controls.ApplicationLifetimes.IApplicationLifetime;

namespace SyleLin;

public class App : Application
{
	private SplashWindow? _splashWindow;
	private LoginWindow? _loginWindow;

	public override void Initialize()
	{
		AvaloniaXamlLoader.Load(this);
		// Both image loaders cache downloaded images in the same Images folder under the app-data
		// Cache directory.
		var cacheDirectory = Path.Combine(SketchyHelpers.AppDataDirectory, "Cache");
		AsyncImageLoader.ImageLoader.AsyncImageLoader = new DiskCachedWebImageLoader(Path.Combine(cacheDirectory, "Images"));
		AsyncImageLoader.ImageBrushLoader.AsyncImageLoader = new DiskCachedWebImageLoader(Path.Combine(cacheDirectory, "Images"));
	}

	public override void OnFrameworkInitializationCompleted()
	{
		if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
		{
			// The main window is created up front so it can be handed to service registration
			// before any view model is resolved.
			var mainWindow = new MainWindow();
		
			var services = new ServiceCollection();
			services.AddCommonServices(mainWindow);
			var serviceProvider = services.BuildServiceProvider();

			var loginWindowViewModel = serviceProvider.GetService<LoginWindowViewModel>()!;
			_loginWindow = new LoginWindow() { DataContext = loginWindowViewModel };
			
			desktop.MainWindow = _loginWindow;
			_loginWindow.Show();
			
			
			// The callback is attached before auto-login is triggered, so a login that completes
			// during the trigger still advances to the splash window.
			loginWindowViewModel.OnLoginCompleteCallback = ExecuteMediator;
			loginWindowViewModel.TriggerAutoLogin();
		
			async Task ExecuteMediator()
			{
				var splashWindowViewModel = serviceProvider.GetService<SplashWindowViewModel>()!;
				// The callback uses _splashWindow, which is assigned below. So it relies on
				// loading finishing only after the splash window exists.
				splashWindowViewModel.OnloadCompleteCallback = () =>
				{
					var mainWindowViewModel = serviceProvider.GetService<MainWindowViewModel>();
					mainWindow.DataContext = mainWindowViewModel;
					mainWindow.Show();
					mainWindow.Focus();
					
					desktop.MainWindow = mainWindow;
					mainWindow.Closing += (sender, e) =>
					{
						var settingsService = serviceProvider.GetService<ISettingsService>();
						if (settingsService is not null) { settingsService.Save(); }
					};
					
					_splashWindow!.Close();
				};
					
				_splashWindow = new SplashWindow { DataContext = splashWindowViewModel };
				_splashWindow.Show();
				_splashWindow.Focus();
				
				// The splash window becomes the main window before the login window is closed, so
				// the lifetime always points at a window that is still open.
				desktop.MainWindow = _splashWindow;
				
				_loginWindow!.Close();
			}
			
			var crashData = CrashService.GetCrashData();
			if (crashData is not null)
			{
				var crashDetails = $"SelroVo Crashed at: '{crashData.CrashDate.DateTime}'\r\n\r\n"
					+ $"With the following error:\r\n\r{crashData.ErrorMessage}.\r\n\r"
					+ $"Stack Trace:\r\n{crashData.StackTrace}";
				var crashWindowViewModel = serviceProvider.GetService<CrashWindowViewModel>();
				if (crashWindowViewModel is not null)
				{
					crashWindowViewModel.CrashDetails = crashDetails;
					var crashWindow = new CrashWindow { DataContext = crashWindowViewModel };
					SketchyLogger.Log().Error("Crash! {crash}", crashDetails);
					crashWindowViewModel.CloseAction += () => crashWindow.Close();
					crashWindow.Show();
				}
			}

			// Program.Main restarts the process after a crash only if the last recorded crash is
			// over ten seconds old. Keeping the data for ten seconds stops a crash-on-start loop
			// from restarting endlessly.
			Task.Delay(TimeSpan.FromSeconds(10)).ContinueWith(_ => CrashService.ClearCrashData());

			DisableAvaloniaDataAnnotationValidation();
			base.OnFrameworkInitializationCompleted();
		}
	}
	
	private void DisableAvaloniaDataAnnotationValidation()
	{
		// Get an array of plugins to remove
		var dataValidationPluginsToRemove =
			BindingPlugins.DataValidators.OfType<DataAnnotationsValidationPlugin>().ToArray();

		// remove each entry found
		foreach (var plugin in dataValidationPluginsToRemove)
		{
			BindingPlugins.DataValidators.Remove(plugin);
		}
	}
}
