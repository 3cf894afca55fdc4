/*
 * Shared behaviour of the bill components in this module, built on Lgc_Bill_Base. It covers
 * saving, deleting, status changes with audit, pre-audit checks and back-audit checks. Status
 * changes run the Checker/CheckDate update, the audit procedure (through the overridable
 * MakeAudit) and the status SQL in one transaction. They commit only if MakeAudit returns true.
 * Errors come back either as a message string or as a one-column DataSet, depending on the
 * variant. Static helpers at the end test for empty strings, arrays, tables and sets, and turn
 * values into SQL text or into bound IN-list parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using LanguageResource;
using DBACCESS;
using LgcPUB;

namespace AlraTia
{
    /// <summary>
    /// 类名：Lgc_Bill_SubBase
    /// 类功能描述：主模块组件的共有方法。
    /// </summary>

    public class Lgc_Bill_SubBase : LgcPUB.Lgc_Bill_Base
    {

        /// <summary>
        /// 保存方法
        /// </summary>
        /// <param name="fieldDataSet">原始数据集</param>
        /// <param name="sourceDataSet">数据集</param>
        /// <returns></returns>
        public override string SaveBill(string connString, string sysLang, DataSet fieldDataSet, DataSet sourceDataSet)
        {
            // The save SQL is always generated. When fieldDataSet has a table named ReturnSaveSql,
            // it is not executed. Both paths return "0", and a failed execution surfaces as an
            // exception.
            IList<string> sqlList = objMakeSql.CreateSaveSql(fieldDataSet, sourceDataSet);

            if (fieldDataSet.Tables.Contains("ReturnSaveSql"))
            {
                return "0";
            }

            DataAccess.ExecuteNonQuery(connString, sqlList);

            return "0";
        }

        /// <summary>
        /// The statements run in a single ExecuteNonQuery call with no transaction opened here.
        /// Null is the success value that the derived SaveBill2 methods also use.
        /// </summary>
        public override DataSet SaveBill2(string connString, string sysLang, DataSet fieldDataSet, DataSet changeDataSet)
        {
            DataAccess.ExecuteNonQuery(connString, objMakeSql.CreateSaveSql(fieldDataSet, changeDataSet));
            return null;
        }

        #region 删除单据信息
        /// <summary>
        /// 删除单据总方法
        /// </summary>
        /// <param name="connString">数据库连接字串</param>
        /// <param name="sysLang">显示语言</param>
        /// <param name="infoDataSet">单据配制定义数据集</param>
        /// <param name="masterRow">单据主表要删除的行</param>
        /// <returns>0 ：成功；其它：失败</returns>
        public override string DelBill(string connString, string sysLang, DataSet infoDataSet, DataRow masterRow)
        {
            IList<string> whereList = new List<string>();
            // DeleteBillWhere fills whereList from the master row. The delete SQL goes into the
            // inherited sqllist field, and DeleteAuditFlow appends its statements to that same
            // list. All of them then run in a single ExecuteNonQuery call.
            DeleteBillWhere(infoDataSet.Tables[0], masterRow, whereList);

            sqllist = objMakeSql.CreateDeleteSql(infoDataSet, whereList);

            //删除指定单据所有配置的单据状态审核流程
            DeleteAuditFlow(infoDataSet.Tables[0], masterRow, sqllist);

            DataAccess.ExecuteNonQuery(connString, sqllist);

            return "0";
        }
        #endregion

        #region 设置单据状态
        /// <summary>
        /// 重写父类方法 SetBillStatus
        /// 设置单据审核状态(不可作相应的操作)
        /// </summary>
        /// <param name="connString">数据库连接字串</param>
        /// <param name="sysLang">显示语言</param>
        /// <param name="dsInfoDataSet">要存储的信息(如查询的条件信息等)</param>
        /// <param name="dtForCheck">为检查中准备的数据表，要求表是空的</param>
        /// <param name="drowMastRow">当前选择的单据主表记录Row</param>
        /// <param name="drowAuditRow">当前选择的单据主表记录的审核记录Row</param>
        /// <param name="isOverAudit">是否单据审核前</param>
        /// <param name="oldStateValue">单据状态原值</param>
        /// <param name="newStateValue">单据状态新值</param>
        /// <param name="sqlList">SQL语句集合</param>
        /// <returns><=0："操作失败"; 否则:"操作成功"</returns>
        public override string SetBillStatus(string connString, string sysLang, DataSet dsInfoDataSet, DataTable dtForCheck, DataRow drowMastRow, DataRow drowAuditRow, bool isOverAudit, string oldStateValue, string newStateValue, IList<string> sqlList)
        {
            // ret stays "0" on success. If it comes back as anything else, it holds an error
            // message.
            string ret = "0";
            bool isOk = true;
            IList<string> retList = new List<string>();

            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);

            try
            {
                // 审核
                if (newStateValue == "4")
                {
                    // 审核
                    // 至此表示通过检测，进行审核的相关处理
                    DateTime tmp;
                    string nowDate = string.Empty;

                    // If AuditTime is empty or cannot be parsed, the server's GetDate() is
                    // written. Otherwise the parsed time is written as a quoted literal in
                    // "yyyy-MM-dd HH:mm:ss" format.
                    if (!DateTime.TryParse(drowAuditRow["AuditTime"].ToString().Trim(), out tmp))
                    {
                        nowDate = " GetDate() ";
                    }
                    else
                    {
                        nowDate = " '" + tmp.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                    }

                    string tmpSql = objMakeSql.CreateBillStatusSql(dsInfoDataSet, newStateValue, sqlList);
                    string changeSql = " , Checker ='" + SF(drowAuditRow["AuditUserID"].ToString().Trim()) + "', CheckDate = " + nowDate + " ";
                    // The set clause is spliced in just before the WHERE. Splitting "Update T Set
                    // BillStatus=4 Where BillNo='X'" gives two parts. The result is "Update T Set
                    // BillStatus=4 , Checker ='u', CheckDate =  GetDate()  Where BillNo='X'". The
                    // split is case-sensitive. If "Where" appears zero times or more than once,
                    // nothing is added and Checker/CheckDate are not updated.
                    string[] index = tmpSql.Split(new string[] { "Where" }, StringSplitOptions.None);
                    if (index.Length == 2)
                    {
                        retList.Add(index[0] + changeSql + " Where " + index[1]);
                    }

                    if (retList.Count > 0)
                    {
                        DataAccess.TranExecuteNonQuery(tran, retList);
                        retList.Clear();
                    }
                    // The audit procedure runs in the same transaction as the Checker update. If
                    // it fails, both are rolled back. If it throws, its message is put into ret.
                    isOk = MakeAudit(drowMastRow, sysLang, newStateValue, ref ret, drowAuditRow["AuditUserID"].ToString().Trim(), tran);
                }

                // The status SQL is generated and run for every new state. When auditing, this
                // means after the audit procedure and in addition to the spliced statement above.
                retList.Add(objMakeSql.CreateBillStatusSql(dsInfoDataSet, newStateValue, sqlList));
                if (retList.Count > 0)
                {
                    DataAccess.TranExecuteNonQuery(tran, retList);

                }

                // When MakeAudit returns false without an exception message, ret is still "0". It
                // is then replaced by the ckSaveError text, so callers never see "0" after a
                // rollback.
                if (isOk)
                {
                    tran.Commit();
                }
                else
                {
                    tran.Rollback();
                    if (ret == "0") ret = LgcGetRes.GetInfo("ckSaveError");
                }
            }
            catch (Exception ex)
            {
                tran.Rollback();
                ret = ex.Message;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            return ret;
        }

        /// <summary>
        /// 重写父类方法 SetBillStatus2
        /// 设置单据审核状态(不可作相应的操作)
        /// </summary>
        /// <param name="connString">数据库连接字串</param>
        /// <param name="sysLang">显示语言</param>
        /// <param name="infoDataSet">要存储的信息(如查询的条件信息等)</param>
        /// <param name="forCheckTable">为检查中准备的数据表，要求表是空的</param>
        /// <param name="drowMastRow">当前选择的单据主表记录Row</param>
        /// <param name="auditRow">当前选择的单据主表记录的审核记录Row</param>
        /// <param name="isoverAudit">是否单据审核前</param>
        /// <param name="oldStateValue">单据状态原值</param>
        /// <param name="newStateValue">单据状态新值</param>
        /// <param name="sqlList">SQL语句集合</param>
        /// <returns>返回的errData错误信息，判断是否操作成功</returns>
        public override DataSet SetBillStatus2(string connString, string sysLang, DataSet infoDataSet, DataTable forCheckTable, DataRow drowMastRow, DataRow auditRow, bool isoverAudit, string oldStateValue, string newStateValue, IList<string> sqlList)
        {
            bool isOk = true;
            DataTable errData = new DataTable();
            DataSet reData = new DataSet();
            // errData is Tables[0] of reData. The DataSet overload of MakeAudit writes its
            // exception text into reData.Tables[0], which is this same table.
            reData.Tables.Add(errData);

            IList<string> retList = new List<string>();
            IList<string> whereList = new List<string>();

            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);

            try
            {
                // 审核
                if (newStateValue == "4")
                {
                    // 审核
                    // 至此表示通过检测，进行审核的相关处理
                    DateTime tmp;
                    string nowDate = string.Empty;

                    if (!DateTime.TryParse(auditRow["AuditTime"].ToString().Trim(), out tmp))
                    {
                        nowDate = " GetDate() ";
                    }
                    else
                    {
                        nowDate = " '" + tmp.ToString("yyyy-MM-dd HH:mm:ss") + "'";
                    }

                    string tmpSql = objMakeSql.CreateBillStatusSql(infoDataSet, newStateValue, sqlList);
                    string changeSql = " , Checker ='" + SF(auditRow["AuditUserID"].ToString().Trim()) + "', CheckDate = " + nowDate + " ";
                    string[] index = tmpSql.Split(new string[] { "Where" }, StringSplitOptions.None);
                    if (index.Length == 2)
                    {
                        whereList.Add(index[0] + changeSql + " Where " + index[1]);
                    }

                    if (whereList.Count > 0)
                    {
                        DataAccess.TranExecuteNonQuery(tran, whereList);
                        whereList.Clear();
                    }
                    // reData is passed by reference so that MakeAudit can record an exception
                    // message into errData.
                    isOk = MakeAudit(drowMastRow, sysLang, newStateValue, ref reData, auditRow["AuditUserID"].ToString().Trim(), tran);
                }
                retList.Add(objMakeSql.CreateBillStatusSql(infoDataSet, newStateValue, sqlList));

                if (retList.Count > 0)
                {
                    DataAccess.TranExecuteNonQuery(tran, retList);

                }

                if (isOk)
                {
                    tran.Commit();
                }
                else
                {
                    tran.Rollback();
                    // If errData already has a row, it came from MakeAudit's exception and is
                    // kept. If it is empty, the procedure simply did not return "1", so a generic
                    // ckSaveError row is added.
                    if (errData.Rows.Count == 0)
                    {
                        errData.Columns.Add();
                        errData.Rows.Add(new object[] { LgcGetRes.GetInfo("ckSaveError") });
                    }
                }
            }
            catch (Exception ex)
            {
                tran.Rollback();
                errData.Clear();
                errData.Columns.Clear();
                errData.Columns.Add();
                errData.Rows.Add(new object[] { ex.Message });
                return reData;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            // On success the returned reData has an empty errData, not null. Callers detect
            // failure by the presence of rows.
            return reData;
        }

        #endregion

        #region 单据检查
        /// <summary>
        /// 单据检查方法
        /// </summary>
        /// <param name="connString">数据库连接字串</param>
        /// <param name="sysLang">显示语言</param>
        /// <param name="fieldDataSet">单据配制定义数据集</param>
        /// <param name="billDataSet">单据数据</param>
        /// <returns>不为空：检查出的信息；空：检查通过</returns>
        public override DataSet CheckBillData(string connString, string sysLang, DataSet fieldDataSet, DataSet billDataSet)
        {
            // The bill's identity is read from the first row. An empty table throws here, before
            // any connection is opened.
            string companyID = billDataSet.Tables[0].Rows[0]["CompanyID"].ToString();
            string billNo = billDataSet.Tables[0].Rows[0]["BillNo"].ToString();
            string billType = billDataSet.Tables[0].Rows[0]["BillTypeID"].ToString();

            IDbDataParameter[] parmForCheck = new IDbDataParameter[6];
            parmForCheck[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 0, companyID);
            parmForCheck[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 0, billNo);
            parmForCheck[2] = DataAccess.CreateInParam<string>("@BillTypeID", DbType.String, 0, billType);
            parmForCheck[3] = DataAccess.CreateInParam<int>("@AuditType", DbType.Int32, 0, 2);
            parmForCheck[4] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 0, sysLang);
            parmForCheck[5] = DataAccess.CreateOutParam<int>("@RetVal", DbType.Int32, 1);

            DataSet updateSet = new DataSet();
            IDbConnection conn = DataAccess.GetConn(connString);
            IDataReader rdr = null;
            try
            {
                DataAccess.RunProc(conn, "spWMS_CheckBill_WF", parmForCheck, ref rdr);
                // Whatever the check procedure selects is loaded into a table named CheckTable.
                // Any row it holds counts as a check finding and is returned to block the
                // operation.
                updateSet.Load(rdr, LoadOption.Upsert, "CheckTable");
                if (updateSet.Tables[0].Rows.Count > 0)
                {
                    return updateSet;
                }
            }
            catch (Exception ex)
            {
                // An exception is reported as a single-column table with one row holding the
                // message. It is created if the load never produced a table.
                if (updateSet.Tables.Count == 0) updateSet.Tables.Add();
                updateSet.Tables[0].Clear();
                updateSet.Tables[0].Columns.Clear();
                updateSet.Tables[0].Columns.Add();
                updateSet.Tables[0].Rows.Add(new object[] { ex.Message });
                return updateSet;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            // Null means the check passed, with no rows and no exception.
            return null;
        }
        #endregion

        #region 审核单据、状态回退
        /// <summary /> 
        /// 通用的审核单据方法，不建议重写该方法，而是重写带错误返回和错误数据集返回的方法
        /// 
        /// <param name="drowMast">要操作的单据主表</param>
        /// <param name="sysLang">当前系统语言</param>
        /// <param name="newStateValue">新的要设置的单据状态</param>
        /// <param name="errorMsg">用来返回错误信息</param>
        /// <param name="userID">用户ID</param>
        /// <param name="tran">事务</param>
        protected virtual Boolean MakeAudit(DataRow drowMast, string sysLang, string newStateValue, ref string errorMsg, string userID, IDbTransaction tran)
        {
            string CompanyID = drowMast["CompanyID"].ToString();
            string BillNo = drowMast["BillNo"].ToString();
            string BillTypeID = drowMast["BillTypeID"].ToString();

            IDbDataParameter[] AuditParams = new IDbDataParameter[6];
            AuditParams[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 0, CompanyID);
            AuditParams[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 0, BillNo);
            AuditParams[2] = DataAccess.CreateInParam<string>("@BillTypeID", DbType.String, 0, BillTypeID);
            // OperateType 0 asks spWMS_AuditBill_WF to audit rather than roll back.
            AuditParams[3] = DataAccess.CreateInParam<int>("@OperateType", DbType.Int32, 0, 0);   //0审核，1回退
            AuditParams[4] = DataAccess.CreateInParam<string>("@UserID", DbType.String, 0, userID);
            AuditParams[5] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 0, sysLang);


            try
            {
                DataSet ds = DataAccess.TranRunProc("spWMS_AuditBill_WF", AuditParams, tran);
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // Only the exact text "1" in the first cell of the first row counts as
                    // success. An empty result or any other value returns false and leaves
                    // errorMsg unchanged.
                    if (ds.Tables[0].Rows[0][0].ToString() == "1") return true;
                    else return false;
                }
                else return false;
            }
            catch (Exception ex)
            {
                // errorMsg is filled only on an exception. The SetBillStatus caller uses this to
                // tell an exception apart from a plain failure.
                errorMsg = ex.Message;
                return false;
            }
        }

        /// <summary /> 
        /// 带错误数据集返回的审核方法，建议重写该方法
        /// 
        /// <param name="drowMast">要操作的单据主表</param>
        /// <param name="sysLang">当前系统语言</param>
        /// <param name="newStateValue">新的单据状态</param>
        /// <param name="dsCheckInfo">错误检查数据集</param>
        /// <param name="userID">当前登录用户ID</param>
        /// <param name="tran">事务</param>
        protected virtual Boolean MakeAudit(DataRow drowMast, string sysLang, string newStateValue, ref DataSet dsCheckInfo, string userID, IDbTransaction tran)
        {
            string CompanyID = drowMast["CompanyID"].ToString();
            string BillNo = drowMast["BillNo"].ToString();
            string BillTypeID = drowMast["BillTypeID"].ToString();

            IDbDataParameter[] AuditParams = new IDbDataParameter[6];
            AuditParams[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 0, CompanyID);
            AuditParams[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 0, BillNo);
            AuditParams[2] = DataAccess.CreateInParam<string>("@BillTypeID", DbType.String, 0, BillTypeID);
            AuditParams[3] = DataAccess.CreateInParam<int>("@OperateType", DbType.Int32, 0, 0);   //0审核，1回退
            AuditParams[4] = DataAccess.CreateInParam<string>("@UserID", DbType.String, 0, userID);
            AuditParams[5] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 0, sysLang);


            try
            {
                DataSet ds = DataAccess.TranRunProc("spWMS_AuditBill_WF", AuditParams, tran);
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    if (ds.Tables[0].Rows[0][0].ToString() == "1") return true;
                    else return false;
                }
                else return false;
            }
            catch (Exception ex)
            {
                // The exception message replaces the contents of dsCheckInfo.Tables[0] as one
                // unnamed column and one row. dsCheckInfo must already contain at least one table.
                dsCheckInfo.Tables[0].Clear();
                dsCheckInfo.Tables[0].Columns.Clear();
                dsCheckInfo.Tables[0].Columns.Add();
                dsCheckInfo.Tables[0].Rows.Add(new object[] { ex.Message });
                return false;
            }
        }

        /// <summary /> 
        /// 通用的状态回退方法，不建议重写该方法，而是重写带错误返回和错误数据集返回的方法
        /// 
        /// <param name="drowMast">要操作的单据主表</param>
        /// <param name="sysLang">当前系统语言</param>
        /// <param name="errorMsg">用来返回错误信息</param>
        /// <param name="tran">事务</param>
        protected virtual Boolean MakeFalse(DataRow drowMast, string sysLang, ref string errorMsg, IDbTransaction tran)
        {
            // Returns true without doing anything. It is a virtual hook for subclasses to
            // override.
            return true;
        }

        /// <summary /> 
        /// 带错误数据集返回的状态回退方法，建议重写该方法
        /// 
        /// <param name="drowMast">要操作的单据主表</param>
        /// <param name="sysLang">当前系统语言</param>
        /// <param name="dsCheckInfo">错误检查数据集</param>
        /// <param name="tran">事务</param>
        protected virtual Boolean MakeFalse(DataRow drowMast, string sysLang, ref DataSet dsCheckInfo, IDbTransaction tran)
        {
            // Also returns true without doing anything, so it can be overridden.
            return true;
        }
        #endregion

        #region 审核回退

        /// <summary>
        /// 回退审核检查
        /// </summary>
        /// <param name="retVal">返回值，因为有可能检测中产生错误，因此需要返回</param>
        /// <param name="connString">数据库连接字串</param>
        /// <param name="sysLang">显示语言</param>
        /// <param name="companyID">公司代码</param>
        /// <param name="billType">单据类别</param>
        /// <param name="billNo">单据号</param>
        /// <returns>返回的检测信息，如果通过检测，则会返回NULL</returns>
        protected override DataTable BackAuditCheck(ref int retVal, string connString, string sysLang, string companyID, string billType, string billNo)
        {
            IDbDataParameter[] parms = new IDbDataParameter[5];
            parms[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 20, companyID);
            parms[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 40, billNo);
            parms[2] = DataAccess.CreateInParam<string>("@BillTypeID", DbType.String, 20, billType);
            parms[3] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
            // @RetVal is read back after the call and turned into the retVal output below.
            parms[4] = DataAccess.CreateOutParam<int>("@RetVal", System.Data.DbType.Int32, -1);

            string[] outParmValues = null;

            DataSet ds = DataAccess.RunProc(DataAccess.GetConn(connString), "spSD_BackAuditCheckBill", parms, new string[] { "@RetVal" }, out outParmValues, true);

            // A blank or missing @RetVal sets retVal to -1. A non-numeric one makes TryParse set
            // it to 0. Otherwise it holds the procedure's number.
            if (outParmValues.Length > 0 && outParmValues[0].Trim() != string.Empty)
            {
                Int32.TryParse(outParmValues[0], out retVal);
            }
            else
            {
                retVal = -1;
            }

            // The procedure's first table is returned as the check findings. If it returned no
            // tables, the result is null, which counts as a pass.
            if (ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            else
            {
                return null;
            }
        }



        /// <summary>
        /// Returns true for null, empty or whitespace-only strings.
        /// </summary>
        public static bool IsNull(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Returns true for a null array or one with no elements.
        /// </summary>
        public static bool IsNull(string[] arr)
        {
            if (arr == null || arr.Length == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true for a null table or one with no rows.
        /// </summary>
        public static bool IsNull(DataTable dt)
        {
            if (dt == null || dt.Rows.Count <= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the first table is examined. A set whose first table is empty counts as null even
        /// if later tables have rows.
        /// </summary>
        public static bool IsNull(DataSet ds)
        {
            if (ds == null || ds.Tables.Count <= 0 || IsNull(ds.Tables[0]))
            {
                return true;
            }

            return false;
        }



        /// <summary>
        /// 字符串格式化为被单引号包裹的参数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string SPF(string str)
        {
            // Same as SqlParamFomat.
            return  SqlParamFomat(str);
        }


        /// <summary>
        /// 字符串格式化为被单引号包裹的参数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string SqlParamFomat(string str)
        {
            // Doubles each single quote and wraps the result in quotes: O'Neil becomes 'O''Neil'.
            // Null becomes the unquoted SQL keyword null.
            if (str != null)
            {
                string returnStr = str.Replace("'", "''"); ;
                return "'" + returnStr + "'";
            }
            return "null";
        }

        /// <summary>
        /// 字符串格式化为不被单引号包裹的参数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string SF(string str)
        {
            // Same as SqlParamFomatNoWrap. Use it inside SQL text that already supplies the
            // surrounding quotes, as GetBillNo does.
            return  SqlParamFomatNoWrap(str);
        }

        /// <summary>
        /// 逗号分隔的列表（各项可带单引号）拆成参数，加入 parms，返回 IN (...) 中的参数名
        /// </summary>
        /// <param name="list"></param>
        /// <param name="paramName"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        public static string SqlInParams(string list, string paramName, List<IDbDataParameter> parms)
        {
            // Each comma-separated item becomes a parameter named @paramName followed by its
            // index. Spaces are trimmed, and so are surrounding single quotes. For example, "'A',
            // 'B'" with paramName BillTypeID adds @BillTypeID0 = A and @BillTypeID1 = B and
            // returns "@BillTypeID0,@BillTypeID1". A null or empty list still yields one parameter
            // with an empty value.
            string[] items = (list ?? "").Split(',');
            string[] names = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                names[i] = "@" + paramName + i;
                parms.Add(DataAccess.CreateInParam(names[i], DbType.String, 4000, items[i].Trim().Trim('\'')));
            }
            return string.Join(",", names);
        }


        /// <summary>
        /// Same check as IsNull(DataTable).
        /// </summary>
        public static bool isNull(DataTable dt)
        {
            if (dt == null || dt.Rows.Count <= 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same check as IsNull(DataSet): only the first table's rows are looked at.
        /// </summary>
        public static bool isNull(DataSet ds)
        {
            if (ds == null || ds.Tables.Count <= 0 || isNull(ds.Tables[0]))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 字符串格式化为不被单引号包裹的参数
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string SqlParamFomatNoWrap(string str)
        {
            if (str != null)
            {
                // Quotes are doubled but not wrapped. A null input returns an empty string rather
                // than the SQL keyword null.
                string returnStr = str.Replace("'", "''");  
                return returnStr;
            }
            return "";
        }

        #endregion

    }

}
