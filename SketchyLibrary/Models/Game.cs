using CommunityToolkit.Mvvm.ComponentModel;

namespace SketchyLibrary.Models;

public partial class Game : ObservableObject
{
	public string? Name { get; set; }
	public Guid Guid { get; set; }
	public string? Version { get; set; }
	public string? BackgroundUrl { get; set; }
	public string? IconUrl { get; set; }

	/// <summary>
	/// Whether the game's action button can be used; the view follows its changes.
	/// </summary>
	[ObservableProperty] private bool _buttonActive = true;
}
