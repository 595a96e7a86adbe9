/*
 * Gathers, when the view model is constructed, the output of wine --version and the Proton folder
 * names under the user's .steam folder. Each becomes display text or Not installed, and nothing is
 * refreshed afterwards.
 */
using System.Diagnostics;

namespace SyleLin.ViewModels.Settings;

/// <summary>
/// What is installed to run Windows games: Wine, and the Proton builds that Steam keeps.
/// </summary>
public class SettingsLinuxViewModel : ViewModelBase
{
	private const string NotInstalled = "Not installed";

	public string WineInformation { get; } = ReadWineVersion();

	public string ProtonInformation { get; } =
		FolderNames(Path.Combine(SteamFolder, "steam", "steamapps", "common"), "Proton*");

	public string ProtonGeInformation { get; } =
		FolderNames(Path.Combine(SteamFolder, "root", "compatibilitytools.d"), "*");

	private static string SteamFolder =>
		Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".steam");

	private static string FolderNames(string folder, string pattern)
	{
		// Names are sorted and joined, so folders Proton-b and Proton-a give "Proton-a, Proton-b".
		// A missing folder or no match gives Not installed.
		var names = Directory.Exists(folder) ? Directory.GetDirectories(folder, pattern).Select(Path.GetFileName).Order().ToList() : [];
		return names.Count > 0 ? string.Join(", ", names) : NotInstalled;
	}

	private static string ReadWineVersion()
	{
		try
		{
			using var wine = Process.Start(new ProcessStartInfo("wine", "--version") { RedirectStandardOutput = true })!;
			// Output is read to the end before WaitForExit, which keeps a full output pipe from
			// stalling the wait.
			var version = wine.StandardOutput.ReadToEnd().Trim();
			wine.WaitForExit();
			return wine.ExitCode == 0 && version.Length > 0 ? version : NotInstalled;
		}
		catch (Exception)
		{
			// No wine on PATH.
			return NotInstalled;
		}
	}
}
