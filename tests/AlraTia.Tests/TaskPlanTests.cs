/*
 * Tests for the plan modules: AlraTia_ProjectFirst and AlraTia_ProjectSecond (inbound),
 * AlraTia_ProjectThird and AlraTia_ProjectAdjust (outbound), and AlraTia_ProjectCheck and
 * AlraTia_ProjectCheck2 (stock check). Shared behaviour is checked by the static helpers
 * BillNoAndPost and Sync, which build their own TestData so their recorded texts start empty. The
 * tests check four things: how bill numbers are derived from the current maximum, which values are
 * escaped into SQL text and which become parameters, how temp tables are filled from a DataSet
 * before a procedure runs, and how each option reports database errors (returned text, a thrown
 * exception, or an error row in the result).
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace AlraTia.Tests
{
    /// <summary>
    /// 作业 4.2–4.4：入库、出库、盘点方案
    /// </summary>
    public class TaskPlanTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so this TestData records only the current test's
        /// commands.
        /// </summary>
        private readonly TestData data = new TestData();

        /// <summary>
        /// 空白压成一个空格，便于比较拼出的 SQL
        /// </summary>
        internal static string Flat(string sql)
        {
            // Collapses any whitespace run to a single space and trims, e.g. "Select\r\n  A"
            // becomes "Select A", so generated multi-line SQL can be compared with one-line
            // literals.
            return Regex.Replace(sql, @"\s+", " ").Trim();
        }

        private string Last()
        {
            return Flat(data.Texts().Last());
        }

        private IEnumerable<object> LastParams()
        {
            // Parameter values of the most recently sent command, in the order they were added.
            return data.Db.Sent.Last().Parameters.Values;
        }

        private DataSet Op2(string module, string optionType, params string[] args)
        {
            // Runs the DataSet overload of the named module without an input DataSet.
            return data.Module(module).ExecEspecialOperate2(data.Conn, "CN", optionType, args);
        }

        /// <summary>
        /// 各方案模块共有的 GetBillNo（最大单号 + 批次分隔 + 流水加一）、PostBillData（一个事务执行）
        /// </summary>
        private static void BillNoAndPost(string module, string separator)
        {
            TestData d = new TestData();
            d.Db.Seed("Wms_PickTaskMaster", TestData.Table("BillNo", "RK2405-041"));
            // Seeds the current maximum bill number and a config value of "-".
            d.Db.Seed("SDI_Config", TestData.Table("CValue", "-"));
            // Worked example: from the maximum RK2405-041, serial 041 plus one gives 042, so the
            // expected result is RK2405 + separator + 042. The separator is "-" for most modules
            // and empty for AlraTia_ProjectCheck2.
            Assert.Equal("RK2405" + separator + "042", d.Module(module).ExecEspecialOperate(d.Conn, "CN", "GetBillNo", new[] { "C'01", "RK", "2405" }));
            // When no bill matches the prefix-and-period Like, Isnull falls back to 'RK2405000';
            // the company is escaped as 'C''01'.
            Assert.Equal("Select Isnull(Max(BillNo),'RK2405000') From Wms_PickTaskMaster Where CompanyID = 'C''01' And BillNo Like 'RK2405%'", d.Texts()[0]);

            string[] sql = { "Update Wms_PickTaskPerson Set TaskStatus = 1", "Delete Wms_PickTaskPerGroup Where BillNo = 'B1'" };
            // Counts the texts so far so that only PostBillData's output is compared below.
            int sent = d.Texts().Count;
            Assert.Equal("0", d.Module(module).ExecEspecialOperate(d.Conn, "CN", "PostBillData", sql));
            // The posted statements are expected to run in the given order, followed by a single
            // COMMIT.
            Assert.Equal(sql.Concat(new[] { "COMMIT" }), d.Texts().Skip(sent));
        }

        private static void Sync(string module)
        {
            TestData d = new TestData();
            // The third argument is a SQL script, and it reaches the procedure unchanged as a
            // parameter value.
            Assert.Equal("0", d.Module(module).ExecEspecialOperate(d.Conn, "CN", "SyncBillWmsStatus", new[] { "C01", "EN", "Insert Into #Bill Values('B1')" }));
            Assert.Equal(new[] { "spWms_Inv_SyncBillWmsStatus", "COMMIT" }, d.Texts());
            Assert.Equal(new object[] { "C01", "EN", "Insert Into #Bill Values('B1')" }, d.Params("spWms_Inv_SyncBillWmsStatus").Values);
        }

        [Fact]
        public void InboundPlans_BillNoPostDataAndSyncStatus()
        {
            foreach (string module in new[] { "AlraTia_ProjectFirst", "AlraTia_ProjectSecond" })
            {
                BillNoAndPost(module, "-");
                Sync(module);
            }
        }

        [Fact]
        public void InboundPlans_QueriesQuoteValuesAndPassBillTypeListsAsParameters()
        {
            // This single seed is expected to answer the bill query of both inbound modules.
            data.Db.Seed("vwWMS_InBill", TestData.Table("BillNo", "P1", "P2"));
            foreach (string module in new[] { "AlraTia_ProjectFirst", "AlraTia_ProjectSecond" })
            {
                // The bill-type list becomes parameters, while the fourth argument is appended
                // verbatim as an extra condition ahead of the fixed BillStatus = 4 filter.
                Assert.Equal(2, Op2(module, "GetPur_BillTable", "C'01", "S1", "'Pur_Receipt','Inv_Move'", "And A.VendCustID = 'V1'").Tables[0].Rows.Count);
                Assert.Contains("FROM vwWMS_InBill A WHERE A.CompanyID = 'C''01' AND A.StockID = 'S1' AND A.BillTypeID IN (@BillTypeID0,@BillTypeID1) And A.VendCustID = 'V1' AND A.BillStatus = 4", Last());
                Assert.Equal(new object[] { "Pur_Receipt", "Inv_Move" }, LastParams());
            }
            // The _Inv variant of ProjectFirst reads vwInv_InBill; with an empty condition nothing
            // is inserted before the next AND.
            Op2("AlraTia_ProjectFirst", "GetPur_BillTable_Inv", "C01", "S1", "'Inv_In'", "");
            Assert.Contains("FROM vwInv_InBill A WHERE A.CompanyID = 'C01' AND A.StockID = 'S1' AND A.BillTypeID IN (@BillTypeID0) AND", Last());
            Assert.Equal(new object[] { "Inv_In" }, LastParams());

            data.Db.Seed("Wms_PickTaskContainBillList", TestData.Table("SourceBillNo", "P1", "P2"));
            // ProjectFirst's used-bill query keeps only inbound lines (Direction 0) whose
            // SyncStatus is still 0.
            Assert.Equal(2, Op2("AlraTia_ProjectFirst", "GetPurUsedBill", "C'01", "'Pur_Receipt','Inv_Move'").Tables[0].Rows.Count);
            Assert.Equal("Select Distinct SourceBillNo From Wms_PickTaskContainBillList As A Where A.CompanyID = 'C''01' And A.SourceBillTypeID In (@SourceBillTypeID0,@SourceBillTypeID1) And Isnull(Direction, 0) = 0 And Isnull(A.SyncStatus, '0') = '0'", Last());
            Assert.Equal(new object[] { "Pur_Receipt", "Inv_Move" }, LastParams());
            // ProjectSecond's variant takes only the company and has the Pur_Receipt bill type and
            // the receipt-status filter written into the text.
            Op2("AlraTia_ProjectSecond", "GetPurUsedBill", "C'01");
            Assert.Equal("Select Distinct SourceBillNo From Wms_PickTaskReceiptDetail As A Where A.CompanyID = 'C''01' And A.SourceBillTypeID = 'Pur_Receipt' And A.ReceiptStatus < 4", Last());

            foreach (string module in new[] { "AlraTia_ProjectFirst", "AlraTia_ProjectSecond" })
            {
                Op2(module, "GetStorerInfo", "C'01", "S1", "M1,M2", "A1,A2");
                // GetStorerInfo declares nvarchar(Max) variables and puts each comma list into a
                // single escaped literal, not one value per item.
                Assert.StartsWith("Declare @CompanyID Varchar(20), @StockID Varchar(20), @ModelIDS nvarchar(Max), @SubAreaIDS nvarchar(Max) Select @CompanyID = 'C''01', @StockID = 'S1', @ModelIDS = 'M1,M2', @SubAreaIDS = 'A1,A2' Exec spWms_Inv_GetStorerInfo", Last());
                // The material list "M1, 'M''2'" becomes ('M1','M''2'): the bare item is trimmed
                // and quoted, and the item that was already quoted is kept as given.
                Op2(module, "CheckStorerTypeKind", "C'01", "S1", "M1, 'M''2'");
                Assert.EndsWith("Where ModelID In ('M1','M''2') Select @Message", Last());
                Assert.Contains("Where A.CompanyID = 'C''01' And A.StockID = 'S1' And A.StorerKind = '2' And A.ExtentCode = '0'", Last());
                Op2(module, "GetPersonTaskInfo", "C'01", "S1,S2", "2024-05-01", "2024-05-31", "1");
                // The plan modules pass a stock list through @StockIDS, whereas TaskProjectList
                // binds a single @StockID.
                Assert.Equal("Declare @CompanyID Varchar(20), @StockIDS nvarchar(Max), @StartDate Varchar(10), @EndDate Varchar(10), @TaskType Int Select @CompanyID = 'C''01', @StockIDS = 'S1,S2', @StartDate = '2024-05-01', @EndDate = '2024-05-31', @TaskType = '1' Exec spWms_Inv_GetStockPersonTaskInfo @CompanyID, @StockIDS, @StartDate, @EndDate, @TaskType", Last());
            }
        }

        [Fact]
        public void GetPurBillSize_RunsTheScriptThenTheProcInOneTransaction()
        {
            data.Db.Seed("spWms_Inv_GetRecTaskDetail", TestData.Table("MaterialID,SizeID,Qty", "M1", "S", "2", "M1", "M", "3"));
            foreach (string module in new[] { "AlraTia_ProjectFirst", "AlraTia_ProjectSecond" })
            {
                // The TestData is shared across both modules here, so each iteration records where
                // its own texts begin.
                int sent = data.Texts().Count;
                DataSet ds = Op2(module, "GetPurBillSize", "C01", "G-1", "Insert Into Wms_RecTaskBill Values('G-1','P1')");
                Assert.Equal(2, ds.Tables[0].Rows.Count);
                // The caller's script runs first, then the procedure, then COMMIT, all recorded as
                // one sequence.
                Assert.Equal(new[] { "Insert Into Wms_RecTaskBill Values('G-1','P1')", "spWms_Inv_GetRecTaskDetail", "COMMIT" }, data.Texts().Skip(sent));
                // Only company and group number reach the procedure as parameters; the script is
                // not passed on.
                Assert.Equal(new object[] { "C01", "G-1" }, data.Params("spWms_Inv_GetRecTaskDetail").Values);
            }
        }

        [Fact]
        public void ProjectSecond_OutBillsSizeAndStorerInventory()
        {
            data.Db.Seed("vwWMS_OutBill", TestData.Table("BillNo", "O1", "O2"));
            Assert.Equal(2, Op2("AlraTia_ProjectSecond", "GetOut_BillTable", "C'01", "S1", "'Sal_Ship'", "").Tables[0].Rows.Count);
            // ProjectSecond's outbound query uses a lower-case alias and the same split of the
            // bill-type list into parameters.
            Assert.Contains("WHERE a.CompanyID = 'C''01' AND a.StockID = 'S1' AND a.BillTypeID IN (@BillTypeID0) AND a.BillStatus = 4", Last());

            Op2("AlraTia_ProjectSecond", "GetOutBillSize", "C01", "'O1'", "'M1'", "'R1'", "Order By BillNo");
            // ProjectSecond sends the integer 0 as the second parameter, with the quoted lists and
            // the order clause passed as strings.
            Assert.Equal(new object[] { "C01", 0, "'O1'", "'M1'", "'R1'", "Order By BillNo" }, data.Params("spWms_Inv_GetTaskOutDetail").Values);

            Op2("AlraTia_ProjectSecond", "GetStorerMatInvInfo", "C01", "S1", "M'1", "1");
            // The stored procedure is called through an Exec text with named parameters, so M'1 is
            // sent raw rather than escaped.
            Assert.Equal("Exec spWms_Inv_GetMaterialStorerInv @CompanyID, @StockID, @MaterialCon, @MatConIsMat", Last());
            Assert.Equal(new object[] { "C01", "S1", "M'1", "1" }, LastParams());
        }

        [Fact]
        public void CalcPutShelf_FillsTheQuantityTableRowByRowThenRunsItsProc()
        {
            // Two quantity rows go into the temp table; each of the two procedures has its own
            // seeded result.
            DataTable qty = TestData.Table("MaterialID,SizeID,Qty", "M1", "S", "2", "M2", "L", "5");
            data.Db.Seed("spWms_Project_Calc_PutShelf", TestData.Table("StorerID,Qty", "ST1", "2", "ST2", "5"));
            data.Db.Seed("spWms_Project_Calc_PutShelf_Lin", TestData.Table("StorerID,Qty", "ST9", "7"));
            string[] args = { "C01", "S1", "'A1','A2'", "0" };

            DataSet ds = data.Module("AlraTia_ProjectFirst").ExecEspecialOperate2(data.Conn, "CN", "Calc_PutShelf", args, TestData.Set(qty));
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            // One parameterized insert text is reused for every row, with the row's values sent as
            // parameters.
            const string insert = "insert into #MatSizeQty(MaterialID,SizeID,Qty) values (@MaterialID,@SizeID,@Qty) ";
            Assert.Equal(new[] { "CREATE TABLE #MatSizeQty(MaterialID VARCHAR( 20 ), SizeID VARCHAR( 20 ), Qty numeric(24, 6))", insert, insert, "spWms_Project_Calc_PutShelf" }, data.Texts().Take(4));
            // Sent[1] and Sent[2] are the two inserts, carrying the rows' values in row order
            // exactly as given in the table.
            Assert.Equal(new object[] { "M1", "S", "2" }, data.Db.Sent[1].Parameters.Values);
            Assert.Equal(new object[] { "M2", "L", "5" }, data.Db.Sent[2].Parameters.Values);
            Assert.Equal(args, data.Params("spWms_Project_Calc_PutShelf").Values);

            // The _Lin variant in ProjectSecond fills the same temp table and returns the other
            // procedure's seeded row.
            ds = data.Module("AlraTia_ProjectSecond").ExecEspecialOperate2(data.Conn, "CN", "Calc_PutShelf_Lin", args, TestData.Set(qty));
            Assert.Equal("ST9", ds.Tables[0].Rows[0]["StorerID"]);
            Assert.Equal("spWms_Project_Calc_PutShelf_Lin", data.Texts().Last());
        }

        [Fact]
        public void OutboundPlans_BillNoPostSyncAndQueries()
        {
            foreach (string module in new[] { "AlraTia_ProjectThird", "AlraTia_ProjectAdjust" })
            {
                BillNoAndPost(module, "-");
                Sync(module);
                // The outbound modules accept a fifth argument, the extent codes, bound as
                // @ExtentCodes.
                Op2(module, "GetStorerMatInvInfo", "C01", "S1", "M'1", "1", "0,1");
                Assert.Equal("Exec spWms_Inv_GetMaterialStorerInv @CompanyID, @StockID, @MaterialCon, @MatConIsMat, @ExtentCodes", Last());
                Assert.Equal(new object[] { "C01", "S1", "M'1", "1", "0,1" }, LastParams());
                Op2(module, "GetPersonTaskInfo", "C'01", "S1", "2024-05-01", "2024-05-31", "2");
                Assert.Contains("Select @CompanyID = 'C''01', @StockIDS = 'S1', @StartDate = '2024-05-01', @EndDate = '2024-05-31', @TaskType = '2' Exec spWms_Inv_GetStockPersonTaskInfo", Last());
            }

            data.Db.Seed("vwWMS_OutBill", TestData.Table("BillNo", "O1", "O2"));
            Assert.Equal(2, Op2("AlraTia_ProjectThird", "GetOut_BillTable", "C01", "S'1", "'Sal_Ship','Inv_Move'", "And a.BillNo > 'O0'").Tables[0].Rows.Count);
            // Besides the appended condition, ProjectThird keeps bills with BillStatus 4 and
            // WmsStatus at most 1, and requires b.CompanyID is null.
            Assert.Contains("WHERE a.CompanyID = 'C01' AND a.StockID = 'S''1' AND a.BillTypeID IN (@BillTypeID0,@BillTypeID1) And a.BillNo > 'O0' AND a.BillStatus = 4 AND Isnull(a.WmsStatus, '0') <= '1' AND b.CompanyID is null", Last());
            Assert.Equal(new object[] { "Sal_Ship", "Inv_Move" }, LastParams());
            Op2("AlraTia_ProjectThird", "GetOutBillSize", "C01", "'O1'", "'M1'", "'R1'", "", "'Q1'", "'T1'");
            // ProjectThird sends the integer 1 as the second parameter and two more list arguments
            // than ProjectSecond.
            Assert.Equal(new object[] { "C01", 1, "'O1'", "'M1'", "'R1'", "", "'Q1'", "'T1'" }, data.Params("spWms_Inv_GetTaskOutDetail").Values);

            data.Db.Seed("vwWMS_OutInBill", TestData.Table("BillNo", "O1", "O2"));
            // Adjust's arguments are company, bill-type list, out stock, in stock and condition;
            // the full statement text is asserted, filtering by both stocks.
            Assert.Equal(2, Op2("AlraTia_ProjectAdjust", "GetOut_BillTable", "C'01", "'Inv_Move'", "S1", "S2", "And A.BillNo > 'O0'").Tables[0].Rows.Count);
            Assert.Equal("Select * From vwWMS_OutInBill As A Where A.CompanyID = 'C''01' And A.OutStockID = 'S1' And A.InStockID = 'S2' And A.BillNo > 'O0' And A.BillStatus = 4 And Isnull(A.WmsStatus,'0') <= '1' Order By BillTypeID, BillNo", Last());
            data.Db.Seed("Wms_PickTaskCrStockDetail", TestData.Table("SourceBillNo", "O1", "O2"));
            Assert.Equal(2, Op2("AlraTia_ProjectAdjust", "GetOutUsedBill", "C'01").Tables[0].Rows.Count);
            // Adjust's used-bill query sets the company into a declared variable and keeps
            // crossing-stock lines with OutStatus below 4.
            Assert.Equal("Declare @CompanyID Varchar(20) Set @CompanyID = 'C''01' Select Distinct SourceBillNo From Wms_PickTaskCrStockDetail As A Where A.CompanyID = @CompanyID And A.OutStatus < 4", Last());
            Op2("AlraTia_ProjectAdjust", "GetOutBillSize", "C01", "'O1'", "'M1'", "'R1'", "");
            // Adjust also sends the integer 1 as the second parameter, with six values in all.
            Assert.Equal(new object[] { "C01", 1, "'O1'", "'M1'", "'R1'", "" }, data.Params("spWms_Inv_GetTaskOutDetail").Values);
        }

        [Fact]
        public void ProjectCalcPickDetail_FillsTheBillListThenRunsItsProc()
        {
            // Two bills, the second with a quote in its number.
            DataTable bills = TestData.Table("BillNo,BillTypeID,SowingStorerID", "O1", "Sal_Ship", "SW1", "O'2", "Inv_Move", "SW2");
            data.Db.Seed("spWMS_ProjectCalcPickDetail", TestData.Table("BillNo,StorerID,Qty", "O1", "ST1", "3", "O'2", "ST2", "4"));

            DataSet ds = data.Module("AlraTia_ProjectThird").ExecEspecialOperate2(data.Conn, "CN", "ProjectCalcPickDetail", new[] { "C01", "S1", "0,1", "A1,A2" }, TestData.Set(bills));

            Assert.Equal(2, ds.Tables[0].Rows.Count);
            // The list holds the temp table, one literal insert per bill and the procedure, with
            // no COMMIT after it; the quote in O'2 appears as a typographic apostrophe.
            Assert.Equal(new[]
            {
                "Create Table #BillList (BillNo varchar(40),BillTypeID varchar(20),SowingStorerID varchar(20))",
                "Insert Into #BillList (BillNo, BillTypeID, SowingStorerID) Values(N'O1', N'Sal_Ship', N'SW1') ",
                "Insert Into #BillList (BillNo, BillTypeID, SowingStorerID) Values(N'O’2', N'Inv_Move', N'SW2') ",
                "spWMS_ProjectCalcPickDetail"
            }, data.Texts());
            Assert.Equal(new object[] { "C01", "S1", "0,1", "A1,A2" }, data.Params("spWMS_ProjectCalcPickDetail").Values);
        }

        [Fact]
        public void CheckPlans_BillNoPostAndQueries()
        {
            BillNoAndPost("AlraTia_ProjectCheck", "-");
            // The check modules differ only in the separator: "-" for ProjectCheck and none for
            // ProjectCheck2.
            BillNoAndPost("AlraTia_ProjectCheck2", "");

            data.Db.Seed("SD_Inv_CheckMaster", TestData.Table("BillNo", "K1", "K2"));
            // With a fifth argument of 0, ProjectCheck selects bills in the first audit stage
            // (FirstAuditBillStatus 0 or 3) and sets CheckBound=2.
            Assert.Equal(2, Op2("AlraTia_ProjectCheck", "GetCheck_BillTable", "C'01", "Inv_Check", "S1", "And A.BillNo > 'K0'", "0").Tables[0].Rows.Count);
            Assert.Contains("WHERE A.CompanyID = 'C''01' AND C.StockID = 'S1' And A.BillNo > 'K0' AND A.BillStatus = 4 AND A.FirstAuditBillStatus IN (0, 3)", Last());
            Assert.EndsWith("WHERE CompanyID = 'C''01' AND SourceBillTypeID = 'Inv_Check') And B.CheckBound=2", Last());
            // With a fifth argument of 1, it requires a finished first audit and a callback audit
            // at 0 or 3, and sets CheckBound=4.
            Op2("AlraTia_ProjectCheck", "GetCheck_BillTable", "C01", "Inv_CheckBack", "S1", "", "1");
            Assert.Contains("AND A.FirstAuditBillStatus = 4 AND A.CallbackAuditBillStatus IN (0, 3)", Last());
            Assert.EndsWith("SourceBillTypeID = 'Inv_CheckBack') And B.CheckBound=4", Last());

            // ProjectCheck2 with 1 filters on @SDStockID and orders by BillDate descending.
            Op2("AlraTia_ProjectCheck2", "GetCheck_BillTable", "C'01", "Inv_Check", "S1", "And A.BillNo > 'K0'", "1");
            Assert.Contains("WHERE A.CompanyID = 'C''01' AND C.StockID = 'S1' And A.BillNo > 'K0' AND A.StockID = @SDStockID", Last());
            Assert.Contains("AND SourceBillTypeID = 'Inv_Check') And B.CheckBound=4 ORDER BY BillDate DESC", Last());

            foreach (string module in new[] { "AlraTia_ProjectCheck", "AlraTia_ProjectCheck2" })
            {
                Op2(module, "GetPersonTaskInfo", "C01", "S1", "2024-05-01", "2024-05-31", "3");
                Assert.EndsWith("@TaskType = '3' Exec spWms_Inv_GetStockPersonTaskInfo @CompanyID, @StockIDS, @StartDate, @EndDate, @TaskType", Last());
            }

            // GetCheckBillDetail sends two statements: a parameterized lookup of the listed bills,
            // then a union built from the result.
            Op2("AlraTia_ProjectCheck", "GetCheckBillDetail", "C01", "'K1','K2'", "S1", "And MaterialID Like 'M%'");
            List<string> texts = data.Texts();
            // Index texts.Count - 2 is used for both Texts() and Sent, which relies on the two
            // holding one entry per command in the same order.
            Assert.Equal("Select a.BillNo,a.StockID,b.CheckMaterialPropertyEN From SD_Inv_CheckMaster a Inner Join SD_Inv_CheckProjectMaster b On a.CompanyID=b.CompanyID And a.SourceBillNo=b.BillNo Where a.CompanyID='C01' And a.BillNo In (@BillNo0,@BillNo1)", Flat(texts[texts.Count - 2]));
            Assert.Equal(new object[] { "K1", "K2" }, data.Db.Sent[texts.Count - 2].Parameters.Values);
            // The union has one branch per bill, so two bills give two parts; the second part is
            // for K2, and the condition appears inside its material subquery.
            string[] parts = Regex.Split(Last(), " Union All ");
            Assert.Equal(2, parts.Length);
            Assert.Contains("SELECT 0 AS IsSelect, 'K2' AS BillNo, SubAreaID", parts[1]);
            Assert.Contains("WHERE CompanyID = 'C01' AND StockID = 'S1' AND MaterialID IN( SELECT DISTINCT MaterialID FROM vwSD_MaterialView WHERE CompanyID = 'C01' And MaterialID Like 'M%' )", parts[1]);

            // ProjectCheck2's variant takes company, stock and a material list, and restricts to
            // storer kind 2.
            Op2("AlraTia_ProjectCheck2", "GetCheckBillDetail", "C'01", "S1", "M1,M2");
            Assert.Contains("WHERE a.CompanyID = 'C''01' AND a.StockID = 'S1' AND a.StorerKind = '2'", Last());

            data.Db.Seed("spWMS_GetSearchStorerCheck", TestData.Table("StorerID", "ST1", "ST2"));
            // ProjectCheck hands all seven search arguments to a procedure as parameters.
            Assert.Equal(2, Op2("AlraTia_ProjectCheck", "GetPickDetailNoBillNo", "C01", "S1", "P1", "A1", "001", "099", "1").Tables[0].Rows.Count);
            Assert.Equal(new object[] { "C01", "S1", "P1", "A1", "001", "099", "1" }, data.Params("spWMS_GetSearchStorerCheck").Values);
            // ProjectCheck2 builds its filters inline, and each is paired with
            // ISNULL(value,'')=''. An empty passageway makes ISNULL('','')='' true, which disables
            // that filter, while A1 keeps the sub-area filter active.
            Op2("AlraTia_ProjectCheck2", "GetPickDetailNoBillNo", "C'01", "S1", "", "A1", "001", "099");
            Assert.Contains("WHERE CompanyID = 'C''01' AND StockID = 'S1' AND (PassagewayID = '' OR ISNULL('','')='') AND (SubAreaID = 'A1' OR ISNULL('A1','')='') AND (StorerCode >= '001' OR ISNULL('001','')='') AND (StorerCode <= '099' OR ISNULL('099','')='')", Last());
        }

        [Fact]
        public void PostCheckTaskStoreIsExist_FillsTheStorerTableThenRunsItsProc()
        {
            DataTable storers = TestData.Table("StorerID", "ST1", "ST2");
            data.Db.Seed("spWMS_CheckTaskStoreIsExist", TestData.Table("StorerID", "ST2"));

            DataSet ds = data.Module("AlraTia_ProjectCheck").ExecEspecialOperate2(data.Conn, "CN", "PostCheckTaskStoreIsExist", new[] { "C01", "S1" }, TestData.Set(storers));

            // Only the procedure's answer is returned, here the one row ST2.
            Assert.Equal("ST2", ds.Tables[0].Rows[0]["StorerID"]);
            Assert.Equal(new[]
            {
                "CREATE TABLE #TMPStorer(StorerID VARCHAR(20))",
                "Insert Into #TMPStorer (StorerID) Values(N'ST1') ",
                "Insert Into #TMPStorer (StorerID) Values(N'ST2') ",
                "spWMS_CheckTaskStoreIsExist"
            }, data.Texts());
            Assert.Equal(new object[] { "C01", "S1" }, data.Params("spWMS_CheckTaskStoreIsExist").Values);
            // DataTable.Clone copies the columns without the rows, so an empty storer table is
            // expected to give null.
            Assert.Null(data.Module("AlraTia_ProjectCheck").ExecEspecialOperate2(data.Conn, "CN", "PostCheckTaskStoreIsExist", new[] { "C01", "S1" }, TestData.Set(storers.Clone())));
        }

        [Fact]
        public void PlanModules_DatabaseErrors()
        {
            string[] post = { "Update Wms_PickTaskMaster Set BillStatus = 1" };
            data.Db.SeedError("Wms_PickTaskMaster", "死锁");
            data.Db.SeedError("spWms_Inv_SyncBillWmsStatus", "超时");
            // PostBillData and SyncBillWmsStatus return the error message as their result instead
            // of throwing.
            Assert.Equal("死锁", data.Module("AlraTia_ProjectAdjust").ExecEspecialOperate(data.Conn, "CN", "PostBillData", post));
            Assert.Equal("超时", data.Module("AlraTia_ProjectFirst").ExecEspecialOperate(data.Conn, "CN", "SyncBillWmsStatus", new[] { "C01", "CN", "" }));
            // Exact sequence: each failed command is followed directly by its ROLLBACK.
            Assert.Equal(new[] { post[0], "ROLLBACK", "spWms_Inv_SyncBillWmsStatus", "ROLLBACK" }, data.Texts());

            data.Db.SeedError("spWms_Inv_GetRecTaskDetail", "死锁");
            // GetPurBillSize and Calc_PutShelf instead throw, keep the seeded message, and roll
            // back.
            Assert.Equal("死锁", Assert.ThrowsAny<Exception>(() => Op2("AlraTia_ProjectSecond", "GetPurBillSize", "C01", "G-1", "Select 1")).Message);
            Assert.Equal("ROLLBACK", data.Texts().Last());

            data.Db.SeedError("spWms_Project_Calc_PutShelf", "死锁");
            DataSet qty = TestData.Set(TestData.Table("MaterialID,SizeID,Qty", "M1", "S", "2"));
            Assert.Equal("死锁", Assert.ThrowsAny<Exception>(() => data.Module("AlraTia_ProjectFirst").ExecEspecialOperate2(data.Conn, "CN", "Calc_PutShelf", new[] { "C01", "S1", "", "0" }, qty)).Message);
            Assert.Equal("ROLLBACK", data.Texts().Last());

            data.Db.SeedError("spWMS_ProjectCalcPickDetail", "死锁");
            data.Db.Seed("Wms_Log");
            // ProjectCalcPickDetail catches the error and returns a one-row table holding -1 and
            // the message.
            DataSet ds = data.Module("AlraTia_ProjectThird").ExecEspecialOperate2(data.Conn, "CN", "ProjectCalcPickDetail", new[] { "C'01", "S1", "", "" }, TestData.Set(TestData.Table("BillNo", "O1")));
            Assert.Equal(new object[] { "-1", "死锁" }, ds.Tables[0].Rows[0].ItemArray);
            // It also writes a Wms_Log insert with the company escaped, the procedure name as
            // LogFlag and an empty error code.
            Assert.Equal("INSERT INTO Wms_Log(CompanyID, StockID, LogFlag, ErrorCode, ErrorMsg, ModifyDTM) VALUES ('C''01', 'S1', 'spWMS_ProjectCalcPickDetail', '', '死锁', getdate())", data.Texts().Last().Trim());

            data.Db.SeedError("spWMS_GetSearchStorerCheck", "死锁");
            data.Db.SeedError("spWMS_CheckTaskStoreIsExist", "超时");
            // The check modules' search and store-existence options return a table whose ErrorMsg
            // column carries the message.
            Assert.Equal("死锁", Op2("AlraTia_ProjectCheck", "GetPickDetailNoBillNo", "C01", "S1", "", "", "", "", "1").Tables[0].Rows[0]["ErrorMsg"]);
            ds = data.Module("AlraTia_ProjectCheck").ExecEspecialOperate2(data.Conn, "CN", "PostCheckTaskStoreIsExist", new[] { "C01", "S1" }, TestData.Set(TestData.Table("StorerID", "ST1")));
            Assert.Equal("超时", ds.Tables[0].Rows[0]["ErrorMsg"]);
        }

        [Fact]
        public void PlanModules_UnknownOptionTypesDoNothing()
        {
            string[] args = { "C01" };
            DataSet ds = TestData.Set(TestData.Table("BillNo", "B1"));
            foreach (string module in new[] { "AlraTia_ProjectFirst", "AlraTia_ProjectSecond", "AlraTia_ProjectThird", "AlraTia_ProjectAdjust", "AlraTia_ProjectCheck", "AlraTia_ProjectCheck2" })
            {
                // Every plan module answers an unknown option with an empty string or null.
                Assert.Equal(string.Empty, data.Module(module).ExecEspecialOperate(data.Conn, "CN", "NoSuchOption", args));
                Assert.Null(Op2(module, "NoSuchOption", args));
            }
            // With an input DataSet the results differ: null from ProjectFirst, and an empty
            // DataSet from ProjectThird and from Adjust's DataSet-only overload; no command is
            // sent in any of these calls.
            Assert.Null(data.Module("AlraTia_ProjectFirst").ExecEspecialOperate2(data.Conn, "CN", "NoSuchOption", args, ds));
            Assert.Empty(data.Module("AlraTia_ProjectThird").ExecEspecialOperate2(data.Conn, "CN", "NoSuchOption", args, ds).Tables);
            Assert.Empty(data.Module("AlraTia_ProjectAdjust").ExecEspecialOperate2(data.Conn, "CN", "NoSuchOption", ds).Tables);
            Assert.Empty(data.Texts());
        }
    }
}
