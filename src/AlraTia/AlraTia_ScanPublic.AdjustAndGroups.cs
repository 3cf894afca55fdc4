/*
 * These methods carry out warehouse bill operations by calling stored procedures or plain SQL
 * through DataAccess. The write methods share one pattern. They build a parameter array, open a
 * connection and a transaction, and run the procedure with an @RetVal output. If the procedure's
 * first result table has rows, or @RetVal is "-1", they roll back and return a message DataSet;
 * otherwise they commit. An exception inside a write method becomes a one-column, one-row DataSet
 * carrying the message, so callers look for rows rather than catching. The read-only methods run a
 * procedure without a transaction and let exceptions propagate. Two write methods first fill
 * temporary tables on the same transaction, so the procedure that follows can read that detail
 * data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using DBACCESS;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Text;
using LgcPUB;
using System.Globalization;
using LanguageResource;

namespace AlraTia
{
    public partial class AlraTia_ScanPublic : AlraTia_Base
    {
        #region//物料手工分拣
        /// <summary>
        /// Handles several bills in one transaction. Table 0 of dsParameter holds one header row
        /// per bill, and table 1 holds the detail lines, which are matched to each header by
        /// SourceBillNo and SourceBillTypeID. For each bill, the method reloads the temporary table
        /// with that bill's lines and then calls spWMS_CreateMoveBillData. A failure on any bill
        /// rolls back the bills already processed as well.
        /// </summary>
        private DataSet ExecWMS_MaterialCrStockConfirmWCF(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            // Set just before each rollback-and-return in the try block. If that rollback throws,
            // the catch block reports the resource message instead of the raw exception text.
            bool isExit = false;
            DataTable myDataTable = new DataTable();
            DataSet myDataSet = new DataSet();
            System.Collections.Generic.IList<string> sqlTextIns = new List<string>();
            System.Collections.Generic.IList<string> sqlTextUpd = new List<string>();
            myDataSet.Tables.Add(myDataTable);

            IDbDataParameter[] storedParams = null;
            IList<string> sqlList = new List<string>();
            StringBuilder sqlSB = new StringBuilder();

            // The connection and transaction are opened outside the try block. A failure here
            // reaches the caller as an exception, not as a message DataSet, and the finally block
            // does not run for it.
            IDbConnection myConnection = DataAccess.GetConn(connString);
            IDbTransaction myTrans = DataAccess.OpenTrans(myConnection);
            // The procedure's output parameter. Its first returned value is compared with "-1" to
            // detect a failure that the procedure signals without returning rows.
            string[] outParameter = new string[1] { "@RetVal" };
            string[] retValue;
            try
            {
                sqlSB.Clear();
                // A temporary table lives for the session of this connection. It is created once,
                // before the loop, so the statements and the procedure call for every bill on
                // myTrans can use the same table.
                sqlSB.Append(" Create Table #Wms_MaterialBoxDetail(ID int, MaterialID nvarchar(40), SizeID nvarchar(20), ShipQty Int) ");
                sqlList.Add(sqlSB.ToString());
                // Runs the CREATE statement by itself. The list is cleared at the start of each
                // loop pass, so the table is created only once.
                DataAccess.TranExecuteNonQuery(myTrans, sqlList);

                //按照单据执行
                foreach (DataRow DtRow in dsParameter.Tables[0].Rows)
                {
                    // Clears the list so the next batch holds only this bill's DELETE and INSERT
                    // statements, not the earlier CREATE or another bill's inserts.
                    sqlList.Clear();
                    // The procedure parameters come from the current header row alone. Each bill
                    // therefore gets its own parameter set, built from that row's columns.
                    storedParams = CreateUpdateConfirmParam(optionType, DtRow, sysLang);
                    // A DataTable.Select filter string. For a header with SourceBillNo "A" and
                    // SourceBillTypeID "B", it returns only the table-1 rows that have both of
                    // those values. If no rows match, the temporary table stays empty for this
                    // bill.
                    DataRow[] arrDRow = dsParameter.Tables[1].Select(" SourceBillNo = '" + SqlText(DtRow["SourceBillNo"]) + "' and SourceBillTypeID = '" + SqlText(DtRow["SourceBillTypeID"]) + "'");
                    sqlSB.Clear();
                    // Empties the temporary table before it is refilled, so the procedure sees
                    // only the current bill's lines and none left over from the previous pass.
                    sqlSB.Append(" Delete From #Wms_MaterialBoxDetail ");
                    sqlList.Add(sqlSB.ToString());
                    //生成盒明细物料
                    foreach (DataRow DtRow2 in arrDRow)
                    {
                        sqlSB.Clear();
                        sqlSB.Append(" Insert into #Wms_MaterialBoxDetail(ID, MaterialID, SizeID, ShipQty) ");
                        // Sequence is quoted even though ID is an int column, so SQL Server
                        // converts it implicitly. A non-numeric Sequence fails that conversion,
                        // and the failure lands in the catch block.
                        sqlSB.Append(" Select '" + SqlText(DtRow2["Sequence"]) + "','" + SqlText(DtRow2["MaterialID"]) + "','" + SqlText(DtRow2["SizeID"]) + "'," + SqlNumber(DtRow2["Qty"]) + "");

                        sqlList.Add(sqlSB.ToString());
                    }
                    // Runs the DELETE followed by one INSERT per matched detail row, all on the
                    // shared transaction and before the procedure call.
                    DataAccess.TranExecuteNonQuery(myTrans, sqlList);
                    // myDataSet is replaced by the procedure's result here. The table created at
                    // the start stays attached only to the original DataSet, and the catch block
                    // returns that one.
                    myDataSet = DataAccess.TranRunProc("spWMS_CreateMoveBillData", storedParams, myTrans, outParameter, out retValue);
                    // Any row in the first result table is treated as a check message. Because
                    // every bill runs under one transaction, this rollback also undoes the bills
                    // that already passed.
                    if (myDataSet.Tables.Count > 0 && myDataSet.Tables[0].Rows.Count > 0)
                    {
                        isExit = true;
                        myTrans.Rollback();
                        return myDataSet;
                    }
                    else
                    {
                        // Reached only when the procedure returned no rows. @RetVal "-1" is then
                        // the sole failure signal, and it is turned into a localized message.
                        if (retValue[0].ToString() == "-1")
                        {
                            DataTable dt2 = new DataTable();
                            dt2.TableName = "dtCheck";
                            // Tables.Clear() leaves the count at zero, so the "dtCheck" table is
                            // always the only table returned in this case.
                            myDataSet.Tables.Clear();
                            if (myDataSet.Tables.Count == 0) { myDataSet.Tables.Add(dt2); }
                            myDataSet.Clear();
                            dt2.Columns.Clear();
                            // A parameterless Columns.Add() creates one auto-named column. The
                            // single message string from Rows.Add fills it, giving callers a
                            // one-cell result.
                            dt2.Columns.Add();
                            dt2.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                            isExit = true;
                            myTrans.Rollback();
                            return myDataSet;
                        }
                    }
                }
                // Commits only after every header row has passed both checks. If table 0 is empty,
                // the loop does not run, and only the temporary table creation is committed.
                myTrans.Commit();
            }
            catch (System.Exception ex)
            {
                // Clears whichever DataSet myDataSet currently points to. The table is then reset
                // to a single unnamed column to carry the message.
                myDataSet.Clear();
                myDataTable.Columns.Clear();
                myDataTable.Columns.Add();
                // True only when a rollback in the try block has already been started, which means
                // the exception came from that rollback.
                if (isExit == true)
                {
                    myDataTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    myTrans.Rollback();
                    myDataTable.Rows.Add(ex.Message);
                    // Returns the DataSet that owns myDataTable, which is the one created at the
                    // top, even if myDataSet was reassigned to a procedure result.
                    return myDataTable.DataSet;
                }
            }
            finally
            {
                // Closes the connection on every exit from the try block, including the early
                // returns after a rollback.
                DataAccess.Close(myConnection);
            }
            // On success this is the last bill's procedure result. Its first table, if there is
            // one, has no rows.
            return myDataSet;
        }
        /// <summary>
        /// Sets OutStatus to '2' on the lines of every row in table 0 of dsParameter, matched by
        /// CompanyID, BillNo, SourceBillNo and SourceBillTypeID, all in one transaction.
        /// </summary>
        private DataSet ExecWMS_MaterialCrStockConfirmStatus(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            bool isExit = false;
            DataTable myDataTable = new DataTable();
            DataSet myDataSet = new DataSet();
            System.Collections.Generic.IList<string> sqlTextIns = new List<string>();
            System.Collections.Generic.IList<string> sqlTextUpd = new List<string>();
            myDataSet.Tables.Add(myDataTable);
            IDbDataParameter[] storedParams = null;
            IList<string> sqlList = new List<string>();
            StringBuilder sqlSB = new StringBuilder();
            // All UPDATE statements are built before the connection opens. A missing column in a
            // row throws here, outside the try block, and reaches the caller.
            foreach (DataRow DtRow in dsParameter.Tables[0].Rows)
            {
                sqlSB.Clear();
                sqlSB.Append(" Update Wms_PickTaskCrStockDetail Set OutStatus  = '2' ");
                sqlSB.Append(" Where CompanyID = '" + SqlText(DtRow["CompanyID"]) + "' and BillNo = '" + SqlText(DtRow["BillNo"]) + "' ");
                sqlSB.Append(" and SourceBillNo = '" + SqlText(DtRow["SourceBillNo"]) + "' and SourceBillTypeID = '" + SqlText(DtRow["SourceBillTypeID"]) + "' ");
                sqlList.Add(sqlSB.ToString());
            }


            IDbConnection myConnection = DataAccess.GetConn(connString);
            IDbTransaction myTrans = DataAccess.OpenTrans(myConnection);

            try
            {
                // One call runs every UPDATE, so either all the rows change or, after an
                // exception, none of them do.
                DataAccess.TranExecuteNonQuery(myTrans, sqlList);

                myTrans.Commit();
            }
            catch (System.Exception ex)
            {
                myDataSet.Clear();
                myDataTable.Columns.Clear();
                myDataTable.Columns.Add();
                // isExit is never set to true in this method, so an exception always returns
                // ex.Message in the single-cell table.
                if (isExit == true)
                {
                    myDataTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    myTrans.Rollback();
                    myDataTable.Rows.Add(ex.Message);
                    return myDataSet;
                }
            }
            finally
            {
                DataAccess.Close(myConnection);
            }
            return myDataSet;
        }



        /// <summary>
        /// Runs the read procedure spWMS_GetPickTaskCrStockData with parameters built from
        /// arParameter, and returns its DataSet unchanged. No transaction is opened.
        /// </summary>
        private DataSet ExecWMS_GetPickTaskCrStockData(string connString, string optionType, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] myParams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet ds = null;

            try
            {
                ds = DataAccess.RunProc(connString, myParams, "spWMS_GetPickTaskCrStockData");

            }
            catch (System.Exception ex)
            {
                // Rethrows with the original stack trace. Unlike the write methods, read failures
                // reach the caller as exceptions.
                throw;
            }
            return ds;
        }

        #endregion


        #region//冲切机4.0 对应的Coket1表   物料上到片区Coket1表在转到设备Coket
        private DataSet ExecWMS_MaterialCrStock(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            bool isExit = false;
            DataTable myDataTable = new DataTable();
            DataSet myDataSet = new DataSet();
            System.Collections.Generic.IList<string> sqlTextIns = new List<string>();
            System.Collections.Generic.IList<string> sqlTextUpd = new List<string>();
            myDataSet.Tables.Add(myDataTable);

            // The parameters are built from the whole dsParameter, not from a single row. This
            // happens before any connection is opened, so a failure here propagates to the caller.
            IDbDataParameter[] storedParams = CreateUpdateReceiptDetailParam(optionType, dsParameter, sysLang);

            IDbConnection myConnection = DataAccess.GetConn(connString);
            IDbTransaction myTrans = DataAccess.OpenTrans(myConnection);
            string[] outParameter = new string[1] { "@RetVal" };
            string[] retValue;
            try
            {
                myDataSet = DataAccess.TranRunProc("spWMS_MaterialCrStock", storedParams, myTrans, outParameter, out retValue);
                // Rows in the first table mean the procedure rejected the data. That DataSet is
                // returned as-is after the rollback.
                if (myDataSet.Tables.Count > 0 && myDataSet.Tables[0].Rows.Count > 0)
                {
                    isExit = true;
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    if (retValue[0].ToString() == "-1")
                    {
                        DataTable dt2 = new DataTable();
                        dt2.TableName = "dtCheck";
                        myDataSet.Tables.Clear();
                        if (myDataSet.Tables.Count == 0) { myDataSet.Tables.Add(dt2); }
                        myDataSet.Clear();
                        dt2.Columns.Clear();
                        dt2.Columns.Add();
                        dt2.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                        isExit = true;
                        myTrans.Rollback();
                        return myDataSet;
                    }
                }
                myTrans.Commit();
            }
            catch (System.Exception ex)
            {
                // Points back to the DataSet created at the start before clearing it, because the
                // call above may have replaced myDataSet with the procedure's result.
                myDataSet = myDataTable.DataSet;
                myDataSet.Clear();
                myDataTable.Columns.Clear();
                myDataTable.Columns.Add();
                if (isExit == true)
                {
                    myDataTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    myTrans.Rollback();
                    myDataTable.Rows.Add(ex.Message);
                    return myDataSet;
                }
            }
            finally
            {
                DataAccess.Close(myConnection);
            }
            return myDataSet;
        }

        /// <summary>
        /// Same transaction pattern as above, calling spWMS_UpdateSowingInfo with parameters built
        /// from the whole dsParameter.
        /// </summary>
        private DataSet ExecWMS_MaterialSowTask(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            bool isExit = false;
            DataTable myDataTable = new DataTable();
            DataSet myDataSet = new DataSet();
            System.Collections.Generic.IList<string> sqlTextIns = new List<string>();
            System.Collections.Generic.IList<string> sqlTextUpd = new List<string>();
            myDataSet.Tables.Add(myDataTable);

            IDbDataParameter[] storedParams = CreateUpdateReceiptDetailParam(optionType, dsParameter, sysLang);

            IDbConnection myConnection = DataAccess.GetConn(connString);
            IDbTransaction myTrans = DataAccess.OpenTrans(myConnection);
            string[] outParameter = new string[1] { "@RetVal" };
            string[] retValue;
            try
            {
                // Result rows or @RetVal "-1" cause a rollback. Otherwise the change is committed
                // and the procedure's own DataSet is returned.
                myDataSet = DataAccess.TranRunProc("spWMS_UpdateSowingInfo", storedParams, myTrans, outParameter, out retValue);
                if (myDataSet.Tables.Count > 0 && myDataSet.Tables[0].Rows.Count > 0)
                {
                    isExit = true;
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    if (retValue[0].ToString() == "-1")
                    {
                        DataTable dt2 = new DataTable();
                        dt2.TableName = "dtCheck";
                        myDataSet.Tables.Clear();
                        if (myDataSet.Tables.Count == 0) { myDataSet.Tables.Add(dt2); }
                        myDataSet.Clear();
                        dt2.Columns.Clear();
                        dt2.Columns.Add();
                        dt2.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                        isExit = true;
                        myTrans.Rollback();
                        return myDataSet;
                    }
                }
                myTrans.Commit();
            }
            catch (System.Exception ex)
            {
                myDataSet = myDataTable.DataSet;
                myDataSet.Clear();
                myDataTable.Columns.Clear();
                myDataTable.Columns.Add();
                if (isExit == true)
                {
                    myDataTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    myTrans.Rollback();
                    myDataTable.Rows.Add(ex.Message);
                    return myDataSet;
                }
            }
            finally
            {
                DataAccess.Close(myConnection);
            }
            return myDataSet;
        }
        /// <summary>
        /// Same transaction pattern, calling spWMS_SavePersGroupInfo with parameters built from the
        /// whole dsParameter.
        /// </summary>
        private DataSet ExecWMS_SavePersGroupInfo(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            bool isExit = false;
            DataTable myDataTable = new DataTable();
            DataSet myDataSet = new DataSet();
            System.Collections.Generic.IList<string> sqlTextIns = new List<string>();
            System.Collections.Generic.IList<string> sqlTextUpd = new List<string>();
            myDataSet.Tables.Add(myDataTable);

            IDbDataParameter[] storedParams = CreateUpdateReceiptDetailParam(optionType, dsParameter, sysLang);

            IDbConnection myConnection = DataAccess.GetConn(connString);
            IDbTransaction myTrans = DataAccess.OpenTrans(myConnection);
            string[] outParameter = new string[1] { "@RetVal" };
            string[] retValue;
            try
            {
                // A successful save returns the procedure's DataSet, whose first table is empty or
                // absent. Callers treat rows in that table as a failure.
                myDataSet = DataAccess.TranRunProc("spWMS_SavePersGroupInfo", storedParams, myTrans, outParameter, out retValue);
                if (myDataSet.Tables.Count > 0 && myDataSet.Tables[0].Rows.Count > 0)
                {
                    isExit = true;
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    if (retValue[0].ToString() == "-1")
                    {
                        DataTable dt2 = new DataTable();
                        dt2.TableName = "dtCheck";
                        myDataSet.Tables.Clear();
                        if (myDataSet.Tables.Count == 0) { myDataSet.Tables.Add(dt2); }
                        myDataSet.Clear();
                        dt2.Columns.Clear();
                        dt2.Columns.Add();
                        dt2.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                        isExit = true;
                        myTrans.Rollback();
                        return myDataSet;
                    }
                }
                myTrans.Commit();
            }
            catch (System.Exception ex)
            {
                myDataSet = myDataTable.DataSet;
                myDataSet.Clear();
                myDataTable.Columns.Clear();
                myDataTable.Columns.Add();
                if (isExit == true)
                {
                    myDataTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    myTrans.Rollback();
                    myDataTable.Rows.Add(ex.Message);
                    return myDataSet;
                }
            }
            finally
            {
                DataAccess.Close(myConnection);
            }
            return myDataSet;
        }
        /// <summary>
        /// Read-only lookup through spWMS_GetPersGroupInfo. Its parameters come from
        /// CreateGrpPersSearchParam, not from the general helper.
        /// </summary>
        private DataSet ExecWMS_GetPersGroupInfo(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // Returns null when optionType does not match the expected operation, and RunProc then
            // receives that null array.
            IDbDataParameter[] myParams = CreateGrpPersSearchParam(optionType, arParameter, sysLang);

            DataSet ds = null;

            try
            {
                ds = DataAccess.RunProc(connString, myParams, "spWMS_GetPersGroupInfo");

            }
            catch (System.Exception ex)
            {
                throw;
            }
            return ds;
        }
        private IDbDataParameter[] CreateGrpPersSearchParam(string optionType, string[] arParameter, string sysLang)
        {
            //确定业务内容参数
            StringBuilder sqlSB = new StringBuilder();
            IDbDataParameter[] myParams = null;
            // Comparing both sides in upper case makes the match ignore case. Any other optionType
            // leaves myParams null.
            if (optionType.ToUpper() == "WMS_GetPersGroupInfo".ToUpper())
            {
                // Needs at least nine entries in arParameter. A shorter array throws
                // IndexOutOfRangeException, and a null entry throws on ToString().
                myParams = new IDbDataParameter[10];
                myParams[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 0, arParameter[0].ToString());
                myParams[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 0, arParameter[1].ToString());
                myParams[2] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 0, arParameter[2].ToString());
                myParams[3] = DataAccess.CreateInParam<string>("@SourceBillNo", DbType.String, 0, arParameter[3].ToString());
                myParams[4] = DataAccess.CreateInParam<string>("@SourceBillType", DbType.String, 0, arParameter[4].ToString());
                myParams[5] = DataAccess.CreateInParam<string>("@GrpPersonnelID", DbType.String, 0, arParameter[5].ToString());
                myParams[6] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 0, arParameter[6].ToString());
                myParams[7] = DataAccess.CreateInParam<string>("@TaskType", DbType.String, 0, arParameter[7].ToString());
                myParams[8] = DataAccess.CreateInParam<string>("@BillTypeID", DbType.String, 0, arParameter[8].ToString());
                // @FormLang is the only parameter given an explicit size. The others pass 0.
                myParams[9] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
            }
            // Null when optionType did not match. Otherwise the array of ten parameters.
            return myParams;
        }
        #endregion

        #region//  //生成领料单
        //判断如果所有出货单都对应生成领料单，如果还有没有对应生成的出货单就返回数据库执行结果
        private string ExecWMS_CheckCreatePLBillWCF(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // Returns "1" only when spWMS_CheckPYPKBill yields a first cell equal to "1". Any
            // other outcome gives "0", including a null DataSet, no tables, no rows or a different
            // value. Exceptions are rethrown.
            IDbDataParameter[] myParams =CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet ds = null;
            try
            {
                ds = DataAccess.RunProc(connString, myParams, "spWMS_CheckPYPKBill");
                // The checks run left to right, so the cell is read only after a table and a row
                // are known to exist.
                if (ds != null && ds.Tables.Count>0 && ds.Tables[0].Rows.Count>0 && ds.Tables[0].Rows[0][0].ToString() == "1")
                {
                    return "1";
                }
            }
            catch (System.Exception ex)
            {
                throw;
            }
            return "0";
        }

        /// <summary>
        /// Loads the adjustment detail lines from table 0 and the size quantities from table 1 into
        /// two temporary tables in one SQL batch. It then calls spWMS_CreatePYPKBill on the same
        /// transaction, with the usual rollback checks.
        /// </summary>
        private DataSet ExecWMS_CreatePLBillWCF(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            bool isExit = false;
            DataTable myDataTable = new DataTable();
            DataSet myDataSet = new DataSet();
            System.Collections.Generic.IList<string> sqlTextIns = new List<string>();
            System.Collections.Generic.IList<string> sqlTextUpd = new List<string>();
            System.Collections.Generic.IList<string> sqlList = new List<string>();//这里面是插入跟新除了存储过程  主要为了单据事物控制
            StringBuilder sqlSB = new StringBuilder();
            myDataSet.Tables.Add(myDataTable);

            // The procedure parameters come from the first row of table 0 only. If table 0 is
            // empty, this throws before any connection is opened.
            IDbDataParameter[] storedParams = CreateUpdateConfirmParam(optionType, dsParameter.Tables[0].Rows[0], sysLang);
            sqlSB.Clear();
            // Both CREATE statements and every INSERT are appended to the same builder without
            // clearing it, so they form one batch string.
            sqlSB.Append(" Create Table #Wms_SizeAdjustSize(Sequence varchar(10), MaterialID nvarchar(40), SizeID nvarchar(20), Qty numeric(24,6)) ");
            sqlSB.Append(" Create Table #Wms_SizeAdjustDetail(Sequence varchar(10),AdjustType varchar(20), MaterialID nvarchar(40),MaterialCode nvarchar(40),MaterialShortName nvarchar(200),UnitID varchar(40), ProfitQty numeric(24,6),LossQty  numeric(24,6),Remark nvarchar(250)) ");
            // Each table-0 row adds one INSERT ... SELECT of literal values into the detail table.
            // ProfitQty and LossQty are written through SqlNumber, unquoted.
            foreach (DataRow DtRow in dsParameter.Tables[0].Rows)
            {
                sqlSB.Append(" Insert Into #Wms_SizeAdjustDetail(Sequence,AdjustType, MaterialID, MaterialCode, MaterialShortName, UnitID, ProfitQty, LossQty, Remark) ");
                sqlSB.Append(" Select '" + SqlText(DtRow["Sequence"]) + "' Sequence ,'" + SqlText(DtRow["AdjustType"]) + "' AdjustType,'" + SqlText(DtRow["MaterialID"]) + "' MaterialID ,");
                sqlSB.Append("  '" + SqlText(DtRow["MaterialCode"]) + "' MaterialCode ,");
                sqlSB.Append("  '" + SqlText(DtRow["MaterialShortName"]) + "' MaterialShortName ,");
                sqlSB.Append("  '" + SqlText(DtRow["UnitID"]) + "' UnitID ,");
                sqlSB.Append(SqlNumber(DtRow["ProfitQty"]) + " ProfitQty ," + SqlNumber(DtRow["LossQty"]) + " LossQty ,");
                sqlSB.Append(" '" + SqlText(DtRow["Remark"]) + "' Remark ");
            }
            // Each table-1 row adds one size line. Rows are linked to their detail lines only by
            // the Sequence and MaterialID values they carry.
            foreach (DataRow DtRow in dsParameter.Tables[1].Rows)
            {
                sqlSB.Append(" Insert Into #Wms_SizeAdjustSize(Sequence, MaterialID, SizeID, Qty) ");
                sqlSB.Append(" Select '" + SqlText(DtRow["Sequence"]) + "' Sequence ,'" + SqlText(DtRow["MaterialID"]) + "' MaterialID ,");
                sqlSB.Append("'" + SqlText(DtRow["SizeID"]) + "' SizeID," + SqlNumber(DtRow["Qty"]) + " Qty ");
            }

            // The connection opens only after the whole batch is built, so a bad or missing column
            // throws before any database work starts.
            IDbConnection myConnection = DataAccess.GetConn(connString);
            IDbTransaction myTrans = DataAccess.OpenTrans(myConnection);
            string[] outParameter = new string[1] { "@RetVal" };
            string[] retValue;
            try
            {


                // The whole batch is added as one list entry, so table creation and all inserts
                // run as one statement on the transaction before the procedure call.
                sqlList.Add(sqlSB.ToString());
                DataAccess.TranExecuteNonQuery(myTrans, sqlList);
                // Runs on the same connection and transaction as the batch above, which puts the
                // temporary tables created there on the session the procedure runs in.
                myDataSet = DataAccess.TranRunProc("spWMS_CreatePYPKBill", storedParams, myTrans, outParameter, out retValue);
                if (myDataSet.Tables.Count > 0 && myDataSet.Tables[0].Rows.Count > 0)
                {
                    isExit = true;
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    if (retValue[0].ToString() == "-1")
                    {
                        DataTable dt2 = new DataTable();
                        dt2.TableName = "dtCheck";
                        myDataSet.Tables.Clear();
                        if (myDataSet.Tables.Count == 0) { myDataSet.Tables.Add(dt2); }
                        myDataSet.Clear();
                        dt2.Columns.Clear();
                        dt2.Columns.Add();
                        dt2.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                        isExit = true;
                        myTrans.Rollback();
                        return myDataSet;
                    }
                }
                myTrans.Commit();
            }
            catch (System.Exception ex)
            {
                myDataSet = myDataTable.DataSet;
                myDataSet.Clear();
                myDataTable.Columns.Clear();
                myDataTable.Columns.Add();
                if (isExit == true)
                {
                    myDataTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    myTrans.Rollback();
                    myDataTable.Rows.Add(ex.Message);
                    return myDataSet;
                }
            }
            finally
            {
                DataAccess.Close(myConnection);
            }
            return myDataSet;
        }
        #endregion

        #region //调整单
        /// <summary>
        /// Moves one adjustment bill's AdjustStatus from '1' to '2'. arParameter[0] is the
        /// CompanyID and arParameter[1] is the BillNo.
        /// </summary>
        private DataSet ExecWMS_SizeAdjustPLStatus(string connString, string optionType, string sysLang, string[] arParameter)
        {
            bool isExit = false;
            DataTable myDataTable = new DataTable();
            DataSet myDataSet = new DataSet();
            System.Collections.Generic.IList<string> sqlTextIns = new List<string>();
            System.Collections.Generic.IList<string> sqlTextUpd = new List<string>();
            System.Collections.Generic.IList<string> sqlList = new List<string>();//这里面是插入跟新除了存储过程  主要为了单据事物控制
            StringBuilder sqlSB = new StringBuilder();
            myDataSet.Tables.Add(myDataTable);

            sqlSB.Clear();
            sqlSB.Append(" Update Wms_Inv_SizeAdjustMaster Set AdjustStatus  = '2' ");
            // The AdjustStatus = '1' condition means that a bill in any other status is left
            // unchanged. The UPDATE then affects no rows and no error is raised.
            sqlSB.Append(" Where CompanyID = '" + SqlText(arParameter[0]) + "' and BillNo = '" + SqlText(arParameter[1]) + "' and  AdjustStatus  = '1' ");
            sqlList.Add(sqlSB.ToString());
            IDbConnection myConnection = DataAccess.GetConn(connString);
            IDbTransaction myTrans = DataAccess.OpenTrans(myConnection);
            try
            {
                DataAccess.TranExecuteNonQuery(myTrans, sqlList);
                myTrans.Commit();
            }
            catch (System.Exception ex)
            {
                myDataSet.Clear();
                myDataTable.Columns.Clear();
                myDataTable.Columns.Add();
                if (isExit == true)
                {
                    myDataTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    myTrans.Rollback();
                    myDataTable.Rows.Add(ex.Message);
                    return myDataSet;
                }
            }
            finally
            {
                DataAccess.Close(myConnection);
            }
            return myDataSet;
        }

        /// <summary>
        /// Same transaction pattern, calling spWMS_UpdateInvSizeAdjust with parameters built from
        /// the string array.
        /// </summary>
        private DataSet ExecWMS_UpdateSizeAdjustStorer(string connString, string optionType, string sysLang, string[] arParameter)
        {
            bool isExit = false;
            DataTable myDataTable = new DataTable();
            DataSet myDataSet = new DataSet();
            System.Collections.Generic.IList<string> sqlTextIns = new List<string>();
            System.Collections.Generic.IList<string> sqlTextUpd = new List<string>();
            myDataSet.Tables.Add(myDataTable);

            // Parameters are built before the connection opens, so an error in the helper reaches
            // the caller as an exception.
            IDbDataParameter[] storedParams = CreateUpdateParam(optionType, arParameter, sysLang);

            IDbConnection myConnection = DataAccess.GetConn(connString);
            IDbTransaction myTrans = DataAccess.OpenTrans(myConnection);
            string[] outParameter = new string[1] { "@RetVal" };
            string[] retValue;
            try
            {
                myDataSet = DataAccess.TranRunProc("spWMS_UpdateInvSizeAdjust", storedParams, myTrans, outParameter, out retValue);
                if (myDataSet.Tables.Count > 0 && myDataSet.Tables[0].Rows.Count > 0)
                {
                    isExit = true;
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    if (retValue[0].ToString() == "-1")
                    {
                        DataTable dt2 = new DataTable();
                        dt2.TableName = "dtCheck";
                        myDataSet.Tables.Clear();
                        if (myDataSet.Tables.Count == 0) { myDataSet.Tables.Add(dt2); }
                        myDataSet.Clear();
                        dt2.Columns.Clear();
                        dt2.Columns.Add();
                        dt2.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                        isExit = true;
                        myTrans.Rollback();
                        return myDataSet;
                    }
                }
                myTrans.Commit();
            }
            catch (System.Exception ex)
            {
                myDataSet = myDataTable.DataSet;
                myDataSet.Clear();
                myDataTable.Columns.Clear();
                myDataTable.Columns.Add();
                if (isExit == true)
                {
                    myDataTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    myTrans.Rollback();
                    myDataTable.Rows.Add(ex.Message);
                    return myDataSet;
                }
            }
            finally
            {
                DataAccess.Close(myConnection);
            }
            return myDataSet;
        }
        #endregion

        #region//PDA领料生产批量生成出货任务统一配置人
        /// <summary>
        /// Read-only call to spWMS_GetBatchSelPersGroupInfo. No transaction is used, and exceptions
        /// propagate to the caller.
        /// </summary>
        private DataSet ExecWMS_GetBatchSelPersGroupInfo(string connString, string optionType, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] myParams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet ds = null;

            try
            {
                ds = DataAccess.RunProc(connString, myParams, "spWMS_GetBatchSelPersGroupInfo");

            }
            catch (System.Exception ex)
            {
                throw;
            }
            return ds;
        }

        /// <summary>
        /// Same transaction pattern, calling spWMS_SaveBatchSelPersGroupInfo with parameters built
        /// from the string array rather than a DataSet.
        /// </summary>
        private DataSet ExecWMS_SaveBatchSelPersGroupInfo(string connString, string optionType, string sysLang, string[] arParameter)
        {
            bool isExit = false;
            DataTable myDataTable = new DataTable();
            DataSet myDataSet = new DataSet();
            System.Collections.Generic.IList<string> sqlTextIns = new List<string>();
            System.Collections.Generic.IList<string> sqlTextUpd = new List<string>();
            myDataSet.Tables.Add(myDataTable);

            IDbDataParameter[] storedParams = CreateUpdateParam(optionType, arParameter, sysLang);

            IDbConnection myConnection = DataAccess.GetConn(connString);
            IDbTransaction myTrans = DataAccess.OpenTrans(myConnection);
            string[] outParameter = new string[1] { "@RetVal" };
            string[] retValue;
            try
            {
                // Result rows or @RetVal "-1" roll the save back. Otherwise it commits, and the
                // procedure's DataSet is returned.
                myDataSet = DataAccess.TranRunProc("spWMS_SaveBatchSelPersGroupInfo", storedParams, myTrans, outParameter, out retValue);
                if (myDataSet.Tables.Count > 0 && myDataSet.Tables[0].Rows.Count > 0)
                {
                    isExit = true;
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    if (retValue[0].ToString() == "-1")
                    {
                        DataTable dt2 = new DataTable();
                        dt2.TableName = "dtCheck";
                        myDataSet.Tables.Clear();
                        if (myDataSet.Tables.Count == 0) { myDataSet.Tables.Add(dt2); }
                        myDataSet.Clear();
                        dt2.Columns.Clear();
                        dt2.Columns.Add();
                        dt2.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                        isExit = true;
                        myTrans.Rollback();
                        return myDataSet;
                    }
                }
                myTrans.Commit();
            }
            catch (System.Exception ex)
            {
                myDataSet = myDataTable.DataSet;
                myDataSet.Clear();
                myDataTable.Columns.Clear();
                myDataTable.Columns.Add();
                if (isExit == true)
                {
                    myDataTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    myTrans.Rollback();
                    myDataTable.Rows.Add(ex.Message);
                    return myDataSet;
                }
            }
            finally
            {
                DataAccess.Close(myConnection);
            }
            return myDataSet;
        }
        #endregion



        #region//专配->箱式部

        /// <summary>
        /// Same transaction pattern, calling spWMS_MaterialStorerMvCn with parameters built from
        /// the whole dsParameter.
        /// </summary>
        private DataSet ExecWMS_MaterialStorerMvCn(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            bool isExit = false;
            DataTable myDataTable = new DataTable();
            DataSet myDataSet = new DataSet();
            System.Collections.Generic.IList<string> sqlTextIns = new List<string>();
            System.Collections.Generic.IList<string> sqlTextUpd = new List<string>();
            myDataSet.Tables.Add(myDataTable);

            IDbDataParameter[] storedParams = CreateUpdateReceiptDetailParam(optionType, dsParameter, sysLang);

            IDbConnection myConnection = DataAccess.GetConn(connString);
            IDbTransaction myTrans = DataAccess.OpenTrans(myConnection);
            string[] outParameter = new string[1] { "@RetVal" };
            string[] retValue;
            try
            {
                // The procedure's first table decides the outcome: any rows there cause a rollback
                // and are returned to the caller.
                myDataSet = DataAccess.TranRunProc("spWMS_MaterialStorerMvCn", storedParams, myTrans, outParameter, out retValue);
                if (myDataSet.Tables.Count > 0 && myDataSet.Tables[0].Rows.Count > 0)
                {
                    isExit = true;
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    if (retValue[0].ToString() == "-1")
                    {
                        DataTable dt2 = new DataTable();
                        dt2.TableName = "dtCheck";
                        myDataSet.Tables.Clear();
                        if (myDataSet.Tables.Count == 0) { myDataSet.Tables.Add(dt2); }
                        myDataSet.Clear();
                        dt2.Columns.Clear();
                        dt2.Columns.Add();
                        dt2.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                        isExit = true;
                        myTrans.Rollback();
                        return myDataSet;
                    }
                }
                myTrans.Commit();
            }
            catch (System.Exception ex)
            {
                myDataSet = myDataTable.DataSet;
                myDataSet.Clear();
                myDataTable.Columns.Clear();
                myDataTable.Columns.Add();
                if (isExit == true)
                {
                    myDataTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    myTrans.Rollback();
                    myDataTable.Rows.Add(ex.Message);
                    return myDataSet;
                }
            }
            finally
            {
                DataAccess.Close(myConnection);
            }
            return myDataSet;
        }
        #endregion


        #region //订制
        /// <summary>
        /// Same transaction pattern, calling spWMS_MaterialPickTask_Cust with parameters built from
        /// the whole dsParameter.
        /// </summary>
        private DataSet ExecWMS_MaterialPickTask_Cust(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            bool isExit = false;
            DataTable myDataTable = new DataTable();
            DataSet myDataSet = new DataSet();
            System.Collections.Generic.IList<string> sqlTextIns = new List<string>();
            System.Collections.Generic.IList<string> sqlTextUpd = new List<string>();
            myDataSet.Tables.Add(myDataTable);

            IDbDataParameter[] storedParams = CreateUpdateReceiptDetailParam(optionType, dsParameter, sysLang);

            IDbConnection myConnection = DataAccess.GetConn(connString);
            IDbTransaction myTrans = DataAccess.OpenTrans(myConnection);
            string[] outParameter = new string[1] { "@RetVal" };
            string[] retValue;
            try
            {
                // On failure, the caller gets either the procedure's own rows or a one-cell
                // "dtCheck" table produced from @RetVal "-1".
                myDataSet = DataAccess.TranRunProc("spWMS_MaterialPickTask_Cust", storedParams, myTrans, outParameter, out retValue);
                if (myDataSet.Tables.Count > 0 && myDataSet.Tables[0].Rows.Count > 0)
                {
                    isExit = true;
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    if (retValue[0].ToString() == "-1")
                    {
                        DataTable dt2 = new DataTable();
                        dt2.TableName = "dtCheck";
                        myDataSet.Tables.Clear();
                        if (myDataSet.Tables.Count == 0) { myDataSet.Tables.Add(dt2); }
                        myDataSet.Clear();
                        dt2.Columns.Clear();
                        dt2.Columns.Add();
                        dt2.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                        isExit = true;
                        myTrans.Rollback();
                        return myDataSet;
                    }
                }
                myTrans.Commit();
            }
            catch (System.Exception ex)
            {
                myDataSet = myDataTable.DataSet;
                myDataSet.Clear();
                myDataTable.Columns.Clear();
                myDataTable.Columns.Add();
                if (isExit == true)
                {
                    myDataTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    myTrans.Rollback();
                    return myDataSet;
                }
                else
                {
                    myTrans.Rollback();
                    myDataTable.Rows.Add(ex.Message);
                    return myDataSet;
                }
            }
            finally
            {
                DataAccess.Close(myConnection);
            }
            return myDataSet;
        }

        #endregion

        #region//盘点表锁定检查  针对完全正确差异单就不检查了 不算出 因为不过账的
        /// <summary>
        /// Read-only call to spWMS_CheckPickTask. It returns the procedure's DataSet for the caller
        /// to inspect.
        /// </summary>
        private DataSet ExecWMS_CheckPickTask(string connString, string optionType, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] myParams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet ds = null;

            try
            {
                // No transaction is opened. Any exception is rethrown to the caller unchanged.
                ds = DataAccess.RunProc(connString, myParams, "spWMS_CheckPickTask");

            }
            catch (System.Exception ex)
            {
                throw;
            }
            return ds;
        }

        #endregion



    }
}
