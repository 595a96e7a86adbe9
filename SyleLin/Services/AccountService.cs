/*
 * Wraps the launcher's REST API. Each method builds a fresh RestClient on RequestUrl, sends one
 * request, logs the outcome through SketchyLogger and turns the reply into a model or a failure
 * value. Failures come back as return values rather than exceptions, though malformed JSON in a
 * 200 reply still throws from JsonSerializer. RefreshToken and GetUserData read the saved JWT pair
 * from the injected token storage, and RefreshToken writes the new pair back, so a refresh must
 * finish before GetUserData can send the new bearer token. GetStoreGames also fills the shared
 * AvailableGames collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Authenticators.OAuth2;
using SketchyLibrary.Models;
using SketchyLibrary.Services.Logger;
using SyleLin.Models;
using SyleLin.Models.ApiModels;
using SyleLin.Services.JwtStorage;

namespace SyleLin.Services;

public class AccountService(ITokenStorage tokenStorageService) : IAccountService
{
    /// <summary>
    /// Filled by GetStoreGames, raising a change notification per added game. Each call appends
    /// without clearing, so calling it twice lists every game twice.
    /// </summary>
    public ObservableCollection<AvailableGame> AvailableGames { get; } = [];
    /// <summary>
    /// Base address for every request, from SYLELIN_API_URL when it is set. A new RestClient is
    /// built per call against it.
    /// </summary>
    public static string RequestUrl =>
        Environment.GetEnvironmentVariable("SYLELIN_API_URL") ?? "https://gamelauncher-api.example";

    public UserData UserData { get; set; }

    /// <summary>
    /// Returns Success true only for a 200 reply whose body deserializes to a LoginResponse. Every
    /// other path returns Success false with a message, and no path here stores the returned
    /// tokens.
    /// </summary>
    public async Task<LoginResponse> Login(NetworkCredential credentials)
    {
        RestClient client = new(RequestUrl);

        RestRequest request = new("account/login", Method.Get);
        request.AddJsonBody(new { username = credentials.UserName, password = credentials.Password });

        RestResponse response = await client.ExecutePostAsync(request);

        // Failures are told apart by status and body. A 400 with a body means rejected
        // credentials, any other non-200 with a body passes on RestSharp's ErrorMessage, and a
        // reply with no body at all is reported as a failed connection.
        if (response.StatusCode != HttpStatusCode.OK)
        {
            if (response.Content != null && response.StatusCode == HttpStatusCode.BadRequest)
            {
                SketchyLogger.Log().Warning(
                    "{ResponseResponseUri} {ResponseStatusCode} {ResponseErrorMessage}",
                    response.ResponseUri,
                    response.StatusCode,
                    response.ErrorMessage);
                return new LoginResponse
                {
                    Success = false,
                    ResultMessage = "Invalid Credentials!"
                };
            }

            if (response.Content != null)
            {
                SketchyLogger.Log().Warning(
                    "{ResponseResponseUri} {ResponseStatusCode} {ResponseErrorMessage}",
                    response.ResponseUri,
                    response.StatusCode,
                    response.ErrorMessage);
                return new LoginResponse
                {
                    Success = false,
                    ResultMessage = response.ErrorMessage
                };
            }

            SketchyLogger.Log().Warning(
                "{ResponseResponseUri} {ResponseStatusCode} {ResponseErrorMessage}",
                response.ResponseUri,
                response.StatusCode,
                response.ErrorMessage);
            return new LoginResponse
            {
                Success = false,
                ResultMessage = "Failed to Connect to the server!"
            };
        }

        if (response.Content != null)
        {
            // Malformed JSON throws JsonException out of the method. A literal null body gives
            // null and falls through to the failure return at the end.
            var loginResponse = JsonSerializer.Deserialize<LoginResponse>(response.Content);

            if (loginResponse != null)
            {
                // Both fields are set here, overriding any values deserialized from the body.
                loginResponse.Success = true;
                loginResponse.ResultMessage = "Success";

                SketchyLogger.Log()
                    .Information(
                        "{ResponseResponseUri} {ResponseStatusCode}",
                        response.ResponseUri,
                        response.StatusCode);

                return loginResponse;
            }
        }

        // Reached on a 200 with no body or a null JSON value, where ErrorMessage may itself be
        // null.
        return new LoginResponse
        {
            Success = false,
            ResultMessage = response.ErrorMessage
        };
    }

    /// <summary>
    /// Sends the stored refresh token, or an empty string when nothing is stored. On a 200 with a
    /// readable body it replaces the stored JWT model with the new access token, refresh token and
    /// expiry.
    /// </summary>
    public async Task RefreshToken()
    {
        var oldToken = tokenStorageService.Load()?.RefreshToken ?? string.Empty;

        RestClient client = new(RequestUrl);

        RestRequest request = new("account/refresh-token", Method.Get);
        request.AddJsonBody(new { oldToken });

        RestResponse response = await client.ExecutePostAsync(request);

        // Any non-200 reply leaves storage untouched, and the caller gets no signal beyond the
        // warning log.
        if (response.StatusCode != HttpStatusCode.OK)
        {
            SketchyLogger.Log().Warning(
                "{ResponseResponseUri} {ResponseStatusCode} {ResponseErrorMessage}",
                response.ResponseUri,
                response.StatusCode,
                response.ErrorMessage);
            return;
        }

        if (response.Content != null)
        {
            var loginResponse = JsonSerializer.Deserialize<LoginResponse>(response.Content);

            if (loginResponse != null)
            {
                SketchyLogger.Log()
                    .Information(
                        "{ResponseResponseUri} {ResponseStatusCode}",
                        response.ResponseUri,
                        response.StatusCode);

                loginResponse.Success = true;
                loginResponse.ResultMessage = "Success";
                // Saves a new JwtModel rather than editing the loaded one, so all three values are
                // replaced together.
                tokenStorageService.Save(new JwtModel
                {
                    Token = loginResponse.accessToken,
                    RefreshToken = loginResponse.refreshToken,
                    Expiry = loginResponse.expiry
                });
            }
        }
    }

    /// <summary>
    /// Returns null when the account was created. Otherwise it returns the server's reason, or
    /// "Failed to Connect to the server!" when no answer came.
    /// </summary>
    public async Task<string?> Register(string username, string email, string password)
    {
        RestClient client = new(RequestUrl);

        RestRequest request = new("account/register", Method.Post);
        request.AddJsonBody(new { username, email, password });

        RestResponse response = await client.ExecutePostAsync(request);

        if (response.StatusCode != HttpStatusCode.OK)
        {
            SketchyLogger.Log().Warning(
                "{ResponseResponseUri} {ResponseStatusCode} {ResponseErrorMessage}",
                response.ResponseUri,
                response.StatusCode,
                response.ErrorMessage);
            // The raw response body becomes the returned reason, so whatever text or JSON the
            // server sends is passed on as is. An empty or missing body falls back to the
            // connection message.
            return string.IsNullOrEmpty(response.Content) ? "Failed to Connect to the server!" : response.Content;
        }

        SketchyLogger.Log()
            .Information(
                "{ResponseResponseUri} {ResponseStatusCode}",
                response.ResponseUri,
                response.StatusCode);
        return null;
    }

    /// <summary>
    /// Authorizes with the stored access token as a Bearer header, and the header carries an empty
    /// token when nothing is stored. Returns null on any non-200 reply or when the body is missing
    /// or deserializes to null.
    /// </summary>
    public async Task<UserData> GetUserData()
    {
        RestClient client = new(RequestUrl);

        OAuth2AuthorizationRequestHeaderAuthenticator authenticator =
            new(tokenStorageService.Load()?.Token ?? string.Empty, "Bearer");

        RestRequest request = new("profile/userdata", Method.Get)
        {
            Authenticator = authenticator
        };

        RestResponse response = await client.ExecuteGetAsync(request);

        if (response.StatusCode != HttpStatusCode.OK)
        {
            SketchyLogger.Log()
                .Warning("{ResponseResponseUri} {ResponseStatusCode} {ResponseErrorMessage}",
                    response.ResponseUri,
                    response.StatusCode,
                    response.ErrorMessage);

            return null;
        }

        if (response.Content != null)
        {
            var apiUserDataResponse = JsonSerializer.Deserialize<UserDataResponse>(response.Content);

            if (apiUserDataResponse != null)
            {
                SketchyLogger.Log()
                    .Information(
                        "{ResponseResponseUri} {ResponseStatusCode}",
                        response.ResponseUri,
                        response.StatusCode);

                // Maps the API shape to UserData, with the picture URL read through the nested
                // userProfile object.
                return new UserData
                {
                    Id = apiUserDataResponse.id,
                    UserName = apiUserDataResponse.userName,
                    Email = apiUserDataResponse.email,
                    ProfilePictureUrl = apiUserDataResponse.userProfile.profilePictureUrl
                };
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null on a non-200 reply, the raw deserialized list on success, and an empty list
    /// when a 200 reply has no body. AvailableGames receives mapped AvailableGame copies rather
    /// than these API objects.
    /// </summary>
    public async Task<List<StoreGamesResponse>> GetStoreGames()
    {
        RestClient client = new(RequestUrl);

        RestRequest request = new("GamesStore/GetGames", Method.Get);

        RestResponse response = await client.ExecuteGetAsync(request);

        if (response.StatusCode != HttpStatusCode.OK)
        {
            SketchyLogger.Log()
                .Warning("{ResponseResponseUri} {ResponseStatusCode} {ResponseErrorMessage}",
                    response.ResponseUri,
                    response.StatusCode,
                    response.ErrorMessage);

            return null;
        }

        if (response.Content != null)
        {
            var responseList = JsonSerializer.Deserialize<List<StoreGamesResponse>>(response.Content);

            foreach (var availableGame in responseList)
            {
                AvailableGames.Add(new AvailableGame
                {
                    Id = availableGame.Id,
                    Name = availableGame.name,
                    Guid = availableGame.guid,
                    BackgroundUrl = availableGame.backgroundUrl,
                    IconUrl = availableGame.gameIconUrl,
                    Version = availableGame.version,
                    DownloadUrl = availableGame.downloadUrl
                });
            }

            SketchyLogger.Log().Information(
                "{ResponseResponseUri} {ResponseStatusCode}",
                response.ResponseUri,
                response.StatusCode);

            if (responseList != null)
            {
                return responseList;
            }
        }

        return new List<StoreGamesResponse>();
    }

    /// <summary>
    /// Returns null on a non-200 reply, so callers can tell a failed check from an answer. When a
    /// 200 reply has no body or a null JSON value, it returns an empty response object.
    /// </summary>
    public async Task<GetLatestLauncheUpdateResponse> GetLatestLauncherUpdate()
    {
        RestClient client = new(RequestUrl);

        // Every non-Linux system, not only Windows, asks for the Windows version.
        RestRequest request = new(OperatingSystem.IsLinux() ?
            "GameLauncher/GetLatestLinuxVersion" : "GameLauncher/GetLatestWindowsVersion", Method.Get);

        RestResponse response = await client.ExecuteGetAsync(request);

        if (response.StatusCode != HttpStatusCode.OK)
        {
            SketchyLogger.Log()
                .Warning("{ResponseResponseUri} {ResponseStatusCode} {ResponseErrorMessage}",
                    response.ResponseUri,
                    response.StatusCode,
                    response.ErrorMessage);

            return null;
        }

        if (response.Content == null)
        {
            return new GetLatestLauncheUpdateResponse();
        }

        var updateResponse = JsonSerializer.Deserialize<GetLatestLauncheUpdateResponse>(response.Content);

        SketchyLogger.Log()
            .Information(
                "{ResponseResponseUri} {ResponseStatusCode}",
                response.ResponseUri,
                response.StatusCode);

        updateResponse ??= new GetLatestLauncheUpdateResponse();

        return updateResponse;
    }
}
