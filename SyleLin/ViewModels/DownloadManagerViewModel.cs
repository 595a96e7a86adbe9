/*
 * Mirrors a download service's state into bindable properties for a download manager view. The
 * service-taking constructor subscribes to each service event, and the handlers turn those events
 * into progress, title and status text. Queue changes are kept in two parallel collections: the
 * raw items and one control per item. Start and cancel clicks on those controls go back to the
 * service. The commands and handlers depend on the service, so the parameterless constructor
 * leaves them with nothing to call.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SyleLin.Controls;
using SyleLin.Models;
using SyleLin.Services;
using System.Collections.ObjectModel;

namespace SyleLin.ViewModels;

public partial class DownloadManagerViewModel : ViewModelBase
{
    /// <summary>
    /// Set only by the service-taking constructor. Every command and the queue-control click
    /// handlers call through it.
    /// </summary>
    private readonly IDownloadManagerService _downloadManagerService;
    
    [ObservableProperty] private bool _isDownloading;
    [ObservableProperty] private string _downloadProgressText = string.Empty;
    [ObservableProperty] private string _downloadTitleText = string.Empty;
    /// <summary>
    /// Flips between "Pause" and "Resume" each time PauseDownload runs, so the button offers the
    /// opposite of the current state.
    /// </summary>
    [ObservableProperty] private string _pauseButtonText = "Pause";
    [ObservableProperty] private double _progressPercentage;
    
    /// <summary>
    /// Holds the same items as DownloadQueItemControls, in the same order of arrival.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<DownloadItem> _downloadQueList = [];
    
    /// <summary>
    /// Each control wraps one queue item through QueItem, and removal finds the control by that
    /// item.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<DownloadQueItemControl> _downloadQueItemControls = [];

    [RelayCommand]
    private void PauseDownload()
    {
        // Branches on the service's own paused flag rather than the button text, so the action
        // follows the service's state.
        if (!_downloadManagerService.IsDownloadPaused)
        {
            _downloadManagerService.PauseDownload();
            PauseButtonText = "Resume";
        }
        else
        {
            _downloadManagerService.ResumeDownload();
            PauseButtonText = "Pause";
        }
    }

    [RelayCommand]
    private void CancelDownload()
    {
        // Clears the percentage and the text here. The title is cleared when the service raises
        // its canceled event.
        _downloadManagerService.CancelDownload();
        ProgressPercentage = 0;
        DownloadProgressText = string.Empty;
    }
    
    public DownloadManagerViewModel()
    {
        
    }

    
    public DownloadManagerViewModel(IDownloadManagerService downloadManagerService)
    {
        _downloadManagerService = downloadManagerService;
        //  subscribe to events for downloader service
        _downloadManagerService.NotifyOnDownloadComplete += DownloadManagerServiceOnNotifyOnDownloadComplete;
        _downloadManagerService.NotifyOnDownloadStarted += DownloadManagerServiceOnNotifyOnDownloadStarted;
        _downloadManagerService.NotifyOnDownloadPaused += DownloadManagerServiceOnNotifyOnDownloadPaused;
        _downloadManagerService.NotifyOnDownloadCanceled += DownloadManagerServiceOnNotifyOnDownloadCanceled;
        _downloadManagerService.NotifyOnDownloadProgressInfoChanged += DownloadManagerServiceOnNotifyOnDownloadProgressInfoChanged;
        _downloadManagerService.NotifyOnInstallStarted += DownloadManagerServiceOnNotifyOnInstallStarted;
        _downloadManagerService.NotifyOnInstallCompleted += DownloadManagerServiceOnNotifyOnInstallCompleted;
        _downloadManagerService.NotifyOnInstallProgressInfoChanged += DownloadManagerServiceOnNotifyOnInstallProgressInfoChanged;
        _downloadManagerService.NotifyQueItemAdded += DownloadManagerServiceOnNotifyQueItemAdded;
        _downloadManagerService.NotifyQueItemRemoved += DownloadManagerServiceOnNotifyQueItemRemoved;
        
        // In the designer, the progress area shows as active so the layout can be previewed.
        if (Design.IsDesignMode)
        {
            IsDownloading = true;
            return;
        }
    }
    
    private void DownloadManagerServiceOnNotifyOnInstallCompleted(object? sender, SketchyLibrary.Models.LibraryGame e)
    {
        ProgressPercentage = 0;
        DownloadProgressText = string.Empty;
        DownloadTitleText = string.Empty;
    }

    /// <summary>
    /// Only the percentage changes, so "Installing..." stays visible while the install runs.
    /// </summary>
    private void DownloadManagerServiceOnNotifyOnInstallProgressInfoChanged(object? sender, double e)
    {
        ProgressPercentage = e;
    }

    private void DownloadManagerServiceOnNotifyOnInstallStarted(object? sender, DownloadItem e)
    {
        ProgressPercentage = 0;
        DownloadProgressText = "Installing...";
        DownloadTitleText = e.Name;
    }
    
    /// <summary>
    /// Unsubscribes the cancel handler before the control is dropped from the list. If no control
    /// matches the item, only the item list changes.
    /// </summary>
    private void DownloadManagerServiceOnNotifyQueItemRemoved(object? sender, DownloadItem e)
    {
        DownloadQueList.Remove(e);
        var existingControl = DownloadQueItemControls.FirstOrDefault(item => item.QueItem == e);
        if (existingControl != null)
        {
            existingControl.QueItemCancelClicked -= DownloadQueItemControlOnQueItemCancelClicked;
            DownloadQueItemControls.Remove(existingControl);
        }
    }
    
    private void DownloadManagerServiceOnNotifyQueItemAdded(object? sender, DownloadItem e)
    {
        DownloadQueList.Add(e);
        // A null item name becomes an empty label.
        DownloadQueItemControl newQueControl = new DownloadQueItemControl()
        {
            ItemName = e.Name ?? "",
            QueItem = e
        };
        newQueControl.QueItemCancelClicked +=  DownloadQueItemControlOnQueItemCancelClicked;
        newQueControl.QueItemStartClicked += NewQueControlOnQueItemStartClicked;
        DownloadQueItemControls.Add(newQueControl);
    }

    private void NewQueControlOnQueItemStartClicked(object? sender, DownloadItem e)
    {
        _downloadManagerService.StartQueItemDownload(e);
    }

    /// <summary>
    /// Asks the service to remove the item and resets the progress display. The queue lists change
    /// only when the service raises NotifyQueItemRemoved.
    /// </summary>
    private void DownloadQueItemControlOnQueItemCancelClicked(object? o, DownloadItem eventArgs)
    {
        _downloadManagerService.RemoveQueItem(eventArgs);
        ProgressPercentage = 0;
        DownloadProgressText = string.Empty;
        DownloadTitleText = string.Empty;
    }
    
    /// <summary>
    /// Every progress report replaces the percentage, the text and the title together.
    /// </summary>
    private void DownloadManagerServiceOnNotifyOnDownloadProgressInfoChanged(object? sender, DownloadProgressInfo e)
    {
        ProgressPercentage = e.ProgressPercentage;
        DownloadProgressText = e.ProgressInfoText;
        DownloadTitleText = e.Title;
    }

    private void DownloadManagerServiceOnNotifyOnDownloadCanceled(object? sender, DownloadItem e)
    {
        ProgressPercentage = 0;
        DownloadProgressText = string.Empty;
        DownloadTitleText = string.Empty;
    }

    private void DownloadManagerServiceOnNotifyOnDownloadPaused(object? sender, bool e)
    {
        
    }

    /// <summary>
    /// Only marks the view as downloading. Figures arrive later through progress events.
    /// </summary>
    private void DownloadManagerServiceOnNotifyOnDownloadStarted(object? sender, EventArgs e)
    {
        IsDownloading = true;
    }

    private void DownloadManagerServiceOnNotifyOnDownloadComplete(object? sender, DownloadItem e)
    {
        
    }
}
