/*
 * Chart-of-accounts row, packed as the AccountSubject entry; AsubAA, AsubFC, balances and voucher
 * entries refer back to it by AsubId.
 */
namespace Lemon.Acc.AccountSetImporter.Models
{
    /// <summary>
    /// 科目; Direction and the flags take the values in Consts.
    /// </summary>
    public class AccountSubject
    {
        public int AsubId { get; set; }

        public int ParentId { get; set; }

        /// <summary>
        /// ReturnStandardAsubCode is the handler hook for bringing source codes into this form.
        /// </summary>
        public string AsubCode { get; set; }

        public string AsubName { get; set; }

        /// <summary>
        /// BaseExportHandler converts source type text into this through ReturnStandarAsubType.
        /// </summary>
        public AsubType AsubType { get; set; }

        public int Direction { get; set; }

        public int AssisingAccounting { get; set; }

        public int QuantityAccounting { get; set; }

        public string MeasureUnit { get; set; }

        public int ForeignCurrency { get; set; }

        public int FCAdjust { get; set; }

        public int Status { get; set; }

        public int AsubLevel { get; set; }
    }
}
