namespace Lemon.Core.Client.User
{
    /// <summary>
    /// The signed-in user and the token sent with credentialed calls.
    /// </summary>
    public class UserContext
    {
        public User User { get; set; }

        public Token Token { get; set; }
    }
}
