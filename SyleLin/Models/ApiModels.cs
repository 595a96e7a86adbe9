/*
 * Request and response shapes for login, user data, games and launcher updates.
 * GetLatestLauncheUpdateResponse is the only type with its own logic, a validity check on its
 * version. Lowercase property names are used as declared.
 */
namespace SyleLin.Models.ApiModels
{
        public class LoginRequest
        {
            public required string Username { get; set; }
            public required string Password { get; set; }
        }

        public class LoginResponse
        {
            public string accessToken { get; set; } = string.Empty;
            /// <summary>
            /// Until set, expiry holds DateTime.MinValue and accessToken and refreshToken hold
            /// empty strings.
            /// </summary>
            public DateTime expiry { get; set; } = DateTime.MinValue;
            public string refreshToken { get; set; } = string.Empty;

            /// <summary>
            /// Success is false until set. ResultMessage is null until set.
            /// </summary>
            public bool Success { get; set; }
            public string? ResultMessage { get; set; }
        }

        public record UserDataResponse
        {
            public string id { get; set; }
            public string userName { get; set; }
            public string email { get; set; }
            public DateTime lastLogin { get; set; }
            public UserProfileResponse userProfile { get; set; }
        }

        public record UserProfileResponse
        {
            public string profilePictureUrl { get; set; }
        }

        public record GameResponse
        {
            public int Id { get; set; }
            public string? name { get; set; }
            public Guid guid { get; set; }
            public string version { get; set; }
            public string backgroundUrl { get; set; }
            public string gameIconUrl { get; set; } = string.Empty;
        }

        /// <summary>
        /// Carries every GameResponse member plus downloadUrl, which defaults to an empty string.
        /// </summary>
        public record StoreGamesResponse : GameResponse
        {
            public string downloadUrl { get; set; } = string.Empty;
        }

        public enum UpdateCompatibleOs
        {
            Windows,
            Linux,
            /// <summary>
            /// The values are implicit: Windows is 0, Linux is 1 and Both is 2.
            /// </summary>
            Both
        }

        public record GetLatestLauncheUpdateResponse
        {
            public int id { get; set; }
            public string version { get; set; }
            public UpdateCompatibleOs compatibleOs { get; set; }
            public string changeLog { get; set; }
            public string linuxDownloadUrl { get; set; }
            public string windowsDownloadUrl { get; set; }

            /// <summary>
            /// Only version is checked. A null, empty or whitespace-only version such as "  " gives
            /// false, and the download URLs and changeLog are never examined.
            /// </summary>
            public bool IsValid()
            {
                return !string.IsNullOrWhiteSpace(version);
            }
        }
}
