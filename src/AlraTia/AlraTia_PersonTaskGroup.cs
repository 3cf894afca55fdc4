/*
 * Stores and reads per-person task-group rows scoped by company, year, month, stocks and
 * personnel. The five-argument ExecEspecialOperate sends "WMS_PersonTaskGroup_Upload" to
 * PersonTaskGroup_Upload. In one transaction, that method deletes existing rows in the given
 * scope, then runs the save statements AlraTia_Base.GetAllRowSaveSql builds from the passed table.
 * ExecEspecialOperate2 sends "WMS_PersonTaskGroup_Query" to PersonTaskGroup_Query, which calls
 * spWMS_PersonTaskGroup. Unknown options yield "0" or an empty DataSet, and upload failures are
 * thrown to the caller after rollback.
 */
using System;
using System.Data;
using DBACCESS;
using LgcPUB;
using System.Collections.Generic;
using System.Text;

namespace AlraTia
{
    public class AlraTia_PersonTaskGroup : Lgc_Bill_SubBase
    {
        public AlraTia_PersonTaskGroup()
            : base()
        {

        }
        #region 执行特殊对象
        public override String ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter)
        {

            String bResult = "0";

            // Only the empty string is a case and it does nothing, so this overload always returns
            // "0".
            switch (optionType.Trim().ToString())
            {
                case "":
                    break;
            }
            return bResult;
        }

        public override String ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {

            String bResult = "0";

            // Matching here is exact after trimming, unlike the upper-cased comparison in
            // ExecEspecialOperate2.
            switch (optionType.Trim().ToString())
            {
                case "WMS_PersonTaskGroup_Upload":
                    // arParameter needs six entries in order: company, user, year, month, stock
                    // list, personnel list.
                    bResult = PersonTaskGroup_Upload(connString, arParameter[0], arParameter[1], arParameter[2], arParameter[3], arParameter[4], arParameter[5], dsParameter);
                    break;
            }
            return bResult;
        }
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {

            DataSet ds = new DataSet();

            System.Text.StringBuilder sbSql = new System.Text.StringBuilder();
            // Upper-casing both sides makes the name case-insensitive; arParameter needs seven
            // entries, the last being the task type.
            if (optionType.ToUpper() == "WMS_PersonTaskGroup_Query".ToUpper())
            {
                ds = PersonTaskGroup_Query(connString, arParameter[0], arParameter[1], arParameter[2], arParameter[3], arParameter[4], arParameter[5], arParameter[6]);
            }
            return ds;
        }
        #endregion
        public string PersonTaskGroup_Upload(string connString, string CompanyID, string UserID, string Yearv, string Monthv,string stockList, string personnelList, DataSet dsParameter)
        {
            // The {0} and {1} slots receive the IN-list text from SqlInParams. With a blank
            // personnel list, the shorter statement is used, so every person's rows for those
            // stocks, year and month are deleted.
            string SqlStr = @"delete from Wms_PersonTaskGroup where CompanyID = @CompanyID and StockID in ({0}) and Yearv = @Yearv and Monthv = @Monthv and PersonnelID in ({1}) ";
            if (string.IsNullOrWhiteSpace(personnelList))
            {
                SqlStr = @"delete from Wms_PersonTaskGroup where CompanyID = @CompanyID and StockID in ({0}) and Yearv = @Yearv and Monthv = @Monthv ";
            }
            List<IDbDataParameter> parms = new List<IDbDataParameter> { GetDBParamString("@CompanyID", 50, CompanyID), GetDBParamString("@Yearv", 50, Yearv), GetDBParamString("@Monthv", 50, Monthv) };
            // The shared parms list is handed to SqlInParams and then sent whole with the delete.
            // For a blank personnel list, the second slot gets an empty string, which the shorter
            // statement never uses.
            string sql = string.Format(SqlStr, SqlInParams(stockList, "StockID", parms), string.IsNullOrWhiteSpace(personnelList) ? "" : SqlInParams(personnelList, "PersonnelID", parms));
            // dsParameter must have at least one table; its rows become the statements that write
            // the new data.
            List<string> ls = AlraTia_Base.GetAllRowSaveSql("Wms_PersonTaskGroup", dsParameter.Tables[0]);

            using (IDbConnection dbConnection = DataAccess.GetConn(connString))
            {
                IDbTransaction dbTransaction = DataAccess.OpenTrans(dbConnection);
                int result = 0;
                try
                {
                    // The delete runs before the save statements, so uploaded rows replace the old
                    // scope rather than adding to it, and both steps share one commit.
                    result += DataAccess.TranExecuteNonQuery(dbTransaction, sql, parms.ToArray());
                    result += DataAccess.TranExecuteNonQuery(dbTransaction, ls);
                    dbTransaction.Commit();
                }
                catch (Exception ex)
                {
                    dbTransaction.Rollback();
                    result = -1;
                    // After rollback neither the delete nor the saves remain, and the exception
                    // leaves the method instead of a result code.
                    throw ex;
                }
                finally
                {
                    DataAccess.Close(dbConnection);
                }
            }
            // Returned on every successful upload, whatever the affected-row total was.
            return "0";
        }
        /// <summary>
        /// 获取工作量统计信息
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="CompanyID"></param>
        /// <param name="UserID"></param>
        /// <param name="stockList"></param>
        /// <param name="personnelList"></param>
        /// <param name="Yearv"></param>
        /// <param name="Monthv"></param>
        /// <param name="taskType"></param>
        /// <returns></returns>
        public DataSet PersonTaskGroup_Query(string connString, string CompanyID, string UserID, string Yearv, string Monthv, string stockList, string personnelList, string taskType)
        {
            // Every filter, including the stock and personnel lists, goes to the procedure as a
            // string parameter sized 50.
            IDbDataParameter[] arPara = new IDbDataParameter[] { 
                GetDBParamString("@CompanyID", 50, CompanyID),
                GetDBParamString("@UserID", 50, UserID),
                GetDBParamString("@Yearv",50,Yearv),
                GetDBParamString("@Monthv",50,Monthv),
                GetDBParamString("@stockList",50,stockList),
                GetDBParamString("@personnelList", 50, personnelList),
                GetDBParamString("@taskType", 50, taskType)
            };

            return DataAccess.RunProc(connString, arPara, "spWMS_PersonTaskGroup");
        }

        public static IDbDataParameter GetDBParamString(string paramName, int size, string value)
        {
            int paramSize = 0;
            // Size 50 is kept only for shorter values: a 20-character list keeps 50, a
            // 50-character one gets 0. A null value throws here.
            if (size > 0 && value.Length < size)
            {
                paramSize = size;
            }
            return DataAccess.CreateInParam<String>(paramName, DbType.String, paramSize, value);
        }
        public static bool isNull(DataTable dt)
        {
            if (dt == null || dt.Rows.Count <= 0)
                return true;
            return false;
        }

        public static bool isNull(DataSet ds)
        {
            // Only the first table's rows decide the result.
            if ((ds == null || ds.Tables.Count <= 0) || isNull(ds.Tables[0]))
                return true;
            return false;
        }

    }
}
