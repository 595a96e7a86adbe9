/*
 * User account data. Id and UserName are init-only, so they cannot change after the object is
 * created.
 */
namespace SyleLin.Models
{
    public class UserData
    {
        /// <summary>
        /// True for any non-empty Id, including whitespace.
        /// </summary>
        public bool IsValid => !string.IsNullOrEmpty(Id);
        public required string Id { get; init; }
        public required string UserName { get; init; }
        public required string Email { get; set; }
        public DateTime LastLogin { get; set; }
        public required string ProfilePictureUrl { get; set; }
    }
}
