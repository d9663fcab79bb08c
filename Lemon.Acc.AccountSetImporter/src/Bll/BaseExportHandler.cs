/*
 * Builds an export package from one source database. Pack runs on a worker thread and calls the
 * virtual Init steps one after another. Results that later steps may need are kept in protected
 * fields, and every collected result is gathered under a fixed key. After the last step each key
 * becomes a JSON entry of a temporary zip. A throwing step ends the pack with a failed
 * ResponseData whose message begins with the Description of the ErrorType active at the time.
 */
using Ionic.Zip;
using Lemon.Acc.AccountSetImporter.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Lemon.Acc.AccountSetImporter.Bll
{
    /// <summary>
    /// Packs one ledger: runs the Init steps in the order their results are read, then writes
    /// every result as JSON into one zip package. A step a handler does not override reads nothing.
    /// </summary>
    public abstract class BaseExportHandler : IExportHandler
    {
        /// <summary>
        /// Assigned by Pack before the first Init step, so overrides can query through it.
        /// </summary>
        protected BaseSqlHelperProvider _sqlHelperProvider;
        /// <summary>
        /// These fields fill in step order, so a step sees only earlier results: InitAccountSubject
        /// can read fcList and aaeList, but pList is still empty until InitPeriod has run.
        /// </summary>
        protected AccountSet accountSet;
        protected List<AccountSubject> asubList = new List<AccountSubject>();
        protected List<AssistingAccountingEntry> aaeList = new List<AssistingAccountingEntry>();
        protected List<Currency> fcList = new List<Currency>();
        protected List<Period> pList = new List<Period>();

        public Task<ResponseData<AccountSet>> StartPack(BaseSqlHelperProvider sqlHelperProvider)
        {
            // A throw after the try block, such as a failing zip save, is not turned into a
            // ResponseData; it faults the returned task instead.
            return Task.Run(() => Pack(sqlHelperProvider));
        }

        private ResponseData<AccountSet> Pack(BaseSqlHelperProvider sqlHelperProvider)
        {
            _sqlHelperProvider = sqlHelperProvider;
            var package = new Dictionary<string, object>();
            // The ErrorType a failing step is reported under: the ledger's own settings have none,
            // currencies belong to the subject import and periods to the voucher import.
            var step = ErrorType.Unknow;
            try
            {
                // A throw here leaves step at Unknow, so the message prefix is that value's
                // Description, or nothing if it has none.
                accountSet = InitAccountSet();
                package["AccountSet"] = accountSet;
                step = ErrorType.Asub;
                fcList = InitCurrency();
                package["Currency"] = fcList;
                step = ErrorType.ATT;
                // Only the entries are kept in a field for later steps; the type list goes
                // straight into the package.
                var (aatList, entries) = InitAssistingAccountingType();
                aaeList = entries;
                package["AssistingAccountingType"] = aatList;
                package["AssistingAccountingEntry"] = aaeList;
                step = ErrorType.Asub;
                var (subjects, asubAAList, asubFCList) = InitAccountSubject();
                asubList = subjects;
                package["AccountSubject"] = asubList;
                package["AsubAA"] = asubAAList;
                package["AsubFC"] = asubFCList;
                step = ErrorType.Initial;
                var (balances, aaBalances) = InitInitialBalance();
                package["InitialBalance"] = balances;
                package["InitialBalanceAA"] = aaBalances;
                step = ErrorType.Voucher;
                pList = InitPeriod();
                package["Period"] = pList;
                var (vgList, vList, veList, aaList) = InitVoucher();
                package["VoucherGroup"] = vgList;
                package["Voucher"] = vList;
                package["VoucherEntry"] = veList;
                package["AssistingAccounting"] = aaList;
            }
            catch (Exception ex)
            {
                // No zip is written on failure; for example, a throw in InitPeriod or InitVoucher
                // yields the Voucher description followed by the exception text.
                return new ResponseData<AccountSet> { Success = false, Message = Describe(step) + ex.Message };
            }

            // The name is the database name, an underscore and the local time as yyyyMMddHHmmss,
            // so two packs of one database in the same second get the same path.
            var file = Path.Combine(Path.GetTempPath(), $"{_sqlHelperProvider.DataBase}_{DateTime.Now:yyyyMMddHHmmss}.zip");
            using (var zip = new ZipFile(Encoding.UTF8))
            {
                foreach (var part in package)
                {
                    // Each key becomes "<key>.json"; the content is Json.NET output with default
                    // settings, written as UTF-8 without a byte order mark.
                    zip.AddEntry(part.Key + ".json", JsonConvert.SerializeObject(part.Value), new UTF8Encoding(false));
                }
                zip.Save(file);
            }
            // The zip stays in the temp folder after Pack returns.
            return new ResponseData<AccountSet> { Success = true, Data = accountSet, FilePath = file };
        }

        private static string Describe(ErrorType type)
        {
            // Finds the enum field by its name to read its DescriptionAttribute; a value without
            // one gives an empty prefix.
            var field = typeof(ErrorType).GetField(type.ToString());
            return field.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault()?.Description ?? "";
        }

        /// <summary>
        /// Each default step returns empty results, so the package still gets its entry: an empty
        /// JSON array, or an AccountSet with default fields.
        /// </summary>
        protected virtual AccountSet InitAccountSet()
        {
            return new AccountSet();
        }

        protected virtual List<Currency> InitCurrency()
        {
            return new List<Currency>();
        }

        protected virtual (List<AssistingAccountingType> aatList, List<AssistingAccountingEntry> aaeList) InitAssistingAccountingType()
        {
            return (new List<AssistingAccountingType>(), new List<AssistingAccountingEntry>());
        }

        protected virtual (List<AccountSubject> asubList, List<AsubAA> aaList, List<AsubFC> fcList) InitAccountSubject()
        {
            return (new List<AccountSubject>(), new List<AsubAA>(), new List<AsubFC>());
        }

        protected virtual (List<InitialBalance> genIBList, List<InitialBalance> genAAIBList) InitInitialBalance()
        {
            return (new List<InitialBalance>(), new List<InitialBalance>());
        }

        protected virtual List<Period> InitPeriod()
        {
            return new List<Period>();
        }

        protected virtual (List<VoucherGroup> vgList, List<Voucher> vList, List<VoucherEntry> veList, List<AssistingAccounting> aaList) InitVoucher()
        {
            return (new List<VoucherGroup>(), new List<Voucher>(), new List<VoucherEntry>(), new List<AssistingAccounting>());
        }

        /// <summary>
        /// A source subject code in the standard form; kept as it is by default.
        /// </summary>
        protected virtual string ReturnStandardAsubCode(string asubCode)
        {
            return asubCode;
        }

        protected virtual AsubType ReturnStandarAsubType(string asubType)
        {
            // A handler that does not override this maps every source type to 不存在.
            return AsubType.不存在;
        }

        protected virtual TaxType ReturnStandarTaxType(int taxType)
        {
            // A plain cast: a number outside TaxType's members still converts without error.
            return (TaxType)taxType;
        }
    }
}
