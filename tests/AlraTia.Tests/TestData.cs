/*
 * Builds modules through AlraTiaFactory wired to the connection string of this instance's own
 * database, then reads back the commands that database received so tests can check them. Static
 * helpers build DataTable, DataSet and single-entry dictionaries for test input.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LgcPUB;
using SqlServerStandIn;

namespace AlraTia.Tests
{
    /// <summary>
    /// 测试数据：替身数据库、经工厂取得的模块、数据表
    /// </summary>
    internal class TestData
    {
        public readonly StandInDatabase Db = StandInDatabase.Create();

        public string Conn { get { return Db.ConnectionString; } }

        public Lgc_Bill_Base Module(string className)
        {
            Lgc_Bill_Base module = AlraTiaFactory.Factory(className);
            // Setting ConnString is what routes the module's commands into Db.Sent, where Texts
            // and Params read them.
            module.ConnString = Conn;
            return module;
        }

        /// <summary>
        /// 收到的命令文本（含提交 COMMIT、回滚 ROLLBACK）
        /// </summary>
        public List<string> Texts()
        {
            return Db.Sent.Select(c => c.Text).ToList();
        }

        /// <summary>
        /// 名为 text 的最后一条命令的参数
        /// </summary>
        public Dictionary<string, object> Params(string text)
        {
            // Throws if no command has exactly this text; when several match, the latest one wins.
            return Db.Sent.Last(c => c.Text == text).Parameters;
        }

        /// <summary>
        /// 建表：列名以逗号分隔，值按行依次给出
        /// </summary>
        public static DataTable Table(string columns, params object[] values)
        {
            DataTable table = new DataTable();
            foreach (string column in columns.Split(','))
            {
                table.Columns.Add(column.Trim());
            }
            int width = table.Columns.Count;
            // Values that don't fill a whole row are dropped, e.g. columns "a,b" with 5 values
            // gives 2 rows and the fifth value is ignored.
            for (int i = 0; i + width <= values.Length; i += width)
            {
                table.Rows.Add(values.Skip(i).Take(width).ToArray());
            }
            return table;
        }

        /// <summary>
        /// count 行，每格的值为“列名+行号”（从 1 起）
        /// </summary>
        public static DataTable Rows(string columns, int count)
        {
            DataTable table = Table(columns);
            for (int i = 1; i <= count; i++)
            {
                // E.g. columns "id,name" with count 2 gives rows ("id1","name1") and
                // ("id2","name2").
                table.Rows.Add(table.Columns.Cast<DataColumn>().Select(c => (object)(c.ColumnName + i)).ToArray());
            }
            return table;
        }

        public static DataSet Set(params DataTable[] tables)
        {
            DataSet ds = new DataSet();
            foreach (DataTable table in tables)
            {
                // A table can belong to only one DataSet, so owned tables are copied; free tables
                // are added as they are and become owned by ds.
                if (table.DataSet != null) ds.Tables.Add(table.Copy()); else ds.Tables.Add(table);
            }
            return ds;
        }

        public static Dictionary<string, object> Out(string name, object value)
        {
            return new Dictionary<string, object> { { name, value } };
        }
    }
}
