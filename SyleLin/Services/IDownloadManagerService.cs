/*
 * Declares the launcher's download queue: callers add, start, pause, resume, cancel or remove
 * items, and listeners follow each item through the events, from queueing and download progress to
 * install progress and the installed LibraryGame.
 */
using SketchyLibrary.Models;
using SyleLin.Models;

namespace SyleLin.Services;

public interface IDownloadManagerService
{
	event EventHandler? NotifyOnDownloadStarted;
	event EventHandler<DownloadItem>? NotifyOnDownloadComplete;
	event EventHandler<DownloadItem>? NotifyQueItemRemoved;
	event EventHandler<DownloadItem>? NotifyQueItemAdded;
	event EventHandler<DownloadProgressInfo>? NotifyOnDownloadProgressInfoChanged;
	event EventHandler<DownloadItem>? NotifyOnInstallStarted;
	event Action<object, double>? NotifyOnInstallProgressInfoChanged;
	event EventHandler<LibraryGame>? NotifyOnInstallCompleted;
	event EventHandler<bool>? NotifyOnDownloadPaused;
	event EventHandler<DownloadItem>? NotifyOnDownloadCanceled;

	bool IsDownloadPaused { get; }
	void AddDownload(DownloadItem downloadItem);
	void PauseDownload();
	void ResumeDownload();
	void CancelDownload();
	void StartQueItemDownload(DownloadItem downloadItem);
	void RemoveQueItem(DownloadItem downloadItem);
}
