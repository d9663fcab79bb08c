namespace Lemon.Core.Client.User
{
    public class Token
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        /// <summary>
        /// Seconds the access token stays valid.
        /// </summary>
        public int ExpireIn { get; set; }
    }
}
