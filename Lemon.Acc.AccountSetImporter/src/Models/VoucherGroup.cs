/*
 * Voucher group that vouchers refer to by VGId, packed as VoucherGroup.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 凭证字
    /// </summary>
    public class VoucherGroup
    {
        public int VGId { get; set; }

        public string VGNamge { get; set; }

        public string VGTitle { get; set; }
    }
}
