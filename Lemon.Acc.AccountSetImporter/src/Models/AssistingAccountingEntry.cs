/*
 * An auxiliary item belonging to one type through AATId, packed as AssistingAccountingEntry.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 辅助核算项目
    /// </summary>
    public class AssistingAccountingEntry
    {
        public int AAEId { get; set; }

        public int AATId { get; set; }

        public string AANum { get; set; }

        public string AAName { get; set; }
    }
}
