/*
 * Manages the task-plan list. Deleting a plan through DelBill does nothing and reports "0". The
 * named special operations remove or reassign people on a task bill, delete a whole task plan
 * while resetting its source bills' WMS status, and read sowing storer and per-person task data.
 * Most operations format quote-doubled arParameter values into T-SQL text. UpdateTaskPerson
 * instead loads the rows of a DataSet into a session temp table and calls a stored procedure, all
 * within one transaction. When a guarded statement finds that the task has already started, the
 * caller gets an LgcGetRes message instead of "0".
 */
using System;
using System.Collections.Generic;
using System.Data;

using DBACCESS;

namespace AlraTia
{
    public class AlraTia_TaskProjectList : Lgc_Bill_SubBase
    {
        public AlraTia_TaskProjectList()
        {
        }

        /// <summary>
        /// Adds nothing to the base behaviour; the list is read exactly as the base class reads it.
        /// </summary>
        public override DataSet GetBill(string connString, string sysLang, DataSet fieldDataSet, IList<string> sqlList)
        {
            return base.GetBill(connString, sysLang, fieldDataSet, sqlList);
        }

        #region 删除方案
        public override string DelBill(string connString, string sysLang, DataSet infoDataSet, DataRow masterRow)
        {
            // Returns "0", the value the operations here use for success, without touching the
            // database.
            return "0";
        }
        #endregion

