/*
 * Foreign currency row, packed as Currency; AsubFC rows, balances and voucher entries refer to it
 * by FCId.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 外币
    /// </summary>
    public class Currency
    {
        public int FCId { get; set; }

        public string FCCode { get; set; }

        public string FCName { get; set; }

        public double FCRate { get; set; }

        public bool Reciprocal { get; set; }
    }
}
