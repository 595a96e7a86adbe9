/*
 * Starts a game executable, waits for it to exit, and reports how long it ran both as the return
 * value and through the GameExited event. On Windows the executable is started directly through
 * the shell, while on Linux it runs under wine inside an xterm window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace SyleLin.Services;

public class LaunchGameService : ILaunchGameService
{
    public event EventHandler<TimeSpan>? GameExited;

    public async Task<TimeSpan> RunGameAsync(string exePath, string? arguments = null)
    {
        ProcessStartInfo startInfo = new();

        if (OperatingSystem.IsWindows())
        {
            startInfo = new ProcessStartInfo
            {
                FileName = exePath,
                Arguments = arguments ?? "",
                UseShellExecute = true,
                CreateNoWindow = false
            };
        }
        else if (OperatingSystem.IsLinux())
        {
            startInfo = new ProcessStartInfo
            {
                FileName = "xterm",
                Arguments = "-e wine \"" + (exePath ?? "").Replace("\"", "\\\"") + "\"",
                UseShellExecute = true,
                CreateNoWindow = false,
                WorkingDirectory = Path.GetDirectoryName(exePath) ?? ""
            };
        }

        using Process process = new()
        {
            StartInfo = startInfo
        };

        // Timing uses UtcNow, so local clock changes such as daylight saving do not skew the
        // session length.
        var start = DateTime.UtcNow;
        process.Start();
        // On Linux the awaited process is xterm, so the measured time covers the terminal's whole
        // lifetime.
        await process.WaitForExitAsync();
        var sessionTime = DateTime.UtcNow - start;

        GameExited?.Invoke(this, sessionTime);
        return sessionTime;
    }
}
