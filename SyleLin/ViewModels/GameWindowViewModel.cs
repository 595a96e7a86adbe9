/*
 * Drives the game window: it loads the store's games through the account service, keeps those
 * already in the saved library as library games, and offers the rest for download. The two list
 * selections are folded into SelectedGame, and the runtime type of that game decides both the
 * action button's text and what a click does. Starting a download hooks the download manager's
 * cancel and install events, and an install moves the game from the available list to the library.
 * Launching a game minimises the main window until the game exits, then adds the session length to
 * its play time.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using RestSharp.Serializers;
using SketchyLibrary.Models;
using SketchyLibrary.Services.Logger;
using SyleLin.Models;
using SyleLin.Models.ApiModels;
using SyleLin.Services;
using SyleLin.Views;
using Game = SketchyLibrary.Models.Game;

namespace SyleLin.ViewModels;

public partial class GameWindowViewModel : ViewModelBase
{
    private readonly IAccountService _accountService;
    private readonly IDownloadManagerService _downloadManagerService;
    private readonly ISettingsService _settingsService;
    private readonly ILaunchGameService _launchGameService;
    
    /// <summary>
    /// Each [ObservableProperty] field backs a generated public property of the same name without
    /// the underscore, which raises change notifications when set.
    /// </summary>
    [ObservableProperty] private string _userName;
    [ObservableProperty] private ObservableCollection<LibraryGame> _libraryGames;
    [ObservableProperty] private ObservableCollection<AvailableGame> _availableGames;

    [ObservableProperty] private bool _isImageLoading;
    [ObservableProperty] private bool _libraryGameStatsVisible;
    [ObservableProperty] private string? _gameButtonText;
    [ObservableProperty] private double? _progressValue;

    [ObservableProperty] private AvailableGame? _selectedAvailableGame;
    [ObservableProperty] private LibraryGame? _selectedLibraryGame;

    /// <summary>
    /// Holds whichever list's selection was made last, and becomes null when that selection is
    /// cleared.
    /// </summary>
    [ObservableProperty] private Game _selectedGame;
    

    [RelayCommand]
    private void AvailableSelectionChanged()
    {
        // The other list's selection is cleared only when this list actually has an item, so that
        // just one list shows a highlighted game.
        if (SelectedAvailableGame != null)
            SelectedLibraryGame = null;

        SelectedGame = SelectedAvailableGame;
        LibraryGameStatsVisible = false;
    }
    
    [RelayCommand]
    private void LibrarySelectionChanged()
    {
        if (SelectedLibraryGame != null)
            SelectedAvailableGame = null;
        
        SelectedGame = SelectedLibraryGame;
        LibraryGameStatsVisible = true;
    }

    /// <summary>
    /// Fills in placeholder display values only and assigns no services, so any member that reaches
    /// a service cannot run from this instance.
    /// </summary>
    public GameWindowViewModel()
    {
        _userName = "Username";
        _libraryGames = new ObservableCollection<LibraryGame>();
        _availableGames = new ObservableCollection<AvailableGame>()
        {
            (new AvailableGame() 
            { 
                Name = "TestView",
            }),
        };
        _isImageLoading = true;
        _gameButtonText = string.Empty;
        _progressValue = 0;
        
    }

    public GameWindowViewModel(IAccountService accountService, IDownloadManagerService downloadManagerService, ISettingsService settingsService, ILaunchGameService launchGameService)
    {
        _userName = "Username";
        _libraryGames = new ObservableCollection<LibraryGame>();
        _availableGames = new ObservableCollection<AvailableGame>() { (new AvailableGame() 
        { 
            Name = "TestView",
        }), };
        _isImageLoading = true;
        _gameButtonText = string.Empty;
        _progressValue = 0;
        
        _accountService = accountService;
        _downloadManagerService = downloadManagerService;
        _settingsService = settingsService;
        _launchGameService = launchGameService;
        
        // Requires the account service to already hold user data; a null UserData throws here.
        UserName = "Hello, " + _accountService.UserData.UserName + "!";
        
        // Drops the placeholder entry so that only loaded games appear.
        AvailableGames.Clear();
        // Routes every change of SelectedGame into the button text update.
        PropertyChanged += SelectedGameOnPropertyChanged;

        // A failure while loading is logged rather than lost in the unobserved task.
        UpdateGamesList().ContinueWith(
            task => SketchyLogger.Log().Error(task.Exception, "Loading the games list failed"),
            TaskContinuationOptions.OnlyOnFaulted);
    }

    private void SelectedGameOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(SelectedGame))
        {
            SetGameButtonText();
        }
    }

    /// <summary>
    /// When SelectedGame matches neither type, for example null, the previous text stays unchanged.
    /// </summary>
    private void SetGameButtonText()
    {
        if (SelectedGame is AvailableGame)
            GameButtonText = "Download";

        if (SelectedGame is LibraryGame)
            GameButtonText = "Play";
    }

    [RelayCommand]
    private void GameButtonClick()
    {
        if (SelectedGame is AvailableGame)
        {
            DownloadGame();
        }

        if (SelectedGame is LibraryGame)
        {
            StartGame();
        }
            
    }

    private void DownloadGame()
    {
        if (SelectedGame is AvailableGame selectedGame)
        {
            // The archive file name is the game name with ".zip" appended, so "Chess" downloads as
            // "Chess.zip".
            DownloadItem download = new()
            {
                FileName = selectedGame.Name + ".zip",
                Url = selectedGame.DownloadUrl,
                Name = selectedGame.Name,
                GameGuid = selectedGame.Guid,
            };
            
            // Disables the game's button for the length of the download; the cancel handler turns
            // it back on by Guid.
            SelectedGame.ButtonActive = false;
            
            _downloadManagerService.AddDownload(download);

            // Removing before adding keeps exactly one cancel and one install handler however many
            // downloads are started. Otherwise each completed install would run the remove-and-add
            // once per earlier download.
            _downloadManagerService.NotifyOnDownloadCanceled -= DownloadManagerServiceOnNotifyOnDownloadCanceled;
            _downloadManagerService.NotifyOnDownloadCanceled += DownloadManagerServiceOnNotifyOnDownloadCanceled;
            _downloadManagerService.NotifyOnInstallCompleted -= DownloadManagerServiceOnNotifyOnInstallCompleted;
            _downloadManagerService.NotifyOnInstallCompleted += DownloadManagerServiceOnNotifyOnInstallCompleted;
        }
    }

    private void DownloadManagerServiceOnNotifyOnDownloadCanceled(object? sender, DownloadItem e)
    {
        // Every available game whose Guid matches the cancelled download is re-enabled.
        foreach (var game in AvailableGames)
        {
            if (e.GameGuid == game.Guid)
            {
                game.ButtonActive = true;
            }
        }
    }

    private void DownloadManagerServiceOnNotifyOnInstallCompleted(object? sender, LibraryGame e)
    {
        // Single throws unless exactly one available game carries the installed game's Guid.
        AvailableGame itemToRemove = AvailableGames.Single(g => g.Guid == e.Guid);
        AvailableGames.Remove(itemToRemove);
        LibraryGames.Add(e);
    }


    private void StartGame()
    {
        // Launches from SelectedLibraryGame, which matches SelectedGame whenever the library list
        // made the last selection.
        if (SelectedLibraryGame is {} gameToLaunch)
        {
            // A fresh local handler is subscribed for each launch and removes itself when its game
            // exits, so each exit updates only the game it launched.
            _launchGameService.GameExited += GameExited;

            gameToLaunch.LastTimePlayed = DateTime.Now;
            // The returned task is not awaited, so this method returns at once and the window is
            // minimised while the game starts.
            _launchGameService.RunGameAsync(gameToLaunch.GameExecutablePath, null);
            SetWindowState(WindowState.Minimized);
            
            
            void GameExited(object? sender, TimeSpan e)
            {
                // The reported run time is added to the total; a 90-second session on a game at 1
                // hour gives 1 hour 1 minute 30 seconds.
                gameToLaunch.TotalTimePlayed += e;
                SetWindowState(WindowState.Normal);
                
                Console.WriteLine(gameToLaunch.Name + " ran for " + e.TotalSeconds + " seconds");

                // Drops the captured reference once the session has been recorded.
                gameToLaunch = null!;
                _launchGameService.GameExited -= GameExited;
            }            
        }
    }

    /// <summary>
    /// Has an effect only under a classic desktop lifetime with a main window; otherwise nothing
    /// changes.
    /// </summary>
    private static void SetWindowState(WindowState windowState)
    {
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            if (desktop.MainWindow != null)
            {
                desktop.MainWindow.WindowState = windowState;
            }
        }
    }
    
    private async Task UpdateGamesList()
    {
        // A store that cannot be reached offers no games, and the library is still shown.
        var games = await _accountService.GetStoreGames() ?? [];

        if (games.Count < 0) return;

        var availableGames = new ObservableCollection<AvailableGame>();
        
        foreach (var game in games)
        {
            // A store game already present in the library is not offered for download; instead its
            // saved background and icon URLs are brought up to date from the store's values.
            if (_settingsService.Settings.LibraryGames.Any(g => g.Guid == game.guid))
            {
                foreach (var item in _settingsService.Settings.LibraryGames)
                {
                    if (item.Guid == game.guid)
                    {
                        if (item.BackgroundUrl != game.backgroundUrl)
                            item.BackgroundUrl = game.backgroundUrl;

                        if (item.IconUrl != game.gameIconUrl)
                            item.IconUrl = game.gameIconUrl;
                    }
                }
                continue;
            }

            // New entries start with an enabled button so that they can be downloaded at once.
            availableGames.Add(new AvailableGame()
            {
                Name = game.name, 
                BackgroundUrl = game.backgroundUrl,
                DownloadUrl = game.downloadUrl,
                IconUrl = game.gameIconUrl,
                Guid = game.guid,
                Version = game.version,
                ButtonActive = true,
            });
        }

        // The whole collection is replaced in one assignment rather than filled in place, so views
        // bound to it see a single change.
        AvailableGames = availableGames;
        LibraryGames = _settingsService.Settings.LibraryGames;

        // The first library game is preferred; the first available game is selected only when the
        // library is empty.
        if (LibraryGames.Count > 0)
            SelectedLibraryGame = LibraryGames.FirstOrDefault();
        else if (AvailableGames.Count > 0)
            SelectedAvailableGame = AvailableGames.FirstOrDefault();
        
        // Selecting an item above sets only that list's property, while SelectedGame changes only
        // through the selection commands, so the button text is refreshed here directly.
        SetGameButtonText();
    }
}
