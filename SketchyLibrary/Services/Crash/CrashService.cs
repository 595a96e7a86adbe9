using System.Text.Json;

namespace SketchyLibrary.Services.Crash;

public record CrashData(DateTimeOffset CrashDate, string ErrorMessage, string? StackTrace);

/// <summary>
/// Keeps one crash record in the app data folder, shared by the launcher and the updater.
/// </summary>
public static class CrashService
{
	private static string CrashFilePath => Path.Combine(SketchyHelpers.AppDataDirectory, "crash.json");

	public static void SetCrashData(Exception exception)
	{
		Directory.CreateDirectory(SketchyHelpers.AppDataDirectory);
		var crashData = new CrashData(DateTimeOffset.UtcNow, exception.Message, exception.StackTrace);
		File.WriteAllText(CrashFilePath, JsonSerializer.Serialize(crashData));
	}

	public static CrashData? GetCrashData() =>
		File.Exists(CrashFilePath) ? JsonSerializer.Deserialize<CrashData>(File.ReadAllText(CrashFilePath)) : null;

	public static void ClearCrashData() => File.Delete(CrashFilePath);
}
