// 厂商单据框架 LgcPUB 的 SQL 生成器的替代实现（原库无法取得）：由传入的 DataSet 生成真实的 SQL。
// 保存：变更集每张表按行状态生成 Insert / Update / Delete（表名 = DataTable.TableName，键 = 该表主键，无主键时用全部原值）；
// 删除：单据配制定义中每张表一条 Delete；单据状态：主表一条 Update，只含一个 Where。
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace LgcPUB
{
    public class Lgc_MakeSql
    {
        /// <summary>
        /// 保存语句：新增行 Insert，修改行 Update，删除行 Delete
        /// </summary>
        public IList<string> CreateSaveSql(DataSet fieldDataSet, DataSet changeDataSet)
        {
            List<string> sqlList = new List<string>();
            if (changeDataSet == null) return sqlList;
            foreach (DataTable table in changeDataSet.Tables)
            {
                foreach (DataRow row in table.Rows)
                {
                    switch (row.RowState)
                    {
                        case DataRowState.Added:
                            sqlList.Add(string.Format("Insert Into {0} ({1}) Values ({2})", table.TableName,
                                string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)),
                                string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => SqlValue(row[c])))));
                            break;
                        case DataRowState.Modified:
                            sqlList.Add(string.Format("Update {0} Set {1} Where {2}", table.TableName,
                                string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName + " = " + SqlValue(row[c]))),
                                KeyWhere(row)));
                            break;
                        case DataRowState.Deleted:
                            sqlList.Add(string.Format("Delete From {0} Where {1}", table.TableName, KeyWhere(row)));
                            break;
                    }
                }
            }
            return sqlList;
        }

        /// <summary>
        /// 删除语句：明细表在前、主表在后，条件取 whereList
        /// </summary>
        public IList<string> CreateDeleteSql(DataSet infoDataSet, IList<string> whereList)
        {
            List<string> sqlList = new List<string>();
            string where = string.Join(" And ", whereList);
            for (int i = infoDataSet.Tables.Count - 1; i >= 0; i--)
            {
                sqlList.Add(string.Format("Delete From {0} Where {1}", infoDataSet.Tables[i].TableName, where));
            }
            return sqlList;
        }

        /// <summary>
        /// 单据状态语句：Update 主表 Set BillStatus = 新状态 Where 条件（sqlList）
        /// </summary>
        public string CreateBillStatusSql(DataSet infoDataSet, string newStateValue, IList<string> sqlList)
        {
            return string.Format("Update {0} Set BillStatus = {1} Where {2}", infoDataSet.Tables[0].TableName, SqlValue(newStateValue), string.Join(" And ", sqlList));
        }

        private static string KeyWhere(DataRow row)
        {
            DataColumn[] keys = row.Table.PrimaryKey.Length > 0 ? row.Table.PrimaryKey : row.Table.Columns.Cast<DataColumn>().ToArray();
            return string.Join(" And ", keys.Select(c => c.ColumnName + " = " + SqlValue(row[c, DataRowVersion.Original])));
        }

        /// <summary>
        /// 值的 SQL 文本
        /// </summary>
        public static string SqlValue(object value)
        {
            if (value == null || value == DBNull.Value) return "Null";
            if (value is bool) return (bool)value ? "1" : "0";
            if (value is DateTime) return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
            if (value is decimal || value is double || value is float || value is int || value is long || value is short || value is byte)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return "N'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }
    }
}
