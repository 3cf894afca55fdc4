/*
 * Serves special operations for building waves from outbound bills: it lists bills waiting to be
 * boxed, lists source bills already in unfinished cross-stock pick lines, calls stored procedures
 * for outbound size detail and storer inventory, generates the next wave bill number, and runs a
 * caller-supplied batch of SQL statements in one transaction. Both dispatchers switch on the
 * trimmed optionType, and each private handler checks the same name again before doing anything.
 * Handlers that build T-SQL text double single quotes through EscapeSql before string.Format. The
 * stored-procedure calls pass typed parameters instead. Person task info and WMS status sync are
 * handed on to AlraTiaPublic.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using DBACCESS;

namespace AlraTia
{
    /// <summary>
    /// The meaning of each arParameter index differs per operation, so each handler below states
    /// the indices it reads.
    /// </summary>
    public class AlraTia_ProjectAdjust : Lgc_Bill_SubBase
    {
        public AlraTia_ProjectAdjust()
        {
        }

        /// <summary>
        /// 特殊操作
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Names are compared after trimming and are case-sensitive; a name not listed here
            // yields string.Empty.
            if (optionType.Trim() == "GetBillNo")
            {
                return GetBillNo(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "PostBillData")
            {
                return PostBillData(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "SyncBillWmsStatus")
            {
                return SyncBillWmsStatus(connString, sysLang, optionType, arParameter);
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// The DataSet overload adds no operations of its own and passes every call to the base
        /// class unchanged.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            return base.ExecEspecialOperate(connString, sysLang, optionType, dsParameter);
        }

        /// <summary>
        /// An unknown name returns null here, while the string-returning dispatcher returns an
        /// empty string.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            if (optionType.Trim() == "GetOut_BillTable")
            {
                return GetOut_BillTable(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetOutUsedBill")
            {
                return GetOutUsedBill(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetOutBillSize")
            {
                return GetOutBillSize(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetStorerMatInvInfo")
            {
                return GetStorerMatInvInfo(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetPersonTaskInfo")
            {
                return GetPersonTaskInfo(connString, sysLang, optionType, arParameter);
            }
            else 
                return null;
        }
        /// <summary>
        /// Ignores all arguments and returns a new DataSet with no tables.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            DataSet infoDs = new DataSet();

            return infoDs;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Doubling each quote keeps the value inside its '...' literal once formatted into
            // T-SQL, e.g. O'Neil becomes O''Neil; null stays null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 转义SQL字符串数组中的单引号
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        private static object[] EscapeSql(string[] values)
        {
            if (values == null)
                return null;
            // The object[] result is handed directly to string.Format, filling {0}, {1}, … in
            // array order.
            object[] result = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[i] = EscapeSql(values[i]);
            }
            return result;
        }

        /// <summary>
        /// 取待配箱的波次单
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetOut_BillTable(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet dataSetRet = new DataSet();
            string strSql = string.Empty;
            StringBuilder sbSql1 = new StringBuilder();

            // Any other name returns an empty DataSet with no tables.
            if (optionType.Trim() == "GetOut_BillTable")
            {
                // Index use: [0] CompanyID, [2] OutStockID, [3] InStockID; [1] is not read. [4]
                // fills {3} without escaping, so it must be empty or a complete condition starting
                // with And. Only bills with BillStatus 4 and WmsStatus no higher than '1' (null
                // counts as '0') are returned, ordered by bill type and number.
                strSql = @" 
Select * From vwWMS_OutInBill As A
Where A.CompanyID = '{0}' And A.OutStockID = '{1}'  And A.InStockID = '{2}' {3} And A.BillStatus = 4 And Isnull(A.WmsStatus,'0') <= '1' 
Order By BillTypeID, BillNo ";
                DataTable dataTableSmall = DataAccess.ExecDataTableQuery(connString, string.Format(strSql, EscapeSql(arParameter[0]),
                    EscapeSql(arParameter[2]), EscapeSql(arParameter[3]), arParameter[4]));

                // A DataTable can belong to only one DataSet, and adding one that is still
                // attached throws, so it is detached from any DataSet the query left it in first.
                if (dataTableSmall.DataSet != null)
                {
                    dataTableSmall.DataSet.Tables.Remove(dataTableSmall);
                }

                dataSetRet.Tables.Add(dataTableSmall);
            }

            return dataSetRet;
        }


        /// <summary>
        /// 取出库已使用的单据
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetOutUsedBill(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet dataSetRet = new DataSet();
            string strSql = string.Empty;
            if (optionType.Trim() == "GetOutUsedBill")
            {
                // Only arParameter[0] (CompanyID) fills a placeholder; string.Format ignores any
                // further elements. Returns each SourceBillNo once that still has cross-stock pick
                // lines with OutStatus below 4.
                strSql = @" Declare @CompanyID Varchar(20) Set @CompanyID = '{0}'
                        Select Distinct SourceBillNo From Wms_PickTaskCrStockDetail As A Where A.CompanyID = @CompanyID And A.OutStatus < 4 ";
                DataTable dataTableSmall = DataAccess.ExecDataTableQuery(connString, string.Format(strSql, EscapeSql(arParameter)));
                if (dataTableSmall.DataSet != null)
                {
                    dataTableSmall.DataSet.Tables.Remove(dataTableSmall);
                }
                dataSetRet.Tables.Add(dataTableSmall);
            }
            return dataSetRet;
        }

        /// <summary>
        /// 取出库箱号尺码信息
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetOutBillSize(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string strSql = string.Empty;

            // A mismatched name returns null, not an empty DataSet.
            if (optionType.Trim() == "GetOutBillSize")
            {
                // Index use: [0] CompanyID, [1] ship bill list, [2] move bill list, [3]
                // purchase-reject bill list, [4] priority script. These are typed parameters, so
                // no quote doubling is applied, and @RetMatCollect is always 1.
                IDbDataParameter[] parameters = new IDbDataParameter[6];
                parameters[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 0, arParameter[0]);
                parameters[1] = DataAccess.CreateInParam<int>("@RetMatCollect", DbType.Int32, 0, 1);
                parameters[2] = DataAccess.CreateInParam<string>("@ShipBillList", DbType.String, 0, arParameter[1]);
                parameters[3] = DataAccess.CreateInParam<string>("@MovBillList", DbType.String, 0, arParameter[2]);
                parameters[4] = DataAccess.CreateInParam<string>("@PurRejectBillList", DbType.String, 0, arParameter[3]);
                parameters[5] = DataAccess.CreateInParam<string>("@PriorityScript", DbType.String, 0, arParameter[4]);

                IDbConnection conn = DataAccess.GetConn(connString);
                ds = DataAccess.RunProc(conn, parameters, "spWms_Inv_GetTaskOutDetail", true);
            }
            return ds;
        }

        /// <summary>
        /// 取货主款色库存信息
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetStorerMatInvInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string strSql = string.Empty;
            if (optionType.Trim() == "GetStorerMatInvInfo")
            {
                // Values travel as named parameters rather than formatted text. Declared sizes are
                // 20 for CompanyID and StockID, 1 for MatConIsMat and 10 for ExtentCodes, while
                // MaterialCon uses size 0. Index use is [0] to [4] in the order of the Exec
                // arguments.
                strSql = @" 
Exec spWms_Inv_GetMaterialStorerInv @CompanyID, @StockID, @MaterialCon, @MatConIsMat, @ExtentCodes ";
                IDbDataParameter[] parms = { DataAccess.CreateInParam("@CompanyID", DbType.String, 20, arParameter[0]), DataAccess.CreateInParam("@StockID", DbType.String, 20, arParameter[1]),
                                             DataAccess.CreateInParam("@MaterialCon", DbType.String, 0, arParameter[2]), DataAccess.CreateInParam("@MatConIsMat", DbType.String, 1, arParameter[3]),
                                             DataAccess.CreateInParam("@ExtentCodes", DbType.String, 10, arParameter[4]) };
                ds = DataAccess.ExecDataSetQuery(connString, strSql, parms);
            }
            return ds;
        }

        /// <summary>
        /// 取人员任务信息
        /// </summary>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetPersonTaskInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string strSql = string.Empty;
            if (optionType.Trim() == "GetPersonTaskInfo")
            {
                // The lookup itself is done by AlraTiaPublic; this only gates it by name.
                ds = AlraTiaPublic.GetPersonTaskInfo(connString, sysLang, arParameter);
            }

            return ds;
        }

        /// <summary>
        /// 取波次单号
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string GetBillNo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            string strResult = string.Empty;
            string strSql = string.Empty;

            if (optionType.Trim() == "GetBillNo")
            {
                // 波次设置的单号规则（业务类型+货主类型 -->> 对应波次号）
                string strRuleKey = arParameter[1] + arParameter[2];

                // Index use: [0] CompanyID, [1] and [2] are joined into the prefix. The prefix
                // fills both the fallback value and the LIKE pattern, so a company with no
                // matching bill yields prefix + "000".
                string[] parameters = { strRuleKey, arParameter[0], strRuleKey };
                strSql = "Select Isnull(Max(BillNo),'{0}000') From Wms_PickTaskMaster Where CompanyID = '{1}' And BillNo Like '{2}%'";
                strResult = DataAccess.ExecuteScalar<string>(connString, string.Format(strSql, EscapeSql(parameters)));
                int intNo = 0;
                // The last three characters of the highest number are the running counter. If they
                // are not digits, TryParse leaves intNo at 0, so the new number ends in 001.
                int.TryParse(strResult.Substring(strResult.Length - 3, 3), out intNo);

                // Builds prefix + the BoCiBillNo value from SDI_Config + counter + 1, padded to
                // three digits. Example: key "AB" with a highest match ending in "007" gives intNo
                // 7, so the result is "AB" + config + "008". With no match, the fallback "AB000"
                // leads to "001".
                strResult = strRuleKey + DataAccess.ExecuteScalar<string>(connString, "SELECT TOP 1 ISNULL(CValue,'') FROM dbo.SDI_Config WHERE SysTpye='BillNo' AND CKey='BoCiBillNo'") + (intNo + 1).ToString("000");
            }
            return strResult;
        }

        /// <summary>
        /// 波次进度提交单据数据
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string PostBillData(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Returns "0" on success, or the exception text after rolling back.
            string strRetVal = "0";
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction trans = DataAccess.OpenTrans(conn);

            try
            {
                if (optionType.Trim() == "PostBillData")
                {
                    // arParameter holds complete SQL statements, run in array order within one
                    // transaction. If any of them throws, the catch rolls back the ones already
                    // run.
                    DataAccess.TranExecuteNonQuery(trans, arParameter.ToList<string>());
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                trans.Rollback();
                strRetVal = ex.Message;
            }
            finally
            {
                // Runs after both commit and rollback, so the connection is closed on every path.
                DataAccess.Close(conn);
            }
            return strRetVal;
        }

        /// <summary>
        /// 同步单据Wms状态
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string SyncBillWmsStatus(string connString, string sysLang, string optionType, string[] arParameter)
        {
            if (optionType.Trim() == "SyncBillWmsStatus")
            {
                // Returns "-1" instead when the name does not match.
                return AlraTiaPublic.SyncBillWmsStatus(connString, sysLang, arParameter);
            }

            return "-1";
        }
    }
}
