/*
 * Codes for AccountSubject.Direction; an unset subject keeps 0, matching neither.
 */
namespace Lemon.Acc.AccountSetImporter.Consts
{
    /// <summary>
    /// 科目余额方向
    /// </summary>
    public static class Direction
    {
        public const int 借方 = 1;

        public const int 贷方 = 2;
    }
}
