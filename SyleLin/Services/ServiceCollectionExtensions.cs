/*
 * Registers the launcher's services and view models in one container. Every service is a
 * singleton, so all view models resolving IAccountService or ITokenStorage share one instance and
 * its state, such as AvailableGames and the saved tokens. All view models except
 * LoginWindowViewModel are transient and built fresh on each resolve.
 */
using Avalonia.Controls;
using Microsoft.Extensions.DependencyInjection;
using SyleLin.Services.Download;
using SyleLin.Services.JwtStorage;
using SyleLin.ViewModels;
using SyleLin.ViewModels.Settings;

namespace SyleLin.Services;

public static class ServiceCollectionExtensions
{
    public static void AddCommonServices(this ServiceCollection collection, Window mainWindow)
    {
        collection.AddSingleton<ISettingsService, SettingsService>();
        collection.AddSingleton<ILaunchGameService, LaunchGameService>();
        collection.AddSingleton<ITokenStorage, TokenStorage>();
        collection.AddSingleton<IAccountService, AccountService>();
        collection.AddSingleton<IDownloadManagerService, DownloadManagerService>();
        // A factory is needed because FilesService takes the main window, which this method does
        // not register, so the window passed in here is captured.
        collection.AddSingleton<IFilesService>(x => new FilesService(mainWindow));
        collection.AddSingleton<LoginWindowViewModel>();
        collection.AddTransient<SplashWindowViewModel>();
        collection.AddTransient<MainWindowViewModel>();
        collection.AddTransient<GameWindowViewModel>();
        collection.AddTransient<SettingsViewModel>();
        collection.AddTransient<SettingsGeneralViewModel>();
        collection.AddTransient<CrashWindowViewModel>();
        collection.AddTransient<SettingsProfileViewModel>();
        collection.AddTransient<SettingsNetworkViewModel>();
        collection.AddTransient<SettingsLibraryViewModel>();
        collection.AddTransient<SettingsUpdatesViewModel>();
        collection.AddTransient<SettingsLinuxViewModel>();
        collection.AddTransient<DownloadManagerViewModel>();
    }
}
