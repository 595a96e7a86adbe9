using System.Collections.ObjectModel;
using System.Reflection;
using System.Text.Json.Serialization;

namespace SketchyLibrary.Models;

public class AppSettings
{
	public ObservableCollection<LibraryGame> LibraryGames { get; set; } = [];

	/// <summary>
	/// The running launcher's assembly version, such as 1.0.0; it is not stored with the settings.
	/// </summary>
	[JsonIgnore]
	public string Version { get; set; } = Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "0.0.0";

	public bool RememberMe { get; set; }
}
