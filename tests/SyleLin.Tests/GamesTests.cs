/*
 * Drives the games page, the download bar and the download service of a signed-in session through
 * their view models and, where the bar's queue needs it, through pointer clicks on a headless
 * window. GamesPage shows the main window and waits until the three store games are split between
 * the store and library lists. Download selects a store game and presses the page's button, and
 * the tests then poll with StandIn.Until for list changes or for files under the app data folder.
 * Archive gives the path a download writes to before it is unpacked, so its size and whether it
 * exists show if a download is running, paused or done. The last test calls the progress text
 * formatter directly.
 */
using System.Globalization;
using Downloader;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using SketchyLibrary;
using SketchyLibrary.Models;
using SyleLin.Controls;
using SyleLin.Models;
using SyleLin.Services;
using SyleLin.Services.Download;
using SyleLin.ViewModels;
using SyleLin.Views;

namespace SyleLin.Tests;

public class GamesTests
{
	/// <summary>
	/// The main window's games page and download bar, with the store list loaded.
	/// </summary>
	private static async Task<(GameWindowViewModel Page, DownloadManagerViewModel Bar, Window Window)> GamesPage(IServiceProvider services)
	{
		var main = services.GetRequiredService<MainWindowViewModel>();
		// The games page and the download bar are read from the main view model's CurrentPage and
		// StatusContent, and showing a MainWindow bound to it gives the click helpers a visual
		// tree to hit.
		var window = new MainWindow { DataContext = main };
		window.Show();
		var page = (GameWindowViewModel)main.CurrentPage;
		// The sum is waited on rather than AvailableGames alone, because a game already in the
		// library is left out of the store list: with Small owned the lists hold 2 and 1, which
		// still adds up to 3.
		await StandIn.Until(() => page.AvailableGames.Count + page.LibraryGames.Count == 3);
		return (page, (DownloadManagerViewModel)main.StatusContent, window);
	}

	private static AvailableGame Download(GameWindowViewModel page, string name)
	{
		page.SelectedAvailableGame = page.AvailableGames.Single(game => game.Name == name);
		// Checking the button text first makes sure the command below starts a download and does
		// not play a library game; the selection read afterwards is what callers treat as the
		// started game.
		Assert.Equal("Download", page.GameButtonText);
		page.GameButtonClickCommand.Execute(null);
		return page.SelectedAvailableGame;
	}

	/// <summary>
	/// A pointer click on the middle of the button, which goes to whatever the window finds there.
	/// </summary>
	private static async Task Click(Window window, Button button)
	{
		await StandIn.Until(() => button.IsEffectivelyVisible);
		// The layout pass refreshes Bounds, which can be stale right after the button turns
		// visible; the centre is then turned into window coordinates so the window's own hit test
		// picks the control under it.
		window.UpdateLayout();
		var point = button.TranslatePoint(new Point(button.Bounds.Width / 2, button.Bounds.Height / 2), window)!.Value;
		// The pointer is moved over the button before the press and release, as with a real click.
		window.MouseMove(point);
		window.MouseDown(point, MouseButton.Left);
		window.MouseUp(point, MouseButton.Left);
	}

	/// <summary>
	/// Queue rows hold several buttons told apart only by their tool tips; Single fails the test if
	/// a tip matches no button or more than one.
	/// </summary>
	private static Button QueueButton(DownloadQueItemControl item, string tip) =>
		item.GetLogicalDescendants().OfType<Button>().Single(button => (string?)ToolTip.GetTip(button) == tip);

	/// <summary>
	/// Where a download is written before it is unpacked; the tests watch its size and whether it
	/// exists.
	/// </summary>
	private static string Archive(string name) => Path.Combine(SketchyHelpers.AppDataDirectory, "Cache", "Downloads", name + ".zip");

	[AvaloniaFact]
	public async Task Header_switches_pages_and_keeps_one_games_page()
	{
		var services = await StandIn.SignedIn();
		var main = services.GetRequiredService<MainWindowViewModel>();

		var games = Assert.IsType<GameWindowViewModel>(main.CurrentPage);
		Assert.IsType<DownloadManagerViewModel>(main.StatusContent);
		Assert.Equal(services.GetRequiredService<IAccountService>().UserData.ProfilePictureUrl, main.ProfileImageUrl);
		main.ShowSettingsCommand.Execute(null);
		var settings = Assert.IsType<SettingsViewModel>(main.CurrentPage);
		main.ShowGamesCommand.Execute(null);
		// Going back to the games page gives the same instance, so its lists and selection survive
		// a visit to settings, while each ShowSettingsCommand builds a new SettingsViewModel.
		Assert.Same(games, main.CurrentPage);
		main.ShowSettingsCommand.Execute(null);
		Assert.NotSame(settings, main.CurrentPage);
	}

