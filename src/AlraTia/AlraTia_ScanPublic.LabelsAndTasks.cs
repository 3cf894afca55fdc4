/*
 * Runs warehouse scanning operations against SQL Server through DataAccess, with one private
 * method per operation type. Most methods turn the caller's string array or DataSet into
 * parameters with CreateUpdateParam, CreateUpdateReceiptDetailParam or CreateSearchParam and run
 * one stored procedure. Others build T-SQL text directly, doubling single quotes in every value
 * they embed. Methods that run a procedure inside a transaction commit only when @RetVal is not
 * "-1" (most also require an empty first result table), roll back otherwise, and close the
 * connection in finally. Failures come back as a DataSet whose single-column table holds a
 * message, or as a string; read methods that swallow exceptions return null instead.
 */
using System;
using System.Text;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using DBACCESS;
using System.Resources;
namespace AlraTia
{
    /// <summary>
    /// 盘点作业-公共
    /// </summary>
    public partial class AlraTia_ScanPublic : AlraTia_Base
    {
        #region 根据箱码获取信息 WMS_GetPrintBoxDetail
        private DataSet ExecWMS_GetPrintBoxDetail(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // Chooses the catch block's message: when it is already true the localized
            // ckSaveBill2ResultDataSet text is reported, otherwise the exception's own message.
            bool hasError = false;
            var dt = new DataTable();
            var ds = new DataSet();

            var errorMessage = new List<string>();
            var errorMessageDataSet = new List<string>();


            /// 默认值
            ds.Tables.Add(dt);

            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateUpdateParam(optionType, arParameter, sysLang);

            var conn = DataAccess.GetConn(connString);
            // The transaction lives on the connection that the finally block closes, on every path
            // including the early returns.
            var trans = DataAccess.OpenTrans(conn);

            // TranRunProc fills strResult in the same order as strColumn, so strResult[0] holds
            // the value of the @RetVal output parameter.
            var strColumn = new string[] { "@RetVal" };  //返回值值
            var strResult = new string[1];

            try
            {
                ds = DataAccess.TranRunProc("spWMS_GetPrintBoxDetail", dbParams, trans, strColumn, out strResult);

                // "-1" in @RetVal is the failure signal; the procedure's own tables are then
                // discarded and replaced by one message table.
                if (strResult[0].ToString() == "-1")
                {
                    DataTable dtetp = new DataTable();
                    dtetp.TableName = "dtCheck";

                    // After Clear the count is zero, so dtetp becomes the only table, and the
                    // caller sees a table named dtCheck with one row.
                    ds.Tables.Clear();
                    if (ds.Tables.Count == 0)
                    {
                        ds.Tables.Add(dtetp);
                    }
                    ds.Clear();
                    // Columns.Add() with no name creates a single default column (Column1), which
                    // receives the localized ckSaveError message.
                    dtetp.Columns.Clear();
                    dtetp.Columns.Add();
                    dtetp.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));

                    hasError = true;
                    // Rolling back before returning undoes whatever the procedure wrote; the
                    // finally block still closes the connection.
                    trans.Rollback();
                    return ds;
                }

                // Reached only when @RetVal is not "-1", so the procedure's result is committed
                // and then returned at the end.
                trans.Commit();
            }
            catch (Exception err)
            {
                // Goes back to the original DataSet that owns dt, discarding any partial procedure
                // result, then empties it and gives dt one default column for the message row.
                ds = dt.DataSet;
                ds.Clear();
                dt.Columns.Clear();
                dt.Columns.Add();

                if (hasError)
                {
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    trans.Rollback();
                    return ds;
                }
                trans.Rollback();
                dt.Rows.Add(err.Message);
                return ds;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            // Success path: the procedure's DataSet is returned with its tables as they came back.
            return ds;
        }
        #endregion

