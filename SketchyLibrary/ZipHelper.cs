/*
 * Unpacks every entry of a zip file into a destination folder, making folders as it goes, and
 * raises UnzipProgressChanged after each entry, folder entries included.
 */
using System.IO.Compression;

namespace SketchyLibrary;

public class ZipHelper
{
	/// <summary>
	/// Percent of the archive's entries unpacked so far, from 0 to 100.
	/// </summary>
	public event EventHandler<double>? UnzipProgressChanged;

	public async Task ExtractAsync(string zipPath, string destinationDirectory, bool overwrite)
	{
		await using var archive = await ZipFile.OpenReadAsync(zipPath);
		Directory.CreateDirectory(destinationDirectory);
		var done = 0;
		foreach (var entry in archive.Entries)
		{
			var target = Path.Combine(destinationDirectory, entry.FullName);
			if (entry.FullName.EndsWith('/'))
				Directory.CreateDirectory(target);
			else
			{
				Directory.CreateDirectory(Path.GetDirectoryName(target)!);
				await entry.ExtractToFileAsync(target, overwrite);
			}
			// With 4 entries the reports are 25, 50, 75 and 100; an empty archive raises no event.
			UnzipProgressChanged?.Invoke(this, 100.0 * ++done / archive.Entries.Count);
		}
	}
}
