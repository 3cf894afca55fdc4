/*
 * Routes stock-count operations, selected by an option-type string compared case-insensitively, to
 * private handlers that call stored procedures or run composed SQL on the pick-task and
 * inventory-check tables. The DataSet overloads fetch task and bill detail or import uploaded rows
 * through a temporary table. The string overloads save task detail, push count results into check
 * bills, post scans to stock, compute differences, generate follow-up tasks and set task status.
 * Each writing handler opens its own connection and transaction and commits only after all its
 * steps succeed. Most string handlers return "0" for success and a message or short code
 * otherwise.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using DBACCESS;
using LanguageResource;

namespace AlraTia
{
    /// <summary>
    /// 单据确认管理
    /// </summary>
    public class AlraTia_MaterialStoreCheckConfirm2 : Lgc_Bill_SubBase
    {
        public AlraTia_MaterialStoreCheckConfirm2()
		{
		}
        /// <summary>
        /// The checks are independent ifs, but the option names differ, so at most one runs. An
        /// unknown option returns a new, empty DataSet.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter) 
        {
            DataSet ds = new DataSet();
            StringBuilder strBuilder = new StringBuilder();
            #region 根据拣货方案号，及仓库ID取数
            // Both sides are upper-cased, so "wms_getpicktaskcheckdata" selects this branch too.
            if (optionType.ToUpper() == "WMS_GetPickTaskCheckData".ToUpper())
            {
                ds = GetPickTaskCheckData(connString, optionType, sysLang, arParameter);
            }

            //增加该单生成盘点时对应盘点任务的仓库信息
            if (optionType.ToUpper() == "GetCheckBillDetail".ToUpper())
            {
                ds = GetCheckBillDetail(connString, optionType, sysLang, arParameter);
            }
            #endregion

            return ds;
        }

        /// <summary>
        /// Only the Excel import uses this overload; any other option yields an empty DataSet.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType,
           string[] arParameter, DataSet dsParameter)
        {
            DataSet ds = new DataSet();
            //上传现存量excel
            if (optionType.ToUpper() == "WMS_InsertExcel".ToUpper())
            {
                ds = InsertExcel(connString, optionType, sysLang, arParameter, dsParameter);
            }

            return ds;
        }
        //分类
        //集合波次 1
		//扫描盘点
		//开始盘点
		//已核查 2
		//取消波次
		//波次完成 2
        #region 分类
        //集合波次
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            // An unmatched option returns "0", the same string most handlers return on success.
            string _sResult = "0";

            #region 生成拣货任务
            if (optionType.ToUpper() == "WMS_PickTaskCheckConfirm1".ToUpper())
            {
                _sResult = PickTaskCheckConfirm(connString, optionType, sysLang, arParameter, dsParameter);
            }
            #endregion

            //将非期初盘点的盘点明细的不一致数量和一致数量同步到盘点单
            if (optionType.ToUpper() == "WMS_PickTaskUpdateCheckConfirm".ToUpper())
            {
                _sResult = WMS_PickTaskUpdateCheckConfirm(connString, optionType, sysLang, arParameter, dsParameter);
            }

            return _sResult;
        }
        //扫描盘点
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter) 
        {
            // Only the scan-posting option is handled here; anything else returns "0".
            string _sResult = "0";

            if (optionType.ToUpper() == "WMS_PickTaskCheckConfirm2".ToUpper())
            {
                _sResult = PickTaskCheckUpdateStock(connString, optionType, sysLang, dsParameter);
            }

            return _sResult;
        }
        //开始盘点
        //已核查
        //波次完成
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter) 
        {
            // These options carry only string arguments. The checks below answer "0" or "1" (the
            // stock-update check also "3"), while LoopPickTaskDiff and LoopPickTaskDataConfirm
            // return data strings.
            string _sResult = "0";

            #region 检查单据是否审核
            if (optionType.ToUpper() == "ChecktPickTaskCheckBillState".ToUpper())
            {
                _sResult = ChecktPickTaskCheckBillState(connString, optionType, sysLang, arParameter);
            }
            #endregion
            #region 检查存储过程执行是否成功
            if (optionType.ToUpper() == "ChecktPickTaskCheckStockUpdate".ToUpper())
            {
                _sResult = ChecktPickTaskCheckStockUpdate(connString, optionType, sysLang, arParameter);
            }
            #endregion

            #region 将拣货方案的明细修改为已核查
            if (optionType.ToUpper() == "WMS_PickTaskCheckLocalState".ToUpper())
            {
                _sResult = PickTaskCheckLocalState(connString, optionType, sysLang, arParameter);
            }
            #endregion

            #region 判断当前用户输入的盘点数量与系统中的盘点数量，是否一致，以判断当前库存是否为有效盘点
            if (optionType.ToUpper() == "CheckPickTaskCheckStockIsAudit".ToUpper())
            {
                _sResult = CheckPickTaskCheckStockIsAudit(connString, optionType, sysLang, arParameter);
            }
            #endregion

            //集货差异计算
            if (optionType.ToUpper() == "WMS_LoopPickTaskDiff".ToUpper())
            {
                _sResult = LoopPickTaskDiff(connString, optionType, sysLang, arParameter);
            }

            //生成二次盘点明细
            if (optionType.ToUpper() == "WMS_LoopPickTaskDataConfirm".ToUpper())
            {
                _sResult = LoopPickTaskDataConfirm(connString, optionType, sysLang, arParameter);
            }

            //完成已盘点明细处理（已核查）
            if (optionType.ToUpper() == "WMS_LoopPickTaskCheckLocalState".ToUpper())
            {
                _sResult = LoopPickTaskCheckLocalState(connString, optionType, sysLang, arParameter);
            }

            return _sResult;
        }
        #endregion

        /***以下为调用存储过程区****/

        #region 生成拣货任务
        private DataSet GetPickTaskCheckData(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // CreateParam builds seven parameters for this option, so arParameter needs at least
            // six entries (indexes 0–5).
            IDbDataParameter[] mParam = CreateParam(optionType, arParameter, sysLang);
            DataSet dsDetail = null;
            try
            {
                dsDetail = DataAccess.RunProc(connString, mParam, "spWMS_GetPickTaskCheckData2");
            }
            catch (Exception)
            {
                // The bare throw rethrows with the original stack trace, so the caller sees the
                // stored-procedure error unchanged.
                throw;
            }
            return dsDetail;
        }

        //增加该单生成盘点时对应盘点任务的仓库信息
        private DataSet GetCheckBillDetail(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // arParameter[0] is the company and arParameter[1] the bill number; BillNo is sized
            // 2000 so a long value still fits.
            DataSet dsDetail = null;

            IDbConnection _cDBConn = DataAccess.GetConn(connString);
            IDbDataParameter[] mParam = new IDbDataParameter[2];
            mParam[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0].ToString());
            mParam[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 2000, arParameter[1].ToString());
            try
            {
                dsDetail = DataAccess.RunProc(_cDBConn, mParam, "spWMS_GetCheckBillNoDetail", false);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // This method opened the connection itself, so it closes it here on both success
                // and error.
                DataAccess.Close(_cDBConn);
            }
            return dsDetail;
        }

        /// <summary>
        /// Replaces the task's source-bill and detail rows for the given bills. It deletes existing
        /// rows, then inserts rows from ds.Tables[0] and ds.Tables[1], so running it twice leaves
        /// one copy rather than duplicates. Returns "0" or the exception message.
        /// </summary>
        private string PickTaskCheckConfirm(string connString, string optionType, string sysLang, string[] arParameter, DataSet ds)
        {
            IDbConnection _cDBConn = DataAccess.GetConn(connString);
            IDbTransaction _cDBTransaction = DataAccess.OpenTrans(_cDBConn);
            string _sResult = "0";
            try
            {
                string _sql =
@"
DELETE FROM WmsSD_PickTaskStockCheckSourceBillNo WHERE CompanyID = '{0}' AND BillNo IN ({1})
DELETE FROM WmsSD_PickTaskStockCheckDetail WHERE CompanyID = '{0}' AND BillNo IN ({1})
";

                // Table 0 feeds the source-bill table and table 1 the detail table; both must
                // exist or the index throws into the catch.
                List<string> ListSaveSql1 = AlraTia_Base.GetAllRowSaveSql("WmsSD_PickTaskStockCheckSourceBillNo", ds.Tables[0]);
                List<string> ListSaveSql2 = AlraTia_Base.GetAllRowSaveSql("WmsSD_PickTaskStockCheckDetail", ds.Tables[1]);

                // The deletes run before the inserts. The company has its quotes doubled, and the
                // bill list goes through QuoteBillNoList, e.g. " 'A1', n'B''2'" becomes
                // 'A1',N'B''2' inside IN ( ).
                DataAccess.TranExecuteNonQuery(_cDBTransaction, string.Format(_sql, arParameter[0].ToString().Replace("'", "''"), QuoteBillNoList(arParameter[1].ToString())));

                DataAccess.TranExecuteNonQuery(_cDBTransaction, ListSaveSql1);
                DataAccess.TranExecuteNonQuery(_cDBTransaction, ListSaveSql2);

                _cDBTransaction.Commit();
            }
            catch (Exception e)
            {
                // Any failure in delete or insert undoes both, and the message replaces "0".
                _cDBTransaction.Rollback(); _sResult = e.Message;
            }
            finally
            {
                DataAccess.Close(_cDBConn);
            }
            return _sResult;
        }
        #endregion

        #region 三种状态
        //已核查：已核查后，进入扫描盘点，待计划下次任务时修改为已核查

        //将非期初盘点的盘点明细的不一致数量和一致数量同步到盘点单
        private string WMS_PickTaskUpdateCheckConfirm(string connString, string optionType, string sysLang, string[] arParameter, DataSet ds)
        {
            // Pushes matched and unmatched count quantities into the check bills. Rows of
            // ds.Tables[1] are loaded into a session temp table, then the procedure runs once for
            // each row of ds.Tables[0], all in one transaction. Returns "0", "1" for too few
            // tables, or an exception message.
            string _sResult = "0";
            IDbConnection _cDBConn = DataAccess.GetConn(connString);
            IDbTransaction _cDBTransaction = DataAccess.OpenTrans(_cDBConn);
            // With fewer than two tables it returns "1" before any SQL runs and closes the
            // connection here, because the finally below is not reached.
            if (ds.Tables.Count < 2)
            {
                DataAccess.Close(_cDBConn);
                return "1";
            }
            try
            {
                // A # temp table belongs to the connection's session, so it must be created on
                // this connection; the procedure called on the same connection can read it.
                string _sql = "Create Table #Wms_MaterialCheckLog(CompanyID Varchar(20),WaveBillNo Varchar(20),SourceBillNo Varchar(40),SourceBillTypeID Varchar(40),MaterialID Varchar(20),MaterialCode Varchar(20),MaterialShortName nVarchar(60),SizeID Varchar(20),Qty INT) ";

                List<string> ListSaveSql2 = AlraTia_Base.GetAllRowSaveSql("#Wms_MaterialCheckLog", ds.Tables[1]);
                DataAccess.TranExecuteNonQuery(_cDBTransaction, _sql);
                DataAccess.TranExecuteNonQuery(_cDBTransaction, ListSaveSql2);

                // Each row of table 0 supplies one source bill and its type; the company and task
                // bill number come from arParameter for every call.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    IDbDataParameter[] pTemp = 
                {
                    GetDBParamString("@CompanyID",50,arParameter[0].ToString()),
                    GetDBParamString("@BillNo",50,arParameter[1].ToString()),
                    GetDBParamString("@SourceBillNo",50,dr["SourceBillNo"].ToString()),
                    GetDBParamString("@SourceBillTypeID",50,dr["SourceBillTypeID"].ToString()),
                    GetDBParamString("@FormLang",10,sysLang)
                };
                    // All calls share one transaction, so if the third of three calls fails, the
                    // first two are undone as well.
                    DataAccess.TranRunProc("spWMS_PickTaskUpdateCheckDataConfirm2", _cDBTransaction, pTemp);//盘点任务更新盘点单
                }

                // The drop runs before commit. On an error path, the rollback undoes the table's
                // creation.
                _sql = "Drop Table #Wms_MaterialCheckLog ";
                DataAccess.TranExecuteNonQuery(_cDBTransaction, _sql);
                _cDBTransaction.Commit();
            }
            catch (Exception e)
            {
                _cDBTransaction.Rollback(); _sResult = e.Message;
            }
            finally
            {
                DataAccess.Close(_cDBConn);
            }
            return _sResult;
        }

        //开始盘点前已核查，为未处理明细
        //集合波次
        /// <summary>
        /// 集合波次差异计算
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="optionType"></param>
        /// <param name="sysLang"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string LoopPickTaskDiff(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // The result is a list of material IDs joined by " ,", or "" when the first table has
            // no rows. It is "1" when the procedure returns nothing, and "-1" on any exception.
            string _sResult = "";
            using (IDbConnection _cDBConn = DataAccess.GetConn(connString))
            {
                IDbTransaction _cDBTransaction = DataAccess.OpenTrans(_cDBConn);
                try
                {
                    IDbDataParameter[] pTemp = 
                {
                    GetDBParamString("@CompanyID",50,arParameter[0].ToString()),
                    GetDBParamString("@StockID",50,arParameter[1].ToString()),
                    GetDBParamString("@BillNo",50,arParameter[2].ToString())
                };
                    // arParameter holds company, stock ID and bill number, in that order.
                    DataSet dsDetail = DataAccess.TranRunProc("spWMS_LoopPickTaskDiff2", pTemp, _cDBTransaction);
                    if (!isNull(dsDetail))
                    {
                        DataTable detail = dsDetail.Tables[0];
                        string tempMaterial = "";
                        // Example: IDs M1, M2, M3 give SPF(M1) + " ," + SPF(M2) + " ," + SPF(M3);
                        // the last item breaks out without a trailing separator.
                        for (int i = 0; i < detail.Rows.Count; i++)
                        {
                            if (i == detail.Rows.Count - 1)
                            {
                                tempMaterial = tempMaterial + SPF(detail.Rows[i]["MaterialID"].ToString());
                                break;
                            }
                            else
                            {
                                tempMaterial = tempMaterial + SPF(detail.Rows[i]["MaterialID"].ToString()) + " ,";
                            }
                        }
                        _sResult = tempMaterial;
                    }
                    else
                    {
                        _cDBTransaction.Rollback();
                        _sResult = "1"; //执行未成功
                    }
                }
                catch
                {
                    _cDBTransaction.Rollback();
                    // The exception itself is discarded; callers only see "-1".
                    _sResult = "-1"; //执行异常
                }
                finally
                {
                    DataAccess.Close(_cDBConn);
                }
            }
            return _sResult;
        }

        /// <summary>
        /// Generates a follow-up count task. On success it returns the new bill number from the
        /// procedure's first row; otherwise it returns a message. arParameter needs five entries:
        /// company, bill, user, material condition and stock ID.
        /// </summary>
        private string LoopPickTaskDataConfirm(string connString, string optionType, string sysLang, string[] arParameter)
        {
            string _sResult = "0";
            using (IDbConnection _cDBConn = DataAccess.GetConn(connString))
            {
                IDbTransaction _cDBTransaction = DataAccess.OpenTrans(_cDBConn);
                try
                {
                    IDbDataParameter[] pTemp = 
                {
                    GetDBParamString("@CompanyID",50,arParameter[0].ToString()),
                    GetDBParamString("@BillNo",50,arParameter[1].ToString()),
                    GetDBParamString("@UserID",50,arParameter[2].ToString()),
                    GetDBParamString("@MatCondition",1000,arParameter[3].ToString()),
                    GetDBParamString("@StockID",50,arParameter[4].ToString())
                };
                    DataSet dsDetail = DataAccess.TranRunProc("spWMS_LoopPickTaskDataConfirm", pTemp, _cDBTransaction);
                    if (!isNull(dsDetail))
                    {
                        DataTable detail = dsDetail.Tables[0];

                        // If the first table has no rows, Rows[0] throws and the catch returns the
                        // exception message after rolling back.
                        _sResult = detail.Rows[0]["NewBillNo"].ToString();
                        // The commit happens only when the returned number passes the IsNull
                        // check; otherwise the work is rolled back and a retry message is
                        // returned.
                        if (!IsNull(_sResult))
                        {
                            _cDBTransaction.Commit();
                        }
                        else
                        {
                            _cDBTransaction.Rollback();
                            _sResult = "生成任务方案失败,请重复当前操作!";
                        }
                    }
                    else
                    {
                        _cDBTransaction.Rollback();
                        _sResult = "脚本执行失败,请重复当前操作!";
                    }
                }
                catch (Exception e)
                {
                    _cDBTransaction.Rollback();
                    _sResult = e.Message;
                }
                finally
                {
                    _cDBConn.Close();
                }
            }
            return _sResult;
        }

        //集合波次差异完成处理（已盘点）
        private string PickTaskCheckLocalState(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // Closes the count stage of the listed tasks. The master ProjectStatus becomes 1, and
            // each count-type person record gets an end date and status '2', in one batch. Returns
            // "0" or the exception message.
            IDbConnection _cDBConn = DataAccess.GetConn(connString);
            IDbTransaction _cDBTransaction = DataAccess.OpenTrans(_cDBConn);
            string _sResult = "0";
            try
            {
                string _sql = string.Empty;
                //将未处理状态改为已处理状态，以免出现重复已盘点情况

                _sql += " Update Wms_PickTaskMaster Set ProjectStatus = 1 Where CompanyID = '{0}' And BillNo IN({1}) ";

                // EndDate is set only while null, so repeated calls keep the first end time.
                _sql += " Update Wms_PickTaskPerson Set EndDate=Isnull(EndDate,Getdate()),TaskStatus='2' Where CompanyID='{0}' And BillNo IN ({1}) And TaskType='11'";

                // Both statements share {0} and {1}, so one Format fills the company and the
                // re-quoted bill list into each.
                DataAccess.TranExecuteNonQuery(_cDBTransaction, string.Format(_sql.ToString(), arParameter[0].ToString().Replace("'", "''"), QuoteBillNoList(arParameter[1].ToString())));
                _cDBTransaction.Commit();
            }
            catch (Exception e)
            {
                _cDBTransaction.Rollback(); _sResult = e.Message;
            }
            finally
            {
                DataAccess.Close(_cDBConn);
            }
            return _sResult;
        }

        //波次完成处理
        /// <summary>
        /// 集合波次完成明细处理
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="optionType"></param>
        /// <param name="sysLang"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string LoopPickTaskCheckLocalState(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // Same two updates as PickTaskCheckLocalState, except the master ProjectStatus is set
            // to 2 instead of 1.
            IDbConnection _cDBConn = DataAccess.GetConn(connString);
            IDbTransaction _cDBTransaction = DataAccess.OpenTrans(_cDBConn);
            string _sResult = "0";
            try
            {
                string _sql = string.Empty;

                _sql += " Update Wms_PickTaskMaster Set ProjectStatus = 2 Where CompanyID = '{0}' And BillNo IN({1}) ";

                _sql += " Update Wms_PickTaskPerson Set EndDate=Isnull(EndDate,Getdate()),TaskStatus='2' Where CompanyID='{0}' And BillNo IN ({1}) And TaskType='11'";

                DataAccess.TranExecuteNonQuery(_cDBTransaction, string.Format(_sql.ToString(), arParameter[0].ToString().Replace("'", "''"), QuoteBillNoList(arParameter[1].ToString())));
                _cDBTransaction.Commit();
            }
            catch (Exception e)
            {
                _cDBTransaction.Rollback(); _sResult = e.Message;
            }
            finally
            {
                DataAccess.Close(_cDBConn);
            }
            return _sResult;
        }
        #endregion

        #region 扫描盘点
        /// <summary>
        /// Posts scanned counts to stock by calling the procedure once per row of ds.Tables[0].
        /// Each call uses that row's company, bill and operator. All calls share one transaction,
        /// so one failing row undoes every earlier row.
        /// </summary>
        private string PickTaskCheckUpdateStock(string connString, string optionType, string sysLang, DataSet ds)
        {
            IDbConnection _cDBConn = DataAccess.GetConn(connString);
            IDbTransaction _cDBTransaction = DataAccess.OpenTrans(_cDBConn);
            string _sResult = "0";
            try
            {

                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    IDbDataParameter[] pTemp = new IDbDataParameter[4];
                    pTemp[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10,
                        ds.Tables[0].Rows[i]["CompanyID"].ToString());
                    pTemp[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0,
                        ds.Tables[0].Rows[i]["BillNo"].ToString());
                    pTemp[2] = DataAccess.CreateInParam("@Operator", DbType.String, 0,
                        ds.Tables[0].Rows[i]["Operator"].ToString());
                    pTemp[3] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);

                    DataAccess.TranRunProc("spWMS_PickTaskCheckDataUpdateStock2", _cDBTransaction, pTemp);
                }
                _cDBTransaction.Commit();
            }
            catch (Exception e)
            {
                _cDBTransaction.Rollback();
                _sResult = e.Message;
            }
            finally
            {
                DataAccess.Close(_cDBConn);
            }
            return _sResult;
        }
        #endregion

        #region 判断是否已审核，以执行获取盘点差异的存储过程
        /// <summary>
        /// Returns "0" when at least one bill matches the status conditions and "1" otherwise.
        /// Under Inv_Check, arParameter[1] must be a quoted comma list for IN ( ). In the other
        /// mode it is a single raw bill number compared with =, after its quotes are doubled.
        /// </summary>
        private string ChecktPickTaskCheckBillState(string connString, string optionType, string sysLang, string[] arParameter)
        {
            string _sResult = "1";
            StringBuilder _sSearch = new StringBuilder();
            _sSearch.Clear();
            /*
             Inv_ScanCheck：盘点扫描不稽核
             Inv_Check：盘点扫描自动稽核

            1.BillStatus：单据状态（0f:出转单 1:待审核 2:已审核 3:返审 4：盘点完成 5：稽核退回 6：已拣货 7：已核查 8：已发货 9:已稽核 10:已签收 11:异常签收 12:款货相符 13:款货不符 14:已返单 15:已退单 16:再配送 18:已出货 19：加价(已出转单后，添加记录类型为加价时) 20：已领取 21：已配送 22：已退货 23：已上架 24：已返架 25：部分领取）
            2.IsNeedSecendCheck：是否需要二次盘点
            3.FirstAuditBillStatus/CallbackAuditBillStatus：稽核单据状态（0：未开始 1：计划 2：盘点 3：中止 4：完成 5：初审 6：复审）
             */
            if (arParameter[2] == "Inv_Check")
            {
                _sSearch.Append(" Select Top 1 1  ");
                _sSearch.Append(" From SD_Inv_CheckMaster ");
                _sSearch.Append(" Where CompanyID = '" + arParameter[0].Replace("'", "''") + "' and BillNo IN (" + QuoteBillNoList(arParameter[1]) + ")  and BillStatus = 4 And FirstAuditBillStatus In (0,3)");
            }
            else
            {
                _sSearch.Append(" Select Top 1 1  ");
                _sSearch.Append(" From SD_Inv_CheckMaster ");
                // Outside Inv_Check, the bill also needs a finished first audit and a callback
                // audit status of 0 or 3, using the codes listed above.
                _sSearch.Append(" Where CompanyID = '" + arParameter[0].Replace("'", "''") + "' and BillNo = '" + arParameter[1].Replace("'", "''") + "'  and BillStatus = 4 And FirstAuditBillStatus = 4 And CallbackAuditBillStatus In (0,3)");
            }
            DataTable _objDT = DataAccess.ExecDataTableQuery(connString, _sSearch.ToString());
            if (_objDT.Rows.Count > 0)
            {
                _sResult = "0";
            }
            return _sResult;
        }


        /// <summary>
        /// 检查当前盘点方案，是否完成所有明细的盘点。
        /// 只有当完成盘点方案的所有明细盘点后，方可计算差异，以及更改波次号明细状态与拣货/补货方案明细状态
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="optionType"></param>
        /// <param name="sysLang"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private string CheckPickTaskCheckStockIsAudit(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // Only Inv_Check builds a query, which looks for listed bills whose count is complete
            // but whose first audit is not 4. In other modes no query runs and null goes to
            // isNull. The result is "0" when isNull accepts the table, otherwise "1".
            string _sResult = "1";
            StringBuilder _sSearch = new StringBuilder();

            //生成档判断
            /*
             Inv_ScanCheck：盘点扫描不稽核
             Inv_Check：盘点扫描自动稽核
             */
            if (arParameter[2] == "Inv_Check")
            {
                _sSearch.Append(" Select Top 1 1  ");
                _sSearch.Append(" From SD_Inv_CheckMaster ");
                _sSearch.Append(" Where CompanyID = '" + arParameter[0].Replace("'", "''") + "' and BillNo IN (" + QuoteBillNoList(arParameter[1]) + ")  and BillStatus = 4 And FirstAuditBillStatus <> 4 ");
            }

            DataTable _objDT = _sSearch.Length > 0 ? DataAccess.ExecDataTableQuery(connString, _sSearch.ToString()) : null;
            if (isNull(_objDT))
            {
                _sResult = "0";
            }
            return _sResult;
        }
        #endregion

        #region 检查存储过程执行是否成功
        /// <summary>
        /// Decides whether stock posting may proceed. It returns "1" when Inv_Check is active and a
        /// second count is required, "3" when an open gain or loss transfer bill already exists for
        /// these check bills, "0" otherwise, or an exception message.
        /// </summary>
        private string ChecktPickTaskCheckStockUpdate(string connString, string optionType, string sysLang, string[] arParameter)
        {
            //当自动稽核时，要上传多张单，所以，收货方案判断是否审核时，用语句in（）
            //若稽核的状态为不稽核时，且状态为单次盘点，无论是不稽核还是自动稽核，都会执行下面的收货单稽核
            //若稽核的是自动稽核时，但当为二次盘点，则报一个错，return 1
            /*
             Inv_ScanCheck：盘点扫描不稽核
             Inv_Check：盘点扫描自动稽核

            1.BillStatus：单据状态（0f:出转单 1:待审核 2:已审核 3:返审 4：盘点完成 5：稽核退回 6：已拣货 7：已核查 8：已发货 9:已稽核 10:已签收 11:异常签收 12:款货相符 13:款货不符 14:已返单 15:已退单 16:再配送 18:已出货 19：加价(已出转单后，添加记录类型为加价时) 20：已领取 21：已配送 22：已退货 23：已上架 24：已返架 25：部分领取）
            2.IsNeedSecendCheck：是否需要二次盘点
            3.FirstAuditBillStatus/CallbackAuditBillStatus：稽核单据状态（0：未开始 1：计划 2：盘点 3：中止 4：完成 5：初审 6：复审）
             */
            StringBuilder _sSearch = new StringBuilder();
            string _sResult = "0";
            DataTable _objDT = null;
            try
            {
                _sSearch.Clear();
                _sSearch.Append(" Select IsNeedSecendCheck  ");
                _sSearch.Append(" From SD_Inv_CheckMaster ");
                // The bill list is re-quoted once and reused by both queries.
                string _sBillNoList = QuoteBillNoList(arParameter[1]);
                _sSearch.Append(" Where CompanyID = '" + arParameter[0].Replace("'", "''") + "' and BillNo IN( " + _sBillNoList + ")");
                _objDT = DataAccess.ExecDataTableQuery(connString, _sSearch.ToString());
                // Only the first returned row's flag is read, even when several bills are listed.
                // An empty result or a DBNull flag throws, and the catch returns the exception
                // message.
                if (arParameter[2] == "Inv_Check" && Convert.ToBoolean(_objDT.Rows[0][0]))
                {
                    _sResult = "1";
                    return _sResult;
                }

                //盘点数为负的情况下将会产生差异单。所以需要判断是否已经存在产生有差异的收货或发货单
                _sSearch.Clear();
                _sSearch.Append(" Select Top 1 1  ");
                _sSearch.Append(" From SD_Inv_TransMaster ");
                // Transfer bills of type Inv_Pyrk or Inv_Pkck that were sourced from these
                // Inv_Check bills and have BillStatus below 4 block the update.
                _sSearch.Append(" Where CompanyID = '" + arParameter[0].Replace("'", "''") + "' And BillTypeID In ('Inv_Pyrk','Inv_Pkck') and SourceBillNo IN (" + _sBillNoList + ") And SourcebtID = 'Inv_Check' And BillStatus<4");
                _objDT = DataAccess.ExecDataTableQuery(connString, _sSearch.ToString());
                if (_objDT.Rows.Count > 0)
                {
                    _sResult = "3";
                    return _sResult;
                }

            }
            catch (Exception e)
            {
                _sResult = e.Message;
            }

            return _sResult;
        }
        #endregion

        //导入Excel
        #region 导入Excel
        private DataSet InsertExcel(string connString, string optionType, string sysLang, string[] arParameter,
           DataSet dsParameter)
        {
            // Imports uploaded rows by loading dsParameter.Tables[0] into #TmpDetail (StorerCode,
            // BarCode, Qty) and calling the import procedure on the same connection. A @RetVal of
            // -1 rolls back and returns the procedure's data set. An exception returns a
            // one-message data set.
            DataSet ds = null;
            DataTable _dt = new DataTable();
            _dt = dsParameter.Tables[0];

            //创建临时表
            string _sTempTable = @"CREATE TABLE #TmpDetail(StorerCode VARCHAR(40),BarCode VARCHAR(40),Qty INT)";

            //组临时表insert语句
            List<string> insertTmp = AlraTia_Base.GetAllRowSaveSql("#TmpDetail", _dt);
            IDbConnection _DBConn = DataAccess.GetConn(connString);
            IDbTransaction _DBTransaction = DataAccess.OpenTrans(_DBConn);

            #region 执行存储过程参数处理部分
            // Names the output parameters to read back; _sOutPara returns their values in the same
            // order.
            string[] _sOutParameter = new string[1] { "@RetVal" };
            string[] _sOutPara;
            IDbDataParameter[] pTemp = CreateParam(optionType, arParameter, sysLang);
            #endregion

            try
            {
                DataAccess.TranExecuteNonQuery(_DBTransaction, _sTempTable);

                DataAccess.TranExecuteNonQuery(_DBTransaction, insertTmp);

                //执行存储过程
                ds = DataAccess.TranRunProc("spWMS_Bas_StoreCheckConfirmImport", pTemp, _DBTransaction, _sOutParameter, out _sOutPara);

                // @RetVal is sent in as -1 by CreateParam, so it also reads -1 if the procedure
                // never assigns it, and the import is rolled back.
                if (_sOutPara[0].ToString() == "-1")
                {
                    _DBTransaction.Rollback();
                    return ds;
                }

                _DBTransaction.Commit();
            }
            catch (Exception e)
            {
                _DBTransaction.Rollback();
                return AlraTiaPublic.ReturnDataSetOneMsg(e.Message);
            }
            finally
            {
                DataAccess.Close(_DBConn);
            }
            return ds;
        }
        #endregion

        #region 处理存储过程参数
        /// <summary>
        /// Builds the procedure parameters for an option type and returns null for an option it
        /// does not know. Each branch indexes arParameter directly, so a shorter array throws
        /// IndexOutOfRangeException.
        /// </summary>
        private IDbDataParameter[] CreateParam(string optionType, string[] arParameter, string sysLang)
        {
            StringBuilder strBuilder = new StringBuilder();
            IDbDataParameter[] pTemp = null;

            //查询
            #region 生成拣货任务存储过程
            if (optionType.ToUpper() == "WMS_GetPickTaskCheckData".ToUpper())
            {
                pTemp = new IDbDataParameter[7];
                pTemp[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                pTemp[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                pTemp[2] = DataAccess.CreateInParam("@SBillDate", DbType.String, 20, arParameter[2].ToString());
                pTemp[3] = DataAccess.CreateInParam("@EBillDate", DbType.String, 20, arParameter[3].ToString());
                pTemp[4] = DataAccess.CreateInParam("@StockID", DbType.String, 0, arParameter[4].ToString());
                pTemp[5] = DataAccess.CreateInParam("@Status", DbType.String, 0, arParameter[5].ToString());
                pTemp[6] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
                return pTemp;
            }
            #endregion

            //生成拣货任务
            #region 新增拣货任务存储过程
            if (optionType.ToUpper() == "WMS_PickTaskCheckConfirm1".ToUpper())
            {
                pTemp = new IDbDataParameter[5];
                pTemp[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                pTemp[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                pTemp[2] = DataAccess.CreateInParam("@SourceBillNo", DbType.String, 0, arParameter[2].ToString());
                pTemp[3] = DataAccess.CreateInParam("@SourceBillTypeID", DbType.String, 0, arParameter[3].ToString());
                pTemp[4] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
                return pTemp;
            }
            #endregion

            //扫描盘点存储过程
            #region 拣货任务盘点扫描存储过程
            if (optionType.ToUpper() == "WMS_PickTaskCheckConfirm2".ToUpper())
            {
                pTemp =
                   new IDbDataParameter[6];
                pTemp[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                pTemp[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                pTemp[2] = DataAccess.CreateInParam("@SourceBillNo", DbType.String, 0, arParameter[2].ToString());
                pTemp[3] = DataAccess.CreateInParam("@SourceBillTypeID", DbType.String, 0, arParameter[3].ToString());
                pTemp[4] = DataAccess.CreateInParam("@Operator", DbType.String, 0, arParameter[4].ToString());
                pTemp[5] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
                return pTemp;
            }
            #endregion

            //导入Excel
            if (optionType.ToUpper() == "WMS_InsertExcel".ToUpper())
            {
                pTemp = new IDbDataParameter[5];

                pTemp[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                pTemp[1] = DataAccess.CreateInParam("@WaveBillNo", DbType.String, 100, arParameter[1].ToString());
                pTemp[2] = DataAccess.CreateInParam("@Personnel", DbType.String, 100, arParameter[2].ToString());
                pTemp[3] = DataAccess.CreateInParam("@StockID", DbType.String, 100, arParameter[3].ToString());
                // @RetVal is an in/out integer starting at -1, which InsertExcel reads as the
                // failure value.
                pTemp[4] = DataAccess.CreateInOutParam("@RetVal", DbType.Int32, 1, -1);
            }
            return pTemp;
        }
        #endregion 

        /// <summary>
        /// 将以逗号分隔的单号字符串常量列表重新组成IN()列表
        /// </summary>
        private static string QuoteBillNoList(string billNoList)
        {
            // Parses items that are single-quoted literals, optionally prefixed with N or n, where
            // '' inside a literal stands for one quote. Items are separated by commas with
            // optional whitespace. Example: " 'A1' , n'B''2'," gives 'A1',N'B''2'; a trailing
            // comma is dropped, and empty or whitespace-only input gives "". A missing opening
            // quote, an unterminated literal or any separator other than a comma throws
            // ArgumentException.
            StringBuilder result = new StringBuilder();
            int pos = 0;
            int len = billNoList.Length;
            while (pos < len)
            {
                while (pos < len && char.IsWhiteSpace(billNoList[pos])) pos++;
                if (pos >= len) break;
                bool unicode = false;
                if (billNoList[pos] == 'N' || billNoList[pos] == 'n') { unicode = true; pos++; }
                if (pos >= len || billNoList[pos] != '\'') throw new ArgumentException("billNoList");
                pos++;
                StringBuilder value = new StringBuilder();
                while (true)
                {
                    if (pos >= len) throw new ArgumentException("billNoList");
                    char c = billNoList[pos++];
                    if (c == '\'')
                    {
                        // A doubled quote adds one quote to the value and parsing continues; a
                        // lone quote ends the literal.
                        if (pos < len && billNoList[pos] == '\'') { value.Append('\''); pos++; }
                        else break;
                    }
                    else value.Append(c);
                }
                if (result.Length > 0) result.Append(",");
                // The value is re-escaped on output, so one apostrophe is written back as two and
                // only whole quoted items reach the IN list.
                result.Append(unicode ? "N'" : "'").Append(value.ToString().Replace("'", "''")).Append("'");
                while (pos < len && char.IsWhiteSpace(billNoList[pos])) pos++;
                if (pos < len)
                {
                    // After an item only a comma or the end of input is allowed, so "'A1' 'B2'"
                    // throws.
                    if (billNoList[pos] != ',') throw new ArgumentException("billNoList");
                    pos++;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// 为指定SQL文本参数(字符串类型)创建一个SqlParameter参数
        /// </summary>
        /// <param name="paramName"></param>
        /// <param name="size"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IDbDataParameter GetDBParamString(string paramName, int size, string value)
        {
            // The declared size is kept only when positive and longer than the value; otherwise 0
            // is passed. Example: size 50 with "ABC" gives 50, while a 60-character value gives 0.
            // A null value throws on Length.
            int sValueSize = 0;
            if (size > 0 && value.Length < size)
            {
                sValueSize = size;
            }
            return DataAccess.CreateInParam(paramName, DbType.String, sValueSize, value);
        }
    }
}
