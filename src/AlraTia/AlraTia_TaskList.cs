/*
 * Backs the warehouse task screens through the base class's special-operation entry points.
 * ExecEspecialOperate dispatches the status-changing operations, which return strings, and
 * ExecEspecialOperate2 dispatches the queries, which return DataSets; both match the trimmed
 * optionType exactly. The query workers wrap positional arParameter entries as parameters and call
 * a stored procedure. StartTask and FinishTask format quoted SQL through SqlValues and act on the
 * same Wms_PickTaskPerson row: finishing sets TaskStatus 2, and starting again moves it back to 1.
 * CreatPURReceiptToMPSCheck runs a procedure in a transaction and returns the new bill number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DBACCESS;

namespace AlraTia
{
    /// <summary>
    /// 任务类
    /// </summary>
    public class AlraTia_TaskList : Lgc_Bill_SubBase
    {
        #region 构造函数

        /// <summary>
        /// 构造函数(方法名需要与XML文件中的类名一致)
        /// </summary>
        public AlraTia_TaskList()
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
            // Names not listed return string.Empty. StartTask, FinishTask and UpdatePerTaskStatus
            // return "0" whenever they finish without an exception.
            if (optionType.Trim() == "StartTask")
            {
                return StartTask(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "FinishTask")
            {
                return FinishTask(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "SyncBillWmsStatus")
            {
                // SyncBillWmsStatus is static, takes no optionType and hands the call to
                // AlraTiaPublic.
                return SyncBillWmsStatus(connString, sysLang, arParameter);
            }
            else if (optionType.Trim() == "UpdatePerTaskStatus")
            {
                return UpdatePerTaskStatus(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "CreatPURReceiptToMPSCheck")
            {
                // This operation returns the new bill number and throws on failure instead of
                // returning a message.
                return CreatPURReceiptToMPSCheck(connString, sysLang, optionType, arParameter);
            }
            else
                return string.Empty;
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
            // Names not listed return null.
            if (optionType.Trim() == "GetTaskListTable")
            {
                return GetTaskListTable(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetTaskDeatailInfo")
            {
                return GetTaskDeatailInfo(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetMgPersTaskListTable")
            {
                return GetMgPersTaskListTable(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetTaskMonitorInfo")
            {
                return GetTaskMonitorInfo(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetTaskReceiptInfo")
            {
                return GetTaskReceiptInfo(connString, sysLang, optionType, arParameter);
            }
            else
                return null;
        }

        #endregion

        #region GetTaskListTable 方法

        /// <summary>
        /// 获取备料收料任务列表数据集
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        private DataSet GetTaskListTable(string connString,
                string sysLang, string optionType, string[] arParameter)
        {
            // Stays null only when the optionType check fails, which cannot happen through the
            // dispatcher.
            DataSet retValue = null;
            string exeSql = string.Empty;

            if (optionType.Trim() == "GetTaskListTable")
            {
                // Layout: [0] company, [1] personnel, [2] bill condition, [3] stock IDs, each
                // passed as a single string.
                IDbDataParameter[] paramArray = new IDbDataParameter[4];
                paramArray[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 0, arParameter[0]);
                paramArray[1] = DataAccess.CreateInParam("@PersonnelID", DbType.String, 0, arParameter[1]);
                paramArray[2] = DataAccess.CreateInParam("@BillCon", DbType.String, 0, arParameter[2]);
                paramArray[3] = DataAccess.CreateInParam("@StockIDS", DbType.String, 0, arParameter[3]);

                IDbConnection conn = DataAccess.GetConn(connString);
                retValue = DataAccess.RunProc(conn, paramArray, "spWms_Inv_GetTaskListInfo", true);
            }
            return retValue;
        }
        #endregion

        #region GetTaskDeatailInfo 方法

        /// <summary>
        /// 获取任务列表具体明细
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        private DataSet GetTaskDeatailInfo(string connString,
                string sysLang, string optionType, string[] arParameter)
        {
            DataSet retValue = null;
            string exeSql = string.Empty;

            if (optionType.Trim() == "GetTaskDeatailInfo")
            {
                // Layout: [0] company, [1] bill, [2] personnel, [3] task type, [4] source bill;
                // all five entries must exist.
                IDbDataParameter[] paramArray = new IDbDataParameter[5];
                paramArray[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 0, arParameter[0]);
                paramArray[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1]);
                paramArray[2] = DataAccess.CreateInParam("@PersonnelID", DbType.String, 0, arParameter[2]);
                paramArray[3] = DataAccess.CreateInParam("@TaskType", DbType.String, 0, arParameter[3]);
                paramArray[4] = DataAccess.CreateInParam("@SourceBillNo", DbType.String, 0, arParameter[4]);

                IDbConnection conn = DataAccess.GetConn(connString);
                retValue = DataAccess.RunProc(conn, paramArray, "spWms_Inv_GetTaskDeatailInfo", true);
            }
            return retValue;

        }
        #endregion

        #region StartTask 方法

        /// <summary>
        /// 启动任务
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        private string StartTask(string connString, string sysLang, string optionType, string[] arParameter)
        {
            string strSql = string.Empty;

            // Template layout: [0] company, [1] bill, [2] personnel, [3] sequence, [4] source
            // bill, [5] task type. SqlValues keeps these indexes, so {n} is arParameter[n] with
            // its quotes doubled.
            if (optionType.Trim() == "StartTask")
            {
                // The first UPDATE moves status 0 to 1 and stamps BegDate; the second moves status
                // 2 to 1 and keeps BegDate. Both clear EndDate, and running the batch again
                // changes nothing further. The task type then chooses the
                // Wms_PickTaskContainBillList rows: '0'/'1' update Direction 0 rows, '2'/'5'
                // update Direction 1 rows for source bill {4}, '3' updates all Direction 1 rows,
                // and other values update none. SyncStatus < @TaskType means the status only
                // rises.
                strSql = "Update Wms_PickTaskPerson Set BegDate = Getdate(), TaskStatus = 1, EndDate = Null Where CompanyID = '{0}' And BillNo = '{1}' And PersonnelID = '{2}' And Sequence = '{3}' And TaskStatus = 0 \r\n"
                        + "                        Update Wms_PickTaskPerson Set TaskStatus = 1, EndDate = Null Where CompanyID = '{0}' And BillNo = '{1}' And PersonnelID = '{2}' And Sequence = '{3}' And TaskStatus = 2 \r\n"
                        + "                        Declare @TaskType varchar(10)\r\n"
                        + "Select @TaskType = '{5}'\r\n"
                        + "If @TaskType = '0' Or @TaskType = '1'\r\n"
                        + "Begin\r\n"
                        + "\tUpdate Wms_PickTaskContainBillList Set SyncStatus = @TaskType Where CompanyID = '{0}' And BillNo = '{1}' \r\n"
                        + "\t\tAnd Direction = 0 And SyncStatus < @TaskType\r\n"
                        + "End\r\n"
                        + "Else If @TaskType = '2' Or @TaskType = '5'\r\n"
                        + "Begin\r\n"
                        + "\tUpdate Wms_PickTaskContainBillList Set SyncStatus = @TaskType Where CompanyID = '{0}' And BillNo = '{1}' \r\n"
                        + "\t\tAnd SourceBillNo = '{4}' And Direction = 1 And SyncStatus < @TaskType\r\n"
                        + "End\r\n"
                        + "Else If @TaskType = '3'\r\n"
                        + "Begin\r\n"
                        + "\tUpdate Wms_PickTaskContainBillList Set SyncStatus = @TaskType Where CompanyID = '{0}' And BillNo = '{1}'  \r\n"
                        + "\t\tAnd Direction = 1 And SyncStatus < @TaskType\r\n"
                        + "End ";
                // ExecuteScalar runs the whole batch, and its result is ignored.
                DataAccess.ExecuteScalar<string>(connString, string.Format(strSql, SqlValues(arParameter)));

            }

            // Returns "0" even when no row matched.
            return "0";
        }
        #endregion

        #region FinishTask 方法

        /// <summary>
        /// 结束任务
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        private string FinishTask(string connString, string sysLang, string optionType, string[] arParameter)
        {
            string strSql = string.Empty;


            if (optionType.Trim() == "FinishTask")
            {
                // There is no status guard, so this applies from any current status, and repeated
                // calls overwrite EndDate.
                strSql = "Update Wms_PickTaskPerson Set EndDate = Getdate(), TaskStatus = 2 Where CompanyID = '{0}' And BillNo = '{1}' And PersonnelID = '{2}' And Sequence = '{3}'";
                DataAccess.ExecuteScalar<string>(connString, string.Format(strSql, SqlValues(arParameter)));

            }

            // Returns "0" whether or not a row matched.
            return "0";
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="values">传入参数</param>
        /// <returns></returns>
        private static object[] SqlValues(string[] values)
        {
            // Returns object[] so the array binds as string.Format's argument list and index n
            // stays arParameter[n]. Each quote is doubled, so A'B becomes A''B; null entries stay
            // null and format as empty, and a null array returns null.
            return values == null ? null : values.Select(v => (object)(v == null ? null : v.Replace("'", "''"))).ToArray();
        }

        #endregion

        #region SyncBillWmsStatus 方法

        /// <summary>
        /// 同步业务单据的进出库状态
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        public static string SyncBillWmsStatus(string connString, string sysLang, string[] arParameter)
        {
            // Pass-through; the result is whatever AlraTiaPublic.SyncBillWmsStatus returns.
            return AlraTiaPublic.SyncBillWmsStatus(connString, sysLang, arParameter);
        }
        #endregion

        #region UpdatePerTaskStatus 方法

        /// <summary>
        /// 修改人员任务明细状态为已发送
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        private string UpdatePerTaskStatus(string connString, string sysLang, string optionType, string[] arParameter)
        {
            string strSql = string.Empty;


            if (optionType.Trim() == "UpdatePerTaskStatus")
            {
                // Sets SyncStatus 1 on matching Wms_PickTaskPerson rows through the join to the
                // master. Company, bill and personnel are bound parameters. {0} gets the IN list
                // that SqlInParams builds from arParameter[3] using parms, and {1} gets
                // arParameter[4] as extra SQL text.
                strSql = "Update B Set B.SyncStatus = 1\r\n"
                        + "From Wms_PickTaskMaster As A\r\n"
                        + "Inner Join Wms_PickTaskPerson As B On A.CompanyID = B.CompanyID And A.BillNo = B.BillNo \r\n"
                        + "Where A.CompanyID = @CompanyID And A.BillNo = @BillNo And B.PersonnelID = @PersonnelID "
                        + "And B.TaskType In ({0}) {1}";
                List<IDbDataParameter> parms = new List<IDbDataParameter> { DataAccess.CreateInParam("@CompanyID", DbType.String, 50, arParameter[0]), DataAccess.CreateInParam("@BillNo", DbType.String, 50, arParameter[1]), DataAccess.CreateInParam("@PersonnelID", DbType.String, 50, arParameter[2]) };
                DataAccess.ExecuteScalar<string>(connString, string.Format(strSql, SqlInParams(arParameter[3], "TaskType", parms), arParameter[4]), parms.ToArray());

            }

            // Returns "0" whether or not any row was updated.
            return "0";
        }

        #endregion

        #region GetMgPersTaskListTable 方法

        /// <summary>
        /// 生成主管人员调度数据集
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        private DataSet GetMgPersTaskListTable(string connString,
                string sysLang, string optionType, string[] arParameter)
        {
            DataSet retValue = null;
            string exeSql = string.Empty;

            if (optionType.Trim() == "GetMgPersTaskListTable")
            {
                // Layout: [0] company, [1] bill.
                IDbDataParameter[] paramArray = new IDbDataParameter[2];
                paramArray[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 0, arParameter[0]);
                paramArray[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1]);

                IDbConnection conn = DataAccess.GetConn(connString);
                retValue = DataAccess.RunProc(conn, paramArray, "spWms_Inv_GetMGPersTaskInfo", true);
            }
            return retValue;
        }
        #endregion

        #region GetTaskMonitorInfo方法

        /// <summary>
        /// 监控任务明细数据集
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">客户端语言文化</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">传入参数</param>
        /// <returns></returns>
        private DataSet GetTaskMonitorInfo(string connString,
                string sysLang, string optionType, string[] arParameter)
        {
            DataSet retValue = null;
            string exeSql = string.Empty;

            if (optionType.Trim() == "GetTaskMonitorInfo")
            {
                // Layout: [0] company, [1] stock IDs, [2] bill condition, [5] source bill.
                IDbDataParameter[] paramArray = new IDbDataParameter[6];
                paramArray[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 0, arParameter[0]);
                paramArray[1] = DataAccess.CreateInParam("@StockIDS", DbType.String, 0, arParameter[1]);
                paramArray[2] = DataAccess.CreateInParam("@BillCon", DbType.String, 0, arParameter[2]);
                // The indexes cross here: @InOutStockID takes arParameter[4] and @VendCustID takes
                // arParameter[3], so the array order differs from the parameter order.
                paramArray[3] = DataAccess.CreateInParam("@InOutStockID", DbType.String, 0, arParameter[4]);
                paramArray[4] = DataAccess.CreateInParam("@VendCustID", DbType.String, 0, arParameter[3]);
                paramArray[5] = DataAccess.CreateInParam("@SourceBillNo", DbType.String, 0, arParameter[5]);
            
                IDbConnection conn = DataAccess.GetConn(connString);
                retValue = DataAccess.RunProc(conn, paramArray, "spWms_Inv_GetTaskMonitorInfo", true);
            }
            return retValue;

        }

        #endregion

        #region GetTaskReceiptInfo 方法
        /// <summary>
        /// 收货单核对
        /// arParameter[0]  公司ID        arParameter[1]  单号
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetTaskReceiptInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet retValue = null;
            string exeSql = string.Empty;

            if (optionType.Trim() == "GetTaskReceiptInfo")
            {
                // Uses only [0] company and [1] bill; the procedure's DataSet is returned as it
                // comes back.
                IDbDataParameter[] paramArray = new IDbDataParameter[2];
                paramArray[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 0, arParameter[0]);
                paramArray[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1]);

                IDbConnection conn = DataAccess.GetConn(connString);
                retValue = DataAccess.RunProc(conn, paramArray, "spWMS_Check_GetRecCheckDetail", true);
            }
            return retValue;
        }
       #endregion


        #region CreatPURReceiptToMPSCheck 方法
        /// <summary>
        /// 创建检验单
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string CreatPURReceiptToMPSCheck(string connString, string sysLang, string optionType, string[] arParameter)
        {
            string newBillNo = String.Empty;

            // Opens the connection from the instance's ConnString property rather than the
            // connString argument.
            using (IDbConnection conn = DataAccess.GetConn(this.ConnString))
            {

                IDbTransaction trans = DataAccess.OpenTrans(conn);
                try
                {
                    // Layout: [0] company, [1] bill, [2] source bill, [3] user ID.
                    IDbDataParameter[] paramArray = new  IDbDataParameter[]
                        {
                            DataAccess.CreateInParam("@CompanyID", DbType.String, 20, arParameter[0]),
                            DataAccess.CreateInParam("@BillNo", DbType.String, 40, arParameter[1]),
                            DataAccess.CreateInParam("@SourceBillNo", DbType.String, 40, arParameter[2]),
                            DataAccess.CreateInParam("@UserID", DbType.String, 20, arParameter[3])
                        };
                    DataSet retDS = DataAccess.TranRunProc("spWMS_InBillToMPSCheck", paramArray, trans);
                    // Fails when IsNull rejects the result, or when a NewBillNo column exists but
                    // its first row is empty. Reading the number on the next line also needs that
                    // column and at least one row.
                    if (IsNull(retDS) || (retDS.Tables[0].Columns.Contains("NewBillNo")
                         && retDS.Tables[0].Rows[0]["NewBillNo"].ToString().Length < 1))
                    {
                        throw (new Exception("采购到货单流转大货检验单失败"));
                    }
                    newBillNo = retDS.Tables[0].Rows[0]["NewBillNo"].ToString();
                    // The commit comes only after the new number has been read, so a missing
                    // number rolls back the procedure's work.
                    trans.Commit();

                }
                catch (Exception ex)
                {
                    trans.Rollback();
                    // After rolling back, a new Exception carrying only the original message goes
                    // to the caller.
                    throw (new Exception(ex.Message));
                }
                finally
                {
                    // Close runs before the using block disposes the connection.
                    DataAccess.Close(conn);
                }
            }
            return newBillNo;


        }

        #endregion
   }


}
