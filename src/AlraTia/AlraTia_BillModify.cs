/*
 * Handles two WMS-side edits to ERP bills and two lookups over them. The edits are deleting a
 * bill's local copy from its master, detail and size tables, and resetting a bill's WmsStatus to
 * '0', optionally followed by a back-audit stored procedure. Callers reach the edits through the
 * ExecEspecialOperate overloads, either with a DataTable of bills, handled row by row until the
 * first result other than "1", or with positional string arguments for one bill.
 * ExecEspecialOperate2 serves the lookups: the candidate bill list for a company and warehouse,
 * and which bills in a given list already belong to a pick task. Each write path reports success
 * as "1" and otherwise returns error text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlraTia;
using DBACCESS;

namespace AlraTia
{
    /// <summary>
    /// 单据修改
    /// </summary>
    public class AlraTia_BillModify : Lgc_Bill_SubBase
    {
        #region 相关虚方法

        /// <summary>
        /// ExecEspecialOperate
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            string serurnV = string.Empty;
            // Matching is case-insensitive after trimming, and any other tag throws instead of
            // returning error text, unlike the string[] overload further down. Only the first
            // table of dsParameter is read, and it needs CompanyID, BillNo and BillTypeID columns.
            if (optionType.Trim().ToUpper() == "DelLocalSourceBill".ToUpper())//删除本地仓库的原单据
            {
                return DelLocalSourceBill(connString, dsParameter.Tables[0]);
            }
            else
            {
                Exception err = new Exception("错误的标签!" + optionType);
                throw err;
            }
        }

        /// <summary>
        /// ExecEspecialOperate
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            string serurnV = string.Empty;
            // Case-insensitive match. The array supplies the company, operator and user name
            // shared by every row, while the first table of dsParameter supplies each BillNo and
            // BillTypeID.
            if (optionType.Trim().ToUpper() == "UpdateERPBillWMSStatus".ToUpper())//更新ERP单据WMS状态
            {
                return UpdateERPBillWMSStatus(connString, arParameter, dsParameter.Tables[0]);
            }
            else
            {
                Exception err = new Exception("错误的标签!" + optionType);
                throw err;
            }
        }
        #endregion

        #region new method for wcf

        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Stays "-1" when optionType matches neither tag. It is replaced by the exception
            // message if a branch throws, for example when arParameter has fewer elements than the
            // branch indexes.
            string serurnV = "-1";
            try
            {
                #region 删除本地仓库的原单据

                // Tags are compared case-sensitively here, unlike the DataSet overloads. The
                // arguments are company, bill number and bill type, in that order.
                if (optionType.Trim() == "DelLocalSourceBill")
                {
                    return DelLocalSourceBill(connString, arParameter[0], arParameter[1], arParameter[2]);
                }

                #endregion

                #region 更新ERP单据WMS状态

                if (optionType.Trim() == "UpdateERPBillWMSStatus")
                {
                    // arParameter[5] is the back-audit switch: only "1" runs
                    // spWMS_BackAuditERPBillNo after the status reset.
                    return UpdateERPBillWMSStatus(connString, arParameter[0], arParameter[1], arParameter[2], arParameter[3], arParameter[4], arParameter[5]);
                }

                #endregion
            }
            catch (Exception err)
            {
                serurnV = err.Message;
            }
            return serurnV;
        }


        /// <summary>
        /// 执行查询。返回 Dataset
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">语言</param>
        /// <param name="optionType">操作类型</param>
        /// <param name="arParameter">参数</param>
        /// <returns></returns>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Any other tag returns null, so callers must treat null as an unrecognized operation.
            if (optionType.Trim() == "GetERP_BillTable")
            {
                return GetERP_BillTable(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetLocalUsedBill")
            {
                return GetLocalUsedBill(connString, sysLang, optionType, arParameter);
            }
            return null;
        }


        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so a value stays one quoted SQL literal; for example, a'b
            // becomes a''b. Null passes through, and string.Format then renders it as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取ERP单据表结构
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetERP_BillTable(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Builds two selects with matching column lists, one over inbound bills and one over
            // outbound bills, then unions and sorts them. arParameter[0] is the company, [1] the
            // bill type list, [7] the warehouse, [8] the counterpart warehouse, [9] the vendor or
            // customer and [10] an extra condition.
            StringBuilder sbSQL = new StringBuilder();
            StringBuilder sbSQL1 = new StringBuilder();
            List<IDbDataParameter> parms = new List<IDbDataParameter>();
            // The bill types are the only values sent as real parameters. SqlInParams returns the
            // text placed inside IN (...) and adds what it needs to parms, which travel with the
            // final combined query.
            string billTypeIDs = SqlInParams(arParameter[1], "BillTypeID", parms);
            sbSQL1.Append("Select  0 As IsSelect, A.CompanyID, BillNo, BillTypeID, ManualBillNo, StockID, OutStockID As ExchangeStockID, VendCustID, BillDate, CheckDate, Qty, 0 As UpdateStatus from vwWMS_InBill A Where BillTypeID in (" + billTypeIDs + ") ");
            // Lists only audited bills (BillStatus 4) from the last 90 days whose WmsStatus,
            // compared as text with null read as '0', is above '0' and at most '8'. A bill reset
            // to '0' by UpdateERPBillWMSStatus therefore drops out of this list. The {2} slot
            // takes arParameter[10] verbatim, so that value must be empty or a complete fragment
            // starting with And.
            sbSQL1.Append(" And A.CompanyID = '{0}' And BillDate >= DATEADD(dd, -90,getdate()) And A.StockID = '{1}' {2} And A.BillStatus = 4 And Isnull(A.WmsStatus,'0') <= '8' And Isnull(A.WmsStatus,'0') > '0' ");
            if (arParameter[9].Trim() != string.Empty)
            {
                sbSQL1.Append(" And A.VendCustID = '" + EscapeSql(arParameter[9]) + "' ");
            }
            // For inbound bills the counterpart warehouse is OutStockID, which is exposed as
            // ExchangeStockID so both halves of the union share a column.
            if (arParameter[8].Trim() != string.Empty)
            {
                sbSQL1.Append(" And A.OutStockID = '" + EscapeSql(arParameter[8]) + "' ");
            }
            string strSql1 = string.Format(sbSQL1.ToString(), EscapeSql(arParameter[0]), EscapeSql(arParameter[7]), arParameter[10]);
            StringBuilder sbSQL2 = new StringBuilder();
            // The outbound half mirrors the inbound one, except that its counterpart warehouse is
            // InStockID.
            sbSQL2.Append("Select  0 As IsSelect, A.CompanyID, BillNo, BillTypeID, ManualBillNo, StockID, InStockID As ExchangeStockID, VendCustID, BillDate, CheckDate, Qty, 0 As UpdateStatus from vwWMS_OutBill A Where BillTypeID in (" + billTypeIDs + ") ");
            sbSQL2.Append(" And A.CompanyID = '{0}' And BillDate >= DATEADD(dd, -90,getdate()) And A.StockID = '{1}' {2} And A.BillStatus = 4 And Isnull(A.WmsStatus,'0') <= '8' And Isnull(A.WmsStatus,'0') > '0' ");
            if (arParameter[9].Trim() != string.Empty)
            {
                sbSQL2.Append(" And A.VendCustID = '" + EscapeSql(arParameter[9]) + "' ");
            }
            if (arParameter[8].Trim() != string.Empty)
            {
                sbSQL2.Append(" And A.InStockID = '" + EscapeSql(arParameter[8]) + "' ");
            }
            string strSql2 = string.Format(sbSQL2.ToString(), EscapeSql(arParameter[0]), EscapeSql(arParameter[7]), arParameter[10]);
            // Wrapping the union in a derived table lets one Order By sort all rows by bill type,
            // bill number, vendor or customer, then counterpart warehouse.
            sbSQL.Append(" Select * From (");
            sbSQL.Append(strSql1);
            sbSQL.Append(" Union All ");
            sbSQL.Append(strSql2);
            sbSQL.Append(" ) As A Order By BillTypeID, BillNo, VendCustID, ExchangeStockID ");
            // Only the bill-type values in parms are bound as parameters; every other value is
            // already embedded in the SQL text.
            return DataAccess.ExecDataSetQuery(connString, sbSQL.ToString(), parms.ToArray());
        }

        /// <summary>
        /// 获取占用本地仓库的ERP单据
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        private DataSet GetLocalUsedBill(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // The select reads #BillList, which arParameter[1] must create and fill, because that
            // value is prepended verbatim at {0} in the same batch. A listed bill is returned when
            // its BillNo appears as a SourceBillNo in a pick task for company arParameter[0].
            string strSql = "{0} Select A.* From #BillList As A Where Exists(Select Top 1 1 From Wms_PickTaskContainBillList As B Where B.CompanyID = '{1}' And A.BillNo = B.SourceBillNo) ";
            return DataAccess.ExecDataSetQuery(connString, string.Format(strSql, arParameter[1], EscapeSql(arParameter[0])));
        }

        #region 删除本地仓库的原单据

        /// <summary>
        /// 删除本地仓库的原单据
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="dt"></param>
        private string DelLocalSourceBill(string connString, DataTable dt)
        {
            // Each bill is deleted in its own call and transaction. If a later row fails, the
            // earlier rows stay deleted, the failing row's message is returned and the remaining
            // rows are skipped. An empty table returns "1".
            foreach (DataRow row in dt.Rows)
            {
                String CompanyID = row["CompanyID"].ToString();
                string BillNo = row["BillNo"].ToString();
                string BillTypeID = row["BillTypeID"].ToString();
                string ret = DelLocalSourceBill(connString, CompanyID, BillNo, BillTypeID);
                if (ret != "1")
                {
                    return ret;
                }
            }

            return "1";
        }

        /// <summary>
        /// 删除本地仓库的原单据
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="CompanyID"></param>
        /// <param name="BillNo"></param>
        /// <param name="BillTypeID"></param>
        private string DelLocalSourceBill(string connString, string CompanyID, string BillNo, string BillTypeID)
        {
            // The batch first refuses any bill already referenced by a pick task and returns a
            // localized message instead of deleting. Otherwise, in one transaction, it deletes the
            // master, detail and size rows for the nine known bill types and writes a
            // Wms_LogBillAdjust row keyed by the next LogID from spSys_GetNextID. An unknown type
            // deletes nothing but is still logged and reports 1. Any SQL error rolls back and
            // selects ERROR_MESSAGE(), so the batch's first value is 1, the block message or the
            // error text.
            string strSql = @"
Declare @BillNo Nvarchar(40), @BillTypeID nvarchar(40), @CompanyID nvarchar(20), @FormLang nvarchar(10)
Select @CompanyID = '{0}', @BillNo = '{1}', @BillTypeID = '{2}', @FormLang = '{3}'
If Exists(Select Top 1 1 From Wms_PickTaskContainBillList Where CompanyID = @CompanyID And SourceBillNo = @BillNo)
Begin
	Select dbo.fn_GetInfo('WmsBillHadCreateTask', @FormLang) --单据已经生成任务方案，不能操作！
	Return
End
Begin Try
Begin Tran
If @BillTypeID = 'Sal_Ship'
Begin
	Delete SD_Sal_ShipMaster Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Sal_ShipDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Sal_ShipSize Where CompanyID = @CompanyID And BillNo = @BillNo
End
Else If @BillTypeID = 'Sal_Reject'
Begin
	Delete SD_Sal_RejectMaster Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Sal_RejectDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Sal_RejectSize Where CompanyID = @CompanyID And BillNo = @BillNo
End
Else If @BillTypeID = 'Pur_Receipt'
Begin
	Delete SD_Pur_ReceiptMaster Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Pur_ReceiptDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Pur_ReceiptSize Where CompanyID = @CompanyID And BillNo = @BillNo
End
Else If @BillTypeID = 'Pur_Reject'
Begin
	Delete SD_Pur_RejectMaster Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Pur_RejectDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Pur_RejectSize Where CompanyID = @CompanyID And BillNo = @BillNo
End
Else If @BillTypeID = 'Inv_MovReq'
Begin
	Delete SD_Inv_MoveReqMaster Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Inv_MoveReqDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Inv_MoveReqSize Where CompanyID = @CompanyID And BillNo = @BillNo
End
Else If @BillTypeID = 'Inv_MovOut'
Begin
	Delete SD_Inv_MoveMaster Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Inv_MoveDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Inv_MoveSize Where CompanyID = @CompanyID And BillNo = @BillNo
End
Else If @BillTypeID = 'WW_ArrNotice'
Begin
	Delete PM_WW_ArrNoticeMaster Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete PM_WW_ArrNoticeDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete PM_WW_ArrNoticeDetailSize Where CompanyID = @CompanyID And BillNo = @BillNo
End
Else If @BillTypeID = 'Inv_QtckReq'
Begin
	Delete SD_Inv_QTOutReqMaster Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Inv_QTOutReqDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete SD_Inv_QTOutReqSize Where CompanyID = @CompanyID And BillNo = @BillNo
End
Else If @BillTypeID = 'TransRejectNotice'
Begin
	Delete PM_WW_TransRejectNoticeMaster Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete PM_WW_TransRejectNoticeDetail Where CompanyID = @CompanyID And BillNo = @BillNo
	Delete PM_WW_TransRejectNoticeDetailSize Where CompanyID = @CompanyID And BillNo = @BillNo
End
Declare @MaxID nvarchar(20)
Exec spSys_GetNextID @CompanyID, 'Wms_LogBillAdjust', 'LogID', 8, @MaxID OutPut
Insert Into Wms_LogBillAdjust(CompanyID, LogID, BillNo, BillTypeID, ModifyDTM) Values(@CompanyID, @MaxID, @BillNo, @BillTypeID, GetDate())
Commit Tran
Select 1 
End Try
Begin Catch
    RollBack Tran
    Select ERROR_MESSAGE()
End Catch";
            try
            {
                // The language for the fn_GetInfo message is fixed to "CN". Callers compare the
                // returned scalar with "1" to decide success.
                return DataAccess.ExecuteScalar<string>(connString, string.Format(strSql, EscapeSql(CompanyID), EscapeSql(BillNo), EscapeSql(BillTypeID), "CN"));
            }
            catch (Exception err)
            {
                // Failures outside the batch's own TRY, such as connection errors, are logged with
                // the bill keys and returned as text instead of being thrown.
                AlraTiaPublic.SaveErrorLog(connString, CompanyID, BillNo, BillTypeID, "DelLocalSourceBill", err);
                return err.Message;
            }
        }

        #endregion

        #region 更新ERP单据WMS状态

        /// <summary>
        /// 更新ERP单据WMS状态
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private string UpdateERPBillWMSStatus(string connString, string[] arParameter, DataTable dt)
        {
            // Company, operator and user name come from arParameter[0..2] and are the same for
            // every row; only BillNo and BillTypeID vary. Back-audit is always off on this path,
            // and the loop stops at the first bill that does not return "1".
            foreach (DataRow row in dt.Rows)
            {
                string BillNo = row["BillNo"].ToString();
                string BillTypeID = row["BillTypeID"].ToString();

                string CompanyID = arParameter[0];
                string Operator = arParameter[1];//操作员ID
                string UserName = arParameter[2];//用户名

                string ret = UpdateERPBillWMSStatus(connString, CompanyID, BillNo, BillTypeID, Operator, UserName, "0");
                if (ret != "1")
                {
                    return ret;
                }
            }
            return "1";
        }

        /// <summary>
        /// 更新ERP单据WMS状态
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="CompanyID"></param>
        /// <param name="BillNo"></param>
        /// <param name="BillTypeID"></param>
        /// <param name="Operator"></param>
        /// <param name="UserName"></param>
        /// <param name="isBackAudit"></param>
        /// <returns></returns>
        private string UpdateERPBillWMSStatus(string connString, string CompanyID, string BillNo, string BillTypeID, string Operator, string UserName, string isBackAudit)
        {
            // Sets WmsStatus to '0' and stamps ModifyDTM on the master row of the nine known bill
            // types. An unknown type matches no branch and changes nothing, yet the method still
            // returns "1". The batch opens no transaction of its own.
            string strSql = @"
DECLARE @BillNo Nvarchar(40), @BillTypeID nvarchar(40), @CompanyID nvarchar(20), @FormLang nvarchar(10)
DECLARE @Operator VARCHAR(100), @UserName VARCHAR(100)
DECLARE @LogKeyContent VARCHAR(100)

Select @CompanyID = '{0}', @BillNo = '{1}', @BillTypeID = '{2}', @Operator = '{3}', @UserName = '{4}'
If @BillTypeID = 'Sal_Ship'
Begin
	Update SD_Sal_ShipMaster Set WmsStatus = '0', ModifyDTM = GETDATE() Where CompanyID = @CompanyID And BillNo = @BillNo
End
Else If @BillTypeID = 'Sal_Reject'
Begin
	Update SD_Sal_RejectMaster Set WmsStatus = '0', ModifyDTM = GETDATE() Where CompanyID = @CompanyID And BillNo = @BillNo
End
Else If @BillTypeID = 'Pur_Receipt'
Begin
	Update SD_Pur_ReceiptMaster Set WmsStatus = '0', ModifyDTM = GETDATE() Where CompanyID = @CompanyID And BillNo = @BillNo
    --IF NOT EXISTS
    --     (SELECT TOP 1 1
    --      FROM   SDI_Config
    --      WHERE  SysTpye = 'WOS' AND CKey = 'IsAuditBackWhenBackBill' AND CValue = '0')
    --  BEGIN
    --  --反审核--
    --    EXEC spSD_AuditBill_WF @CompanyID, @BillNo, @BillTypeID, 1

    --    UPDATE SD_Pur_ReceiptMaster
    --    SET    BillStatus = '3', CheckDate = NULL, Checker = ''
    --    WHERE  CompanyID = @CompanyID
    --    AND    BillNo = @BillNo

    --    INSERT INTO Sys_AF_AuditFlow(CompanyID, BillKey1, BillKey2, BillKey3, BillKey4, BillKey5, ModuleCode, LevelID, Sequence,
    --                  AuditResult, AuditTime, AuditPostil, AuditUserID, AuditUserName, AuditType, TurnAuditFlag, SendUserID, SendUserName,
    --                  ModifyDTM      )
    --    VALUES      (@CompanyID, @CompanyID, @BillNo, '', '', '', 'SD_PUR_Receipt', '', '0', '2',
    --                 getdate(), 'WMSDelete', @Operator, @UserName, '1', '0', @Operator, @UserName, getdate())

    --    SET @LogKeyContent      = N'采购到货单([SD_Pur_ReceiptMaster]):ModuleCode:SD_PUR_Receipt,CompanyID:' + @CompanyID +
    --                              ',BillNo:' + @BillNo + ',LevelID:'

    --    EXEC spSys_WriteOperateLog @CompanyID = @CompanyID, @UserID = @Operator, @LogComputerUserName = N'WMSInterface',
    --                               @UserName = @UserName, @OperateState = 'AuditBill', @ModuleCode = 'SD_PUR_Receipt',
    --                               @LogKeyContent = @LogKeyContent, @LogContent = N'反审核单据', @LogXMLContent = N'',
    --                               @IPAddress = 'WMSInterface', @HostName = N'WMSInterface'
    --  END
End
Else If @BillTypeID = 'Pur_Reject'
Begin
	Update SD_Pur_RejectMaster Set WmsStatus = '0', ModifyDTM = GETDATE() Where CompanyID = @CompanyID And BillNo = @BillNo
End
Else If @BillTypeID = 'Inv_MovReq'
Begin
	Update SD_Inv_MoveReqMaster Set WmsStatus = '0', ModifyDTM = GETDATE() Where CompanyID = @CompanyID And BillNo = @BillNo
    --IF NOT EXISTS
    --     (SELECT TOP 1 1
    --      FROM   SDI_Config
    --      WHERE  SysTpye = 'WOS' AND CKey = 'IsAuditBackWhenBackBill' AND CValue = '0')
    --  BEGIN
    --   --反审核--
    --    EXEC spSD_AuditBill_WF @CompanyID, @BillNo, @BillTypeID, 1

    --    UPDATE SD_Inv_MoveReqMaster
    --    SET    BillStatus = '3', CheckDate = NULL, Checker = ''
    --    WHERE  CompanyID = @CompanyID
    --    AND    BillNo = @BillNo

    --    INSERT INTO Sys_AF_AuditFlow(CompanyID, BillKey1, BillKey2, BillKey3, BillKey4, BillKey5, ModuleCode, LevelID, Sequence,
    --                  AuditResult, AuditTime, AuditPostil, AuditUserID, AuditUserName, AuditType, TurnAuditFlag, SendUserID, SendUserName,
    --                  ModifyDTM      )
    --    VALUES      (@CompanyID, @CompanyID, @BillNo, '', '', '', 'SD_INV_MoveReq', '', '0', '2',
    --                 getdate(), 'WMSDelete', @Operator, @UserName, '1', '0', @Operator, @UserName, getdate())

    --    SET @LogKeyContent      = N'调拨申请单([SD_Inv_MoveReqMaster]):ModuleCode:SD_INV_MoveReq,CompanyID:' + @CompanyID +
    --                              ',BillNo:' + @BillNo + ',LevelID:'

    --    EXEC spSys_WriteOperateLog @CompanyID = @CompanyID, @UserID = @Operator, @LogComputerUserName = N'WMSInterface',
    --                               @UserName = @UserName, @OperateState = 'AuditBill', @ModuleCode = 'SD_INV_MoveReq',
    --                               @LogKeyContent = @LogKeyContent, @LogContent = N'反审核单据', @LogXMLContent = N'',
    --                               @IPAddress = 'WMSInterface', @HostName = N'WMSInterface'
    --  END
End
Else If @BillTypeID = 'WW_ArrNotice'
Begin
	Update PM_WW_ArrNoticeMaster Set WmsStatus = '0', ModifyDTM = GETDATE() Where CompanyID = @CompanyID And BillNo = @BillNo
End
Else If @BillTypeID = 'Inv_MovOut'
Begin
	Update SD_Inv_MoveMaster Set WmsStatus = '0', ModifyDTM = GETDATE() Where CompanyID = @CompanyID And BillNo = @BillNo
End 
Else If @BillTypeID = 'Inv_QtckReq'
Begin
	Update SD_Inv_QTOutReqMaster Set WmsStatus = '0', ModifyDTM = GETDATE() Where CompanyID = @CompanyID And BillNo = @BillNo
End 
Else If @BillTypeID = 'TransRejectNotice'
Begin
	Update PM_WW_TransRejectNoticeMaster Set WmsStatus = '0', ModifyDTM = GETDATE() Where CompanyID = @CompanyID And BillNo = @BillNo
End 

";
            try
            {
                // The affected-row count is ignored, so a bill number that matches no row still
                // counts as success.
                DataAccess.ExecuteNonQuery(connString, string.Format(strSql, EscapeSql(CompanyID), EscapeSql(BillNo), EscapeSql(BillTypeID), EscapeSql(Operator), EscapeSql(UserName)));
            }
            catch (Exception err)
            {
                AlraTiaPublic.SaveErrorLog(connString, CompanyID, BillNo, BillTypeID, "UpdateERPBillWMSStatus", err);
                return err.Message;
            }

            // The back-audit runs after the status reset, in a separate call. If it fails, its
            // result is returned, but the reset from the earlier call is outside its transaction
            // and is not undone.
            if (isBackAudit == "1")
            {
                //反审核 存储过程
                string ret = WMS_BackAuditERPBillNo(connString, CompanyID, BillNo, BillTypeID, Operator);
                if (ret != "1")
                {
                    return ret;
                }
            }


            return "1";
        }

        /// <summary>
        /// 反审核 存储过程
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="CompanyID"></param>
        /// <param name="BillNo"></param>
        /// <param name="BillTypeID"></param>
        private string WMS_BackAuditERPBillNo(string connString, string CompanyID, string BillNo, string BillTypeID, string Operator)
        {
            // Runs spWMS_BackAuditERPBillNo inside a transaction on its own connection. Commit or
            // rollback is decided from the procedure's @RetVal output as well as from exceptions.
            string result = string.Empty;
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);
            string[] outPutName = new string[] { "@RetVal" };
            string[] outPutString;
            try
            {
                IDbDataParameter[] parameters = new IDbDataParameter[] 
                {
                    DataAccess.CreateInParam("@CompanyID", DbType.String, 10,CompanyID),
                    DataAccess.CreateInParam("@BillNo", DbType.String, 40,BillNo),
                    DataAccess.CreateInParam("@BillTypeID", DbType.String, 20, BillTypeID),
                    DataAccess.CreateInParam("@Operator", DbType.String, 20, Operator),
                    DataAccess.CreateInOutParam("@RetVal", DbType.Int32, 1, -1)
                };
                // @RetVal starts at -1, so unless the procedure sets it to 1 the work is rolled
                // back and that value is returned as the error text.
                DataSet ds = DataAccess.TranRunProc("spWMS_BackAuditERPBillNo", parameters, tran, outPutName, out outPutString);

                // outPutString holds the outputs named in outPutName, so index 0 is @RetVal as
                // text.
                if (outPutString[0] == "1")
                {
                    tran.Commit();
                }
                else
                {
                    tran.Rollback();
                    return outPutString[0];
                }
            }
            catch (Exception err)
            {
                // Any exception rolls back the transaction, logs the bill and returns the message
                // instead of throwing.
                tran.Rollback();
                AlraTiaPublic.SaveErrorLog(connString, CompanyID, BillTypeID, "spWMS_BackAuditERPBillNo", BillNo, err.Message);
                return err.Message;
            }
            finally
            {
                // Runs on every path, including the early returns above, so the connection is
                // closed each time.
                DataAccess.Close(conn);
            }

            return "1";
        }
        #endregion
    }
}
