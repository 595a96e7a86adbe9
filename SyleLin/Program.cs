using System;
using System.Diagnostics;
using Avalonia;
using SketchyLibrary.Services.Crash;

namespace SyleLin;

sealed class Program
{
	// Initialization code. Don't use any Avalonia, third-party APIs or any
	// SynchronizationContext-reliant code before AppMain is called: things aren't initialized
	// yet and stuff might break.
	[STAThread]
	public static void Main(string[] args)
	{
		try
		{
			BuildAvaloniaApp()
				.StartWithClassicDesktopLifetime(args);
		}
		catch (Exception ex)
		{
			// This is read before SetCrashData overwrites it.
			var crashData = CrashService.GetCrashData();
			CrashService.SetCrashData(ex);
			// If the previous crash was under 10 seconds ago, restarting would just loop.
			if (crashData is null || crashData.CrashDate < DateTimeOffset.UtcNow - TimeSpan.FromSeconds(10))
			{
				// A failed restart is ignored, because the crash is already stored.
				try
				{
					if (Environment.ProcessPath is not null)
						Process.Start(Environment.ProcessPath);
				}
				catch (Exception)
				{
				}
			}
		}
	}

	// Avalonia configuration, don't remove; also used by visual designer.
	public static AppBuilder BuildAvaloniaApp()
		=> AppBuilder.Configure<App>()
			.UsePlatformDetect()
			.WithInterFont()
			.LogToTrace();
}