        #region 特殊操作
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Names are matched after trimming; an unmatched name returns string.Empty.
            if (optionType.Trim() == "PersonDelete")
            {
                return PersonDelete(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "UpdateRechecker")
            {
                return UpdateRechecker(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "DeleteProjectTask")
            {
                return DeleteProjectTask(connString, sysLang, optionType, arParameter);
            }
            else
                return string.Empty;
        }

        
        /// <summary>
        /// Overload that carries both positional strings and a DataSet; only UpdateTaskPerson is
        /// reachable through it.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            if (optionType.Trim() == "UpdateTaskPerson")
            {
                return UpdateTaskPerson(connString, arParameter, dsParameter);
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        private static object[] EscapeSql(string[] values)
        {
            if (values == null)
                return null;
            object[] result = new object[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Quote doubling keeps each value inside its literal, e.g. a'b becomes a''b. Null
                // elements stay null, and string.Format renders them as empty text.
                result[i] = values[i] == null ? null : values[i].Replace("'", "''");
            }
            return result;
        }

        /// <summary>
        /// 修改任务人员
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        private string UpdateTaskPerson(string connString, string[] arParameter, DataSet dsParameter)
        {
            string res = "";
            string strSql1 = string.Empty;

            // Index use: [0] CompanyID, [1] StockID, [2] BillNo, [3] TaskType, [4] CheckType. All
            // five go to the procedure as typed parameters.
            string companyID = arParameter[0];
            string stockID = arParameter[1];
            string billNo = arParameter[2];
            string taskType = arParameter[3];
            string checkType = arParameter[4];

            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction trans = DataAccess.OpenTrans(conn);

            try
            {
                strSql1 = "CREATE TABLE #UpdateTaskPerson(Sequence VARCHAR(10),PersonnelID VARCHAR(20), SourceBillNo VARCHAR(40), SourceBillTypeID VARCHAR(20))";
                List<string> lstSql = new List<string>();
                lstSql = AlraTia_Base.GetAllRowSaveSql("#UpdateTaskPerson", dsParameter.Tables[0]);
                // The CREATE is placed first so the temp table exists before the statements built
                // from dsParameter.Tables[0] run. A # table lives only in its session, so these
                // statements and the procedure call all share this one connection and transaction.
                lstSql.Insert(0, strSql1);
                DataAccess.TranExecuteNonQuery(trans, lstSql);

                IDbDataParameter[] parameters = new IDbDataParameter[5];
                parameters[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 10, companyID);
                parameters[1] = DataAccess.CreateInParam<string>("@StockID", DbType.String, 20, stockID);
                parameters[2] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 40, billNo);
                parameters[3] = DataAccess.CreateInParam<string>("@TaskType", DbType.String, 10, taskType);
                parameters[4] = DataAccess.CreateInParam<string>("@CheckType", DbType.String, 10, checkType);

                // Runs in the same transaction, so the procedure sees the temp table rows, and its
                // changes commit or roll back together with them.
                DataSet ds = DataAccess.TranRunProc("spWMS_UpdateTaskProjectPerson", parameters, trans);
                // A null result rolls back and returns a fixed error text. Otherwise the first
                // cell of the first row is the procedure's status code.
                if (Lgc_Bill_SubBase.IsNull(ds))
                {
                    trans.Rollback();
                    return "执行出错";
                }
                else
                    res = ds.Tables[0].Rows[0][0].ToString();

                //操作状态判断
                if (res == "1")//成功
                {
                    trans.Commit();
                    return res;
                }
                else
                {
                    trans.Rollback();
                }

            }
            catch (Exception ex)
            {
                // An exception rolls back and returns its message. The finally block still closes
                // the connection, including after the early returns inside try.
                trans.Rollback();
                return ex.Message;
            }
            finally
            {
                DataAccess.Close(conn);
            }
            return res;
        }

        /// <summary>
        /// 人员删除
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string PersonDelete(string connString, string sysLang, string optionType, string[] arParameter)
        {
            string strSql = string.Empty;
            string strRetVal = "0";
            if (optionType.Trim() == "PersonDelete")
            {

                // Index use: [0] CompanyID, [1] BillNo, [2] Sequence. The delete runs only while
                // that assignment still has TaskStatus 0, so a person whose task has started is
                // kept.
                strSql = @"If Exists(Select Top 1 1 From Wms_PickTaskPerson Where CompanyID = '{0}' And BillNo = '{1}' And Sequence = '{2}' And TaskStatus = 0)
                        Begin Delete Wms_PickTaskPerson Where CompanyID = '{0}' And BillNo = '{1}' And Sequence = '{2}' End";
                int rowCount = DataAccess.ExecuteNonQuery(connString, string.Format(strSql, EscapeSql(arParameter)));
                // With no pending row nothing is deleted and the count is not positive; that
                // becomes the TipTaskStatusHaveChange message. Otherwise the method returns "0".
                if (rowCount <= 0)
                {
                    strRetVal = LgcGetRes.GetInfo("TipTaskStatusHaveChange");
                }

            }
            return strRetVal;
        }

        /// <summary>
        /// 重新分配复核人员
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string UpdateRechecker(string connString, string sysLang, string optionType, string[] arParameter)
        {
            string strSql = string.Empty;
            string strRetVal = "0";
            if (optionType.Trim() == "UpdateRechecker")
            {

                // [3] is the new PersonnelID. The same TaskStatus 0 guard as PersonDelete means
                // only unstarted assignments can be handed to another checker.
                strSql = @"If Exists(Select Top 1 1 From Wms_PickTaskPerson Where CompanyID = '{0}' And BillNo = '{1}' And Sequence = '{2}' And TaskStatus = 0)
                        Begin Update Wms_PickTaskPerson Set PersonnelID = '{3}' Where CompanyID = '{0}' And BillNo = '{1}' And Sequence = '{2}' End";
                int rowCount = DataAccess.ExecuteNonQuery(connString, string.Format(strSql, EscapeSql(arParameter)));
                if (rowCount <= 0)
                {
                    strRetVal = LgcGetRes.GetInfo("TipTaskStatusHaveChange");
                }

            }
            return strRetVal;
        }

        /// <summary>
        /// 删除任务方案
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string DeleteProjectTask(string connString, string sysLang, string optionType, string[] arParameter)
        {
            string strSql = string.Empty;
            string strRetVal = "0";
            if (optionType.Trim() == "DeleteProjectTask")
            {

                // Index use: [0] CompanyID, [1] BillNo, [2] StockID, all inside one T-SQL
                // transaction. For a cycle count (CheckType '2') with unconfirmed check lines, the
                // count log is deleted and every person reset to TaskStatus 0, letting the next
                // guard pass. Then, only if no person has a non-zero status, the storers in its
                // check lines (InRule '1') are unfrozen, and source bills in nine tables get
                // WmsStatus '0'. These steps run before the deletes because they find their rows
                // through the task tables being deleted. The script selects 1 after deleting, 0
                // otherwise.
                strSql = @"
Declare @CompanyID nvarchar(40), @BillNo Nvarchar(40), @StockID Nvarchar(40)
Select @CompanyID = '{0}', @BillNo = '{1}', @StockID = '{2}'

Begin Tran
--DR913  循环盘点未确认时可删除任务
IF EXISTS (SELECT TOP 1 1 FROM dbo.Wms_PickTaskCheckDetail A
INNER JOIN dbo.Wms_PickTaskMaster B ON B.CompanyID = A.CompanyID AND B.BillNo = A.BillNo
WHERE A.CompanyID = @CompanyID AND A.BillNo = @BillNo AND ISNULL(A.ConfirmStatus,'0') = '0' AND B.CheckType = '2')
BEGIN
--删除盘点记录，更新人员状态
DELETE dbo.Wms_MaterialCheckLog WHERE CompanyID = @CompanyID AND WaveBillNo = @BillNo
UPDATE dbo.Wms_PickTaskPerson SET TaskStatus = '0' WHERE CompanyID = @CompanyID AND BillNo = @BillNo
END

If Not Exists(Select Top 1 1 From Wms_PickTaskPerson Where CompanyID = @CompanyID And BillNo = @BillNo And Isnull(TaskStatus,'0') <> '0')
Begin

UPDATE A SET A.IsFrozen = 0
FROM dbo.Wms_Bas_Storer A
INNER JOIN dbo.Wms_PickTaskCheckDetail B ON B.CompanyID = A.CompanyID AND A.StorerID = B.StorerID
INNER JOIN dbo.Wms_PickTaskMaster C ON C.CompanyID = B.CompanyID AND B.BillNo = C.BillNo 
WHERE A.CompanyID = @CompanyID AND A.StockID = @StockID AND B.BillNo = @BillNo AND C.CheckType = '2' AND C.InRule = '1'

    Update A Set A.WmsStatus = '0' From SD_Pur_ReceiptMaster As A Where A.CompanyID = @CompanyID And Exists(Select Top 1 1 From Wms_PickTaskContainBillList T Where T.CompanyID = A.CompanyID And T.BillNo = @BillNo And T.SourceBillNo = A.BillNo)
    Update A Set A.WmsStatus = '0' From SD_Pur_RejectMaster As A Where A.CompanyID = @CompanyID And Exists(Select Top 1 1 From Wms_PickTaskContainBillList T Where T.CompanyID = A.CompanyID And T.BillNo = @BillNo And T.SourceBillNo = A.BillNo)
    Update A Set A.WmsStatus = '0' From SD_Sal_ShipMaster As A Where A.CompanyID = @CompanyID And Exists(Select Top 1 1 From Wms_PickTaskContainBillList T Where T.CompanyID = A.CompanyID And T.BillNo = @BillNo And T.SourceBillNo = A.BillNo)
    Update A Set A.WmsStatus = '0' From SD_Sal_RejectMaster As A Where A.CompanyID = @CompanyID And Exists(Select Top 1 1 From Wms_PickTaskContainBillList T Where T.CompanyID = A.CompanyID And T.BillNo = @BillNo And T.SourceBillNo = A.BillNo)
    Update A Set A.WmsStatus = '0' From SD_Inv_MoveReqMaster As A Where A.CompanyID = @CompanyID And Exists(Select Top 1 1 From Wms_PickTaskContainBillList T Where T.CompanyID = A.CompanyID And T.BillNo = @BillNo And T.SourceBillNo = A.BillNo)
    Update A Set A.WmsStatus = '0' From SD_Inv_MoveMaster As A Where A.CompanyID = @CompanyID And Exists(Select Top 1 1 From Wms_PickTaskContainBillList T Where T.CompanyID = A.CompanyID And T.BillNo = @BillNo And T.SourceBillNo = A.BillNo)
    Update A Set A.WMSStatus = '0' From PM_WW_TransRejectNoticeMaster As A Where A.CompanyID = @CompanyID And Exists(Select Top 1 1 From Wms_PickTaskContainBillList T Where T.CompanyID = A.CompanyID And T.BillNo = @BillNo And T.SourceBillNo = A.BillNo)
    Update A Set A.WmsStatus = '0' From SD_Inv_QTOutReqMaster As A Where A.CompanyID = @CompanyID And Exists(Select Top 1 1 From Wms_PickTaskContainBillList T Where T.CompanyID = A.CompanyID And T.BillNo = @BillNo And T.SourceBillNo = A.BillNo)
    Update A Set A.WmsStatus = '0' From PM_WW_ArrNoticeMaster As A Where A.CompanyID = @CompanyID And Exists(Select Top 1 1 From Wms_PickTaskContainBillList T Where T.CompanyID = A.CompanyID And T.BillNo = @BillNo And T.SourceBillNo = A.BillNo)

	Delete Wms_PickTaskPerson Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete Wms_PickTaskCheckDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete Wms_PickTaskContainBillList Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete Wms_PickTaskCrStockDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete Wms_PickTaskInDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete Wms_PickTaskMaster Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete Wms_PickTaskMoveDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete Wms_PickTaskOutDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete Wms_PickTaskPickDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete Wms_PickTaskPickSowingDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete Wms_PickTaskReceiptDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete Wms_PickTaskStyleStorerDetail Where CompanyID = @CompanyID And BillNo = @BillNo
    Delete Wms_PickTaskPerGroup Where CompanyID = @CompanyID And BillNo = @BillNo


	Select 1
End
Else
Begin
	Select 0
END
Commit Tran
";
                // Reads the 1 or 0 selected by the script. A 0 means someone has started work and
                // becomes the TipProjectHasStartForDel message, while 1 leaves "0" for success.
                int intResult = DataAccess.ExecuteScalar<int>(connString, string.Format(strSql, EscapeSql(arParameter)));
                if (intResult <= 0)
                {
                    strRetVal = LgcGetRes.GetInfo("TipProjectHasStartForDel");
                }

            }
            return strRetVal;
        }
        #endregion


        #region 特殊操作2
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // An unknown name returns null.
            if (optionType.Trim() == "GetSowingStorerInfo")
            {
                return GetSowingStorerInfo(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetPersonTaskInfo")
            {
                return GetPersonTaskInfo(connString, sysLang, optionType, arParameter);
            }
            else
                return null;
        }

        /// <summary>
        /// 取播种货主信息
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetSowingStorerInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet dataSetRet = new DataSet();
            string strSql = string.Empty;
            if (optionType.Trim() == "GetSowingStorerInfo")
            {
                // Index use: [0] CompanyID, [1] BillNo. Group By returns each ExchangeObject,
                // SourceBillNo and SowingStorerID combination once, however many pick lines share
                // it.
                strSql = @" Select ExchangeObject, SourceBillNo, SowingStorerID From Wms_PickTaskPickDetail 
Where CompanyID = '{0}' And BillNo = '{1}' Group By ExchangeObject, SourceBillNo, SowingStorerID ";
                DataTable dataTableSmall = DataAccess.ExecDataTableQuery(connString, string.Format(strSql, EscapeSql(arParameter)));

                // A DataTable can be in only one DataSet, so it is detached before being added to
                // the returned one.
                if (dataTableSmall.DataSet != null)
                {
                    dataTableSmall.DataSet.Tables.Remove(dataTableSmall);
                }

                dataSetRet.Tables.Add(dataTableSmall);
            }

            return dataSetRet;
        }

        /// <summary>
        /// 取人员任务信息
        /// </summary>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetPersonTaskInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string strSql = string.Empty;
            if (optionType.Trim() == "GetPersonTaskInfo")
            {
                // Index use: [0] CompanyID, [1] StockID, [2] StartDate, [3] EndDate, [4] TaskType.
                // The values are formatted into literal assignments, so dates longer than 10
                // characters are cut to fit Varchar(10). TaskType must be text that SQL Server can
                // convert to Int, or the batch fails.
                strSql = @"Declare @CompanyID Varchar(20), @StockID Varchar(20), @StartDate Varchar(10), @EndDate  Varchar(10), @TaskType Int
Select @CompanyID = '{0}', @StockID = '{1}', @StartDate = '{2}', @EndDate = '{3}', @TaskType = '{4}'
Exec spWms_Inv_GetStockPersonTaskInfo @CompanyID, @StockID, @StartDate, @EndDate, @TaskType";
                ds = DataAccess.ExecDataSetQuery(connString, string.Format(strSql, EscapeSql(arParameter)));
            }
            return ds;
        }
        #endregion
    }
}
