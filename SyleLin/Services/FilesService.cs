/*
 * Shows the platform file pickers through the given window's StorageProvider, either opening one
 * file or choosing one save target. Each method returns null when the user cancels.
 */
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;

namespace SyleLin.Services;

public class FilesService(Window target) : IFilesService
{
    public async Task<IStorageFile?> OpenFileAsync()
    {
        var storageProvider = target.StorageProvider;

        var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Open Text File",
            AllowMultiple = false
        });

        // A cancelled picker gives an empty list, which maps to null here.
        return files.Count >= 1 ? files[0] : null;
    }

    public async Task<IStorageFile?> SaveFileAsync()
    {
        var storageProvider = target.StorageProvider;

        return await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Save Text File"
        });
    }
}
