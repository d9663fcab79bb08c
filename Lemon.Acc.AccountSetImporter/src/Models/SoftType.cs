namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 软件类型枚举
    /// </summary>
    public enum SoftType
    {
        /// <summary>
        /// 金蝶Kis迷你版
        /// </summary>
        [System.ComponentModel.Description("金蝶Kis迷你版")]
        KisMNB = 1010,

        /// <summary>
        /// 金蝶Kis标准版
        /// </summary>
        [System.ComponentModel.Description("金蝶Kis标准版")]
        KisBZB = 1011,
        /// <summary>
        /// 金蝶Kis专业版
        /// </summary>
        [System.ComponentModel.Description("金蝶Kis专业版")]
        KisJZW = 1012,

        /// <summary>
        /// 用友T+
        /// </summary>
        [System.ComponentModel.Description("用友T+")]
        TPlus = 1020,

        /// <summary>
        /// 用友T3
        /// </summary>
        [System.ComponentModel.Description("用友T3")]
        T3 = 1030,
    }
}
