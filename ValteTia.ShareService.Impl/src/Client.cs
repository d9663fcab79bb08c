/*
 * Represents one connected client whose name has the form "instance@startUri". The name is
 * lower-cased when it is set. The part before the first "@" is its AppInstanceName, and the part
 * after it is its StartUri.
 */
using System;

namespace ValteTia.ShareService.Impl
{
    public class Client
    {
        public string Id { get; set; }

        private string _orginalName = string.Empty;

        public string OrginalName
        {
            get { return _orginalName; }
            set
            {
                _orginalName = value.ToLower();
            }
        }

        public Uri Uri
        {
            get
            {
                return new Uri(StartUri);
            }
        }

        public string StartUri
        {
            get
            {
                return OrginalName.Substring(SpliterPos + 1);
            }
        }

        public string AppInstanceName
        {
            get
            {
                return OrginalName.Substring(0, SpliterPos);
            }
        }

        public int SpliterPos
        {
            get
            {
                // With no "@" this is -1, so AppInstanceName throws while StartUri returns the
                // whole name. For example, "a@b" gives instance "a" and start "b".
                return OrginalName.IndexOf("@");
            }
        }

        public Action<string> Send { get; set; }
    }
}
