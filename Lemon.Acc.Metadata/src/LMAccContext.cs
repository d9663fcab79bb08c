/*
 * Stores an id string and treats a stored value of "0" as a new account set.
 */
namespace Lemon.Acc.Metadata
{
    public class LMAccContext
    {
        string _encryptAsid;

        public bool IsNewAccountSet
        {
            get {
                return _encryptAsid == "0";
            }
        }

        public string EncryptAsid
        {
            get {
                // A stored "0" reads back as an empty string, while null passes through unchanged.
                return IsNewAccountSet ? "" : this._encryptAsid;
            }
            set {
                this._encryptAsid = value;
            }
        }
    }
}
