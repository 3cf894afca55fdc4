/*
 * Serves the client's check-bill screens through the base class's special-operation entry points.
 * Each ExecEspecialOperate or ExecEspecialOperate2 overload compares the trimmed optionType with
 * fixed names and passes the positional arParameter array to a private worker. The workers do one
 * of three things: build SQL text with single quotes doubled by SqlText, call stored procedures
 * through DataAccess, or run caller-supplied statements in one transaction. GetBillNo and
 * PostBillData return strings and the other workers return DataSets. GetPickDetailNoBillNo and
 * ExecPostCheckTaskStoreIsExist return exceptions as a one-message DataSet instead of throwing
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DBACCESS;

namespace AlraTia
{
    /// <summary>
    /// 项目单据
    /// </summary>
    public class AlraTia_ProjectCheck : Lgc_Bill_SubBase
    {
        #region 构造函数

        /// <summary>
        /// 构造函数(方法名需要与XML文件中的类名一致)
        /// </summary>
        public AlraTia_ProjectCheck()
        {
        }

        #endregion

        #region ExecEspecialOperate 方法

        /// <summary>
        /// 调用特殊操作
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        public override string ExecEspecialOperate(string connString,
                string sysLang, string optionType, string[] arParameter)
        {
            // Matching is case-sensitive after trimming spaces, so a name such as "getbillno"
            // falls through to string.Empty.
            if (optionType.Trim() == "GetBillNo")
            {
                // GetBillNo only reads existing pick-task numbers and writes nothing, so the
                // number it returns is computed, not stored.
                return GetBillNo(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "PostBillData")
            {
                // PostBillData returns "0" on success or the exception message on failure.
                return PostBillData(connString, sysLang, optionType, arParameter);
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// 调用特殊操作
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="dsParameter">数据集传入参数</param>
        /// <returns></returns>
        public override string ExecEspecialOperate(string connString,
                string sysLang, string optionType, DataSet dsParameter)
        {
            // No DataSet-parameter string operations are handled here; every name goes to the base
            // class.
            return base.ExecEspecialOperate(connString, sysLang, optionType, dsParameter);
        }

        /// <summary>
        /// 调用特殊操作，返回Dataset
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            // This is the only operation that takes both an array and a DataSet; any other name
            // yields null rather than an empty DataSet.
            if (optionType.Trim() == "PostCheckTaskStoreIsExist")
            {
                return ExecPostCheckTaskStoreIsExist(connString, arParameter, dsParameter);
            }
            return null;
        }

        /// <summary>
        /// 调用特殊操作，返回Dataset
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public override DataSet ExecEspecialOperate2(string connString,
                string sysLang, string optionType, string[] arParameter)
        {
            // Dispatch for the DataSet-returning queries; names not listed return null.
            if (optionType.Trim() == "GetCheck_BillTable")
            {
                return GetCheck_BillTable(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetPersonTaskInfo")
            {
                return GetPersonTaskInfo(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetCheckBillDetail")
            {
                // The operation name "GetCheckBillDetail" is served by GetPersonPickDetail, so the
                // operation name and the method name differ.
                return GetPersonPickDetail(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetPickDetailNoBillNo")
            {
                return GetPickDetailNoBillNo(connString, sysLang, optionType, arParameter);
            }
            else
                return null;
        }

        /// <summary>
        /// 调用特殊操作，返回Dataset
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        public override DataSet ExecEspecialOperate2(string connString,
                string sysLang, string optionType, DataSet dsParameter)
        {
            // Accepts any optionType and always returns an empty DataSet with no tables, so
            // callers get a non-null result with nothing in it.
            DataSet retDS = new DataSet();

            return retDS;
        }
        #endregion

        #region GetCheck_BillTable 方法

        /// <summary>
        /// 获取盘点单列表数据集
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        private DataSet GetCheck_BillTable(string connString,
            string sysLang, string optionType, string[] arParameter)
        {
            // arParameter layout: [0] company ID, [1] source bill type ID, [2] stock ID, [3] SQL
            // text inserted verbatim after the stock condition, [4] a flag that picks the
            // CheckBound value.
            DataSet retValue = new DataSet();
            string sqlStatement = string.Empty;
            StringBuilder strSql = new StringBuilder();

            // Repeats the dispatcher's test, so a call with any other name returns an empty
            // DataSet.
            if (optionType.Trim() == "GetCheck_BillTable")
            {
                // "Inv_Check" selects bills with FirstAuditBillStatus IN (0, 3) and returns
                // CheckDate. Any other type requires FirstAuditBillStatus = 4 with
                // CallbackAuditBillStatus IN (0, 3) and aliases FirstCheckDate as CheckDate, so
                // both branches yield the same columns.
                if(arParameter[1].Trim()=="Inv_Check")
                {
                    // The NOT IN subquery drops bills already listed as SourceBillNo in
                    // Wms_PickTaskCheckDetail for this company and bill type, so a bill stops
                    // appearing once it is recorded there. Placeholders {0} and {3} both take the
                    // company ID and {4} takes the bill type.
                    sqlStatement = @"
SELECT 0 AS IsSelect, A.BillNo, A.BillTypeID, A.ManualBillNo, A.StockID, A.BillDate, A.CheckDate, A.IsNeedSecendCheck, B.CheckMaterialPropertyEN
FROM   SD_Inv_CheckMaster AS A
       INNER JOIN SD_Inv_CheckProjectMaster AS B
         ON A.CompanyID = B.CompanyID
         AND A.SourceBillNo = B.BillNo
       INNER JOIN vwWMS_StockDetail C ON A.StockID = C.SDStockID
WHERE  A.CompanyID = '{0}'
AND    C.StockID = '{1}' {2}
AND    A.BillStatus = 4
AND    A.FirstAuditBillStatus IN (0, 3)
AND    A.IsUpdateStock = 0
AND    A.IsStorerCheck = 1
AND    A.BillNo NOT IN (SELECT DISTINCT SourceBillNo
                        FROM   Wms_PickTaskCheckDetail
                        WHERE  CompanyID = '{3}'
                        AND    SourceBillTypeID = '{4}')
";
                }
                else
                {
                    sqlStatement = @"
SELECT 0 AS IsSelect, A.BillNo, A.BillTypeID, A.ManualBillNo, A.StockID, A.BillDate, A.FirstCheckDate AS CheckDate, A.IsNeedSecendCheck,
       B.CheckMaterialPropertyEN
FROM   SD_Inv_CheckMaster AS A
       INNER JOIN SD_Inv_CheckProjectMaster AS B
         ON A.CompanyID = B.CompanyID
         AND A.SourceBillNo = B.BillNo
       INNER JOIN vwWMS_StockDetail C ON A.StockID = C.SDStockID
WHERE  A.CompanyID = '{0}'
AND    C.StockID = '{1}' {2}
AND    A.BillStatus = 4
AND    A.FirstAuditBillStatus = 4
AND    A.CallbackAuditBillStatus IN (0, 3)
AND    A.IsUpdateStock = 0
AND    A.IsStorerCheck = 1
AND    A.BillNo NOT IN (SELECT DISTINCT SourceBillNo
                        FROM   Wms_PickTaskCheckDetail
                        WHERE  CompanyID = '{3}'
                        AND    SourceBillTypeID = '{4}')
";
                }
                // The CheckBound filter is appended after the closing newline of the verbatim
                // string, so it becomes one more AND condition. "0" gives CheckBound=2; any other
                // value gives 4.
                if (arParameter[4].Trim() == "0")
                {
                    sqlStatement += "And B.CheckBound=2";
                }
                else
                {
                    sqlStatement += "And B.CheckBound=4";
                }

                // Company (twice), stock ID and bill type pass through SqlText, while
                // arParameter[3] goes in unchanged so it can carry extra conditions of its own.
                strSql.Append(string.Format(sqlStatement, SqlText(arParameter[0]), SqlText(arParameter[2]), arParameter[3],
                    SqlText(arParameter[0]), SqlText(arParameter[1])));

                DataTable resultTable = DataAccess.ExecDataTableQuery(connString, strSql.ToString());

                // A DataTable can belong to only one DataSet, and Tables.Add throws if it already
                // has one, so the table is detached from the set DataAccess built before it is
                // moved into retValue.
                if (resultTable.DataSet != null)
                {
                    resultTable.DataSet.Tables.Remove(resultTable);
                }

                retValue.Tables.Add(resultTable);
            }
            return retValue;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">传入值</param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value stays inside its quoted SQL literal; for
            // example, O'Neil becomes O''Neil. Null passes through, and string.Format renders it
            // as empty text.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion

        #region GetPersonTaskInfo 方法

        /// <summary>
        /// 获取任务列表具体明细
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        private DataSet GetPersonTaskInfo(string connString,
            string sysLang, string optionType, string[] arParameter)
        {
            DataSet retValue = null;
            string exeSql = string.Empty;
            // Delegates to AlraTiaPublic.GetPersonTaskInfo with the same arguments; any other
            // optionType leaves the result null.
            if (optionType.Trim() == "GetPersonTaskInfo")
            {
                retValue = AlraTiaPublic.GetPersonTaskInfo(connString, sysLang, arParameter);
            }
            return retValue;
        }
        #endregion

        #region GetPersonPickDetail 方法

        /// <summary>
        /// 获取任务列表具体明细
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        private DataSet GetPersonPickDetail(string connString,
            string sysLang, string optionType, string[] arParameter)
        {
            //查询出来源单号
            string sql = "Select a.BillNo,a.StockID,b.CheckMaterialPropertyEN From SD_Inv_CheckMaster a ";
            // The inner join keeps only bills that have a matching project record for the same
            // company.
            sql += "Inner Join SD_Inv_CheckProjectMaster b On a.CompanyID=b.CompanyID And a.SourceBillNo=b.BillNo ";
            List<IDbDataParameter> parms = new List<IDbDataParameter>();
            // arParameter[1] supplies the bill numbers for the IN list. SqlInParams is given
            // parms, and that same list is passed with the query, while the company ID is quoted
            // inline.
            sql += "Where a.CompanyID='" + SqlText(arParameter[0]) + "' And a.BillNo In (" + SqlInParams(arParameter[1], "BillNo", parms) + ")";
            DataTable subTable = DataAccess.ExecDataTableQuery(connString, sql, parms.ToArray());

            StringBuilder strSql = new StringBuilder();

            // Each bill found yields one SELECT block joined by UNION ALL, giving one row per
            // stocked location for each bill. Bill numbers that matched nothing add no block.
            foreach (DataRow subrow in subTable.Rows)
            {
                if (strSql.Length > 0)
                {
                    strSql.Append(" Union All ");
                }
                // The inner union lists usable locations of kind '2': those with no parent, and
                // child locations that take their sub-area and passageway from the parent row.
                // Quantity is summed per location over the materials chosen by fragment {3}. The
                // final WHERE keeps only positive totals, and ParentStorerCode falls back to the
                // location's own code when there is no parent code. {2} stamps the bill number on
                // every row.
                string psql = @"
SELECT a.*, b.StorerQty,C.StorerCode,C.StorerName,D.SubAreaCode,D.SubAreaName,E.PasswayCode,E.PasswayName,
CASE WHEN ISNULL(F.StorerCode,'') > '' THEN F.StorerCode ELSE C.StorerCode END ParentStorerCode
FROM   (--1,普通储位
        SELECT 0 AS IsSelect, '{2}' AS BillNo, SubAreaID,
               PassagewayID AS PasswayID, StorerID, Cast('' AS VARCHAR(20)) AS PersonnelID,
               Cast('' AS VARCHAR(50)) AS PersonnelCode, Cast('' AS VARCHAR(50)) AS PersonnelName,ParentStorerID
        FROM   Wms_Bas_Storer
        WHERE  CompanyID = '{0}'
        AND    StockID = '{1}'
        AND    StorerKind = '2'
        AND    AllowUsed = 1
        AND    isnull(ParentStorerID, '') = ''
        UNION ALL
        --2,移动储位
        SELECT 0 AS IsSelect, '{2}' AS BillNo, b.SubAreaID,
               b.PassagewayID AS PasswayID, a.StorerID, Cast('' AS VARCHAR(20)) AS PersonnelID,
               Cast('' AS VARCHAR(50)) AS PersonnelCode, Cast('' AS VARCHAR(50)) AS PersonnelName,a.ParentStorerID
        FROM   Wms_Bas_Storer a
               INNER JOIN Wms_Bas_Storer b
                 ON a.CompanyID = b.CompanyID
                 AND a.StockID = b.StockID
                 AND a.ParentStorerID = b.StorerID
        WHERE  a.CompanyID = '{0}'
        AND    a.StockID = '{1}'
        AND    a.StorerKind = '2'
        AND    a.AllowUsed = 1
        AND    isnull(a.ParentStorerID, '') > '') a
       LEFT JOIN (SELECT   CompanyID, StockID, StorerID, sum(StorerQty) StorerQty
                  FROM     Wms_Inv_MaterialStorer
                  WHERE    CompanyID = '{0}'
                  AND      StockID = '{1}'
                  AND      MaterialID IN( 
                  SELECT DISTINCT MaterialID FROM vwSD_MaterialView WHERE CompanyID = '{0}' {3}
                  )
                  GROUP BY CompanyID, StockID, StorerID) b
         ON a.StorerID = b.StorerID
		 LEFT JOIN dbo.Wms_Bas_Storer C ON C.CompanyID = b.CompanyID AND C.StockID = b.StockID AND C.StorerID = b.StorerID
		 LEFT JOIN dbo.Wms_Bas_SubArea D ON D.CompanyID = b.CompanyID AND D.StockID = C.StockID AND D.SubAreaID = A.SubAreaID
		 LEFT JOIN dbo.Wms_Bas_Passway E ON E.CompanyID = b.CompanyID AND E.StockID = B.StockID AND E.PasswayID = A.PasswayID
		 LEFT JOIN dbo.Wms_Bas_Storer F ON F.CompanyID = b.CompanyID AND F.StockID = b.StockID AND F.StorerID = A.ParentStorerID
      WHERE ISNULL(b.StorerQty,0) > 0
";
                // Company, stock ID (arParameter[2]) and the bill number are quoted;
                // arParameter[3] is inserted as the material filter text exactly as given.
                strSql.Append(string.Format(psql, SqlText(arParameter[0]), SqlText(arParameter[2]), SqlText(subrow["BillNo"].ToString().Trim()), arParameter[3]));
            }
            
            // All the blocks run as one statement, so the returned DataSet holds a single table
            // covering every bill.
            return DataAccess.ExecDataSetQuery(connString, strSql.ToString());
        }

        public DataSet GetPickDetailNoBillNo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet retDS = null;

            try
            {
                // Layout: [0] company, [1] stock, [2] passageway, [3] sub-area, [4] and [5] the
                // minimum and maximum location codes, [6] a location type sent as Int16. The array
                // must have at least seven entries.
                IDbDataParameter[] paramArray = new IDbDataParameter[]
                            {
                                DataAccess.CreateInParam("@CompanyID", DbType.String, 50, arParameter[0]),
                                DataAccess.CreateInParam("@StockID", DbType.String, 50, arParameter[1]),
                                DataAccess.CreateInParam("@PasswayID", DbType.String, 50, arParameter[2]),
                                DataAccess.CreateInParam("@SubAreaID", DbType.String, 50, arParameter[3]),
                                DataAccess.CreateInParam("@MinStorerCode", DbType.String, 50, arParameter[4]),
                                DataAccess.CreateInParam("@MaxStorerCode", DbType.String, 50, arParameter[5]),
                                DataAccess.CreateInParam("@StorerType", DbType.Int16, 10, arParameter[6])
                            };

                // Calls the named stored procedure with the connection string and returns its
                // DataSet unchanged.
                retDS = DataAccess.RunProc(connString, paramArray, "spWMS_GetSearchStorerCheck");
            }
            catch (System.Exception ex)
            {
                // Any failure, including a missing array element, comes back as a one-message
                // DataSet rather than an exception.
                return AlraTiaPublic.ReturnDataSetOneMsg(ex.Message);
            }

            return retDS;
        }

        /// <summary>
        /// 检验单检查是否有满足拣货单行所有储位
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        public DataSet ExecPostCheckTaskStoreIsExist(string connString,  string[] arParameter, DataSet dsParameter)
        {
            DataSet retDS = new DataSet();
            try
            {

                // One connection object serves both the temp-table setup and the procedure call. A
                // local #temp table exists only in the session that created it, so the procedure
                // can see #TMPStorer only through this same connection.
                IDbConnection conn = DataAccess.GetConn(connString);
                // Returns null, not a message DataSet, when IsNull rejects the input.
                if (IsNull(dsParameter))
                    return null;

                StringBuilder strSqlValue = new StringBuilder();

                // Rows of the first table become insert statements for #TMPStorer. The CREATE
                // TABLE statement is placed at index 0 so it runs before them, giving the table a
                // single StorerID VARCHAR(20) column.
                List<string> valueList = AlraTia_Base.GetAllRowSaveSql("#TMPStorer", dsParameter.Tables[0]);
                valueList.Insert(0, "CREATE TABLE #TMPStorer(StorerID VARCHAR(20))");
                DataAccess.ExecuteNonQuery(conn, valueList, false);

                IDbDataParameter[] paramArray = new IDbDataParameter[]
                            {
                                DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0]),
                                DataAccess.CreateInParam("@StockID", DbType.String, 20, arParameter[1])
                            };

                // The procedure runs on the connection that holds #TMPStorer; company and stock
                // are passed as parameters.
                retDS = DataAccess.RunProc(conn, paramArray, "spWMS_CheckTaskStoreIsExist", true);
            }
            catch (Exception ex)
            {
                // Failures, including a missing array entry, return a one-message DataSet instead
                // of throwing.
                return AlraTiaPublic.ReturnDataSetOneMsg(ex.Message);
            }
            return retDS;
        }

        #endregion

        #region GetBillNo 方法

        /// <summary>
        /// 根据仓库ID获取新单号
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        private string GetBillNo(string connString,
                string sysLang, string optionType, string[] arParameter)
        {
            string retValue = string.Empty;
            string strSql = String.Empty;
            string maxBillNo = String.Empty;

            if (optionType.Trim() == "GetBillNo")
            {
                // The prefix is arParameter[1] followed by arParameter[2]; arParameter[0] is the
                // company ID.
                string headStr = arParameter[1] + arParameter[2];

                string[] arParam = new string[] { SqlText(headStr), SqlText(arParameter[0]), SqlText(headStr) };

                // Finds the largest existing bill number that starts with the prefix; when there
                // is none, ISNULL supplies the prefix followed by "000".
                strSql = @"Select Isnull(Max(BillNo),'{0}000') From Wms_PickTaskMaster Where CompanyID = '{1}' And BillNo Like '{2}%'";

                maxBillNo = DataAccess.ExecuteScalar<string>(connString, string.Format(strSql, arParam));

                int it = 0;
                // Only the last three characters are parsed as the counter; if parsing fails, the
                // counter stays 0.
                Int32.TryParse(maxBillNo.Substring(maxBillNo.Length - 3, 3), out it);

                // The new number is prefix + the BoCiBillNo config value + (counter + 1) padded to
                // three digits. Example: prefix "AB", config "X" and no existing bills give
                // "AB000", counter 0, result "ABX001"; a maximum ending in 041 gives "ABX042".
                // When the counter is 999, the suffix prints as 1000.
                maxBillNo = headStr + DataAccess.ExecuteScalar<string>(connString, "SELECT TOP 1 ISNULL(CValue,'') FROM dbo.SDI_Config WHERE SysTpye='BillNo' AND CKey='BoCiBillNo'") + (it + 1).ToString("000");
                retValue = maxBillNo;
            }
            return retValue;
        }

        #endregion

        #region PostBillData 方法

        /// <summary>
        /// 在事务中执行传入的SQL语句
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        private string PostBillData(string connString,
                string sysLang, string optionType, string[] arParameter)
        {
            string retValue = "0";
            // The connection and transaction are opened before the try, so a failure there goes to
            // the caller instead of becoming a returned message.
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction trans = DataAccess.OpenTrans(conn);

            try
            {
                if (optionType.Trim() == "PostBillData")
                {
                    // Each element of arParameter runs as one statement inside the transaction, in
                    // array order. They commit together, or the catch rolls all of them back.
                    DataAccess.TranExecuteNonQuery(trans, arParameter.ToList());
                    trans.Commit();
                }
            }
            catch (System.Exception ex)
            {
                trans.Rollback();
                // Success is signalled only by "0"; any failure returns the exception text
                // instead.
                retValue = ex.Message;
            }
            finally
            {
                // The connection is closed on both the success and the failure path.
                DataAccess.Close(conn);
            }
            return retValue;
        }

        #endregion
    }
}
