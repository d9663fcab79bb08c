/*
 * Ledger settings, packed as the AccountSet zip entry and returned as the Data of a successful
 * pack.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 账套
    /// </summary>
    public class AccountSet
    {
        public string AsName { get; set; }

        public TaxType TaxType { get; set; }

        public System.DateTime StartDate { get; set; }

        public int CurrentYear { get; set; }

        public int CurrentSn { get; set; }
    }
}
