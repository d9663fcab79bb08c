/*
 * Plain data holder for one account set: numeric id, name and standard.
 */
namespace Lemon.Acc.Metadata
{
    public class LMAccountSet
    {
        public int AsId { get; set; }

        public string ASName { get; set; }

        public int AccountStandard { get; set; }
    }
}
