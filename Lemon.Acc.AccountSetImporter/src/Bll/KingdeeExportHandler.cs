/*
 * Reads an accounting database over SQL and turns its account set settings, auxiliary item classes
 * and items, currencies, account subjects, opening balances, periods and vouchers into the
 * importer's models. The class is exported under the name "KisJZW" as an IExportHandler. Each
 * override runs its own queries through the helper from _sqlHelperProvider and returns the lists
 * it fills. Later overrides read results kept in inherited fields. Opening balances need
 * accountSet.StartDate and asubList, and vouchers need pList, fcList and aaeList, so those must
 * already be filled when they run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Ionic.Zip;
using System.Windows;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using Lemon.Acc.AccountSetImporter.Consts;
using Lemon.Acc.AccountSetImporter.Models;
using Lemon.Acc.AccountSetImporter.Bll;

namespace Lemon.Acc.AccountSetImporter.Bll
{
    /// <summary>
    /// 金蝶标导出插件
    /// </summary>
    [Export("KisJZW", typeof(IExportHandler))]
    public class KingdeeExportHandler : BaseExportHandler
    {
        /// <summary>
        /// Builds the account set header from key/value rows in t_SystemProfile. Each field is set
        /// only when its key came back, so a missing setting leaves that property at its default.
        /// </summary>
        protected override AccountSet InitAccountSet()
        {
            AccountSet model = new AccountSet();

            // Keyed by FKey. Add throws on a repeated key, so the query must return each of the
            // six keys at most once across both categories.
            Dictionary<string, string> dic = new Dictionary<string, string>();

            #region 查询账套设置

            StringBuilder sb = new StringBuilder();
            // The query takes the company name and tax type from the General category, and the
            // start and current year and period from the GL category.
            sb.Append("select FKey,FValue from t_SystemProfile ");
            sb.Append("where (FCategory='General' and FKey in ('CompanyName','TaxType')) ");
            sb.Append("or (FCategory='GL' and FKey in ('StartYear','StartPeriod','CurrentYear','CurrentPeriod'))");

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                sb.ToString()))
            {
                while (sdr.Read())
                {
                    // Both columns are read with GetString, so FKey and FValue must be non-null
                    // text.
                    dic.Add(sdr.GetString(0), sdr.GetString(1));
                }
            }

            if (dic.ContainsKey("CompanyName"))
            {
                model.AsName = dic["CompanyName"];
            }

            if (dic.ContainsKey("TaxType"))
            {
                // The tax type is stored as text and converted to an int before mapping. For
                // example, "0" gives 一般纳税人, and any other number gives 小规模纳税人.
                model.TaxType = ReturnStandarTaxType(Convert.ToInt32(dic["TaxType"]));
            }

            if (dic.ContainsKey("StartYear") && dic.ContainsKey("StartPeriod"))
            {
                // The start date is the first day of the start period's month. For example,
                // StartPeriod 3 gives day 1 of month 3. The DateTime constructor throws if the
                // period is outside 1 to 12.
                model.StartDate = new DateTime(Convert.ToInt32(dic["StartYear"]), Convert.ToInt32(dic["StartPeriod"]), 1);
            }

            if (dic.ContainsKey("CurrentYear"))
            {
                model.CurrentYear = Convert.ToInt32(dic["CurrentYear"]);
            }

            if (dic.ContainsKey("CurrentPeriod"))
            {
                // The GL current period is kept as the set's current serial number.
                model.CurrentSn = Convert.ToInt32(dic["CurrentPeriod"]);
            }

            #endregion

            return model;
        }

        /// <summary>
        /// Reads auxiliary accounting classes and their items. Both queries apply the same class
        /// filter, so every entry points at a type in the first list through AATId.
        /// </summary>
        protected override (List<AssistingAccountingType>, List<AssistingAccountingEntry>) InitAssistingAccountingType()
        {
            List<AssistingAccountingType> aatList = new List<AssistingAccountingType>();
            List<AssistingAccountingEntry> aaeList = new List<AssistingAccountingEntry>();

            #region 查询

            StringBuilder sb = new StringBuilder();
            // Classes whose name contains '*' are skipped. The entry query below uses the same
            // filter, so entries only reference kept types.
            sb.Append("select FItemClassID,FName from t_ItemClass where FType=1 and FName not like '%*%'");

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                sb.ToString()))
            {
                while (sdr.Read())
                {
                    // The class named "现金流量项目" is renamed to "现金流". Every other class keeps its
                    // name unchanged.
                    aatList.Add(new AssistingAccountingType()
                    {
                        AATId = sdr.GetInt32(0),
                        AATName = sdr.GetString(1) == "现金流量项目" ? "现金流" : sdr.GetString(1)
                    });
                }
            }

            #endregion

            sb.Clear();
            // The WHERE test on b's columns drops items whose class row is missing, so this left
            // join returns only the rows an inner join would.
            sb.Append("select a.FItemID,a.FItemClassID,a.FNumber,a.FName from t_Item a ");
            sb.Append("left join t_ItemClass b ");
            sb.Append("on a.FItemClassID=b.FItemClassID ");
            sb.Append("where b.FType=1 and b.FName not like '%*%'");

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                sb.ToString()))
            {
                while (sdr.Read())
                {
                    // AATId holds the item's FItemClassID, which links the entry to the type with
                    // the same AATId above.
                    aaeList.Add(new AssistingAccountingEntry()
                    {
                        AAEId = sdr.GetInt32(0),
                        AATId = sdr.GetInt32(1),
                        AANum = sdr.GetString(2),
                        AAName = sdr.GetString(3)
                    });
                }
            }

            return (aatList, aaeList);
        }

        /// <summary>
        /// Reads every currency except id 1. Id 1 is treated throughout this class as the home
        /// currency: subjects and voucher lines with currency 1 are marked as not foreign.
        /// </summary>
        protected override List<Currency> InitCurrency()
        {
            List<Currency> fcList = new List<Currency>();

            StringBuilder sb = new StringBuilder();
            sb.Append("select FCurrencyID,FNumber,FName,FExchangeRate,FOperator from t_Currency where FCurrencyID>1");

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                sb.ToString()))
            {
                while (sdr.Read())
                {
                    // When FOperator is "/", the stored rate is inverted and Reciprocal is set.
                    // For example, 4 with "/" gives 0.25, and 4 with any other operator stays 4.
                    // InitVoucher reads Reciprocal to invert voucher-line rates the same way.
                    fcList.Add(new Currency()
                    {
                        FCId = sdr.GetInt32(0),
                        FCCode = sdr.GetString(1),
                        FCName = sdr.GetString(2),
                        FCRate = sdr.GetString(4) == "/" ? 1 / Convert.ToDouble(sdr[3]) : Convert.ToDouble(sdr[3]),
                        Reciprocal = sdr.GetString(4) == "/"
                    });
                }
            }

            return fcList;
        }

        /// <summary>
        /// Reads account subjects, plus each subject's links to auxiliary types and to currencies.
        /// The links are collected while the subject rows are read.
        /// </summary>
        protected override (List<AccountSubject>, List<AsubAA>, List<AsubFC>) InitAccountSubject()
        {
            List<AccountSubject> asubList = new List<AccountSubject>();
            List<AsubAA> asubAaeList = new List<AsubAA>();
            List<AsubFC> asubFcList = new List<AsubFC>();
            List<Currency> fcList = new List<Currency>();
            StringBuilder sb = new StringBuilder();

            #region 查询所有币种

            // Unlike InitCurrency, this includes id 1. The list is only used to link "all
            // currencies" subjects to every currency.
            sb.Append("select FCurrencyID from t_Currency where FCurrencyID>=1");

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                sb.ToString()))
            {
                while (sdr.Read())
                {
                    fcList.Add(new Currency() { FCId = sdr.GetInt32(0) });
                }
            }

            #endregion

            #region 查询科目

            sb.Clear();
            // The joins fetch the measure unit name and the account group's class id, which
            // ReturnStandarAsubType maps to a subject type.
            sb.Append("select a.FAccountID,a.FParentID,a.FNumber,a.FName,c.FClassID,a.FDC,a.FDetailID, ");
            sb.Append("a.FQuantities,b.FName,a.FCurrencyID,a.FAdjustRate,a.FDelete,a.FLevel from t_Account a ");
            sb.Append("left join t_MeasureUnit b ");
            sb.Append("on a.FMeasureUnitID=b.FMeasureUnitID ");
            sb.Append("left join T_AcctGroup c ");
            sb.Append("on a.FGroupID=c.FGroupID");

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                sb.ToString()))
            {
                while (sdr.Read())
                {
                    // FDC -1 becomes 贷方, and any other value is kept as its number. A positive
                    // FDetailID means the subject has auxiliary accounting. The unit name "*"
                    // becomes null. Currency 1 means the subject is not foreign. The code is
                    // passed through ReturnStandardAsubCode.
                    asubList.Add(new AccountSubject()
                    {
                        AsubId = Convert.ToInt32(sdr[0]),
                        ParentId = Convert.ToInt32(sdr[1]),
                        AsubCode = ReturnStandardAsubCode(sdr[2].ToString()),
                        AsubName = sdr[3].ToString(),
                        AsubType = ReturnStandarAsubType(sdr[4].ToString()),
                        Direction = Convert.ToInt32(sdr[5]) == -1 ? Direction.贷方 : Convert.ToInt32(sdr[5]),
                        AssisingAccounting = Convert.ToInt32(sdr[6]) > 0 ? AssisingAccounting.是 : AssisingAccounting.否,
                        QuantityAccounting = Convert.ToInt32(sdr[7]),
                        MeasureUnit = sdr[8].ToString() == "*" ? null : sdr[8].ToString(),
                        ForeignCurrency = Convert.ToInt32(sdr[9]) == 1 ? ForeignCurrency.否 : ForeignCurrency.是,
                        FCAdjust = Convert.ToInt32(sdr[10]),
                        Status = Convert.ToInt32(sdr[11]),
                        AsubLevel = Convert.ToInt32(sdr[12])
                    });

                    // For a subject with a detail id, the item class ids listed for that detail in
                    // t_ItemDetailV are read. Each row adds one subject-to-type link.
                    if (sdr.GetInt32(6) > 0)
                    {
                        sb.Clear();
                        sb.AppendFormat("select FDetailID,FItemClassID from t_ItemDetailV where FDetailID={0}", sdr.GetInt32(6));

                        using (SqlDataReader s = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                            sb.ToString()))
                        {
                            while (s.Read())
                            {
                                asubAaeList.Add(new AsubAA()
                                {
                                    AsubId = sdr.GetInt32(0),
                                    AATId = s.GetInt32(1)
                                });
                            }
                        }
                    }

                    // FCurrencyID 1 adds no currency link. 0 links the subject to every currency
                    // in fcList. Any other id links it to that single currency. For example, with
                    // currencies 1, 2 and 3, a subject with id 0 gets three links.
                    if (sdr.GetInt32(9) != 1)
                    {
                        //多币种
                        if (sdr.GetInt32(9) == 0)
                        {
                            foreach (Currency fc in fcList)
                            {
                                asubFcList.Add(new AsubFC() { AsubId = sdr.GetInt32(0), FCId = fc.FCId });
                            }
                        }

                        //单币种
                        else
                        {
                            asubFcList.Add(new AsubFC() { AsubId = sdr.GetInt32(0), FCId = sdr.GetInt32(9) });
                        }
                    }
                }
            }

            //将名称为现金的科目改为库存现金
            foreach (AccountSubject a in asubList)
            {
                // This runs after all rows are read, and only an exact name match of "现金" is
                // renamed.
                if (a.AsubName == "现金")
                {
                    a.AsubName = "库存现金";
                }
            }

            #endregion

            return (asubList, asubAaeList, asubFcList);
        }

        /// <summary>
        /// Builds subject-level and auxiliary-level opening balances for the start year in three
        /// passes. Amounts come first, then quantities are merged in, then unposted first-period
        /// voucher lines are backed out. Rows whose subject is not in asubList are skipped in every
        /// pass.
        /// </summary>
        protected override (List<InitialBalance>, List<InitialBalance>) InitInitialBalance()
        {
            List<InitialBalance> genIBList = new List<InitialBalance>();
            List<InitialBalance> genAAIBList = new List<InitialBalance>();

            StringBuilder sb = new StringBuilder();
            sb.Append("select a.FAccountID,b.items,a.FCurrencyID, ");
            sb.Append("a.FEndBalance,a.FDebit,a.FCredit,a.FBeginBalance, ");
            sb.Append("a.FEndBalanceFor,a.FDebitFor,a.FCreditFor,a.FBeginBalanceFor ");
            sb.Append("from t_Balance a ");
            sb.Append("left join ( ");
            // Collapses the distinct item ids of each detail into one comma list, with STUFF
            // removing the leading comma. For example, items 5 and 9 give "5,9". The same subquery
            // is used in all three balance reads and for voucher lines, so the item strings the
            // quantity and voucher reads compare line up.
            sb.Append("select FDetailID,STUFF((select distinct ','+CONVERT(varchar(100),FItemID) from t_ItemDetailV where FDetailID=s.FDetailID for xml path('')),1,1,'') items ");
            sb.Append("from t_ItemDetailV s ");
            sb.Append("group by FDetailID ");
            sb.Append(") b ");
            sb.Append("on a.FDetailID=b.FDetailID ");
            // Rows with currency 0 are excluded. The year comes from accountSet.StartDate, and the
            // period is fixed at 1.
            sb.Append(string.Format("where a.FCurrencyID<>0 and a.FYear={0} and a.FPeriod=1", accountSet.StartDate.Year));

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                sb.ToString()))
            {
                while (sdr.Read())
                {
                    // Balance rows for accounts missing from asubList are ignored.
                    AccountSubject a = asubList.FirstOrDefault(m => m.AsubId == sdr.GetInt32(0));

                    if (a != null)
                    {
                        // Credit subjects are multiplied by -1. For example, a stored end balance
                        // of -500 on a credit subject becomes 500. Only the balance columns are
                        // multiplied, not debit and credit activity.
                        int d = a.Direction == Direction.贷方 ? -1 : 1;

                        // An item list of "0" marks a subject-level row, which goes to genIBList.
                        // Any other list is one auxiliary item combination and goes to genAAIBList.
                        if (sdr.GetString(1) != "0")
                        {
                            // FEndBalance goes into Initial and FBeginBalance into Total. Total is
                            // recomputed later for subjects that have unposted lines.
                            genAAIBList.Add(new InitialBalance()
                            {
                                AsubId = sdr.GetInt32(0),
                                AAEIds = sdr.GetString(1),
                                FCId = sdr.GetInt32(2),
                                Initial = Convert.ToDouble(sdr[3]) * d,
                                Debit = Convert.ToDouble(sdr[4]),
                                Credit = Convert.ToDouble(sdr[5]),
                                Total = Convert.ToDouble(sdr[6]) * d,
                                InitialFC = Convert.ToDouble(sdr[7]) * d,
                                DebitFC = Convert.ToDouble(sdr[8]),
                                CreditFC = Convert.ToDouble(sdr[9]),
                                TotalFC = Convert.ToDouble(sdr[10]) * d
                            });
                        }
                        else
                        {
                            genIBList.Add(new InitialBalance()
                            {
                                AsubId = sdr.GetInt32(0),
                                AAEIds = sdr.GetString(1),
                                FCId = sdr.GetInt32(2),
                                Initial = Convert.ToDouble(sdr[3]) * d,
                                Debit = Convert.ToDouble(sdr[4]),
                                Credit = Convert.ToDouble(sdr[5]),
                                Total = Convert.ToDouble(sdr[6]) * d,
                                InitialFC = Convert.ToDouble(sdr[7]) * d,
                                DebitFC = Convert.ToDouble(sdr[8]),
                                CreditFC = Convert.ToDouble(sdr[9]),
                                TotalFC = Convert.ToDouble(sdr[10]) * d
                            });
                        }
                    }
                }
            }

            #region 数量期初

            sb.Clear();
            // Quantity balances use the same filter and the same item-list join. Quantities are
            // not sign-adjusted.
            sb.Append("select a.FAccountID,b.items,a.FCurrencyID, ");
            sb.Append("a.FEndQty,a.FDebitQty,a.FCreditQty,a.FBeginQty ");
            sb.Append("from t_QuantityBalance a ");
            sb.Append("left join ( ");
            sb.Append("select FDetailID,STUFF((select distinct ','+CONVERT(varchar(100),FItemID) from t_ItemDetailV where FDetailID=s.FDetailID for xml path('')),1,1,'') items ");
            sb.Append("from t_ItemDetailV s ");
            sb.Append("group by FDetailID ");
            sb.Append(") b ");
            sb.Append("on a.FDetailID=b.FDetailID ");
            sb.Append(string.Format("where a.FCurrencyID<>0 and a.FYear={0} and a.FPeriod=1", accountSet.StartDate.Year));

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                sb.ToString()))
            {
                while (sdr.Read())
                {
                    AccountSubject a = asubList.FirstOrDefault(m => m.AsubId == sdr.GetInt32(0));

                    if (a != null)
                    {
                        if (sdr.GetString(1) != "0")
                        {
                            // A row matches an amount record on subject, item list and currency.
                            // The quantities are written into that record, or a new quantity-only
                            // record is added when none matches.
                            InitialBalance n = genAAIBList.FirstOrDefault(m => m.AsubId == sdr.GetInt32(0)
                                 && m.AAEIds == sdr.GetString(1)
                                 && m.FCId == sdr.GetInt32(2));

                            if (n == null)
                            {
                                genAAIBList.Add(new InitialBalance()
                                {
                                    AsubId = sdr.GetInt32(0),
                                    AAEIds = sdr.GetString(1),
                                    FCId = sdr.GetInt32(2),
                                    InitialQut = Convert.ToDouble(sdr[3]),
                                    DebitQut = Convert.ToDouble(sdr[4]),
                                    CreditQut = Convert.ToDouble(sdr[5]),
                                    TotalQut = Convert.ToDouble(sdr[6])
                                });
                            }
                            else
                            {
                                n.InitialQut = Convert.ToDouble(sdr[3]);
                                n.DebitQut = Convert.ToDouble(sdr[4]);
                                n.CreditQut = Convert.ToDouble(sdr[5]);
                                n.TotalQut = Convert.ToDouble(sdr[6]);
                            }
                        }
                        else
                        {
                            // Subject-level rows are matched the same way. Their item list is "0".
                            InitialBalance n = genIBList.FirstOrDefault(m => m.AsubId == sdr.GetInt32(0)
                                 && m.AAEIds == sdr.GetString(1)
                                 && m.FCId == sdr.GetInt32(2));

                            if (n == null)
                            {
                                genIBList.Add(new InitialBalance()
                                {
                                    AsubId = sdr.GetInt32(0),
                                    AAEIds = sdr.GetString(1),
                                    FCId = sdr.GetInt32(2),
                                    InitialQut = Convert.ToDouble(sdr[3]),
                                    DebitQut = Convert.ToDouble(sdr[4]),
                                    CreditQut = Convert.ToDouble(sdr[5]),
                                    TotalQut = Convert.ToDouble(sdr[6])
                                });
                            }
                            else
                            {
                                n.InitialQut = Convert.ToDouble(sdr[3]);
                                n.DebitQut = Convert.ToDouble(sdr[4]);
                                n.CreditQut = Convert.ToDouble(sdr[5]);
                                n.TotalQut = Convert.ToDouble(sdr[6]);
                            }
                        }
                    }
                }
            }

            #endregion

            #region 计算初始余额

            sb.Clear();
            // Reads the voucher lines of period 1 of the start year whose voucher has FPosted
            // other than 1. Their amounts are then taken out of the period's activity.
            sb.Append("select b.FAccountID,c.items,b.FCurrencyID,b.FDC,b.FAmount,b.FAmountFor,b.FQuantity from t_Voucher a ");
            sb.Append("left join t_VoucherEntry b ");
            sb.Append("on a.FVoucherID=b.FVoucherID ");
            sb.Append("left join ( ");
            sb.Append("select FDetailID,STUFF((select distinct ','+CONVERT(varchar(100),FItemID) from t_ItemDetailV where FDetailID=s.FDetailID for xml path('')),1,1,'') items ");
            sb.Append("from t_ItemDetailV s ");
            sb.Append("group by FDetailID ");
            sb.Append(") c ");
            sb.Append("on b.FDetailID=c.FDetailID ");
            sb.Append(string.Format("where FYear={0} and FPeriod=1 and FPosted<>1", accountSet.StartDate.Year));

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                sb.ToString()))
            {
                while (sdr.Read())
                {
                    AccountSubject a = asubList.FirstOrDefault(m => m.AsubId == sdr.GetInt32(0));

                    if (a != null)
                    {
                        // The subject-level record is matched on subject and currency only. First
                        // throws if none exists, so each unposted line's subject and currency
                        // needs a subject-level balance row.
                        InitialBalance c = genIBList.First(m => m.AsubId == sdr.GetInt32(0) && m.FCId == sdr.GetInt32(2));

                        //科目本币余额
                        if (sdr.GetInt32(3) == 1)
                        {
                            // The line's amount, foreign amount and quantity are removed from the
                            // matching side's activity.
                            c.Debit -= Convert.ToDouble(sdr[4]);
                            c.DebitFC -= Convert.ToDouble(sdr[5]);
                            c.DebitQut -= Convert.ToDouble(sdr[6]);
                        }
                        else
                        {
                            c.Credit -= Convert.ToDouble(sdr[4]);
                            c.CreditFC -= Convert.ToDouble(sdr[5]);
                            c.CreditQut -= Convert.ToDouble(sdr[6]);
                        }

                        //科目本币期末余额
                        if (a.Direction == Direction.借方)
                        {
                            // Total is the stored end value minus the net activity on the
                            // subject's own side. For example, a debit subject with Initial 1000,
                            // Debit 300 and Credit 100 gets Total 800.
                            c.Total = c.Initial - (c.Debit - c.Credit);
                            c.TotalFC = c.InitialFC - (c.DebitFC - c.CreditFC);
                            c.TotalQut = c.InitialQut - (c.DebitQut - c.CreditQut);
                        }
                        else
                        {
                            // For credit subjects the net runs the other way. For example, Initial
                            // 500, Credit 200 and Debit 50 gives Total 350.
                            c.Total = c.Initial - (c.Credit - c.Debit);
                            c.TotalFC = c.InitialFC - (c.CreditFC - c.DebitFC);
                            c.TotalQut = c.InitialQut - (c.CreditQut - c.DebitQut);
                        }

                        if (sdr.GetString(1) != "0")
                        {
                            // Lines with auxiliary items also adjust the auxiliary record for the
                            // same subject, item list and currency. First throws if that record is
                            // missing.
                            InitialBalance n = genAAIBList.First(m => m.AsubId == sdr.GetInt32(0)
                                && m.AAEIds == sdr.GetString(1)
                                && m.FCId == sdr.GetInt32(2));

                            //科目本币辅助核算余额
                            if (sdr.GetInt32(3) == 1)
                            {
                                n.Debit -= Convert.ToDouble(sdr[4]);
                                n.DebitFC -= Convert.ToDouble(sdr[5]);
                                n.DebitQut -= Convert.ToDouble(sdr[6]);
                            }
                            else
                            {
                                n.Credit -= Convert.ToDouble(sdr[4]);
                                n.CreditFC -= Convert.ToDouble(sdr[5]);
                                n.CreditQut -= Convert.ToDouble(sdr[6]);
                            }

                            //科目本币辅助核算期末余额
                            if (a.Direction == Direction.借方)
                            {
                                // Same recomputation as the subject-level record, applied to the
                                // auxiliary record.
                                n.Total = n.Initial - (n.Debit - n.Credit);
                                n.TotalFC = n.InitialFC - (n.DebitFC - n.CreditFC);
                                n.TotalQut = n.InitialQut - (n.DebitQut - n.CreditQut);
                            }
                            else
                            {
                                n.Total = n.Initial - (n.Credit - n.Debit);
                                n.TotalFC = n.InitialFC - (n.CreditFC - n.DebitFC);
                                n.TotalQut = n.InitialQut - (n.CreditQut - n.DebitQut);
                            }
                        }
                    }
                }
            }

            #endregion

            return (genIBList, genAAIBList);
        }

        /// <summary>
        /// Builds a gapless run of periods starting at period 1 of the earliest voucher year,
        /// numbering PId from 1. Periods that have vouchers reuse the objects read here, so they
        /// keep Status 1. With no vouchers, it builds the twelve periods of the start year.
        /// </summary>
        protected override List<Period> InitPeriod()
        {
            List<Period> voucherPeriods = new List<Period>();

            StringBuilder sb = new StringBuilder();
            // One row per period that holds vouchers, earliest first.
            sb.Append("select distinct FYear,FPeriod from t_Voucher order by FYear,FPeriod");

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                sb.ToString()))
            {
                while (sdr.Read())
                {
                    // Status 1 marks a period that holds vouchers. Periods created later in the
                    // loop keep the default status.
                    voucherPeriods.Add(new Period() { Year = sdr.GetInt32(0), SN = sdr.GetInt32(1), Status = 1 });
                }
            }

            List<Period> pList = new List<Period>();

            //从第一张凭证开始执行
            int currentYear = accountSet.StartDate.Year;

            if (voucherPeriods.Count > 0)
            {
                // The first year is that of the earliest voucher period.
                currentYear = voucherPeriods[0].Year;

                //至少生成12个会计期间，超过12个则全部生成
                for (int j = 1; j <= Math.Max(12, (voucherPeriods[voucherPeriods.Count - 1].Year - voucherPeriods[0].Year) * 12 + voucherPeriods[voucherPeriods.Count - 1].SN); j++)
                {
                    // The serial number comes from j: j%12, with 0 mapped to 12. For example, j=13
                    // gives 1 and j=24 gives 12. The year is advanced below.
                    Period period = voucherPeriods.FirstOrDefault(m => m.SN == (j % 12 == 0 ? 12 : j % 12) && m.Year == currentYear);

                    if (period == null)
                    {
                        period = new Period()
                        {
                            PId = j,
                            Year = currentYear,
                            SN = j % 12 == 0 ? 12 : j % 12
                        };
                    }
                    else {
                        // An existing voucher period object is reused and only gets its sequential
                        // PId.
                        period.PId = j;
                    }

                    pList.Add(period);

                    //过12个会计期，年份加1
                    if (j % 12 == 0)
                    {
                        // The year increases after the twelfth serial, so j=13 falls in the
                        // following year.
                        currentYear++;
                    }
                }
            }

            //若会计期间为空，则初始化会计期间
            else
            {
                // With no vouchers, twelve periods are created for the start year, with PId equal
                // to SN.
                for (int j = 1; j <= 12; j++)
                {
                    Period period = new Period() { PId = j, Year = currentYear, SN = j };
                    pList.Add(period);
                }
            }

            return pList;
        }

        /// <summary>
        /// Reads voucher groups, voucher headers and voucher lines, and splits each line's item
        /// list into auxiliary accounting rows. It uses pList from InitPeriod, fcList from
        /// InitCurrency and aaeList from the auxiliary read.
        /// </summary>
        protected override (List<VoucherGroup>, List<Voucher>, List<VoucherEntry>, List<AssistingAccounting>) InitVoucher()
        {
            List<VoucherGroup> vgList = new List<VoucherGroup>();
            List<Voucher> vList = new List<Voucher>();
            List<VoucherEntry> veList = new List<VoucherEntry>();
            List<AssistingAccounting> aaList = new List<AssistingAccounting>();

            #region 查询凭证附属信息

            StringBuilder sb = new StringBuilder();
            sb.Append("select FGroupID,FName from t_VoucherGroup");

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                sb.ToString()))
            {
                while (sdr.Read())
                {
                    // The group name fills both the name and the title.
                    vgList.Add(new VoucherGroup()
                    {
                        VGId = sdr.GetInt32(0),
                        VGNamge = sdr.GetString(1),
                        VGTitle = sdr.GetString(1)
                    });
                }
            }

            #endregion

            #region 查询凭证主表

            sb.Clear();
            sb.Append("select FYear,FPeriod,FVoucherID,FGroupID,FNumber,FDate from t_Voucher");

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(sb.ToString()))
            {
                while (sdr.Read())
                {
                    vList.Add(new Voucher()
                    {
                        PId = pList.First(m => m.Year == sdr.GetInt32(0) && m.SN == sdr.GetInt32(1)).PId,
                        VId = sdr.GetInt32(2),
                        VGId = sdr.GetInt32(3),
                        VNum = sdr.GetInt32(4),
                        VDate = Convert.ToDateTime(sdr[5])
                    });
                }
            }

            #endregion

            #region 查询凭证明细及辅助核算

            sb.Clear();
            sb.Append("select FVoucherID,FExplanation,FAccountID,FDC,FAmount,FQuantity,FUnitPrice,FCurrencyID,FExchangeRate,FAmountFor,b.items from t_VoucherEntry a ");
            sb.Append("left join ( ");
            sb.Append("select FDetailID,STUFF((select distinct ','+CONVERT(varchar(100),FItemID) from t_ItemDetailV where FDetailID=s.FDetailID for xml path('')),1,1,'') items ");
            sb.Append("from t_ItemDetailV s ");
            sb.Append("group by FDetailID ");
            sb.Append(") b ");
            // Details with id 0 get no item list. AAEIds then becomes an empty string, so no
            // auxiliary rows are added.
            sb.Append("on a.FDetailID=b.FDetailID and a.FDetailID<>0 ");
            // Sorting by year*100+period orders lines by period across years. For example, period
            // 3 sorts as year×100+3. Within a period, lines are sorted by voucher id, then by
            // entry id.
            sb.Append("order by (select FYear*100+FPeriod from t_Voucher v where v.FVoucherID=a.FVoucherID),FVoucherID,FEntryID");

            using (SqlDataReader sdr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(
                sb.ToString()))
            {
                // entryId numbers lines within a period. periodId starts at 0, which no PId uses,
                // so the first row always resets the counter.
                int entryId = 1;

                int periodId = 0;
                while (sdr.Read())
                {
                    // The line counter restarts only when the period changes, and the rows come
                    // ordered by period. Lines are therefore numbered straight through all vouchers
                    // of one period in FVoucherID order.
                    // For example, two vouchers with two lines each give 1,2,3,4.
                    if (periodId != vList.First(m => m.VId == sdr.GetInt32(0)).PId)
                    {
                        entryId = 1;
                        periodId = vList.First(m => m.VId == sdr.GetInt32(0)).PId;
                    }

                    // FDC 1 puts the amount in Debit, and anything else puts it in Credit. A null
                    // explanation becomes "空摘要". Home-currency lines get FCRate 0. A missing item
                    // list becomes "".
                    VoucherEntry ve = new VoucherEntry()
                    {
                        PId = periodId,
                        VId = sdr.GetInt32(0),
                        VEId = entryId,
                        Description = sdr.IsDBNull(1) ? "空摘要" : sdr.GetString(1),
                        AsubId = sdr.GetInt32(2),
                        Debit = Convert.ToInt32(sdr[3]) == 1 ? Convert.ToDouble(sdr[4]) : 0,
                        Credit = Convert.ToInt32(sdr[3]) == 1 ? 0 : Convert.ToDouble(sdr[4]),
                        Quantity = Convert.ToDouble(sdr[5]),
                        Price = Convert.ToDouble(sdr[6]),
                        ForeignCurrency = sdr.GetInt32(7) == 1 ? ForeignCurrency.否 : ForeignCurrency.是,
                        FCId = sdr.GetInt32(7),
                        FCRate = sdr.GetInt32(7) == 1 ? 0 : Convert.ToDouble(sdr[8]),
                        FCAmount = Convert.ToDouble(sdr[9]),
                        AAEIds = sdr.IsDBNull(10) ? "" : sdr.GetString(10)
                    };

                    // fcList holds every currency except 1. A foreign line whose currency is
                    // missing from it makes FirstOrDefault return null, and reading Reciprocal
                    // then throws.
                    if (ve.FCId != 1)
                    {
                        //如果为QYB，则报价需要取倒数
                        if (fcList.FirstOrDefault(m => m.FCId == ve.FCId).Reciprocal)
                        {
                            // The rate is inverted the same way InitCurrency inverts "/"
                            // currencies. For example, 4 becomes 0.25.
                            ve.FCRate = 1 / ve.FCRate;
                        }

                        //单价换算方式：本位币金额/原币金额*原币单价=本位币单价
                        ve.Price = ve.Price * ve.FCRate;
                    }

                    veList.Add(ve);

                    if (!string.IsNullOrEmpty(ve.AAEIds))
                    {
                        // An item list such as "5,9" yields two auxiliary rows, each with the type
                        // of its item. First throws if an item is not in aaeList, for example an
                        // item whose class was filtered out.
                        string[] aaeIds = ve.AAEIds.Split(new char[] { ',' });

                        foreach (string aaeId in aaeIds)
                        {
                            var aatId = aaeList.First(m => m.AAEId == int.Parse(aaeId)).AATId;

                            aaList.Add(new AssistingAccounting()
                            {
                                PId = periodId,
                                VId = sdr.GetInt32(0),
                                VEId = entryId,
                                AsubId = sdr.GetInt32(2),
                                AATId = aatId,
                                AAEId = int.Parse(aaeId)
                            });
                        }
                    }

                    // The counter advances after the auxiliary rows are added, so they share the
                    // line's VEId.
                    entryId++;
                }
            }

            #endregion

            return (vgList, vList, veList, aaList);
        }

        /// <summary>
        /// Removes the dots from a code and left-pads the segments with zeros: the second segment
        /// to 3 digits, later ones to 2. The first segment is kept as is. For example, "1002.1.3"
        /// becomes "100200103". Segments already long enough are not trimmed.
        /// </summary>
        protected override string ReturnStandardAsubCode(string asubCode)
        {
            string[] asubCodes = asubCode.Split(new char[] { '.' });

            //二级科目补足3位，其余级次补足2位
            for (int i = 1; i < asubCodes.Length; i++)
            {
                int length = i == 1 ? 3 : 2;

                if (length - asubCodes[i].Length > 0)
                {
                    for (int j = 0, pad = length - asubCodes[i].Length; j < pad; j++)
                    {
                        asubCodes[i] = "0" + asubCodes[i];
                    }
                }
            }

            return string.Join("", asubCodes);
        }

        protected override AsubType ReturnStandarAsubType(string asubType)
        {
            // int.Parse throws on an empty or non-numeric class. Every account InitAccountSubject
            // reads therefore needs a group row with a class id.
            switch (int.Parse(asubType))
            {
                // Class ids 1 to 6 map to asset, liability, equity, cost, profit and loss, and
                // common types. Any other number gives 不存在.
                case 1:
                    return AsubType.资产;
                case 2:
                    return AsubType.负债;
                case 3:
                    return AsubType.权益;
                case 4:
                    return AsubType.成本;
                case 5:
                    return AsubType.损益;
                case 6:
                    return AsubType.共同;
                default:
                    return AsubType.不存在;
            }
        }

        protected override TaxType ReturnStandarTaxType(int taxType)
        {
            // Only 0 maps to 一般纳税人. Both 1 and any other value give 小规模纳税人.
            switch (taxType)
            {
                //一般纳税人
                case 0: return TaxType.一般纳税人;
                //小规模纳税人
                case 1: return TaxType.小规模纳税人;
                default: return TaxType.小规模纳税人;
            }
        }
    }
}
