/*
 * Serves the screens that generate picking tasks for stock checks, through string-keyed dispatch
 * from the base class's two ExecEspecialOperate entry points. Read operations build T-SQL with
 * string.Format and return DataSets: eligible check bills per sub-stock, storage locations with
 * their stock totals, and locations filtered by passage, sub-area and code range. GetBillNo
 * proposes the next task number from the highest existing one in Wms_PickTaskMaster. PostBillData
 * runs caller-built SQL statements in one transaction. All methods are stateless and share only
 * the connection string passed on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DBACCESS;

namespace AlraTia
{
    /// <summary>
    /// 传递字符串,返回DataSet
    /// 描述:案例:2.移动作业----盘点作业-----拣货任务生成
    /// 时间:20140318    
    /// </summary>
    public class AlraTia_ProjectCheck2 : Lgc_Bill_SubBase
    {
        public AlraTia_ProjectCheck2()
        {
        }

        /// <summary>
        /// Routes the string-returning operations by trimmed optionType; an unrecognised option
        /// returns an empty string and runs no SQL.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            if (optionType.Trim() == "GetBillNo")
            {
                return GetBillNo(connString, sysLang, optionType, arParameter);
            }

            if (optionType.Trim() == "PostBillData")
            {
                return PostBillData(connString, sysLang, optionType, arParameter);
            }

            return string.Empty;
        }

        /// <summary>
        /// Passes DataSet-parameter requests straight to the base class.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            return base.ExecEspecialOperate(connString, sysLang, optionType, dsParameter);
        }

        /// <summary>
        /// Routes the DataSet-returning operations by trimmed optionType; an unknown option returns
        /// null, so callers must check. "GetCheckBillDetail" is served by GetPersonPickDetail.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            if (optionType.Trim() == "GetCheck_BillTable")
            {
                return GetCheck_BillTable(connString, sysLang, optionType, arParameter);
            }

            if (optionType.Trim() == "GetPersonTaskInfo")
            {
                return GetPersonTaskInfo(connString, sysLang, optionType, arParameter);
            }

            if (optionType.Trim() == "GetCheckBillDetail")
            {
                return GetPersonPickDetail(connString, sysLang, optionType, arParameter);
            }

            if (optionType.Trim() == "GetPickDetailNoBillNo")
            {
                return GetPickDetailNoBillNo(connString, sysLang, optionType, arParameter);
            }

            return null;
        }

        /// <summary>
        /// Any DataSet-parameter request returns a new DataSet with no tables and runs no query.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            DataSet ds = new DataSet();
            return ds;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal, e.g.
            // O'Brien becomes O''Brien. Null stays null, which string.Format writes as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        #region 【1】【负责人】盘点作业----拣货任务生成------盘点单明细数据

        /// <summary>
        /// 描述:移动作业----盘点作业-----拣货任务生成--------盘点单明细数据
        /// 功能描述:存储根据库存所关联的盘点单数据
        /// 时间:20140318 
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetCheck_BillTable(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Stays empty with no tables if optionType is not "GetCheck_BillTable".
            DataSet ds = new DataSet();
            string sqlCommand = string.Empty;
            string sqlCommand2 = string.Empty;
            if (optionType.Trim() == "GetCheck_BillTable")
            {
                // The script numbers each sub-stock of StockID {1} in #TMPSTOCK, then loops
                // @SEQCOUNT from 1 to @SEQ. On each pass it stores the newest (by BillDate)
                // audited check bill for that sub-stock that no pick task has used yet. It then
                // lists every sub-stock with its stock code, left joined to its bill, so
                // sub-stocks without a bill come back with null bill columns. If the stock has no
                // sub-stocks, the result is a single value 1 instead.
                sqlCommand = @"
SELECT SDStockID, StockID,ROW_NUMBER() OVER(ORDER BY SDStockID) SEQ INTO #TMPSTOCK 
FROM vwWMS_StockDetail WHERE StockID = '{1}'
DECLARE @SDStockID VARCHAR(20)
DECLARE @SEQCOUNT INT
DECLARE @SEQ INT 
SET @SEQCOUNT = 1
SELECT @SEQ = COUNT(*) FROM #TMPSTOCK

IF(@SEQ = 0)
BEGIN
SELECT 1
END
ELSE
BEGIN
CREATE TABLE #STOCKDETAIL(IsSelect INT,BillNo VARCHAR(40),BillTypeID VARCHAR(10),ManualBillNo VARCHAR(40),StockID VARCHAR(40), BillDate DATETIME, CheckDate DATETIME,
IsNeedSecendCheck BIT,CheckMaterialPropertyEN NVARCHAR(MAX))

WHILE(@SEQ + 1 > @SEQCOUNT)
BEGIN

SELECT @SDStockID = SDStockID FROM #TMPSTOCK WHERE StockID = '{1}' AND SEQ = @SEQCOUNT

INSERT INTO #STOCKDETAIL
SELECT TOP 1 1 AS IsSelect, A.BillNo, A.BillTypeID, A.ManualBillNo, A.StockID, A.BillDate, A.CheckDate,A.IsNeedSecendCheck, B.CheckMaterialPropertyEN
FROM   SD_Inv_CheckMaster AS A
       INNER JOIN SD_Inv_CheckProjectMaster AS B
         ON A.CompanyID = B.CompanyID
         AND A.SourceBillNo = B.BillNo
       INNER JOIN vwWMS_StockDetail C ON A.StockID = C.SDStockID
WHERE  A.CompanyID = '{0}'
AND    C.StockID = '{1}' {2}
AND    A.StockID = @SDStockID
AND    A.BillStatus = 4
AND    A.FirstAuditBillStatus IN (0, 3)
AND    A.IsUpdateStock = 0
AND    A.IsStorerCheck = 1
AND    A.BillNo NOT IN (SELECT DISTINCT SourceBillNo
                        FROM   Wms_PickTaskStockCheckSourceBillNo
                        WHERE  CompanyID = '{0}'
                        AND    SourceBillTypeID = 'Inv_Check')
{3}
ORDER BY BillDate DESC

SET @SEQCOUNT = @SEQCOUNT + 1

END

SELECT A.SDStockID,C.StockCode ,B.* FROM #TMPSTOCK A 
INNER JOIN Bas_Stock C ON C.CompanyID = '{0}' AND C.StockID = A.SDStockID
LEFT JOIN #STOCKDETAIL B ON A.SDStockID = B.StockID
WHERE 1 = 1
END

    IF OBJECT_ID('tempdb.dbo.#TMPSTOCK') IS NOT NULL
        DROP TABLE #TMPSTOCK
    IF OBJECT_ID('tempdb.dbo.#STOCKDETAIL') IS NOT NULL
        DROP TABLE #STOCKDETAIL
";

                // arParameter[4] chooses the project's CheckBound filter, which is placed in slot
                // {3}: "0" selects CheckBound 2, and any other value selects 4.
                if (arParameter[4].Trim() == "0")
                {
                    sqlCommand2 = @"And B.CheckBound=2";
                }
                else
                {
                    sqlCommand2 = @"And B.CheckBound=4";
                }

                // Slots: [0] company, [2] stock ID, [3] a raw SQL fragment placed right after the
                // stock condition (it must start with AND or be empty), then the CheckBound
                // clause. arParameter[1] is not used.
                DataTable dtResult = DataAccess.ExecDataTableQuery(connString, string.Format(sqlCommand, SqlText(arParameter[0]), SqlText(arParameter[2]), arParameter[3], sqlCommand2));
                // A DataTable can belong to only one DataSet, and Tables.Add throws if it already
                // has an owner, so it is detached first.
                if (dtResult.DataSet != null)
                {
                    dtResult.DataSet.Tables.Remove(dtResult);
                }
                ds.Tables.Add(dtResult);
            }
            return ds;
        }

        #endregion

        #region 【2】【负责人】盘点作业----拣货任务生成-------人员任务数据

        /// <summary>
        /// 描述:盘点作业----拣货任务生成-------人员任务数据
        /// 功能描述:盘点作业----拣货任务生成-------人员任务数据
        /// 时间:2014-01-04 17:54
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetPersonTaskInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string sqlCommand = string.Empty;
            if (optionType.Trim() == "GetPersonTaskInfo")
            {
                // Returns whatever the shared helper builds from arParameter; null when optionType
                // does not match.
                ds = AlraTiaPublic.GetPersonTaskInfo(connString, sysLang, arParameter);
            }
            return ds;
        }
        #endregion

        #region 【3】【负责人】盘点作业----拣货任务生成-------盘点明细数据

        /// <summary>
        /// 描述:盘点作业----拣货任务生成-------盘点单明细数据
        /// 功能描述:盘点作业----拣货任务生成-------盘点单明细数据
        /// 时间:2014-01-04 16:11
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetPersonPickDetail(string connString, string sysLang, string optionType, string[] arParameter)
        {
            #region 生成明细

            string[] MaterialIDList = arParameter[2].Split(',');

            // Lists storage locations of kind 2 that are in use for company {0} and stock {1}.
            // Top-level locations give their own sub-area and passage. Child locations take them
            // from their parent row (b). The blank personnel columns are placeholders for the
            // caller to fill in. Each location is left joined to its summed quantity from
            // Wms_Inv_MaterialStorer, so a location holding no stock gets a null StorerQty.
            string sqlCommand = @"
SELECT a.*, b.StorerQty
FROM   (--1,存储储位
        SELECT 0 AS IsSelect, SubAreaID,
               PassagewayID AS PasswayID, StorerID, Cast('' AS VARCHAR(20)) AS PersonnelID,
               Cast('' AS VARCHAR(50)) AS PersonnelCode, Cast('' AS VARCHAR(50)) AS PersonnelName
        FROM   Wms_Bas_Storer
        WHERE  CompanyID = '{0}'
        AND    StockID = '{1}'
        AND    StorerKind  = '2'
        AND    AllowUsed = 1
        AND    isnull(ParentStorerID, '') = ''
        UNION ALL
        --2,移动储位
        SELECT 0 AS IsSelect, b.SubAreaID,
               b.PassagewayID AS PasswayID, a.StorerID, Cast('' AS VARCHAR(20)) AS PersonnelID,
               Cast('' AS VARCHAR(50)) AS PersonnelCode, Cast('' AS VARCHAR(50)) AS PersonnelName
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
                  GROUP BY CompanyID, StockID, StorerID) b
         ON a.StorerID = b.StorerID
";

            #endregion
            // Only arParameter[0] (company) and arParameter[1] (stock) go into the query.
            sqlCommand =string.Format(sqlCommand, SqlText(arParameter[0]), SqlText(arParameter[1]));

            return DataAccess.ExecDataSetQuery(connString, sqlCommand);
        }
        #endregion
        #region 【3】移动作业，查找储位数据
        public DataSet GetPickDetailNoBillNo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Argument order: company, stock, passage, sub-area, and the lower and upper
            // location-code bounds.
            string CompanyID = arParameter[0];
            string StockID = arParameter[1];
            string PasswayID = arParameter[2];
            string SubAreaID = arParameter[3];
            string StorerFrom = arParameter[4];
            string StorerTo = arParameter[5];

            // The placeholders here have no quotes around them, so each formatted value goes into
            // the SQL text exactly as SPF returns it. Each optional filter has the form (col = x
            // OR ISNULL(x,'')=''), so a null or empty argument turns that filter off. StorerKind
            // IN ('1','2','3') together with <> 3 leaves kinds 1 and 2. ParentStorerID holds the
            // location's own ID when it has no parent. The outer query adds the direct children of
            // every #TMP row, without the code-range filters, and then looks up the codes.
            // StockCode is filled from vwWMS_Stock.StockName.
            string SqlCommand = @"
SELECT * INTO #TMP
FROM   (--1,普通储位
        SELECT 0 AS IsSelect,SubAreaID,
               PassagewayID AS PasswayID,StockID,StorerID, Cast('' AS VARCHAR(20)) AS PersonnelID,
               Cast('' AS VARCHAR(50)) AS PersonnelCode, Cast('' AS VARCHAR(50)) AS PersonnelName,CASE WHEN ISNULL(ParentStorerID,'') > '' THEN ParentStorerID ELSE StorerID END  AS ParentStorerID
        FROM   Wms_Bas_Storer
        WHERE  CompanyID = {0}
        AND    StockID = {1}
        AND    (PassagewayID = {2} OR ISNULL({2},'')='')
        AND    (SubAreaID = {3} OR ISNULL({3},'')='')
        AND    (StorerCode >= {4} OR ISNULL({4},'')='')
        AND    (StorerCode <= {5} OR ISNULL({5},'')='')
        AND    StorerKind IN ('1', '2', '3')
        AND    AllowUsed = 1
        AND    isnull(ParentStorerID, '') = ''
        AND    StorerKind <> 3
        UNION ALL
        --2,移动储位
        SELECT 0 AS IsSelect, a.SubAreaID,
               a.PassagewayID AS PasswayID,a.StockID,a.StorerID, Cast('' AS VARCHAR(20)) AS PersonnelID,
               Cast('' AS VARCHAR(50)) AS PersonnelCode, Cast('' AS VARCHAR(50)) AS PersonnelName,CASE WHEN ISNULL(A.ParentStorerID,'') > '' THEN A.ParentStorerID ELSE A.StorerID END  AS ParentStorerID
        FROM   Wms_Bas_Storer a
               INNER JOIN Wms_Bas_Storer b
                 ON a.CompanyID = b.CompanyID
                 AND a.StockID = b.StockID
                 AND a.ParentStorerID = b.StorerID
        WHERE  a.CompanyID = {0}
        AND    a.StockID = {1}
        AND    (a.PassagewayID = {2} OR ISNULL({2},'')='')
        AND    (a.SubAreaID = {3} OR ISNULL({3},'')='')
        AND    (a.StorerCode >= {4} OR ISNULL({4},'')='')
        AND    (a.StorerCode <= {5} OR ISNULL({5},'')='')
        AND    a.StorerKind IN ('1', '2', '3')
        AND    a.AllowUsed = 1
        AND    a.StorerKind <> 3
        AND    isnull(a.ParentStorerID, '') > '') a

Select x.*,y.StorerCode,z.SubAreaCode,q.PasswayCode,W.StorerCode ParentStorerCode,T.StockName StockCode  From (
SELECT DISTINCT * FROM #TMP
UNION ALL
SELECT DISTINCT IsSelect, a.SubAreaID, a.PasswayID, b.StockID, b.StorerID, Cast('' AS VARCHAR(20)) AS PersonnelID,
                Cast('' AS VARCHAR(50)) AS PersonnelCode, Cast('' AS VARCHAR(50)) AS PersonnelName, b.ParentStorerID
FROM   #TMP a
       INNER JOIN Wms_Bas_Storer B
         ON a.StockID = b.StockID
         AND a.StorerID = b.ParentStorerID
WHERE  b.CompanyID = {0}
AND    b.AllowUsed = 1 ) X
        Left Join Wms_Bas_Storer Y 
	    On x.StorerID = y.StorerID
		Left Join Wms_Bas_SubArea z
		On x.SubAreaID = z.SubAreaID
		Left Join Wms_Bas_Passway q
		on x.PasswayID = q.PasswayID
        Left Join Wms_Bas_Storer W
        On X.ParentStorerID = W.StorerID
        Left Join vwWMS_Stock T
        On X.StockID = T.StockID
";

            // Each of the six arguments goes through SPF before it fills its placeholder.
            SqlCommand = string.Format(SqlCommand, SPF(CompanyID), SPF(StockID), SPF(PasswayID), SPF(SubAreaID), SPF(StorerFrom), SPF(StorerTo));
            return DataAccess.ExecDataSetQuery(connString, SqlCommand);
        }

        #endregion
        #region 【4】移动作业，自动生成业务单号
        /// <summary>
        /// 描述:移动作业，自动生成业务单号
        /// 时间:2014-02-11
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string GetBillNo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            string maxBillNo = string.Empty;
            string sqlCommand = string.Empty;
            if (optionType.Trim() == "GetBillNo")
            {
                // The prefix is arParameter[1] + arParameter[2], and arParameter[0] is the
                // company. Numbers are the prefix plus a three-digit counter.
                string Title = arParameter[1] + arParameter[2];
                string[] ar = new string[] { SqlText(Title), SqlText(arParameter[0]), SqlText(Title) };
                // MAX over no matching rows gives NULL, so Isnull returns prefix + "000" and the
                // first number ends in 001.
                sqlCommand = "Select Isnull(Max(BillNo),'{0}000') From Wms_PickTaskMaster Where CompanyID = '{1}' And BillNo Like '{2}%'";
                maxBillNo = DataAccess.ExecuteScalar<string>(connString, string.Format(sqlCommand, ar));

                int intBillNo = 0;
                // Reads the last three characters as the counter. For example, with prefix
                // "PK20140318" and current maximum "PK20140318007", the counter is 7 and the
                // result is "PK20140318008". A suffix that is not numeric leaves the counter at 0.
                int.TryParse(maxBillNo.Substring(maxBillNo.Length - 3, 3), out intBillNo);

                // The number is computed here, not stored, so two calls made before a save can
                // return the same value.
                maxBillNo = Title + (intBillNo + 1).ToString("000");
            }
            return maxBillNo;
        }
        #endregion
        #region 【5】移动作业，保存数据
        /// <summary>
        /// 描述:移动作业，保存数据
        /// 功能描述:保存单据
        /// 时间:2014-02-23
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string PostBillData(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // "0" means success; otherwise the exception message is returned.
            string mssInfo = "0";

            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);

            try
            {
                if (optionType.Trim() == "PostBillData")
                {
                    // Every element of arParameter is run as one SQL statement inside the same
                    // transaction, so a single failure undoes all of them.
                    DataAccess.TranExecuteNonQuery(tran, arParameter.ToList());
                    tran.Commit();
                }
            }
            catch (Exception ex)
            {
                // Rolls back the statements that had already run, then reports the error message
                // to the caller instead of throwing.
                tran.Rollback();
                mssInfo = ex.Message;
            }
            finally
            {
                // Runs on both success and failure, so the connection is always closed.
                DataAccess.Close(conn);
            }
            return mssInfo;
        }
        #endregion
    }
}
