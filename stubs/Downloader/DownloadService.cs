// Stand-in for the Downloader package (not served by any registry here): one HTTP stream per file,
// limited to MaximumBytesPerSecond, with pause, resume and cancel. Events are raised on the
// synchronization context that started the download (the UI thread in the launcher).
using System.ComponentModel;
using System.Diagnostics;
using System.Net;

namespace Downloader;

public interface IDownloadService
{
	bool IsBusy { get; }
	DownloadPackage Package { get; }
	Task DownloadFileTaskAsync(string address, string fileName);
	Task DownloadFileTaskAsync(string address, DirectoryInfo folder);
	void Pause();
	void Resume();
	void CancelAsync();
}

public class DownloadService(DownloadConfiguration configuration) : IDownloadService
{
	private CancellationTokenSource _cancellation = new();
	private Task _running = Task.CompletedTask;
	private readonly Stopwatch _activeTime = new();

	public event EventHandler<DownloadStartedEventArgs>? DownloadStarted;
	public event EventHandler<DownloadProgressChangedEventArgs>? ChunkDownloadProgressChanged;
	public event EventHandler<DownloadProgressChangedEventArgs>? DownloadProgressChanged;
	public event EventHandler<AsyncCompletedEventArgs>? DownloadFileCompleted;

	public bool IsBusy { get; private set; }
	public bool IsPaused { get; private set; }
	public DownloadPackage Package { get; } = new();

	public Task DownloadFileTaskAsync(string address, string fileName) => Start(address, _ => fileName);

	/// <summary>
	/// The file takes the last segment of the address as its name.
	/// </summary>
	public Task DownloadFileTaskAsync(string address, DirectoryInfo folder) =>
		Start(address, uri => Path.Combine(folder.FullName, Path.GetFileName(uri.LocalPath)));

	/// <summary>
	/// A call on a download that is already running resumes it and waits for its end. An address
	/// that is not a URI throws here, and the service stays idle.
	/// </summary>
	private Task Start(string address, Func<Uri, string> fileName)
	{
		if (IsBusy)
		{
			Resume();
			return _running;
		}
		var uri = new Uri(address);
		IsBusy = true;
		_cancellation = new CancellationTokenSource();
		var context = SynchronizationContext.Current;
		_running = Task.Run(() => Download(uri, fileName, context));
		return _running;
	}

	private async Task Download(Uri address, Func<Uri, string> fileName, SynchronizationContext? context)
	{
		void Raise(Action raise)
		{
			if (context is null) raise();
			else context.Post(_ => raise(), null);
		}

		var token = _cancellation.Token;
		Package.FileName = fileName(address);
		Exception? error = null;
		try
		{
			var request = configuration.RequestConfiguration;
			using var handler = new HttpClientHandler
			{
				CookieContainer = request.CookieContainer ?? new CookieContainer(),
				UseDefaultCredentials = request.UseDefaultCredentials,
				AutomaticDecompression = DecompressionMethods.All
			};
			using var client = new HttpClient(handler);
			// RangeDownload, RangeLow and RangeHigh are not applied in this stub, which always
			// asks for the whole file, while the Downloader package then requests only that byte
			// range.
			using var message = new HttpRequestMessage(HttpMethod.Get, address) { Version = request.ProtocolVersion };
			message.Headers.ConnectionClose = !request.KeepAlive;
			message.Headers.TryAddWithoutValidation("Accept", request.Accept);
			message.Headers.TryAddWithoutValidation("User-Agent", request.UserAgent);
			foreach (var name in request.Headers.AllKeys)
				message.Headers.TryAddWithoutValidation(name!, request.Headers[name]);

			using var response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token);
			response.EnsureSuccessStatusCode();
			Package.TotalFileSize = response.Content.Headers.ContentLength ?? -1;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Package.FileName))!);
			Raise(() => DownloadStarted?.Invoke(this, new DownloadStartedEventArgs(Package.FileName, Package.TotalFileSize)));

			await using var source = await response.Content.ReadAsStreamAsync(token);
			await using (var target = File.Create(Package.FileName))
				await Copy(source, target, Raise, token);
		}
		catch (Exception exception)
		{
			error = exception;
		}

		_activeTime.Reset();
		IsBusy = false;
		IsPaused = false;
		var cancelled = token.IsCancellationRequested;
		if ((cancelled || error is not null) && configuration.ClearPackageOnCompletionWithFailure)
			File.Delete(Package.FileName);
		Raise(() => DownloadFileCompleted?.Invoke(this, new AsyncCompletedEventArgs(cancelled ? null : error, cancelled, Package)));
	}

	private async Task Copy(Stream source, Stream target, Action<Action> raise, CancellationToken token)
	{
		var buffer = new byte[Math.Max(configuration.BufferBlockSize, 1024)];
		long received = 0, receivedAtLastReport = 0;
		var lastReport = TimeSpan.Zero;
		_activeTime.Restart();

		void Report()
		{
			var now = _activeTime.Elapsed;
			var args = new DownloadProgressChangedEventArgs
			{
				TotalBytesToReceive = Package.TotalFileSize,
				ReceivedBytesSize = received,
				BytesPerSecondSpeed = (received - receivedAtLastReport) / Math.Max((now - lastReport).TotalSeconds, 0.001),
				AverageBytesPerSecondSpeed = received / Math.Max(now.TotalSeconds, 0.001)
			};
			lastReport = now;
			receivedAtLastReport = received;
			raise(() =>
			{
				ChunkDownloadProgressChanged?.Invoke(this, args);
				DownloadProgressChanged?.Invoke(this, args);
			});
		}

		while (true)
		{
			using var blockTimeout = CancellationTokenSource.CreateLinkedTokenSource(token);
			// A block read that outlasts Timeout fails the whole download in this stub, and
			// MaxTryAgainOnFailure is never read, while the Downloader package retries a failed
			// download up to that many times.
			blockTimeout.CancelAfter(configuration.Timeout);
			var read = await source.ReadAsync(buffer, blockTimeout.Token);
			if (read == 0) break;
			await target.WriteAsync(buffer.AsMemory(0, read), token);
			received += read;

			if (configuration.MaximumBytesPerSecond > 0)
			{
				var due = TimeSpan.FromSeconds((double)received / configuration.MaximumBytesPerSecond) - _activeTime.Elapsed;
				if (due > TimeSpan.Zero) await Task.Delay(due, token);
			}
			if (_activeTime.Elapsed - lastReport >= TimeSpan.FromMilliseconds(250)) Report();
			if (IsPaused)
			{
				Report();
				while (IsPaused) await Task.Delay(100, token);
			}
		}
		Report();
	}

	public void Pause()
	{
		IsPaused = IsBusy;
		_activeTime.Stop();
	}

	public void Resume()
	{
		IsPaused = false;
		if (IsBusy) _activeTime.Start();
	}

	public void CancelAsync() => _cancellation.Cancel();
}
