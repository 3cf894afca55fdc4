/*
 * Builds the parameter arrays for the warehouse stored procedures, one layout per operation code.
 * The single method compares the requested operation code, ignoring case, against a fixed chain of
 * names and fills a fixed-size array of in parameters, plus an in-out return-value parameter for
 * some operations. Values come from the caller's positional string array, and the language code is
 * supplied separately. The caller must know each operation's index layout, because a few branches
 * read caller slots out of order or inject fixed values instead. If no name matches, the method
 * returns null, and nothing in this method executes anything.
 */
using System;
using System.Data;
using Newtonsoft.Json;
using DBACCESS;
using LanguageResource;
using System.Text;

namespace AlraTia
{
    /// <summary>
    /// Wms共用更新存储过程统一管理
    /// </summary>
    public partial class AlraTia_ScanPublic : AlraTia_Base
    {
        /// <summary>
        /// Maps optionType to a ready parameter array. Both sides are upper-cased, so
        /// "wms_materialpick" matches the "WMS_MaterialPick" branch. Branches are tested top to
        /// bottom using exact equality, so at most one branch fills the array. A null optionType
        /// throws NullReferenceException on the first ToUpper. A null or too-short arParameter, or
        /// a null element it reads, also throws.
        /// </summary>
        private IDbDataParameter[] CreateUpdateParam(string optionType, string[] arParameter, string sysLang)
        {
            StringBuilder strSQL = new StringBuilder();
            // Stays null when optionType matches none of the branches below, so callers receive
            // null rather than an exception for an unknown operation.
            IDbDataParameter[] arPar = null;

            //拣货任务单拣货
            if (optionType.ToUpper() == "WMS_MaterialPick".ToUpper())
            {
                // Reads caller slots 0 to 4 in order, so arParameter needs at least five elements.
                // Every string parameter here is declared with size 100.
                arPar = new IDbDataParameter[7];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 100, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@StockID", DbType.String, 100, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@PersonnelID", DbType.String, 100, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@Operator", DbType.String, 100, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@BillNo", DbType.String, 100, arParameter[4].ToString());
                // The in-out return value starts at -1. Since this array is what gets returned,
                // whatever the procedure writes into it stays readable from the same
                // IDbDataParameter object.
                arPar[5] = DataAccess.CreateInOutParam("@RetVal", DbType.Int32, 1, -1);
                // The language always comes from sysLang rather than from arParameter, so no
                // caller slot is reserved for it.
                arPar[6] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
            }
            //获取拣货任务单行记录
            else if (optionType.ToUpper() == "WMS_GetPickTaskRecData".ToUpper())
            {
                // The caller's slot order differs from the parameter order here. Slots 0 to 7 map
                // straight across, slot 8 goes to @VendCustID, slot 9 to @OutStockID and slot 10
                // to @SourceBillNo. arParameter therefore needs at least 11 elements.
                arPar = new IDbDataParameter[12];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@SBillDate", DbType.String, 20, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@EBillDate", DbType.String, 20, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@SProjectDate", DbType.String, 20, arParameter[4].ToString());
                arPar[5] = DataAccess.CreateInParam("@EProjectDate", DbType.String, 20, arParameter[5].ToString());
                arPar[6] = DataAccess.CreateInParam("@StockID", DbType.String, 0, arParameter[6].ToString());
                arPar[7] = DataAccess.CreateInParam("@Status", DbType.String, 0, arParameter[7].ToString());
                // @FormLang takes parameter position 8 from sysLang. That is why caller slot 8 is
                // not read at this position and appears below for @VendCustID.
                arPar[8] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
                arPar[9] = DataAccess.CreateInParam("@OutStockID", DbType.String, 0, arParameter[9].ToString());
                // Example: for {company, bill, …, status, vendor, outStock, source}, vendor sits
                // at caller slot 8 but lands in parameter 10, after @OutStockID, which was read
                // from slot 9.
                arPar[10] = DataAccess.CreateInParam("@VendCustID", DbType.String, 0, arParameter[8].ToString());
                arPar[11] = DataAccess.CreateInParam("@SourceBillNo", DbType.String, 0, arParameter[10].ToString());
            }
            //获取出库拣货任务单拣货记录
            else if (optionType.ToUpper() == "WMS_GetPickTaskOutData".ToUpper())
            {
                // Uses the same layout as the pick-record branch, with @BillStatus added from slot
                // 8. Caller slot 9 feeds @VendCustID, slot 10 feeds @InStockID and slot 11 feeds
                // @SourceBillNo, so 12 elements are needed.
                arPar = new IDbDataParameter[13];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@SBillDate", DbType.String, 20, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@EBillDate", DbType.String, 20, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@SProjectDate", DbType.String, 20, arParameter[4].ToString());
                arPar[5] = DataAccess.CreateInParam("@EProjectDate", DbType.String, 20, arParameter[5].ToString());
                arPar[6] = DataAccess.CreateInParam("@StockID", DbType.String, 0, arParameter[6].ToString());
                arPar[7] = DataAccess.CreateInParam("@Status", DbType.String, 0, arParameter[7].ToString());
                arPar[8] = DataAccess.CreateInParam("@BillStatus", DbType.String, 0, arParameter[8].ToString());
                arPar[9] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
                // Reads slot 10 while the next line reads slot 9. The caller must put the
                // vendor/customer before the in-stock ID, even though the parameters are built in
                // the opposite order.
                arPar[10] = DataAccess.CreateInParam("@InStockID", DbType.String, 0, arParameter[10].ToString());
                arPar[11] = DataAccess.CreateInParam("@VendCustID", DbType.String, 0, arParameter[9].ToString());
                arPar[12] = DataAccess.CreateInParam("@SourceBillNo", DbType.String, 0, arParameter[11].ToString());
            }
            else if (optionType.ToUpper() == "WMS_GetPickTaskOutData2".ToUpper())
            {
                // Because the match is exact equality, "WMS_GetPickTaskOutData2" is not caught by
                // the "WMS_GetPickTaskOutData" branch above. This lighter variant reads only slots
                // 0 to 3 and sends no language parameter.
                arPar = new IDbDataParameter[4];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@StockID", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@SourceBillNo", DbType.String, 0, arParameter[3].ToString());

            }
            //获取箱码明细数据
            else if (optionType.ToUpper() == "WMS_GetPrintBoxDetail".ToUpper())
            {
                // One of the branches that sends no @FormLang, so sysLang is ignored for this
                // operation. Caller slots 0 to 4 are read in order.
                arPar = new IDbDataParameter[6];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@UserID", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@StockID", DbType.String, 20, arParameter[2].ToString());
                // The box count is the only numeric input taken from the caller. "12" becomes 12,
                // while a non-numeric string throws FormatException and a value beyond Int32
                // throws OverflowException, before any parameter is returned.
                arPar[3] = DataAccess.CreateInParam("@BoxCount", DbType.Int32, 20, Convert.ToInt32(arParameter[3].ToString()));
                arPar[4] = DataAccess.CreateInParam("@OperType", DbType.String, 20, arParameter[4].ToString());
                // Declared with size 0 here, whereas the pick branch above declares size 1 for the
                // same kind of return parameter. Any change should keep each branch's declared
                // size as it is unless the procedure side is checked.
                arPar[5] = DataAccess.CreateInOutParam("@RetVal", DbType.Int32, 0, -1);
            }
            //获取仓库库位分播数据
            else if (optionType.ToUpper() == "WMS_GetMaterialSowingData".ToUpper())
            {
                // Reads caller slots 0 to 5 in order. The operation-type parameter is spelled
                // "@operType" here, unlike "@OperType" in other branches, and the name is passed
                // exactly as written.
                arPar = new IDbDataParameter[7];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 100, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@BoxCode", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@StockID", DbType.String, 0, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@PersonnelID", DbType.String, 0, arParameter[4].ToString());
                arPar[5] = DataAccess.CreateInParam("@operType", DbType.String, 0, arParameter[5].ToString());
                arPar[6] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
            }
            //获取仓内工單作業任務的隊別單號
            else if (optionType.ToUpper() == "WMS_GetTaskProjectBillNo".ToUpper())
            {
                // Reads caller slots 0 to 3 in order, followed by the language. The
                // verification-task branch below builds an identical layout under a different
                // operation code.
                arPar = new IDbDataParameter[5];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 100, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillTypeID", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@PersonnelID", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@StockID", DbType.String, 0, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
            }
            //获取出货验货任务的隊別單號
            else if (optionType.ToUpper() == "WMS_GetPickTaskCheckData".ToUpper())
            {
                // Same parameter names, sizes and slot order as the task-project branch above.
                // Only the operation code that selects it differs.
                arPar = new IDbDataParameter[5];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 100, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillTypeID", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@PersonnelID", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@StockID", DbType.String, 0, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
            }
            //获取出货验货的源单号
            else if (optionType.ToUpper() == "WMS_GetCheckSourceBillNo".ToUpper())
            {
                // Takes only five caller values. Slots 0 to 3 go in order, and slot 4 supplies
                // @StockID even though @StockID sits at parameter position 6.
                arPar = new IDbDataParameter[8];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 100, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@BillTypeID", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@PersonnelID", DbType.String, 0, arParameter[3].ToString());
                // This parameter and the next are filled with fixed empty strings instead of
                // caller input, which is why the caller slot count is lower than the parameter
                // count.
                arPar[4] = DataAccess.CreateInParam("@SowingStorerID", DbType.String, 0, "");
                arPar[5] = DataAccess.CreateInParam("@IsNeedSowingStorer", DbType.String, 0, "");
                arPar[6] = DataAccess.CreateInParam("@StockID", DbType.String, 0, arParameter[4].ToString());
                arPar[7] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
            }
            //获取仓内工單作業任務的源单号
            else if (optionType.ToUpper() == "WMS_GetTaskProjectSourceBillNo".ToUpper())
            {
                // Has the same eight parameters as the branch above, but @SowingStorerID and
                // @IsNeedSowingStorer come from caller slots 4 and 5. @StockID therefore moves to
                // slot 6, and the caller needs seven elements.
                arPar = new IDbDataParameter[8];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 100, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@BillTypeID", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@PersonnelID", DbType.String, 0, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@SowingStorerID", DbType.String, 0, arParameter[4].ToString());
                arPar[5] = DataAccess.CreateInParam("@IsNeedSowingStorer", DbType.String, 0, arParameter[5].ToString());
                arPar[6] = DataAccess.CreateInParam("@StockID", DbType.String, 0, arParameter[6].ToString());
                arPar[7] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
            }
            //获取箱内物料
            else if (optionType.ToUpper() == "WMS_GetMaterialPrintData".ToUpper())
            {
                // Reads caller slots 0 to 2 in order, followed by the language.
                arPar = new IDbDataParameter[4];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 100, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@BoxType", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
            }
            //获取箱条码标签数据
            else if (optionType.ToUpper() == "WMS_GetPrintBoxLabelData".ToUpper())
            {
                // Reads seven caller values, slots 0 to 6, in the same order as the parameters,
                // then adds the language last.
                arPar = new IDbDataParameter[8];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 100, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@BillTypeID", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@SourceBillNo", DbType.String, 0, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@SourceBillType", DbType.String, 0, arParameter[4].ToString());
                arPar[5] = DataAccess.CreateInParam("@BoxCode", DbType.String, 0, arParameter[5].ToString());
                arPar[6] = DataAccess.CreateInParam("@MaterialID", DbType.String, 0, arParameter[6].ToString());
                arPar[7] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
            }
            //删除箱内码明细
            else if (optionType.ToUpper() == "WMS_DeleteStyleRecDetail".ToUpper())
            {
                // Reads caller slots 0 to 4 in order. Here the return value is placed after
                // @FormLang as the last element, unlike the pick branch, where the language comes
                // last.
                arPar = new IDbDataParameter[7];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@BoxCode", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@PersonnelID", DbType.String, 0, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@Operator", DbType.String, 0, arParameter[4].ToString());
                arPar[5] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
                arPar[6] = DataAccess.CreateInOutParam("@RetVal", DbType.Int32, 0, -1);
            }
            //更新拣货任务单明细完成任务
            else if (optionType.ToUpper() == "WMS_SetFinishedTask".ToUpper())
            {
                // Reads caller slots 0 to 5 in order. It ends with the language and an in-out
                // return value seeded with -1.
                arPar = new IDbDataParameter[8];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 100, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@SourceBillNo", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@SourceBillType", DbType.String, 0, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@PersonnelID", DbType.String, 0, arParameter[4].ToString());
                arPar[5] = DataAccess.CreateInParam("@TaskType", DbType.String, 0, arParameter[5].ToString());
                arPar[6] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
                arPar[7] = DataAccess.CreateInOutParam("@RetVal", DbType.Int32, 0, -1);
            }
            //获取拣货任务单退仓记录
            else if (optionType.ToUpper() == "WMS_GetPickTaskCrStockData".ToUpper())
            {
                // Mirrors the first nine parameters of the pick-record branch but stops after
                // @FormLang. Only caller slots 0 to 7 are read, so eight elements suffice.
                arPar = new IDbDataParameter[9];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@SBillDate", DbType.String, 20, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@EBillDate", DbType.String, 20, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@SProjectDate", DbType.String, 20, arParameter[4].ToString());
                arPar[5] = DataAccess.CreateInParam("@EProjectDate", DbType.String, 20, arParameter[5].ToString());
                arPar[6] = DataAccess.CreateInParam("@StockID", DbType.String, 0, arParameter[6].ToString());
                arPar[7] = DataAccess.CreateInParam("@Status", DbType.String, 0, arParameter[7].ToString());
                arPar[8] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
            }
            //更新尺码调整客户
            else if (optionType.ToUpper() == "WMS_UpdateSizeAdjustStorer".ToUpper())
            {
                // Reads caller slots 0 to 3 in order, then the language and an in-out return value
                // seeded with -1.
                arPar = new IDbDataParameter[6];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 10, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@Operator", DbType.String, 20, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@AdjustType", DbType.String, 20, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
                arPar[5] = DataAccess.CreateInOutParam("@RetVal", DbType.Int32, 0, -1);
            }
            //判断是否需要创建配料单
            else if (optionType.ToUpper() == "WMS_CheckCreatePLBillWCF".ToUpper())
            {
                // Every parameter here, including @FormLang, is declared with size 100, unlike the
                // size-10 language parameter used in most other branches.
                arPar = new IDbDataParameter[5];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 100, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 100, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@BillTypeID", DbType.String, 100, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@OperType", DbType.String, 100, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@FormLang", DbType.String, 100, sysLang);
            }
            //获取批量分配任务人员小组信息
            else if (optionType.ToUpper() == "WMS_GetBatchSelPersGroupInfo".ToUpper())
            {
                // All parameters, the language included, are declared with size 0. Caller slots 0
                // to 7 are read in order.
                arPar = new IDbDataParameter[9];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 0, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@BegDate", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@EndDate", DbType.String, 0, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@SBillDate", DbType.String, 0, arParameter[4].ToString());
                arPar[5] = DataAccess.CreateInParam("@EBillDate", DbType.String, 0, arParameter[5].ToString());
                arPar[6] = DataAccess.CreateInParam("@StockID", DbType.String, 0, arParameter[6].ToString());
                arPar[7] = DataAccess.CreateInParam("@Operator", DbType.String, 0, arParameter[7].ToString());
                arPar[8] = DataAccess.CreateInParam("@FormLang", DbType.String, 0, sysLang);
            }
            // 批量保存分配任务人员小组
            else if (optionType.ToUpper() == "WMS_SaveBatchSelPersGroupInfo".ToUpper())
            {
                // The caller's order is swapped relative to the parameters. Slot 2 feeds @BillSql
                // and slot 1 feeds @Operator, so an array {company, operator, sqlText} is
                // expected.
                arPar = new IDbDataParameter[5];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 0, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillSql", DbType.String, 0, arParameter[2].ToString());
                arPar[2] = DataAccess.CreateInParam("@Operator", DbType.String, 0, arParameter[1].ToString());
                arPar[3] = DataAccess.CreateInParam("@FormLang", DbType.String, 0, sysLang);
                arPar[4] = DataAccess.CreateInOutParam("@RetVal", DbType.Int32, 0, -1);
            }
            //更新零售业务拣货任务单
            else if (optionType.ToUpper() == "WMS_CheckPickTask".ToUpper())
            {
                // Reads ten caller values, slots 0 to 9, in the same order as the parameters, then
                // adds the language as the eleventh.
                arPar = new IDbDataParameter[11];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 100, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillNo", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@ModuleCode", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@SourceBillNo", DbType.String, 0, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@SourceBillTypeID", DbType.String, 0, arParameter[4].ToString());
                arPar[5] = DataAccess.CreateInParam("@OperType", DbType.String, 0, arParameter[5].ToString());
                arPar[6] = DataAccess.CreateInParam("@TaskType", DbType.String, 0, arParameter[6].ToString());
                arPar[7] = DataAccess.CreateInParam("@StockID", DbType.String, 0, arParameter[7].ToString());
                arPar[8] = DataAccess.CreateInParam("@PersonnelID", DbType.String, 0, arParameter[8].ToString());
                arPar[9] = DataAccess.CreateInParam("@Operator", DbType.String, 0, arParameter[9].ToString());
                arPar[10] = DataAccess.CreateInParam("@FormLang", DbType.String, 10, sysLang);
            }
            // 批量保存直发指定快递商任务
            else if (optionType.ToUpper() == "WMS_SaveBatchShopToExpressInfo".ToUpper())
            {
                // Uses the same slot swap as the group-save branch. Slot 2 goes to @BillSql and
                // slot 1 to @Operator, with an in-out return value seeded with -1 at the end.
                arPar = new IDbDataParameter[5];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 0, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@BillSql", DbType.String, 0, arParameter[2].ToString());
                arPar[2] = DataAccess.CreateInParam("@Operator", DbType.String, 0, arParameter[1].ToString());
                arPar[3] = DataAccess.CreateInParam("@FormLang", DbType.String, 0, sysLang);
                arPar[4] = DataAccess.CreateInOutParam("@RetVal", DbType.Int32, 0, -1);
            }
            // 批量查询门店直发指定快递任务
            else if (optionType.ToUpper() == "WMS_GetBatchShopToExpressInfo".ToUpper())
            {
                // Reads caller slots 0 to 3 in order. All sizes are declared as 0, and no
                // return-value parameter is added.
                arPar = new IDbDataParameter[5];
                arPar[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 0, arParameter[0].ToString());
                arPar[1] = DataAccess.CreateInParam("@ShopID", DbType.String, 0, arParameter[1].ToString());
                arPar[2] = DataAccess.CreateInParam("@VendCustID", DbType.String, 0, arParameter[2].ToString());
                arPar[3] = DataAccess.CreateInParam("@Operator", DbType.String, 0, arParameter[3].ToString());
                arPar[4] = DataAccess.CreateInParam("@FormLang", DbType.String, 0, sysLang);
            }
            // Returns the array for the matched branch, or the null set at the start when nothing
            // matched.
            return arPar;
        }
    }
}
