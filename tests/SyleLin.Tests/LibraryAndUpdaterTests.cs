/*
 * Checks the zip helper, the crash record store, and the updater and launcher programs, the last
 * two run as child processes from the test output folder. Archive builds a small zip in a
 * temporary folder, and Run starts a program from that folder and collects its exit code and
 * output. Each test that touches crash records first calls StandIn.NewHome, so the app data folder
 * starts out empty.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using SketchyLibrary;
using SketchyLibrary.Services.Crash;

namespace SyleLin.Tests;

public class LibraryAndUpdaterTests
{
	private static string Archive(params (string Name, string Text)[] entries)
	{
		var path = Path.Combine(Directory.CreateTempSubdirectory("archive").FullName, "archive.zip");
		// The archive is written out when zip is disposed as the method returns, so the returned
		// path names a finished file.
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
		// Output is read to the end before WaitForExit, so a child that fills the pipe cannot
		// block while the test waits for it to exit.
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

		// The last argument lets the old a.txt be overwritten; the nested entry's folder is
		// created on the way.
		await zip.ExtractAsync(Archive(("a.txt", "new"), ("folder/b.txt", "b")), destination, true);

		Assert.Equal("new", File.ReadAllText(Path.Combine(destination, "a.txt")));
		Assert.Equal("b", File.ReadAllText(Path.Combine(destination, "folder", "b.txt")));
		// One report per entry: with two entries the helper reports 50 then 100 percent.
		Assert.Equal([50.0, 100.0], progress);
	}

	[Fact]
	public void CrashService_keeps_the_last_record_until_cleared_in_the_app_data_folder()
	{
		var home = StandIn.NewHome();
		// The app data folder follows the home NewHome returns, which gives each test its own
		// crash record.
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
		// The record keeps the thrown exception's stack trace, which names this method.
		Assert.Contains(nameof(CrashService_keeps_the_last_record_until_cleared_in_the_app_data_folder), CrashService.GetCrashData()!.StackTrace);

		// A second record replaces the first rather than adding to it, and its CrashDate is in
		// UTC.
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
		// A unique entry name keeps the unpacked file apart from anything already in the output
		// folder; it is deleted at the end.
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
		// Each launcher connects once to this display, which closes the connection, so its start throws.
		using var display = new TcpListener(IPAddress.Loopback, 0);
		display.Start();
		var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "SyleLin"));
		// X11 display N listens on TCP port 6000 + N, so subtracting 6000 from the listener's port
		// points the launcher's display connection at it.
		start.Environment["DISPLAY"] = $"127.0.0.1:{((IPEndPoint)display.LocalEndpoint).Port - 6000}";
		using var launcher = Process.Start(start)!;

		// Waiting connections stay queued, so none is missed. The restarted launcher finds a record
		// under 10 s old and does not restart: a third start would come soon after the second.
		var starts = 0;
		while (starts < 3)
		{
			// The first two starts get 30 s each; a third gets only 5 s, and a timeout ends the
			// loop.
			using var wait = new CancellationTokenSource(TimeSpan.FromSeconds(starts < 2 ? 30 : 5));
			try
			{
				using var connection = await display.AcceptTcpClientAsync(wait.Token);
				// The first launcher stored its record before it started the second, which waits on this connection.
				if (++starts == 2) Assert.Equal("XOpenDisplay failed", CrashService.GetCrashData()!.ErrorMessage);
			}
			catch (OperationCanceledException) { break; }
		}
		Assert.Equal(2, starts);
	}
}
