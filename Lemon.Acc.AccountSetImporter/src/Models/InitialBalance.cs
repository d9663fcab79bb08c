/*
 * Opening balance row. One class serves both lists that InitInitialBalance returns, which are
 * packed as InitialBalance and InitialBalanceAA.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 期初余额; AAEIds lists the auxiliary item ids, comma-separated.
    /// </summary>
    public class InitialBalance
    {
        public int AsubId { get; set; }

        public string AAEIds { get; set; }

        public int FCId { get; set; }

        /// <summary>
        /// Amounts are doubles: 0.1 + 0.2 sums to 0.30000000000000004, so exact equality checks on
        /// totals can fail.
        /// </summary>
        public double Initial { get; set; }

        public double Debit { get; set; }

        public double Credit { get; set; }

        public double Total { get; set; }

        public double InitialFC { get; set; }

        public double DebitFC { get; set; }

        public double CreditFC { get; set; }

        public double TotalFC { get; set; }

        public double InitialQut { get; set; }

        public double DebitQut { get; set; }

        public double CreditQut { get; set; }

        public double TotalQut { get; set; }
    }
}
