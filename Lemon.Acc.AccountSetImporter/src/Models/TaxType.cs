/*
 * Taxpayer categories: small-scale taxpayer is 1, general taxpayer is 2.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 税务类型
    /// </summary>
    public enum TaxType
    {
        小规模纳税人 = 1,

        一般纳税人 = 2
    }
}
