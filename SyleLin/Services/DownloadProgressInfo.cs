/*
 * Plain holder for a download's title, progress text and progress percentage.
 */
namespace SyleLin.Services;

public class DownloadProgressInfo
{
    public string Title { get; set; }
    
    public string ProgressInfoText { get; set; }
    
    public double ProgressPercentage { get; set; }
}
