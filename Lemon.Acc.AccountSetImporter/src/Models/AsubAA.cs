/*
 * One row for each pairing of a subject with an auxiliary type.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 科目的辅助核算类别
    /// </summary>
    public class AsubAA
    {
        public int AsubId { get; set; }

        public int AATId { get; set; }
    }
}
