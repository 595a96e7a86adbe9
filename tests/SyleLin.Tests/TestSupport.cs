using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Headless;
using GameLauncherApi;
using Microsoft.Extensions.DependencyInjection;
using SyleLin.Services;
using SyleLin.ViewModels;
using SyleLin.ViewModels.Login;
using SyleLin.Views;

[assembly: AvaloniaTestApplication(typeof(SyleLin.Tests.TestApp))]
// The tests share HOME, XDG_CONFIG_HOME and SYLELIN_API_URL, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyleLin.Tests;

public static class TestApp
{
	public static AppBuilder BuildAvaloniaApp() =>
		AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>
/// The stand-in server, run in this process with small games, and a fresh home folder per test.
/// </summary>
public static class StandIn
{
	public const string Latest = "1.10.0";

	public static readonly string RepositoryRoot = FindRoot(AppContext.BaseDirectory);

	private static readonly Lazy<string> Address = new(Start);

	private static string FindRoot(string folder) =>
		File.Exists(Path.Combine(folder, "SyleLin.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder)!);

	private static string Start()
	{
		var data = Path.Combine(Directory.CreateTempSubdirectory("standin").FullName, "data.json");
		File.WriteAllText(data, $$"""
			{ "latestLauncher": { "id": 1, "version": "{{Latest}}", "changeLog": "test" },
			  "games": [ { "id": 1, "name": "Small", "guid": "{{Guid.NewGuid()}}", "version": "1.0", "sizeMegabytes": 2 },
			             { "id": 2, "name": "Large", "guid": "{{Guid.NewGuid()}}", "version": "1.0", "sizeMegabytes": 40 },
			             { "id": 3, "name": "Extra", "guid": "{{Guid.NewGuid()}}", "version": "1.0", "sizeMegabytes": 2 } ] }
			""");
		var server = StandInServer.Build(["--urls", "http://127.0.0.1:0", "--DataFile", data, "--Logging:LogLevel:Default=Warning"]);
		server.StartAsync().GetAwaiter().GetResult();
		return server.Urls.First();
	}

	/// <summary>
	/// Points the launcher at the stand-in server and gives it an empty home folder.
	/// </summary>
	public static string NewHome()
	{
		var home = Directory.CreateTempSubdirectory("sylelin-home").FullName;
		Environment.SetEnvironmentVariable("HOME", home);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
		Environment.SetEnvironmentVariable("SYLELIN_API_URL", Address.Value);
		return home;
	}

	/// <summary>
	/// An address on this machine where no server listens.
	/// </summary>
	public static string ClosedAddress()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return $"http://127.0.0.1:{port}";
	}

	/// <summary>
	/// The launcher's services, joined as App joins them.
	/// </summary>
	public static ServiceProvider Services()
	{
		var services = new ServiceCollection();
		services.AddCommonServices(new MainWindow());
		return services.BuildServiceProvider();
	}

	/// <summary>
	/// A new user registered with the stand-in and signed in through the login page.
	/// </summary>
	public static async Task<ServiceProvider> SignedIn(bool rememberMe = false)
	{
		NewHome();
		var services = Services();
		var name = "user" + Guid.NewGuid().ToString("N")[..8];
		Assert.Null(await services.GetRequiredService<IAccountService>().Register(name, name + "@example.com", "pw"));
		var login = (LoginViewModel)services.GetRequiredService<LoginWindowViewModel>().CurrentPage!;
		login.Username = name;
		login.Password = "pw";
		login.RememberMe = rememberMe;
		await login.LoginCommand.ExecuteAsync(null);
		return services;
	}

	public static async Task Until(Func<bool> condition, double seconds = 30)
	{
		var end = DateTime.UtcNow.AddSeconds(seconds);
		while (!condition())
		{
			if (DateTime.UtcNow > end) throw new TimeoutException("The condition did not come true in time.");
			await Task.Delay(50);
		}
	}

	/// <summary>
	/// An X display for programs that need one (xterm): the current one, else a new Xvfb.
	/// </summary>
	public static void EnsureDisplay()
	{
		if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"))) return;
		var xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { RedirectStandardOutput = true })!;
		AppDomain.CurrentDomain.ProcessExit += (_, _) => xvfb.Kill();
		// Xvfb picks a free display and writes its number once it takes connections.
		Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
	}
}
