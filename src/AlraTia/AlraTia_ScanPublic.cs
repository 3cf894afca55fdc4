/*
 * Routes named operations from the four ExecEspecialOperate overloads to handler methods, and
 * pushes a wave bill's pick details to an HTTP endpoint configured in the database. Each
 * dispatcher upper-cases both optionType and the candidate name, so matching ignores case. When no
 * name matches, the dispatcher throws an Exception whose message carries a numbered tag.
 * Send_OutStorer first calls Send_CreateOutStorer and then reads four things in turn: pending rows
 * from WMS_Send_OutStorer, the target URL from SDI_Config, and pick quantities summed per storer
 * and barcode. It posts one JSON document per pending storer row and writes the outcome back to
 * that row. Send_GetOutStorer lists the same rows through a stored procedure so they can be looked
 * at or sent again.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using DBACCESS;
using System.Text;
using AlraTia;

namespace AlraTia
{
    public partial class AlraTia_ScanPublic : AlraTia_Base
    {
        #region 推送发货明细
        /// <summary>
        /// 推送发货明细
        /// </summary>
        /// <param name="connString">数据库</param>
        /// <param name="CompanyID">公司</param>
        /// <param name="WaveBillNo">波次单</param>
        /// <param name="DataType">推送单据类型 0:拣货信息,1:出货单信息</param>
        /// <returns>错误信息</returns>
        public static string Send_OutStorer(string connString, string CompanyID, string WaveBillNo, string DataType)
        {
            string strRetValue = Send_CreateOutStorer(connString, CompanyID, WaveBillNo);
            if ("0" == DataType)
            {
                string sqlData = @"
SELECT *
FROM   WMS_Send_OutStorer
WHERE  CompanyID = '{0}' AND WaveBillNo = '{1}' AND DataType = '{2}' AND SendStatus <> 1
";
                DataTable dtData = DBACCESS.DataAccess.ExecDataTableQuery(connString, string.Format(sqlData, SF(CompanyID), SF(WaveBillNo), SF(DataType)));
                // If isNull reports no pending rows, the method returns before it reads the
                // configuration or the pick data. No HTTP request is made and no row is updated.
                if (isNull(dtData))
                {
                    return strRetValue;
                }
                //获取配置信息
                DataTable dtConfig = DBACCESS.DataAccess.ExecDataTableQuery(connString, @"Select * From SDI_Config where SysTpye = 'SendPickInfo'");
                if (isNull(dtConfig))
                {
                    // A missing configuration is logged and returned as text, not thrown. The
                    // pending rows keep their status, so a later call retries them once the
                    // configuration exists.
                    strRetValue = "推送的配置信息不存在,请配置推送接口";
                    // The log operation name joins the method name and DataType. For DataType "0"
                    // the entry is filed as "Send_OutStorer0", and the same key is used by every
                    // log call in this method.
                    AlraTiaPublic.SaveErrorLog(connString, CompanyID, WaveBillNo, "Send_OutStorer" + DataType, "Error", strRetValue);
                    return strRetValue;
                }
                // The configuration must include a row with CKey 'URL'. If several rows match, the
                // first one returned by Select is used. If none match, indexing the empty array at
                // [0] throws instead of returning a message.
                string UrlPick = dtConfig.Select(" CKey = 'URL' ")[0]["CValue"].ToString();

                // Pick rows are joined to the size table so that each MaterialID and SizeID pair
                // becomes a barcode. Quantities are then summed per storer and barcode. For
                // example, two pick rows for storer S01 with the same barcode and quantities 3 and
                // 2 collapse into one row with Qty 5. BillNo is matched against the wave bill
                // number.
                string sqlPick = @"
SELECT a.ExpStorerID, a.ExpStorerCode, b.BarCode, SUM(a.Qty) Qty
FROM   Wms_PickTaskPickDetail a INNER JOIN SD_Mat_MaterialSize b ON a.MaterialID = b.MaterialID AND a.SizeID = b.SizeID
WHERE  CompanyID = '{0}' AND BillNo = '{1}'
GROUP BY a.ExpStorerID, a.ExpStorerCode, b.BarCode
";
                DataTable dtPickData = DBACCESS.DataAccess.ExecDataTableQuery(connString, string.Format(sqlPick, SF(CompanyID), SF(WaveBillNo)));
                // When there is no pick data, the error is logged and returned before any row is
                // updated. The pending rows stay eligible for the next call.
                if (isNull(dtPickData))
                {
                    strRetValue = "获取拣货信息:null";
                    AlraTiaPublic.SaveErrorLog(connString, CompanyID, WaveBillNo, "Send_OutStorer" + DataType, "Error", strRetValue);
                    return strRetValue;
                }
                // Placeholders {0} to {3} identify the target row: company, wave, data type and
                // storer. Placeholders {4} to {7} carry the new status, the result text, the URL
                // and the JSON payload. SendTime comes from the database clock, not the
                // application server.
                string sqlUpDataSend = @"
UPDATE a
SET    a.SendStatus = '{4}', a.SendResult = '{5}', a.SendUrl = '{6}', a.SendData = '{7}', a.SendTime = getdate()
FROM   WMS_Send_OutStorer a
WHERE  a.CompanyID = '{0}' AND a.WaveBillNo = '{1}' AND a.DataType = '{2}' AND a.StorerCode = '{3}'
";
                // "1" is the success result, returned only if no post in the loop fails. Each
                // failure replaces strRetValue, so after several failures only the message of the
                // last failing storer is returned. Each failure is also written to its own row and
                // to the log.
                strRetValue = "1";
                string data = "";
                // Each pending row stands for one storer and produces exactly one HTTP post.
                // Storers that appear in the pick data but have no pending row are not sent.
                foreach (DataRow dr in dtData.Rows)
                {
                    string StorerCode = dr["StorerCode"].ToString();
                    AlraTia.Bean.BKPickMaster bKPicMaster = new AlraTia.Bean.BKPickMaster(WaveBillNo, StorerCode);
                    // The details for a storer are the aggregated pick rows whose ExpStorerCode
                    // equals the pending row's StorerCode. If none match, no details are added,
                    // but the master is still serialized and posted.
                    DataRow[] drDetail = dtPickData.Select(string.Format(" ExpStorerCode = '{0}'", StorerCode));
                    foreach (DataRow drSDetail in drDetail)
                    {
                        string BarCode = drSDetail["BarCode"].ToString();
                        // Qty is the SUM from the pick query. It is converted from its string form
                        // through AlraTiaPublic.ToInt before it goes into the detail bean.
                        int Qty = AlraTiaPublic.ToInt(drSDetail["Qty"].ToString());
                        AlraTia.Bean.BKPickDetail bKPickDetail = new AlraTia.Bean.BKPickDetail(BarCode, Qty);
                        bKPicMaster.details.Add(bKPickDetail);
                    }
                    // The serialized text is both the HTTP body and the value saved in SendData.
                    // The stored payload therefore matches exactly what was posted for that
                    // storer.
                    data = Newtonsoft.Json.JsonConvert.SerializeObject(bKPicMaster);
                    AlraTiaPublic.PostResult pr = AlraTiaPublic.PostJson(UrlPick, data);
                    // Only the exact string "200" counts as success. Any other status code,
                    // including other 2xx codes, takes the failure branch and marks the row -1.
                    if ("200" == pr.httpCode)
                    {
                        DBACCESS.DataAccess.ExecuteNonQuery(connString, string.Format(sqlUpDataSend, SF(CompanyID), SF(WaveBillNo), SF(DataType), SF(StorerCode), SF("1"), SF(""), SF(UrlPick), SF(data)));
                        // Success is logged under the same operation key as the errors, with the
                        // storer code as the log text.
                        AlraTiaPublic.SaveErrorLog(connString, CompanyID, WaveBillNo, "Send_OutStorer" + DataType, "Success", StorerCode);
                    }
                    else
                    {
                        // On failure the row is marked -1 and pr.message is stored as SendResult.
                        // That row therefore stays selectable by the SendStatus <> 1 filter on the
                        // next call.
                        DBACCESS.DataAccess.ExecuteNonQuery(connString, string.Format(sqlUpDataSend, SF(CompanyID), SF(WaveBillNo), SF(DataType), SF(StorerCode), SF("-1"), SF(pr.message), SF(UrlPick), SF(data)));
                        // The parts are joined with no separators. For example, storer "S01", code
                        // "500" and message "err" give the prefix followed by "S01500err".
                        strRetValue = "推送失败:" + StorerCode + pr.httpCode + pr.message;
                        AlraTiaPublic.SaveErrorLog(connString, CompanyID, WaveBillNo, "Send_OutStorer" + DataType, "Error", strRetValue);
                    }
                }
                return strRetValue;
            }
            else
            {
                strRetValue = "暂不支持拣货信息之外的推送";
                AlraTiaPublic.SaveErrorLog(connString, CompanyID, WaveBillNo, "Send_OutStorer" + DataType, "Error", strRetValue);
                return strRetValue;
            }
        }

        #endregion

        #region 获取补推的数据
        /// <summary>
        /// 获取拣货明细或者出货明细数据
        /// </summary>
        /// <param name="connString">数据库连接</param>
        /// <param name="arParameter">1公司2库ID3单号4数据类型5推送状态6开始时间字符7结束时间字符</param>
        /// <returns></returns>
        public static DataSet Send_GetOutStorer(string connString, string[] arParameter)
        {
            // arParameter needs at least seven entries, and its order differs from the parameter
            // order. [0] is CompanyID, [1] StockID, [2] WaveBillNo, [3] DataType and [4]
            // SynStatus; [5] and [6] are the begin and end dates, passed as strings of up to 50
            // characters. Convert.ToInt32 throws FormatException for non-numeric text in [3] or
            // [4] and turns a null into 0.
            IDbDataParameter[] pms = { AlraTia_Base.GetDBParamString("@CompanyID",50,arParameter[0])
                                    ,AlraTia_Base.GetDBParamString("@StockID",50,arParameter[1])
                                    ,AlraTia_Base.GetDBParamString("@WaveBillNo",50,arParameter[2])
                                    ,AlraTia_Base.GetDBParamInt("@SynStatus",Convert.ToInt32(arParameter[4]))
                                    ,AlraTia_Base.GetDBParamInt("@DataType",Convert.ToInt32(arParameter[3]))
                                    ,AlraTia_Base.GetDBParamString("@BeginDate",50,arParameter[5])
                                    ,AlraTia_Base.GetDBParamString("@EndDate",50,arParameter[6]) };
            // The stored procedure does the filtering. Its result sets come back unchanged as the
            // DataSet, and ExecEspecialOperate2 returns them for the "Send_GetOutStorer" option.
            return DBACCESS.DataAccess.RunProc(connString, pms, "spWMS_Send_GetOutStorer");
        }
        #endregion

        public AlraTia_ScanPublic()
        {
        }

        /// <summary>
        /// String-returning dispatcher. The input is upper-cased for each comparison, so
        /// "send_outstorer" and "SEND_OUTSTORER" reach the same branch. A null optionType throws
        /// NullReferenceException at the first ToUpper call. Each branch stores its handler's
        /// string in esStr, which is returned once at the end.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            string esStr = string.Empty;
            if (optionType.ToUpper() == "WmsUpDateOutBillStatus".ToUpper())
            {
                // These two handlers receive optionType and sysLang in the opposite order from
                // this method's own parameters: (connString, optionType, sysLang, ...).
                esStr = ExecWmsUpDateOutBillStatus(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_CheckCreatePLBillWCF".ToUpper())
            {
                esStr = ExecWMS_CheckCreatePLBillWCF(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "Rec_DeleteBoxDetail4Storer".ToUpper())
            {
                esStr = Rec_DeleteBoxDetail4Storer(connString, arParameter);
            }
            else if (optionType.ToUpper() == "GetWaveBillNoByBoxCode".ToUpper())
            {
                esStr = GetWaveBillNoByBoxCode(connString, arParameter);
            }
            else if (optionType.ToUpper() == "FrmEWMS_PrintParamSet".ToUpper())
            {
                esStr = ExecEWMS_PrintParamSet(connString, arParameter);
            }
            else if (optionType.ToUpper() == "Send_CreateOutStorer".ToUpper())
            {
                // arParameter[0] is the company and arParameter[1] the wave bill number. Missing
                // entries throw IndexOutOfRangeException here, before the handler runs.
                esStr = Send_CreateOutStorer(connString, arParameter[0], arParameter[1]);
            }
            else if (optionType.ToUpper() == "Send_OutStorer".ToUpper())
            {
                // Same layout as the previous branch, with arParameter[2] as DataType. Only "0" is
                // pushed; other values come back as an unsupported-type message.
                esStr = Send_OutStorer(connString, arParameter[0], arParameter[1], arParameter[2]);
            }
            else if (optionType.ToUpper() == "MaterialTransferStock_UpdateMoveReqBill".ToUpper())
            {
                esStr = MaterialTransferStock_UpdateMoveReqBill(connString, arParameter);
            }
            else
            {
                // The number right after the message prefix is different in every dispatcher (01,
                // 03, 04, 05, 06). The thrown message therefore shows which overload rejected the
                // name, followed by the name itself.
                Exception ef = new Exception("错误的标签!01" + optionType);
                throw ef;
            }
            return esStr;
        }

        /// <summary>
        /// The DataSet-parameter string overload recognizes only "xxxxx". For that name it returns
        /// message text, tagged 02, instead of throwing. Any other name throws with tag 03.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            string esStr = string.Empty;
            if (optionType.ToUpper() == "xxxxx".ToUpper())
            {
                esStr = "错误的标签!02" + optionType;
            }
            else
            {
                Exception ef = new Exception("错误的标签!03" + optionType);
                throw ef;
            }
            return esStr;
        }
        /// <summary>
        /// DataSet-returning dispatcher for array parameters. Each matching branch replaces the
        /// empty DataSet created below with the handler's result. What the caller gets for a
        /// recognized option is whatever that handler returns.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet dataset = new DataSet();
            // The StringBuilder is used only by the Personnel branch, which builds its query
            // inline instead of calling a handler.
            StringBuilder sb = new StringBuilder();
            if (optionType.ToUpper() == "Personnel".ToUpper())
            {
                sb.Clear();
                sb.Append(" Select a.PersonnelID,a.PersonnelCode,a.PersonnelName,b.StockID,b.StockCode,b.StockName,a.IsStocker ");
                sb.Append(" From Bas_Personnel a ");
                sb.Append(" Inner Join Bas_Stock b On  a.CompanyID = b.CompanyID and a.StockID = b.StockID ");
                // arParameter[0] is the company and arParameter[1] the personnel code. Both go
                // through SF before they are placed inside quotes. Calling ToString on a null
                // element throws NullReferenceException.
                sb.Append(" Where a.CompanyID = '" + SF(arParameter[0].ToString()) + "' and a.PersonnelCode = '" + SF(arParameter[1].ToString()) + "' ");
                // Because this is an inner join, a person whose StockID has no Bas_Stock row in
                // the same company is not returned. The DataSet is then empty, not an error.
                dataset = DBACCESS.DataAccess.ExecDataSetQuery(connString, sb.ToString());
            }
            else if (optionType.ToUpper() == "WMS_MaterialPick".ToUpper())
            {
                dataset = ExecWMS_PickBoxDetail(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetPickTaskRecData".ToUpper())
            {
                dataset = ExecWMS_GetPickTaskRecData(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetPickTaskOutData".ToUpper())
            {
                dataset = ExecWMS_GetPickTaskOutData(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetPickTaskOutData2".ToUpper())
            {
                dataset = ExecWMS_GetPickTaskOutData2(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "OutBoxConfrim_GetPickTaskOutBox".ToUpper())
            {
                // Unlike the Exec-prefixed handlers above, this handler and several below take no
                // optionType argument, only sysLang and the parameters.
                dataset = OutBoxConfrim_GetPickTaskOutBox(connString, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "OutBoxConfrim_GetPickTaskOutBox2".ToUpper())
            {
                dataset = OutBoxConfrim_GetPickTaskOutBox2(connString, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_MaterialOut_BillCancel".ToUpper())
            {
                dataset = ExecWMS_MaterialOut_BillCancel(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetPrintBoxDetail".ToUpper())
            {
                dataset = ExecWMS_GetPrintBoxDetail(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetMaterialSowingData".ToUpper())
            {
                dataset = ExecWMS_GetMaterialSowingData(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetMaterialSowingData2".ToUpper())
            {
                dataset = ExecWMS_GetMaterialSowingData2(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetTaskProjectBillNo".ToUpper())
            {
                dataset = ExecWMS_GetTaskProjectBillNo(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetPickTaskCheckData".ToUpper())
            {
                dataset = ExecWMS_GetPickTaskCheckData(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetCheckSourceBillNo".ToUpper())
            {
                dataset = ExecWMS_GetCheckSourceBillNo(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetTaskProjectSourceBillNo".ToUpper())
            {
                dataset = ExecWMS_GetTaskProjectSourceBillNo(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetMaterialPrintData".ToUpper())
            {
                dataset = ExecWMS_GetMaterialPrintData(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetPrintBoxLabelData".ToUpper())
            {
                dataset = ExecWMS_GetPrintBoxLabelData(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_DeleteStyleRecDetail".ToUpper())
            {
                dataset = ExecWMS_DeleteStyleRecDetail(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetScanTaskSearchData".ToUpper())
            {
                dataset = ExecWMS_GetScanTaskSearchData(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_SetFinishedTask".ToUpper())
            {
                dataset = ExecWMS_SetFinishedTask(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetPickTaskCrStockData".ToUpper())
            {
                dataset = ExecWMS_GetPickTaskCrStockData(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetPersGroupInfo".ToUpper())
            {
                dataset = ExecWMS_GetPersGroupInfo(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_UpdateSizeAdjustStorer".ToUpper())//调码打印标签获取数据 WMS_UpdateSizeAdjustStorer
            {
                dataset = ExecWMS_UpdateSizeAdjustStorer(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_SizeAdjustPLStatus".ToUpper())
            {
                dataset = ExecWMS_SizeAdjustPLStatus(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetBatchSelPersGroupInfo".ToUpper())
            {
                dataset = ExecWMS_GetBatchSelPersGroupInfo(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_SaveBatchSelPersGroupInfo".ToUpper())
            {
                dataset = ExecWMS_SaveBatchSelPersGroupInfo(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_CheckPickTask".ToUpper())
            {
                dataset = ExecWMS_CheckPickTask(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetBatchShopToExpressInfo".ToUpper())
            {
                dataset = ExecWMS_GetBatchShopToExpressInfo(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_SaveBatchShopToExpressInfo".ToUpper())
            {
                dataset = ExecWMS_SaveBatchShopToExpressInfo(connString, optionType, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "GetStorerInvByStorerCode".ToUpper())
            {
                // From here on, some handlers take neither optionType nor sysLang, only the
                // connection and the parameter array.
                dataset = GetStorerInvByStorerCode(connString, arParameter);
            }
            else if (optionType.ToUpper() == "GetStorerInvByStorerID".ToUpper())
            {
                dataset = GetStorerInvByStorerID(connString, arParameter);
            }
            else if (optionType.ToUpper() == "CheckRecStorerAndInv".ToUpper())
            {
                dataset = CheckRecStorerAndInv(connString, arParameter);
            }
            else if (optionType.ToUpper() == "Rec_GetBoxDetail4Storer".ToUpper())
            {
                dataset = Rec_GetBoxDetail4Storer(connString, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetTaskSourceBillNoAll".ToUpper())
            {
                dataset = WMS_GetTaskSourceBillNoAll(connString, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetMaterialPickData4Delete".ToUpper())
            {
                dataset = WMS_GetMaterialPickData4Delete(connString, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_DeleteMaterialPickData".ToUpper())
            {
                dataset = WMS_DeleteMaterialPickData(connString, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetMaterialSowData4Delete".ToUpper())
            {
                dataset = WMS_GetMaterialSowData4Delete(connString, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_DeleteMaterialSowData".ToUpper())
            {
                dataset = WMS_DeleteMaterialSowData(connString, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_DeleteMaterialBoxUpData".ToUpper())
            {
                dataset = WMS_DeleteMaterialBoxUpData(connString, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "OUT_GetWaveInfoByBoxCode".ToUpper())
            {
                dataset = OUT_GetWaveInfoByBoxCode(connString, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetTaskProjectSourceBillNo2".ToUpper())
            {
                dataset = ExecWMS_GetTaskProjectSourceBillNo2(connString, sysLang, arParameter);
            }
            else if (optionType.ToUpper() == "DeleteSourceBillFromWave".ToUpper())
            {
                dataset = DeleteSourceBillFromWave(connString, arParameter);
            }
            else if (optionType.ToUpper() == "SearchWmsAdjustLog".ToUpper())
            {
                dataset = SearchWmsAdjustLog(connString, arParameter);
            }
            else if (optionType.ToUpper() == "StorerInvQuery".ToUpper())
            {
                dataset = StorerInvQuery(connString, arParameter);
            }
            else if (optionType.ToUpper() == "GetUserPreference".ToUpper())
            {
                // GetUserPreference returns a single DataTable. It is wrapped in a new DataSet so
                // this branch returns the same type as the others. It uses arParameter[0] to [2].
                DataTable dt = GetUserPreference(connString, arParameter[0],arParameter[1], arParameter[2]);
                dataset = new DataSet();
                dataset.Tables.Add(dt);
            }
            else if (optionType.ToUpper() == "SaveUserPreference".ToUpper())
            {
                // SaveUserPreference takes five positional values, arParameter[0] to [4], and its
                // returned table is wrapped the same way.
                DataTable dt = SaveUserPreference(connString, arParameter[0], arParameter[1], arParameter[2], arParameter[3], arParameter[4]);
                dataset = new DataSet();
                dataset.Tables.Add(dt);
            }
            else if (optionType.ToUpper() == "Send_GetOutStorer".ToUpper())
            {
                // This routes to the stored-procedure query defined above, so arParameter must
                // follow its seven-entry layout.
                dataset = Send_GetOutStorer(connString, arParameter);
            }
            else if (optionType.ToUpper() == "MaterialTransferStock_GetBoxDetialIsTransfer".ToUpper())
            {
                dataset = MaterialTransferStock_GetBoxDetialIsTransfer(connString, arParameter);
            }
            else if (optionType.ToUpper() == "SearchPickDetail".ToUpper())
            {
                // The option name "SearchPickDetail" maps to a handler with a longer name. Callers
                // must send the short name.
                dataset = FrmWMS_SearchPickDetail_SearchPickDetail(connString, arParameter);
            }
            else if (optionType.ToUpper() == "WMS_GetMaterialPickData4DeleteByVirtual".ToUpper())
            {
                dataset = WMS_GetMaterialPickData4DeleteByVirtual(connString, arParameter);
            }
            else
            {
                // Tag 04 marks an unknown name in the array-parameter DataSet dispatcher.
                Exception ef = new Exception("错误的标签!04" + optionType);
                throw ef;
            }
            return dataset;
        }

        /// <summary>
        /// DataSet-parameter dispatcher. UpLoadPosData and ChkPOSConnect are handled first and
        /// return straight away, with no empty-input checks. ChkPOSConnect does not receive
        /// dsParameter at all.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            if (optionType.ToUpper() == "UpLoadPosData".ToUpper())
            {
                return UpLoadPosData(connString, sysLang, dsParameter);
            }
            else if (optionType.ToUpper() == "ChkPOSConnect".ToUpper())
            {
                return ChkPOSConnect(connString);
            }
            else
            {
                // Every other option returns this empty DataSet when its input has no tables.
                // Callers get an empty result, not an error, for such calls.
                DataSet dataset = new DataSet();
                StringBuilder sb = new StringBuilder();
                if (optionType.ToUpper() == "spWMS_UpdateReceiptDetail2".ToUpper())
                {
                    // This branch checks Tables.Count without a null check. A null dsParameter
                    // raises NullReferenceException here. Branches that test for null first return
                    // the empty DataSet instead.
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    // spWMS_UpdateReceiptDetail2 and spWMS_UpdateReceiptDetail both reach
                    // ExecWMS_UpdateReceiptDetail. The handler receives the original optionType
                    // text.
                    dataset = ExecWMS_UpdateReceiptDetail(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "spWMS_UpdateReceiptDetail".ToUpper())
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_UpdateReceiptDetail(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialRecConfirm".ToUpper())
                {
                    // This branch checks for null before it checks the table count, so a null or
                    // table-less DataSet both give the empty result.
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialRecConfirm(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialRecConfirmWCF".ToUpper())
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialRecConfirmWCF(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialRecConfirmStatus".ToUpper())
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialRecConfirmStatus(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialOutConfirm".ToUpper())
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialOutConfirm(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialOutConfirmWCF".ToUpper())
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialOutConfirmWCF(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialOutConfirmStatus".ToUpper())
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialOutConfirmStatus(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialBoxUp".ToUpper())
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialBoxUp(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "spWMS_UpdateStyleRecDetail".ToUpper())
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_UpdateStyleRecDetail(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_UpdateStorerMove".ToUpper())
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_UpdateStorerMove(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_UpdateMaterialBarCode".ToUpper())
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_UpdateMaterialBarCode(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_UpdateMaterialBarCodeWCF".ToUpper())
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    // The WCF name shares the non-WCF handler and passes the original optionType.
                    // The receipt, out and CrStock WCF options, by contrast, each call their own
                    // WCF handler.
                    dataset = ExecWMS_UpdateMaterialBarCode(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialPickTask".ToUpper())
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialPickTask(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_GetStorerMoveHelp".ToUpper())
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_GetStorerMoveHelp(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_ModifyBoxCodeError".ToUpper())
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_ModifyBoxCodeError(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialCrStockConfirm".ToUpper()) //拣货物料调整确认
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialCrStockConfirm(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialCrStockConfirmWCF".ToUpper()) //拣货物料调整确认WCF
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialCrStockConfirmWCF(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialCrStockConfirmStatus".ToUpper()) //拣货物料调整确认状态
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialCrStockConfirmStatus(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialCrStock".ToUpper()) //拣货物料调整
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialCrStock(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialSowTask".ToUpper()) //作业播种
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialSowTask(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_SavePersGroupInfo".ToUpper()) //保存工作组信息
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_SavePersGroupInfo(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_CreatePLBillWCF".ToUpper()) //根据波次明细创建装箱单
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    // Both null and table-less input return the empty DataSet before the handler
                    // is called.
                    dataset = ExecWMS_CreatePLBillWCF(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialStorerMvCn".ToUpper()) //店铺调货提交 WMS_MaterialStorerMvCn
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialStorerMvCn(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialPickTask_Cust".ToUpper())//拣货分配和取消 WMS_MaterialPickTask_Cust		
                {
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialPickTask_Cust(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "WMS_MaterialBoxUp_Cust".ToUpper()) //自定义贴箱单 WMS_MaterialBoxUp_Cust
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = ExecWMS_MaterialBoxUp_Cust(connString, optionType, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "OutBoxConfrim_GetDetail4Split".ToUpper())
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    // This and the next three OutBoxConfrim handlers take no optionType, only
                    // sysLang and the DataSet.
                    dataset = OutBoxConfrim_GetDetail4Split(connString, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "OutBoxConfrim_Confirm_Second".ToUpper())
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = OutBoxConfrim_Confirm_Second(connString, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "OutBoxConfrim_CancelSourceBill".ToUpper()) //拆箱取消 OutBoxConfrim_CancelSourceBill
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = OutBoxConfrim_CancelSourceBill(connString, sysLang, dsParameter);
                }
                else if (optionType.ToUpper() == "OutBoxConfrim_FinishSourceBill".ToUpper())//拆箱完成 OutBoxConfrim_FinishSourceBill
                {
                    if (dsParameter == null)
                    {
                        return dataset;
                    }
                    if (dsParameter.Tables.Count == 0)
                    {
                        return dataset;
                    }
                    dataset = OutBoxConfrim_FinishSourceBill(connString, sysLang, dsParameter);
                }
                else
                {
                    // Tag 05 marks an unknown name in the DataSet-parameter dispatcher.
                    Exception ef = new Exception("错误的标签!05" + optionType);
                    throw ef;
                }
                return dataset;
            }
        }
        /// <summary>
        /// Dispatcher for calls that send both an array and a DataSet. Every branch returns or
        /// throws directly, so no shared result variable is needed. On empty input it returns null
        /// rather than an empty DataSet, so callers must check for null.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            if (optionType.ToUpper() == "Comm_CheckStorerInv".ToUpper())
            {
                // Comm_CheckStorerInv receives its inputs without any null or empty-table check.
                return Comm_CheckStorerInv(connString, sysLang, arParameter, dsParameter);
            }
            else if (optionType.ToUpper() == "OutBoxConfrim_Confirm_Third".ToUpper())
            {
                if (dsParameter == null)
                {
                    // Null input returns null here, where the DataSet-only overload returned an
                    // empty DataSet.
                    return null;
                }
                else if (dsParameter.Tables.Count == 0)
                {
                    return null;
                }
                return OutBoxConfrim_Confirm_Third(connString, sysLang, arParameter, dsParameter);
            }
            else if (optionType.ToUpper() == "WMS_UpdateStorerMove2".ToUpper())
            {
                // Only the table count is checked here. A null dsParameter raises
                // NullReferenceException before ExecWMS_UpdateStorerMove2 is reached.
                if (dsParameter.Tables.Count == 0)
                {
                    return null;
                }
                return ExecWMS_UpdateStorerMove2(connString, optionType, sysLang, arParameter, dsParameter);
            }
            else if (optionType.ToUpper() == "MaterialTransferStock_CheckStorerInv".ToUpper())
            {
                // The short-circuit || evaluates Tables.Count only when dsParameter is not null.
                // One test therefore covers both null and table-less input.
                if (dsParameter == null || dsParameter.Tables.Count == 0)
                {
                    return null;
                }
                return MaterialTransferStock_CheckStorerInv(connString, arParameter, dsParameter);
            }
            else if (optionType.ToUpper() == "MaterialTransferStock_CreateMoveReqBill".ToUpper())
            {
                if (dsParameter == null || dsParameter.Tables.Count == 0)
                {
                    return null;
                }
                return MaterialTransferStock_CreateMoveReqBill(connString, arParameter, dsParameter);
            }
            else if (optionType.ToUpper() == "MaterialTransferStock_CreatePickTaskBillNoTransfer".ToUpper())
            {
                if (dsParameter == null || dsParameter.Tables.Count == 0)
                {
                    return null;
                }
                return MaterialTransferStock_CreatePickTaskBillNoTransfer(connString, arParameter, dsParameter);
            }
            else if (optionType.ToUpper() == "WMS_DeleteMaterialPickDataByVirtual".ToUpper())
            {
                if (dsParameter == null || dsParameter.Tables.Count == 0)
                {
                    return null;
                }
                return WMS_DeleteMaterialPickDataByVirtual(connString, arParameter, dsParameter);
            }
            else
            {
                // Tag 06 marks an unknown name in the dispatcher that takes both an array and a
                // DataSet.
                Exception ef = new Exception("错误的标签!06" + optionType);
                throw ef;
            }
        }
    }
}
