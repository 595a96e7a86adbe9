// Stand-in for the launcher's account and store web API, which can't be had here. Accounts and
// tokens live in memory; the store's games and the latest launcher version come from data.json
// (or the file named by --DataFile); archives are built on first request.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GameLauncherApi;

public record Account(string Id, string UserName, string Email, string Password)
{
	public DateTime LastLogin { get; set; }
}

public record Credentials(string? Username, string? Email, string? Password);

public record RefreshRequest(string? OldToken);

public record StoreGame(int Id, string Name, Guid Guid, string Version, int SizeMegabytes);

public record LauncherRelease(int Id, string Version, string ChangeLog);

public record StoreData(LauncherRelease LatestLauncher, List<StoreGame> Games);

public static class StandInServer
{
	public static WebApplication Build(string[] args)
	{
		var builder = WebApplication.CreateBuilder(args);
		// The launcher reads the names exactly as they are written here.
		builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
		var app = builder.Build();

		var dataFile = app.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
		var data = JsonSerializer.Deserialize<StoreData>(File.ReadAllText(dataFile), JsonSerializerOptions.Web)!;
		var picture = Path.Combine(AppContext.BaseDirectory, "picture.png");
		var archiveFolder = Directory.CreateTempSubdirectory("GameLauncherApi").FullName;
		var accounts = new ConcurrentDictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		var accessTokens = new ConcurrentDictionary<string, (Account Account, DateTime Expiry)>();
		var refreshTokens = new ConcurrentDictionary<string, Account>();

		string Root(HttpRequest request) => $"{request.Scheme}://{request.Host}";

		object IssueTokens(Account account)
		{
			var accessToken = NewToken();
			var refreshToken = NewToken();
			var expiry = DateTime.UtcNow.AddHours(1);
			accessTokens[accessToken] = (account, expiry);
			refreshTokens[refreshToken] = account;
			return new { accessToken, expiry, refreshToken };
		}

		app.MapPost("account/register", (Credentials body) =>
		{
			if (string.IsNullOrWhiteSpace(body.Username) || string.IsNullOrWhiteSpace(body.Email) || string.IsNullOrEmpty(body.Password))
				return Results.Text("Username, email and password are all required.", statusCode: 400);
			var account = new Account(Guid.NewGuid().ToString(), body.Username.Trim(), body.Email.Trim(), body.Password);
			return accounts.TryAdd(account.UserName, account)
				? Results.Ok()
				: Results.Text($"The username '{account.UserName}' is already taken.", statusCode: 400);
		});

		app.MapPost("account/login", (Credentials body) =>
		{
			if (body.Username is null || !accounts.TryGetValue(body.Username, out var account) || account.Password != body.Password)
				return Results.Text("Invalid username or password.", statusCode: 400);
			account.LastLogin = DateTime.UtcNow;
			return Results.Ok(IssueTokens(account));
		});

		// A refresh token is good for one refresh.
		app.MapPost("account/refresh-token", (RefreshRequest body) =>
			body.OldToken is not null && refreshTokens.TryRemove(body.OldToken, out var account)
				? Results.Ok(IssueTokens(account))
				: Results.Text("Unknown refresh token.", statusCode: 400));

		app.MapGet("account/forgot-password", () => Results.Content(
			"<html><body><h1>Forgot your password?</h1><p>Password resets are not offered by this stand-in server.</p></body></html>",
			"text/html"));

		app.MapGet("profile/userdata", (HttpRequest request) =>
		{
			var header = request.Headers.Authorization.ToString();
			var token = header.StartsWith("Bearer ", StringComparison.Ordinal) ? header["Bearer ".Length..] : string.Empty;
			if (!accessTokens.TryGetValue(token, out var issued) || issued.Expiry < DateTime.UtcNow)
				return Results.Unauthorized();
			var account = issued.Account;
			return Results.Ok(new
			{
				id = account.Id,
				userName = account.UserName,
				email = account.Email,
				lastLogin = account.LastLogin,
				userProfile = new { profilePictureUrl = $"{Root(request)}/images/profile/{account.Id}.png" }
			});
		});

		app.MapGet("GamesStore/GetGames", (HttpRequest request) => data.Games.Select(game => new
		{
			game.Id,
			name = game.Name,
			guid = game.Guid,
			version = game.Version,
			backgroundUrl = $"{Root(request)}/images/games/{game.Guid}-background.png",
			gameIconUrl = $"{Root(request)}/images/games/{game.Guid}-icon.png",
			downloadUrl = $"{Root(request)}/files/games/{game.Guid}.zip"
		}));

		// compatibleOs: 0 Windows, 1 Linux, as the launcher's UpdateCompatibleOs numbers them.
		object Release(HttpRequest request, int compatibleOs) => new
		{
			id = data.LatestLauncher.Id,
			version = data.LatestLauncher.Version,
			compatibleOs,
			changeLog = data.LatestLauncher.ChangeLog,
			linuxDownloadUrl = $"{Root(request)}/files/launcher/{data.LatestLauncher.Version}-linux.zip",
			windowsDownloadUrl = $"{Root(request)}/files/launcher/{data.LatestLauncher.Version}-windows.zip"
		};
		app.MapGet("GameLauncher/GetLatestWindowsVersion", (HttpRequest request) => Release(request, 0));
		app.MapGet("GameLauncher/GetLatestLinuxVersion", (HttpRequest request) => Release(request, 1));

		app.MapGet("images/{**path}", () => Results.File(picture, "image/png"));

		app.MapGet("files/games/{guid:guid}.zip", (Guid guid) =>
		{
			var game = data.Games.SingleOrDefault(g => g.Guid == guid);
			if (game is null) return Results.NotFound();
			var path = Archive(archiveFolder, $"{guid}.zip", zip =>
			{
				Write(zip, $"{game.Name}.exe", Encoding.UTF8.GetBytes($"{game.Name} {game.Version}, stand-in game executable\n"));
				// Stored uncompressed, so the download is as large as the game's data.
				using var dataStream = zip.CreateEntry("data.bin", CompressionLevel.NoCompression).Open();
				var block = new byte[1024 * 1024];
				for (var i = 0; i < game.SizeMegabytes; i++) dataStream.Write(block);
			});
			return Results.File(path, "application/zip", enableRangeProcessing: true);
		});

		app.MapGet("files/launcher/{version}-{os}.zip", (string version, string os) =>
		{
			if (version != data.LatestLauncher.Version || os is not ("linux" or "windows")) return Results.NotFound();
			var path = Archive(archiveFolder, $"launcher-{version}-{os}.zip", zip =>
				Write(zip, "update-version.txt", Encoding.UTF8.GetBytes($"{version} ({os})\n{data.LatestLauncher.ChangeLog}\n")));
			return Results.File(path, "application/zip");
		});

		return app;
	}

	private static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

	private static readonly Lock ArchiveLock = new();

	/// <summary>
	/// Builds the archive once, then serves the same file.
	/// </summary>
	private static string Archive(string folder, string name, Action<ZipArchive> fill)
	{
		var path = Path.Combine(folder, name);
		lock (ArchiveLock)
		{
			if (!File.Exists(path))
			{
				using (var zip = ZipFile.Open(path + ".part", ZipArchiveMode.Create)) fill(zip);
				File.Move(path + ".part", path);
			}
		}
		return path;
	}

	private static void Write(ZipArchive zip, string entryName, byte[] content)
	{
		using var stream = zip.CreateEntry(entryName).Open();
		stream.Write(content);
	}
}
