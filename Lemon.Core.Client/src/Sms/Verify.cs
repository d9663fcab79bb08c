namespace Lemon.Core.Client.Sms
{
    /// <summary>
    /// Issued with an SMS code; the code sign-in sends both values back with the code.
    /// </summary>
    public class Verify
    {
        public string TimeStamp { get; set; }

        public string Stamp { get; set; }
    }
}
