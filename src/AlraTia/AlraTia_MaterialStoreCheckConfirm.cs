/*
 * Serves the pick-task stock-check confirmation screens of a warehouse system. Dispatch overrides
 * compare an option-type string case-insensitively and route each call to one private handler.
 * That handler reads or writes check, pick-task and transfer tables through stored procedures or
 * composed SQL. Most writing handlers open a DataAccess connection and transaction, commit on
 * success, roll back on failure, and turn exceptions into return values: string handlers give a
 * status code or the exception text, DataSet handlers give the procedure result or a one-message
 * DataSet. Procedures that need staged rows are fed through session temp tables created on the
 * same transaction just before the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using LgcPUB;
using LanguageResource;
using DBACCESS;
using AlraTia;

namespace AlraTia
{
    /// <summary>
    /// Every public entry point overrides a dispatch method, so callers choose behavior only
    /// through the optionType string. An optionType that no branch matches gets an empty DataSet
    /// from the DataSet overloads and "0" from the string overloads.
    /// </summary>
    public class AlraTia_MaterialStoreCheckConfirm : Lgc_Bill_SubBase
    {
        public AlraTia_MaterialStoreCheckConfirm()
            : base()
        { }

        /// <summary>
        /// Handles array-argument queries. Both sides of each comparison are upper-cased, so the
        /// match ignores case. A handler whose procedure throws returns null, and that null is
        /// passed straight back to the caller.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = new DataSet();
            StringBuilder sb = new StringBuilder();

            if (optionType.ToUpper() == "WMS_GetPickTaskCheckData".ToUpper())
            {
                ds = GetPickTaskCheckData(connString, optionType, sysLang, arParameter);
            }

            if (optionType.ToUpper() == "GetCheckExportDetail".ToUpper())
            {
                ds = GetCheckExportDetail(connString, optionType, sysLang, arParameter);
            }

            return ds;
        }

        /// <summary>
        /// Routes the DataSet-argument loop confirmation and difference-result operations. A match
        /// returns the handler's DataSet directly, including the one-message DataSet the handler
        /// builds on failure.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            DataSet ds = new DataSet();
            if (optionType.ToUpper() == "WMS_LoopPickTaskDataConfirm".ToUpper())
            {
                return LoopPickTaskDataConfirm(connString, optionType, sysLang, dsParameter);
            }
            else if (optionType.ToUpper() == "WMS_LoopPickTaskCheckDiffResult".ToUpper())
            {
                return LoopPickTaskCheckDiffResult(connString, optionType, sysLang, dsParameter);
            }

            return ds;
        }

        /// <summary>
        /// Routes DataSet-argument write operations. The checks are separate ifs, but the names
        /// differ, so at most one handler runs. Success codes differ per handler:
        /// PickTaskCheckConfirm returns "1", while PickTaskCheckLocalState and
        /// PickTaskCheckUpdateStock return "0".
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            string retVal = "0";

            if (optionType.ToUpper() == "WMS_PickTaskCheckConfirm1".ToUpper())
            {
                retVal = PickTaskCheckConfirm(connString, optionType, sysLang, dsParameter);
            }

            if (optionType.ToUpper() == "WMS_LoopPickTaskDiff".ToUpper())
            {
                retVal = LoopPickTaskDiff(connString, optionType, sysLang, dsParameter);
            }

            if (optionType.ToUpper() == "WMS_PickTaskCheckLocalState".ToUpper())
            {
                retVal = PickTaskCheckLocalState(connString, optionType, sysLang, dsParameter);
            }

            if (optionType.ToUpper() == "WMS_PickTaskCheckConfirm2".ToUpper())
            {
                retVal = PickTaskCheckUpdateStock(connString, optionType, sysLang, dsParameter);
            }

            return retVal;
        }

        /// <summary>
        /// Routes array-argument checks and small updates, and callers must read each handler's own
        /// result convention. For example, ChecktPickTaskCheckBillState returns "0" when a matching
        /// bill exists and "1" otherwise. CheckSDBillNoStatusIs4 returns "1" unless its procedure
        /// reports -1.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            string retVal = "0";

            if (optionType.ToUpper() == "ChecktPickTaskCheckBillState".ToUpper())
            {
                retVal = ChecktPickTaskCheckBillState(connString, optionType, sysLang, arParameter);
            }

            if (optionType.ToUpper() == "ChecktPickTaskCheckStockUpdate".ToUpper())
            {
                retVal = ChecktPickTaskCheckStockUpdate(connString, optionType, sysLang, arParameter);
            }

            if (optionType.ToUpper() == "WMS_LoopPickTaskCheckProject".ToUpper())
            {
                retVal = CheckLoopPickTaskCheckProject(connString, optionType, sysLang, arParameter);
            }

            if (optionType.ToUpper() == "CheckPickTaskCheckStockIsAudit".ToUpper())
            {
                retVal = CheckPickTaskCheckStockIsAudit(connString, optionType, sysLang, arParameter);
            }

            if (optionType.ToUpper() == "CheckSDBillNoStatusIs4".ToUpper())
            {
                retVal = CheckSDBillNoStatusIs4(connString, optionType, sysLang, arParameter);
            }

            if (optionType.ToUpper() == "ClearCheckDetail".ToUpper())
            {
                retVal = ClearCheckDetail(connString, optionType, sysLang, arParameter);
            }

            if (optionType.ToUpper() == "WMS_UpdateStorerIsFrozen".ToUpper())
            {
                retVal = WMS_UpdateStorerIsFrozen(connString, optionType, sysLang, arParameter);
            }

            if (optionType.ToUpper() == "WMS_LoopPickTaskCheckLocalState".ToUpper())
            {
                retVal = LoopPickTaskCheckLocalState(connString, optionType, sysLang, arParameter);
            }

            if (optionType.ToUpper() == "GetCheckDiffStockID".ToUpper())
            {
                retVal = GetCheckDiffStockID(connString, optionType, sysLang, arParameter);
            }

            return retVal;
        }

        /// <summary>
        /// Overload that takes both an argument array and a DataSet of rows to stage; it serves the
        /// row import and the transfer-request generation.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            DataSet ds = new DataSet();

            if (optionType.ToUpper() == "WMS_InsertExcel".ToUpper())
            {
                ds = InsertExcel(connString, optionType, sysLang, arParameter, dsParameter);
            }

            if (optionType.ToUpper() == "WMS_LoopPickTaskCheckTransReq".ToUpper())
            {
                ds = WMS_LoopPickTaskCheckTransReqWCF(connString, optionType, sysLang, arParameter, dsParameter);
            }

            return ds;
        }

        #region GetPickTaskCheckData
        /// <summary>
        /// Runs spWMS_GetPickTaskCheckData with the seven parameters that CreateParam builds for
        /// this option type. arParameter therefore needs six entries: company, bill, start date,
        /// end date, stock and status. An exception from the procedure call is swallowed and null
        /// is returned, so callers must treat null as failure.
        /// </summary>
        private DataSet GetPickTaskCheckData(string connString, string optionType, string sysLang, string[] arParameter)
        {
            #region 接收参数
            IDbDataParameter[] parameter = CreateParam(optionType, arParameter, sysLang);

            DataSet ds = null;
            try
            {
                ds = DataAccess.RunProc(connString, parameter, "spWMS_GetPickTaskCheckData");
            }
            catch (Exception)
            { }
            #endregion

            return ds;
        }
        #endregion

        #region PickTaskCheckConfirm
        /// <summary>
        /// Confirms one pick-task check. Each row of Tables[1] is a material line staged into the
        /// #Wms_MaterialCheckLog temp table, and row 0 of Tables[0] supplies the header keys for
        /// spWMS_PickTaskCheckDataConfirm. The table is created, filled, used and dropped on the
        /// one transaction's connection, because a # table exists only in the session that created
        /// it. Returns "1" after commit, or the exception message after rollback.
        /// </summary>
        private string PickTaskCheckConfirm(string connString, string optionType, string sysLang, DataSet ds)
        {
            // Four slots that match the keys CreateParam reads for WMS_PickTaskCheckConfirm1:
            // company, bill, source bill and source bill type.
            string[] arParameter = new string[] { "", "", "", "" };
            IDbDataParameter[] parameter = null;
            // The connection is closed in finally, so it is released on success and on failure
            // alike.
            IDbConnection trans_conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(trans_conn);
            string retVal = "0";

            try
            {
                #region 检查保存时更改料号库存是否足够
                string sqlStr = "Create Table #Wms_MaterialCheckLog(CompanyID Varchar(20),WaveBillNo Varchar(20),SourceBillNo Varchar(40),SourceBillTypeID Varchar(40),MaterialID Varchar(20),MaterialCode Varchar(20),MaterialShortName nVarchar(60),SizeID Varchar(20),Qty Numeric(24,6)) ";
                DataAccess.TranExecuteNonQuery(tran, sqlStr);

                // One insert per material line. An empty Tables[1] stages nothing, and the
                // procedure still runs against the empty table.
                for (int index = 0; index < ds.Tables[1].Rows.Count; index++)
                {
                    // Each line's BillNo is written into the WaveBillNo column, so staged lines
                    // are keyed by the bill number carried on the line.
                    sqlStr = "Insert Into #Wms_MaterialCheckLog(CompanyID,WaveBillNo,SourceBillNo,SourceBillTypeID,MaterialID,MaterialCode,MaterialShortName,SizeID,Qty) ";
                    sqlStr += "Values('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}',{8})";
                    // Text values are trimmed and their single quotes doubled, so A'B becomes A''B
                    // inside the literal. Qty goes in unquoted and must format as a numeric
                    // literal. An empty Qty leaves nothing before the closing parenthesis, so the
                    // statement fails and the whole confirmation is rolled back.
                    sqlStr = string.Format(sqlStr
                        , ds.Tables[1].Rows[index]["CompanyID"].ToString().Trim().Replace("'", "''")
                        , ds.Tables[1].Rows[index]["BillNo"].ToString().Trim().Replace("'", "''")
                        , ds.Tables[1].Rows[index]["SourceBillNo"].ToString().Trim().Replace("'", "''")
                        , ds.Tables[1].Rows[index]["SourceBillTypeID"].ToString().Trim().Replace("'", "''")
                        , ds.Tables[1].Rows[index]["MaterialID"].ToString().Trim().Replace("'", "''")
                        , ds.Tables[1].Rows[index]["MaterialCode"].ToString().Trim().Replace("'", "''")
                        , ds.Tables[1].Rows[index]["MaterialShortName"].ToString().Trim().Replace("'", "''")
                        , ds.Tables[1].Rows[index]["SizeID"].ToString().Trim().Replace("'", "''")
                        , ds.Tables[1].Rows[index]["Qty"].ToString().Trim()
                        );
                    DataAccess.TranExecuteNonQuery(tran, sqlStr);
                }

                // Only the first header row is read. An empty Tables[0] throws at Rows[0], which
                // the catch turns into a rollback and the exception text.
                arParameter[0] = ds.Tables[0].Rows[0]["CompanyID"].ToString().Trim();
                arParameter[1] = ds.Tables[0].Rows[0]["BillNo"].ToString().Trim();
                arParameter[2] = ds.Tables[0].Rows[0]["SourceBillNo"].ToString().Trim();
                arParameter[3] = ds.Tables[0].Rows[0]["SourceBillTypeID"].ToString().Trim();
                parameter = CreateParam(optionType, arParameter, sysLang);

                // The procedure runs in the same transaction after every staging insert, so it
                // sees the complete staged list.
                DataAccess.TranRunProc("spWMS_PickTaskCheckDataConfirm", tran, parameter);

                // Dropping the table before commit lets a later call on the same session create
                // #Wms_MaterialCheckLog again without a name clash.
                sqlStr= "Drop Table #Wms_MaterialCheckLog ";
                DataAccess.TranExecuteNonQuery(tran, sqlStr);
                #endregion

                tran.Commit();

                retVal = "1";
            }
            catch (Exception ex)
            {
                tran.Rollback();
                // The error text becomes the return value, so callers can recognise success only
                // by comparing with "1".
                retVal = ex.Message;
            }
            finally
            {
                DataAccess.Close(trans_conn);
            }
     
            return retVal;
        }
        #endregion

        #region LoopPickTaskDiff
        /// <summary>
        /// Runs spWMS_LoopPickTaskDiff for row 0 of Tables[0] and joins the returned MaterialID
        /// values, each passed through SPF. " ," goes after every entry but the last, so rows A, B,
        /// C give SPF(A) ,SPF(B) ,SPF(C). When IsNull(dsresult) is true, the transaction is rolled
        /// back and "1" is returned. An exception gives "-1", and a first table with no rows gives
        /// an empty string.
        /// </summary>
        private string LoopPickTaskDiff(string connString, string optionType, string sysLang, DataSet ds)
        {
            string retstr = "";
            DataTable dtParam = ds.Tables[0];
            using (IDbConnection trans_conn = DataAccess.GetConn(connString))
            {
                IDbTransaction trans = DataAccess.OpenTrans(trans_conn);
                try
                {
                    // GetDBParamString sets size 50 only for values shorter than 50 characters;
                    // longer values are passed with size 0.
                    IDbDataParameter[] parameter = {
                                      GetDBParamString("@CompanyID", 50 , dtParam.Rows[0]["CompanyID"].ToString())
                                     ,GetDBParamString("@StockID", 50 ,dtParam.Rows[0]["StockID"].ToString())
                                     ,GetDBParamString("@BillNo", 50 ,dtParam.Rows[0]["BillNo"].ToString())               
                    };
                    DataSet dsresult = DataAccess.TranRunProc("spWMS_LoopPickTaskDiff", parameter, trans);
                    if (!IsNull(dsresult))
                    {
                        DataTable dt = dsresult.Tables[0];
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // The last row is caught inside the loop so that it gets no trailing
                            // separator.
                            if (i == dt.Rows.Count - 1)
                            {
                                retstr += SPF(dt.Rows[i]["MaterialID"].ToString());
                                break;
                            }
                            retstr += SPF(dt.Rows[i]["MaterialID"].ToString()) + " ,";
                        }
                    }
                    else
                    {
                        trans.Rollback();
                        retstr = "1";
                    }
                }
                catch (Exception)
                {
                    trans.Rollback();
                    retstr = "-1";
                }
                finally
                {
                    DataAccess.Close(trans_conn);
                }
            }
            return retstr;
        }
        #endregion

        #region LoopPickTaskCheckDiffResult
        private DataSet LoopPickTaskCheckDiffResult(string connString, string optionType, string sysLang, DataSet ds)
        {
            DataSet ds_return = new DataSet();
            DataTable dt = ds.Tables[0];
            using (IDbConnection trans_conn = DataAccess.GetConn(connString))
            {
                IDbTransaction trans = DataAccess.OpenTrans(trans_conn);
                try
                {
                    // arrRetVal[0] is later read as the value of the output parameter named here.
                    string[] arrOutParm = new string[] { "@RetVal" };
                    IDbDataParameter[] parameter = {
                                                       DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, dt.Rows[0]["CompanyID"].ToString())
                                                      ,DataAccess.CreateInParam<string>("@StockID", DbType.String, 40, dt.Rows[0]["StockID"].ToString())
                                                      ,DataAccess.CreateInParam<string>("@DiffStockID", DbType.String, 40, dt.Rows[0]["DiffStockID"].ToString())
                                                                   ,DataAccess.CreateInParam<string>("@BillNo", DbType.String, 40, dt.Rows[0]["BillNo"].ToString())               
                                                                   ,DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int16, 1, -1)
                                                   };
                    string[] arrRetVal = null;
                    ds_return = DataAccess.TranRunProc("spWMS_LoopPickTaskCheckDiffResult", parameter, trans, arrOutParm, ref arrRetVal);

                    if (arrRetVal[0].ToString() == "-1")
                    {
                        trans.Rollback();
                        return ds_return;
                    }
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    return AlraTiaPublic.ReturnDataSetOneMsg(ex.Message);
                }
                finally
                {
                    DataAccess.Close(trans_conn);
                }
            }
            return ds_return;
        }
        #endregion

        #region LoopPickTaskDataConfirm
        private DataSet LoopPickTaskDataConfirm(string connString, string optionType, string sysLang, DataSet ds)
        {
            DataSet ds_return = new DataSet();
            using (IDbConnection trans_conn = DataAccess.GetConn(connString))
            {
                IDbTransaction trans = DataAccess.OpenTrans(trans_conn);
                try
                {
                    IDbDataParameter[] parameter = {
                                      GetDBParamString("@CompanyID", 50 , ds.Tables[0].Rows[0]["CompanyID"].ToString())
                                     ,GetDBParamString("@BillNo", 50 ,ds.Tables[0].Rows[0]["BillNo"].ToString())
                                     ,GetDBParamString("@StockID", 50 ,ds.Tables[0].Rows[0]["StockID"].ToString())  
                                     ,GetDBParamString("@UserID", 50 ,ds.Tables[0].Rows[0]["Operator"].ToString())
                                     ,GetDBParamString("@MatCondition", 0 ,ds.Tables[0].Rows[0]["MatCondition"].ToString())
                    };
                    ds_return = DataAccess.TranRunProc("spWMS_LoopPickTaskDataConfirm", parameter, trans);
                    trans.Commit();
                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    return AlraTiaPublic.ReturnDataSetOneMsg(ex.Message);
                }
                finally
                {
                    DataAccess.Close(trans_conn);
                }
            }
            return ds_return;
        }
        #endregion

        #region PickTaskCheckLocalState
        /// <summary>
        /// Marks the matching detail lines confirmed and closes the related pick-task assignments
        /// for each row of Tables[0]. All rows run in one transaction, so a failure on any row
        /// undoes every row. Returns "0" on success or the exception message.
        /// </summary>
        private string PickTaskCheckLocalState(string connString, string optionType, string sysLang, DataSet ds)
        {
            IDbConnection trans_conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(trans_conn);
            string result = "0";
            try
            {
                IList<string> sql = new List<string>();
                for (int eRow = 0; eRow < ds.Tables[0].Rows.Count; eRow++)
                {
                    // Sets ConfirmStatus to 1 on detail lines matching company, bill, source bill
                    // and source bill type. Each value is trimmed and quote-doubled before being
                    // placed inside its quoted literal.
                    sql.Add("Update Wms_PickTaskCheckDetail Set ConfirmStatus=1 Where CompanyID='" + ds.Tables[0].Rows[eRow]["CompanyID"].ToString().Trim().Replace("'", "''") + "' And BillNo='" + ds.Tables[0].Rows[eRow]["BillNo"].ToString().Trim().Replace("'", "''") + "' And SourceBillNo='" + ds.Tables[0].Rows[eRow]["SourceBillNo"].ToString().Trim().Replace("'", "''") + "' And SourceBillTypeID='" + ds.Tables[0].Rows[eRow]["SourceBillTypeID"].ToString().Trim().Replace("'", "''") + "'");
                    // Closes task-type '11' assignments for the same keys. An existing EndDate is
                    // kept and only an empty one takes the server's current time; TaskStatus
                    // becomes '2'.
                    sql.Add("Update Wms_PickTaskPerson Set EndDate=Isnull(EndDate,Getdate()),TaskStatus='2' Where CompanyID='" + ds.Tables[0].Rows[eRow]["CompanyID"].ToString().Trim().Replace("'", "''") + "' And BillNo='" + ds.Tables[0].Rows[eRow]["BillNo"].ToString().Trim().Replace("'", "''") + "' And TaskType='11' And SourceBillNo='" + ds.Tables[0].Rows[eRow]["SourceBillNo"].ToString().Trim().Replace("'", "''") + "' And SourceBillTypeID='" + ds.Tables[0].Rows[eRow]["SourceBillTypeID"].ToString().Trim().Replace("'", "''") + "'");
                    DataAccess.TranExecuteNonQuery(tran, sql);
                }
                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                result = ex.Message;
            }
            finally
            {
                DataAccess.Close(trans_conn);
            }
            return result;
        }
        #endregion

        #region LoopPickTaskCheckLocalState
        /// <summary>
        /// Updates a whole check bill at once instead of one source bill at a time. arParameter[0]
        /// picks the status: "1" writes ConfirmStatus 2, anything else writes 1. arParameter[1] and
        /// [2] are the company and bill. Both statements go as one batch in one transaction, so the
        /// detail update and the assignment update succeed or fail together.
        /// </summary>
        private string LoopPickTaskCheckLocalState(string connString, string optionType, string sysLang, string[] arParameter)
        {
            string result = "0";

            string exesql = "";
            if (arParameter[0] == "1")
            {
                exesql = " UPDATE Wms_PickTaskCheckDetail SET ConfirmStatus=2 Where CompanyID ={0} AND BillNo = {1} ";
            }
            else
            {
                exesql = " UPDATE Wms_PickTaskCheckDetail SET ConfirmStatus=1 Where CompanyID ={0} AND BillNo = {1} ";
            }
            string exesql2 = @"
 Update Wms_PickTaskPerson Set EndDate=Isnull(EndDate,Getdate()),TaskStatus='2' Where CompanyID = {0}
AND BillNo = {1} And TaskType='11' ";
            StringBuilder sbsql = new StringBuilder();
            sbsql.Append(exesql);
            sbsql.Append(exesql2);
            // The using block releases the connection on every exit from this method.
            using (IDbConnection trans_conn = DataAccess.GetConn(connString))
            {
                IDbTransaction tran = DataAccess.OpenTrans(trans_conn);
                try
                {
                    // The {0} and {1} placeholders have no quotes around them, so whatever SPF
                    // returns becomes the whole value expression. Both templates share the
                    // placeholder numbers, so the same two values fill both statements.
                    DataAccess.TranExecuteNonQuery(tran, string.Format(sbsql.ToString(), SPF(arParameter[1]), SPF(arParameter[2])));
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    result = ex.Message;
                }
            }
            return result;
        }
        #endregion

        #region GetCheckDiffStockID
        /// <summary>
        /// Looks up the difference stock configured for an outside stock ID. It matches either the
        /// given company or the literal '00000000' and accepts only rows with AllowUsed = 1. On an
        /// exception the error is logged with both arguments and "0" is returned, the same as the
        /// initial value.
        /// </summary>
        private string GetCheckDiffStockID(string connString, string optionType, string sysLang, string[] arParameter)
        {
            string RetVal = "0";
            string sqlStr = @"SELECT DiffStockID FROM dbo.SD_EDI_Stock WHERE CompanyID IN( '{0}','00000000') AND OSStockID = '{1}' AND AllowUsed = 1";
            try
            {
                RetVal = DataAccess.ExecuteScalar<string>(connString, string.Format(sqlStr, SqlSafe(arParameter[0]), SqlSafe(arParameter[1])));
            }
            catch (Exception ex)
            {
                AlraTiaPublic.SaveErrorLog(connString, arParameter[0], arParameter[1], "GetCheckDiffStockID", "ex", ex.Message);
                RetVal = "0";
            }
            return RetVal;
        }
        #endregion


        #region WMS_UpdateStorerIsFrozen
        /// <summary>
        /// Clears IsFrozen on every storer of the given stock that appears in the check detail
        /// lines of the given bill, joining on company and storer ID. Runs without a transaction
        /// and returns "1" or the exception text.
        /// </summary>
        private string WMS_UpdateStorerIsFrozen(string connString, string optionType, string sysLang, string[] arParameter)
        {
            string retVal = "1";
            try
            {
                string sqlStr = @"
UPDATE A SET A.IsFrozen = 0
FROM dbo.Wms_Bas_Storer A
INNER JOIN dbo.Wms_PickTaskCheckDetail B ON B.CompanyID = A.CompanyID AND A.StorerID = B.StorerID
WHERE A.CompanyID = '{0}' AND A.StockID = '{1}' AND B.BillNo = '{2}' 

";
                // The format arguments are company, arParameter[2] and arParameter[1], so StockID
                // is filled from the third entry and BillNo from the second. ExecuteScalar serves
                // only to run the UPDATE, and its result is discarded.
                DataAccess.ExecuteScalar<string>(connString, string.Format(sqlStr, SqlSafe(arParameter[0]), SqlSafe(arParameter[2]), SqlSafe(arParameter[1])));
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return retVal;
        }
        #endregion

        #region PickTaskCheckUpdateStock
        /// <summary>
        /// Posts stock changes by calling spWMS_PickTaskCheckDataUpdateStock once for each row of
        /// Tables[0], all in one transaction, so a failing row also undoes every earlier row. An
        /// empty table commits nothing and still returns "0", which is the success value here.
        /// Failures return the exception message.
        /// </summary>
        private string PickTaskCheckUpdateStock(string connString, string optionType, string sysLang,DataSet ds)
        {
            // Five slots for the keys CreateParam reads for WMS_PickTaskCheckConfirm2. The array
            // is overwritten for each row, and CreateParam builds new parameter objects on every
            // call.
            string[] arParameter = new string[] { "", "", "", "","" };
            IDbDataParameter[] parameter = null;
            IDbConnection trans_conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(trans_conn);
            string retVal = "0";

            try
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    arParameter[0] = ds.Tables[0].Rows[i]["CompanyID"].ToString().Trim();
                    arParameter[1] = ds.Tables[0].Rows[i]["BillNo"].ToString().Trim();
                    arParameter[2] = ds.Tables[0].Rows[i]["SourceBillNo"].ToString().Trim();
                    arParameter[3] = ds.Tables[0].Rows[i]["SourceBillTypeID"].ToString().Trim();
                    arParameter[4] = ds.Tables[0].Rows[i]["Operator"].ToString().Trim();
                    parameter = CreateParam(optionType, arParameter, sysLang);
                    // Every call shares tran, so each procedure run sees the changes made for
                    // earlier rows of the same table.
                    DataAccess.TranRunProc("spWMS_PickTaskCheckDataUpdateStock", tran, parameter);
                }

                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                retVal = ex.Message;
            }
            finally
            {
                DataAccess.Close(trans_conn);
            }

            return retVal;
        }
        #endregion

        #region ChecktPickTaskCheckBillState
        /// <summary>
        /// Looks for a check bill at BillStatus 4 in the audit stage the caller asks for. For
        /// "Inv_Check", the first-audit status must be 0 or 3. For any other type, the first audit
        /// must be 4 and the callback audit 0 or 3. Returns "0" when such a bill exists and "1"
        /// when none does.
        /// </summary>
        private string ChecktPickTaskCheckBillState(string connString, string optionType, string sysLang, string[] arParameter)
        {
            string retVal = "1";
            StringBuilder sbSql = new StringBuilder();
            sbSql.Clear();
            //初盘 到审核状态，才能匹配出物料
            if (arParameter[2] == "Inv_Check")
            {
                sbSql.Append(" Select Top 1 1  ");
                sbSql.Append(" From SD_Inv_CheckMaster ");
                sbSql.Append(" Where CompanyID = '" + SqlSafe(arParameter[0]) + "' and BillNo = '" + SqlSafe(arParameter[1]) + "'  and BillStatus = 4 And FirstAuditBillStatus In (0,3)");
            }
            else
            {
                sbSql.Append(" Select Top 1 1  ");
                sbSql.Append(" From SD_Inv_CheckMaster ");
                sbSql.Append(" Where CompanyID = '" + SqlSafe(arParameter[0]) + "' and BillNo = '" + SqlSafe(arParameter[1]) + "'  and BillStatus = 4 And FirstAuditBillStatus = 4 And CallbackAuditBillStatus In (0,3)");
            }

            // This query is not inside a try, so a database error propagates to whoever called the
            // dispatcher instead of coming back as text.
            DataTable dt = DataAccess.ExecDataTableQuery(connString, sbSql.ToString());
            if (dt.Rows.Count > 0)
            {
                retVal = "0";
            }

            return retVal;
        }
        #endregion

        #region CheckPickTaskCheckStockIsAudit
        /// <summary>
        /// For "Inv_Check" only, asks whether any bill in arParameter[1] is at BillStatus 4 with a
        /// first-audit status other than 4. SqlInParams receives parms, its return is placed inside
        /// IN (...), and the filled list is sent with the query. For other bill types no SQL is
        /// built and dt stays null. "0" is returned when IsNull(dt) is true, otherwise "1".
        /// </summary>
        private string CheckPickTaskCheckStockIsAudit(string connString, string optionType, string sysLang, string[] arParameter)
        {
            string retVal = "1";
            StringBuilder sbSql = new StringBuilder();
            List<IDbDataParameter> parms = new List<IDbDataParameter>();
            //初盘 到审核状态，才能匹配出物料
            if (arParameter[2] == "Inv_Check")
            {
                sbSql.Append(" Select Top 1 1  ");
                sbSql.Append(" From SD_Inv_CheckMaster ");
                sbSql.Append(" Where CompanyID = '" + SqlSafe(arParameter[0]) + "' and BillNo IN (" + SqlInParams(arParameter[1], "BillNo", parms) + ")  and BillStatus = 4 And FirstAuditBillStatus <> 4 ");
            }

            // The query runs only when the Inv_Check branch appended SQL.
            DataTable dt = sbSql.Length > 0 ? DataAccess.ExecDataTableQuery(connString, sbSql.ToString(), parms.ToArray()) : null;
            if (IsNull(dt))
            {
                retVal = "0";
            }

            return retVal;
        }
        #endregion


        #region CheckLoopPickTaskCheckProject
        private string CheckLoopPickTaskCheckProject(string connString, string optionType, string sysLang, string[] arParameter)
        {
            string retVal = "1";

            using (IDbConnection trans_conn = DataAccess.GetConn(connString))
            {
                IDbTransaction tran = DataAccess.OpenTrans(trans_conn);
                string[] arrOutParm = new string[] { "@RetVal" };
                try
                {
                    IDbDataParameter[] parameter = {
                                                         DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, arParameter[0].ToString())
                                                        ,DataAccess.CreateInParam<string>("@MaterialStr", DbType.String, 10000,arParameter[1].ToString())
                                                        ,DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int16  , 1 , -1) };
                    string[] arrRetVal = null;
                    DataSet ds = DataAccess.TranRunProc("spWMS_CheckProjectIsExistsStyle", parameter, tran, arrOutParm, ref arrRetVal);
                    if (arrRetVal[0].ToString() == "-1")
                    {
                        tran.Rollback();
                        return "-1";
                    }
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    return ex.Message;
                }
                finally
                {
                    DataAccess.Close(trans_conn);
                }
            }
            return retVal;
        }
        #endregion

        #region SCM_PickTaskCheckUpdateStock
        /// <summary>
        /// Returns "1" when the type is "Inv_Check" and the bill's IsNeedSecendCheck flag is true.
        /// Returns "3" when an Inv_Pyrk or Inv_Pkck transaction bill sourced from this check is
        /// still below BillStatus 4, and "0" otherwise. The flag query runs before the type test
        /// and reads row 0, so a nonexistent check bill throws for any type and the exception
        /// message is returned. Convert.ToBoolean throws on a DBNull flag, with the same outcome.
        /// </summary>
        private string ChecktPickTaskCheckStockUpdate(string connString, string optionType, string sysLang, string[] arParameter)
        {
            //检查是否差异审核，设置一个标志位
            StringBuilder sbSql = new StringBuilder();
            string retVal = "0";
            DataTable dt = null; ;
            try
            {
                sbSql.Clear();
                sbSql.Append(" Select IsNeedSecendCheck  ");
                sbSql.Append(" From SD_Inv_CheckMaster ");
                sbSql.Append(" Where CompanyID = '" + SqlSafe(arParameter[0]) + "' and BillNo = '" + SqlSafe(arParameter[1]) + "'");
                dt = DataAccess.ExecDataTableQuery(connString, sbSql.ToString());
                if (arParameter[2] == "Inv_Check" && Convert.ToBoolean(dt.Rows[0][0]))
                {
                    retVal = "1";
                    return retVal;
                }

                sbSql.Clear();
                sbSql.Append(" Select Top 1 1  ");
                sbSql.Append(" From SD_Inv_TransMaster ");
                // SourcebtID = 'Inv_Check' limits the search to transaction bills created from a
                // check, and BillStatus < 4 keeps only those not yet at status 4.
                sbSql.Append(" Where CompanyID = '" + SqlSafe(arParameter[0]) + "' And BillTypeID In ('Inv_Pyrk','Inv_Pkck') and SourceBillNo = '" + SqlSafe(arParameter[1]) + "' And SourcebtID = 'Inv_Check' And BillStatus<4");
                dt = DataAccess.ExecDataTableQuery(connString, sbSql.ToString());
                if (dt.Rows.Count > 0)
                {
                    retVal = "3";
                    return retVal;
                }
            }
            catch (Exception ex)
            {
                retVal = ex.Message;
            }
            return retVal;
        }
        #endregion

        #region InsertExcel
        /// <summary>
        /// Imports the rows of dsParameter.Tables[0] into the #TmpDetail temp table. It then runs
        /// spWMS_Bas_StoreCheckConfirmImport2 on the same transaction with the six parameters
        /// CreateParam builds for WMS_InsertExcel. arParameter therefore needs five entries:
        /// company, wave bill, personnel, stock and operator.
        /// </summary>
        private DataSet InsertExcel(string connString, string optionType, string sysLang, string[] arParameter, DataSet dsParameter)
        {
            DataSet ds = null;
            DataTable dt = new DataTable();
            dt = dsParameter.Tables[0];

            string sql = @"CREATE TABLE #TmpDetail(SourceBillNo VARCHAR(40),StorerCode VARCHAR(40),BarCode VARCHAR(40),Qty INT)";

            // The insert statements are built before the transaction opens, but they run only
            // after the CREATE inside it.
            List<string> listSql = AlraTia_Base.GetAllRowSaveSql("#TmpDetail", dt);

            IDbConnection trans_conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(trans_conn);
            string[] arrOutParm = new string[] { "@RetVal" };
            string[] arrRetVal = null;

            // CreateParam runs outside the try, so a short argument array throws straight to the
            // caller instead of becoming a message DataSet.
            IDbDataParameter[] parameter = CreateParam(optionType, arParameter, sysLang);
            try
            {
                DataAccess.TranExecuteNonQuery(tran, sql);
                DataAccess.TranExecuteNonQuery(tran, listSql);
                // A @RetVal of -1 rolls back the staged rows and everything the procedure wrote,
                // then returns the procedure's result set; any other value commits.
                ds = DataAccess.TranRunProc("spWMS_Bas_StoreCheckConfirmImport2", parameter, tran, arrOutParm, ref arrRetVal);
                if (arrRetVal[0].ToString() == "-1")
                {
                    tran.Rollback();
                    return ds;
                }

                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                return AlraTiaPublic.ReturnDataSetOneMsg(ex.Message);
            }
            finally
            {
                DataAccess.Close(trans_conn);
            }
            return ds;
        }
        #endregion

        #region WMS_LoopPickTaskCheckTransReqWCF
        /// <summary>
        /// Turns check differences into transfer requests and then audits them. arParameter holds
        /// company, operator and wave bill. If the wave already has rows in
        /// WMS_CheckSDExistReqBill, no request is created: the existing ones are audited, or
        /// SQLStr.CreateBillno runs for each when one is already at status 4. Otherwise each usable
        /// dsParameter table is staged into #MatSizeQty and becomes one request through
        /// spWMS_LoopPickTaskCheckTransReq, with new numbers collected in dt. Creation commits
        /// first; CheckBillReqStatus then audits in a separate transaction.
        /// </summary>
        private DataSet WMS_LoopPickTaskCheckTransReqWCF(string connString, string optionType, string sysLang, string[] arParameter, DataSet dsParameter)
        {
            DataSet ds = new DataSet();
            DataTable dt_tmp = new DataTable();

            string StockID = "";
            string DiffStockID = "";

            //创建物料数量循环表
            string sqlStr = @"CREATE TABLE #MatSizeQty( MaterialID VARCHAR(40), SizeID VARCHAR(40), Qty INT)";
            //单据循环表             
            DataTable dt = DataAccess.ExecDataTableQuery(connString, @"SELECT '' NewBillNo,''  NewBillTypeID");

            IDbConnection trans_conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(trans_conn);
            dt.Clear();

            string[] arrOutParm = new string[] { "@RetVal" };
            string[] arrRetVal = null;

            try
            {
                //创建物料数量循环表
                DataAccess.TranExecuteNonQuery(tran, sqlStr);

                //检查是否已经生成过申请单
                sqlStr = @"
--检查是否已经生成过申请单
IF EXISTS(
SELECT TOP 1 1 FROM WMS_CheckSDExistReqBill WHERE CompanyID = '{0}' AND WmsBillNo = '{1}'
)
BEGIN
SELECT -1
END
ELSE
BEGIN
SELECT 1
END
";
                // The batch selects -1 when request bills are already recorded for this company
                // and wave bill, and 1 otherwise.
                string RetVal = DataAccess.TranExecuteScalar<string>(tran, string.Format(sqlStr, SqlSafe(arParameter[0]), SqlSafe(arParameter[2])));
                // Only "-1" leads into the existing-request path. Any other result except "1" is
                // rolled back and returned as the message.
                if (RetVal != "1")
                {
                    //检查是否生效
                    if (RetVal == "-1")
                    {
                        sqlStr = @"
IF EXISTS(
SELECT TOP 1 1 FROM WMS_CheckSDExistReqBill A 
INNER JOIN SD_Inv_MoveReqMaster B ON B.CompanyID = A.CompanyID AND A.BillNo = B.BillNo
WHERE A.CompanyID = '{0}' AND A.WmsBillNo = '{1}' AND B.BillStatus = 4
)
BEGIN
SELECT -1
END
ELSE
BEGIN
SELECT 1
END

";
                        // Selects -1 when at least one recorded move request already has
                        // BillStatus 4, and 1 when none does.
                        RetVal = DataAccess.TranExecuteScalar<string>(tran, string.Format(sqlStr, SqlSafe(arParameter[0]), SqlSafe(arParameter[2])));
                        DataSet dsCheckReq = new DataSet();
                        // The recorded request numbers are read through connString rather than the
                        // open transaction, and each is labelled Inv_MovReq so that
                        // CheckBillReqStatus can audit it.
                        DataTable dtReqResult = DataAccess.ExecDataTableQuery(connString, string.Format("SELECT DISTINCT BillNo NewBillNo, 'Inv_MovReq' NewBillTypeID FROM WMS_CheckSDExistReqBill WHERE CompanyID = '{0}' AND WmsBillNo = '{1}' ", SqlSafe(arParameter[0]), SqlSafe(arParameter[2])));
                        //如果申请单已经生效不在生效
                        if (RetVal == "1")
                        {
                            // No recorded request is at status 4 yet, so all of them are audited,
                            // and a failed audit's DataSet is returned. On success this
                            // transaction, which only created the temp table and ran selects, is
                            // committed and the request list is returned.
                            if (!CheckBillReqStatus(connString, sysLang, arParameter, dtReqResult, out dsCheckReq))
                            {
                                tran.Rollback();
                                return dsCheckReq;
                            }
                            tran.Commit();
                            ds.Tables.Add(dtReqResult);
                            return ds;
                        }
                        //单据没有生效,生效已产生调拨单
                        else
                        {
                            if (!IsNull(dtReqResult))
                            {
                                //申请单生效
                                foreach (DataRow dr in dtReqResult.Rows)
                                {
                                    // CreateBillno is formatted with company, request number and
                                    // operator, and must return "1" for each request. The first
                                    // other result rolls back this transaction and is returned
                                    // inside the error message.
                                    RetVal = DataAccess.TranExecuteScalar<string>(tran, string.Format(SQLStr.CreateBillno, SqlSafe(arParameter[0]), SqlSafe(dr["NewBillNo"].ToString()), SqlSafe(arParameter[1])));

                                    if (RetVal == "1")
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        tran.Rollback();
                                        return AlraTiaPublic.ReturnDataSetOneMsg("产生调拨出入库失败:" + RetVal);
                                    }
                                }

                                //出入库生效
                                tran.Commit();
                                ds.Tables.Add(dtReqResult);
                                return ds;
                            }
                            else
                            {
                                // Requests are recorded but none could be read back, so the
                                // transaction is rolled back and a message says the wave already
                                // produced transfer requests.
                                tran.Rollback();
                                return AlraTiaPublic.ReturnDataSetOneMsg("当前波次已经生成过调拨申请单");
                            }
                        }
                    }
                    else
                    {
                        tran.Rollback();
                        return AlraTiaPublic.ReturnDataSetOneMsg(RetVal);
                    }
                }

                // Each table in dsParameter yields one transfer request, and IsNull(dt_tran)
                // decides which tables are skipped. StockID and DiffStockID are taken from row 0
                // only and apply to the whole table.
                foreach (DataTable dt_tran in dsParameter.Tables)
                {
                    if (IsNull(dt_tran))
                        continue;

                    StockID = dt_tran.Rows[0]["StockID"].ToString(); ;
                    DiffStockID = dt_tran.Rows[0]["DiffStockID"].ToString();

                    //删除不需要字段
                    dt_tran.Columns.Remove("StockID");
                    // Both columns are removed from the caller's own DataTable, so dsParameter
                    // lacks them after this call. The remaining columns are what GetAllRowSaveSql
                    // writes into #MatSizeQty.
                    dt_tran.Columns.Remove("DiffStockID");
                    dt_tran.AcceptChanges();

                    //保存物料数量条码到循环表
                    List<string> tran_listSql = AlraTia_Base.GetAllRowSaveSql("#MatSizeQty", dt_tran);

                    //清空临时表创建物料数量循环表
                    DataAccess.TranExecuteNonQuery(tran, " TRUNCATE TABLE #MatSizeQty");
                    // The truncate runs first so that each table's rows do not mix with the
                    // previous table's rows, because every request reuses the same temp table.
                    DataAccess.TranExecuteNonQuery(tran, tran_listSql);

                    //转调拨申请单
                    IDbDataParameter[] parameter = {
                                                       DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, arParameter[0])
                                                      ,DataAccess.CreateInParam<string>("@StockID", DbType.String, 40, StockID)
                                                      ,DataAccess.CreateInParam<string>("@DifStockID", DbType.String, 40, DiffStockID)                        
                                                      ,DataAccess.CreateInParam<string>("@Operator", DbType.String, 40, arParameter[1])
                                                      ,DataAccess.CreateInParam<string>("@BillNo", DbType.String, 40, arParameter[2])  
                                                      ,DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int16, 1, -1)
                                                   };
                    // ds is replaced on every pass, so after the loop it holds the result of the
                    // last request created.
                    ds = DataAccess.TranRunProc("spWMS_LoopPickTaskCheckTransReq", parameter, tran, arrOutParm, ref arrRetVal);

                    // Three checks abort the whole run: a -1 @RetVal, a result that IsNull
                    // rejects, or a first table without a BillNo column. Each one rolls back every
                    // request created so far in this call and returns the procedure's DataSet.
                    if (arrRetVal[0].ToString() == "-1")
                    {
                        tran.Rollback();
                        return ds;
                    }

                    if (IsNull(ds))
                    {
                        tran.Rollback();
                        return ds;
                    }
                    if (!ds.Tables[0].Columns.Contains("BillNo"))
                    {
                        tran.Rollback();
                        return ds;
                    }


                    //新产生的单据插入一行作为申请参数
                    DataRow dr = dt.NewRow();
                    // Only the first row of the procedure's first table is taken as the new
                    // request's number and type.
                    dr["NewBillNo"] = ds.Tables[0].Rows[0]["BillNo"];
                    dr["NewBillTypeID"] = ds.Tables[0].Rows[0]["BillTypeID"];
                    dr.EndEdit();
                    dt.Rows.Add(dr);
                }

                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                return AlraTiaPublic.ReturnDataSetOneMsg(ex.Message);
            }
            finally
            {
                DataAccess.Close(trans_conn);
            }

            //单据生效
            DataSet new_ds = new DataSet();
            // Auditing starts after the creating transaction has committed and its connection has
            // closed. If the audit fails, the created requests stay committed and only the audit's
            // DataSet is returned.
            if (!CheckBillReqStatus(connString, sysLang, arParameter, dt, out new_ds))
            {
                return new_ds;
            }
            // On success the caller gets the last creation result, not the audit output.
            return ds;
        }
        #endregion

        #region CheckBillReqStatus
        /// <summary>
        /// Audits each bill in dtResult with spWMS_AuditBillAuto in one transaction, using
        /// arParameter[0] as company and arParameter[1] as checker. Returns true after commit.
        /// Otherwise it returns false, with dsresult holding a copy of the failing audit's result,
        /// a message when IsNull(dtResult) is true, or the exception text. Because every audit
        /// shares the transaction, one failing bill undoes the audits before it.
        /// </summary>
        private bool CheckBillReqStatus(string connString, string sysLang, string[] arParameter, DataTable dtResult, out DataSet dsresult)
        {
            //单据生效
            IDbConnection trans_conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(trans_conn);
            dsresult = null;
            string[] arrOutParm = new string[] { "@RetVal" };
            string[] arrRetVal = null;

            try
            {
                if (!IsNull(dtResult))
                {
                    DataSet ds_audit = new DataSet();
                    foreach (DataRow dr in dtResult.Rows)
                    {
                        string NewBillNo = dr["NewBillNo"].ToString();
                        string NewBillTypeID = dr["NewBillTypeID"].ToString();

                        IDbDataParameter[] parameter = {
                                                        DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1),
                                                        DataAccess.CreateInParam<string>("@CompanyID",DbType.String,100,arParameter[0].ToString()),
                                                        DataAccess.CreateInParam<string>("@BillNo",DbType.String,100,NewBillNo),
                                                        DataAccess.CreateInParam<string>("@BillTypeID",DbType.String,100,NewBillTypeID),
                                                        DataAccess.CreateInParam<string>("@Checker",DbType.String,100,arParameter[1].ToString()),
                                                        DataAccess.CreateInParam<int>("@AuditType",DbType.String,100,4),
                                                        DataAccess.CreateInParam<string>("@FormLang",DbType.String,100,sysLang),
                                                       };

                        // This transaction is separate from any the caller holds; in the
                        // existing-request branch, the caller's transaction is still open on
                        // another connection while this runs.
                        ds_audit = DataAccess.TranRunProc("spWMS_AuditBillAuto", parameter,tran, arrOutParm, ref arrRetVal);                     

                        // A null arrRetVal is treated like -1, so a call that returns no output
                        // value also stops the loop and rolls back.
                        if (arrRetVal == null || arrRetVal[0] == "-1")
                        {
                            tran.Rollback();
                            // Copy gives the caller a separate DataSet with ds_audit's schema and
                            // rows.
                            dsresult =  ds_audit.Copy();
                            return false;
                        }
                    }
                }
                else
                {
                    tran.Rollback();
                    dsresult = AlraTiaPublic.ReturnDataSetOneMsg("需要生效的调拨申请单不能为空");
                    return false;
                }
                tran.Commit();
            }
            catch (Exception ex)
            {
                tran.Rollback();
                dsresult = AlraTiaPublic.ReturnDataSetOneMsg(ex.Message);
                return false;
            }
            finally
            {
                DataAccess.Close(trans_conn);
            }
            return true;
        }
        #endregion

        #region CheckSDBillNoStatusIs4
        private string CheckSDBillNoStatusIs4(string connString, string optionType, string sysLang, string[] arParameter)
        {
            string retVal = "1";

            string[] arrOutParm = new string[] { "@RetVal" };
            string[] arrRetVal = null;
            IDbConnection trans_conn = DataAccess.GetConn(connString);
            try
            {
                IDbDataParameter[] parameter = {
                    DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, arParameter[0]),
                    DataAccess.CreateInParam<string>("@BillNo", DbType.String, 40, arParameter[1]),
                    DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int16, 1, -1)
                };

                DataSet dsResult = DataAccess.RunProc(trans_conn, "spWMS_CheckSDBillNoStatusIs4", parameter, arrOutParm, ref arrRetVal, false);

                if (arrRetVal == null || arrRetVal[0] == "-1")
                {
                    if (!IsNull(dsResult))
                    {
                        // A first table that has the ErrorMsg column but no rows throws at
                        // Rows[0], and the exception message is returned instead.
                        if (dsResult.Tables[0].Columns.Contains("ErrorMsg"))
                        {
                            return dsResult.Tables[0].Rows[0]["ErrorMsg"].ToString();
                        }
                        
                    }

                    return "检查是否生效失败";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                DataAccess.Close(trans_conn);
            }

            return retVal;
        }

        #endregion

        #region ClearCheckDetail
        /// <summary>
        /// Reverses logged check quantities for the given storers of a wave. For each company, wave
        /// and person, the summed Qty in Wms_MaterialCheckLog is subtracted from InQty in
        /// Wms_PickTaskPerson, with null values counted as 0, and those log rows are then deleted.
        /// The order matters, because deleting first would leave nothing to subtract. Log rows of 3
        /// and 2 for one person lower an InQty of 10 to 5. Returns "1" or the exception message.
        /// </summary>
        private string ClearCheckDetail(string connString, string optionType, string sysLang, string[] arParameter)
        {
            string retVal = "1";
            try
            {
                string sqlStr = @"

UPDATE A SET A.InQty = ISNULL(A.InQty,0) - ISNULL(B.Qty,0)  FROM dbo.Wms_PickTaskPerson A
INNER JOIN (
SELECT A.CompanyID,A.WaveBillNo,A.PersonnelID,SUM(ISNULL(A.Qty,0)) Qty 
FROM dbo.Wms_MaterialCheckLog A WHERE A.CompanyID = '{0}' AND A.WaveBillNo = '{1}' AND A.StorerID IN({2})
GROUP BY A.CompanyID,A.WaveBillNo,A.PersonnelID
)B ON B.CompanyID = A.CompanyID AND B.WaveBillNo = A.BillNo AND B.PersonnelID = A.PersonnelID
WHERE A.CompanyID = '{0}' AND A.BillNo = '{1}'

DELETE dbo.Wms_MaterialCheckLog WHERE CompanyID = '{0}' AND WaveBillNo = '{1}' AND StorerID IN({2})

";

                List<IDbDataParameter> parms = new List<IDbDataParameter>();
                // SqlInParams expands arParameter[2] once, and its result fills the IN list of
                // both statements, with the parameters collected in parms and sent along. Company
                // and wave are quote-doubled literals. The batch runs without an explicit
                // transaction.
                DataAccess.ExecuteScalar<string>(connString, string.Format(sqlStr, SqlSafe(arParameter[0]), SqlSafe(arParameter[1]), SqlInParams(arParameter[2], "StorerID", parms)), parms.ToArray());
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return retVal;
        }
        #endregion

        #region CreateParam
        private IDbDataParameter[] CreateParam(string optionType, string[] arParameter, string sysLang)
        {
            StringBuilder sbSql = new StringBuilder();
            IDbDataParameter[] parameter = null;

            if (optionType.ToUpper() == "WMS_GetPickTaskCheckData".ToUpper())
            {
                parameter = new IDbDataParameter[7];
                parameter[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                parameter[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 0, arParameter[1].ToString());
                parameter[2] = DataAccess.CreateInParam<string>("@SBillDate", DbType.String, 20, arParameter[2].ToString());
                parameter[3] = DataAccess.CreateInParam<string>("@EBillDate", DbType.String, 20, arParameter[3].ToString());
                parameter[4] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 0, arParameter[4].ToString());
                parameter[5] = DataAccess.CreateInParam<string>("@Status", DbType.String, 0, arParameter[5].ToString());
                parameter[6] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);

                return parameter;
            }

            if (optionType.ToUpper() == "WMS_PickTaskCheckConfirm1".ToUpper())
            {
                parameter = new IDbDataParameter[5];
                parameter[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                parameter[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 0, arParameter[1].ToString());
                parameter[2] = DataAccess.CreateInParam<string>("@SourceBillNo", DbType.String, 0, arParameter[2].ToString());
                parameter[3] = DataAccess.CreateInParam<string>("@SourceBillTypeID", DbType.String, 0, arParameter[3].ToString());
                parameter[4] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
                return parameter;
            }

            if (optionType.ToUpper() == "WMS_PickTaskCheckConfirm2".ToUpper())
            {
                parameter = new IDbDataParameter[6];
                parameter[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                parameter[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 0, arParameter[1].ToString());
                parameter[2] = DataAccess.CreateInParam<string>("@SourceBillNo", DbType.String, 0, arParameter[2].ToString());
                parameter[3] = DataAccess.CreateInParam<string>("@SourceBillTypeID", DbType.String, 0, arParameter[3].ToString());
                parameter[4] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 0, arParameter[4].ToString());
                parameter[5] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
                return parameter;
            }

            // This branch does not return early; it falls through to the final return, which hands
            // back the same array.
            if (optionType.ToUpper() == "WMS_InsertExcel".ToUpper())
            {
                parameter = new IDbDataParameter[6];
                parameter[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                parameter[1] = DataAccess.CreateInParam<string>("@WaveBillNo", DbType.String, 100, arParameter[1].ToString());
                parameter[2] = DataAccess.CreateInParam<string>("@Personnel", DbType.String, 100, arParameter[2].ToString());
                parameter[3] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 100, arParameter[3].ToString());
                parameter[4] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 100, arParameter[4].ToString());
                // InsertExcel reads this output back as arrRetVal[0] and rolls back when it is -1.
                parameter[5] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
            }

            return parameter;
        }
        #endregion

        #region Wms_GetCheckExportDetail
        /// <summary>
        /// Reads one check bill's export details through spWMS_GetCheckExportDetail. Building the
        /// parameters is inside the try, so any exception, including one from a short arParameter,
        /// is swallowed and null is returned.
        /// </summary>
        private DataSet GetCheckExportDetail(string connString, string optionType, string sysLang, string[] arParameter)
        {
            DataSet retDs = null;
            try
            {
                IDbDataParameter[] parameter = {
                 DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, arParameter[0]),
                 DataAccess.CreateInParam<string>("@BillNo", DbType.String, 0, arParameter[1])
                 };

                retDs = DataAccess.RunProc(connString, parameter, "spWMS_GetCheckExportDetail");
            }
            catch (Exception)
            {
            }


            return retDs;
        }
        #endregion

        /// <summary>
        /// Doubles single quotes so that a value can sit inside a quoted SQL literal: A'B becomes
        /// A''B. Null is returned as null, which string.Format then writes as nothing.
        /// </summary>
        private static string SqlSafe(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Creates a string input parameter. The declared size is the requested size only when size
        /// is positive and the value is shorter than it; otherwise it is 0. With size 50, "ABC"
        /// gets 50 and a 60-character value gets 0. When size is positive, a null value throws
        /// NullReferenceException at value.Length.
        /// </summary>
        public static IDbDataParameter GetDBParamString(string paramName, int size, string value)
        {
            int length = 0;
            if (size > 0 && value.Length < size)
            {
                length = size;
            }
            return DataAccess.CreateInParam<string>(paramName, DbType.String, length, value);
        }
    }
}
