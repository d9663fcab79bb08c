/*
 * One voucher line posting to a single subject; its AssistingAccounting rows share its PId, VId
 * and VEId.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 凭证分录
    /// </summary>
    public class VoucherEntry
    {
        public int PId { get; set; }

        public int VId { get; set; }

        public int VEId { get; set; }

        public string Description { get; set; }

        public int AsubId { get; set; }

        /// <summary>
        /// Debit and Credit are doubles, so summing a voucher's lines can leave a tiny nonzero
        /// difference.
        /// </summary>
        public double Debit { get; set; }

        public double Credit { get; set; }

        public double Quantity { get; set; }

        public double Price { get; set; }

        public int ForeignCurrency { get; set; }

        public int FCId { get; set; }

        public double FCRate { get; set; }

        public double FCAmount { get; set; }

        public string AAEIds { get; set; }
    }
}
