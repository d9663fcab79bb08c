using System.ComponentModel;

namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 错误类型
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// Each other value is a distinct bit, so types can be combined. Unknow is 0, the empty
        /// combination.
        /// </summary>
        Unknow = 0,

        /// <summary>
        /// 辅助核算类别
        /// </summary>
        [Description("辅助核算类别导入：")]
        ATT = 0x1,

        /// <summary>
        /// 辅助核算项目
        /// </summary>
        [Description("辅助核算项目导入：")]
        AAE = 0x2,

        /// <summary>
        /// 科目
        /// </summary>
        [Description("科目导入：")]
        Asub = 0x4,

        /// <summary>
        /// 期初
        /// </summary>
        [Description("期初导入：")]
        Initial = 0x8,

        /// <summary>
        /// 凭证
        /// </summary>
        [Description("凭证导入：")]
        Voucher = 0x10,
    }
}
