/*
 * Integer flag values for AccountSubject.AssisingAccounting.
 */
namespace Lemon.Acc.AccountSetImporter.Consts
{
    /// <summary>
    /// 是否辅助核算
    /// </summary>
    public static class AssisingAccounting
    {
        public const int 是 = 1;

        public const int 否 = 0;
    }
}
