/*
 * Allocates electronic waybill codes for outbound orders in batches recorded in a log table. The
 * two entry methods copy each order of a wave or pick bill whose WaybillCode is still empty into
 * EWS_Log_GetWaybill under one new LogID, then call GetWaybillByLogID. That method groups the rows
 * by carrier code and loads sender and API settings through GetSenderInfoWithWmsStock. It passes
 * each group to GetWaybillByLogIDCpCode, which pages through the rows ten at a time, calls
 * GetWaybillTaobao.GetWaybill and writes each code or error onto its log row. The entry methods
 * then copy the logged codes back to EWS_Out_OrderMaster.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using DBACCESS;

namespace AlraTia.WaybillCode
{
    /// <summary>
    /// 电子面单
    /// </summary>
    public class GetWaybill : AlraTia_Base
    {
        /// <summary>
        /// 获取电子面单
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="CompanyID">货主编号</param>
        /// <param name="StockID">仓库编号</param>
        /// <param name="WaveBillNo">波次单号</param>
        /// <returns></returns>
        public static string GetWaybillByWaveBillNo(string connString, string CompanyID, string StockID, string WaveBillNo)
        {
            #region SQL

            // The new LogID is max(LogID)+1, read under UPDLOCK and HOLDLOCK inside the
            // transaction, so two concurrent callers cannot take the same number; an empty table
            // yields 1. One log row is inserted per order on the wave whose WaybillCode is empty.
            // ObjectId is set to OutBillID, and the package values are fixed: volume 1, weight 1,
            // one item named 'shoe'. The final SELECT returns the LogID only if at least one row
            // was inserted, so a wave with no pending orders gives an empty table.
            string sqlInLog = @"
DECLARE @LogID INT
BEGIN TRAN
SELECT @LogID = max(LogID) + 1 FROM EWS_Log_GetWaybill WITH (UPDLOCK, HOLDLOCK)
IF @LogID IS NULL SET @LogID = 1

INSERT INTO EWS_Log_GetWaybill(LogID, ObjectId, ModuleCode, Flag, OutBillID, OrderBillNo, CpCode, Province, City, District, Town,
                               Detail, ReceiverName, Mobile, Phone, PackageVolume, PackageWeight, ItemCount, ItemName, WaybillCode,
                               ErrorMsg, ModifyDTM)
  SELECT @LogID, d.OutBillID, 'EWMS', '', d.OutBillID, d.OrderBillNo, d.LogisticsCode,
         isnull(e.Province, ''), isnull(e.City, ''), isnull(e.Area, ''), isnull(e.Town, ''), isnull(e.DetailAddress, ''),
         isnull(e.BuyerName, ''), isnull(e.Mobile, ''), isnull(e.Tel, ''), 1, 1,
         1 ItemCount, 'shoe' ItemName, '' WaybillCode, '', getdate()
  FROM   EWS_Out_WaveBillMaster a
         INNER JOIN EWS_Out_PickBillMaster b ON a.CompanyID = b.CompanyID AND a.WaveBillNo = b.WaveBillNo
         INNER JOIN EWS_Out_PickBillDetail c ON b.CompanyID = c.CompanyID AND b.PickBillNo = c.PickBillNo
         INNER JOIN EWS_Out_OrderMaster d ON c.OutBillID = d.OutBillID
         LEFT JOIN EWS_Out_OrderReceiverInfo e ON d.OutBillID = e.OutBillID
  WHERE  a.CompanyID = '{0}' AND a.StockID = '{1}' AND a.WaveBillNo = '{2}' AND d.WaybillCode = ''
COMMIT TRAN

SELECT LogID From EWS_Log_GetWaybill Where LogID = @LogID
";
            
            #endregion
            
            try
            {
                DataTable dtLogID = DataAccess.ExecDataTableQuery(connString, string.Format(sqlInLog, AlraTia_Base.SF(CompanyID), AlraTia_Base.SF(StockID), AlraTia_Base.SF(WaveBillNo)));

                // When no order matched, the final SELECT finds no row; that case ends either here
                // or in the catch below when Rows[0] is read.
                if (AlraTia_Base.isNull(dtLogID))
                {
                    AlraTiaPublic.SaveErrorLog(connString, CompanyID, StockID, "GetWaybillByWaveBillNo", WaveBillNo, "dtLogID is null");
                    return "-1:创建日志失败";
                }

                // This LogID is the key for all per-carrier work and fills {0} in sqlUpOrder.
                int LogID = AlraTiaPublic.ToInt(dtLogID.Rows[0]["LogID"]);

                // Errors from the carrier calls end up in each log row's ErrorMsg, and the update
                // below runs whatever this returns.
                GetWaybillByLogID(connString, CompanyID, StockID, LogID);

                #region SQL

                // Copies each log row's WaybillCode onto its order, matched by OutBillID. Rows
                // that got no code still hold the '' written at insert. Their orders therefore
                // keep an empty WaybillCode and are picked up again by a later call.
                string sqlUpOrder = @"
UPDATE b
SET    b.WaybillCode = a.WaybillCode
FROM   EWS_Log_GetWaybill a INNER JOIN EWS_Out_OrderMaster b ON a.LogID = {0} AND a.OutBillID = b.OutBillID
WHERE  a.LogID = {0}";

                #endregion

                DataAccess.ExecuteNonQuery(connString, string.Format(sqlUpOrder, LogID));

                // Success returns the LogID as text; failures return strings starting with "-1:"
                // or "-2:".
                return LogID + "";

            }
            catch (Exception ex)
            {
                // Any database or remote error lands here. Log rows already committed for this
                // LogID stay in the table.
                AlraTiaPublic.SaveErrorLog(connString, CompanyID, StockID, "GetWaybillByWaveBillNo", WaveBillNo, ex.Message);
                return "-2:" + ex.Message;
            }
        }

        /// <summary>
        /// 获取电子面单
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="CompanyID">货主编号</param>
        /// <param name="StockID">仓库编号</param>
        /// <param name="PickBillNo">拣货单号</param>
        /// <returns></returns>
        public static string GetWaybillByPickBillNo(string connString, string CompanyID, string StockID, string PickBillNo)
        {
            #region SQL

            // Uses the same LogID allocation and insert as the wave version, but takes orders
            // directly from the pick bill's detail rows. StockID is not part of this filter.
            string sqlInLog = @"
DECLARE @LogID INT
BEGIN TRAN
SELECT @LogID = max(LogID) + 1 FROM EWS_Log_GetWaybill WITH (UPDLOCK, HOLDLOCK)
IF @LogID IS NULL SET @LogID = 1

INSERT INTO EWS_Log_GetWaybill(LogID, ObjectId, ModuleCode, Flag, OutBillID, OrderBillNo, CpCode, Province, City, District, Town,
                               Detail, ReceiverName, Mobile, Phone, PackageVolume, PackageWeight, ItemCount, ItemName, WaybillCode,
                               ErrorMsg, ModifyDTM)
  SELECT @LogID, b.OutBillID, 'EWMS', '', b.OutBillID, b.OrderBillNo, b.LogisticsCode,
         isnull(c.Province, ''), isnull(c.City, ''), isnull(c.Area, ''), isnull(c.Town, ''), isnull(c.DetailAddress, ''),
         isnull(c.BuyerName, ''), isnull(c.Mobile, ''), isnull(c.Tel, ''), 1, 1,
         1 ItemCount, 'shoe' ItemName, '' WaybillCode, '', getdate()
  FROM   EWS_Out_PickBillDetail a
         INNER JOIN EWS_Out_OrderMaster b ON a.OutBillID = b.OutBillID
         LEFT JOIN EWS_Out_OrderReceiverInfo c ON a.OutBillID = c.OutBillID
  WHERE  a.CompanyID = '{0}' AND a.PickBillNo = '{1}' AND b.WaybillCode = ''
COMMIT TRAN

SELECT LogID From EWS_Log_GetWaybill Where LogID = @LogID
";

            #endregion

            try
            {
                // Only CompanyID and PickBillNo fill the {0} and {1} placeholders; StockID is used
                // only for error logging and the sender lookup.
                DataTable dtLogID = DataAccess.ExecDataTableQuery(connString, string.Format(sqlInLog, AlraTia_Base.SF(CompanyID), AlraTia_Base.SF(PickBillNo)));

                if (AlraTia_Base.isNull(dtLogID))
                {
                    AlraTiaPublic.SaveErrorLog(connString, CompanyID, StockID, "GetWaybillByPickBillNo", PickBillNo, "dtLogID is null");
                    return "-1:创建日志失败";
                }

                int LogID = AlraTiaPublic.ToInt(dtLogID.Rows[0]["LogID"]);

                // strResult holds "0" or an error text from GetWaybillByLogID; the flow continues
                // to the order update either way.
                string strResult = GetWaybillByLogID(connString, CompanyID, StockID, LogID);

                #region SQL

                string sqlUpOrder = @"
UPDATE b
SET    b.WaybillCode = a.WaybillCode
FROM   EWS_Log_GetWaybill a INNER JOIN EWS_Out_OrderMaster b ON a.LogID = {0} AND a.OutBillID = b.OutBillID
WHERE  a.LogID = {0}";

                #endregion

                // Writes back the codes for this LogID exactly as in the wave version, so
                // unassigned orders stay eligible for another run.
                DataAccess.ExecuteNonQuery(connString, string.Format(sqlUpOrder, LogID));

                return LogID + "";

            }
            catch (Exception ex)
            {
                AlraTiaPublic.SaveErrorLog(connString, CompanyID, StockID, "GetWaybillByPickBillNo", PickBillNo, ex.Message);
                return "-2:" + ex.Message;
            }
        }

        /// <summary>
        /// 获取电子面单
        /// </summary>
        /// <param name="connString">连接字符串</param>
        /// <param name="CompanyID">货主编号</param>
        /// <param name="StockID">仓库编号</param>
        /// <param name="LogID">日志编号</param>
        /// <returns>成功返回0，失败返回失败原因</returns>
        public static string GetWaybillByLogID(string connString, string CompanyID, string StockID, int LogID)
        {
            #region SQL

            // Marks every log row of one carrier in this batch with the same message. It is used
            // when that carrier's sender settings cannot be loaded.
            string sqlUpOrderError = @"UPDATE EWS_Log_GetWaybill SET ErrorMsg = '{2}' WHERE LogID = {0} AND CpCode = '{1}'";

            // Returns one row per distinct CpCode in the batch with its row count; that count
            // becomes the OrderCount that bounds paging in GetWaybillByLogIDCpCode. The quoted
            // '{0}' text is converted to INT when assigned to @LogID.
            string sqlGetLogCpCode = @"
DECLARE @LogID INT
Set @LogID = '{0}'

SELECT   @LogID LogID, CpCode, count(1) OrderCount
FROM     EWS_Log_GetWaybill
WHERE    LogID = @LogID
GROUP BY CpCode
";

            #endregion

            try
            {
                DataTable dtLogID = DataAccess.ExecDataTableQuery(connString, string.Format(sqlGetLogCpCode, LogID));

                if (AlraTia_Base.isNull(dtLogID))
                {
                    AlraTiaPublic.SaveErrorLog(connString, CompanyID, StockID, "GetWaybillByLogID", LogID + "", "dtLogID is null");
                    return "-1:获取日志失败";
                }

                // Carriers are processed one after another. A failed sender lookup for one carrier
                // does not stop the others, but an exception ends the loop and returns its
                // message.
                foreach (DataRow drLogCpCode in dtLogID.Rows)
                {
                    string tagetcpcode = drLogCpCode["CpCode"].ToString();

                    int TotalCount = AlraTiaPublic.ToInt(drLogCpCode["OrderCount"]);

                    // Reads the credentials and sender address for this carrier and warehouse; an
                    // empty CpCode takes the IsOK false path there.
                    SenderInfo sender = GetSenderInfoWithWmsStock(connString, CompanyID, StockID, tagetcpcode);

                    if (sender.IsOK)
                    {
                        GetWaybillByLogIDCpCode(connString, sender, LogID + "", tagetcpcode, TotalCount);
                    }
                    else
                    {
                        DataAccess.ExecuteNonQuery(connString, string.Format(sqlUpOrderError, LogID, SF(tagetcpcode), SF(sender.msg)));
                    }

                }
            }
            catch (Exception ex)
            {
                AlraTiaPublic.SaveErrorLog(connString, CompanyID, StockID, "GetWaybillByLogID", LogID + "", ex.Message);

                return ex.Message;
            }

            // "0" means every carrier group was processed without an exception, not that every
            // order received a code.
            return "0";
        }

        /// <summary>
        /// 获取电子面单
        /// </summary>
        public static void GetWaybillByLogIDCpCode(string connString, SenderInfo sender, string logid, string CpCode, int OrderCount)
        {

            #region SQL

            // Both statements address one order's log row by LogID and ObjectId, which holds the
            // order's OutBillID.
            string sqlUpOrderError = @"UPDATE EWS_Log_GetWaybill SET ErrorMsg = '{2}' WHERE LogID = {0} AND ObjectId = '{1}'";
            string sqlUpOrderSuccess = @"UPDATE EWS_Log_GetWaybill SET WaybillCode = '{2}' WHERE LogID = {0} AND ObjectId = '{1}'";

            #endregion

            // Each remote call carries at most PageSize orders.
            int PageSize = 10;
            // RowIndex is the 1-based position of the first row of each page. With OrderCount 25
            // it takes 1, 11 and 21, giving pages of 10, 10 and 5 rows.
            for (int RowIndex = 1; RowIndex <= OrderCount; RowIndex += PageSize)
            {
                // sqlGetReceiverInfo returns up to PageSize log rows of this carrier, starting at
                // position RowIndex in ObjectId order.
                DataTable dtOrder = DataAccess.ExecDataTableQuery(connString, string.Format(sqlGetReceiverInfo, logid, SF(CpCode), RowIndex, PageSize));

                List<TradeOrderInfo> TradeOrderInfos = new List<TradeOrderInfo>();

                foreach (DataRow drOrder in dtOrder.Rows)
                {
                    string ObjectId = drOrder["ObjectId"].ToString();
                    string ReceiverName = drOrder["ReceiverName"].ToString();
                    string Mobile = drOrder["Mobile"].ToString();
                    string Phone = drOrder["Phone"].ToString();

                    string Province = drOrder["Province"].ToString();
                    string City = drOrder["City"].ToString();
                    string District = drOrder["District"].ToString();
                    string Detail = drOrder["Detail"].ToString();

                    // An empty mobile number falls back to the landline, so either one is enough.
                    if (AlraTia_Base.isNull(Mobile)) Mobile = Phone;

                    // Province, City, Detail and ReceiverName are required; District may be empty.
                    // A row failing this check gets an error message and is left out of the
                    // request, so its WaybillCode stays ''.
                    if (AlraTia_Base.isNull(Province) || AlraTia_Base.isNull(City) || AlraTia_Base.isNull(Detail) || AlraTia_Base.isNull(ReceiverName))
                    {
                        DataAccess.ExecuteNonQuery(connString, string.Format(sqlUpOrderError, logid, AlraTia_Base.SF(ObjectId), "缺少必须的收件人信息!"));
                        continue;
                    }

                    TradeOrderInfo TradeOrderInfo = new TradeOrderInfo(ObjectId, ReceiverName, Mobile, Province, City, District, Detail);

                    TradeOrderInfos.Add(TradeOrderInfo);
                }

                // A page whose rows were all rejected makes no remote call.
                if (TradeOrderInfos == null || TradeOrderInfos.Count == 0) continue;

                // One request covers the whole page. Results are matched back to rows only through
                // object_id, which is the ObjectId passed in TradeOrderInfo.
                cainiao_waybill_ii_get_response wr = GetWaybillTaobao.GetWaybill(sender, TradeOrderInfos);

                #region

                if (wr.isOK)
                {
                    // Only returned modules are written; a page row missing from wr.modules keeps
                    // its empty WaybillCode.
                    foreach (waybill_cloud_print_response result in wr.modules)
                    {
                        string ObjectId = result.object_id;
                        string WaybillCode = result.waybill_code;

                        DataAccess.ExecuteNonQuery(connString, string.Format(sqlUpOrderSuccess, logid, AlraTia_Base.SF(ObjectId), AlraTia_Base.SF(WaybillCode)));
                    }
                }
                else
                {
                    // SaveErrorLog receives logid and CpCode in the slots the other callers use
                    // for CompanyID and StockID. RowIndex identifies the page.
                    AlraTiaPublic.SaveErrorLog(connString, logid, CpCode, "GetWaybillByLogIDCpCode", RowIndex + "", wr.msg);

                    // The failure message is written to every row of the page. This includes rows
                    // rejected above for missing receiver data, whose earlier message is
                    // overwritten.
                    foreach (DataRow drOrder in dtOrder.Rows)
                    {
                        string ObjectId = drOrder["ObjectId"].ToString();
                        DataAccess.ExecuteNonQuery(connString, string.Format(sqlUpOrderError, logid, AlraTia_Base.SF(ObjectId), AlraTia_Base.SF(wr.msg)));
                    }
                }

                #endregion
            }
        }

        #region WMS相关

        /// <summary>
        /// 从WMS仓库表中根据CpCode获取发件人信息
        /// </summary>
        public static SenderInfo GetSenderInfoWithWmsStock(string connString, string CompanyID, string StockID, string CpCode)
        {
            SenderInfo sender = new SenderInfo();

            // Checked before querying; carrier groups built from orders with no logistics code end
            // here.
            if (AlraTia_Base.isNull(CpCode))
            {
                sender.IsOK = false;
                sender.msg = "物流公司代码为空!" + CpCode;
                return sender;
            }

            #region

            // Joins the API account (ServerUrl, AppKey, AppSecret, SessionKey) with the warehouse
            // mapping and the sender address for the carrier. Only accounts with AllowUsed = 1
            // count, and several rows can match.
            string sqlGetSender = @"
SELECT a.ServerUrl, a.AppKey, a.AppSecret, a.SessionKey, b.StockID, b.IsDefault, c.*
FROM   EWS_Bas_WaybillMaster a
       INNER JOIN EWS_Bas_WaybillWmsStock b ON a.CompanyID = b.CompanyID AND a.WaybillID = b.WaybillID
       INNER JOIN EWS_Bas_WaybillSender c ON a.CompanyID = c.CompanyID AND a.WaybillID = c.WaybillID
WHERE  a.CompanyID = '{0}' AND b.StockID = '{1}' AND c.CpCode = '{2}' AND a.AllowUsed = 1
";

            #endregion

            DataTable dtSender = DataAccess.ExecDataTableQuery(connString, string.Format(sqlGetSender, SF(CompanyID), SF(StockID), SF(CpCode)));

            if (AlraTia_Base.isNull(dtSender))
            {
                sender.IsOK = false;
                sender.msg = "没有获取到发件人信息!";
                return sender;
            }

            // The first matching row is the fallback; a row flagged IsDefault = 1 replaces it
            // below.
            DataRow drSender = dtSender.Rows[0];

            // RowFilter narrows only the DefaultView. ToTable copies the filtered rows so the
            // first default row can be taken.
            dtSender.DefaultView.RowFilter = " IsDefault = 1 ";
            if (!AlraTia_Base.isNull(dtSender.DefaultView.ToTable()))
            {
                drSender = dtSender.DefaultView.ToTable().Rows[0];
            }

            // WaybillID and Seq serve only to identify the offending settings row in the error
            // message.
            string WaybillID = drSender["WaybillID"].ToString();
            string Seq = drSender["Seq"].ToString();

            sender.ServerUrl = drSender["ServerUrl"].ToString();
            sender.AppKey = drSender["AppKey"].ToString();
            sender.AppSecret = drSender["AppSecret"].ToString();
            sender.SessionKey = drSender["SessionKey"].ToString();

            sender.CpCode = drSender["CpCode"].ToString();
            sender.Province = drSender["Province"].ToString();
            sender.City = drSender["City"].ToString();
            sender.District = drSender["District"].ToString();
            sender.Town = drSender["Town"].ToString();
            sender.Detail = drSender["Detail"].ToString();
            sender.SenderName = drSender["SenderName"].ToString();
            sender.Mobile = drSender["Mobile"].ToString();
            sender.Phone = drSender["Phone"].ToString();

            // Town, SenderName, Mobile and Phone may be empty. If any other listed field is empty,
            // the sender is unusable and the carrier's log rows get this message.
            if (AlraTia_Base.isNull(sender.ServerUrl) || AlraTia_Base.isNull(sender.AppKey) || AlraTia_Base.isNull(sender.AppSecret) ||
                AlraTia_Base.isNull(sender.SessionKey) || AlraTia_Base.isNull(sender.CpCode) || AlraTia_Base.isNull(sender.Province) ||
                AlraTia_Base.isNull(sender.City) || AlraTia_Base.isNull(sender.District) || AlraTia_Base.isNull(sender.Detail)
                )
            {
                sender.IsOK = false;
                sender.msg = CompanyID + ";" + WaybillID + ";" + Seq + ":出现必填参数为空!";

                AlraTiaPublic.SaveErrorLog(connString, CompanyID, StockID, "GetSenderInfo", CpCode, sender.msg);

            }

            // IsOK is only ever set to false in this method; on success it keeps the value a new
            // SenderInfo starts with.
            return sender;
        }
        #endregion

        #region Receiver

        static string sqlGetReceiverInfo = @"
DECLARE @LogID   INT = {0}
DECLARE @CpCode   VARCHAR (30) = '{1}'
DECLARE @RowIndex   INT = {2}
DECLARE @PageSize   INT = {3}

DECLARE @BeginID   VARCHAR (30)

SET  ROWCOUNT @RowIndex

SELECT @BeginID = ObjectId
  FROM EWS_Log_GetWaybill
 WHERE LogID = @LogID AND CpCode = @CpCode
ORDER BY ObjectId

SET  ROWCOUNT @PageSize

SELECT *
  FROM EWS_Log_GetWaybill
 WHERE LogID = @LogID AND CpCode = @CpCode AND ObjectId >= @BeginID
ORDER BY ObjectId
";

        #endregion
    }
}
