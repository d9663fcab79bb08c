/*
 * Voucher header placed in one period and one voucher group; its entries attach by VId.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 凭证
    /// </summary>
    public class Voucher
    {
        public int PId { get; set; }

        public int VId { get; set; }

        public int VGId { get; set; }

        public int VNum { get; set; }

        public System.DateTime VDate { get; set; }
    }
}
