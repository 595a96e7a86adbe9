using CommunityToolkit.Mvvm.ComponentModel;

namespace SketchyLibrary.Models;

/// <summary>
/// An installed game, kept in the settings with its play times.
/// </summary>
public partial class LibraryGame : Game
{
	[ObservableProperty] private DateTime _lastTimePlayed;
	[ObservableProperty] private TimeSpan _totalTimePlayed;
	public string InstallDirectoryPath { get; set; } = string.Empty;
	public string GameExecutablePath { get; set; } = string.Empty;
}
