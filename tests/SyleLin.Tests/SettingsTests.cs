/*
 * Checks the settings pages through their view models and views: each page's view and option rows,
 * the titled check box, profile deletion, the update check with its message box, and the Linux
 * page's wine and Proton information. Views are shown in headless windows, and message boxes are
 * answered by a class handler that closes them as they open. PATH and SYLELIN_API_URL are changed
 * to steer what the pages find.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CustomMessageBox.Avalonia;
using Microsoft.Extensions.DependencyInjection;
using SketchyLibrary;
using SyleLin.Controls;
using SyleLin.Services;
using SyleLin.ViewModels;
using SyleLin.ViewModels.Settings;
using SyleLin.Views.Settings;

namespace SyleLin.Tests;

public class SettingsTests
{
	[AvaloniaFact]
	public async Task Each_settings_page_opens_in_its_view_with_a_row_template_for_each_class()
	{
		var settings = (await StandIn.SignedIn()).GetRequiredService<SettingsViewModel>();
		var window = new Window();
		window.Show();
		// The part each option row's class shows beside its title.
		var part = new Dictionary<string, string>
		{
			["Checkbox"] = "CheckBox", ["TextOnly"] = "SelectableText", ["TextOnlyNonSelectable"] = "PlainText",
			["ButtonWarning"] = "WarningButton", ["ButtonCheckForUpdate"] = "LoadingButton"
		};
		// Collects the row classes met on any page, so the last check shows that every class in
		// part is used somewhere.
		var classesSeen = new HashSet<string>();

		Assert.True(settings.IsLinux);
		Assert.IsType<SettingsGeneralViewModel>(settings.CurrentPage);
		var pages = new (System.Windows.Input.ICommand Command, Type View)[]
		{
			(settings.ShowGeneralCommand, typeof(SettingsGeneralView)), (settings.ShowProfileCommand, typeof(SettingsProfileView)),
			(settings.ShowUpdatesCommand, typeof(SettingsUpdatesView)), (settings.ShowNetworkCommand, typeof(SettingsNetworkView)),
			(settings.ShowLibraryCommand, typeof(SettingsLibraryView)), (settings.ShowLinuxCommand, typeof(SettingsLinuxView))
		};
		foreach (var (command, viewType) in pages)
		{
			// Each command must replace CurrentPage, and ViewLocator must map the new view model
			// to the expected view.
			var before = settings.CurrentPage;
			command.Execute(null);
			Assert.NotSame(before, settings.CurrentPage);
			var view = new ViewLocator().Build(settings.CurrentPage)!;
			Assert.IsType(viewType, view);
			view.DataContext = settings.CurrentPage;
			window.Content = view;
			// The layout pass applies the templates, so the rows' inner parts are in the visual
			// tree.
			window.UpdateLayout();
			foreach (var row in view.GetVisualDescendants().OfType<SettingsMenuOptionControl>())
			{
				// Of a row's parts named in part, exactly one may be visible, and it must be the
				// one its first class calls for.
				var shown = row.GetVisualDescendants().OfType<Control>().Where(c => part.ContainsValue(c.Name ?? "") && c.IsVisible);
				Assert.Equal(part[row.Classes[0]], Assert.Single(shown).Name);
				classesSeen.Add(row.Classes[0]);
			}
		}
		// Both sides are ordered so the check compares them as sets, since the HashSet has no
		// fixed order.
		Assert.Equal(part.Keys.Order(), classesSeen.Order());
	}

	[AvaloniaFact]
	public void Titled_check_box_reads_back_the_users_click()
	{
		var row = new TitledCheckBoxControl { Checked = true };
		var window = new Window { Content = row };
		window.Show();
		var box = row.GetVisualDescendants().OfType<CheckBox>().Single();
		var middle = box.TranslatePoint(new Point(box.Bounds.Width / 2, box.Bounds.Height / 2), window)!.Value;

		window.MouseDown(middle, MouseButton.Left);
		window.MouseUp(middle, MouseButton.Left);

		// One click unchecks the box, and the control's Checked property follows it.
		Assert.False(box.IsChecked);
		Assert.False(row.Checked);
	}

	[AvaloniaFact]
	public async Task Profile_shows_the_user_id_and_delete_resets_the_settings_and_the_token()
	{
		// With rememberMe on, deleting the profile must clear the stored token and write
		// RememberMe as false.
		var services = await StandIn.SignedIn(rememberMe: true);
		var profile = services.GetRequiredService<SettingsProfileViewModel>();
		Assert.Equal(services.GetRequiredService<IAccountService>().UserData.Id, profile.Uuid);
		Assert.True(Guid.TryParse(profile.Uuid, out _));

		profile.DeleteProfileCommand.Execute(null);

		Assert.Null(services.GetRequiredService<ITokenStorage>().Load());
		// The text match depends on the settings file being written with a space after the colon.
		Assert.Contains("\"RememberMe\": false", File.ReadAllText(Path.Combine(SketchyHelpers.AppDataDirectory, "settings.json")));
	}

	[AvaloniaFact]
	public async Task Updates_asks_only_for_a_newer_version_and_No_resets_the_button()
	{
		var services = await StandIn.SignedIn();
		var current = services.GetRequiredService<ISettingsService>().Settings;
		string? asked = null;
		using var answerNo = Window.WindowOpenedEvent.AddClassHandler<MessageBox>((box, _) =>
		{
			// The question is the first TextBlock in the box's StackPanel; closing is posted so it
			// runs after the open event, and closing the box answers No.
			asked = ((TextBlock)((StackPanel)box.Content!).Children[0]).Text;
			Dispatcher.UIThread.Post(box.Close);
		});

		async Task<SettingsUpdatesViewModel> Check(string version)
		{
			// Version is set before the view model is resolved, and CurrentVersionText must show
			// it.
			current.Version = version;
			var updates = services.GetRequiredService<SettingsUpdatesViewModel>();
			Assert.Equal("CurrentVersion: " + version, updates.CurrentVersionText);
			await updates.LoadingButtonClickCommand.ExecuteAsync(null);
			return updates;
		}

		// The stand-in's latest version is 1.10.0.
		var updates = await Check(StandIn.Latest);
		Assert.Null(asked);
		Assert.True(updates.LoadingButtonEnabled);
		Assert.Equal("Check for updates", updates.LoadingButtonContent);

		updates = await Check("1.9.0");
		// 1.9.0 is older than 1.10.0 because the parts compare as numbers, 9 against 10, although
		// as text "1.9.0" would sort after "1.10.0".
		Assert.Equal("Do you want to update to 1.10.0 now?", asked);
		Assert.True(updates.LoadingButtonEnabled);
		Assert.Equal("Check for updates", updates.LoadingButtonContent);

		// Without a server no update is offered.
		asked = null;
		Environment.SetEnvironmentVariable("SYLELIN_API_URL", StandIn.ClosedAddress());
		updates = await Check("1.9.0");
		Assert.Null(asked);
		Assert.True(updates.LoadingButtonEnabled);
	}

	[Fact]
	public void Linux_page_shows_the_wine_version_and_the_proton_folders_or_not_installed()
	{
		var home = StandIn.NewHome();
		var path = Environment.GetEnvironmentVariable("PATH");
		try
		{
			// A PATH holding only the new home finds no wine, so all three read Not installed.
			Environment.SetEnvironmentVariable("PATH", home);
			var none = new SettingsLinuxViewModel();
			Assert.Equal(["Not installed", "Not installed", "Not installed"], [none.WineInformation, none.ProtonInformation, none.ProtonGeInformation]);

			Environment.SetEnvironmentVariable("PATH", Path.Combine(StandIn.RepositoryRoot, "stubs", "bin") + ":" + path);
			// Proton folders are looked for under steam/steamapps/common and GE-Proton under
			// root/compatibilitytools.d, both inside ~/.steam; Some Game is not a Proton folder
			// and must be left out.
			foreach (var folder in new[] { "steam/steamapps/common/Proton 9.0", "steam/steamapps/common/Proton - Experimental",
				         "steam/steamapps/common/Some Game", "root/compatibilitytools.d/GE-Proton9-20" })
				Directory.CreateDirectory(Path.Combine(home, ".steam", folder));
			var linux = new SettingsLinuxViewModel();
			Assert.Equal("wine-9.0 (stand-in)", linux.WineInformation);
			// The Proton names are joined by a comma and a space, with Proton - Experimental
			// before Proton 9.0.
			Assert.Equal("Proton - Experimental, Proton 9.0", linux.ProtonInformation);
			Assert.Equal("GE-Proton9-20", linux.ProtonGeInformation);
		}
		finally
		{
			Environment.SetEnvironmentVariable("PATH", path);
		}
	}
}
