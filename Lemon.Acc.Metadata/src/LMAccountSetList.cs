/*
 * Data holder pairing a sequence of account sets with the currently selected id, year and month.
 */
using System.Collections.Generic;

namespace Lemon.Acc.Metadata
{
    public class LMAccountSetList
    {
        public IEnumerable<LMAccountSet> AccountList { get; set; }
        public int CurrentASID { get; set; }
        public string CurrentYear {get; set;}
        public string CurrentMonth { get; set; }
        public string CurrentEncriyAS { get; set; }
    }
}
