/*
 * An auxiliary category; AsubAA rows and entries refer to it by AATId.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 辅助核算类别
    /// </summary>
    public class AssistingAccountingType
    {
        public int AATId { get; set; }

        public string AATName { get; set; }
    }
}