        #region 更新产品特征 WMS_UpdateStorerMove
        private DataSet ExecWMS_UpdateStorerMove(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            bool hasError = false;

            DataTable dt = new DataTable();
            DataSet ds = new DataSet();

            var errorMessage = new List<string>();
            var errorMessageDataSet = new List<string>();


            /// 默认值
            ds.Tables.Add(dt);

            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = dbParams = CreateUpdateReceiptDetailParam(optionType, dsParameter, sysLang);

            //上传
            IList<string> insertStringList = new List<string>();
            StringBuilder sbInsert = new StringBuilder();
            List<IDbDataParameter> qtyParams = new List<IDbDataParameter>();
            sbInsert.Clear();
            // The CREATE TABLE is kept as its own statement, entry 0 of insertStringList, so it
            // runs before the insert batch that refers to the table.
            sbInsert.Append(" Create Table #MasterStorerMove(StorerID varchar(60),MaterialID varchar(60),MaterialCode nvarchar(60),MaterialShortName nvarchar(60),SizeID varchar(60),Qty numeric(24,6),NewStorerID varchar(100)) ");
            insertStringList.Add(sbInsert.ToString());
            sbInsert.Clear();
            // Every row appends an INSERT ... SELECT to one batch. Text columns are embedded as
            // literals with single quotes doubled, while DwUpQty goes in as a parameter. Each row
            // needs StorerID, MaterialID, MaterialCode, MaterialShortName, SizeID, DwUpQty and
            // NewStorerID columns.
            foreach (DataRow Dr in dsParameter.Tables[0].Rows)
            {
                sbInsert.Append(" Insert into #MasterStorerMove(StorerID,MaterialID,MaterialCode,MaterialShortName,SizeID,Qty,NewStorerID) ");
                sbInsert.Append(" Select '" + Dr["StorerID"].ToString().Replace("'", "''") + "','" + Dr["MaterialID"].ToString().Replace("'", "''") + "' ");
                // The parameter name uses qtyParams.Count before the Add on the next line, so the
                // SQL text and the parameter line up: the first row uses @DwUpQty0, the third
                // @DwUpQty2.
                sbInsert.Append(" ,'" + Dr["MaterialCode"].ToString().Replace("'", "''") + "','" + Dr["MaterialShortName"].ToString().Replace("'", "''") + "','" + Dr["SizeID"].ToString().Replace("'", "''") + "',@DwUpQty" + qtyParams.Count + ",'" + Dr["NewStorerID"].ToString().Replace("'", "''") + "'");
                // The quantity is sent as a string, so its text must be convertible to the
                // numeric(24,6) Qty column or the insert batch throws.
                qtyParams.Add(DataAccess.CreateInParam<string>("@DwUpQty" + qtyParams.Count, DbType.String, 0, Dr["DwUpQty"].ToString()));
            }
            // All inserts go into one string, so insertStringList has exactly two entries,
            // matching the indexes 0 and 1 used below.
            insertStringList.Add(sbInsert.ToString());


            var conn = DataAccess.GetConn(connString);
            var trans = DataAccess.OpenTrans(conn);

            var strColumn = new string[] { "@RetVal" };  //返回值值
            var strResult = new string[1];

            try
            {
                // Order matters: the table must exist before the insert batch, and both must run
                // on this transaction's connection before the procedure reads #MasterStorerMove.
                DataAccess.TranExecuteNonQuery(trans, insertStringList[0]);
                DataAccess.TranExecuteNonQuery(trans, insertStringList[1], qtyParams.ToArray());

                ds = DataAccess.TranRunProc("spWMS_UpdateStorerMove", dbParams, trans, strColumn, out strResult);

                // Rows in the first returned table are treated as failure output from the
                // procedure: the transaction is rolled back and those rows are returned to the
                // caller as they are.
                if (ds.Tables.Count > 0
                    && ds.Tables[0].Rows.Count > 0
                    )
                {
                    hasError = true;
                    trans.Rollback();
                    return ds;
                }

                // Checked only after the row test, so a "-1" with an empty first table replaces
                // the result with the dtCheck message table.
                if (strResult[0].ToString() == "-1")
                {
                    DataTable dtetp = new DataTable();
                    dtetp.TableName = "dtCheck";

                    ds.Tables.Clear();
                    if (ds.Tables.Count == 0)
                    {
                        ds.Tables.Add(dtetp);
                    }
                    ds.Clear();
                    dtetp.Columns.Clear();
                    dtetp.Columns.Add();
                    dtetp.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));

                    hasError = true;
                    trans.Rollback();
                    return ds;
                }

