/*
 * Declares open and save file pickers, each giving an Avalonia storage file or null.
 */
using Avalonia.Platform.Storage;

namespace SyleLin.Services;

public interface IFilesService
{
	Task<IStorageFile?> OpenFileAsync();
	Task<IStorageFile?> SaveFileAsync();
}
