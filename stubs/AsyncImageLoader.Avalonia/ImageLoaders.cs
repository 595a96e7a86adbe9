// Stand-in for the AsyncImageLoader.Avalonia package (not served by any registry here): loads an
// image from its web address, keeps a copy on disk and sets it on an ImageBrush.
using System.Security.Cryptography;
using System.Text;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;

namespace AsyncImageLoader
{
	public interface IAsyncImageLoader
	{
		Task<Bitmap?> ProvideImageAsync(string url);
	}

	public static class ImageLoader
	{
		public static IAsyncImageLoader AsyncImageLoader { get; set; } = new Loaders.DiskCachedWebImageLoader(Path.GetTempPath());
	}

	public class ImageBrushLoader : AvaloniaObject
	{
		public static IAsyncImageLoader AsyncImageLoader { get; set; } = ImageLoader.AsyncImageLoader;

		public static readonly AttachedProperty<string?> SourceProperty =
			AvaloniaProperty.RegisterAttached<ImageBrushLoader, ImageBrush, string?>("Source");

		static ImageBrushLoader()
		{
			SourceProperty.Changed.AddClassHandler<ImageBrush>(async (brush, e) =>
			{
				var url = e.NewValue as string;
				var bitmap = string.IsNullOrEmpty(url) ? null : await AsyncImageLoader.ProvideImageAsync(url);
				// A newer address set while this one loaded wins.
				if (GetSource(brush) == url) Dispatcher.UIThread.Post(() => brush.Source = bitmap);
			});
		}

		public static string? GetSource(ImageBrush element) => element.GetValue(SourceProperty);
		public static void SetSource(ImageBrush element, string? value) => element.SetValue(SourceProperty, value);
	}
}

namespace AsyncImageLoader.Loaders
{
	/// <summary>
	/// Keeps each fetched image in the cache folder under a hash of its address, and reads it from
	/// there on later requests.
	/// </summary>
	public class DiskCachedWebImageLoader(string cacheFolder) : IAsyncImageLoader
	{
		private static readonly HttpClient Client = new();

		public async Task<Bitmap?> ProvideImageAsync(string url)
		{
			try
			{
				var path = Path.Combine(cacheFolder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url))));
				if (!File.Exists(path))
				{
					var data = await Client.GetByteArrayAsync(url);
					Directory.CreateDirectory(cacheFolder);
					await File.WriteAllBytesAsync(path, data);
				}
				return new Bitmap(path);
			}
			catch (Exception)
			{
				// An image that can't be fetched or decoded leaves the brush empty.
				return null;
			}
		}
	}
}
