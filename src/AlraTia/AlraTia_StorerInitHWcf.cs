/*
 * Checks whether a warehouse's initial stock can be audited or back-audited, and sets its
 * InitStorerFlag. Both checks query Bas_Stock for company arParameter[0] and warehouse
 * arParameter[1]. Each returns "1" when the row exists and no blocking bills refer to it,
 * otherwise "0". The audit check counts only bills below status 4 as blocking, while the
 * back-audit check counts every POS sale, transfer and move bill. The flag update takes its new
 * value from arParameter[2].
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using Newtonsoft.Json;
using DBACCESS;

namespace AlraTia
{
    public class AlraTia_StorerInitHWcf : Lgc_Bill_SubBase
    {
        #region wcf
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Stays "0" when no tag matches. Tags are compared case-insensitively, and the three
            // tags differ, so at most one branch runs.
            string serurnV = "0";
            if (optionType.ToUpper() == "CheckInitStorerAudit".ToUpper())
            {
                serurnV = CheckInitStorerAudit(connString, optionType, sysLang, arParameter);
            }
            if (optionType.ToUpper() == "CheckInitStorerBackAudit".ToUpper())
            {
                serurnV = CheckInitStorerBackAudit(connString, optionType, sysLang, arParameter);
            }
            if (optionType.ToUpper() == "UpdateInitStorerFlag".ToUpper())
            {
                serurnV = UpdateInitStorerFlag(connString, optionType, sysLang, arParameter);
            }
            return serurnV;
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Same quote doubling as the other classes: a'b becomes a''b, so the value stays one
            // literal.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 初始化审核检查
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public static string CheckInitStorerAudit(string connString, string sysLang, string optionType, string[] arParameter)
        {
            #region

            // An unfinished POS sale or transfer at this warehouse blocks the audit and gives "0".
            // So does a move bill whose inbound side (InStockID, InBillStatus) or outbound side
            // (OutStockID, OutBillStatus) is below status 4. An unknown warehouse also gives "0".
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("select Top 1 1 From Bas_Stock a ");
            sbSql.Append("where a.CompanyID = '" + EscapeSql(arParameter[0]) + "' And a.StockID = '" + EscapeSql(arParameter[1]) + "' ");
            sbSql.Append("and not exists(select Top 1 1 from SD_POS_SaleMaster b where a.CompanyID = b.CompanyID and a.StockID = b.StockID And b.BillStatus<4)");
            sbSql.Append("and not exists(select Top 1 1 from SD_INV_TransMaster c where c.CompanyID = a.CompanyID and a.StockID = c.StockID And c.BillStatus<4)");
            sbSql.Append("and not exists(select Top 1 1 from SD_INV_MoveMaster d where d.CompanyID = a.CompanyID and a.StockID = d.inStockID And d.InBillStatus<4)");
            sbSql.Append("and not exists(select Top 1 1 from SD_INV_MoveMaster e where e.CompanyID = a.CompanyID and a.StockID = e.OutStockID And e.OutBillStatus<4)");

            DataTable dt = DataAccess.ExecDataTableQuery(connString, sbSql.ToString());
            if (dt != null && dt.Rows.Count > 0)
            {
                return "1";
            }
            else
            {
                return "0";
            }
            #endregion
        }

        /// <summary>
        /// 初始化反审核检查
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public static string CheckInitStorerBackAudit(string connString, string sysLang, string optionType, string[] arParameter)
        {
            #region

            // Stricter than the audit check: any POS sale, transfer or move bill touching the
            // warehouse blocks back-audit, whatever its status.
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("select Top 1 1 From Bas_Stock a ");
            sbSql.Append("where a.StockID = '" + EscapeSql(arParameter[1]) + "' And a.CompanyID = '" + EscapeSql(arParameter[0]) + "'");
            sbSql.Append("and not exists(select Top 1 1 from SD_POS_SaleMaster b where a.CompanyID = b.CompanyID and a.StockID = b.StockID)");
            sbSql.Append("and not exists(select Top 1 1 from SD_INV_TransMaster c where c.CompanyID = a.CompanyID and a.StockID = c.StockID)");
            sbSql.Append("and not exists(select Top 1 1 from SD_INV_MoveMaster d where d.CompanyID = a.CompanyID and a.StockID = d.inStockID)");
            sbSql.Append("and not exists(select Top 1 1 from SD_INV_MoveMaster e where e.CompanyID = a.CompanyID and a.StockID = e.OutStockID)");

            DataTable dt = DataAccess.ExecDataTableQuery(connString, sbSql.ToString());
            if (dt != null && dt.Rows.Count > 0)
            {
                return "1";
            }
            else
            {
                return "0";
            }
            #endregion
        }

        /// <summary>
        /// 修改初始化的标志
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public static string UpdateInitStorerFlag(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Unlike the checks, "0" here means the update ran without error, and an exception's
            // message is returned otherwise. The affected-row count is not checked, so an unknown
            // warehouse also returns "0".
            string serurnV = "0";
            try
            {
                StringBuilder sbSql = new StringBuilder();
                // Writes arParameter[2] as text into InitStorerFlag for the row keyed by company
                // arParameter[0] and warehouse arParameter[1].
                sbSql.Append("Update Bas_Stock Set InitStorerFlag='" + EscapeSql(arParameter[2]) + "' ");
                sbSql.Append("where CompanyID = '" + EscapeSql(arParameter[0]) + "' And StockID = '" + EscapeSql(arParameter[1]) + "'");
                DataAccess.ExecuteNonQuery(connString, sbSql.ToString());
            }
            catch (Exception err)
            {
                serurnV = err.Message;
            }
            return serurnV;
        }
    }
}
