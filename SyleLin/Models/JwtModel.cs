/*
 * Holds an access token, its refresh token and expiry. Both tokens default to empty.
 */
namespace SyleLin.Models
{
    public class JwtModel
    {
        public string Token { get; set; } = string.Empty;

        public string RefreshToken { get; set; } = string.Empty;
        public DateTime Expiry { get; set; }
    }
}
