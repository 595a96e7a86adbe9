/*
 * Extracts the zip archive named by the first command-line argument into this program's own
 * folder, returning exit code 0 on success, 1 when no path is given, and 2 when extraction throws.
 */
using SketchyLibrary;
using SketchyLibrary.Services.Crash;
using SketchyLibrary.Services.Logger;

namespace UpdateHelper;

class Program
{
    static async Task<int> Main(string[] args)
    {
        if (args.Length == 0)
        {
            SketchyLogger.Log().Warning("Missing zip path.");
            return 1;
        }
        var zipPath = args[0];
        // AppContext.BaseDirectory is the folder of the running assembly, so the extracted files
        // land beside this helper.
        var dir = AppContext.BaseDirectory;
        try
        {
            var zip = new ZipHelper();
            await zip.ExtractAsync(zipPath, dir, true);
            SketchyLogger.Log().Information("Update Complete, Restarting Launcher");
            return 0;
        }
        catch (Exception ex)
        {
            CrashService.SetCrashData(ex);
            SketchyLogger.Log().Error("UpdateHelper threw an unhandled exception: {0}", ex.Message);
            return 2;
        }
    }
}
