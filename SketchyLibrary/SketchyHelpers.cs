namespace SketchyLibrary;

public static class SketchyHelpers
{
	/// <summary>
	/// The launcher's folder under the user's application-data folder, shared by the launcher and
	/// its updater. It is read on every call, so HOME or XDG_CONFIG_HOME move it, and it is given
	/// even before the application-data folder exists.
	/// </summary>
	public static string AppDataDirectory => Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify),
		"SyleLin");
}
