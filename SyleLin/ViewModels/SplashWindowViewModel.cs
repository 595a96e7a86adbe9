using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace SyleLin.ViewModels;

public partial class SplashWindowViewModel : ViewModelBase
{
	[ObservableProperty] private string _statusMessage = "Loading...";

	/// <summary>
	/// Called once on the UI thread when the splash is done.
	/// </summary>
	public Action? OnloadCompleteCallback { get; set; }

	public SplashWindowViewModel()
	{
		_ = Load();
	}

	private async Task Load()
	{
		await Task.Delay(TimeSpan.FromSeconds(1));
		Dispatcher.UIThread.Post(() => OnloadCompleteCallback?.Invoke());
	}
}
