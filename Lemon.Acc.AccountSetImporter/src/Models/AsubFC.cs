/*
 * One row for each pairing of a subject with a foreign currency.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 科目的外币
    /// </summary>
    public class AsubFC
    {
        public int AsubId { get; set; }

        public int FCId { get; set; }
    }
}
