using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace SyleLin.Services;

/// <summary>
/// Dialogs open on the window passed in, which is registered once at startup.
/// </summary>
public class FilesService(Window target) : IFilesService
{
    public async Task<IStorageFile?> OpenFileAsync()
    {
        var topLevel = target.StorageProvider;

        var files = await topLevel.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Open Text File",
            AllowMultiple = false
        });

        // A cancelled picker yields an empty list, and that comes back as null.
        return files.Count >= 1 ? files[0] : null;
    }

    public async Task<IStorageFile?> SaveFileAsync()
    {
        var topLevel = target.StorageProvider;

        // Returns null when the user cancels the dialog.
        return await topLevel.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Save Text File"
        });
    }
}
