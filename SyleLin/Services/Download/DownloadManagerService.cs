using Downloader;
using System.IO;
using System.Net;
using System.Linq;
using System.Reflection;
using SketchyLibrary;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using SketchyLibrary.Models;
using SketchyLibrary.Services.Logger;
using SyleLin.Models;

namespace SyleLin.Services.Download;

public partial class DownloadManagerService : ObservableObject, IDownloadManagerService
{
    private readonly IAccountService _accountService;
    private IDownloadService _activeDownloadService;
    
    private readonly string _downloadPath = Path.Combine(SketchyHelpers.AppDataDirectory, "Cache", "Downloads");
    private DownloadConfiguration _currentDownloadConfiguration;

    /// <summary>
    /// Builds a fresh configuration, with its own cookie container, for every download service.
    /// </summary>
    private DownloadConfiguration GetDownloadConfiguration()
    {
        // The cookie is sent only to hosts matching its domain.
        var cookies = new CookieContainer();
        cookies.Add(new Cookie("download-type", "test") { Domain = "downloads.example" });
        // The user agent is the assembly version with three parts, such as 1.2.3, or empty when
        // there is no version.
        return new()
        {
            // usually, hosts support max to 8000 bytes, default value is 8000.
            BufferBlockSize = 1024 * 10,
            // file parts to download, default value is 1
            ChunkCount = 8,
            // download speed limited to 20mb/s, default values is zero or unlimited
            MaximumBytesPerSecond = 1024 * 1024 * 20,
            // the maximum number of times to fail.
            MaxTryAgainOnFailure = 50000,
            // release memory buffer after each 500 MB
            MaximumMemoryBufferBytes = 1024 * 1024 * 50 * 10,
            // download parts of file as parallel or not. Default value is false
            ParallelDownload = true,
            // number of parallel downloads. The default value is the same as the chunk count.
            ParallelCount = 0,
            // timeout (millisecond) per stream block reader, default values is 1000.
            Timeout = 3000,
            // set true if you want to download just a specific range of bytes of a large file.
            RangeDownload = false,
            // floor offset of download range of a large file.
            RangeLow = 0,
            // ceiling offset of download range of a large file.
            RangeHigh = 0,
            // clear all content of package when download failure occured.
            ClearPackageOnCompletionWithFailure = true,
            // minimum size of remaining bytes per chunk file.
            MinimumSizeOfChunking = 1024L,
            // minimum size of a chunk 
            MinimumChunkSize = 0,
            // setting for reserving storage space for downloading file before start.
            ReserveStorageSpaceBeforeStartingDownload = false,
            // EnableLiveStreaming true, can downloading the stream data directly from server. 
            // Downloader does not separate the data into packets and also does not merge it. Downloader only receives and saves data in sequence.
            EnableLiveStreaming = false, // default value is false
            RequestConfiguration =
            {
                // config and customize request headers
                Accept = "*/*",
                CookieContainer = cookies,
                Headers = new WebHeaderCollection()
                {
                    "Accept-Encoding: gzip, deflate, br",
                },
                KeepAlive = true,
                ProtocolVersion = HttpVersion.Version11, // Default value is HttpVersion.Version11
                UseDefaultCredentials = false,
                UserAgent = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? ""
            }
        };
    }
    
    public event EventHandler? NotifyOnDownloadStarted;
    public event EventHandler<DownloadItem>? NotifyOnDownloadComplete;
    public event EventHandler<DownloadItem>? NotifyQueItemRemoved;
    public event EventHandler<DownloadItem>? NotifyQueItemAdded;
    public event EventHandler<DownloadProgressInfo>? NotifyOnDownloadProgressInfoChanged;
    public event EventHandler<DownloadItem>? NotifyOnInstallStarted;
    public event Action<object, double>? NotifyOnInstallProgressInfoChanged;
    public event EventHandler<LibraryGame>? NotifyOnInstallCompleted;
    public event EventHandler<bool>? NotifyOnDownloadPaused;
    
    /// <summary>
    /// Returns the item that was canceled
    /// </summary>
    public event EventHandler<DownloadItem>? NotifyOnDownloadCanceled;
    
    /// <summary>
    /// Returns an observable collection of the current que list items
    /// </summary>
    public event EventHandler<ObservableCollection<DownloadItem>>? NotifyOnDownloadQueChanged;
    
    public DownloadItem CurrentActiveDownloadItem { get; set; }
    
    /// <summary>
    /// Holds the running item as well as the waiting ones. StartNextQueItem always starts the item
    /// at index 0.
    /// </summary>
    [ObservableProperty] private ObservableCollection<DownloadItem> _downloadQueList = new();
    

