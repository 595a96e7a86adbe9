/*
 * Describes one download job: target file and folder, source URL, display name, owning game guid,
 * and an optional Downloader service.
 */
using Downloader;

namespace SyleLin.Models
{
    public class DownloadItem
    {
        private string? _folderPath;
        /// <summary>
        /// With no folder set, this falls back to the directory of FileName, so "/games/a/data.pak"
        /// gives "/games/a".
        /// </summary>
        public string FolderPath { get => _folderPath ?? Path.GetDirectoryName(FileName)!; set { _folderPath = value; } }
        public string FileName { get; set; }
        public string Url { get; set; }
        public bool ValidateData { get; set; }
        public string Name { get; set; }
        public Guid GameGuid { get; set; }
        public DownloadService? DownloadService { get; set; }
    }
}