	[AvaloniaFact]
	public async Task Games_page_greets_the_user_and_offers_only_store_games_not_in_the_library()
	{
		var services = await StandIn.SignedIn();
		var accounts = services.GetRequiredService<IAccountService>();
		// The store list is fetched here only to get Small's Guid, so the library entry added
		// below matches it before the page is built.
		await accounts.GetStoreGames();
		var owned = accounts.AvailableGames.Single(game => game.Name == "Small");
		services.GetRequiredService<ISettingsService>().Settings.LibraryGames.Add(new LibraryGame { Name = owned.Name, Guid = owned.Guid });

		var (page, _, _) = await GamesPage(services);

		Assert.Equal($"Hello, {accounts.UserData.UserName}!", page.UserName);
		// Small is owned now, so only the other two store games are offered, and the page opens
		// with the library game selected.
		Assert.Equal(["Large", "Extra"], page.AvailableGames.Select(game => game.Name));
		Assert.Equal("Small", page.SelectedGame.Name);
		Assert.Equal("Play", page.GameButtonText);
		Assert.True(page.LibraryGameStatsVisible);
		// Choosing a store game clears the library selection and hides the library stats, so only
		// one of the two lists holds a selection.
		page.SelectedAvailableGame = page.AvailableGames[0];
		Assert.Equal("Download", page.GameButtonText);
		Assert.Null(page.SelectedLibraryGame);
		Assert.False(page.LibraryGameStatsVisible);
	}

	[AvaloniaFact]
	public async Task Games_page_still_shows_the_library_when_the_store_cannot_be_reached()
	{
		var services = await StandIn.SignedIn();
		services.GetRequiredService<ISettingsService>().Settings.LibraryGames.Add(new LibraryGame { Name = "Owned", Guid = Guid.NewGuid() });
		// The address is changed after sign-in but before the page is resolved, so the page's
		// store request goes to ClosedAddress.
		Environment.SetEnvironmentVariable("SYLELIN_API_URL", StandIn.ClosedAddress());

		var page = services.GetRequiredService<GameWindowViewModel>();

		// Only the library count is waited on: the store list stays empty, and the first library
		// game is still selected.
		await StandIn.Until(() => page.LibraryGames.Count == 1);
		Assert.Empty(page.AvailableGames);
		Assert.Same(page.LibraryGames[0], page.SelectedLibraryGame);
	}

	[AvaloniaFact]
	public async Task Download_installs_the_game_and_moves_it_to_the_library()
	{
		var services = await StandIn.SignedIn();
		var (page, _, _) = await GamesPage(services);

		var game = Download(page, "Small");
		// The store entry's button is already switched off when the command returns.
		Assert.False(game.ButtonActive);
		await StandIn.Until(() => page.LibraryGames.Count == 1);

		var installed = page.LibraryGames.Single();
		// The archive is unpacked into Library/<name> under the app data folder and then deleted,
		// and the game leaves the store list and joins both the page's library and the saved
		// settings.
		Assert.Equal(Path.Combine(SketchyHelpers.AppDataDirectory, "Library", "Small", "Small.exe"), installed.GameExecutablePath);
		Assert.True(File.Exists(installed.GameExecutablePath));
		Assert.False(File.Exists(Archive("Small")));
		Assert.DoesNotContain(game, page.AvailableGames);
		Assert.Contains(installed, services.GetRequiredService<ISettingsService>().Settings.LibraryGames);
	}

	[AvaloniaFact]
	public async Task Download_bar_pauses_resumes_and_cancels_the_download()
	{
		var services = await StandIn.SignedIn();
		var (page, bar, _) = await GamesPage(services);
		var game = Download(page, "Large");
		// A progress text containing "left" means the bar has had at least one progress report for
		// Large.
		await StandIn.Until(() => bar.DownloadProgressText.Contains("left"));
		Assert.Equal("Large", bar.DownloadTitleText);

		bar.PauseDownloadCommand.Execute(null);
		Assert.Equal("Resume", bar.PauseButtonText);
		// The button text flips at once, but the progress text turns to Paused only once the
		// download has stopped, which is why the size is read after waiting for it.
		await StandIn.Until(() => bar.DownloadProgressText == "Paused");
		var size = new FileInfo(Archive("Large")).Length;
		// Half a second with an unchanged archive size shows that pausing stops the writes;
		// resuming is shown by the size growing past the paused value.
		await Task.Delay(500);
		Assert.Equal(size, new FileInfo(Archive("Large")).Length);
		bar.PauseDownloadCommand.Execute(null);
		Assert.Equal("Pause", bar.PauseButtonText);
		await StandIn.Until(() => new FileInfo(Archive("Large")).Length > size);

		bar.CancelDownloadCommand.Execute(null);
		// Cancelling turns the store button back on and empties the queue at once, while the
		// partial archive is deleted later, so its removal is polled.
		Assert.True(game.ButtonActive);
		Assert.Empty(bar.DownloadQueItemControls);
		await StandIn.Until(() => !File.Exists(Archive("Large")));
		Assert.Empty(page.LibraryGames);
	}

