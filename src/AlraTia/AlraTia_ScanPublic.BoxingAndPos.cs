/*
 * Runs warehouse and POS operations by calling stored procedures through DataAccess and returning
 * their DataSets. The save-style methods share one pattern: build parameters, open a connection
 * and transaction, run a procedure inside it, and commit on success. On a failure flag or an
 * exception they roll back and return a DataSet with one column and one message row. The
 * connection is closed in finally either way. The POS upload turns every row of every incoming
 * table into an INSERT for a temp table of the same name and passes those statements to one
 * procedure, split across four text parameters; a connection check and a call with no transaction
 * are thin wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using LanguageResource;
using System.Collections;
using DBACCESS;

namespace AlraTia
{
    public partial class AlraTia_ScanPublic : AlraTia_Base
    {
        #region  物料装箱具体实现
        /// <summary>
        /// 物料装箱具体实现(自定义)
        /// 参数：
        /// <param name="connString">连接串</param>
        /// <param name="optionType">具体事务类型</param>
        /// <param name="sysLang">系统语言</param>
        /// <param name="dsParameter">参数设置</param>
        /// </summary>
        private DataSet ExecWMS_MaterialBoxUp_Cust(string connString, string optionType, string sysLang, DataSet dsParameter)
        {
            // Chooses which message the catch block reports; it is set just before each early
            // rollback-and-return path.
            bool isSave = false;
            DataTable dtResult = new DataTable();
            DataSet dsResult = new DataSet();
            IList<string> lstTranSql = new List<string>();
            IList<string> lstTranPara = new List<string>();
            // dtResult is attached here so the catch block can get this original DataSet back
            // through dtResult.DataSet, even after dsResult has been reassigned to the procedure's
            // result.
            dsResult.Tables.Add(dtResult);
            // Parameters are built from dsParameter by the shared helper before any connection is
            // opened.
            IDbDataParameter[] parameter = CreateUpdateReceiptDetailParam(optionType, dsParameter, sysLang);

            IDbConnection _IConn;
            _IConn = DataAccess.GetConn(connString);
            IDbTransaction _ITransaction;
            // The connection and transaction are opened before the try, so a failure here reaches
            // the caller as an exception rather than as a message DataSet.
            _ITransaction = DataAccess.OpenTrans(_IConn);

            // @RetVal is the only output parameter, and the code reads it back as outValue[0].
            string[] outParameter = new string[] { "@RetVal" };
            string[] outValue = null;
            try
            {
                // 普通保存
                dsResult = DataAccess.TranRunProc("spWMS_SowingOutBoxDetail_Cust", parameter, _ITransaction, outParameter, ref outValue);
                if (outValue[0].ToString() == "-1")  // 判断是否成功提交到数据库
                {
                    // 第一次保存上架数量发生改变弹出数量
                    if (dsResult.Tables.Count > 0)
                    {
                        // A DifQty or StorerQty column in the first returned table makes the
                        // method roll back but hand the procedure's own tables back unchanged, so
                        // the caller can show those quantities.
                        if (dsResult.Tables[0].Columns.Contains("DifQty"))
                        {
                            isSave = true;
                            _ITransaction.Rollback();
                            return dsResult;
                        }

                        if (dsResult.Tables[0].Columns.Contains("StorerQty"))
                        {
                            isSave = true;
                            _ITransaction.Rollback();
                            return dsResult;
                        }
                    }

                    // For any other -1 result, the procedure's tables are discarded and replaced
                    // by a single table named dtCheck that holds the localized ckSaveError text.
                    DataTable dtCheck = new DataTable();
                    dtCheck.TableName = "dtCheck";
                    // Clearing Tables first leaves the count at zero, so dtCheck becomes the only
                    // table.
                    dsResult.Tables.Clear();
                    if (dsResult.Tables.Count == 0)
                    {
                        dsResult.Tables.Add(dtCheck);
                    }
                    dsResult.Clear();
                    dtCheck.Columns.Clear();
                    dtCheck.Columns.Add();
                    dtCheck.Rows.Add(new string[] { LgcGetRes.GetInfo("ckSaveError") });
                    isSave = true;
                    _ITransaction.Rollback();
                    return dsResult;
                }
                // Commit is reached only when @RetVal is not -1; dsResult then holds whatever
                // tables the procedure returned.
                _ITransaction.Commit();
            }
            catch (Exception ex)
            {
                // The DataSet that dtResult was added to is reused, emptied and given one
                // default-named column. The caller gets a single row: the localized
                // ckSaveBill2ResultDataSet text if isSave was set, otherwise the exception
                // message.
                dsResult = dtResult.DataSet;
                dsResult.Clear();
                dtResult.Columns.Clear();
                dtResult.Columns.Add();
                if (isSave)
                {
                    dtResult.Rows.Add(new string[] { LgcGetRes.GetInfo("ckSaveBill2ResultDataSet") });
                    _ITransaction.Rollback();
                    return dsResult;
                }
                else
                {
                    _ITransaction.Rollback();
                    dtResult.Rows.Add(new string[] { ex.Message });
                    return dsResult;
                }
            }
            finally
            {
                DataAccess.Close(_IConn);
            }
            // Reached only after a successful commit.
            return dsResult;
        }
        #endregion

        #region POS离线数据上传
        /// <summary>
        /// 上传POS离线数据
        /// 参数：
        /// <param name="connString">连接串</param>
        /// <param name="sysLang">系统语言</param>
        /// <param name="dsParameter">参数设置</param>
        /// </summary>
        private DataSet UpLoadPosData(string connString, string sysLang, DataSet dsParameter)
        {
            try
            {
                StringBuilder sbSql = new StringBuilder();
                StringBuilder sbSql2 = new StringBuilder();
                StringBuilder sbSql3 = new StringBuilder();
                StringBuilder sbSql4 = new StringBuilder();
                // Never assigned below, so @CompanyID is always sent as an empty string.
                string strCompanyID = string.Empty;
                IList<string> lstTranPara = new List<string>();
                string colSource = string.Empty;
                string valSource = string.Empty;
                string strTable = string.Empty;
                
                //获取表体数据构造Sql
                foreach (DataTable dt in dsParameter.Tables)
                {
                    // Closing brackets are doubled so names stay intact inside square-bracket
                    // identifiers; for example a column named a]b is written as [a]]b].
                    strTable = dt.TableName.Replace("]", "]]");
                    colSource = string.Empty;
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        colSource += ",[" + dt.Columns[j].ColumnName.Replace("]", "]]") + "]";
                    }
                    // Substring(1) drops the leading comma, so columns Qty and Date give
                    // [Qty],[Date]. A table with no columns makes Substring throw, and the catch
                    // turns that into a message DataSet.
                    colSource = colSource.Substring(1);

                    foreach (DataRow dr in dt.Rows)
                    {
                        valSource = string.Empty;
                        for (int j = 0; j < dt.Columns.Count; j++)
                        {
                            // Blank cells (database nulls also read as blank through ToString)
                            // become 0 for decimal columns and null for DateTime columns. Every
                            // other value, including blanks in other column types, is sent as a
                            // quoted string with single quotes doubled.
                            if (dr[dt.Columns[j].ColumnName].ToString().Trim() == string.Empty && dt.Columns[j].DataType.ToString() == "System.Decimal")
                            {
                                valSource += ",0";
                            }
                            else if (dr[dt.Columns[j].ColumnName].ToString().Trim() == string.Empty && dt.Columns[j].DataType.ToString() == "System.DateTime")
                            {
                                valSource += ",null";
                            }
                            else
                            {
                                valSource += ",'" + dr[dt.Columns[j].ColumnName].ToString().Replace("'", "''") + "'";
                            }
                        }

                        // Skips trimming when no value was produced for the row.
                        if (valSource != string.Empty)
                        {
                            valSource = valSource.Substring(1);
                        }

                        // Statements fill four buffers in turn. A buffer keeps taking statements
                        // while its length before appending is under 4000, so it can pass 4000 by
                        // one statement, and sbSql4 takes all overflow with no limit. Example:
                        // with sbSql at 3950 characters, a 120-character statement still goes
                        // there (4070), and the next one goes to sbSql2.
                        if (sbSql.ToString().Length < 4000)
                        {
                            // Rows are written to a temp table named # plus the source table name.
                            // Statements are separated only by a space, and one table's rows may
                            // span several buffers.
                            sbSql.Append("Insert Into [#" + strTable + "] (" + colSource + ") " + "Values (" + valSource + ") ");
                        }
                        else if (sbSql2.ToString().Length < 4000)
                        {
                            sbSql2.Append("Insert Into [#" + strTable + "] (" + colSource + ") " + "Values (" + valSource + ") ");
                        }
                        else if (sbSql3.ToString().Length < 4000)
                        {
                            sbSql3.Append("Insert Into [#" + strTable + "] (" + colSource + ") " + "Values (" + valSource + ") ");
                        }
                        else
                        {
                            sbSql4.Append("Insert Into [#" + strTable + "] (" + colSource + ") " + "Values (" + valSource + ") ");
                        }
                    }
                }
                //创建上传参数
                IDbDataParameter[] parameter = new IDbDataParameter[]
                {
                    DataAccess.CreateInParam("@CompanyID", DbType.String, 0, strCompanyID),
                    DataAccess.CreateInParam("@ExecSql", DbType.String, 0, sbSql.ToString()),
                    DataAccess.CreateInParam("@SqlDetail", DbType.String, 0, sbSql2.ToString()),
                    DataAccess.CreateInParam("@SqlReceiptDetail", DbType.String, 0, sbSql3.ToString()),
                    DataAccess.CreateInParam("@SqlTHQDetail", DbType.String, 0, sbSql4.ToString()),
                    DataAccess.CreateInParam("@OperateType", DbType.Int32, 0, 2),
                    DataAccess.CreateInParam("@FormLanguage", DbType.String, 0, sysLang)
                };
                //调用上传方法
                return DataAccess.RunProc(connString, parameter, "spSD_POSoffLineDataOperation");
            }
            catch (Exception ex)
            {
                // Any failure, including one from RunProc, comes back as a DataSet with one column
                // and one row holding the exception message instead of being thrown.
                DataTable dtCheck = new DataTable();
                DataSet ds = new DataSet();
                ds.Clear();
                dtCheck.Columns.Clear();
                dtCheck.Columns.Add();
                ds.Tables.Add(dtCheck);
                dtCheck.Rows.Add(new object[] { ex.Message });
                return ds;
            }
        }
        /// <summary>
        /// 检测POS远程数据库连接状态
        /// 参数：
        /// <param name="connString">连接串</param>
        /// </summary>
        private DataSet ChkPOSConnect(string connString)
        {
            try
            {
                // A minimal query against the server. A DataSet with the server's current time
                // means the connection works, and any exception turns into a null return that
                // callers must check for.
                DataSet dsSource;
                dsSource = DataAccess.ExecDataSetQuery(connString, "Select Getdate()");
                return dsSource;
            }
            catch
            {
                return null;
            }
        }
        #endregion      

        #region 物流标签成箱操作
        /// <summary>
        /// 物流标签成箱操作(不带出库单)
        /// 参数：
        /// <param name="connString">连接串</param>
        /// <param name="optionType">具体事务类型</param>
        /// <param name="sysLang">系统语言</param>
        /// <param name="arParameter">参数设置</param>
        /// </summary>
        private DataSet ExecWMS_GetBatchShopToExpressInfo(string connString, string optionType, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] parameter = CreateUpdateParam(optionType, arParameter, sysLang);
            DataSet dsResult = null;
            try
            {
                // Runs without a transaction, and the catch rethrows, so errors reach the caller
                // unchanged rather than as a message DataSet.
                dsResult = DataAccess.RunProc(connString, parameter, "spWMS_GetBatchShopToExpressInfo");
            }
            catch (Exception)
            {
                throw;
            }
            return dsResult;
        }
        /// <summary>
        /// 物流标签成箱保存
        /// 参数：
        /// <param name="connString">连接串</param>
        /// <param name="optionType">具体事务类型</param>
        /// <param name="sysLang">系统语言</param>
        /// <param name="arParameter">参数设置</param>
        /// </summary>
        private DataSet ExecWMS_SaveBatchShopToExpressInfo(string connString, string optionType, string sysLang, string[] arParameter)
        {
            bool isSave = false;
            DataTable dtResult = new DataTable();
            DataSet dsResult = new DataSet();
            IList<string> lstTranSql = new List<string>();
            IList<string> lstTranPara = new List<string>();
            dsResult.Tables.Add(dtResult);
            IDbDataParameter[] parameter = CreateUpdateParam(optionType, arParameter, sysLang);

            IDbConnection _IConn;
            _IConn = DataAccess.GetConn(connString);
            IDbTransaction _ITransaction;
            _ITransaction = DataAccess.OpenTrans(_IConn);

            string[] outParameter = new string[] { "@RetVal" };
            string[] outValue = null;
            try
            {
                // Commits whatever the procedure did without checking @RetVal; only an exception
                // leads to rollback.
                dsResult = DataAccess.TranRunProc("spWMS_SaveBatchShopToExpressInfo", parameter, _ITransaction, outParameter, ref outValue);
                _ITransaction.Commit();
            }
            catch (Exception ex)
            {
                // Returns a single-row message DataSet in the same shape as the material box-up
                // save.
                dsResult = dtResult.DataSet;
                dsResult.Clear();
                dtResult.Columns.Clear();
                dtResult.Columns.Add();
                if (isSave)
                {
                    dtResult.Rows.Add(new string[] { LgcGetRes.GetInfo("ckSaveBill2ResultDataSet") });
                    _ITransaction.Rollback();
                    return dsResult;
                }
                else
                {
                    _ITransaction.Rollback();
                    dtResult.Rows.Add(new string[] { ex.Message });
                    return dsResult;
                }
            }
            finally
            {
                DataAccess.Close(_IConn);
            }
            return dsResult;
        }
        #endregion


        private DataSet ExecWMS_PickBoxDetail(string connString, string optionType, string sysLang, string[] arParameter)
        {
            bool isSave = false;
            DataTable dtResult = new DataTable();
            DataSet dsResult = new DataSet();
            IList<string> lstTranSql = new List<string>();
            IList<string> lstTranPara = new List<string>();
            dsResult.Tables.Add(dtResult);
            IDbDataParameter[] parameter = CreateUpdateParam(optionType, arParameter, sysLang);

            IDbConnection _IConn;
            _IConn = DataAccess.GetConn(connString);
            IDbTransaction _ITransaction;
            _ITransaction = DataAccess.OpenTrans(_IConn);

            string[] outParameter = new string[] { "@RetVal"};
            string[] outValue = null;
            try
            {
                dsResult = DataAccess.TranRunProc("spWMS_PickBoxDetail", parameter, _ITransaction, outParameter, ref outValue);
                // outValue[0] is @RetVal, the single output parameter declared above.
                if (outValue[0].ToString() == "-1")  // 判断是否成功提交到数据库
                {
                    DataTable dtCheck = new DataTable();
                    dtCheck.TableName = "dtCheck";
                    dsResult.Tables.Clear();
                    if (dsResult.Tables.Count == 0)
                    {
                        dsResult.Tables.Add(dtCheck);
                    }
                    dsResult.Clear();
                    dtCheck.Columns.Clear();
                    dtCheck.Columns.Add();
                    dtCheck.Rows.Add(new string[] { LgcGetRes.GetInfo("ckSaveError") });
                    isSave = true;
                    _ITransaction.Rollback();
                    return dsResult;
                }
                _ITransaction.Commit();
            }
            catch (Exception ex)
            {
                // On an exception, the original DataSet is recovered through dtResult, emptied,
                // and filled with one message row before rollback.
                dsResult = dtResult.DataSet;
                dsResult.Clear();
                dtResult.Columns.Clear();
                dtResult.Columns.Add();
                if (isSave)
                {
                    dtResult.Rows.Add(new string[] { LgcGetRes.GetInfo("ckSaveBill2ResultDataSet") });
                    _ITransaction.Rollback();
                    return dsResult;
                }
                else
                {
                    _ITransaction.Rollback();
                    dtResult.Rows.Add(new string[] { ex.Message });
                    return dsResult;
                }
            }
            finally
            {
                DataAccess.Close(_IConn);
            }
            // Reached only after a successful commit, with the procedure's own tables.
            return dsResult;
        }
    }
}
