/*
 * Flag values for AccountSubject.QuantityAccounting; an unset subject holds 否 (0).
 */
namespace Lemon.Acc.AccountSetImporter.Consts
{
    /// <summary>
    /// 是否数量核算
    /// </summary>
    public static class QuantityAccounting
    {
        public const int 是 = 1;

        public const int 否 = 0;
    }
}