                trans.Commit();
            }
            catch (Exception err)
            {
                // The DataSet that owns dt comes back here; the procedure's partial result, if
                // any, is dropped.
                ds = dt.DataSet;
                ds.Clear();
                dt.Columns.Clear();
                dt.Columns.Add();

                if (hasError)
                {
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    trans.Rollback();
                    return ds;
                }
                trans.Rollback();
                dt.Rows.Add(err.Message);
                return ds;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            return ds;
        }
        

        private DataSet ExecWMS_UpdateStorerMove2(string connString, string optionType, string sysLang, string[] arParameter, DataSet dsParameter)
        {
            DataTable dt = new DataTable();
            DataSet ds = new DataSet();

            // dt now refers to the caller's table, which supplies the rows for #StorerInvMove.
            dt = dsParameter.Tables[0];
            IDbDataParameter[] dbParams = new IDbDataParameter[8];
            dbParams[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, arParameter[0].ToString());
            dbParams[1] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 20, arParameter[1].ToString());
            dbParams[2] = DataAccess.CreateInParam<string>("@StorerID", DbType.String, 20, arParameter[2].ToString());
            dbParams[3] = DataAccess.CreateInParam<string>("@NewStorerID", DbType.String, 20, arParameter[3].ToString());
            dbParams[4] = DataAccess.CreateInParam<string>("@MoveType", DbType.String, 20, arParameter[4].ToString());
            dbParams[5] = DataAccess.CreateInParam<string>("@PersonnelID", DbType.String, 20, arParameter[5].ToString());
            dbParams[6] = DataAccess.CreateInParam<string>("@Operator", DbType.String, 20, arParameter[6].ToString());
            // @RetVal starts at -1, so if the procedure leaves it unassigned the value read back
            // is still "-1" and the work is rolled back.
            dbParams[7] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int16, 2, -1);

            // All three columns are NOT NULL and Qty is an int, so the statements from
            // GetAllRowSaveSql must supply non-null values that fit these types, or the batch
            // throws and everything is rolled back.
            string strInsert = " CREATE TABLE #StorerInvMove( MaterialID VARCHAR(60) not null, SizeID VARCHAR(60)  not null, Qty int  not null)";

            // The statement list is built before the connection opens and runs as a whole through
            // the TranExecuteNonQuery overload that takes a list.
            List<string> strSaveList = AlraTia_Base.GetAllRowSaveSql("#StorerInvMove", dt);

            var conn = DataAccess.GetConn(connString);
            var trans = DataAccess.OpenTrans(conn);

            var strColumn = new string[] { "@RetVal" };  //返回值值
            var strResult = new string[1];

            try
            {
                DataAccess.TranExecuteNonQuery(trans, strInsert);
                DataAccess.TranExecuteNonQuery(trans, strSaveList);

                ds = DataAccess.TranRunProc("spWMS_UpdateStorerUpDownDetail", dbParams, trans, strColumn, out strResult);

                // On "-1" the procedure's own DataSet is returned unchanged after rollback, so any
                // message must come from the procedure's result.
                if (strResult[0].ToString() == "-1")
                {
                    trans.Rollback();
                    return ds;
                }
                trans.Commit();
            }
            catch (Exception err)
            {
                // Rolls back first, then replaces ds with a new DataSet holding one table, one
                // default column and one row with the exception text.
                trans.Rollback();
                ds = new DataSet();
                ds.Tables.Add().Columns.Add();
                ds.Tables[0].Rows.Add(err.Message);
                return ds;
            }
            finally
            {
                DataAccess.Close(conn);
            }
            return ds;

        }
        
        #endregion

        #region 打印参数设置保存
        /// <summary>
        ///打印参数设置保存
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string ExecEWMS_PrintParamSet(string connString, string[] arParameter)
        {
            // The method ends with "1" after a successful commit, or with the exception message
            // after a rollback.
            string strRetVal = "-1";

            DataTable aDt = new DataTable();

            // arParameter must have at least four entries: [0] company, [1] the value for
            // TypeName, [2] the setting stored in Condition, [3] operator.
            string searchnumber = arParameter[1].ToString();
            string printsetting = arParameter[2].ToString();

            // The existence check runs on its own connection before the transaction opens, looking
            // for the Type = 1 row of this company and operator.
            string searchsql = @"SELECT TOP 1 1 FROM WMS_Set_Config WHERE CompanyID = '{0}' AND Type = 1 AND Operator = '{1}'";
            DataTable searchdt = DataAccess.ExecDataTableQuery(connString, string.Format(searchsql, arParameter[0].ToString().Replace("'", "''"),
                                    arParameter[3].ToString().Replace("'", "''")));

            // When isNull(searchdt) holds, a new Type = 1 row is inserted; otherwise the existing
            // row's Condition is overwritten.
            if (isNull(searchdt))
            {
                // Placeholders {0} company, {1} operator, {2} TypeName and {3} Condition match the
                // argument order of the single Format call below, so either template works with
                // it; the UPDATE leaves {2} unused.
                searchsql = @"INSERT dbo.WMS_Set_Config( CompanyID , Type,TypeName, Condition ,Operator , Remark, ModifyDTM )
VALUES  ( '{0}' ,1, '{2}' , '{3}' ,'{1}','电商仓储打印设置', GETDATE())";
            }//新增信息
            else
            {
                searchsql = @"UPDATE WMS_Set_Config SET Condition = '{3}',ModifyDTM = GETDATE() WHERE CompanyID = '{0}' AND Operator = '{1}' AND Type = 1";
            }
            var conn = DataAccess.GetConn(connString);
            var trans = DataAccess.OpenTrans(conn);

            try
            {
                // Every value is quote-doubled before being formatted into the statement,
                // including the company and operator already escaped separately for the lookup.
                DataAccess.TranExecuteNonQuery(trans, string.Format(searchsql
                             , arParameter[0].ToString().Replace("'", "''")
                             , arParameter[3].ToString().Replace("'", "''")
                             , searchnumber.Replace("'", "''")
                             , printsetting.Replace("'", "''")
                             )
                        );

                trans.Commit();
                strRetVal = "1";
            }
            catch (Exception err)
            {
                trans.Rollback();
                return strRetVal = err.Message;
            }
            finally
            {
                DataAccess.Close(conn);
            }
            return strRetVal;

        }
        #endregion
        
        #region 更新产品条码 WMS_UpdateMaterialBarCode

        /// <summary>
        /// Applies a barcode change for each input row as a batch of UPDATEs, and all batches run
        /// together in one transaction. Each batch stamps ModifyDTM on SD_Mat_Material and
        /// SD_Mat_MaterialParam and writes NewBarCode into SD_Mat_MaterialSize for the row's
        /// MaterialID and SizeID. For the WMS_UpdateMaterialBarCode option it also sets AllowUsed =
        /// 0 on the matching Wms_MaterialSizeBarDetail row. On success the default DataSet with its
        /// empty table is returned.
        /// </summary>
        private DataSet ExecWMS_UpdateMaterialBarCode(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            // hasError is never set to true in this method, so the catch block reports the
            // exception's own message.
            bool hasError = false;

            DataTable dt = new DataTable();
            DataSet ds = new DataSet();

            var errorMessage = new List<string>();
            var errorMessageDataSet = new List<string>();


            /// 默认值
            ds.Tables.Add(dt);

            IList<string> insertStringList = new List<string>();
            StringBuilder sbInsert = new StringBuilder();

            // One batch string per input row; sbInsert is cleared at the top of each pass so
            // batches do not accumulate across rows.
            foreach (DataRow Dr in dsParameter.Tables[0].Rows)
            {
                sbInsert.Clear();
                sbInsert.Append(" Update SD_Mat_Material Set ModifyDTM = GetDate() ");
                sbInsert.Append(" Where MaterialID = '" + Dr["MaterialID"].ToString().Replace("'", "''") + "' ");
                sbInsert.Append(" Update SD_Mat_MaterialParam Set ModifyDTM = GetDate() ");
                sbInsert.Append(" Where MaterialID = '" + Dr["MaterialID"].ToString().Replace("'", "''") + "' ");
                sbInsert.Append(" Update SD_Mat_MaterialSize Set BarCode  = '" + Dr["NewBarCode"].ToString().Replace("'", "''") + "' ");
                sbInsert.Append(" Where MaterialID = '" + Dr["MaterialID"].ToString().Replace("'", "''") + "' and SizeID = '" + Dr["SizeID"].ToString().Replace("'", "''") + "' ");
                // ToUpper on both sides makes the option match case-insensitive; only this option
                // needs the CompanyID, WaveBillNo and Sequence columns on the input rows.
                if (optionType.ToUpper() == ("WMS_UpdateMaterialBarCode").ToUpper())
                {
                    sbInsert.Append(" Update Wms_MaterialSizeBarDetail Set AllowUsed = 0 ");
                    sbInsert.Append(" Where CompanyID = '" + Dr["CompanyID"].ToString().Replace("'", "''") + "' and WaveBillNo = '" + Dr["WaveBillNo"].ToString().Replace("'", "''") + "' ");
                    sbInsert.Append(" and Sequence = '" + Dr["Sequence"].ToString().Replace("'", "''") + "' ");
                }
                insertStringList.Add(sbInsert.ToString());
            }

            var conn = DataAccess.GetConn(connString);
            var trans = DataAccess.OpenTrans(conn);

            try
            {
                // All batches share one transaction, so a failure in any row rolls back every
                // row's updates.
                DataAccess.TranExecuteNonQuery(trans, insertStringList);
                trans.Commit();
            }
            catch (Exception err)
            {
                // ds has not been reassigned here, so clearing it empties the default dt before
                // the message row is added.
                ds.Clear();
                dt.Columns.Clear();
                dt.Columns.Add();

                if (hasError)
                {
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    trans.Rollback();
                    return ds;
                }
                trans.Rollback();
                dt.Rows.Add(err.Message);
                return ds;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            return ds;
        }
        #endregion

        #region 作废订单单据状态同步
        /// <summary>
        /// Sets a new WMS status on one source bill by composing an INSERT into #BillListTable and
        /// handing that text, with the company and language, to AlraTiaPublic.SyncBillWmsStatus.
        /// Nothing is executed here, and that method's return value is passed back unchanged.
        /// </summary>
        private string ExecWmsUpDateOutBillStatus(string connString, string optionType, string sysLang, string[] arParameter)
        {
            string strRetVal = string.Empty;

            string strOrderNo = string.Empty;
            string strBillTypeID = string.Empty;
            string strCompanyID = string.Empty;
            string strWmsStatus = string.Empty;

            // With fewer than four entries the method returns "-1" without touching the database.
            if (arParameter.Length < 4)
            {
                return "-1";
            }
            strCompanyID = arParameter[0].ToString();  //公司编码
            strOrderNo = arParameter[1].ToString();     //订单号
            strBillTypeID = arParameter[2].ToString();  //单据类型
            strWmsStatus = arParameter[3].ToString();  //订单状态

            StringBuilder sbBill = new StringBuilder();
            sbBill.Clear();
            sbBill.Append(" Insert into #BillListTable(CompanyID,Sequence,SourceBillTypeID,SourceBillNo,WmsStatus) ");
            // Builds a single row with a fixed Sequence of '0001'; every value is quote-doubled
            // before it is placed in the literal text.
            sbBill.Append(" Select '" + strCompanyID.Replace("'", "''") + "' CompanyID,'0001' Sequence,'" + strBillTypeID.Replace("'", "''") + "' SourceBillTypeID,'" + strOrderNo.Replace("'", "''") + "' SourceBillNo,'" + strWmsStatus.Replace("'", "''") + "' WmsStatus ");

            // The company is sent both as the first array entry and, quote-escaped, inside the
            // INSERT text.
            strRetVal = AlraTiaPublic.SyncBillWmsStatus(connString, sysLang, new string[] { strCompanyID, sysLang, sbBill.ToString() });

            return strRetVal;
        }
        #endregion

        #region 获取爆旦
        /// <summary>
        /// Read-only call to spWMS_GetMaterialSowingData with CreateUpdateParam parameters; any
        /// exception is swallowed, so a null return is the only sign that the call failed.
        /// </summary>
        private DataSet ExecWMS_GetMaterialSowingData(string connString, string optionType, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet result = null;
            try
            {
                result = DataAccess.RunProc(connString, dbParams, "spWMS_GetMaterialSowingData");
            }
            catch (Exception err)
            {
            }
            return result;
        }
        #endregion

        #region 获取拣货相关单据  WMS_GetTaskProjectBillNo
        /// <summary>
        /// Same pattern for spWMS_GetTaskProjectBillNo: null comes back when RunProc throws.
        /// </summary>
        private DataSet ExecWMS_GetTaskProjectBillNo(string connString, string optionType, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet result = null;
            try
            {
                result = DataAccess.RunProc(connString, dbParams, "spWMS_GetTaskProjectBillNo");
            }
            catch (Exception err)
            {
            }
            return result;
        }
        #endregion

        #region 获取拣货核对数据  WMS_GetPickTaskCheckData
        /// <summary>
        /// Runs spWMS_GetTaskProjectBillNo with parameters built for this optionType; an exception
        /// is swallowed and yields null.
        /// </summary>
        private DataSet ExecWMS_GetPickTaskCheckData(string connString, string optionType, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet result = null;
            try
            {
                result = DataAccess.RunProc(connString, dbParams, "spWMS_GetTaskProjectBillNo");
            }
            catch (Exception err)
            {
            }
            return result;
        }
        #endregion

        #region 检验出库单据是否配货完成 WMS_GetCheckSourceBillNo
        /// <summary>
        /// Runs spWMS_GetTaskProjectSourceBillNo with parameters built for this optionType; null on
        /// an exception.
        /// </summary>
        private DataSet ExecWMS_GetCheckSourceBillNo(string connString, string optionType, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet result = null;
            try
            {
                result = DataAccess.RunProc(connString, dbParams, "spWMS_GetTaskProjectSourceBillNo");
            }
            catch (Exception err)
            {
            }
            return result;
        }
        #endregion

        #region 获取拣货、爆旦来源单据号 WMS_GetTaskProjectSourceBillNo
        /// <summary>
        /// Runs spWMS_GetTaskProjectSourceBillNo; exceptions are swallowed and yield null.
        /// </summary>
        private DataSet ExecWMS_GetTaskProjectSourceBillNo(string connString, string optionType, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet result = null;
            try
            {
                result = DataAccess.RunProc(connString, dbParams, "spWMS_GetTaskProjectSourceBillNo");
            }
            catch (Exception err)
            {
            }
            return result;
        }
        #endregion

        #region 作业查询获取源单
        private DataSet ExecWMS_GetTaskProjectSourceBillNo2(string connString, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] dbParams = new IDbDataParameter[5];
            var CompanyID = arParameter[0].ToString();              //电商公司
            var StockID = arParameter[1].ToString();                //仓库
            var BillTypeID = arParameter[2].ToString();             //单据类型
            var PersonnelID = arParameter[3].ToString();            //人员
            dbParams[0] = DataAccess.CreateInParam<string>("@CompanyID", System.Data.DbType.String, 10, CompanyID);
            dbParams[1] = DataAccess.CreateInParam<string>("@StockID", System.Data.DbType.String, 0, StockID);
            dbParams[2] = DataAccess.CreateInParam<string>("@BillTypeID", System.Data.DbType.String, 20, BillTypeID);
            dbParams[3] = DataAccess.CreateInParam<string>("@PersonnelID", System.Data.DbType.String, 20, PersonnelID);
            dbParams[4] = DataAccess.CreateInParam<string>("@FormLang", System.Data.DbType.String, 2, sysLang);
            try
            {
                return DataAccess.RunProc(connString, dbParams, "spWMS_GetTaskProjectSourceBillNo2");

            }
            catch (Exception err)
            {
                throw err;
            }
        }
        #endregion

        #region 获取产品打印数据 WMS_GetMaterialPrintData
        /// <summary>
        /// Exceptions are rethrown rather than swallowed, so a caller gets either RunProc's DataSet
        /// or an exception, never a null from a caught error.
        /// </summary>
        private DataSet ExecWMS_GetMaterialPrintData(string connString, string optionType, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet result = null;
            try
            {
                result = DataAccess.RunProc(connString, dbParams, "spWMS_GetMaterialPrintData");
            }
            catch (Exception err)
            {
                throw err;
            }
            return result;
        }
        #endregion

        #region 获取箱码打印数据 WMS_GetPrintBoxLabelData
        /// <summary>
        /// Runs spWMS_GetPrintBoxLabelData; exceptions are swallowed and yield null.
        /// </summary>
        private DataSet ExecWMS_GetPrintBoxLabelData(string connString, string optionType, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateUpdateParam(optionType, arParameter, sysLang);

            DataSet result = null;
            try
            {
                result = DataAccess.RunProc(connString, dbParams, "spWMS_GetPrintBoxLabelData");
            }
            catch (Exception err)
            {
            }
            return result;
        }
        #endregion

        #region 作废产品
        private DataSet ExecWMS_DeleteStyleRecDetail(string connString, string optionType, string sysLang, string[] arParameter)
        {
            bool hasError = false;
            var dt = new DataTable();
            var ds = new DataSet();
            /// 默认值
            ds.Tables.Add(dt);

            var errorMessage = new List<string>();
            var errorMessageDataSet = new List<string>();


            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateUpdateParam(optionType, arParameter, sysLang);

            var sqlList = new List<string>();
            StringBuilder sbSQL = new StringBuilder();

            var conn = DataAccess.GetConn(connString);
            var trans = DataAccess.OpenTrans(conn);

            var strColumn = new string[] { "@RetVal" };  //返回值值
            var strResult = new string[1];

            try
            {
                // ds is replaced by the procedure's DataSet; the default dt stays reachable
                // through dt.DataSet for the catch block.
                ds = DataAccess.TranRunProc("spWMS_DeleteStyleRecDetail", dbParams, trans, strColumn, out strResult);

                // Any row in the first table counts as failure, even when @RetVal would have
                // signalled success.
                if (ds.Tables.Count > 0
                    && ds.Tables[0].Rows.Count > 0
                    )
                {
                    hasError = true;
                    trans.Rollback();
                    return ds;
                }

                if (strResult[0].ToString() == "-1")
                {
                    DataTable dtetp = new DataTable();
                    dtetp.TableName = "dtCheck";

                    ds.Tables.Clear();
                    if (ds.Tables.Count == 0)
                    {
                        ds.Tables.Add(dtetp);
                    }
                    ds.Clear();
                    dtetp.Columns.Clear();
                    dtetp.Columns.Add();
                    dtetp.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));

                    hasError = true;
                    trans.Rollback();
                    return ds;
                }

                trans.Commit();
            }
            catch (Exception err)
            {
                ds = dt.DataSet;
                ds.Clear();
                dt.Columns.Clear();
                dt.Columns.Add();

                if (hasError)
                {
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    trans.Rollback();
                    return ds;
                }
                trans.Rollback();
                dt.Rows.Add(err.Message);
                return ds;
            }
            finally
            {
                DataAccess.Close(conn);
            }
            return ds;
        }
        #endregion

        #region 作业查询获取数据 WMS_GetScanTaskSearchData
        /// <summary>
        /// Runs spWMS_GetScanTaskSearchData with parameters from CreateSearchParam; exceptions are
        /// swallowed and yield null.
        /// </summary>
        private DataSet ExecWMS_GetScanTaskSearchData(string connString, string optionType, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateSearchParam(optionType, arParameter, sysLang);

            DataSet result = null;

            try
            {
                result = DataAccess.RunProc(connString, dbParams, "spWMS_GetScanTaskSearchData");

            }
            catch (Exception err)
            {
            }
            return result;

        }

        /// <summary>
        /// Only the WMS_GetScanTaskSearchData option, compared case-insensitively, produces
        /// parameters; any other optionType returns null.
        /// </summary>
        private IDbDataParameter[] CreateSearchParam(string optionType, string[] arParameter, string sysLang)
        {

            StringBuilder sbStr = new StringBuilder();

            IDbDataParameter[] dbParams = null;
            if (optionType.ToUpper() == "WMS_GetScanTaskSearchData".ToUpper())
            {
                // Nine parameters: arParameter indexes 0 to 7 in order (company, bill number, bill
                // type, source bill number, source bill type, box code, material, stock) plus
                // sysLang as @FormLang, so arParameter needs at least eight entries.
                dbParams = new IDbDataParameter[9];
                dbParams[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 100, arParameter[0].ToString());
                dbParams[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 0, arParameter[1].ToString());
                dbParams[2] = DataAccess.CreateInParam<string>("@BillTypeID", DbType.String, 0, arParameter[2].ToString());
                dbParams[3] = DataAccess.CreateInParam<string>("@SourceBillNo", DbType.String, 0, arParameter[3].ToString());
                dbParams[4] = DataAccess.CreateInParam<string>("@SourceBillType", DbType.String, 0, arParameter[4].ToString());
                dbParams[5] = DataAccess.CreateInParam<string>("@BoxCode", DbType.String, 0, arParameter[5].ToString());
                dbParams[6] = DataAccess.CreateInParam<string>("@MaterialID", DbType.String, 0, arParameter[6].ToString());
                dbParams[7] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 0, arParameter[7].ToString());
                dbParams[8] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
            }

            return dbParams;
        }
        #endregion

        #region 拣货 WMS_MaterialPickTask
        /// <summary>
        /// 拣货
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="optionType"></param>
        /// <param name="sysLang"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        private DataSet ExecWMS_MaterialPickTask(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            bool hasError = false;

            DataTable dt = new DataTable();
            DataSet ds = new DataSet();

            var errorMessage = new List<string>();
            var errorMessageDataSet = new List<string>();


            /// 默认值
            ds.Tables.Add(dt);

            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = dbParams = CreateUpdateReceiptDetailParam(optionType, dsParameter, sysLang);

            var conn = DataAccess.GetConn(connString);
            var trans = DataAccess.OpenTrans(conn);

            var strColumn = new string[] { "@RetVal" };  //返回值值
            var strResult = new string[1];

            try
            {

                // Same commit rule as the other transactional methods here: rows in the first
                // result table or a @RetVal of "-1" roll the pick back, and only a row-free result
                // with another @RetVal is committed.
                ds = DataAccess.TranRunProc("spWMS_MaterialPickTask", dbParams, trans, strColumn, out strResult);


                if (ds.Tables.Count > 0
                    && ds.Tables[0].Rows.Count > 0
                    )
                {
                    hasError = true;
                    trans.Rollback();
                    return ds;
                }

                if (strResult[0].ToString() == "-1")
                {
                    DataTable dtetp = new DataTable();
                    dtetp.TableName = "dtCheck";

                    ds.Tables.Clear();
                    if (ds.Tables.Count == 0)
                    {
                        ds.Tables.Add(dtetp);
                    }
                    ds.Clear();
                    dtetp.Columns.Clear();
                    dtetp.Columns.Add();
                    dtetp.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));

                    hasError = true;
                    trans.Rollback();
                    return ds;
                }

                trans.Commit();
            }
            catch (Exception err)
            {
                // Restores the DataSet that owns dt; whether the ckSaveBill2ResultDataSet text or
                // the exception message is written depends on hasError having been set before the
                // throw.
                ds = dt.DataSet;
                ds.Clear();
                dt.Columns.Clear();
                dt.Columns.Add();

                if (hasError)
                {
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    trans.Rollback();
                    return ds;
                }
                trans.Rollback();
                dt.Rows.Add(err.Message);
                return ds;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            return ds;
        }
        #endregion

        #region 完成任务 WMS_SetFinishedTask
        /// <summary>
        /// 完成任务
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="optionType"></param>
        /// <param name="sysLang"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet ExecWMS_SetFinishedTask(string connString, string optionType, string sysLang, string[] arParameter)
        {
            bool hasError = false;

            DataTable dt = new DataTable();
            DataSet ds = new DataSet();

            var errorMessage = new List<string>();
            var errorMessageDataSet = new List<string>();


            /// 默认值
            ds.Tables.Add(dt);

            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateUpdateParam(optionType, arParameter, sysLang);

            var conn = DataAccess.GetConn(connString);
            var trans = DataAccess.OpenTrans(conn);

            var strColumn = new string[] { "@RetVal" };  //返回值值
            var strResult = new string[1];

            try
            {

                // spWMS_SetFinishedTask follows the same rule: rows in the first table or a
                // @RetVal of "-1" roll back, and anything else is committed and returned.
                ds = DataAccess.TranRunProc("spWMS_SetFinishedTask", dbParams, trans, strColumn, out strResult);

                if (ds.Tables.Count > 0
                    && ds.Tables[0].Rows.Count > 0
                    )
                {
                    hasError = true;
                    trans.Rollback();
                    return ds;
                }

                if (strResult[0].ToString() == "-1")
                {
                    DataTable dtetp = new DataTable();
                    dtetp.TableName = "dtCheck";

                    ds.Tables.Clear();
                    if (ds.Tables.Count == 0)
                    {
                        ds.Tables.Add(dtetp);
                    }
                    ds.Clear();
                    dtetp.Columns.Clear();
                    dtetp.Columns.Add();
                    dtetp.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));

                    hasError = true;
                    trans.Rollback();
                    return ds;
                }

                trans.Commit();
            }
            catch (Exception err)
            {
                ds = dt.DataSet;
                ds.Clear();
                dt.Columns.Clear();
                dt.Columns.Add();

                if (hasError)
                {
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    trans.Rollback();
                    return ds;
                }
                trans.Rollback();
                dt.Rows.Add(err.Message);
                return ds;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            return ds;
        }
        #endregion

        #region 获取特征查询 WMS_GetStorerMoveHelp
        /// <summary>
        /// 获取特征查询
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="optionType"></param>
        /// <param name="sysLang"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        private DataSet ExecWMS_GetStorerMoveHelp(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            // Read-only call to spWMS_GetStorerMoveHelp with parameters built from the whole
            // DataSet; exceptions are swallowed and yield null.
            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateUpdateReceiptDetailParam(optionType, dsParameter, sysLang);

            DataSet result = null;
            try
            {
                result = DataAccess.RunProc(connString, dbParams, "spWMS_GetStorerMoveHelp");
            }
            catch (Exception err)
            {
            }
            return result;
        }
        #endregion

        #region 修改箱条码错误 WMS_ModifyBoxCodeError
        /// <summary>
        /// Runs spWMS_ModifyBoxCodeError in a transaction with parameters from the caller's
        /// DataSet, using the same rollback rules as the pick and finish methods.
        /// </summary>
        private DataSet ExecWMS_ModifyBoxCodeError(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            bool hasError = false;

            DataTable dt = new DataTable();
            DataSet ds = new DataSet();

            var errorMessage = new List<string>();
            var errorMessageDataSet = new List<string>();


            /// 默认值
            ds.Tables.Add(dt);

            // An empty first table returns the default DataSet, holding one empty table, without
            // opening a connection or calling the procedure.
            if (dsParameter.Tables[0].Rows.Count == 0)
            {
                return ds;
            }

            IDbDataParameter[] dbParams = null;
            //根据查询类型（optionType）构建sql参数集（dbParams）
            dbParams = CreateUpdateReceiptDetailParam(optionType, dsParameter, sysLang);

            var conn = DataAccess.GetConn(connString);
            var trans = DataAccess.OpenTrans(conn);

            var strColumn = new string[] { "@RetVal" };  //返回值值
            var strResult = new string[1];

            try
            {
                ds = DataAccess.TranRunProc("spWMS_ModifyBoxCodeError", dbParams, trans, strColumn, out strResult);

                if (ds.Tables.Count > 0
                    && ds.Tables[0].Rows.Count > 0
                    )
                {
                    hasError = true;
                    trans.Rollback();
                    return ds;
                }

                if (strResult[0].ToString() == "-1")
                {
                    DataTable dtetp = new DataTable();
                    dtetp.TableName = "dtCheck";

                    ds.Tables.Clear();
                    if (ds.Tables.Count == 0)
                    {
                        ds.Tables.Add(dtetp);
                    }
                    ds.Clear();
                    dtetp.Columns.Clear();
                    dtetp.Columns.Add();
                    dtetp.Rows.Add(LgcGetRes.GetInfo("ckSaveError"));

                    hasError = true;
                    trans.Rollback();
                    return ds;
                }

                trans.Commit();
            }
            catch (Exception err)
            {
                ds = dt.DataSet;
                ds.Clear();
                dt.Columns.Clear();
                dt.Columns.Add();

                if (hasError)
                {
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    trans.Rollback();
                    return ds;
                }
                trans.Rollback();
                dt.Rows.Add(err.Message);
                return ds;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            return ds;
        }
        #endregion

        #region 正品补货确认 WMS_MaterialCrStockConfirm
        /// <summary>
        /// Sets OutStatus to '1' on replenishment detail rows, one UPDATE per input row, all in one
        /// transaction. On success the default DataSet with its empty table is returned. On an
        /// exception everything is rolled back and the message is returned in a single row.
        /// </summary>
        private DataSet ExecWMS_MaterialCrStockConfirm(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            bool hasError = false;

            DataTable dt = new DataTable();
            DataSet ds = new DataSet();

            var errorMessage = new List<string>();
            var errorMessageDataSet = new List<string>();


            /// 默认值
            ds.Tables.Add(dt);

            IList<string> insertStringList = new List<string>();
            StringBuilder sbInsert = new StringBuilder();

            // Each input row needs CompanyID, BillNo, SourceBillNo and SourceBillTypeID columns.
            foreach (DataRow Dr in dsParameter.Tables[0].Rows)
            {
                sbInsert.Clear();
                sbInsert.Append(" Update Wms_PickTaskCrStockDetail Set OutStatus  = '1' ");
                // IsNull(OutStatus,'0') = '0' matches rows whose status is null or '0', so rows
                // already at '1' are left alone and running the same input a second time changes
                // nothing.
                sbInsert.Append(" Where CompanyID = '" + Dr["CompanyID"].ToString().Replace("'", "''") + "' and BillNo = '" + Dr["BillNo"].ToString().Replace("'", "''") + "' and IsNull(OutStatus,'0')  = '0' ");
                sbInsert.Append(" and SourceBillNo = '" + Dr["SourceBillNo"].ToString().Replace("'", "''") + "' and SourceBillTypeID = '" + Dr["SourceBillTypeID"].ToString().Replace("'", "''") + "' ");

                insertStringList.Add(sbInsert.ToString());
            }

            var conn = DataAccess.GetConn(connString);
            var trans = DataAccess.OpenTrans(conn);

            var strColumn = new string[] { "@RetVal" };  //返回值值
            var strResult = new string[1];

            try
            {
                // One failing statement rolls back the updates of every row in this call.
                DataAccess.TranExecuteNonQuery(trans, insertStringList);
                trans.Commit();
            }
            catch (Exception err)
            {
                // ds still holds the default dt here, so clearing it empties the table that
                // receives the message row.
                ds.Clear();
                dt.Columns.Clear();
                dt.Columns.Add();

                if (hasError)
                {
                    dt.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    trans.Rollback();
                    return ds;
                }
                trans.Rollback();
                dt.Rows.Add(err.Message);
                return ds;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            return ds;
        }
        #endregion

    }

}
