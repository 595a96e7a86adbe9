using Serilog;

namespace SketchyLibrary.Services.Logger;

public static class SketchyLogger
{
	private static readonly Lazy<ILogger> Logger = new(() => new LoggerConfiguration()
		.WriteTo.Console()
		.WriteTo.File(Path.Combine(SketchyHelpers.AppDataDirectory, "Logs", "log-.txt"),
			rollingInterval: RollingInterval.Day, shared: true)
		.CreateLogger());

	/// <summary>
	/// One logger for the process, writing to the console and to the app data's Logs folder.
	/// </summary>
	public static ILogger Log() => Logger.Value;
}
