/*
 * Declares the account server calls the views use, plus the available games and user data the
 * service holds.
 */
using System.Collections.ObjectModel;
using System.Net;
using SketchyLibrary.Models;
using SyleLin.Models;
using SyleLin.Models.ApiModels;

namespace SyleLin.Services;

public interface IAccountService
{
	ObservableCollection<AvailableGame> AvailableGames { get; }
	UserData UserData { get; set; }
	Task<LoginResponse> Login(NetworkCredential credentials);
	/// <summary>
	/// Null means the account was created; any other value is the message to show.
	/// </summary>
	Task<string?> Register(string username, string email, string password);
	Task RefreshToken();
	Task<UserData> GetUserData();
	Task<List<StoreGamesResponse>> GetStoreGames();
	Task<GetLatestLauncheUpdateResponse> GetLatestLauncherUpdate();
}
