/*
 * Builds stored-procedure parameter sets and runs warehouse database work through DataAccess: an
 * automatic outbound confirmation job, transfer-stock helpers and two pick-data lookups. The
 * auto-out job selects recent pick tasks for one company and stock. Then, inside one transaction,
 * it loads each bill's box quantities into a session temp table, calls spWMS_CreateOutBillData per
 * bill, saves box codes and marks the pick detail rows with OutStatus '2'. The transfer helpers
 * that take a DataSet use the same shape: create a temp table, fill it from the DataSet's first
 * table with GetAllRowSaveSql statements, then run a query or procedure on the same transaction so
 * it can see that table. Most string values placed into SQL text go through EscapeSqlText, and
 * failures are usually logged and returned as a one-message DataSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DBACCESS;
using System.Data;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace AlraTia
{
    /// <summary>
    /// 扫描包含方法
    /// </summary>
    public partial class AlraTia_ScanPublic : AlraTia_Base
    {
        #region 公用方法

        /// <summary>
        /// 创建界面确认时的参数集
        /// </summary>
        /// <param name="optionType">确认类型</param>
        /// <param name="dsParameter">传入的数据行</param>
        /// <param name="sysLang">语言</param>
        private IDbDataParameter[] CreateUpdateConfirmParam(string optionType, DataRow dsParameter, string sysLang)
        {
            StringBuilder sbError = new StringBuilder();

            // Stays null when optionType matches none of the branches, so the caller gets null
            // back.
            IDbDataParameter[] paramExec = null;

            // Both sides are upper-cased, so the option name matches without regard to case; each
            // branch fills a fixed-order array that must line up with the procedure's parameters.
            if (optionType.ToUpper() == "WMS_MaterialOutConfirmWCF".ToUpper())
            {
                paramExec = new IDbDataParameter[7];
                paramExec[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter["CompanyID"].ToString());
                paramExec[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 100, dsParameter["BillNo"].ToString());
                paramExec[2] = DataAccess.CreateInParam<string>("@SourceBillNo", DbType.String, 100, dsParameter["SourceBillNo"].ToString());
                paramExec[3] = DataAccess.CreateInParam<string>("@SourceBillTypeID", DbType.String, 100, dsParameter["SourceBillTypeID"].ToString());
                // Outbound confirmation takes the operator from the OutOperator column; the
                // receiving branch below reads InOperator instead.
                paramExec[4] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter["OutOperator"].ToString());
                paramExec[5] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
                // @RetVal is in/out and starts at -1; callers list "@RetVal" in their column-name
                // array and read the returned value to decide between commit and rollback.
                paramExec[6] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);

                return paramExec;
            }
            else if (optionType.ToUpper() == "WMS_MaterialRecConfirmWCF".ToUpper())
            {
                paramExec = new IDbDataParameter[7];
                paramExec[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter["CompanyID"].ToString());
                paramExec[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 100, dsParameter["BillNo"].ToString());
                paramExec[2] = DataAccess.CreateInParam<string>("@SourceBillNo", DbType.String, 100, dsParameter["SourceBillNo"].ToString());
                paramExec[3] = DataAccess.CreateInParam<string>("@SourceBillTypeID", DbType.String, 100, dsParameter["SourceBillTypeID"].ToString());
                paramExec[4] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter["InOperator"].ToString());
                paramExec[5] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
                paramExec[6] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);

                return paramExec;
            }
            else if (optionType.ToUpper() == "WMS_MaterialCrStockConfirmWCF".ToUpper())
            {
                paramExec = new IDbDataParameter[7];
                paramExec[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter["CompanyID"].ToString());
                paramExec[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 100, dsParameter["BillNo"].ToString());
                paramExec[2] = DataAccess.CreateInParam<string>("@SourceBillNo", DbType.String, 100, dsParameter["SourceBillNo"].ToString());
                paramExec[3] = DataAccess.CreateInParam<string>("@SourceBillTypeID", DbType.String, 100, dsParameter["SourceBillTypeID"].ToString());
                paramExec[4] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter["OutOperator"].ToString());
                paramExec[5] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
                paramExec[6] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);

                return paramExec;
            }
            else if (optionType.ToUpper() == "WMS_CreatePLBillWCF".ToUpper())
            {
                // The picking-list variant has nine parameters, adding StockID, CheckDate and
                // ManualBillNo, and gives @FormLang a size of 100 rather than 10.
                paramExec = new IDbDataParameter[9];
                paramExec[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, dsParameter["CompanyID"].ToString());
                paramExec[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 100, dsParameter["BillNo"].ToString());
                paramExec[2] = DataAccess.CreateInParam<string>("@BillTypeID", DbType.String, 100, dsParameter["BillTypeID"].ToString());
                paramExec[3] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, dsParameter["Operator"].ToString());
                paramExec[4] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 100, dsParameter["StockID"].ToString());
                paramExec[5] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 100, sysLang); //langCode
                paramExec[6] = DataAccess.CreateInParam<string>("@CheckDate", DbType.String, 100, dsParameter["CheckDate"].ToString());
                paramExec[7] = DataAccess.CreateInParam<string>("@ManualBillNo", DbType.String, 100, dsParameter["ManualBillNo"].ToString());
                paramExec[8] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);

                return paramExec;
            }
            else
                return paramExec;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">原始值</param>
        private static string EscapeSqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g.
            // O'Neil becomes O''Neil; null stays null, and string.Format then writes it as empty
            // text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 执行出货确认
        /// </summary>
        /// <param name="connString">库连接字符串</param>
        /// <param name="arParameter">参数数组</param>
        public void ExecWMS_AutoOutConfirm(string connString, string[] arParameter)
        {
            bool isRollback = false;
            DataSet dsReturn = new DataSet();
            IDbDataParameter[] paramExec;
            IList<string> ilSql = new List<string>();
            StringBuilder sbSql = new StringBuilder();
            // arParameter[0] is the company and arParameter[1] the stock; both go into the
            // selection query and into every error log entry.
            string CompanyID = arParameter[0].ToString();
            string StockID = arParameter[1].ToString();
            // The batch returns three result sets, because SELECT INTO produces no rows. Tables[0]
            // holds pick-task bills modified in the last ten days with OutStatus = 1, kept only
            // when an outbound transaction master exists, which supplies OutOperator. Tables[1]
            // holds summed BoxType '3' box quantities per source bill, material and size, with
            // WaveBillNo as BillNo and a Sequence numbered by MaterialID across the whole result.
            // Tables[2] holds distinct box codes per source bill.
            string strSelectSql = string.Format(@"SELECT DISTINCT A.CompanyID,''BoxCode,A.BillNo,B.SourceBillNo,B.SourceBillTypeID INTO #tbMaster FROM dbo.Wms_PickTaskMaster A
                                    INNER JOIN dbo.Wms_PickTaskPickDetail B ON B.CompanyID = A.CompanyID AND B.BillNo = A.BillNo 
                                    WHERE A.CompanyID = '{0}' AND A.StockID = '{1}' AND A.ModifyDTM>=(GETDATE()-10) AND A.ModifyDTM <= GETDATE() AND  OutStatus= 1 
                                    
                                    SELECT a.*,b.Operator AS OutOperator INTO #tbMaster1 FROM #tbMaster a
									INNER JOIN Wms_MaterialOutTranMaster b ON b.CompanyID = a.CompanyID AND b.SourceBillNo = a.SourceBillNo AND b.SourceBillTypeID = a.SourceBillTypeID
                                    
									SELECT * FROM #tbMaster1

									Select a.CompanyID, '' BoxCode, b.SourceBillNo,b.SourceBillTypeID,b.WaveBillNo BillNo,Row_number() Over(Order By B.MaterialID) Sequence, b.MaterialID,b.SizeID, Sum(IsNull(b.Qty,0)) Qty 
                                    from Wms_MaterialBoxMaster A 
                                    Inner Join Wms_MaterialBoxDetail B On a.CompanyID = b.CompanyID and a.BoxID = b.BoxID 
                                    Inner Join #tbMaster1 D  ON B.CompanyID = D.CompanyID AND  B.SourceBillNo = D.SourceBillNo  AND b.SourceBillTypeID = D.SourceBillTypeID
                                    Where  b.BoxType = '3' and b.Qty > 0  
                                    Group by a.CompanyID,b.SourceBillNo,b.SourceBillTypeID,b.WaveBillNo,b.MaterialID,b.SizeID  


                                    SELECT DISTINCT a.CompanyID,a.SourceBillNo,a.SourceBillTypeID AS SourceBillType,c.BoxCode FROM dbo.Wms_MaterialBoxDetail a
                                    INNER JOIN #tbMaster1 b ON b.CompanyID = a.CompanyID AND  b.SourceBillNo = a.SourceBillNo  AND b.SourceBillTypeID = a.SourceBillTypeID
                                    INNER JOIN  Wms_MaterialBoxMaster c ON  c.BoxID = a.BoxID AND c.CompanyID = a.CompanyID
                                    WHERE a.BoxType = '3'
                                    ", EscapeSqlText(CompanyID), EscapeSqlText(StockID));

            DataSet dsMaster_BodyBillData = DataAccess.ExecDataSetQuery(connString, strSelectSql);

            // Returns before any connection or transaction is opened when there are no bills to
            // confirm.
            if (!(dsMaster_BodyBillData != null &&
                dsMaster_BodyBillData.Tables.Count > 0 &&
                dsMaster_BodyBillData.Tables[0] != null &&
                dsMaster_BodyBillData.Tables[0].Rows.Count > 0))
                return;

            // Every later statement runs on this one transaction and its connection, so temp
            // tables created here stay visible to the stored procedures.
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);

            // Names the output parameter whose value TranRunProc copies into colObj after each
            // call.
            string[] colName = new string[] { "@RetVal" };
            string[] colObj = null;

            try
            {
                #region 调用出库确认存储过程

                sbSql.Clear();
                
                // The temp table is created once and reused: each bill deletes the previous bill's
                // rows and inserts its own before the procedure runs.
                sbSql.Append(@" Create Table #Wms_MaterialBoxDetail(ID int, MaterialID nvarchar(40), SizeID nvarchar(20), ShipQty Int, RemainQty Int) ");
                ilSql.Add(sbSql.ToString());

                // Runs the CREATE on its own before the loop so the loop's Delete statement always
                // has a table to act on.
                DataAccess.TranExecuteNonQuery(tran, ilSql);

                foreach (DataRow dr in dsMaster_BodyBillData.Tables[0].Rows)
                {
                    // Cleared per bill so the statements of the previous bill are not sent again.
                    ilSql.Clear();

                    paramExec = CreateUpdateConfirmParam("WMS_MaterialOutConfirmWCF", dr, "CN");

                    string SourceBillNo = dr["SourceBillNo"].ToString();
                    string SourceBillTypeID = dr["SourceBillTypeID"].ToString();

                    // DataTable.Select also parses quoted literals, so quotes in bill numbers are
                    // doubled here too; only box rows of the current source bill and type are
                    // kept.
                    DataRow[] drBoxDetail = dsMaster_BodyBillData.Tables[1]
                        .Select(@" SourceBillNo = '" + EscapeSqlText(SourceBillNo) + "' and SourceBillTypeID = '" + EscapeSqlText(SourceBillTypeID) + "'");

                    sbSql.Clear();
                    // Empties the rows left by the previous bill so the procedure sees only this
                    // bill's quantities.
                    sbSql.Append(@" Delete From #Wms_MaterialBoxDetail ");
                    ilSql.Add(sbSql.ToString());

                    foreach (DataRow pdr in drBoxDetail)
                    {
                        sbSql.Clear();
                        sbSql.Append(@" Insert into #Wms_MaterialBoxDetail(ID, MaterialID, SizeID, ShipQty, RemainQty) ");                                             
                        // Sequence becomes ID, Qty becomes ShipQty and RemainQty starts at 0; for
                        // Sequence 3, MaterialID M1, SizeID S and Qty 12 this yields Select
                        // '3','M1','S',12,0. Qty is numeric, so it is written unquoted.
                        sbSql.Append(" Select '" + pdr["Sequence"].ToString() + "','" + pdr["MaterialID"].ToString().Replace("'", "''") + "','" + EscapeSqlText(pdr["SizeID"].ToString()) + "'," + pdr["Qty"].ToString() + ",0");
                        
                        ilSql.Add(sbSql.ToString());
                    }
                    
                    DataAccess.TranExecuteNonQuery(tran, ilSql);

                    // The procedure reads #Wms_MaterialBoxDetail and the parameters on the same
                    // transaction; colObj[0] receives @RetVal.
                    dsReturn = DataAccess.TranRunProc("spWMS_CreateOutBillData", paramExec, tran, colName, ref colObj);

                    // Any return value other than "1" fails the whole run. The transaction is
                    // rolled back, which also undoes bills already processed earlier in this loop,
                    // and one log entry is written.
                    if (colObj[0].ToString() != "1")
                    {
                        // When the procedure returned rows, the first row's ErrorMsg is logged as
                        // the reason.
                        if (dsReturn.Tables.Count > 0 && dsReturn.Tables[0].Rows.Count > 0)
                        {
                            // isRollback tells the catch block that a rollback has already
                            // happened, so an exception raised during this handling does not write
                            // a second log entry.
                            isRollback = true;
                            tran.Rollback();
                            AlraTiaPublic.SaveErrorLog(connString, CompanyID, StockID, "Auto", colObj[0], dsReturn.Tables[0].Rows[0]["ErrorMsg"].ToString());
                            return;
                        }
                        else if (colObj[0].ToString() == "-1")
                        {
                            // For a return value of -1, dsReturn is rebuilt as one unnamed column
                            // holding the localized ckSaveError text, and that cell is what gets
                            // logged.
                            DataTable dtCheck = new DataTable();
                            dtCheck.TableName = "dtCheck";

                            dsReturn.Tables.Clear();
                            if (dsReturn.Tables.Count == 0)
                            {
                                dsReturn.Tables.Add(dtCheck);
                            }
                            dsReturn.Clear();
                            dtCheck.Columns.Clear();
                            dtCheck.Columns.Add();
                            dtCheck.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));

                            isRollback = true;
                            tran.Rollback();
                            AlraTiaPublic.SaveErrorLog(connString, CompanyID, StockID, "Auto", colObj[0], dtCheck.Rows[0][0].ToString());
                            return;
                        }
                        else
                        {
                            isRollback = true;
                            tran.Rollback();
                            AlraTiaPublic.SaveErrorLog(connString, CompanyID, StockID, "Auto", colObj[0], LgcGetRes.GetInfo("ckSaveError"));
                            return;
                        }
                    }

                    // Clears rows only, so the next bill starts with an empty result DataSet.
                    dsReturn.Clear();
                }

                // The third result set holds the box codes per source bill; its SourceBillType
                // alias matches the column name of the temp table below.
                if (dsMaster_BodyBillData.Tables.Count >= 3) //保存箱档
                {
                    DataTable dtMSQty = dsMaster_BodyBillData.Tables[2];

                    // The statements are built here but only run after the temp table exists.
                    IList<string> lsSQL = AlraTia_Base.GetAllRowSaveSql("#Wms_OutBoxMaster", dtMSQty);

                    // WHERE 1 = 2 copies the column layout of Wms_OutBoxMaster into an empty
                    // session temp table.
                    DataAccess.TranExecuteNonQuery(tran, @"SELECT CompanyID, SourceBillNo, SourceBillType, BoxCode, NewSourceBillNo, NewSourceBillType, OutBillNo, OutBillType INTO #Wms_OutBoxMaster FROM Wms_OutBoxMaster WHERE 1 = 2");

                    DataAccess.TranExecuteNonQuery(tran, lsSQL);

                    IDbDataParameter[] paramBox = new IDbDataParameter[1];
                    paramBox[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, "");
                    
                    // Runs inside the same transaction, so the procedure can read
                    // #Wms_OutBoxMaster and its work commits or rolls back with the bill
                    // confirmations.
                    DataAccess.TranRunProc("spWMS_UpdateOutBoxMaster", paramBox, tran);
                }

                #endregion

                #region 更新明细表出库状态
                StringBuilder sbExec = new StringBuilder();

                // For each confirmed bill, matching rows in both the out-detail and pick-detail
                // tables are set to OutStatus '2' inside the same transaction.
                foreach(DataRow dr in dsMaster_BodyBillData.Tables[0].Rows)
                {
                    sbExec.Clear();
                    sbExec.Append(@" Update Wms_PickTaskOutDetail Set OutStatus  = '2' ");
                    sbExec.Append(@" Where CompanyID = '" + EscapeSqlText(dr["CompanyID"].ToString()) + "' and BillNo = '" + EscapeSqlText(dr["BillNo"].ToString()) + "'  ");
                    sbExec.Append(@" and SourceBillNo = '" + EscapeSqlText(dr["SourceBillNo"].ToString()) + "' and SourceBillTypeID = '" + EscapeSqlText(dr["SourceBillTypeID"].ToString()) + "' ");

                    sbExec.Append(@" Update Wms_PickTaskPickDetail Set OutStatus  = '2' ");
                    sbExec.Append(@" Where CompanyID = '" + EscapeSqlText(dr["CompanyID"].ToString()) + "' and BillNo = '" + EscapeSqlText(dr["BillNo"].ToString()) + "'  ");
                    sbExec.Append(@" and SourceBillNo = '" + EscapeSqlText(dr["SourceBillNo"].ToString()) + "' and SourceBillTypeID = '" + EscapeSqlText(dr["SourceBillTypeID"].ToString()) + "' ");

                    ilSql.Add(sbExec.ToString());
                }


                DataAccess.TranExecuteNonQuery(tran, ilSql);

                #endregion 更新明细表出库状态

                // Reached only when every bill returned "1" and every statement succeeded.
                tran.Commit();
            }
            catch (Exception ex)
            {
                // When a rollback already happened on a failed return value, the exception is
                // dropped without a log entry.
                if (isRollback)
                {
                    tran.Rollback();
                    return;
                }

                // The rollback comes first, so the log insert on a separate connection is not
                // undone with the failed work.
                tran.Rollback();

                // 记录错误日志  
                string sqlLog = string.Format(@"INSERT dbo.Wms_Log( CompanyID ,StockID ,LogFlag ,ErrorCode ,ErrorMsg ,ModifyDTM)
                                              VALUES  ( '{0}' ,  '{1}' , 'Auto' ,  null ,'{2}' ,GETDATE() )",
                                              EscapeSqlText(CompanyID), EscapeSqlText(StockID), EscapeSqlText(ex.Message));
                // Writes ex.Message with a null ErrorCode and the 'Auto' flag; the message is
                // escaped because it is placed inside a quoted literal.
                DataAccess.ExecuteNonQuery(connString, sqlLog);
            }
            finally
            {
                // Runs on every exit, including the early returns inside the loop, so the
                // connection and its temp tables are released.
                DataAccess.Close(conn);
            }
        }

        #region 调仓单
        /// <summary>
        /// WMS物料调仓界面检测盒条码是否正常
        /// </summary>
        /// <param name="connString">库连接字符串</param>
        /// <param name="arParameter">参数数组</param>
        /// <param name="dataSet">传入的数据集</param>
        public static DataSet MaterialTransferStock_CheckStorerInv(string connString, string[] arParameter, DataSet dataSet)
        {
            // Returns either a single ErrorMsg row or the MaterialID, SizeID and Qty rows; on an
            // exception it returns a one-message DataSet.
            DataSet dsGet = null;
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);

            try
            {
                List<string> SqlList = new List<string>();
                string sqlStr = "CREATE TABLE #TMPBoxCode(BoxCode VARCHAR(40))";
                // The incoming DataSet's first table must supply box codes; its rows are turned
                // into statements for #TMPBoxCode and run after the CREATE.
                SqlList = GetAllRowSaveSql("#TMPBoxCode", dataSet.Tables[0]);
                DataAccess.TranExecuteNonQuery(tran, sqlStr);
                DataAccess.TranExecuteNonQuery(tran, SqlList);
                // Sums BoxType '0' box quantities per storer, material and size within the company
                // and stock, then compares each sum with StorerQty, treating a missing stock row
                // as 0. If any sum is larger, for example Qty 5 against StorerQty 3, one row comes
                // back whose ErrorMsg lists every shortage through FOR XML PATH(''); otherwise the
                // summed quantities come back.
                sqlStr = @"
SELECT B.CompanyID,B.StockID,C.StorerID,C.MaterialID,C.SizeID,CAST(SUM(C.Qty) AS INT) Qty INTO #TMPResult FROM #TMPBoxCode A
INNER JOIN dbo.Wms_MaterialBoxMaster B ON A.BoxCode = B.BoxCode
INNER JOIN dbo.Wms_MaterialBoxDetail C ON C.CompanyID = B.CompanyID AND C.BoxID = B.BoxID
WHERE B.CompanyID = '{0}' AND B.StockID = '{1}' AND C.Qty > 0 AND C.BoxType = '0'
GROUP BY B.CompanyID,B.StockID,C.StorerID,C.MaterialID,C.SizeID

SELECT A.MaterialID,A.SizeID,A.Qty,ISNULL(B.StorerQty,0) StorerQty INTO #TMPResultDel FROM #TMPResult A
LEFT JOIN dbo.Wms_Inv_MaterialStorer B ON B.CompanyID = A.CompanyID AND B.StockID = A.StockID AND B.StorerID = A.StorerID AND B.MaterialID = A.MaterialID AND B.SizeID = A.SizeID
WHERE A.Qty > ISNULL(B.StorerQty,0)

IF EXISTS(
SELECT TOP 1 1 FROM #TMPResultDel)
BEGIN
SELECT(SELECT DISTINCT '条码[' + CAST(B.BarCode AS VARCHAR(40)) + ']扣减数量为[' + CAST(A.Qty AS VARCHAR(10)) + ']库存数量为[' + CAST(A.StorerQty AS VARCHAR(10))  + '],' FROM #TMPResultDel A
INNER JOIN dbo.SD_Mat_MaterialSize B ON B.MaterialID = A.MaterialID AND B.SizeID = A.SizeID
FOR XML PATH ('') ) AS ErrorMsg
END
ELSE
BEGIN 
SELECT MaterialID,SizeID,Qty FROM #TMPResult
END
";
                dsGet = DataAccess.TranExecDataSetQuery(tran, string.Format(sqlStr, EscapeSqlText(arParameter[0]), EscapeSqlText(arParameter[1])));
                // Committed even though only temp tables were written; they disappear when the
                // connection closes.
                tran.Commit();
                return dsGet;
            }
            catch (Exception EX)
            {
                // The error is logged before the rollback, and the caller receives the exception
                // text as a DataSet.
                AlraTiaPublic.SaveErrorLog(connString, arParameter[0], arParameter[1], "CheckStorerInv", "CheckStorerInv", EX);
                tran.Rollback();
                return AlraTiaPublic.ReturnDataSetOneMsg(EX.Message);
            }
            finally
            {
                DataAccess.Close(conn);
            }
        }

        /// <summary>
        /// 创建移仓申请单
        /// </summary>
        /// <param name="connString">库连接字符串</param>
        /// <param name="arParameter">参数数组</param>
        /// <param name="dataSet">传入的数据集</param>
        private static DataSet MaterialTransferStock_CreateMoveReqBill(string connString, string[] arParameter, DataSet dataSet)
        {
            DataSet dsGet = null;
            List<string> SqlList = new List<string>();
            // Receives the first table of the incoming DataSet as material, size and quantity rows
            // for spWMS_CreateMoveReqBill2.
            string sqlTmpTable = "CREATE TABLE #MatSizeQty(MaterialID VARCHAR(20), SizeID VARCHAR(20), Qty INT)";
            SqlList = GetAllRowSaveSql("#MatSizeQty", dataSet.Tables[0]);

            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);
            string[] colNames = new string[] { "@BillNo" };
            string[] colObj = null;

            try
            {
                // Parameter order follows arParameter: company, manual bill number, user, out
                // stock, in stock; arParameter[5] is the starting value of the output @BillNo.
                IDbDataParameter[] paramExec = new IDbDataParameter[]{
                    AlraTia_Base.GetDBParamString("@CompanyID", 10, arParameter[0]),
                    AlraTia_Base.GetDBParamString("@ManualBillNo", 200, arParameter[1]),
                    AlraTia_Base.GetDBParamString("@UserID", 20, arParameter[2]),
                    AlraTia_Base.GetDBParamString("@OutStockID", 40, arParameter[3]),
                    AlraTia_Base.GetDBParamString("@InStockID", 40, arParameter[4]),
                    AlraTia_Base.GetDBParamOutString("@BillNo", arParameter[5])
                };

                DataAccess.TranExecuteNonQuery(tran, sqlTmpTable);
                DataAccess.TranExecuteNonQuery(tran, SqlList);
                dsGet = DataAccess.TranRunProc("spWMS_CreateMoveReqBill2", paramExec, tran, colNames, ref colObj);

                // Rolls back and returns the procedure's own result when isNull(dsGet) reports
                // false or no bill number came back.
                if (!AlraTia_Base.isNull(dsGet) || string.IsNullOrEmpty(colObj[0]))
                {
                    tran.Rollback();
                    return dsGet;
                }

                // On success, appends a one-row BillNo table holding the new bill number to the
                // procedure's result, then commits.
                DataTable dtGet = new DataTable();
                dtGet.Columns.Add("BillNo");
                DataRow drNew = dtGet.NewRow();
                drNew["BillNo"] = colObj[0];
                dtGet.Rows.Add(drNew);

                dsGet.Tables.Add(dtGet);
                tran.Commit();
            }
            catch (Exception EX)
            {
                AlraTiaPublic.SaveErrorLog(connString, arParameter[0], "", "CreateMoveReqBill", "CreateMoveReqBill", EX);
                tran.Rollback();
                return AlraTiaPublic.ReturnDataSetOneMsg(EX.Message);
            }
            finally
            {
                DataAccess.Close(conn);
            }

            return dsGet;
        }


        /// <summary>
        /// 生成分拣任务单
        /// </summary>
        /// <param name="connString">库连接字符串</param>
        /// <param name="arParameter">参数数组</param>
        /// <param name="dsParameter">传入的数据集</param>
        private static DataSet MaterialTransferStock_CreatePickTaskBillNoTransfer(string connString, string[] arParameter, DataSet dsParameter)
        {
            DataSet dsGet = null;
            List<string> SqlList = new List<string>();
            // Box IDs and codes from the first incoming table go into #BoxCode, which
            // spWMS_CreatePickTaskBillNoTransfer reads on the same transaction.
            string sqlTmpTable = "CREATE TABLE #BoxCode(BoxID VARCHAR(20), BoxCode VARCHAR(40))";
            SqlList = GetAllRowSaveSql("#BoxCode", dsParameter.Tables[0]);

            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn); //开启事务

            string[] colNames = new string[] { "@RetVal" };
            string[] colObj = null;

            try
            {
                IDbDataParameter[] paramExec = new IDbDataParameter[7];
                // arParameter supplies company, request bill number, its type, operator, personnel
                // and stock, in that order.
                paramExec[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, arParameter[0]);
                paramExec[1] = DataAccess.CreateInParam<string>("@ReqBillNo", DbType.String, 40, arParameter[1]);
                paramExec[2] = DataAccess.CreateInParam<string>("@ReqBillNoTypeID", DbType.String, 20, arParameter[2]);
                paramExec[3] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 20, arParameter[3]);
                paramExec[4] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 20, arParameter[4]);
                paramExec[5] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 20, arParameter[5]);
                paramExec[6] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);

                DataAccess.TranExecuteNonQuery(tran, sqlTmpTable);
                DataAccess.TranExecuteNonQuery(tran, SqlList);
                dsGet = DataAccess.TranRunProc("spWMS_CreatePickTaskBillNoTransfer", paramExec, tran, colNames, ref colObj); //执行物料调仓单创建分拣任务单业务存储过程

                // Commits only when @RetVal is "1", isNull(dsGet) is false and the first result
                // table has a BillNo column; short-circuiting means Tables[0] is read only after
                // the isNull check.
                if (colObj[0] == "1" && !AlraTia_Base.isNull(dsGet) && dsGet.Tables[0].Columns.Contains("BillNo"))
                {
                    tran.Commit();
                }
                else
                {
                    // The procedure's result is still returned after a rollback, so the caller can
                    // show what it reported.
                    tran.Rollback();
                }
            }
            catch (Exception EX)
            {
                AlraTiaPublic.SaveErrorLog(connString, arParameter[0], arParameter[5], "CreatePickTaskBillNoTransfer", "CreatePickTaskBillNoTransfer", EX);
                tran.Rollback();
                return AlraTiaPublic.ReturnDataSetOneMsg(EX.Message);
            }
            finally
            {
                DataAccess.Close(conn);
            }
            return dsGet;
        }

        /// <summary>
        /// 更新移仓申请单确认
        /// </summary>
        /// <param name="connString">库连接字符串</param>
        /// <param name="arParameter">参数数组</param>
        private static string MaterialTransferStock_UpdateMoveReqBill(string connString, string[] arParameter)
        {
            // Returns "1" on success or the exception message on failure.
            string strError = "1";
            try
            {
                // Marks the move request with BillStatus 4 and WmsStatus 8 and records the
                // checker. It takes the LevelID of the highest-Sequence audit module for
                // 'SD_INV_MoveReq', or empty text when none exists, and inserts one audit-flow row
                // keyed by company and bill number. arParameter supplies company, bill number,
                // checker and user name.
                string sql = @"
          BEGIN
          DECLARE @CompanyID VARCHAR(10)
		  DECLARE @BillNo VARCHAR(40)
		  DECLARE @Checker VARCHAR(20)
		  DECLARE @LevelID VARCHAR(20)
		  DECLARE @UserName VARCHAR(40)
		  SELECT @CompanyID = '{0}',@BillNo = '{1}',@Checker = '{2}',@UserName = '{3}'

            UPDATE SD_Inv_MoveReqMaster
            SET    BillStatus = 4, WmsStatus = 8, CheckDate = GetDate(), Checker = @Checker, ModifyDTM = GetDate()
            WHERE  CompanyID = @CompanyID
            AND    BillNo = @BillNo

            SELECT      TOP 1
                        @LevelID = LevelID
            FROM        Sys_AF_AuditModule
            WHERE       CompanyID = @CompanyID
            AND         ModuleCode = 'SD_INV_MoveReq'
            ORDER BY    Sequence DESC

            IF Isnull(@LevelID, '') = ''
              SET @LevelID = ''

            INSERT INTO Sys_AF_AuditFlow(CompanyID, BillKey1, BillKey2, BillKey3, BillKey4, BillKey5, ModuleCode, LevelID,
                          Sequence, AuditResult, AuditTime, AuditPostil, AuditUserID, AuditUserName, AuditType, TurnAuditFlag,
                          SendUserID, SendUserName, ModifyDTM)
            VALUES      (@CompanyID, @CompanyID, @BillNo, '', '', '', 'SD_INV_MoveReq', @LevelID, '00001', '1',
                         CONVERT(VARCHAR(19), GetDate(), 21), '', '', @UserName, '1', '0', @Checker, @UserName, CONVERT(VARCHAR(19), GetDate(), 21))
          END
";

                // Runs as one batch through ExecuteNonQuery without a DataAccess transaction.
                DataAccess.ExecuteNonQuery(connString, string.Format(sql, EscapeSqlText(arParameter[0]), EscapeSqlText(arParameter[1]), EscapeSqlText(arParameter[2]), EscapeSqlText(arParameter[3])));
            }
            catch (Exception EX)
            {
                AlraTiaPublic.SaveErrorLog(connString, arParameter[0], arParameter[1], "UpdateMoveReqBill", "UpdateMoveReqBill", EX);
                strError = EX.Message;
            }

            return strError;
        }

        /// <summary>
        /// 获取盒条码明细是否移仓
        /// </summary>
        /// <param name="connString">库连接字符串</param>
        /// <param name="arParameter">参数数组</param>
        private static DataSet MaterialTransferStock_GetBoxDetialIsTransfer(string connString, string[] arParameter)
        {
            DataSet dsGet = new DataSet();
            IDbConnection conn = DataAccess.GetConn(connString);

            try
            {
                IDbDataParameter[] paramExec = new IDbDataParameter[3];

                paramExec[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, arParameter[0]);
                paramExec[1] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 20, arParameter[1]);
                paramExec[2] = DataAccess.CreateInParam<string>("@BoxCode", DbType.String, 40, arParameter[2]);
                // Exceptions are turned into a one-message DataSet here without writing an error
                // log.
                dsGet = DataAccess.RunProc(conn, paramExec, "spWMS_GetBoxDetialIsTransfer", true);
            }
            catch (Exception EX)
            {
                return AlraTiaPublic.ReturnDataSetOneMsg(EX.Message);
            }

            return dsGet;
        }
        #endregion
        #region 简易拣货
        /// <summary>
        /// 扫描客户查询拣货数据
        /// </summary>
        /// <param name="connString">库连接字符串</param>
        /// <param name="arParameter">参数数组</param>
        private static DataSet FrmWMS_SearchPickDetail_SearchPickDetail(string connString, string[] arParameter)
        {
            DataSet dsGet = new DataSet();
            StringBuilder buff = new StringBuilder();


            // arParameter supplies company, bill number and an optional storer code; an empty code
            // becomes NULL and lifts the storer filter. RESULT sums the planned pick quantity per
            // storer, material and size, and RESULT2 sums the picked quantity logged under the
            // same bill as WaveBillNo. The left join shows unpicked lines with ActualQty 0, and a
            // parent code is shown in brackets, e.g. S01(P1).
            buff.AppendFormat(@"DECLARE @CompanyID VARCHAR(10)
DECLARE @BillNo VARCHAR(40)
DECLARE @StorerCode VARCHAR(40)
SET @CompanyID = '{0}'
SET @BillNo = '{1}'
SET @StorerCode = '{2}'

IF ISNULL(@StorerCode,'') = '' 
SET @StorerCode = NULL

;WITH [RESULT] 
AS(
SELECT A.ExpStorerID,A.ExpStorerCode,A.MaterialID,A.MaterialCode,A.MaterialShortName,A.SizeID,A.ParentStorerCode,SUM(A.Qty) PickQty
FROM dbo.Wms_PickTaskPickDetail A
WHERE A.CompanyID = @CompanyID AND A.BillNo = @BillNo AND (@StorerCode IS NULL OR A.ExpStorerCode = @StorerCode)
GROUP BY A.ExpStorerID,A.ExpStorerCode,A.MaterialID,A.MaterialCode,A.MaterialShortName,A.SizeID,A.ParentStorerCode
),RESULT2 AS(
SELECT A.PickStorerID,A.MaterialID,A.SizeID,SUM(A.PickQty) Qty FROM dbo.Wms_PickDetailLog A
WHERE A.CompanyID = @CompanyID AND A.WaveBillNo = @BillNo 
GROUP BY A.PickStorerID,A.MaterialID,A.SizeID
)

SELECT A.ExpStorerID,CASE WHEN ISNULL(A.ParentStorerCode,'') > '' THEN A.ExpStorerCode + '(' + A.ParentStorerCode + ')' ELSE A.ExpStorerCode END StorerCode,A.MaterialID,A.MaterialCode,
A.MaterialShortName,A.SizeID,SMS.SizeName,SMMS.BarCode,CAST(A.PickQty AS INT) PickQty,CAST(ISNULL(B.Qty,0) AS INT) ActualQty
FROM RESULT A
LEFT JOIN RESULT2 B ON A.ExpStorerID = B.PickStorerID AND B.MaterialID = A.MaterialID AND B.SizeID = A.SizeID
LEFT JOIN dbo.SD_Mat_Size SMS ON SMS.SizeID = A.SizeID
LEFT JOIN dbo.SD_Mat_MaterialSize SMMS ON SMMS.MaterialID = A.MaterialID AND SMMS.SizeID = A.SizeID
WHERE 1 = 1
ORDER BY A.ExpStorerCode,A.MaterialCode "
                , EscapeSqlText(arParameter[0]), EscapeSqlText(arParameter[1]), EscapeSqlText(arParameter[2]));

            IDbConnection conn = DataAccess.GetConn(connString);

            try
            {
                dsGet = DataAccess.ExecDataSetQuery(conn, buff.ToString(), true);
            }
            catch (Exception)
            {
                // Rethrows unchanged, so the caller handles any query failure.
                throw;
            }

            return dsGet;
        }
        #endregion
        #region 删除拣货
        /// <summary>
        /// 获取拣货明细
        /// </summary>
        /// <param name="connString">库连接字符串</param>
        /// <param name="arParameter">参数数组</param>
        private static DataSet WMS_GetMaterialPickData4DeleteByVirtual(string connString, string[] arParameter)
        {
            DataSet dsGet = new DataSet();
            IDbConnection conn = DataAccess.GetConn(connString);

            try
            {
                // Passes company, stock, personnel and bill number from arParameter in that order;
                // exceptions reach the caller unchanged.
                IDbDataParameter[] paramExec = new IDbDataParameter[4];

                paramExec[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, arParameter[0]);
                paramExec[1] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 20, arParameter[1]);
                paramExec[2] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 20, arParameter[2]);
                paramExec[3] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 100, arParameter[3]);
                dsGet = DataAccess.RunProc(conn, paramExec, "spWMS_GetMaterialPickData4DeleteByVirtual", true);
            }
            catch (Exception)
            {
                throw;
            }

            return dsGet;
        }
        #endregion

        #endregion
    }
}
