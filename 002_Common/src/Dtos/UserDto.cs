/*
 * Carries login data: a username, a password and a token.
 */
namespace Common.Dtos
{
    public class UserDto
    {
        public string Password { get; set; }

        public string Token { get; set; }

        public string Username { get; set; }
    }
}
