// Stand-in for the Downloader package (not served by any registry here): the settings the launcher sets.
using System.Net;

namespace Downloader;

public class DownloadConfiguration
{
	public int BufferBlockSize { get; set; } = 8000;
	/// <summary>
	/// ChunkCount, ParallelDownload and ParallelCount are never read by this stub's
	/// DownloadService, which fetches every file over one stream; the Downloader package splits a
	/// file into ChunkCount parts and can fetch them in parallel.
	/// </summary>
	public int ChunkCount { get; set; } = 1;
	/// <summary>Zero means unlimited.</summary>
	public long MaximumBytesPerSecond { get; set; }
	public int MaxTryAgainOnFailure { get; set; }
	public long MaximumMemoryBufferBytes { get; set; }
	public bool ParallelDownload { get; set; }
	public int ParallelCount { get; set; }
	/// <summary>Milliseconds one block read may take.</summary>
	public int Timeout { get; set; } = 1000;
	public bool RangeDownload { get; set; }
	public long RangeLow { get; set; }
	public long RangeHigh { get; set; }
	/// <summary>Deletes the partial file when a download is cancelled or fails.</summary>
	public bool ClearPackageOnCompletionWithFailure { get; set; }
	public long MinimumSizeOfChunking { get; set; }
	public long MinimumChunkSize { get; set; }
	public bool ReserveStorageSpaceBeforeStartingDownload { get; set; }
	public bool EnableLiveStreaming { get; set; }
	public RequestConfiguration RequestConfiguration { get; } = new();
}

public class RequestConfiguration
{
	public string? Accept { get; set; }
	public CookieContainer? CookieContainer { get; set; }
	public WebHeaderCollection Headers { get; set; } = new();
	public bool KeepAlive { get; set; }
	public Version ProtocolVersion { get; set; } = HttpVersion.Version11;
	public bool UseDefaultCredentials { get; set; }
	public string? UserAgent { get; set; }
}

public class DownloadPackage
{
	public string FileName { get; set; } = string.Empty;
	public long TotalFileSize { get; set; }
}

public class DownloadStartedEventArgs(string fileName, long totalBytesToReceive) : EventArgs
{
	public string FileName { get; } = fileName;
	public long TotalBytesToReceive { get; } = totalBytesToReceive;
}

public class DownloadProgressChangedEventArgs : EventArgs
{
	public long TotalBytesToReceive { get; init; }
	public long ReceivedBytesSize { get; init; }
	public double BytesPerSecondSpeed { get; init; }
	public double AverageBytesPerSecondSpeed { get; init; }
	public double ProgressPercentage => TotalBytesToReceive > 0 ? 100.0 * ReceivedBytesSize / TotalBytesToReceive : 0;
}
