/*
 * Handles the custom operations of a second bill module by option name. ExecEspecialOperate and
 * ExecEspecialOperate2 trim the option, match it against fixed names and forward to private
 * methods, returning an empty string or null otherwise. Several operations reuse static methods of
 * AlraTia_ProjectFirst and AlraTia_ProjectThird or call AlraTiaPublic. The outbound and inventory
 * lookups here call stored procedures through DataAccess, taking their parameters by position from
 * arParameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using DBACCESS;

namespace AlraTia
{
    public class AlraTia_ProjectSecond : Lgc_Bill_SubBase
    {
        public AlraTia_ProjectSecond()
        { }
        #region 特殊操作
        /// <summary>
        /// Handles the same three string options as AlraTia_ProjectFirst, matched exactly after
        /// trimming; other names give an empty string.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            if (optionType.Trim() == "GetBillNo") { return GetBillNo(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "PostBillData") { return PostBillData(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "SyncBillWmsStatus") { return SyncBillWmsStatus(connString, sysLang, optionType, arParameter); }
            return string.Empty;
        }
        /// <summary>
        /// Adds nothing of its own: the DataSet overload goes straight to the base class.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            return base.ExecEspecialOperate(connString, sysLang, optionType, dsParameter);
        }
        /// <summary>
        /// Compared with AlraTia_ProjectFirst, this adds the outbound bill and storer inventory
        /// options and has no GetPur_BillTable_Inv. Unknown names give null.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            if (optionType.Trim() == "GetPur_BillTable") { return GetPur_BillTable(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "GetPurUsedBill") { return GetPurUsedBill(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "GetPurBillSize") { return GetPurBillSize(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "GetOut_BillTable") { return GetOut_BillTable(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "GetOutBillSize") { return GetOutBillSize(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "GetStorerInfo") { return GetStorerInfo(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "CheckStorerTypeKind") { return CheckStorerTypeKind(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "GetPersonTaskInfo") { return GetPersonTaskInfo(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "GetStorerMatInvInfo") { return GetStorerMatInvInfo(connString, sysLang, optionType, arParameter); }
            return null;
        }
        /// <summary>
        /// Both put-away options run AlraTia_ProjectFirst.CalcPutShelf, which chooses the procedure
        /// from optionType.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            if (optionType.Trim() == "Calc_PutShelf") { return AlraTia_ProjectFirst.CalcPutShelf(connString, sysLang, optionType, arParameter, dsParameter); }
            else if (optionType.Trim() == "Calc_PutShelf_Lin") { return AlraTia_ProjectFirst.CalcPutShelf(connString, sysLang, optionType, arParameter, dsParameter); }

            return null;
        }

        #endregion

        #region 客户特殊需求方法

        #region 采购验收单、验收分配、采购入库单关闭按钮操作
        /// <summary>
        /// 采购验收单、验收分配
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetPur_BillTable(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Reuses the static query on vwWMS_InBill; arParameter keeps its four positions, and
            // sysLang and optionType are not used.
            return AlraTia_ProjectFirst.GetPur_BillTable(connString, arParameter);
        }

        #endregion

        #region 采购收货子界面使用界面

        /// <summary>
        /// Returns distinct source bill numbers from Wms_PickTaskReceiptDetail for company
        /// arParameter[0] whose source type is Pur_Receipt and whose ReceiptStatus is below 4. Any
        /// other option gives an empty DataSet.
        /// </summary>
        private DataSet GetPurUsedBill(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = new DataSet();
            string sqlStr = string.Empty;

            if (optionType.Trim() == "GetPurUsedBill")
            {
                sqlStr = " Select Distinct SourceBillNo From Wms_PickTaskReceiptDetail As A Where A.CompanyID = '{0}' And A.SourceBillTypeID = 'Pur_Receipt' And A.ReceiptStatus < 4  ";

                // Every element of arParameter is escaped and passed as a format argument, but
                // only {0} is used. Extra elements are ignored, while an empty array makes
                // string.Format throw.
                DataTable dt = DataAccess.ExecDataTableQuery(connString, string.Format(sqlStr, arParameter.Select(p => AlraTia_ProjectFirst.SqlText(p)).ToArray()));
                // The table is detached first because a DataTable can have only one owning
                // DataSet.
                if (dt.DataSet != null)
                {
                    dt.DataSet.Tables.Remove(dt);
                }
                ds.Tables.Add(dt);
            }

            return ds;
        }

        /// <summary>
        /// Runs the batch in arParameter[2], then spWms_Inv_GetRecTaskDetail with arParameter[0]
        /// and arParameter[1], in one transaction committed together. The connection comes from
        /// this object's ConnString property rather than from the connString argument.
        /// </summary>
        private DataSet GetPurBillSize(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet dtParameter = null;
            //调用存储过程    
            using (IDbConnection conn = DataAccess.GetConn(this.ConnString))
            {
                IDbTransaction tr = DataAccess.OpenTrans(conn);
                int num = 0;
                try
                {
                    num = DataAccess.TranExecuteNonQuery(tr, arParameter[2]);
                    IDbDataParameter[] @params ={DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 50, arParameter[0]),
											    DataAccess.CreateInParam<string>("@GuidID", DbType.String, 50, arParameter[1])
                                              };
                    dtParameter = DataAccess.TranRunProc("spWms_Inv_GetRecTaskDetail", @params, tr);

                    tr.Commit();
                }
                catch (Exception ex)
                {
                    // A failure undoes both steps before the exception goes back to the caller.
                    tr.Rollback();
                    throw ex;
                }
                finally
                {
                    DataAccess.Close(conn);
                }
            }

            return dtParameter;
        }

        #endregion

        #region 发货子界面使用界面

        private DataSet GetOut_BillTable(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Delegates to the static method on AlraTia_ProjectThird; sysLang and optionType are
            // not passed on.
            return AlraTia_ProjectThird.GetOut_BillTable(connString, arParameter);             
        }

        private DataSet GetOutBillSize(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet dtParameter = null;
            string sqlStr = string.Empty;

            if (optionType.Trim() == "GetOutBillSize")
            {
                IDbDataParameter[] p2 = 
                                               {DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 0, arParameter[0]),
							                    DataAccess.CreateInParam<int>("@RetMatCollect", DbType.Int32, 0, 0),
						                        DataAccess.CreateInParam<string>("@ShipBillList", DbType.String, 0, arParameter[1]),
                                                DataAccess.CreateInParam<string>("@MovBillList", DbType.String, 0, arParameter[2]),
                                                DataAccess.CreateInParam<string>("@PurRejectBillList", DbType.String, 0, arParameter[3]),
                                                DataAccess.CreateInParam<string>("@PriorityScript", DbType.String, 0, arParameter[4])
                                               };

                //调用存储过程
                IDbConnection conn = DataAccess.GetConn(connString);
                dtParameter = DataAccess.RunProc(conn, p2, "spWms_Inv_GetTaskOutDetail", true);
            }

            return dtParameter;
        }



        #endregion

        #region 基础数据（发货+商家信息+物料库存信息）
        /// <summary>
        /// Returns null unless optionType is GetStorerInfo; otherwise it returns the result of
        /// AlraTiaPublic.GetStorerInfo.
        /// </summary>
        private DataSet GetStorerInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string sqlStr = string.Empty;

            if (optionType.Trim() == "GetStorerInfo")
            {
                ds = AlraTiaPublic.GetStorerInfo(connString, sysLang, arParameter);
            }

            return ds;
        }

        private DataSet CheckStorerTypeKind(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string sqlStr = string.Empty;

            if (optionType.Trim() == "CheckStorerTypeKind")
            {
                ds = AlraTiaPublic.CheckStorerTypeKind(connString, sysLang, arParameter);
            }

            return ds;
        }



        #endregion 

        #region 生成上架任务：可上架数量-重新分配任务时要用到

        private DataSet GetStorerMatInvInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string sqlStr = string.Empty;

            if (optionType.Trim() == "GetStorerMatInvInfo")
            {
                sqlStr = @" Exec spWms_Inv_GetMaterialStorerInv @CompanyID, @StockID, @MaterialCon, @MatConIsMat ";
                IDbDataParameter[] parms = { DataAccess.CreateInParam("@CompanyID", DbType.String, 20, arParameter[0]), DataAccess.CreateInParam("@StockID", DbType.String, 20, arParameter[1]),
                                             DataAccess.CreateInParam("@MaterialCon", DbType.String, 0, arParameter[2]), DataAccess.CreateInParam("@MatConIsMat", DbType.String, 1, arParameter[3]) };

                ds = DataAccess.ExecDataSetQuery(connString, sqlStr, parms);
            }

            return ds;
        }
       
        #endregion

        #region  扫描作业人员作业任务信息
        /// <summary>
        /// Passes the call through to AlraTiaPublic.GetPersonTaskInfo; it returns null when the
        /// option does not match.
        /// </summary>
        private DataSet GetPersonTaskInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string sqlStr = string.Empty;

            if (optionType.Trim() == "GetPersonTaskInfo")
            {
                ds = AlraTiaPublic.GetPersonTaskInfo(connString, sysLang, arParameter);
            }
            return ds;
        }
        #endregion 

        #endregion

        #region 单据编号规则及保存单据

        /// <summary>
        /// Numbers bills the same way as AlraTia_ProjectFirst.GetBillNo: the prefix arParameter[1]
        /// + arParameter[2], then the configured BoCiBillNo value, then a three-digit sequence. The
        /// sequence is one above the highest existing one for company arParameter[0], so PK01B007
        /// is followed by PK01B008, and no match yields PK01B001.
        /// </summary>
        private string GetBillNo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // 获取单据编号规则及保存单据
            string sql = string.Empty;
            string billNo = string.Empty;
            if (optionType.Trim() == "GetBillNo")
            {
                string billNoPrefix = arParameter[1] + arParameter[2];

                string[] args = { AlraTia_ProjectFirst.SqlText(billNoPrefix), AlraTia_ProjectFirst.SqlText(arParameter[0]), AlraTia_ProjectFirst.SqlText(billNoPrefix) };

                sql = "Select Isnull(Max(BillNo),'{0}000') From Wms_PickTaskMaster Where CompanyID = '{1}' And BillNo Like '{2}%'";
                billNo = DataAccess.ExecuteScalar<string>(connString, string.Format(sql, args));

                int n = 0;
                // A non-numeric tail leaves n at 0, so the sequence restarts at 001.
                int.TryParse(billNo.Substring(billNo.Length - 3, 3), out n);
                billNo = billNoPrefix + DataAccess.ExecuteScalar<string>(connString, "SELECT TOP 1 ISNULL(CValue,'') FROM dbo.SDI_Config WHERE SysTpye='BillNo' AND CKey='BoCiBillNo'") + (n + 1).ToString("000");
            }

            return billNo;
        }
        /// <summary>
        /// Runs each arParameter element as one SQL statement in a single transaction. Returns "0"
        /// on success, or the exception message after rolling everything back.
        /// </summary>
        private string PostBillData(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // 获取单据编号规则及保存单据
            string str = "0";
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);
            try
            {
                if (optionType.Trim() == "PostBillData")
                {
                    DataAccess.TranExecuteNonQuery(tran, arParameter.ToList());
                    tran.Commit();
                }
            }
            catch (Exception ex)
            {
                tran.Rollback();
                str = ex.Message;
            }
            finally
            {
                DataAccess.Close(conn);
            }
            return str;
        }
        #endregion

        #region 同步单据三次接单状态
        /// <summary>
        /// "-1" signals an option name that does not match.
        /// </summary>
        private string SyncBillWmsStatus(string connString, string sysLang, string optionType, string[] arParameter)
        {
            if (optionType.Trim() == "SyncBillWmsStatus")
            {
                return AlraTiaPublic.SyncBillWmsStatus(connString, sysLang, arParameter);
            }
            else { return "-1"; }
        }
        #endregion

    }
}
