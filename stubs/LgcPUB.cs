// 厂商单据框架 LgcPUB 的替代实现（原库无法取得）：宿主每个模块的基类，只含本模块覆盖或调用的成员，按调用处写成。
// 入口点的默认实现与宿主相同地“不做特殊操作”：返回空串或 null；GetBill 执行宿主交给它的查询语句。
using System.Collections.Generic;
using System.Data;
using DBACCESS;

namespace LgcPUB
{
    /// <summary>
    /// 宿主逻辑组件的基类，持有 SQL 生成器
    /// </summary>
    public class LgcBase
    {
        public static Lgc_MakeSql objMakeSql = new Lgc_MakeSql();
    }

    /// <summary>
    /// 单据模块的基类：宿主调用的入口点
    /// </summary>
    public class Lgc_Bill_Base
    {
        /// <summary>
        /// 宿主设置的数据库连接字串
        /// </summary>
        public string ConnString { get; set; }

        protected IList<string> sqllist = new List<string>();

        protected Lgc_MakeSql objMakeSql
        {
            get { return LgcBase.objMakeSql; }
        }

        #region 特殊操作
        public virtual string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            return string.Empty;
        }

        public virtual string ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            return string.Empty;
        }

        public virtual string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            return string.Empty;
        }

        public virtual DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            return null;
        }

        public virtual DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            return null;
        }

        public virtual DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            return null;
        }
        #endregion

        #region 单据
        public virtual string SaveBill(string connString, string sysLang, DataSet fieldDataSet, DataSet sourceDataSet)
        {
            return "0";
        }

        public virtual DataSet SaveBill2(string connString, string sysLang, DataSet fieldDataSet, DataSet changeDataSet)
        {
            return null;
        }

        public virtual string DelBill(string connString, string sysLang, DataSet infoDataSet, DataRow masterRow)
        {
            return "0";
        }

        public virtual string SetBillStatus(string connString, string sysLang, DataSet dsInfoDataSet, DataTable dtForCheck, DataRow drowMastRow, DataRow drowAuditRow, bool isOverAudit, string oldStateValue, string newStateValue, IList<string> sqlList)
        {
            return "0";
        }

        public virtual DataSet SetBillStatus2(string connString, string sysLang, DataSet infoDataSet, DataTable forCheckTable, DataRow drowMastRow, DataRow auditRow, bool isoverAudit, string oldStateValue, string newStateValue, IList<string> sqlList)
        {
            return null;
        }

        public virtual DataSet CheckBillData(string connString, string sysLang, DataSet fieldDataSet, DataSet billDataSet)
        {
            return null;
        }

        /// <summary>
        /// 取单据：依次执行宿主给出的查询语句，每条语句一张表，表名取单据配制定义中同位置的表名
        /// </summary>
        public virtual DataSet GetBill(string connString, string sysLang, DataSet fieldDataSet, IList<string> sqlList)
        {
            DataSet billSet = new DataSet();
            for (int i = 0; i < sqlList.Count; i++)
            {
                DataTable table = DataAccess.ExecDataTableQuery(connString, sqlList[i]).Copy();
                table.TableName = fieldDataSet != null && i < fieldDataSet.Tables.Count ? fieldDataSet.Tables[i].TableName : "Table" + i;
                billSet.Tables.Add(table);
            }
            return billSet;
        }

        protected virtual DataTable BackAuditCheck(ref int retVal, string connString, string sysLang, string companyID, string billType, string billNo)
        {
            retVal = 1;
            return null;
        }
        #endregion

        #region 删除单据的条件
        /// <summary>
        /// 按主表主键（无主键时为全部列）生成删除条件（CompanyID = '..' And BillNo = '..'）
        /// </summary>
        protected void DeleteBillWhere(DataTable infoTable, DataRow masterRow, IList<string> whereList)
        {
            List<string> conditions = new List<string>();
            foreach (DataColumn column in KeyColumns(infoTable, masterRow))
            {
                conditions.Add(column.ColumnName + " = " + Lgc_MakeSql.SqlValue(masterRow[column.ColumnName]));
            }
            whereList.Add(string.Join(" And ", conditions));
        }

        /// <summary>
        /// 删除该单据的审核流程记录（Sys_AF_AuditFlow，BillKey1.. 为主表主键值）
        /// </summary>
        protected void DeleteAuditFlow(DataTable infoTable, DataRow masterRow, IList<string> sqlList)
        {
            List<string> conditions = new List<string>();
            DataColumn[] keys = KeyColumns(infoTable, masterRow);
            for (int i = 0; i < keys.Length; i++)
            {
                conditions.Add("BillKey" + (i + 1) + " = " + Lgc_MakeSql.SqlValue(masterRow[keys[i].ColumnName]));
            }
            sqlList.Add("Delete From Sys_AF_AuditFlow Where " + string.Join(" And ", conditions));
        }

        private static DataColumn[] KeyColumns(DataTable infoTable, DataRow masterRow)
        {
            if (infoTable.PrimaryKey.Length > 0) return infoTable.PrimaryKey;
            if (masterRow.Table.PrimaryKey.Length > 0) return masterRow.Table.PrimaryKey;
            DataColumn[] columns = new DataColumn[masterRow.Table.Columns.Count];
            masterRow.Table.Columns.CopyTo(columns, 0);
            return columns;
        }
        #endregion
    }
}