	[AvaloniaFact]
	public async Task A_second_download_waits_in_the_queue_where_it_can_be_started_or_removed()
	{
		var services = await StandIn.SignedIn();
		var (page, bar, window) = await GamesPage(services);
		Download(page, "Large");
		// Waiting for Large's archive makes it the running download, so the two added after it
		// stay in the queue and write nothing.
		await StandIn.Until(() => File.Exists(Archive("Large")));
		Download(page, "Small");
		Download(page, "Extra");
		Assert.Equal(["Large", "Small", "Extra"], bar.DownloadQueItemControls.Select(item => item.ItemName));
		Assert.False(File.Exists(Archive("Small")));

		// The download bar's buttons join the visual tree on a layout pass after the bar turns visible.
		Button? queue = null;
		await StandIn.Until(() => (queue = window.GetVisualDescendants().OfType<Button>().SingleOrDefault(button => button.Content as string == "Que")) is not null);
		// The "Que" button opens the queue, whose rows carry the Start and Cancel buttons; Extra
		// is the third row and is removed before it ever starts.
		await Click(window, queue!);
		await Click(window, QueueButton(bar.DownloadQueItemControls[2], "Cancel"));
		Assert.Equal(["Large", "Small"], bar.DownloadQueItemControls.Select(item => item.ItemName));

		// Starting a waiting item pauses the running one, which goes on once the started one is in.
		await Click(window, QueueButton(bar.DownloadQueItemControls[1], "Start"));
		await StandIn.Until(() => page.LibraryGames.Any(game => game.Name == "Small"));
		Assert.DoesNotContain(page.LibraryGames, game => game.Name == "Large");
		// Large goes on only after Small is in, and the emptied queue with no Extra in the library
		// shows the removed item was not started later.
		await StandIn.Until(() => page.LibraryGames.Any(game => game.Name == "Large"));
		Assert.Empty(bar.DownloadQueItemControls);
		Assert.DoesNotContain(page.LibraryGames, game => game.Name == "Extra");
	}

	[AvaloniaFact]
	public async Task Starting_a_waiting_download_while_another_game_installs_installs_both_under_their_own_names()
	{
		var services = await StandIn.SignedIn();
		var (page, bar, _) = await GamesPage(services);
		var manager = services.GetRequiredService<IDownloadManagerService>();
		// Large takes two seconds at the speed limit, so Extra waits in the queue.
		Download(page, "Large");
		Download(page, "Extra");
		// QueItem is the service's entry behind the row, which StartQueItemDownload takes.
		var extra = bar.DownloadQueItemControls.Single(item => item.ItemName == "Extra").QueItem;
		// The user starts the waiting game while the bar shows the first one installing.
		manager.NotifyOnInstallStarted += (_, item) =>
		{
			if (item.Name == "Large") manager.StartQueItemDownload(extra);
		};

		// The handler fires on Large's install start, so Extra is started while Large is being
		// unpacked; both must still land with an executable under a folder of their own name.
		await StandIn.Until(() => page.LibraryGames.Count == 2);
		Assert.All(page.LibraryGames, game => Assert.Equal(Path.Combine(SketchyHelpers.AppDataDirectory, "Library", game.Name!, game.Name + ".exe"), game.GameExecutablePath));
	}

