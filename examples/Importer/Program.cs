// Example: lists the ledgers another accounting program keeps on a SQL Server and packs one, with
// the importer's exports of that program's contract name (KisJZW, T3 or TPlus).
using CommandFlag;
using Ionic.Zip;
using Lemon.Acc.AccountSetImporter.Bll;
using Lemon.Acc.AccountSetImporter.Models;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;

namespace ImporterExample
{
    class Program
    {
        const string Usage = "usage: /program=KisJZW|T3|TPlus/server=HOST,PORT/user=USER/password=PASSWORD[/database=LEDGER]";

        static int Main(string[] args)
        {
            // Program and server are required. If either is missing, or the flags fail to parse,
            // the usage line is printed and the exit code is 2.
            if (!Flag.TryParse(string.Join(" ", args), out var flag) || !flag.TryGet<string>("program", out var program)
                || !flag.TryGet<string>("server", out var server))
            {
                Console.WriteLine(Usage);
                return 2;
            }
            // User and password are optional, and the results of these TryGet calls are ignored.
            flag.TryGet<string>("user", out var user);
            flag.TryGet<string>("password", out var password);
            // The catalog covers only the importer assembly. The program flag is the contract name
            // that both lookups below use, and an unknown name throws, which the catch reports.
            var container = new CompositionContainer(new AssemblyCatalog(typeof(IExportHandler).Assembly));
            var provider = new UidPwdSqlHelperProvider(new SqlHelperModel { Server = server, Uid = user, Pwd = password });
            try
            {
                var ledgers = container.GetExportedValue<IAccountSetManager>(program).GetAccountSetList(provider);
                Console.WriteLine($"ledgers of {program}:");
                foreach (var ledger in ledgers) Console.WriteLine($"  {ledger.Key} {ledger.Value}");
                // Without /database the first listed ledger is packed. An empty ledger list throws
                // here and ends in the catch with exit code 1.
                var database = flag.TryGet<string>("database", out var chosen) ? chosen : ledgers.Keys.First();

                // Result blocks until packing ends. A failure inside the task arrives as an
                // AggregateException, which is why the catch prints InnerException.
                var result = container.GetExportedValue<IExportHandler>(program).StartPack(provider.SetDataBase(database)).Result;
                if (!result.Success)
                {
                    Console.WriteLine("pack failed: " + result.Message);
                    return 1;
                }
                Console.WriteLine($"packed {database}: {result.Data.AsName}, started {result.Data.StartDate:yyyy-MM}, current {result.Data.CurrentYear}-{result.Data.CurrentSn}");
                using (var zip = ZipFile.Read(result.FilePath))
                {
                    // Every entry other than AccountSet.json is read as a JSON array, and its row
                    // count is printed under the entry's name without extension.
                    foreach (var entry in zip.Entries.Where(e => e.FileName != "AccountSet.json"))
                    {
                        using (var reader = new StreamReader(entry.OpenReader()))
                        {
                            Console.WriteLine($"  {Path.GetFileNameWithoutExtension(entry.FileName)}: {JArray.Parse(reader.ReadToEnd()).Count}");
                        }
                    }
                }
                Console.WriteLine("package: " + result.FilePath);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + (ex.InnerException ?? ex).Message);
                return 1;
            }
        }
    }
}
