/*
 * Implements warehouse receipt, inspection and outbound operations for AlraTia_ScanPublic by
 * running stored procedures and generated SQL inside database transactions. ExecEspecialOperate
 * routes two operation names to their handlers. The private Exec* methods either run one procedure
 * and turn a "-1" @RetVal or an exception into a one-column message table, or load caller rows
 * into session temp tables that the following procedure reads on the same transaction. The
 * outbound path handles each master row in its own transaction and collects errors in a shared
 * result table. ToSqlText and ToSqlNumber turn values into SQL literals for the generated
 * statements.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using DBACCESS;
using LgcPUB;
using System.Globalization;
using Newtonsoft.Json;
using System.Resources;

namespace AlraTia
{
    public partial class AlraTia_ScanPublic : AlraTia_Base
    {
        /// <summary>
        /// Routes a special operation by name, comparing case-insensitively through ToUpper, so
        /// "wms_rechECKboxmaster" also matches; returns "-1" for unusable input and throws on an
        /// unknown name.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            // The parameter array is checked first, so a null or empty array returns "-1" for
            // every operation name, even an unknown one.
            if (arParameter == null || arParameter.Length == 0)
            {
                return "-1";
            }
            else if (optionType.ToUpper() == "spWMS_Inv_StorerMove2".ToUpper())
            {
                // Both handlers read dsParameter.Tables[0], so a missing or table-less DataSet is
                // rejected here with "-1" rather than failing inside the handler.
                if (dsParameter == null || dsParameter.Tables.Count == 0)
                {
                    return "-1";
                }
                return spWMS_Inv_StorerMove2(connString, sysLang, arParameter, dsParameter);
            }
            else if (optionType.ToUpper() == "Wms_ReCheckBoxMaster".ToUpper())
            {
                if (dsParameter == null || dsParameter.Tables.Count == 0)
                {
                    return "-1";
                }
                // Returns the handler's string unchanged: "" on success or the exception message
                // on failure.
                return updateWms_ReCheckBoxMaster(connString, sysLang, arParameter, dsParameter);
            }

            else
            {
                // Any operation name not matched above ends up here; the message includes the name
                // that was received.
                Exception ex = new Exception("错误的标签!07" + optionType);
                throw ex;
            }
        }

        /// <summary>
        /// 更新出库单价
        /// </summary>
        /// <returns></returns>
        private DataSet ExecWMS_UpdateReceiptDetail(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            // blnCancel is set just before a deliberate rollback, so the catch uses the
            // ckSaveBill2ResultDataSet text only when an exception is raised after that point.
            bool blnCancel = false;
            DataTable dTable = new DataTable();
            DataSet dsMain = new DataSet();
            dsMain.Tables.Add(dTable);

            IList<string> SqlNon = new List<string>();
            IList<string> SqlPrc = new List<string>();

            // Parameters are built for the name "spWMS_UpdateReceiptDetail", while the procedure
            // executed below is the one named by optionType.
            IDbDataParameter[] prams = CreateUpdateReceiptDetailParam("spWMS_UpdateReceiptDetail", dsParameter, sysLang);

            IDbConnection cnn = DataAccess.GetConn(connString);
            IDbTransaction ts = DataAccess.OpenTrans(cnn);
            // TranRunProc fills arrRetValues in the same order as these names, so arrRetValues[0]
            // holds @RetVal.
            string[] arrRetValParam = { "@RetVal" };
            string[] arrRetValues;

            try
            {
                dsMain = DataAccess.TranRunProc(optionType, prams, ts, arrRetValParam, out arrRetValues);

                // "-1" in @RetVal marks a failed save: whatever the procedure returned is
                // discarded and replaced by one table, dtCheck, with a single default-named column
                // and one row holding the ckSaveError text.
                if (arrRetValues[0].ToString() == "-1")
                {
                    System.Data.DataTable dt = new System.Data.DataTable();
                    dt.TableName = "dtCheck";

                    // After Tables.Clear the count is zero, so dtCheck always becomes the only
                    // table in the returned set.
                    dsMain.Tables.Clear();
                    if (dsMain.Tables.Count == 0)
                    {
                        dsMain.Tables.Add(dt);
                    }

                    dsMain.Clear();
                    dt.Columns.Clear();
                    dt.Columns.Add();
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                    blnCancel = true;
                    ts.Rollback();
                    return dsMain;
                }
                // Only reached when @RetVal is not "-1"; the procedure's own result set is then
                // returned as the caller's data.
                ts.Commit();
            }
            catch (Exception ex)
            {
                // dTable was added to the DataSet built at the start, so dTable.DataSet gets that
                // set back even though dsMain may have been replaced by the procedure's result.
                dsMain = dTable.DataSet;
                dsMain.Clear();
                dTable.Columns.Clear();
                // The error table has one column with the default name Column1, and the single row
                // added below carries the message.
                dTable.Columns.Add();
                if (blnCancel == true)
                {
                    dTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    ts.Rollback();
                    return dsMain;
                }
                else
                {
                    ts.Rollback();
                    dTable.Rows.Add(ex.Message);
                    return dsMain;
                }
            }
            finally
            {
                DataAccess.Close(cnn);
            }


            return dsMain;
        }

        /// <summary>
        /// 执行来料检验单
        /// </summary>
        /// <returns></returns>
        #region 执行来料检验单
        private DataSet ExecWMS_MaterialRecConfirm(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            // Same result conventions as ExecWMS_UpdateReceiptDetail, but an error-style bill
            // procedure runs first in the same transaction.
            bool blnCancel = false;
            DataTable dTable = new DataTable();
            DataSet dsMain = new DataSet();
            dsMain.Tables.Add(dTable);

            IList<string> SqlNon = new List<string>();
            IList<string> SqlPrc = new List<string>();

            IDbDataParameter[] prams;
            // With no master rows there is nothing to confirm, so the one empty table is returned
            // without opening a connection.
            if (dsParameter.Tables[0].Rows.Count == 0)
            {
                return dsMain;
            }
            // Both procedures below receive this same parameter array.
            prams = CreateUpdateReceiptDetailParam(optionType, dsParameter, sysLang);
            System.Data.IDbConnection cnn = DataAccess.GetConn(connString);
            System.Data.IDbTransaction ts = DataAccess.OpenTrans(cnn);
            string[] arrRetValParam = { "@RetVal" };
            string[] arrRetValues;
            try
            {
                //先生成错码档
                dsMain = DataAccess.TranRunProc("spWMS_CreateErrorStyleRecBill", prams, ts, arrRetValParam, out arrRetValues);
                // Any row returned by spWMS_CreateErrorStyleRecBill counts as a blocking result:
                // the transaction is rolled back and those rows go back to the caller instead of
                // running the confirm procedure.
                if (dsMain.Tables.Count > 0 && dsMain.Tables[0].Rows.Count > 0)
                {
                    blnCancel = true;
                    ts.Rollback();
                    return dsMain;
                }


                // Runs the procedure named by optionType only after the error-style check returned
                // no rows.
                dsMain = DataAccess.TranRunProc(optionType, prams, ts, arrRetValParam, out arrRetValues);






                // A "-1" @RetVal is turned into the dtCheck message table exactly as in
                // ExecWMS_UpdateReceiptDetail.
                if (arrRetValues[0].ToString() == "-1")
                {
                    System.Data.DataTable dt = new System.Data.DataTable();
                    dt.TableName = "dtCheck";

                    dsMain.Tables.Clear();
                    if (dsMain.Tables.Count == 0)
                    {
                        dsMain.Tables.Add(dt);
                    }

                    dsMain.Clear();
                    dt.Columns.Clear();
                    dt.Columns.Add();
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                    blnCancel = true;

                    ts.Rollback();
                    return dsMain;
                }
                // Commits both procedures together, so the confirm procedure's changes are kept
                // only when the error-style check passed.
                ts.Commit();




            }
            catch (Exception ex)
            {
                dsMain = dTable.DataSet;
                dsMain.Clear();
                dTable.Columns.Clear();
                dTable.Columns.Add();
                if (blnCancel == true)
                {
                    dTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    ts.Rollback();
                    return dsMain;
                }
                else
                {
                    ts.Rollback();
                    dTable.Rows.Add(ex.Message);
                    return dsMain;
                }
            }
            finally
            {
                DataAccess.Close(cnn);
            }
            return dsMain;
        }
        #endregion

        /// <summary>
        /// 执行来料检验单WCF
        /// </summary>
        /// <returns></returns>
        #region 执行来料检验单WCF        
        private DataSet ExecWMS_MaterialRecConfirmWCF(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            // Creates one inventory bill per master row, all in a single transaction: one failing
            // row rolls back the bills already made for earlier rows.
            bool blnCancel = false;
            DataTable dTable = new DataTable();
            DataSet dsMain = new DataSet();
            dsMain.Tables.Add(dTable);

            IList<string> SqlNon = new List<string>();
            IList<string> SqlPrc = new List<string>();

            IDbDataParameter[] prams = null;

            IList<string> vArrListStr = new List<string>();
            StringBuilder vStrBuilder = new StringBuilder();

            IDbConnection cnn = DataAccess.GetConn(connString);
            IDbTransaction ts = DataAccess.OpenTrans(cnn);
            string[] arrRetValParam = { "@RetVal" };
            string[] arrRetValues;

            try
            {
                vStrBuilder.Clear();
                // A # table belongs to the session, so it exists only on this transaction's
                // connection, where spWMS_CreateInvBillData can read it; it is created once,
                // before the loop.
                vStrBuilder.Append(" Create Table #Wms_PickTaskReceiptDetail(ID int, MaterialID nvarchar(40), SizeID nvarchar(20), InQty Int, RemainQty Int) ");
                vArrListStr.Add(vStrBuilder.ToString());
                DataAccess.TranExecuteNonQuery(ts, vArrListStr);


                // Each master row in Tables[0] is matched to its detail rows in Tables[1] by
                // SourceBillNo and SourceBillTypeID.
                foreach (DataRow drMaster in dsParameter.Tables[0].Rows)
                {
                    // Clears the list so the CREATE statement, already executed, is not run again
                    // on each pass.
                    vArrListStr.Clear();

                    // Procedure parameters come from the current master row, not from the whole
                    // DataSet.
                    prams = CreateUpdateConfirmParam(optionType, drMaster, sysLang);

                    // DataTable.Select filter expressions also escape a quote by doubling it, so
                    // ToSqlText can be reused here; a source bill number O'1 becomes 'O''1' in the
                    // filter.
                    DataRow[] vDr = dsParameter.Tables[1].Select(" SourceBillNo = '" + ToSqlText(drMaster["SourceBillNo"]) + "' and SourceBillTypeID = '" + ToSqlText(drMaster["SourceBillTypeID"]) + "'");

                    vStrBuilder.Clear();
                    // Emptying the temp table first means the procedure sees only the current
                    // master's details, never rows left from the previous pass.
                    vStrBuilder.Append(" Delete From #Wms_PickTaskReceiptDetail ");
                    vArrListStr.Add(vStrBuilder.ToString());

                    foreach (DataRow drList in vDr)
                    {
                        vStrBuilder.Clear();
                        vStrBuilder.Append(" Insert into #Wms_PickTaskReceiptDetail(ID, MaterialID, SizeID, InQty, RemainQty) ");
                        // The quoted Sequence text goes into the int ID column and SQL Server
                        // converts it; a quantity that does not parse as a number is inserted as
                        // NULL through ToSqlNumber.
                        vStrBuilder.Append(" Select '" + ToSqlText(drList["Sequence"]) + "','" + drList["MaterialID"].ToString().Replace("'", "''") + "','" +
                            ToSqlText(drList["SizeID"]) + "'," + ToSqlNumber(drList["InQty"]) + "," + ToSqlNumber(drList["RemainQty"]) + " ");

                        vArrListStr.Add(vStrBuilder.ToString());
                    }
                    // For a master with three matching details this runs four statements: one
                    // DELETE and three INSERTs.
                    DataAccess.TranExecuteNonQuery(ts, vArrListStr);
                    dsMain = DataAccess.TranRunProc("spWMS_CreateInvBillData", prams, ts, arrRetValParam, out arrRetValues);
                    // Success needs a result whose first table has a NewBillNo column; a null
                    // result or any other shape rolls back everything and returns that result as
                    // is.
                    if (isNull(dsMain))
                    {
                        blnCancel = true;
                        ts.Rollback();
                        return dsMain;
                    }
                    else if (dsMain.Tables[0].Columns.Contains("NewBillNo"))
                    {
                    }
                    else
                    {
                        blnCancel = true;
                        ts.Rollback();
                        return dsMain;
                    }
                }
                // Commits only after every master row has produced a bill.
                ts.Commit();

            }
            catch (Exception ex)
            {
                dsMain = dTable.DataSet;
                dsMain.Clear();
                dTable.Columns.Clear();
                dTable.Columns.Add();
                if (blnCancel == true)
                {
                    dTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    ts.Rollback();
                    return dsMain;
                }
                else
                {
                    ts.Rollback();
                    dTable.Rows.Add(ex.Message);
                    return dsMain;
                }
            }
            finally
            {
                DataAccess.Close(cnn);
            }


            return dsMain;
        }
        #endregion

        #region 修改状态
        /// <summary>
        /// Marks receipt detail rows with ReceiptStatus '2' for each master row, all in one
        /// transaction.
        /// </summary>
        private DataSet ExecWMS_MaterialRecConfirmStatus(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            bool blnCancel = false;
            DataTable dTable = new DataTable();
            DataSet dsMain = new DataSet();
            dsMain.Tables.Add(dTable);

            IList<string> SqlNon = new List<string>();
            IList<string> SqlPrc = new List<string>();

            IDbDataParameter[] prams = null;

            IList<string> vArrListStr = new List<string>();
            StringBuilder vStrBuilder = new StringBuilder();
            // Statements are built before the connection opens; each master row adds one UPDATE
            // keyed by CompanyID, BillNo, SourceBillNo and SourceBillTypeID.
            foreach (DataRow drMaster in dsParameter.Tables[0].Rows)
            {
                vStrBuilder.Clear();
                vStrBuilder.Append(" Update Wms_PickTaskReceiptDetail Set ReceiptStatus  = '2' ");
                vStrBuilder.Append(" Where CompanyID = '" + ToSqlText(drMaster["CompanyID"]) + "' and BillNo = '" + ToSqlText(drMaster["BillNo"]) + "' ");
                vStrBuilder.Append(" and SourceBillNo = '" + ToSqlText(drMaster["SourceBillNo"]) + "' and SourceBillTypeID = '" + ToSqlText(drMaster["SourceBillTypeID"]) + "' ");
                vArrListStr.Add(vStrBuilder.ToString());
            }

            IDbConnection cnn = DataAccess.GetConn(connString);
            IDbTransaction ts = DataAccess.OpenTrans(cnn);
            try
            {
                DataAccess.TranExecuteNonQuery(ts, vArrListStr);

                // On success the caller receives the one empty table created at the start.
                ts.Commit();
            }
            catch (Exception ex)
            {
                // On failure every UPDATE is rolled back and the returned table carries the
                // exception message in one row.
                dsMain.Clear();
                dTable.Columns.Clear();
                dTable.Columns.Add();
                if (blnCancel == true)
                {
                    dTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    ts.Rollback();
                    return dsMain;
                }
                else
                {
                    ts.Rollback();
                    dTable.Rows.Add(ex.Message);
                    return dsMain;
                }
            }
            finally
            {
                DataAccess.Close(cnn);
            }
            return dsMain;
        }
        #endregion

        /// <summary>
        /// 执行汇入RMIS传统制单作业查询
        /// </summary>
        /// <returns></returns>
        private DataSet ExecWMS_GetPickTaskRecData(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // Parameters come from arParameter through CreateUpdateParam, keyed by optionType.
            IDbDataParameter[] prams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet dsMain = null;
            try
            {
                // Runs outside any transaction; the catch only rethrows, so any exception reaches
                // the caller unchanged.
                dsMain = DataAccess.RunProc(connString, prams, "spWMS_GetPickTaskRecData");

            }
            catch (Exception)
            {
                throw;
            }
            return dsMain;
        }

        /// <summary>
        /// 执行出库单
        /// </summary>
        /// <returns></returns>
        #region 执行出库单

        private DataSet ExecWMS_MaterialOutConfirm(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            // Sets OutStatus to '1' for each master row on both the out-detail and pick-detail
            // tables, in one transaction.
            bool blnCancel = false;
            DataTable dTable = new DataTable();
            DataSet dsMain = new DataSet();
            dsMain.Tables.Add(dTable);

            IList<string> SqlNon = new List<string>();
            IList<string> SqlPrc = new List<string>();

            IList<string> vArrListStr = new List<string>();
            StringBuilder vStrBuilder = new StringBuilder();
            foreach (DataRow drMaster in dsParameter.Tables[0].Rows)
            {
                //明细
                vStrBuilder.Clear();
                // Only rows whose OutStatus is NULL or '0' change, so rows already at '1' or '2'
                // are left as they are.
                vStrBuilder.Append(" Update Wms_PickTaskOutDetail Set OutStatus  = '1' ");
                vStrBuilder.Append(" Where CompanyID = '" + ToSqlText(drMaster["CompanyID"]) + "' and BillNo = '" + ToSqlText(drMaster["BillNo"]) + "' and IsNull(OutStatus,'0')  = '0' ");
                vStrBuilder.Append(" and SourceBillNo = '" + ToSqlText(drMaster["SourceBillNo"]) + "' and SourceBillTypeID = '" + ToSqlText(drMaster["SourceBillTypeID"]) + "' ");
                //仓库需求
                vStrBuilder.Append(" Update Wms_PickTaskPickDetail Set OutStatus  = '1' ");
                vStrBuilder.Append(" Where CompanyID = '" + ToSqlText(drMaster["CompanyID"]) + "' and BillNo = '" + ToSqlText(drMaster["BillNo"]) + "' and IsNull(OutStatus,'0')  = '0' ");
                vStrBuilder.Append(" and SourceBillNo = '" + ToSqlText(drMaster["SourceBillNo"]) + "' and SourceBillTypeID = '" + ToSqlText(drMaster["SourceBillTypeID"]) + "' ");

                vArrListStr.Add(vStrBuilder.ToString());
            }

            IDbConnection cnn = DataAccess.GetConn(connString);
            IDbTransaction ts = DataAccess.OpenTrans(cnn);
            string[] arrRetValParam = { "@RetVal" };
            string[] arrRetValues;

            try
            {
                // Every master's batch runs in this one transaction, so one failure leaves both
                // tables unchanged for all masters.
                DataAccess.TranExecuteNonQuery(ts, vArrListStr);

                ts.Commit();
            }
            catch (Exception ex)
            {
                dsMain.Clear();
                dTable.Columns.Clear();
                dTable.Columns.Add();
                if (blnCancel == true)
                {
                    dTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    ts.Rollback();
                    return dsMain;
                }
                else
                {
                    ts.Rollback();
                    dTable.Rows.Add(ex.Message);
                    return dsMain;
                }
            }
            finally
            {
                DataAccess.Close(cnn);
            }
            return dsMain;
        }
        #endregion


        /// <summary>
        /// 执行返仓出库单WCF
        /// </summary>
        /// <returns></returns>
        #region 执行返仓出库单WCF        
        private DataSet ExecWMS_MaterialOutConfirmWCF(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            //错误信息返回
            DataTable dtResult = DataAccess.ExecDataTableQuery(connString, "SELECT '' ErrorCode, '' ErrorMsg WHERE 1=2");

            // Each master row gets its own connection and transaction in CreateOutBill, so a
            // failure for one source bill does not undo bills already made for others.
            foreach (DataRow drMaster in dsParameter.Tables[0].Rows)
            {
                CreateOutBill(connString, optionType, sysLang, dsParameter, drMaster, dtResult);
            }

            DataSet dsResult = new DataSet();
            dsResult.Tables.Add(dtResult);

            // An empty table in the result means no master row reported an error.
            return dsResult;
        }

        /// <summary>
        /// 制作出库单
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="optionType"></param>
        /// <param name="sysLang"></param>
        /// <param name="dsParameter"></param>
        /// <param name="drMaster"></param>
        private void CreateOutBill(string connString, string optionType, string sysLang, DataSet dsParameter, DataRow drMaster, DataTable dtResult)
        {
            //Master
            string vCompanyID = drMaster["CompanyID"].ToString();
            // OutOperator is passed on as the auditing user if automatic audit runs.
            string vOutOperator = drMaster["OutOperator"].ToString();
            string vSourceBillNo = drMaster["SourceBillNo"].ToString();
            string vSourceBillTypeID = drMaster["SourceBillTypeID"].ToString();

            //执行Hide出库单
            DataSet dsMain = new DataSet();

            IList<string> vArrListStr = new List<string>();
            StringBuilder vStrBuilder = new StringBuilder();

            string[] arrRetValParam = { "@RetVal" };
            string[] arrRetValues;
            IDbDataParameter[] prams = null;
            IDbConnection cnn = DataAccess.GetConn(connString);
            IDbTransaction ts = DataAccess.OpenTrans(cnn);
            try
            {
                //生成TMP表
                vArrListStr.Clear();

                vStrBuilder.Clear();
                // Session temp table read by spWMS_CreateOutBillData on this transaction's
                // connection; it is created fresh because each master row opens its own
                // connection.
                vStrBuilder.Append(" Create Table #Wms_MaterialBoxDetail(ID int, MaterialID nvarchar(40), SizeID nvarchar(20), ShipQty Int, RemainQty Int) ");
                vArrListStr.Add(vStrBuilder.ToString());

                // Detail rows in Tables[1] are matched to this master by SourceBillNo and
                // SourceBillTypeID.
                DataRow[] vDr = dsParameter.Tables[1].Select(" SourceBillNo = '" + ToSqlText(vSourceBillNo) + "' and SourceBillTypeID = '" + ToSqlText(vSourceBillTypeID) + "'");

                vStrBuilder.Clear();
                vStrBuilder.Append(" Delete From #Wms_MaterialBoxDetail ");
                vArrListStr.Add(vStrBuilder.ToString());

                foreach (DataRow drList in vDr)
                {
                    vStrBuilder.Clear();
                    vStrBuilder.Append(" Insert into #Wms_MaterialBoxDetail(ID, MaterialID, SizeID, ShipQty, RemainQty) ");

                    // ShipQty takes the detail's Qty through ToSqlNumber and RemainQty always
                    // starts at 0.
                    vStrBuilder.Append(" Select '" + ToSqlText(drList["Sequence"]) + "','" + drList["MaterialID"].ToString().Replace("'", "''") + "','" +
                        ToSqlText(drList["SizeID"]) + "'," + ToSqlNumber(drList["Qty"]) + ",0");

                    vArrListStr.Add(vStrBuilder.ToString());
                }
                DataAccess.TranExecuteNonQuery(ts, vArrListStr);

                //执行生成主档       
                prams = CreateUpdateConfirmParam(optionType, drMaster, sysLang);  //更新主表SP

                // @RetVal and the first row of the returned table both report the outcome; they
                // are checked separately below.
                dsMain = DataAccess.TranRunProc("spWMS_CreateOutBillData", prams, ts, arrRetValParam, out arrRetValues);

                // Only a "1" in @RetVal leads to the box update and the commit here.
                if (arrRetValues[0] == "1")
                {
                    //更新出货单箱号相关数据
                    if (dsParameter.Tables.Count >= 3)
                    {
                        DataTable dt = dsParameter.Tables[2];

                        // This table is filtered on a column named SourceBillType, while Tables[1]
                        // uses SourceBillTypeID. Setting RowFilter changes the caller's table
                        // view, and that filter stays set after the call until the next master row
                        // replaces it.
                        dt.DefaultView.RowFilter = " SourceBillNo = '" + ToSqlText(vSourceBillNo)
                            + "' and SourceBillType = '" + ToSqlText(vSourceBillTypeID) + "'";

                        // ToTable copies only the rows that pass the filter, so the statements
                        // built next cover this source bill alone.
                        DataTable dt2 = dt.DefaultView.ToTable();

                        List<string> l = AlraTia_Base.GetAllRowSaveSql("#Wms_OutBoxMaster", dt2);

                        //创建临时表
                        DataAccess.TranExecuteNonQuery(ts, "SELECT CompanyID, SourceBillNo, SourceBillType, BoxCode," +
                        "NewSourceBillNo, NewSourceBillType, OutBillNo, OutBillType INTO #Wms_OutBoxMaster FROM Wms_OutBoxMaster WHERE 1 = 2");

                        DataAccess.TranExecuteNonQuery(ts, l);

                        IDbDataParameter[] prams2 =
                        {
                            DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, "")
                        };
                        // spWMS_UpdateOutBoxMaster gets an empty @CompanyID and reads the box rows
                        // from the temp table loaded above.
                        DataAccess.TranRunProc("spWMS_UpdateOutBoxMaster", prams2, ts);
                    }

                    // Commits the bill and box updates together before any automatic audit runs.
                    ts.Commit(); //单据更新提交事务
                }

                if (!isNull(dsMain))
                {
                    // Only the first row of the first returned table is read for ErrorCode,
                    // OutBillNo and OutBillType.
                    DataRow dr = dsMain.Tables[0].Rows[0];
                    if (dr["ErrorCode"].ToString() == "1")
                    {
                        string vOutBillNo = dr["OutBillNo"].ToString();
                        string vOutBillType = dr["OutBillType"].ToString();
                        // Automatic audit runs only when the WM0007 parameter for this company
                        // reads exactly "1"; a missing parameter reads "" and skips it.
                        if (AlraTia_ScanPublic.GetSysPara(connString, vCompanyID, "WM0007") == "1")  //是否自动审核
                        {
                            string strErrorResult = AuditBillAuto(connString, sysLang, vCompanyID, vOutBillNo, vOutBillType, vOutOperator);

                            if (!String.IsNullOrEmpty(strErrorResult))
                            {
                                // An audit error is reported as "-1" with the audit's message; the
                                // bill was already committed above, so it stays.
                                dtResult.Rows.Add(new String[] { "-1", strErrorResult });
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Any ErrorCode other than "1" is copied to the result with its message,
                        // and the transaction is rolled back.
                        dtResult.Rows.Add(new String[] { dr["ErrorCode"].ToString(), dr["ErrorMsg"].ToString() });
                        ts.Rollback();
                        return;
                    }
                }
                else
                {
                    // A null procedure result is reported with code "-1" and a fixed unknown-error
                    // message.
                    dtResult.Rows.Add(new String[] { "-1", "未知错误001:NULL" });
                    ts.Rollback();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are recorded as a "-1" row and not rethrown, so the loop in
                // ExecWMS_MaterialOutConfirmWCF goes on with the next master row.
                dtResult.Rows.Add(new String[] { "-1", ex.Message }); ;
                return;
            }
            finally
            {
                DataAccess.Close(cnn);
            }
        }
        #endregion

        /// <summary>
        /// 修改状态，拣货结束使用的确认
        /// </summary>
        /// <returns></returns>
        private void ExecWMS_MaterialOutConfirmStatus(string connString, string sysLang, DataRow dr)
        {
            // Single-row form of the status update: sets OutStatus '2' for one bill on both detail
            // tables and rethrows on failure instead of returning a message table.
            bool blnCancel = false;
            DataSet dsMain = new DataSet();

            IList<string> SqlNon = new List<string>();
            IList<string> SqlPrc = new List<string>();
            IList<string> vArrListStr = new List<string>();
            StringBuilder vStrBuilder = new StringBuilder();

            // A null row returns at once without opening a connection.
            if (dr != null)
            {
                //明细
                vStrBuilder.Clear();
                // Unlike the '1' update in ExecWMS_MaterialOutConfirm, this has no OutStatus
                // condition, so matching rows move to '2' whatever their current status.
                vStrBuilder.Append(" Update Wms_PickTaskOutDetail Set OutStatus  = '2' ");
                vStrBuilder.Append(" Where CompanyID = '" + ToSqlText(dr["CompanyID"]) + "' and BillNo = '" + ToSqlText(dr["BillNo"]) + "'  ");
                vStrBuilder.Append(" and SourceBillNo = '" + ToSqlText(dr["SourceBillNo"]) + "' and SourceBillTypeID = '" + ToSqlText(dr["SourceBillTypeID"]) + "' ");
                //仓库需求
                vStrBuilder.Append(" Update Wms_PickTaskPickDetail Set OutStatus  = '2' ");
                vStrBuilder.Append(" Where CompanyID = '" + ToSqlText(dr["CompanyID"]) + "' and BillNo = '" + ToSqlText(dr["BillNo"]) + "'  ");
                vStrBuilder.Append(" and SourceBillNo = '" + ToSqlText(dr["SourceBillNo"]) + "' and SourceBillTypeID = '" + ToSqlText(dr["SourceBillTypeID"]) + "' ");

                vArrListStr.Add(vStrBuilder.ToString());
            }
            else
            {
                return;
            }


            IDbConnection cnn = DataAccess.GetConn(connString);
            IDbTransaction ts = DataAccess.OpenTrans(cnn);
            try
            {
                DataAccess.TranExecuteNonQuery(ts, vArrListStr);
                ts.Commit();
            }
            catch (Exception ex)
            {
                // The message table built here is local and dropped; the caller only sees the
                // exception rethrown below, after the rollback.
                dsMain.Clear();
                System.Data.DataTable dt = new System.Data.DataTable();
                dsMain.Tables.Add(dt);
                dt.Columns.Clear();
                dt.Columns.Add();
                if (blnCancel == true)
                {
                    ts.Rollback();
                    return;
                }
                else
                {
                    ts.Rollback();
                    dt.Rows.Add(ex.Message);
                    throw;
                }
            }
            finally
            {
                DataAccess.Close(cnn);
            }
        }

        /// <summary>
        /// 修改状态，拣货结束使用的确认
        /// </summary>
        /// <returns></returns>
        #region 修改状态
        private DataSet ExecWMS_MaterialOutConfirmStatus(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            // DataSet form of the status update: one two-statement batch per master row, all in
            // one transaction, with failures returned as a message table.
            bool blnCancel = false;
            DataSet dsMain = new DataSet();

            IList<string> SqlNon = new List<string>();
            IList<string> SqlPrc = new List<string>();
            IList<string> vArrListStr = new List<string>();
            StringBuilder vStrBuilder = new StringBuilder();

            foreach (DataRow drMaster in dsParameter.Tables[0].Rows)
            {
                //明细
                vStrBuilder.Clear();
                // Sets OutStatus '2' on matching rows whatever their current value.
                vStrBuilder.Append(" Update Wms_PickTaskOutDetail Set OutStatus  = '2' ");
                vStrBuilder.Append(" Where CompanyID = '" + ToSqlText(drMaster["CompanyID"]) + "' and BillNo = '" + ToSqlText(drMaster["BillNo"]) + "'  ");
                vStrBuilder.Append(" and SourceBillNo = '" + ToSqlText(drMaster["SourceBillNo"]) + "' and SourceBillTypeID = '" + ToSqlText(drMaster["SourceBillTypeID"]) + "' ");
                //仓库需求
                vStrBuilder.Append(" Update Wms_PickTaskPickDetail Set OutStatus  = '2' ");
                vStrBuilder.Append(" Where CompanyID = '" + ToSqlText(drMaster["CompanyID"]) + "' and BillNo = '" + ToSqlText(drMaster["BillNo"]) + "'  ");
                vStrBuilder.Append(" and SourceBillNo = '" + ToSqlText(drMaster["SourceBillNo"]) + "' and SourceBillTypeID = '" + ToSqlText(drMaster["SourceBillTypeID"]) + "' ");

                vArrListStr.Add(vStrBuilder.ToString());
            }


            IDbConnection cnn = DataAccess.GetConn(connString);
            IDbTransaction ts = DataAccess.OpenTrans(cnn);
            try
            {
                // All masters are updated together or, on failure, rolled back together.
                DataAccess.TranExecuteNonQuery(ts, vArrListStr);
                ts.Commit();
            }
            catch (Exception ex)
            {
                dsMain.Clear();
                System.Data.DataTable dt = new System.Data.DataTable();
                dsMain.Tables.Add(dt);
                dt.Columns.Clear();
                dt.Columns.Add();
                if (blnCancel == true)
                {
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    ts.Rollback();
                    return dsMain;
                }
                else
                {
                    ts.Rollback();
                    dt.Rows.Add(ex.Message);
                    return dsMain;
                }
            }
            finally
            {
                DataAccess.Close(cnn);
            }
            // On success the returned DataSet has no tables; only the error path adds one.
            return dsMain;
        }
        #endregion


        /// <summary>
        /// 订单作废
        /// </summary>
        /// <returns></returns>
        private DataSet ExecWMS_MaterialOut_BillCancel(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // arParameter must hold at least three entries, read in order as CompanyID, BillNo and
            // BillTypeID; fewer makes the indexing throw before the try.
            IDbDataParameter[] prams = {
                DataAccess.CreateInParam<string>("@CompanyID",  DbType.String, 100, arParameter[0]),
                DataAccess.CreateInParam<string>("@BillNo", DbType.String, 100, arParameter[1]),
                DataAccess.CreateInParam<string>("@BillTypeID", DbType.String, 100, arParameter[2])
        };

            DataSet dsMain = null;
            try
            {
                dsMain = DataAccess.RunProc(connString, prams, "spWMS_BillCancel");

            }
            catch (Exception ex)
            {
                // A failure comes back as data: one table with columns code and msg holding "-101"
                // and the exception message.
                dsMain = new DataSet();
                DataTable dt = new DataTable();
                dt.Columns.Add("code");
                dt.Columns.Add("msg");
                DataRow dr = dt.NewRow();
                dr[0] = "-101";
                dr[1] = ex.Message;
                dt.Rows.Add(dr);
                dsMain.Tables.Add(dt);
            }

            return dsMain;
        }

        /// <summary>
        /// 执行汇入
        /// </summary>
        /// <returns></returns>
        private DataSet ExecWMS_GetPickTaskOutData(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // Same pattern as ExecWMS_GetPickTaskRecData; exceptions go straight to the caller.
            IDbDataParameter[] prams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet dsMain = null;
            try
            {
                dsMain = DataAccess.RunProc(connString, prams, "spWMS_GetPickTaskOutData");

            }
            catch
            {

                throw;
            }
            return dsMain;
        }


        /// <summary>
        /// 执行汇入（2018.08.25/按回库部门汇入）
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="optionType"></param>
        /// <param name="sysLang"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet ExecWMS_GetPickTaskOutData2(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // Takes the same parameters as ExecWMS_GetPickTaskOutData and differs only in the
            // procedure it runs.
            IDbDataParameter[] prams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet dsMain = null;

            try
            {
                dsMain = DataAccess.RunProc(connString, prams, "spWMS_GetPickTaskOutData2");
            }
            catch
            {
                throw;
            }

            return dsMain;
        }


        /// <summary>
        /// 执行综合检验单
        /// </summary>
        /// <returns></returns>
        #region 执行综合检验
        private DataSet ExecWMS_MaterialBoxUp(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            // Runs spWMS_SowingOutBoxDetail in a transaction; a "-1" @RetVal either returns the
            // procedure's quantity details or the generic dtCheck message.
            bool blnCancel = false;
            DataTable dTable = new DataTable();
            DataSet dsMain = new DataSet();
            dsMain.Tables.Add(dTable);

            IList<string> SqlNon = new List<string>();
            IList<string> SqlPrc = new List<string>();

            // Parameters are built for the name in optionType, while the procedure actually
            // executed is spWMS_SowingOutBoxDetail.
            IDbDataParameter[] prams = CreateUpdateReceiptDetailParam(optionType, dsParameter, sysLang);   //原spWMS_SowingOutBoxDetail

            IDbConnection cnn = DataAccess.GetConn(connString);
            IDbTransaction ts = DataAccess.OpenTrans(cnn);
            string[] arrRetValParam = { "@RetVal" };
            string[] arrRetValues;

            try
            {
                dsMain = DataAccess.TranRunProc("spWMS_SowingOutBoxDetail", prams, ts, arrRetValParam, out arrRetValues);

                if (arrRetValues[0].ToString() == "-1")
                {
                    // When the failed procedure returns a first table with a DifQty or StorerQty
                    // column, that table is passed back as is, so the caller sees the quantity
                    // rows rather than a generic message.
                    if (dsMain.Tables.Count > 0)
                    {
                        if (dsMain.Tables[0].Columns.Contains("DifQty"))
                        {
                            blnCancel = true;
                            ts.Rollback();
                            return dsMain;
                        }
                        else if (dsMain.Tables[0].Columns.Contains("StorerQty"))
                        {
                            blnCancel = true;
                            ts.Rollback();
                            return dsMain;
                        }
                    }


                    // Any other "-1" result is replaced by the one-row dtCheck table with the
                    // ckSaveError text.
                    DataTable dt = new System.Data.DataTable();
                    dt.TableName = "dtCheck";

                    dsMain.Tables.Clear();
                    if (dsMain.Tables.Count == 0)
                    {
                        dsMain.Tables.Add(dt);
                    }

                    dsMain.Clear();
                    dt.Columns.Clear();
                    dt.Columns.Add();
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                    blnCancel = true;

                    ts.Rollback();
                    return dsMain;
                }
                ts.Commit();
            }
            catch (Exception ex)
            {
                dsMain = dTable.DataSet;
                dsMain.Clear();
                dTable.Columns.Clear();
                dTable.Columns.Add();
                if (blnCancel == true)
                {
                    dTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    ts.Rollback();
                    return dsMain;
                }
                else
                {
                    ts.Rollback();
                    dTable.Rows.Add(ex.Message);
                    return dsMain;
                }
            }
            finally
            {
                DataAccess.Close(cnn);
            }
            return dsMain;
        }
        #endregion

        /// <summary>
        /// 更新检验BOX箱资料
        /// </summary>
        /// <returns></returns>
        private DataSet ExecWMS_UpdateStyleRecDetail(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            // Same flow as ExecWMS_UpdateReceiptDetail, with spWMS_UpdateStyleRecDetail used both
            // to build the parameters and as the procedure run.
            bool blnCancel = false;
            DataTable dTable = new DataTable();
            DataSet dsMain = new DataSet();
            dsMain.Tables.Add(dTable);

            IList<string> SqlNon = new List<string>();
            IList<string> SqlPrc = new List<string>();

            IDbDataParameter[] prams = CreateUpdateReceiptDetailParam("spWMS_UpdateStyleRecDetail", dsParameter, sysLang);

            IDbConnection cnn = DataAccess.GetConn(connString);
            IDbTransaction ts = DataAccess.OpenTrans(cnn);
            string[] arrRetValParam = { "@RetVal" };
            string[] arrRetValues;

            try
            {
                dsMain = DataAccess.TranRunProc("spWMS_UpdateStyleRecDetail", prams, ts, arrRetValParam, out arrRetValues);

                // A "-1" @RetVal discards the procedure's result and returns the dtCheck message
                // table after a rollback.
                if (arrRetValues[0].ToString() == "-1")
                {
                    System.Data.DataTable dt = new System.Data.DataTable();
                    dt.TableName = "dtCheck";

                    dsMain.Tables.Clear();
                    if (dsMain.Tables.Count == 0)
                    {
                        dsMain.Tables.Add(dt);
                    }

                    dsMain.Clear();
                    dt.Columns.Clear();
                    dt.Columns.Add();
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));
                    blnCancel = true;
                    ts.Rollback();
                    return dsMain;
                }
                ts.Commit();
            }
            catch (Exception ex)
            {
                dsMain = dTable.DataSet;
                dsMain.Clear();
                dTable.Columns.Clear();
                dTable.Columns.Add();
                if (blnCancel == true)
                {
                    dTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    ts.Rollback();
                    return dsMain;
                }
                else
                {
                    ts.Rollback();
                    dTable.Rows.Add(ex.Message);
                    return dsMain;
                }
            }
            finally
            {
                DataAccess.Close(cnn);
            }
            return dsMain;
        }


        /// <summary>
        /// 获取参数预设值
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="CompanyID"></param>
        /// <param name="paraCode"></param>
        /// <returns></returns>
        public static string GetSysPara(string connString, string CompanyID, string paraCode)
        {
            // Reads one parameter value for one company from Sys_ParameterDetail; both values go
            // through ToSqlText before being placed in the text.
            string SQL = "SELECT SysParaValue FROM " +
                "   Sys_ParameterDetail WHERE  CompanyID = '{0}' AND    SysParaCode = '{1}'";

            string sysParaValue = DataAccess.ExecuteScalar<string>(connString, string.Format(SQL
                , ToSqlText(CompanyID), ToSqlText(paraCode)));

            // A value that isNull reports as missing comes back as "", so callers can compare with
            // "1" without a null check.
            if (isNull(sysParaValue))
            {
                return "";
            }
            else
            {
                return sysParaValue;
            }
        }

        /// <summary>
        /// [WMS]22.2 更新RMISQms明细行状态
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="arParameter"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        public static string updateWms_ReCheckBoxMaster(string connString, string sysLang, string[] arParameter, DataSet dsParameter)
        {
            // Loads Tables[0] into #TMP and runs spWMS_UpdateRecCheckDetail in one transaction;
            // returns "" on success or the exception message after a rollback.
            DataTable dt = new DataTable();
            // #TMP has to exist on this transaction's connection before the insert statements and
            // the procedure run, which is why it is created first.
            string SQL = "CREATE TABLE #TMP(BoxCode VARCHAR(40),BillNo VARCHAR(20),MaterialID VARCHAR(40),SizeID VARCHAR(40),RecQty DECIMAL(24,6))";

            dt = dsParameter.Tables[0];

            // Statements are generated from every row of Tables[0], whose columns need to fit the
            // #TMP columns BoxCode, BillNo, MaterialID, SizeID and RecQty.
            List<string> l = AlraTia_Base.GetAllRowSaveSql("#TMP", dt);

            // arParameter must hold at least two entries, CompanyID and Operator;
            // ExecEspecialOperate only checks that it is not empty.
            IDbDataParameter[] prams =
            {
                    DataAccess.CreateInParam<string>("@CompanyID",  DbType.String, 100, arParameter[0]),
                    DataAccess.CreateInParam<string>("@Operator",DbType.String, 100, arParameter[1])
        };
            IDbConnection cnn = DataAccess.GetConn(connString);
            IDbTransaction ts = DataAccess.OpenTrans(cnn);
            try
            {
                DataAccess.TranExecuteNonQuery(ts, SQL);
                DataAccess.TranExecuteNonQuery(ts, l);
                DataAccess.TranRunProc("spWMS_UpdateRecCheckDetail", prams, ts);
                ts.Commit();
            }
            catch (Exception ex)
            {
                ts.Rollback();
                return ex.Message;
            }
            finally
            {
                DataAccess.Close(cnn);
            }

            return "";
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string ToSqlText(object value)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal: O'Neil
            // becomes O''Neil; null gives "", and DBNull also gives "" since its ToString is
            // empty.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 转为SQL数值文本，无法识别时为NULL
        /// </summary>
        private static string ToSqlNumber(object value)
        {
            decimal number;
            // Parses with NumberStyles.Any in the current culture, so under en-US "1,234" gives
            // 1234, while in a comma-decimal culture "12,5" gives 12.5.
            if (value != null && decimal.TryParse(value.ToString(), NumberStyles.Any, CultureInfo.CurrentCulture, out number))
            {
                // The invariant culture always writes a dot as decimal separator, so 12.5 goes
                // into SQL as 12.5 whatever the server culture is.
                return number.ToString(CultureInfo.InvariantCulture);
            }
            // Null, DBNull (empty text) or unparsable text becomes the bare SQL keyword NULL, so
            // it is placed without quotes.
            return "NULL";
        }
    }
}
