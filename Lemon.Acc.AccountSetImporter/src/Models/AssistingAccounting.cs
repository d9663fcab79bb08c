/*
 * Ties one voucher entry (PId, VId, VEId) to a subject and to one auxiliary type and item.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 凭证分录的辅助核算
    /// </summary>
    public class AssistingAccounting
    {
        public int PId { get; set; }

        public int VId { get; set; }

        public int VEId { get; set; }

        public int AsubId { get; set; }

        public int AATId { get; set; }

        public int AAEId { get; set; }
    }
}
