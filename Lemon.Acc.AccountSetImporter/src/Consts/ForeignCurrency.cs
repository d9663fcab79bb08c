/*
 * Flag values for the ForeignCurrency ints on AccountSubject and VoucherEntry.
 */
namespace Lemon.Acc.AccountSetImporter.Consts
{
    /// <summary>
    /// 是否外币核算
    /// </summary>
    public static class ForeignCurrency
    {
        public const int 是 = 1;

        public const int 否 = 0;
    }
}