    /// <summary>
    /// The handler is attached to the initial collection only. Assigning a new collection to
    /// DownloadQueList does not carry the subscription over.
    /// </summary>
    public DownloadManagerService(IAccountService accountService)
    {
        _accountService         = accountService;
        _cancelAllTokenSource   = new CancellationTokenSource();
        
        DownloadQueList.CollectionChanged += DownloadQueListOnCollectionChanged;
    }

    /// <summary>
    /// Notifies observer when a download has been added or removed 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DownloadQueListOnCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Only the first changed item is reported. Single Add and Remove calls raise one item per
        // event.
        if (e.NewItems != null) NotifyQueItemAdded?.Invoke(sender, e.NewItems[0] as DownloadItem);

        if (e.OldItems != null) NotifyQueItemRemoved?.Invoke(sender, e.OldItems[0] as DownloadItem);
    }

    private DownloadService CreateDownloadService()
    {
        var config      = GetDownloadConfiguration();
        var dService    = new DownloadService(config);
        // Provide `FileName` and `TotalBytesToReceive` at the start of each downloads
        dService.DownloadStarted += OnDownloadStarted;

        // Provide any information about chunker downloads, 
        // like progress percentage per chunk, speed, 
        // total received bytes and received bytes array to live streaming.
        dService.ChunkDownloadProgressChanged += OnChunkDownloadProgressChanged;

        // Provide any information about download progress, like progress percentage of sum of chunks, total speed, 
        // average speed, total received bytes and received bytes array to live streaming.
        dService.DownloadProgressChanged += OnDownloadProgressChanged;

        // Download completed event that can include occurred errors or 
        // cancelled or download completed successfully message.
        dService.DownloadFileCompleted += OnDownloadFileCompleted;
        return dService;
    }

    public void AddDownload(DownloadItem downloadItem)
    {
        OnAddDownload(downloadItem);
    }

    public bool IsDownloadPaused { get; private set;}
    
    public void PauseDownload()
    {
        _activeDownloadService.Pause();
        IsDownloadPaused = true;
    }

    public void ResumeDownload()
    {
        _activeDownloadService.Resume();
        IsDownloadPaused = false;
    }

    public void CancelDownload()
    {
        if (CurrentActiveDownloadItem == null) return;
        
        NotifyOnDownloadCanceled.Invoke(this, CurrentActiveDownloadItem);
        
        // Removing the item before StartNextQueItem keeps it from being picked again at index 0.
        if (DownloadQueList.Contains(CurrentActiveDownloadItem)) DownloadQueList.Remove(CurrentActiveDownloadItem);
        
        _activeDownloadService.CancelAsync();
        CurrentActiveDownloadItem = null;
        StartNextQueItem();
    }

    public void StartQueItemDownload(DownloadItem downloadItem)
    {
        // The running service is paused rather than cancelled before the chosen item takes over as
        // active.
        _activeDownloadService.Pause();
        CurrentActiveDownloadItem   = downloadItem;
        _activeDownloadService      = downloadItem.DownloadService;
        StartDownload(downloadItem);
        
    }

    private void StartNextQueItem()
    {
        if(DownloadQueList.Count <= 0) return;
        
        var nextItem                = DownloadQueList[0];
        CurrentActiveDownloadItem   = nextItem;
        _activeDownloadService      = nextItem.DownloadService;
        StartDownload(nextItem);
        
    }

    public void RemoveQueItem(DownloadItem downloadItem)
    {
        // Items are matched by their service reference. The running item is cancelled, which moves
        // on to the next one; the others are just dropped from the list.
        if (downloadItem.DownloadService == _activeDownloadService)
        {
            CancelDownload();
            return;
        }
        DownloadQueList.Remove(downloadItem);
    }
    
    
    private void OnAddDownload(DownloadItem downloadItem)
    {
        
        var dService        = CreateDownloadService();
        downloadItem.DownloadService = dService;
        // A busy active service means another download is running. The new item is only queued,
        // and its service waits until StartNextQueItem or StartQueItemDownload picks it up.
        if (_activeDownloadService is { IsBusy: true })
        {
            AddDownloadToQue(downloadItem);
            return;
        }
        
        CurrentActiveDownloadItem   = downloadItem;
        _activeDownloadService      = downloadItem.DownloadService;
        
        // The active item is also kept in the queue list. It leaves the list only when it is
        // cancelled, fails, or after its install step.
        AddDownloadToQue(CurrentActiveDownloadItem);
        
        SketchyLogger.Log().Information("{game} Added to Que", downloadItem.Name);
        StartDownload(downloadItem);
        
    }
    
    

    private async Task StartDownload(DownloadItem downloadItem)
    {
        // An empty name keeps the previous title text.
        if(!string.IsNullOrEmpty(downloadItem.Name)) DownloadTitleText = downloadItem.Name;
        
        try
        {
            // Without a file name the download goes into the item's folder; otherwise into the downloads cache under that name
            if (string.IsNullOrWhiteSpace(downloadItem.FileName))
            {
                await _activeDownloadService.DownloadFileTaskAsync(downloadItem.Url, new DirectoryInfo(downloadItem.FolderPath))
                    .ConfigureAwait(false);
            }
            else
            {
                await _activeDownloadService.DownloadFileTaskAsync(downloadItem.Url, Path.Combine(_downloadPath, downloadItem.FileName))
                    .ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            // A download that cannot start leaves the queue on the UI thread, which starts the next
            // item.
            SketchyLogger.Log().Error(e, "Download failed: {game}", downloadItem.Name);
            Dispatcher.UIThread.Post(() => RemoveQueItem(downloadItem));
            return;
        }
        
        // The item's own service, since the active one may belong to another item by now.
        if (downloadItem.ValidateData)
            await ValidateDataAsync(downloadItem.DownloadService!.Package.FileName,
                    downloadItem.DownloadService.Package.TotalFileSize)
                .ConfigureAwait(false);
    }


    private void AddDownloadToQue(DownloadItem downloadItem)
    {
        DownloadQueList.Add(downloadItem);
    }

    [ObservableProperty] private bool _isDownloading;
    [ObservableProperty] private string _downloadInfoText;
    [ObservableProperty] private string _downloadTitleText;
    [ObservableProperty] private double _progressPercentage;
    [ObservableProperty] private bool _isPaused;

    /// <summary>
    /// The cancelled and error branches return early, so only a successful download reaches
    /// InstallGame. A failed item is taken out of the queue.
    /// </summary>
    private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
    {
        var title = "DONE";
        if (e.Cancelled)
        {
            title = "CANCELED";
            ProgressPercentage = 0;
            DownloadInfoText = title;
            DownloadTitleText = string.Empty;
            return;
        }

        if (e.Error != null)
        {
            title = "ERROR";
            ProgressPercentage = 0;
            DownloadInfoText = title;
            DownloadTitleText = string.Empty;
            Console.Error.WriteLine(e.Error);
            // The failed item leaves the queue, which starts the next one if it was the active one.
            var failedItem = DownloadQueList.FirstOrDefault(item => item.DownloadService == sender);
            if (failedItem != null) RemoveQueItem(failedItem);
            return;
        }

        // The finished item is still in the list until InstallGame removes it.
        IsDownloading = DownloadQueList.Count > 1;
        ProgressPercentage = 0;
        DownloadInfoText = title; 
        DownloadTitleText = string.Empty;
        
        SketchyLogger.Log().Information("Download Complete: {game}", CurrentActiveDownloadItem.Name);
        NotifyOnDownloadComplete.Invoke(this, CurrentActiveDownloadItem);
        InstallGame();
    }

    private async Task InstallGame()
    {
        // A queued item started during the install becomes the active one, so the finished item
        // is kept here.
        var installItem = CurrentActiveDownloadItem;
        NotifyOnInstallStarted?.Invoke(this, installItem);
        
        try
        {
            // Only items saved under a FileName are found here; without one the path is the
            // downloads folder itself, which is not a file.
            var zipPath = Path.Combine(_downloadPath, installItem.FileName ?? string.Empty);
            if (File.Exists(zipPath))
            {
                var installDirectoryPath = Path.Combine(SketchyHelpers.AppDataDirectory, "Library", installItem.Name);
                var zip = new ZipHelper();
                zip.UnzipProgressChanged += (sender, d) =>
                {
                    NotifyOnInstallProgressInfoChanged?.Invoke(this, d);
                };
                await zip.ExtractAsync(zipPath, installDirectoryPath, true);
                // The archive is deleted only after extraction has finished.
                File.Delete(zipPath);
                
                // SingleOrDefault throws if two available games share a Guid. If none matches, no
                // LibraryGame is reported.
                var availableGameData = _accountService.AvailableGames.SingleOrDefault(g => g.Guid == installItem.GameGuid);
                // Only the top folder of the install is searched, and the first .exe found becomes the
                // executable. With no .exe, building LibraryGame throws InvalidOperationException,
                // which is logged below.
                var gameExecutablePath = Directory.GetFiles(installDirectoryPath, "*.exe").FirstOrDefault();
                
                if (availableGameData != null)
                {
                    var installedGame = new LibraryGame
                    {
                        Name = availableGameData.Name,
                        BackgroundUrl = availableGameData.BackgroundUrl,
                        Guid = availableGameData.Guid,
                        IconUrl = availableGameData.IconUrl,
                        Version = availableGameData.Version,
                        InstallDirectoryPath = installDirectoryPath,
                        GameExecutablePath = gameExecutablePath ??
                                             throw new InvalidOperationException()
                    };
                    SketchyLogger.Log().Information("Install Complete: {gameName}", availableGameData.Name);
                    
                    NotifyOnInstallCompleted?.Invoke(this, installedGame);
                }
            }
        }
        catch (Exception e)
        {
            // A failed install is logged, and the item still leaves the queue below.
            SketchyLogger.Log().Error(e, "Install failed: {game}", installItem.Name);
        }

        // Unless another item was started meanwhile, the finished item's service is still the
        // active one, so this goes through CancelDownload, which also starts the next queued item.
        if (DownloadQueList.Contains(installItem)) RemoveQueItem(installItem);
    }

    private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
        if (sender is DownloadService ds)
        {
            // The pause state is read from the service on each progress event. IsDownloadPaused is
            // set only by PauseDownload and ResumeDownload.
            IsPaused = ds.IsPaused;
            NotifyOnDownloadPaused.Invoke(sender, IsPaused);
        }

        DownloadInfoText        = UpdateTitleInfo(e, IsPaused);
        ProgressPercentage      = e.ProgressPercentage;
        NotifyOnDownloadProgressInfoChanged.Invoke(sender, new DownloadProgressInfo()
        {
            ProgressInfoText    = DownloadInfoText, 
            ProgressPercentage  = ProgressPercentage,
            Title               = CurrentActiveDownloadItem?.Name,
        });
    }

    private void OnChunkDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
    {
    }

    

    private void OnDownloadStarted(object sender, DownloadStartedEventArgs e)
    {
        IsDownloading           = true;
        NotifyOnDownloadStarted.Invoke(sender, e);
    }


    #region Test Functions

    private readonly CancellationTokenSource _cancelAllTokenSource;

    /// <summary>
    /// A cancelled CancellationTokenSource cannot be reset, so after this call the token stays
    /// cancelled.
    /// </summary>
    private void CancelAll()
    {
        _cancelAllTokenSource.Cancel();
        _activeDownloadService?.CancelAsync();
    }

    #region UI formatters

    public string UpdateTitleInfo(DownloadProgressChangedEventArgs e, bool isPaused)
    {
        // Remaining bytes divided by average speed, rounded up. For example, 90 MB left at 2 MB/s
        // gives 45 seconds, and 330 s shows as "5 minutes" through integer division.
        var estimatedTime           = (int)Math.Ceiling((e.TotalBytesToReceive - e.ReceivedBytesSize)/e.AverageBytesPerSecondSpeed);
        var timeLeftMeasure         = "seconds";
        if (estimatedTime >= 60)
        {
            timeLeftMeasure         = "minutes";
            estimatedTime           /= 60;

        }
        else if (estimatedTime < 0)
        {
            estimatedTime           = 0;
        }
        var averageSpeed            = CalcMemoryMensurableUnit(e.AverageBytesPerSecondSpeed);
        var speed                   = CalcMemoryMensurableUnit(e.BytesPerSecondSpeed);
        var receive                 = CalcMemoryMensurableUnit(e.ReceivedBytesSize);
        var total                   = CalcMemoryMensurableUnit(e.TotalBytesToReceive);

        // While paused, the text is just "Paused".
        if (isPaused)
        {
            return "Paused";
        }
        return $"{estimatedTime} {timeLeftMeasure} left   -  " +
               $"{speed}/s (avg: {averageSpeed}/s)  -  " + $"[{receive} of {total}]   " +
               (isPaused ? " - Paused" : "");
    }
    
    

    private string CalcMemoryMensurableUnit(long bytes)
    {
        return CalcMemoryMensurableUnit((double)bytes);
    }

    /// <summary>
    /// Picks the largest base-1024 unit whose value exceeds 1, with at most two decimals. For
    /// example, 1536 bytes gives "1.5KB", while exactly 1024 bytes stays "1024B" because kb &gt; 1
    /// is false.
    /// </summary>
    private string CalcMemoryMensurableUnit(double bytes)
    {
        var kb      = bytes / 1024;
        var mb      = kb / 1024;
        var gb      = mb / 1024;
        var tb      = gb / 1024;
        var result  = tb > 1 ? $"{tb:0.##}TB" :
            gb > 1 ? $"{gb:0.##}GB" :
            mb > 1 ? $"{mb:0.##}MB" :
            kb > 1 ? $"{kb:0.##}KB" :
            $"{bytes:0.##}B";
        // The number is formatted with the current culture, so a "/" decimal separator is turned
        // into ".".
        return result.Replace("/",".");
    }

    /// <summary>
    /// Expects byte i of the file to equal i % 256; for example, offset 300 must hold 44. Returns
    /// false at the first mismatch, and reads one byte per call, so the cost grows with the file
    /// size.
    /// </summary>
    private static async Task<bool> ValidateDataAsync(string filename, long size)
    {
        await using var handle  = File.OpenRead(filename);
        for (long i = 0; i < size; i++)
        {
            if (handle.ReadByte() != (i % 256)) return false;
        }

        return true;
    }
    #endregion
    #endregion
}
