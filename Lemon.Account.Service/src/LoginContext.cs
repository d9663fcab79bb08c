/*
 * Input objects for the password and QR-code sign-in methods of ISignInManager.
 */
namespace Lemon.Account.Service
{
    public class PasswordSignInContext
    {
        /// <summary>
        /// Mobile is a long, so leading zeros or a plus sign are not kept.
        /// </summary>
        public long Mobile { get; set; }
        public string Password { get; set; }
    }

    public class QrCodeSignInContext
    {
        public long Mobile { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string VerifyCode { get; set; }

        public string TimeStamp { get; set; }
        public string Stamp { get; set; }

        public string RedirectUrl { get; set; }
    }
}