	[AvaloniaFact]
	public async Task Downloads_that_fail_cannot_start_or_cannot_install_leave_the_queue_and_the_next_one_runs()
	{
		var services = await StandIn.SignedIn();
		// The main window's view models listen to the download service, as in the launcher.
		var page = (GameWindowViewModel)services.GetRequiredService<MainWindowViewModel>().CurrentPage;
		// No game is in the library here, so all three store games are listed and each can be
		// looked up by name.
		await StandIn.Until(() => page.AvailableGames.Count == 3);
		var manager = services.GetRequiredService<IDownloadManagerService>();
		var (removed, installed) = (new List<string>(), new List<string>());
		// Every item leaves the queue through NotifyQueItemRemoved, whether it installs or fails,
		// so removed records the order in which the queue was worked through.
		manager.NotifyQueItemRemoved += (_, item) => removed.Add(item.Name);
		manager.NotifyOnInstallCompleted += (_, game) => installed.Add(game.Name!);
		DownloadItem Game(string name, string? url = null)
		{
			var game = page.AvailableGames.Single(game => game.Name == name);
			// The item carries the store game's Guid; a given url replaces its DownloadUrl.
			return new DownloadItem { Name = name, FileName = name + ".zip", Url = url ?? game.DownloadUrl!, GameGuid = game.Guid };
		}
		// The launcher's own Linux archive for StandIn.Latest, which the test treats, as the name
		// says, as holding no game executable.
		var noExecutable = $"{AccountService.RequestUrl}/files/launcher/{StandIn.Latest}-linux.zip";

		// Large runs for two seconds at the speed limit, so the others wait in the queue behind it.
		manager.AddDownload(Game("Large"));
		// The next four items each fail in a different way: an address that is not a URL, a server
		// that refuses, an archive Small's install cannot use, and an item with a folder but no
		// FileName.
		manager.AddDownload(new DownloadItem { Name = "Bad address", FileName = "Bad.zip", Url = "not an address" });
		manager.AddDownload(new DownloadItem { Name = "No server", FileName = "Closed.zip", Url = StandIn.ClosedAddress() + "/Closed.zip" });
		manager.AddDownload(Game("Small", noExecutable));
		manager.AddDownload(new DownloadItem { Name = "No file name", FolderPath = Directory.CreateTempSubdirectory().FullName, Url = noExecutable });
		manager.AddDownload(Game("Extra"));

		await StandIn.Until(() => removed.Count == 6);
		// Removal follows the order of adding even for failures, and only Large and Extra, the two
		// with their store archives, finish an install.
		Assert.Equal(["Large", "Bad address", "No server", "Small", "No file name", "Extra"], removed);
		Assert.Equal(["Large", "Extra"], installed);
	}

	[AvaloniaFact]
	public async Task Play_runs_the_game_through_wine_and_adds_the_session_to_its_time()
	{
		StandIn.EnsureDisplay();
		var path = Environment.GetEnvironmentVariable("PATH");
		// Putting stubs/bin first on PATH makes its wine the one the launcher runs; the old value
		// is kept in path for the finally block.
		Environment.SetEnvironmentVariable("PATH", Path.Combine(StandIn.RepositoryRoot, "stubs", "bin") + ":" + path);
		Environment.SetEnvironmentVariable("WINE_STANDIN_SECONDS", "1");
		try
		{
			var services = await StandIn.SignedIn();
			var (page, _, _) = await GamesPage(services);
			Download(page, "Small");
			await StandIn.Until(() => page.LibraryGames.Count == 1);
			var game = page.SelectedLibraryGame = page.LibraryGames[0];
			Assert.Equal("Play", page.GameButtonText);

			page.GameButtonClickCommand.Execute(null);
			// LastTimePlayed is set as soon as the command starts the game, while TotalTimePlayed
			// grows only after the process exits, so it is polled.
			Assert.InRange(game.LastTimePlayed, DateTime.Now.AddMinutes(-1), DateTime.Now);
			await StandIn.Until(() => game.TotalTimePlayed > TimeSpan.Zero);
			// The session must count at least one second and at most ten.
			Assert.InRange(game.TotalTimePlayed.TotalSeconds, 1, 10);
		}
		finally
		{
			Environment.SetEnvironmentVariable("PATH", path);
		}
	}

	[Fact]
	public void Download_text_shows_time_left_in_seconds_or_minutes_sizes_in_units_and_paused()
	{
		// The expected strings use a dot as decimal separator, so the culture is fixed to
		// invariant before formatting.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		// UpdateTitleInfo works without the constructor's dependency, so null is passed.
		var service = new DownloadManagerService(null!);
		const long megabyte = 1024 * 1024;
		DownloadProgressChangedEventArgs Progress(long received) => new()
		{
			TotalBytesToReceive = 100 * megabyte,
			ReceivedBytesSize = received,
			BytesPerSecondSpeed = 1536,
			AverageBytesPerSecondSpeed = megabyte
		};

		// 10 MB of 100 MB leaves 90 MB; at the 1 MB/s average that is 90 s, shown as 1 minutes, so
		// time left comes from the average speed and is cut down to whole minutes. 1536 B/s shows
		// as 1.5KB/s and the average as 1024KB/s.
		Assert.Equal("1 minutes left   -  1.5KB/s (avg: 1024KB/s)  -  [10MB of 100MB]   ", service.UpdateTitleInfo(Progress(10 * megabyte), false));
		// At 70 MB, 30 MB are left, 30 s at the average speed, which is under a minute and so
		// shown in seconds.
		Assert.StartsWith("30 seconds left", service.UpdateTitleInfo(Progress(70 * megabyte), false));
		// When paused the whole text is Paused, whatever the progress.
		Assert.Equal("Paused", service.UpdateTitleInfo(Progress(10 * megabyte), true));
	}
}
