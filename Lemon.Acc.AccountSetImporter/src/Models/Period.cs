/*
 * Accounting period, packed in the Voucher step; vouchers, entries and voucher auxiliaries carry
 * its PId.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 会计期间
    /// </summary>
    public class Period
    {
        public int PId { get; set; }

        public int Year { get; set; }

        public int SN { get; set; }

        public int Status { get; set; }

        public int TaxStatus { get; set; }

        public int Tax1Status { get; set; }
    }
}
