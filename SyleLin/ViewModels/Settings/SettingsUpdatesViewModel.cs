/*
 * Backs the update settings page. Its button command asks the account service for the newest
 * launcher release and compares it with the version in settings. If the user agrees, it downloads
 * the archive and hands it to a separate updater process before exiting. While a check runs, the
 * button is disabled and shows a spinner, and ResetUpdateButton restores it whenever nothing is
 * installed. The toolkit's ObservableProperty generator turns each underscore field into a
 * notifying property.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Layout;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CustomMessageBox.Avalonia;
using LoadingIndicators.Avalonia;
using SketchyLibrary;
using SyleLin.Models.ApiModels;
using SyleLin.Services;

namespace SyleLin.ViewModels.Settings;

public partial class SettingsUpdatesViewModel : ViewModelBase
{
    private readonly IAccountService _accountService;

    private readonly ISettingsService _settingsService;

    [ObservableProperty] private string _version;

    [ObservableProperty] private string _currentVersionText;

    /// <summary>
    /// Holds either the button text or, while a check runs, a LoadingIndicator control.
    /// </summary>
    [ObservableProperty] private object _loadingButtonContent;

    [ObservableProperty] private bool _loadingButtonEnabled = true;

    /// <summary>
    /// Sets only the button text, leaving the services and version fields unset.
    /// </summary>
    public SettingsUpdatesViewModel()
    {
        LoadingButtonContent = "Check for updates";
    }

    public SettingsUpdatesViewModel(IAccountService accountService, ISettingsService settingsService)
    {
        _accountService = accountService;
        _settingsService = settingsService;
        Version = settingsService.Settings.Version;
        CurrentVersionText = "CurrentVersion: " + Version;
        LoadingButtonContent = "Check for updates";
    }

    /// <summary>
    /// The toolkit generates LoadingButtonClickCommand from this method.
    /// </summary>
    [RelayCommand]
    private async Task LoadingButtonClick()
    {
        LoadingButtonEnabled = false;
        var indicator = new LoadingIndicator
        {
            IsActive = true, Height = 50,
            Width = 50, Mode = LoadingIndicatorMode.Arc
        };
        LoadingButtonContent = indicator;
        var latestUpdate = await _accountService.GetLatestLauncherUpdate();
        // Version compares component by component, so 1.10.0 counts as newer than 1.9.0. A null
        // reply skips the update, and a version string that Version cannot parse throws.
        if (latestUpdate != null &&
            new Version(_settingsService.Settings.Version) < new Version(latestUpdate.version))
        {
            var result =
                await new MessageBox("Do you want to update to " + latestUpdate.version + " now?",
                    "Updates available!", MessageBoxIcon.Info)
                {
                    HorizontalButtonsPanelAlignment = HorizontalAlignment.Center
                }.Show(MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1, "accent");

            // The button stays disabled while the dialog is open, and only Yes goes on to
            // download.
            if (result.Equals(MessageBoxResult.Yes))
            {
                var archivePath = await DownloadUpdate(latestUpdate);
                // The updater is expected next to the launcher binaries, with an .exe name
                // everywhere except Linux. It unpacks the archive it is given over that folder.
                ProcessStartInfo startInfo = new()
                {
                    ArgumentList = { archivePath },
                    FileName = !OperatingSystem.IsLinux()
                        ? Path.Combine(AppContext.BaseDirectory, "updater.exe")
                        : Path.Combine(AppContext.BaseDirectory, "updater"),
                    UseShellExecute = false,
                    CreateNoWindow = false
                };

                Process process = new()
                {
                    StartInfo = startInfo
                };

                process.Start();
                // The launcher exits right after starting the updater, without waiting for it.
                Environment.Exit(0);
            }
            else
            {
                ResetUpdateButton();
            }
        }
        else
        {
            ResetUpdateButton();
        }
    }

    /// <summary>
    /// Saves this OS's update archive into the app data's Cache and returns its path.
    /// </summary>
    private static async Task<string> DownloadUpdate(GetLatestLauncheUpdateResponse update)
    {
        // Every non-Linux system takes the Windows download URL.
        var address = OperatingSystem.IsLinux() ? update.linuxDownloadUrl : update.windowsDownloadUrl;
        // For version 2.1.0 this is AppData/Cache/update-2.1.0.zip, and an existing file of that
        // name is overwritten. The whole archive is held in memory before being written.
        var archivePath = Path.Combine(SketchyHelpers.AppDataDirectory, "Cache", $"update-{update.version}.zip");
        // CreateDirectory does nothing when Cache already exists.
        Directory.CreateDirectory(Path.GetDirectoryName(archivePath)!);
        using HttpClient client = new();
        await File.WriteAllBytesAsync(archivePath, await client.GetByteArrayAsync(address));
        return archivePath;
    }

    /// <summary>
    /// Runs the updater through pkexec so it asks for elevated rights. Launch failures are only
    /// written to the console.
    /// </summary>
    private static void LaunchUpdaterLinux()
    {
        // BaseDirectory ends with a separator, so GetDirectoryName yields the same folder without
        // it, e.g. /opt/app/ gives /opt/app.
        var psi = new ProcessStartInfo
        {
            FileName = "pkexec",
            Arguments = Path.Combine(AppContext.BaseDirectory, "updater"),
            UseShellExecute = true,
            WorkingDirectory = Path.GetDirectoryName(AppContext.BaseDirectory)
        };

        try
        {
            Process.Start(psi);
            Console.WriteLine("Updater launched with elevated privileges.");
        }
        catch (Exception ex)
        {
            Console.WriteLine("Failed to launch updater: " + ex.Message);
        }
    }

    /// <summary>
    /// Puts the button back to its idle text and re-enables it for another check.
    /// </summary>
    private void ResetUpdateButton()
    {
        LoadingButtonEnabled = true;
        LoadingButtonContent = "Check for updates";
    }
}
