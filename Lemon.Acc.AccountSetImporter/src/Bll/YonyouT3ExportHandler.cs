/*
 * Reads a Yonyou T3 ledger database through SQL queries and turns it into the importer's models:
 * the account set header, subjects with their auxiliary and currency links, auxiliary types and
 * entries, currencies, opening balances, periods and vouchers. It is exported under the key "T3"
 * as an IExportHandler and overrides the Init methods of BaseExportHandler. Opening balances and
 * vouchers read the handler's asubList, aaeList and fcList, and periods read accountSet, so those
 * must be filled first. Auxiliary type ids 1 to 5 (department, person, customer, vendor, project)
 * are fixed numbers that every method here must agree on.
 */
using Lemon.Acc.AccountSetImporter.Consts;
using Lemon.Acc.AccountSetImporter.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Lemon.Acc.AccountSetImporter.Bll
{  
    /// <summary>
    /// T3导出处理
    /// </summary>
    [Export("T3", typeof(IExportHandler))]
    public class YonyouT3ExportHandler : BaseExportHandler
    {
        /// <summary>
        /// 初初化账套信息
        /// </summary>
        /// <returns>账套信息</returns>
        protected override AccountSet InitAccountSet()
        {
            var accountSet = new AccountSet();
            var cmdText = new StringBuilder();
            // The lowest period number with bflag=0 in GL_mend is taken as the current open
            // period. A null result is treated as "no open period" further down.
            cmdText.Append("select top 1 iperiod from GL_mend where bflag=0 order by iperiod");
            var currentPeriod = _sqlHelperProvider.GetSqlHelper().ExecuteScalar(cmdText.ToString());
            cmdText.Clear();
            cmdText.Append("select cValue from AccInformation where cSysID='GL' and cID=01");
            // The start date comes from the GL row of AccInformation and is parsed with
            // Convert.ToDateTime, so the stored text must be in a date form that the current
            // culture accepts.
            accountSet.StartDate = Convert.ToDateTime(_sqlHelperProvider.GetSqlHelper().ExecuteScalar(cmdText.ToString()));
            // With no open period the start year counts as fully closed, so the position moves to
            // period 1 of the next year: a start year Y gives CurrentYear Y+1 and CurrentSn 1.
            // InitPeriod adds a matching 13th period for this case.
            if (currentPeriod == null)
            {
                accountSet.CurrentYear = accountSet.StartDate.Year + 1;
                accountSet.CurrentSn = 1;
            } 
            else 
            {
                // With an open period the year stays the start year and the period number is used
                // as is, so an open iperiod of 5 gives CurrentSn 5.
                accountSet.CurrentYear = accountSet.StartDate.Year;
                accountSet.CurrentSn = Convert.ToInt32(currentPeriod); 
            }
            cmdText.Clear();
            // The name is read from UA_Account in the UFSystem database. The account id is the
            // second underscore-separated part of the current database name, so a name shaped like
            // X_003_Y gives 003. A name without an underscore makes Split(...)[1] throw.
            cmdText.Append("use UFSystem select cAcc_Name from UA_Account where cAcc_Id=@AccId");
            accountSet.AsName = _sqlHelperProvider.GetSqlHelper().ExecuteScalar(cmdText.ToString(), new SqlParameter("@AccId", _sqlHelperProvider.DataBase.Split('_')[1])).ToString();
            // The tax type is not read from the database and is always set to small-scale
            // taxpayer.
            accountSet.TaxType = TaxType.小规模纳税人;
            return accountSet;
        }

        /// <summary>
        /// 初始化科目信息
        /// </summary>
        /// <returns>科目信息</returns>
        protected override (List<AccountSubject> asubList, List<AsubAA> aaList, List<AsubFC> fcList) InitAccountSubject()
        {
            var asubList = new List<AccountSubject>();
            var aaList = new List<AsubAA>();
            var fcList = new List<AsubFC>();
            var cmdText = new StringBuilder();
            // The left join by currency name puts the currency's i_id in column 11, which is null
            // for subjects with no foreign currency. The ordering by ccode matters for the parent
            // pass below.
            cmdText.Append("select a.i_id,ccode,ccode_name,cclass,bproperty, ");
            cmdText.Append("bperson,bcus,bsup,bdept,bitem,cmeasure,b.i_id ");
            cmdText.Append("from code a ");
            cmdText.Append("left join foreigncurrency b ");
            cmdText.Append("on a.cexch_name=b.cexch_name ");
            cmdText.Append("order by ccode");
            using (var sr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
            {
                while (sr.Read())
                {
                    // bproperty true maps to debit direction and false to credit. Any one of the
                    // five flags in columns 5 to 9 marks the subject as auxiliary. A non-null
                    // cmeasure marks quantity accounting and doubles as the measure unit.
                    var asub = new AccountSubject()
                    {
                        AsubId = sr.GetInt32(0),
                        AsubCode = sr.GetString(1),
                        AsubName = sr.GetString(2),
                        AsubType = ReturnStandarAsubType(sr.GetString(3)),
                        Direction = sr.GetBoolean(4)?Direction.借方:Direction.贷方,
                        AssisingAccounting = ((sr.GetBoolean(5) || sr.GetBoolean(6) || sr.GetBoolean(7) || sr.GetBoolean(8) || sr.GetBoolean(9))?AssisingAccounting.是: AssisingAccounting.否),
                        QuantityAccounting = sr.IsDBNull(10) ? QuantityAccounting.否 : QuantityAccounting.是,
                        MeasureUnit = sr.IsDBNull(10) ? null : sr.GetString(10),
                        ForeignCurrency = sr.IsDBNull(11) ? ForeignCurrency.否 : ForeignCurrency.是,
                    };
                    asubList.Add(asub);
                    // Each flag maps to a fixed type id: bdept 1, bperson 2, bcus 3, bsup 4, bitem
                    // 5. These are the ids that InitAssistingAccountingType gives its types. A
                    // subject with several flags gets one AsubAA row per flag.
                    if (asub.AssisingAccounting == AssisingAccounting.是)
                    {
                        if (sr.GetBoolean(8))
                        {
                            aaList.Add(new AsubAA() { AsubId = asub.AsubId, AATId = 1 });
                        }
                        if (sr.GetBoolean(5))
                        {
                            aaList.Add(new AsubAA() { AsubId = asub.AsubId, AATId = 2 });
                        }
                        if (sr.GetBoolean(6))
                        {
                            aaList.Add(new AsubAA() { AsubId = asub.AsubId, AATId = 3 });
                        }
                        if (sr.GetBoolean(7))
                        {
                            aaList.Add(new AsubAA() { AsubId = asub.AsubId, AATId = 4 });
                        }
                        if (sr.GetBoolean(9))
                        {
                            aaList.Add(new AsubAA() { AsubId = asub.AsubId, AATId = 5 });
                        }
                    }
                    // FCId is the currency's i_id, which is the same key InitCurrency stores as
                    // Currency.FCId.
                    if (asub.ForeignCurrency == ForeignCurrency.是)
                    {
                        fcList.Add(new AsubFC() { AsubId = asub.AsubId, FCId = sr.GetInt32(11) });
                    }
                }
            }
            // The parent is the longest other code that is a prefix of this one. For example, with
            // 1002, 100201 and 10020101, subject 10020101 gets 100201 and level 3. Rows come
            // ordered by ccode, and a prefix sorts before its extensions, so the parent's level is
            // already set when its child is visited.
            foreach (var asub in asubList)
            {
                var parentAsub = asubList.Where(m => asub.AsubCode.StartsWith(m.AsubCode) && m.AsubCode.Length < asub.AsubCode.Length).OrderByDescending(m => m.AsubCode.Length).FirstOrDefault();
                // A code with no shorter prefix in the list is top level, with ParentId 0 and
                // level 1.
                if(parentAsub==null)
                {
                    asub.ParentId = 0;
                    asub.AsubLevel = 1;
                } 
                else 
                {
                    asub.ParentId = parentAsub.AsubId;
                    asub.AsubLevel = parentAsub.AsubLevel + 1;
                }
            }
            return (asubList, aaList, fcList);
        }

        /// <summary>
        /// 初始化辅助核算类型
        /// </summary>
        /// <returns>辅助核算类型</returns>
        protected override (List<AssistingAccountingType> aatList, List<AssistingAccountingEntry> aaeList) InitAssistingAccountingType()
        {
            // Five types are built with fixed ids, and each one's entries are read from its own
            // master table as code and name. AAEId is set to the running count plus one, so ids
            // keep counting across types rather than restarting at each type.
            var aatList = new List<AssistingAccountingType>();
            var aaeList = new List<AssistingAccountingEntry>();
            //[department]
            aatList.Add(new AssistingAccountingType()
            {
                AATId = 1,
                AATName = "部门"
            });
            var cmdText = new StringBuilder();
            cmdText.Append("select cDepCode,cDepName from Department");
            using (var sr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
            {
                while (sr.Read())
                {
                    aaeList.Add(new AssistingAccountingEntry()
                    {
                        AAEId = aaeList.Count + 1,
                        AANum = sr.GetString(0),
                        AAName = sr.GetString(1),
                        AATId = 1,
                    });
                }
            }

            //[person]
            aatList.Add(new AssistingAccountingType()
            {
                AATId = 2,
                AATName = "职员"
            });
            cmdText.Clear(); 
            cmdText.Append("select cPersonCode,cPersonName from Person");
            using (var sr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
            {
                while (sr.Read())
                {
                    aaeList.Add(new AssistingAccountingEntry()
                    {
                        AAEId = aaeList.Count + 1,
                        AANum = sr.GetString(0),
                        AAName = sr.GetString(1),
                        AATId = 2,
                    });
                }
            }

            //[customer]
            aatList.Add(new AssistingAccountingType()
            {
                AATId = 3,
                AATName = "客户"
            });
            cmdText.Clear(); 
            cmdText.Append("select cCusCode,cCusName from Customer");
            using (var sr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
            {
                while (sr.Read())
                {
                    aaeList.Add(new AssistingAccountingEntry()
                    {
                        AAEId = aaeList.Count + 1,
                        AANum = sr.GetString(0),
                        AAName = sr.GetString(1),
                        AATId = 3,
                    });
                }
            }

            //[vendor]
            aatList.Add(new AssistingAccountingType()
            {
                AATId = 4,
                AATName = "供应商"
            });
            cmdText.Clear(); 
            cmdText.Append("select cVenCode,cVenName from Vendor");
            using (var sr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
            {
                while (sr.Read())
                {
                    aaeList.Add(new AssistingAccountingEntry()
                    {
                        AAEId = aaeList.Count + 1,
                        AANum = sr.GetString(0),
                        AAName = sr.GetString(1),
                        AATId = 4,
                    });
                }
            }

            //[fitem]
            aatList.Add(new AssistingAccountingType()
            {
                AATId = 5,
                AATName = "项目"
            });
            cmdText.Clear(); 
            // Each project class in fitem names its own item table in ctable. That table is then
            // queried for each class in turn while the fitem reader is still open.
            cmdText.Append("select citem_class,ctable from fitem");
            using (var sr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
            {
                while (sr.Read())
                {
                    cmdText.Clear(); 
                    // The table name is bracket-quoted with any closing bracket doubled, so the
                    // name read from fitem is used as one identifier. cmdText can be cleared here
                    // because the outer query text has already been executed.
                    cmdText.Append("select citemcode,citemname from [" + sr.GetString(1).Replace("]", "]]") + "]");
                    using (var sra = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
                    {
                        while (sra.Read())
                        {
                            // A project entry's AANum joins the class code and the item code with
                            // a hyphen, so class 01 and item 0003 give "01-0003".
                            // InitInitialBalance and InitVoucher build the same string to find the
                            // entry.
                            aaeList.Add(new AssistingAccountingEntry()
                            {
                                AAEId = aaeList.Count + 1,
                                AANum = sr.GetString(0) + "-" + sra.GetString(0),
                                AAName = sra.GetString(1),
                                AATId = 5,
                            });
                        }
                    }
                    
                }
            }

            // AAEId is set to each entry's list position plus one, so ids run from 1 to n in
            // insertion order over all five types.
            for (int i = 0; i < aaeList.Count; i++)
            {
                aaeList[i].AAEId = i + 1;
            }

            return (aatList, aaeList);
        }

        /// <summary>
        /// 初始化外币类型
        /// </summary>
        /// <returns>外币类型</returns>
        protected override List<Currency> InitCurrency()
        {
            var fcList = new List<Currency>();
            var cmdText = new StringBuilder();
            // Elsewhere, FCId 1 is the value given to rows with no joined currency, so only
            // currency rows with i_id above 1 are listed.
            cmdText.Append("select i_id,a.cexch_code,a.cexch_name,a.nerror,a.bcal ");
            cmdText.Append("from foreigncurrency a ");
            cmdText.Append("where i_id>1");
            using (var sr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
            {
                while (sr.Read())
                {
                    // When bcal is true, nerror is used as the rate directly. Otherwise its
                    // reciprocal is stored and Reciprocal is set, so an nerror of 0.5 with bcal
                    // false gives FCRate 2. InitVoucher reads the flag to convert voucher rates
                    // the same way.
                    fcList.Add(new Currency()
                    {
                        FCId = sr.GetInt32(0),
                        FCCode = sr.GetString(1),
                        FCName = sr.GetString(2),
                        FCRate = sr.GetBoolean(4) ? sr.GetFloat(3) : (1 / sr.GetFloat(3)),
                        Reciprocal = !sr.GetBoolean(4)
                    });
                }
            }
            return fcList;
        }

        /// <summary>
        /// 初始化辅助核算期初余额表
        /// </summary>
        /// <returns>科目期初余额表</returns>
        protected override (List<InitialBalance> genIBList, List<InitialBalance> genAAIBList) InitInitialBalance()
        {
            var genIBList = new List<InitialBalance>();
            var genAAIBList = new List<InitialBalance>();
            var cmdText = new StringBuilder();
            // Only period 1 rows of gl_accsum are read. Columns me, md, mc and mb map to Initial,
            // Debit, Credit and Total; the _f columns hold the same four in foreign currency, and
            // the _s columns hold quantities.
            cmdText.Append("select a.ccode,b.i_id,me,md,mc,mb,me_f,md_f,mc_f,mb_f,ne_s,nd_s,nc_s,nb_s ");
            cmdText.Append("from gl_accsum a ");
            cmdText.Append("left join foreigncurrency b ");
            cmdText.Append("on a.cexch_name=b.cexch_name ");
            cmdText.Append("where iperiod=1");
            using (var sr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
            {
                while (sr.Read())
                {
                    // The subject id is found by code in asubList, and First throws if a code is
                    // not there. A null currency id becomes FCId 1.
                    genIBList.Add(new InitialBalance()
                    {
                        AsubId = asubList.First(m => m.AsubCode == sr.GetString(0)).AsubId,
                        FCId =  (sr.IsDBNull(1) ? 1 : sr.GetInt32(1)),
                        Initial = sr.GetSqlMoney(2).ToDouble(),
                        Debit = sr.GetSqlMoney(3).ToDouble(),
                        Credit = sr.GetSqlMoney(4).ToDouble(),
                        Total = sr.GetSqlMoney(5).ToDouble(),
                        InitialFC = sr.GetSqlMoney(6).ToDouble(),
                        DebitFC = sr.GetSqlMoney(7).ToDouble(),
                        CreditFC = sr.GetSqlMoney(8).ToDouble(),
                        TotalFC = sr.GetSqlMoney(9).ToDouble(),
                        InitialQut = sr.GetDouble(10),
                        DebitQut = sr.GetDouble(11),
                        CreditQut = sr.GetDouble(12),
                        TotalQut = sr.GetDouble(13),
                    });
                }
            }
            cmdText.Clear();
            // GL_accass holds balances split by auxiliary item. Columns 1 to 6 are the department,
            // person, customer, vendor, project class and project item keys, and the amount
            // columns shift to start at 8.
            cmdText.Append("select a.ccode,cdept_id,cperson_id,ccus_id,csup_id,citem_class,citem_id, ");
            cmdText.Append("b.i_id,me,md,mc,mb,me_f,md_f,mc_f,mb_f,ne_s,nd_s,nc_s,nb_s ");
            cmdText.Append("from GL_accass a ");
            cmdText.Append("left join foreigncurrency b ");
            cmdText.Append("on a.cexch_name=b.cexch_name ");
            cmdText.Append("where iperiod=1");
            using (var sr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
            {
                while (sr.Read())
                {
                    var genAAIB = new InitialBalance()
                    {
                        AsubId = asubList.First(m => m.AsubCode == sr.GetString(0)).AsubId,
                        FCId = (sr.IsDBNull(7) ? 1 : sr.GetInt32(7)),
                        Initial = sr.GetSqlMoney(8).ToDouble(),
                        Debit = sr.GetSqlMoney(9).ToDouble(),
                        Credit = sr.GetSqlMoney(10).ToDouble(),
                        Total = sr.GetSqlMoney(11).ToDouble(),
                        InitialFC = sr.GetSqlMoney(12).ToDouble(),
                        DebitFC = sr.GetSqlMoney(13).ToDouble(),
                        CreditFC = sr.GetSqlMoney(14).ToDouble(),
                        TotalFC = sr.GetSqlMoney(15).ToDouble(),
                        InitialQut = sr.GetDouble(16),
                        DebitQut = sr.GetDouble(17),
                        CreditQut = sr.GetDouble(18),
                        TotalQut = sr.GetDouble(19),
                    };
                    // Each non-null key is resolved to the entry with that code and the fixed type
                    // id, and the ids are joined in department, person, customer, vendor, project
                    // order. Department entry 4 plus customer entry 17 gives "4,17". When no key
                    // is set, AAEIds stays unset.
                    var aaeIdList = new List<string>();
                    genAAIBList.Add(genAAIB);
                    if (!sr.IsDBNull(1))
                    {
                        aaeIdList.Add(aaeList.First(i => (i.AANum == sr.GetString(1) && i.AATId == 1)).AAEId.ToString());
                    }
                    if (!sr.IsDBNull(2))
                    {
                        aaeIdList.Add(aaeList.First(i => (i.AANum == sr.GetString(2) && i.AATId == 2)).AAEId.ToString());
                    }
                    if (!sr.IsDBNull(3))
                    {
                        aaeIdList.Add(aaeList.First(i => (i.AANum == sr.GetString(3) && i.AATId == 3)).AAEId.ToString());
                    }
                    if (!sr.IsDBNull(4))
                    {
                        aaeIdList.Add(aaeList.First(i => (i.AANum == sr.GetString(4) && i.AATId == 4)).AAEId.ToString());
                    }
                    if (!sr.IsDBNull(5))
                    {
                        // Project entries are matched by class and item joined with a hyphen, the
                        // same form InitAssistingAccountingType builds.
                        aaeIdList.Add(aaeList.First(i => (i.AANum == (sr.GetString(5) + "-" + sr.GetString(6)) && i.AATId == 5)).AAEId.ToString());
                    }
                    if (aaeIdList.Count > 0)
                    {
                        genAAIB.AAEIds = String.Join(",", aaeIdList);
                    }
                }
            }
            // For each subject balance, only the first auxiliary row with the same subject takes
            // over the subject's debit, credit, foreign and quantity movements.
            foreach (var genIB in genIBList)
            {
                var genAAIB=genAAIBList.FirstOrDefault(m => m.AsubId == genIB.AsubId);
                if(genAAIB!=null)
                {
                    var asub = asubList.First(m => m.AsubId == genAAIB.AsubId);
                    genAAIB.Debit = genIB.Debit;
                    genAAIB.Credit = genIB.Credit;
                    genAAIB.DebitFC = genIB.DebitFC;
                    genAAIB.CreditFC = genIB.CreditFC;
                    genAAIB.DebitQut = genIB.DebitQut;
                    genAAIB.CreditQut = genIB.CreditQut;
                    // For debit-direction subjects the totals are rebuilt from the copied values
                    // as initial minus debit plus credit, so Initial 100, Debit 30 and Credit 10
                    // give Total 80. Credit-direction rows keep the totals read from GL_accass.
                    if (asub.Direction == Direction.借方)
                    {
                        genAAIB.Total = genAAIB.Initial - genAAIB.Debit + genAAIB.Credit;
                        genAAIB.TotalFC = genAAIB.InitialFC - genAAIB.DebitFC + genAAIB.CreditFC;
                        genAAIB.TotalQut = genAAIB.InitialQut - genAAIB.DebitQut + genAAIB.CreditQut;
                    }
                }
            }

            return (genIBList, genAAIBList);
        }

        /// <summary>
        /// 初始化会计期间
        /// </summary>
        /// <returns>会计期间</returns>
        protected override List<Period> InitPeriod()
        {
            // Twelve periods are created for the start year, numbered 1 to 12 with PId equal to
            // SN, all starting with Status 0.
            var pList = new List<Period>();
            for(int i=1;i<=12;i++)
            {
                pList.Add(new Period() { PId = i, Year = accountSet.StartDate.Year, SN = i, Status = 0, TaxStatus = 1, Tax1Status = 1 });
            }
            var cmdText = new StringBuilder();
            // This is the same GL_mend query InitAccountSet uses, so both methods agree on whether
            // a period is open.
            cmdText.Append("select top 1 iperiod from GL_mend where bflag=0 order by iperiod");
            var currentPeriod = _sqlHelperProvider.GetSqlHelper().ExecuteScalar(cmdText.ToString());
            if (currentPeriod != null)
            {
                // Periods from the start month up to and including the open period get Status 1. A
                // start month of 3 with open period 5 marks indexes 2 to 4, which are SN 3, 4 and
                // 5. If the start month is after the open period, nothing is marked.
                for(var i=accountSet.StartDate.Month - 1;i<Convert.ToInt32(currentPeriod);i++)
                {
                    pList[i].Status = 1;
                }
            }
            else
            {
                // With no open period, every period from the start month to 12 is marked. A 13th
                // period is added as SN 1 of the next year, matching the CurrentYear and CurrentSn
                // that InitAccountSet sets for this case.
                for (var i = accountSet.StartDate.Month - 1; i <12 ; i++)
                {
                    pList[i].Status = 1;
                }
                pList.Add(new Period() { PId = 13, Year = accountSet.StartDate.Year + 1, SN = 1, Status = 1, TaxStatus = 1, Tax1Status = 1 });
            }
            return pList;
        }

        /// <summary>
        /// 初始化凭证
        /// </summary>
        /// <returns>凭证</returns>
        protected override (List<VoucherGroup> vgList, List<Voucher> vList, List<VoucherEntry> veList, List<AssistingAccounting> aaList) InitVoucher()
        {
            var vgList = new List<VoucherGroup>();
            var vList = new List<Voucher>();
            var veList = new List<VoucherEntry>();
            var aaList = new List<AssistingAccounting>();
            var cmdText = new StringBuilder();
            // isignseq is read as a byte and becomes VGId. Vouchers link to their group by the
            // same isignseq value.
            cmdText.Append("select isignseq,csign,ctext from dsign");
            using (var sr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
            {
                while (sr.Read())
                {
                    vgList.Add(new VoucherGroup()
                    {
                        VGId = sr.GetByte(0),
                        VGNamge = sr.GetString(1),
                        VGTitle = sr.GetString(2)
                    });
                }
            }
            cmdText.Clear();
            // This gives one row per voucher, keyed by period, sign sequence and number, taking
            // the largest bill date among its entries. vId restarts at 1 each time the period
            // changes, so the rows are ordered by period.
            cmdText.Append("select iperiod,isignseq,ino_id,max(dbill_date) from GL_accvouch where iflag is null and iperiod<>0 group by isignseq,ino_id,iperiod order by iperiod,isignseq,ino_id");
            using (var sr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
            {
                var pId = 0;
                var vId = 0;
                while (sr.Read())
                {
                    // Period changes reset the counter, so rows in periods 1, 1, 2 get VIds 1, 2,
                    // 1. PId and VId together identify a voucher.
                    if (pId != sr.GetByte(0))
                    {
                        pId = sr.GetByte(0);
                        vId = 0;
                    }
                    vList.Add(new Voucher()
                    {
                        PId = sr.GetByte(0),
                        VId = ++vId,
                        VGId = sr.GetByte(1),
                        VNum = sr.GetInt16(2),
                        VDate = sr.GetDateTime(3)
                    });
                }
            }

            cmdText.Clear();
            // Entry rows use the same where clause as the voucher query above, so every entry's
            // period, sign and number has a grouped voucher row to match. The extra inid ordering
            // keeps entries in line order.
            cmdText.Append("select iperiod,ino_id,inid,cdigest,ccode,md,mc,nd_s,nc_s,b.i_id,nfrat,md_f,mc_f, ");
            cmdText.Append("cdept_id,cperson_id,ccus_id,csup_id,citem_class,citem_id,isignseq ");
            cmdText.Append("from GL_accvouch a ");
            cmdText.Append("left join foreigncurrency b ");
            cmdText.Append("on a.cexch_name=b.cexch_name ");
            cmdText.Append("where iflag is null and iperiod<>0 ");
            cmdText.Append("order by iperiod,isignseq,ino_id,inid");
            using (var sr = _sqlHelperProvider.GetSqlHelper().ExecuteReader(cmdText.ToString()))
            {
                var pId = 0;
                var veId = 0;
                while (sr.Read())
                {
                    // veId restarts only when the period changes, not per voucher, so VEId numbers
                    // entries across the whole period.
                    if (pId != sr.GetByte(0))
                    {
                        pId = sr.GetByte(0);
                        veId = 0;
                    }
                    // Quantity and foreign amount add the debit and credit columns. Price is
                    // amount over quantity, so debit 200 with quantity 4 gives 50, and a quantity
                    // of 0 gives price 0 instead of a division.
                    var ve = new VoucherEntry()
                    {
                        PId = sr.GetByte(0),
                        VId = vList.First(m=>m.PId==sr.GetByte(0) && m.VGId==sr.GetByte(19) && m.VNum==sr.GetInt16(1)).VId,
                        VEId = ++veId,
                        Description = sr.GetString(3),
                        AsubId = asubList.First(m=>m.AsubCode==sr.GetString(4)).AsubId,
                        Debit = sr.GetSqlMoney(5).ToDouble(),
                        Credit = sr.GetSqlMoney(6).ToDouble(),
                        Quantity = sr.GetDouble(7) + sr.GetDouble(8),
                        Price = sr.GetDouble(7) + sr.GetDouble(8) == 0 ? 0 : (sr.GetSqlMoney(5).ToDouble() + sr.GetSqlMoney(6).ToDouble())/ (sr.GetDouble(7) + sr.GetDouble(8)),
                        ForeignCurrency = sr.IsDBNull(9) ? ForeignCurrency.否 : ForeignCurrency.是,
                        FCId = (sr.IsDBNull(9) ? 1 : sr.GetInt32(9)),
                        FCRate = sr.GetDouble(10),
                        FCAmount = sr.GetSqlMoney(11).ToDouble() + sr.GetSqlMoney(12).ToDouble()
                    };
                    
                    // A voucher rate for a currency marked Reciprocal in fcList is inverted to
                    // match Currency.FCRate's form, so an nfrat of 0.5 becomes 2.
                    if (ve.ForeignCurrency == ForeignCurrency.是 && fcList.FirstOrDefault(m=>m.FCId==ve.FCId).Reciprocal)
                    {
                        ve.FCRate = 1 / ve.FCRate;
                    }
                    // Each non-null auxiliary key adds the entry id to AAEIds and adds an
                    // AssistingAccounting row tied to this entry's period, voucher, entry number
                    // and subject. When no key is set, AAEIds is an empty string rather than
                    // unset.
                    var aaeIdList = new List<string>();
                    veList.Add(ve);
                    if (!sr.IsDBNull(13))
                    {
                        var aae = aaeList.First(m => m.AANum == sr.GetString(13) && m.AATId == 1);
                        aaeIdList.Add(aae.AAEId.ToString());
                        aaList.Add(new AssistingAccounting() { PId = ve.PId, VId = ve.VId, VEId = ve.VEId, AsubId = ve.AsubId, AATId = aae.AATId, AAEId = aae.AAEId });
                    }
                    if (!sr.IsDBNull(14))
                    {
                        var aae = aaeList.First(m => m.AANum == sr.GetString(14) && m.AATId == 2);
                        aaeIdList.Add(aae.AAEId.ToString());
                        aaList.Add(new AssistingAccounting() { PId = ve.PId, VId = ve.VId, VEId = ve.VEId, AsubId = ve.AsubId, AATId = aae.AATId, AAEId = aae.AAEId });
                    }
                    if (!sr.IsDBNull(15))
                    {
                        var aae = aaeList.First(m => m.AANum == sr.GetString(15) && m.AATId == 3);
                        aaeIdList.Add(aae.AAEId.ToString());
                        aaList.Add(new AssistingAccounting() { PId = ve.PId, VId = ve.VId, VEId = ve.VEId, AsubId = ve.AsubId, AATId = aae.AATId, AAEId = aae.AAEId });
                    }
                    if (!sr.IsDBNull(16))
                    {
                        var aae = aaeList.First(m => m.AANum == sr.GetString(16) && m.AATId == 4);
                        aaeIdList.Add(aae.AAEId.ToString());
                        aaList.Add(new AssistingAccounting() { PId = ve.PId, VId = ve.VId, VEId = ve.VEId, AsubId = ve.AsubId, AATId = aae.AATId, AAEId = aae.AAEId });
                    }
                    if (!sr.IsDBNull(17))
                    {
                        var aae = aaeList.First(m => m.AANum == (sr.GetString(17) + "-" + sr.GetString(18)) && m.AATId == 5);
                        aaeIdList.Add(aae.AAEId.ToString());
                        aaList.Add(new AssistingAccounting() { PId = ve.PId, VId = ve.VId, VEId = ve.VEId, AsubId = ve.AsubId, AATId = aae.AATId, AAEId = aae.AAEId });
                    }
                    ve.AAEIds = String.Join(",", aaeIdList);
                }
            }
            return (vgList, vList, veList, aaList);
        }

        /// <summary>
        /// 返回标准科目类型
        /// </summary>
        /// <param name="asubType">原科目类型</param>
        /// <returns>标准科目类型</returns>
        protected override AsubType ReturnStandarAsubType(string asubType)
        {
            // The class text must equal an AsubType member name exactly, since the match is
            // case-sensitive. A numeric string also parses, to that number's value. Anything else
            // gives 不存在.
            return Enum.TryParse(asubType,out AsubType at)? at: AsubType.不存在;
        }
    }
}
