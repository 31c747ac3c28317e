/*
 * Holds one account's Username, Token and RefreshToken, with IsSubUser and OwnerId for ownership,
 * plus an IsAtSchool flag that stays false unless passed.
 */
namespace Repository.Model
{
    public class User
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Token { get; set; }
        public string RefreshToken { get; set; }
        public bool IsSubUser { get; set; }
        public string OwnerId { get; set; }
        public bool IsAtSchool { get; set; }

        public User() { }

        /// <summary>
        /// The parameters come in a different order from the assignments, but each one lands in its
        /// matching property, and Id stays zero.
        /// </summary>
        public User(string username, string token, string refreshToken, bool isSubUser, string ownerId, bool isAtSchool = false) {
            Username = username;
            Token = token;
            RefreshToken = refreshToken;
            IsSubUser = isSubUser;
            IsAtSchool = isAtSchool;
            OwnerId = ownerId;
        }
    }
}
