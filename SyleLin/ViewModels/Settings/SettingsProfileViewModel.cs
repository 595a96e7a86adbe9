using CommunityToolkit.Mvvm.Input;
using SyleLin.Services;

namespace SyleLin.ViewModels.Settings;

public partial class SettingsProfileViewModel(
	IAccountService accountService,
	ISettingsService settingsService,
	ITokenStorage tokenStorage) : ViewModelBase
{
	/// <summary>
	/// The signed-in user's id.
	/// </summary>
	public string Uuid { get; } = accountService.UserData.Id;

	/// <summary>
	/// Resets the settings and deletes the stored token, so the next start shows the login form.
	/// </summary>
	[RelayCommand]
	private void DeleteProfile()
	{
		settingsService.Reset();
		tokenStorage.Delete();
	}
}
