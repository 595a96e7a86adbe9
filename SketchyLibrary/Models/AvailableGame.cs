namespace SketchyLibrary.Models;

/// <summary>
/// A store game that can be downloaded.
/// </summary>
public class AvailableGame : Game
{
	public int Id { get; set; }
	public string? DownloadUrl { get; set; }
}
