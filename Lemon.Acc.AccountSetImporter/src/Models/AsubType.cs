namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 科目类别
    /// </summary>
    public enum AsubType
    {
        /// <summary>
        /// 资产
        /// </summary>
        资产 = 1,

        /// <summary>
        /// 负债
        /// </summary>
        负债 = 2,

        /// <summary>
        /// 共同
        /// </summary>
        共同 = 3,

        /// <summary>
        /// 权益
        /// </summary>
        权益 = 4,

        /// <summary>
        /// 成本
        /// </summary>
        成本 = 5,

        /// <summary>
        /// 损益
        /// </summary>
        损益 = 6,

        /// <summary>
        /// 净资产
        /// </summary>
        净资产 = 7,

        /// <summary>
        /// 收入
        /// </summary>
        收入 = 8,

        /// <summary>
        /// 费用
        /// </summary>
        费用 = 9,

        /// <summary>
        /// Marks a missing subject type. It lies outside 1 to 9, and 0 is no named value either.
        /// </summary>
        不存在 = -1
    }
}
