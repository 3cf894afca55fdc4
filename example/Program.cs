// 宿主的部分，仅此而已：按类名从工厂取得模块，设置 ConnString，调用入口点，打印返回值和数据库收到的命令。
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using AlraTia;
using LgcPUB;
using Newtonsoft.Json;
using SqlServerStandIn;

namespace AlraTia.Example
{
    public static class Program
    {
        /// <summary>
        /// Printed to stderr on too few arguments and appended to the unknown-entry-point message;
        /// the DataSet file may stand anywhere among the trailing arguments.
        /// </summary>
        private const string Usage = @"用法：
  example <连接字符串> <模块类名> ExecEspecialOperate|ExecEspecialOperate2 <操作类型> [字符串参数...] [DataSet 文件]
  example <连接字符串> <模块类名> SaveBill|SaveBill2|CheckBillData|DelBill <DataSet 文件>
  example <连接字符串> <模块类名> SetBillStatus|SetBillStatus2 <DataSet 文件> <新状态> <审核人> [条件...]
  example <连接字符串> <模块类名> GetBill [查询语句...]
DataSet 文件：.json（{ ""表名"": [ {列: 值, ...} ] }）或 DataSet XML（.xml）。";

        public static int Main(string[] args)
        {
            // Missing the connection string, module class name or entry point gives exit code 2,
            // kept apart from 1 for a call that threw.
            if (args.Length < 3)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            string connString = args[0];
            Lgc_Bill_Base module = AlraTiaFactory.Factory(args[1]);
            module.ConnString = connString;
            List<string> rest = args.Skip(3).ToList();
            DataSet dsParameter = null;
            // Only the first trailing argument ending in .json or .xml, in any case, becomes the
            // DataSet and is removed, which keeps the strings in order: OUT a d.json b leaves rest
            // as OUT a b.
            int fileIndex = rest.FindIndex(a => a.EndsWith(".json", StringComparison.OrdinalIgnoreCase) || a.EndsWith(".xml", StringComparison.OrdinalIgnoreCase));
            if (fileIndex >= 0)
            {
                // This runs before the try, so a missing or malformed file does not yield exit
                // code 1.
                dsParameter = ReadDataSet(rest[fileIndex]);
                rest.RemoveAt(fileIndex);
            }

            int exitCode = 0;
            try
            {
                // Any exception from the call, such as an index error when too few strings are
                // given, prints only its message and sets exit code 1.
                Print(Call(module, connString, args[2], rest, dsParameter));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                exitCode = 1;
            }
            if (StandInDatabase.IsStandIn(connString))
            {
                // 进程在模块自己的线程（如拆箱出库）结束后才退出：那时再打印，命令才齐全
                AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
                {
                    Console.WriteLine("-- 数据库收到的命令:");
                    // Open finds the database registered under the same StandIn name, so Sent
                    // lists in order what was recorded on it.
                    foreach (SentCommand command in StandInDatabase.Open(connString).Sent)
                    {
                        Console.WriteLine(command);
                    }
                };
            }
            return exitCode;
        }

        private static object Call(Lgc_Bill_Base module, string connString, string entryPoint, List<string> rest, DataSet ds)
        {
            const string sysLang = "CN";
            switch (entryPoint)
            {
                case "ExecEspecialOperate":
                case "ExecEspecialOperate2":
                    string optionType = rest[0];
                    string[] arParameter = rest.Skip(1).ToArray();
                    bool two = entryPoint == "ExecEspecialOperate2";
                    // No file passes only the strings, a file without strings passes only the
                    // DataSet, and both pass both: OP d.json takes the DataSet-only form with
                    // optionType OP.
                    if (ds == null)
                        return two ? (object)module.ExecEspecialOperate2(connString, sysLang, optionType, arParameter) : module.ExecEspecialOperate(connString, sysLang, optionType, arParameter);
                    if (arParameter.Length == 0)
                        return two ? (object)module.ExecEspecialOperate2(connString, sysLang, optionType, ds) : module.ExecEspecialOperate(connString, sysLang, optionType, ds);
                    return two ? (object)module.ExecEspecialOperate2(connString, sysLang, optionType, arParameter, ds) : module.ExecEspecialOperate(connString, sysLang, optionType, arParameter, ds);
                case "SaveBill":
                    // An empty DataSet goes third, and the file's DataSet goes fourth, or null
                    // when there is no file.
                    return module.SaveBill(connString, sysLang, new DataSet(), ds);
                case "SaveBill2":
                    return module.SaveBill2(connString, sysLang, new DataSet(), ds);
                case "CheckBillData":
                    return module.CheckBillData(connString, sysLang, new DataSet(), ds);
                case "DelBill":
                    // Needs a file whose first table has a row; that row is passed along with the
                    // whole DataSet.
                    return module.DelBill(connString, sysLang, ds, ds.Tables[0].Rows[0]);
                case "SetBillStatus":
                case "SetBillStatus2":
                    DataTable audit = new DataTable();
                    audit.Columns.Add("AuditTime");
                    audit.Columns.Add("AuditUserID");
                    // With the file removed, rest[0] is the new status and rest[1] the auditor,
                    // with an empty AuditTime: b.json 2 U01 c1 gives status 2, auditor U01 and
                    // conditions c1.
                    audit.Rows.Add("", rest[1]);
                    DataRow master = ds.Tables[0].Rows[0];
                    List<string> where = rest.Skip(2).ToList();
                    if (entryPoint == "SetBillStatus")
                        return module.SetBillStatus(connString, sysLang, ds, new DataTable(), master, audit.Rows[0], false, "", rest[0], where);
                    return module.SetBillStatus2(connString, sysLang, ds, new DataTable(), master, audit.Rows[0], false, "", rest[0], where);
                case "GetBill":
                    return module.GetBill(connString, sysLang, new DataSet(), rest);
                default:
                    throw new ArgumentException("未知的入口点: " + entryPoint + Environment.NewLine + Usage);
            }
        }

        /// <summary>
        /// JSON uses Json.NET's DataSet conversion, with each property a table of row objects; any
        /// other path is read as DataSet XML.
        /// </summary>
        private static DataSet ReadDataSet(string path)
        {
            if (path.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                return JsonConvert.DeserializeObject<DataSet>(File.ReadAllText(path));
            }
            DataSet ds = new DataSet();
            ds.ReadXml(path);
            return ds;
        }

        private static void Print(object result)
        {
            DataSet ds = result as DataSet;
            if (ds == null)
            {
                // A non-DataSet result prints through ToString, and null prints as (null).
                Console.WriteLine(result == null ? "(null)" : result.ToString());
                return;
            }
            foreach (DataTable table in ds.Tables)
            {
                // Each table prints its bracketed name, a tab-separated header, then one line per
                // row; Convert.ToString turns DBNull into an empty field.
                Console.WriteLine("[" + table.TableName + "]");
                Console.WriteLine(string.Join("\t", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in table.Rows)
                {
                    Console.WriteLine(string.Join("\t", row.ItemArray.Select(v => Convert.ToString(v))));
                }
            }
        }
    }
}
