using System.Collections.Generic;

namespace Lemon.Core.Client.User
{
    public class User
    {
        public string UserName { get; set; }

        /// <summary>
        /// Further fields by name, e.g. "HeadImg" holding the avatar as base64.
        /// </summary>
        public Dictionary<string, string> ExtraData { get; set; }
    }
}
