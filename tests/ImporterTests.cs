using Ionic.Zip;
using Lemon.Acc.AccountSetImporter.Bll;
using Lemon.Acc.AccountSetImporter.Models;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A handler whose subject step fails, to see how the base reports a failing step.
    /// </summary>
    public class FailingSubjectsHandler : BaseExportHandler
    {
        /// <summary>
        /// Throws from the subject step so the test can observe how StartPack reports a failed
        /// step: its label, then the exception's message.
        /// </summary>
        protected override (List<AccountSubject> asubList, List<AsubAA> aaList, List<AsubFC> fcList) InitAccountSubject()
        {
            throw new InvalidOperationException("no subjects");
        }
    }

    /// <summary>
    /// The importer's exports against the SQL Server stand-in that test.sh starts on 127.0.0.1,14330.
    /// </summary>
    public class ImporterTests
    {
        /// <summary>
        /// The catalog is the importer assembly alone, whose exports are named by program: KisJZW,
        /// T3 and TPlus.
        /// </summary>
        private readonly CompositionContainer _container = new CompositionContainer(new AssemblyCatalog(typeof(IExportHandler).Assembly));

        private static UidPwdSqlHelperProvider Provider(string password = "Lemon#2026")
        {
            // All connections use the sa login on this server; only the password varies, so the
            // credential test can pass an empty or a wrong one.
            return new UidPwdSqlHelperProvider(new SqlHelperModel { Server = "127.0.0.1,14330", Uid = "sa", Pwd = password });
        }

        private Dictionary<string, JToken> Pack(string program, string database)
        {
            // Result blocks until the pack task ends; a failed pack fails the assert and reports
            // the pack's message.
            var result = _container.GetExportedValue<IExportHandler>(program).StartPack(Provider().SetDataBase(database)).Result;
            Assert.True(result.Success, result.Message);
            var package = new Dictionary<string, JToken>();
            using (var zip = ZipFile.Read(result.FilePath))
            {
                foreach (var entry in zip.Entries)
                {
                    using (var reader = new StreamReader(entry.OpenReader()))
                    {
                        package[Path.GetFileNameWithoutExtension(entry.FileName)] = JToken.Parse(reader.ReadToEnd());
                    }
                }
            }
            // The zip is deleted once it has been read, so test runs leave no packages behind.
            File.Delete(result.FilePath);
            return package;
        }

        [Fact]
        public void ListsTheLedgersOfEachProgram()
        {
            // GetAccountSetList maps each database name to its company name, so indexing by
            // database name gives the ledger's name.
            Assert.Equal("柠檬商贸有限公司", _container.GetExportedValue<IAccountSetManager>("KisJZW").GetAccountSetList(Provider())["AIS20260101"]);
            Assert.Equal("青橙咨询有限公司", _container.GetExportedValue<IAccountSetManager>("T3").GetAccountSetList(Provider())["UFDATA_001_2026"]);
            Assert.Equal("蓝莓科技有限公司", _container.GetExportedValue<IAccountSetManager>("TPlus").GetAccountSetList(Provider())["UFTData001"]);
        }

        [Fact]
        public void ProviderRefusesMissingOrWrongCredentials()
        {
            var manager = _container.GetExportedValue<IAccountSetManager>("T3");
            // An empty password fails before any connection with a plain Exception, while a wrong
            // one reaches the server and surfaces as a SqlException for the failed login.
            Assert.Equal("用户名或密码不能为空", Assert.Throws<Exception>(() => manager.GetAccountSetList(Provider(""))).Message);
            Assert.Contains("Login failed", Assert.Throws<SqlException>(() => manager.GetAccountSetList(Provider("wrong"))).Message);
        }

        [Fact]
        public void KingdeePackPadsCodesBacksOutPeriodOneAndRollsPeriods()
        {
            var package = Pack("KisJZW", "AIS20260101");
            Assert.Equal("柠檬商贸有限公司", (string)package["AccountSet"]["AsName"]);
            var subjects = package["AccountSubject"].ToDictionary(s => (int)s["AsubId"]);
            // Child codes are padded by level, so subject 1003 reads 1002001 and its child 1004
            // reads 100200101.
            Assert.Equal("1002001", (string)subjects[1003]["AsubCode"]);
            Assert.Equal("100200101", (string)subjects[1004]["AsubCode"]);
            Assert.Equal("库存现金", (string)subjects[1001]["AsubName"]);
            Assert.Equal(2, (int)subjects[2202]["Direction"]);

            // The unposted period-1 voucher (cash sale of 1000) is taken out of the opening movements.
            var balances = package["InitialBalance"].ToDictionary(b => (int)b["AsubId"]);
            Assert.Equal(0, (double)balances[1001]["Debit"]);
            Assert.Equal(6000, (double)balances[1001]["Total"]);
            Assert.Equal(500, (double)balances[6001]["Credit"]);
            Assert.Equal(1000, (double)balances[6001]["Total"]);
            Assert.Equal(10, (double)balances[1405]["InitialQut"]);
            Assert.Contains(package["InitialBalanceAA"], b => (string)b["AAEIds"] == "101" && (double)b["Debit"] == 500);

            // The first voucher row is in period 2 of 2027: the periods run from January 2026 to it,
            // and those holding vouchers are marked.
            var periods = package["Period"].ToList();
            // Fourteen periods result: twelve for 2026, then periods 1 and 2 of 2027. The last
            // one, PId 14, holds vouchers and so has status 1.
            Assert.Equal(14, periods.Count);
            Assert.Equal((14, 2027, 2, 1), ((int)periods[13]["PId"], (int)periods[13]["Year"], (int)periods[13]["SN"], (int)periods[13]["Status"]));
            // Period 1 holds vouchers and is marked 1; period 11, November 2026, has none and is
            // marked 0.
            Assert.Equal(new[] { 1, 0 }, new[] { periods[0], periods[10] }.Select(p => (int)p["Status"]));
            // Vouchers come out in export order: the first and last fall in period 14, and the
            // middle two in period 1.
            Assert.Equal(new[] { 14, 1, 1, 14 }, package["Voucher"].Select(v => (int)v["PId"]));
            // Entries are numbered through each period, whatever the order of the voucher ids.
            Assert.Equal(new[] { (1, 2, 1), (1, 2, 2), (1, 3, 3), (1, 3, 4), (14, 1, 1), (14, 1, 2), (14, 4, 3), (14, 4, 4) },
                package["VoucherEntry"].Select(e => ((int)e["PId"], (int)e["VId"], (int)e["VEId"])));
            Assert.Equal(new[] { 101, 102 }, package["AssistingAccounting"].Select(a => (int)a["AAEId"]));
        }

        [Fact]
        public void T3PackDerivesParentsLevelsAndPeriods()
        {
            var package = Pack("T3", "UFDATA_001_2026");
            Assert.Equal("青橙咨询有限公司", (string)package["AccountSet"]["AsName"]);
            // CurrentSn is 3, and the first three periods carry status 1 while the fourth carries
            // 0.
            Assert.Equal(3, (int)package["AccountSet"]["CurrentSn"]);
            var subjects = package["AccountSubject"].ToDictionary(s => (string)s["AsubCode"]);
            // Parent and level follow from the code: 1002 is at level 1 with parent 0, 100201 is
            // at level 2 under id 2, and 10020101 is at level 3 under id 3.
            Assert.Equal((0, 1), ((int)subjects["1002"]["ParentId"], (int)subjects["1002"]["AsubLevel"]));
            Assert.Equal((2, 2), ((int)subjects["100201"]["ParentId"], (int)subjects["100201"]["AsubLevel"]));
            Assert.Equal((3, 3), ((int)subjects["10020101"]["ParentId"], (int)subjects["10020101"]["AsubLevel"]));
            Assert.Equal(new[] { 1, 1, 1, 0 }, package["Period"].Take(4).Select(p => (int)p["Status"]));

            // Voucher numbers restart in each period and type, and the rows come in no order: each
            // voucher and entry keeps its own period, and both are numbered within the period.
            Assert.Equal(new[] { (1, 1, 1), (1, 2, 2), (2, 1, 1) }, package["Voucher"].Select(v => ((int)v["PId"], (int)v["VId"], (int)v["VGId"])));
            var entries = package["VoucherEntry"].ToList();
            Assert.Equal(new[] { (1, 1, 1), (1, 1, 2), (1, 2, 3), (1, 2, 4), (2, 1, 1), (2, 1, 2) }, entries.Select(e => ((int)e["PId"], (int)e["VId"], (int)e["VEId"])));
            // The first entry carries a price of 300, while the third has none and reads as 0.
            Assert.Equal(300, (double)entries[0]["Price"]);
            Assert.Equal(0, (double)entries[2]["Price"]);
            // Codes need not be numbers: customer A3 is item 6.
            Assert.Equal(new[] { "1,3,8", "6" }, new[] { entries[0], entries[3] }.Select(e => (string)e["AAEIds"]));
        }

        [Fact]
        public void TPlusPackHoldsNoLedgerData()
        {
            var package = Pack("TPlus", "UFTData001");
            // Every entry except AccountSet must parse to an empty token.
            Assert.All(package.Where(p => p.Key != "AccountSet"), p => Assert.Empty(p.Value));
        }

        [Fact]
        public void FailingStepEndsThePackWithItsErrorType()
        {
            // The handler is built directly, outside the container; the failure gives Success
            // false, no file path, and the message "科目导入：" followed by the exception text.
            var result = new FailingSubjectsHandler().StartPack(Provider().SetDataBase("UFTData001")).Result;
            Assert.False(result.Success);
            Assert.Equal("科目导入：no subjects", result.Message);
            Assert.Null(result.FilePath);
        }
    }
}
