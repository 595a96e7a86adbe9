using System.Diagnostics;
using System.IO.Compression;
using System.Text.Json;
using SketchyLibrary;
using SketchyLibrary.Services.Crash;

namespace SyleLin.Tests;

public class LibraryAndUpdaterTests
{
	private static string Archive(params (string Name, string Text)[] entries)
	{
		var path = Path.Combine(Directory.CreateTempSubdirectory("archive").FullName, "archive.zip");
		using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
		foreach (var (name, text) in entries)
		{
			using var writer = new StreamWriter(zip.CreateEntry(name).Open());
			writer.Write(text);
		}
		return path;
	}

	private static (int ExitCode, string Output) Run(string program, params string[] arguments)
	{
		var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, program), arguments) { RedirectStandardOutput = true };
		using var process = Process.Start(start)!;
		var output = process.StandardOutput.ReadToEnd();
		process.WaitForExit();
		return (process.ExitCode, output);
	}

	[Fact]
	public async Task ZipHelper_unpacks_every_entry_over_old_files_and_reports_progress()
	{
		var destination = Directory.CreateTempSubdirectory("unpacked").FullName;
		File.WriteAllText(Path.Combine(destination, "a.txt"), "old");
		var progress = new List<double>();
		var zip = new ZipHelper();
		zip.UnzipProgressChanged += (_, percent) => progress.Add(percent);

		await zip.ExtractAsync(Archive(("a.txt", "new"), ("folder/b.txt", "b")), destination, true);

		Assert.Equal("new", File.ReadAllText(Path.Combine(destination, "a.txt")));
		Assert.Equal("b", File.ReadAllText(Path.Combine(destination, "folder", "b.txt")));
		Assert.Equal([50.0, 100.0], progress);
	}

	[Fact]
	public void CrashService_keeps_the_last_record_until_cleared_in_the_app_data_folder()
	{
		var home = StandIn.NewHome();
		Assert.Equal(Path.Combine(home, ".config", "SyleLin"), SketchyHelpers.AppDataDirectory);
		Assert.Null(CrashService.GetCrashData());
		try
		{
			throw new InvalidOperationException("first");
		}
		catch (Exception exception)
		{
			CrashService.SetCrashData(exception);
		}
		Assert.Contains(nameof(CrashService_keeps_the_last_record_until_cleared_in_the_app_data_folder), CrashService.GetCrashData()!.StackTrace);

		CrashService.SetCrashData(new Exception("second"));
		var record = CrashService.GetCrashData()!;
		Assert.Equal("second", record.ErrorMessage);
		Assert.InRange(record.CrashDate, DateTimeOffset.UtcNow.AddMinutes(-1), DateTimeOffset.UtcNow);

		CrashService.ClearCrashData();
		Assert.Null(CrashService.GetCrashData());
	}

	[Fact]
	public void Updater_unpacks_the_archive_over_its_own_folder()
	{
		StandIn.NewHome();
		var name = $"update-{Guid.NewGuid():N}.txt";
		var unpacked = Path.Combine(AppContext.BaseDirectory, name);

		var (exitCode, _) = Run("updater", Archive((name, "1.1.0")));

		Assert.Equal(0, exitCode);
		Assert.Equal("1.1.0", File.ReadAllText(unpacked));
		File.Delete(unpacked);
	}

	[Fact]
	public void Updater_without_an_archive_exits_1()
	{
		StandIn.NewHome();
		var (exitCode, output) = Run("updater");
		Assert.Equal(1, exitCode);
		Assert.Contains("Missing zip path.", output);
	}

	[Fact]
	public void Updater_with_a_bad_archive_stores_a_crash_record_and_exits_2()
	{
		StandIn.NewHome();
		var bad = Path.GetTempFileName();
		File.WriteAllText(bad, "not an archive");

		Assert.Equal(2, Run("updater", bad).ExitCode);
		Assert.NotNull(CrashService.GetCrashData());
	}

	[Fact]
	public async Task A_crash_at_start_is_stored_and_restarts_the_launcher_once()
	{
		StandIn.NewHome();
		var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "SyleLin")) { RedirectStandardError = true };
		// Without a display the start throws.
		start.Environment["DISPLAY"] = "";
		// Each crash writes its record, and the restart starts before the first process exits: watch from the start.
		var crashDates = new HashSet<DateTimeOffset>();
		int Watch()
		{
			try { if (CrashService.GetCrashData() is { } record) crashDates.Add(record.CrashDate); }
			catch (JsonException) { } // read while a launcher was writing it
			return crashDates.Count;
		}
		using var launcher = Process.Start(start)!;
		await StandIn.Until(() => Watch() >= 2 && launcher.HasExited);

		// The restarted launcher crashes too; it finds a record under 10 s old and does not restart.
		var quietUntil = DateTime.UtcNow.AddSeconds(5);
		await StandIn.Until(() => Watch() > 2 || DateTime.UtcNow > quietUntil);
		Assert.Equal(2, crashDates.Count);
	}
}
