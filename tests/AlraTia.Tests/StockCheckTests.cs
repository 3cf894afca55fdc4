/*
 * Drives the stock-check modules through TestData and checks two things for each call: the value
 * handed back (a status string, a message or a DataSet) and the exact commands recorded by
 * data.Db, including SQL text, procedure names, parameter values and COMMIT or ROLLBACK markers.
 * Each test first seeds the answers or errors that a command name should produce. Several tests
 * seed the same name more than once, and their assertions only hold if those answers are used in
 * seeding order. The Op and Op2 helpers fix the connection and the "CN" argument, so a test only
 * names the module, the option type and the inputs. The data field is fresh for each test; loops,
 * the TransReq helper and the refused-path tests build their own TestData when they need a
 * separate record.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LgcPUB;
using Xunit;

namespace AlraTia.Tests
{
    /// <summary>
    /// 作业 3：盘点（AlraTia_MaterialStoreCheck(2)、AlraTia_MaterialStoreCheckConfirm(2)）
    /// </summary>
    public class StockCheckTests
    {
        /// <summary>
        /// xUnit creates a new class instance for every [Fact], so this TestData, its seeded
        /// answers and its recorded commands start empty in each test; one test never sees another
        /// test's Texts().
        /// </summary>
        private readonly TestData data = new TestData();

        /// <summary>
        /// The module is looked up by name on each call. Every module obtained in one test uses the
        /// same data.Conn, so all of them append to the same command record.
        /// </summary>
        private Lgc_Bill_Base Confirm() { return data.Module("AlraTia_MaterialStoreCheckConfirm"); }

        /// <summary>
        /// This is the second confirm module. Its option types take a quoted, comma-separated bill
        /// or wave list where the first module takes a single number, as the Confirm2 tests below
        /// show.
        /// </summary>
        private Lgc_Bill_Base Confirm2() { return data.Module("AlraTia_MaterialStoreCheckConfirm2"); }

        /// <summary>
        /// Takes the first table only and boxes each cell, so the result compares directly with an
        /// object[] of expected values. A null DataSet, or one without tables, makes this throw, so
        /// it is only used where the call should return a table.
        /// </summary>
        private static object[] Column(DataSet ds, string column)
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[column]).ToArray();
        }

        /// <summary>
        /// Each Op overload passes data.Conn and "CN" ahead of the option type; "CN" reappears as
        /// the last parameter of several procedures in the assertions below. The returned string is
        /// the option's whole answer, e.g. "0", "1", "-1", a material list or an error message.
        /// </summary>
        private string Op(Lgc_Bill_Base m, string option, params string[] args) { return m.ExecEspecialOperate(data.Conn, "CN", option, args); }

        /// <summary>
        /// Used by option types that read all their input from the DataSet's tables.
        /// </summary>
        private string Op(Lgc_Bill_Base m, string option, DataSet set) { return m.ExecEspecialOperate(data.Conn, "CN", option, set); }

        /// <summary>
        /// Used by option types that take scalar arguments and tables together, such as the Excel
        /// import and the wave-list confirmations.
        /// </summary>
        private string Op(Lgc_Bill_Base m, string option, string[] args, DataSet set) { return m.ExecEspecialOperate(data.Conn, "CN", option, args, set); }

        /// <summary>
        /// Op2 forwards to ExecEspecialOperate2, which returns a DataSet. Depending on the module
        /// and option type, a failure comes back as null, as a table with an ErrorMsg column, or as
        /// an exception, as the query tests show.
        /// </summary>
        private DataSet Op2(Lgc_Bill_Base m, string option, params string[] args) { return m.ExecEspecialOperate2(data.Conn, "CN", option, args); }

        private DataSet Op2(Lgc_Bill_Base m, string option, DataSet set) { return m.ExecEspecialOperate2(data.Conn, "CN", option, set); }

        private DataSet Op2(Lgc_Bill_Base m, string option, string[] args, DataSet set) { return m.ExecEspecialOperate2(data.Conn, "CN", option, args, set); }

        /// <summary>
        /// Returns the parameter dictionaries of every recorded command whose text equals proc, in
        /// the order they were sent. data.Params reports only the last such call, so this is how a
        /// test inspects earlier ones: after two UpdateStock calls for S1 and S2, Params shows S2
        /// while AllParams(...)[0] shows S1.
        /// </summary>
        private List<Dictionary<string, object>> AllParams(string proc)
        {
            return data.Db.Sent.Where(c => c.Text == proc).Select(c => c.Parameters).ToList();
        }

        #region 3.1 SaveBill2
        /// <summary>
        /// Two counted lines of the same wave W'1, for different source bills and counters. The
        /// apostrophes in W'1 and P'2 check that the generated SQL doubles quotes, giving 'W''1'
        /// and 'P''2'.
        /// </summary>
        private static DataSet CountedLines()
        {
            DataTable lines = TestData.Table("CompanyID,BillTypeID,WaveBillNo,SourceBillNo,PersonnelID,Qty",
                "C01", "Inv_Check", "W'1", "S1", "P1", "2", "C01", "Inv_Check", "W'1", "S2", "P'2", "3");
            // The expected inserts go into a table of this same name.
            lines.TableName = "Wms_MaterialCheckLog";
            return TestData.Set(lines);
        }

        /// <summary>
        /// Both check modules are run, each against a fresh TestData so that Texts() holds only
        /// that module's commands. The expected order is one insert per line, one read of the
        /// wave's CheckType, one Wms_PickTaskPerson update per line adding its Qty to the counter's
        /// InQty, then COMMIT. Only AlraTia_MaterialStoreCheck adds the SourceBillNo filter to that
        /// update.
        /// </summary>
        [Fact]
        public void SaveBill2_SavesTheCountedLines_AndAddsEachQtyToTheCountersTask()
        {
            // {0} is the line's Qty, {1} the quote-doubled PersonnelID, and {2} either "And
            // SourceBillNo='..' " with its trailing space or nothing. For the first module's
            // second line this gives InQty=Isnull(InQty,0)+3 … PersonnelID='P''2' And
            // SourceBillNo='S2' And TaskType='11'. The double space before Where is part of the
            // expected text.
            string person = "Update Wms_PickTaskPerson Set InQty=Isnull(InQty,0)+{0},BegDate=Isnull(BegDate,Getdate()),TaskStatus='1'  Where CompanyID='C01' And BillNo='W''1' And PersonnelID='{1}' {2}And TaskType='11'";
            foreach (string module in new[] { "AlraTia_MaterialStoreCheck", "AlraTia_MaterialStoreCheck2" })
            {
                TestData data = new TestData();
                // Gives the CheckType select a row to read; the next test leaves this out to force
                // the failure path.
                data.Db.Seed("Wms_PickTaskMaster", TestData.Table("CheckType", "1"));
                bool first = module == "AlraTia_MaterialStoreCheck";

                // A null result is the success answer here. The first DataSet argument is empty
                // and the counted lines travel in the second.
                Assert.Null(data.Module(module).SaveBill2(data.Conn, "CN", new DataSet(), CountedLines()));

                Assert.Equal(new[]
                {
                    "Insert Into Wms_MaterialCheckLog (CompanyID, BillTypeID, WaveBillNo, SourceBillNo, PersonnelID, Qty) Values (N'C01', N'Inv_Check', N'W''1', N'S1', N'P1', N'2')",
                    "Insert Into Wms_MaterialCheckLog (CompanyID, BillTypeID, WaveBillNo, SourceBillNo, PersonnelID, Qty) Values (N'C01', N'Inv_Check', N'W''1', N'S2', N'P''2', N'3')",
                    "Select CheckType From Wms_PickTaskMaster Where CompanyID='C01' And BillNo='W''1'",
                    string.Format(person, 2, "P1", first ? "And SourceBillNo='S1' " : ""),
                    string.Format(person, 3, "P''2", first ? "And SourceBillNo='S2' " : ""),
                    "COMMIT"
                }, data.Texts());
            }
        }

        /// <summary>
        /// Nothing is seeded for Wms_PickTaskMaster, so reading row 0 of the CheckType result fails
        /// with the standard DataRowCollection message. SaveBill2 rolls back and returns that
        /// message in the first cell of its result instead of throwing.
        /// </summary>
        [Fact]
        public void SaveBill2_WaveWithoutTaskMaster_RollsBackAndReturnsTheMessage()
        {
            foreach (string module in new[] { "AlraTia_MaterialStoreCheck", "AlraTia_MaterialStoreCheck2" })
            {
                TestData data = new TestData();
                DataSet result = data.Module(module).SaveBill2(data.Conn, "CN", new DataSet(), CountedLines());

                Assert.Equal("There is no row at position 0.", result.Tables[0].Rows[0][0]);
                Assert.Equal("ROLLBACK", data.Texts().Last());
            }
        }
        #endregion

        #region 3.2 AlraTia_MaterialStoreCheckConfirm
        /// <summary>
        /// Each query procedure is seeded with one result and then one error, so the first call to
        /// each returns rows and the second hits the error. The arguments reach the procedure in
        /// the order given, with "CN" appended only for spWMS_GetPickTaskCheckData.
        /// </summary>
        [Fact]
        public void Confirm_QueryOptionTypes_ReturnTheProcedureRows_OrNullOnError()
        {
            data.Db.Seed("spWMS_GetPickTaskCheckData", TestData.Table("BillNo", "W1", "W2"));
            data.Db.Seed("spWMS_GetCheckExportDetail", TestData.Table("BillNo", "B1", "B2"));
            data.Db.SeedError("spWMS_GetPickTaskCheckData", "死锁");
            data.Db.SeedError("spWMS_GetCheckExportDetail", "死锁");

            DataSet task = Op2(Confirm(), "WMS_GetPickTaskCheckData", "C01", "W", "2026-01-01", "2026-01-31", "S01", "1");
            DataSet export = Op2(Confirm(), "GetCheckExportDetail", "C01", "B1");

            Assert.Equal(new object[] { "W1", "W2" }, Column(task, "BillNo"));
            Assert.Equal(new object[] { "C01", "W", "2026-01-01", "2026-01-31", "S01", "1", "CN" }, data.Params("spWMS_GetPickTaskCheckData").Values);
            Assert.Equal(new object[] { "B1", "B2" }, Column(export, "BillNo"));
            Assert.Equal(new object[] { "C01", "B1" }, data.Params("spWMS_GetCheckExportDetail").Values);

            // These repeat calls hit the seeded errors. This module answers null rather than
            // throwing, unlike the second confirm module, whose GetCheckBillDetail lets the
            // exception out.
            Assert.Null(Op2(Confirm(), "WMS_GetPickTaskCheckData", "C01", "W", "", "", "S01", "1"));
            Assert.Null(Op2(Confirm(), "GetCheckExportDetail", "C01", "B1"));
        }

        /// <summary>
        /// The first table gives the wave and source bill, whose keys go to
        /// spWMS_PickTaskCheckDataConfirm; the second holds the counted lines. Each line becomes
        /// one insert into the #Wms_MaterialCheckLog temp table before the procedure runs. The temp
        /// table is dropped before COMMIT, and the answer is "1".
        /// </summary>
        [Fact]
        public void Confirm_PickTaskCheckConfirm1_LoadsTheLines_AndRunsTheConfirm()
        {
            DataTable bill = TestData.Table("CompanyID,BillNo,SourceBillNo,SourceBillTypeID", "C01", "W1", "S1", "Inv_Check");
            DataTable lines = TestData.Table("CompanyID,BillNo,SourceBillNo,SourceBillTypeID,MaterialID,MaterialCode,MaterialShortName,SizeID,Qty",
                "C01", "W1", "S1", "Inv_Check", "M1", "MC1", "T'恤", "S", "2", "C01", "W1", "S1", "Inv_Check", "M2", "MC2", "裤", "M", "3");

            Assert.Equal("1", Op(Confirm(), "WMS_PickTaskCheckConfirm1", TestData.Set(bill, lines)));

            // String columns are quoted, with apostrophes doubled, so a short name containing ' is
            // written with ''. Qty goes in unquoted, as in ,'S',2). The table's BillNo is written
            // into the WaveBillNo column.
            string insert = "Insert Into #Wms_MaterialCheckLog(CompanyID,WaveBillNo,SourceBillNo,SourceBillTypeID,MaterialID,MaterialCode,MaterialShortName,SizeID,Qty) Values";
            List<string> texts = data.Texts();
            Assert.StartsWith("Create Table #Wms_MaterialCheckLog(", texts[0]);
            Assert.Equal(insert + "('C01','W1','S1','Inv_Check','M1','MC1','T''恤','S',2)", texts[1]);
            Assert.Equal(insert + "('C01','W1','S1','Inv_Check','M2','MC2','裤','M',3)", texts[2]);
            // Skip(3) passes over the create and the two inserts. The trailing space after the
            // drop statement belongs to the expected text.
            Assert.Equal(new[] { "spWMS_PickTaskCheckDataConfirm", "Drop Table #Wms_MaterialCheckLog ", "COMMIT" }, texts.Skip(3));
            Assert.Equal(new object[] { "C01", "W1", "S1", "Inv_Check", "CN" }, data.Params("spWMS_PickTaskCheckDataConfirm").Values);
        }

        /// <summary>
        /// One spWMS_PickTaskCheckDataUpdateStock call is sent per row, then a single COMMIT after
        /// all of them, and the answer is "0".
        /// </summary>
        [Fact]
        public void Confirm_PickTaskCheckConfirm2_UpdatesTheStockOfEachRow_AndCommits()
        {
            DataTable rows = TestData.Table("CompanyID,BillNo,SourceBillNo,SourceBillTypeID,Operator", "C01", "W1", "S1", "Inv_Check", "U1", "C01", "W1", "S2", "Inv_Check", "U1");

            Assert.Equal("0", Op(Confirm(), "WMS_PickTaskCheckConfirm2", TestData.Set(rows)));

            Assert.Equal(new[] { "spWMS_PickTaskCheckDataUpdateStock", "spWMS_PickTaskCheckDataUpdateStock", "COMMIT" }, data.Texts());
            // Params shows the last of the two calls, so it carries S2; the S1 call is checked
            // through AllParams.
            Assert.Equal(new object[] { "C01", "W1", "S2", "Inv_Check", "U1", "CN" }, data.Params("spWMS_PickTaskCheckDataUpdateStock").Values);
            Assert.Equal("S1", AllParams("spWMS_PickTaskCheckDataUpdateStock")[0]["@SourceBillNo"]);
        }

        /// <summary>
        /// Every command these option types reach is seeded to fail with the same message, and each
        /// of the seven calls returns that text. Only four ROLLBACK markers and no COMMIT are
        /// recorded for the seven failures, so the assertion fixes how many of these option types
        /// send a rollback on error.
        /// </summary>
        [Fact]
        public void Confirm_OnDatabaseError_RollsBackAndReturnsTheMessage()
        {
            foreach (string name in new[] { "spWMS_PickTaskCheckDataConfirm", "spWMS_PickTaskCheckDataUpdateStock", "Wms_PickTaskCheckDetail", "Wms_PickTaskPerson", "Wms_Bas_Storer", "SD_Inv_CheckMaster" })
            {
                data.Db.SeedError(name, "死锁");
            }
            DataTable bill = TestData.Table("CompanyID,BillNo,SourceBillNo,SourceBillTypeID,Operator", "C01", "W1", "S1", "Inv_Check", "U1");
            // The three DataSet-driven option types share this set. Its second table has a
            // CompanyID column but no rows.
            DataSet set = TestData.Set(bill, TestData.Table("CompanyID"));

            Assert.Equal("死锁", Op(Confirm(), "WMS_PickTaskCheckConfirm1", set));
            Assert.Equal("死锁", Op(Confirm(), "WMS_PickTaskCheckConfirm2", set));
            Assert.Equal("死锁", Op(Confirm(), "WMS_PickTaskCheckLocalState", set));
            // The arguments here are the flag, company and wave. ClearCheckDetail takes an already
            // quoted storer list, and ChecktPickTaskCheckStockUpdate takes a bill and its type.
            Assert.Equal("死锁", Op(Confirm(), "WMS_LoopPickTaskCheckLocalState", "1", "C01", "W1"));
            Assert.Equal("死锁", Op(Confirm(), "ClearCheckDetail", "C01", "W1", "'A01'"));
            Assert.Equal("死锁", Op(Confirm(), "WMS_UpdateStorerIsFrozen", "C01", "W1", "S01"));
            Assert.Equal("死锁", Op(Confirm(), "ChecktPickTaskCheckStockUpdate", "C01", "B1", "Inv_Check"));
            Assert.Equal(4, data.Texts().Count(t => t == "ROLLBACK"));
            Assert.DoesNotContain("COMMIT", data.Texts());
        }

        /// <summary>
        /// Two updates are sent for each source bill row. First its Wms_PickTaskCheckDetail rows
        /// get ConfirmStatus=1; then its counting tasks (TaskType '11') in Wms_PickTaskPerson get
        /// an EndDate if they had none, and TaskStatus '2'. A single COMMIT follows, and the answer
        /// is "0".
        /// </summary>
        [Fact]
        public void Confirm_PickTaskCheckLocalState_MarksEachSourceBillConfirmed_AndEndsItsTask()
        {
            DataTable rows = TestData.Table("CompanyID,BillNo,SourceBillNo,SourceBillTypeID", "C01", "W1", "S'1", "Inv_Check", "C01", "W1", "S2", "Inv_Check");

            Assert.Equal("0", Op(Confirm(), "WMS_PickTaskCheckLocalState", TestData.Set(rows)));

            string detail = "Update Wms_PickTaskCheckDetail Set ConfirmStatus=1 Where CompanyID='C01' And BillNo='W1' And SourceBillNo='{0}' And SourceBillTypeID='Inv_Check'";
            string person = "Update Wms_PickTaskPerson Set EndDate=Isnull(EndDate,Getdate()),TaskStatus='2' Where CompanyID='C01' And BillNo='W1' And TaskType='11' And SourceBillNo='{0}' And SourceBillTypeID='Inv_Check'";
            // The comparison is over Distinct() texts, so a statement sent twice would not change
            // the outcome. S'1 appears as S''1 in both updates of the first row.
            Assert.Equal(new[] { string.Format(detail, "S''1"), string.Format(person, "S''1"), string.Format(detail, "S2"), string.Format(person, "S2"), "COMMIT" }, data.Texts().Distinct());
        }

        /// <summary>
        /// The same procedure gets three seeded answers in turn (two materials, no rows, then an
        /// error), giving a quoted list, "1" and "-1" in that order.
        /// </summary>
        [Fact]
        public void Confirm_LoopPickTaskDiff_ListsTheDiffMaterials_Or1WhenNone_OrMinus1OnError()
        {
            DataSet bill = TestData.Set(TestData.Table("CompanyID,StockID,BillNo", "C01", "S01", "W1"));
            data.Db.Seed("spWMS_LoopPickTaskDiff", TestData.Table("MaterialID", "M1", "M'2"));
            data.Db.Seed("spWMS_LoopPickTaskDiff", TestData.Table("MaterialID"));
            data.Db.SeedError("spWMS_LoopPickTaskDiff", "死锁");

            // Each MaterialID is quoted with apostrophes doubled, and the items are joined with "
            // ," (space before the comma), so M1 and M'2 become 'M1' ,'M''2'. The procedure
            // receives CompanyID, StockID and BillNo from the table's single row.
            Assert.Equal("'M1' ,'M''2'", Op(Confirm(), "WMS_LoopPickTaskDiff", bill));
            Assert.Equal(new object[] { "C01", "S01", "W1" }, data.Params("spWMS_LoopPickTaskDiff").Values);
            Assert.Equal("1", Op(Confirm(), "WMS_LoopPickTaskDiff", bill));
            Assert.Equal("-1", Op(Confirm(), "WMS_LoopPickTaskDiff", bill));

            // The call that found materials records neither COMMIT nor ROLLBACK. The empty-result
            // call and the failing call each end with ROLLBACK.
            Assert.Equal(new[] { "spWMS_LoopPickTaskDiff", "spWMS_LoopPickTaskDiff", "ROLLBACK", "spWMS_LoopPickTaskDiff", "ROLLBACK" }, data.Texts());
        }

        /// <summary>
        /// The table has two rows, but only the first row's five columns reach the procedure. The
        /// MatCondition value is passed through as written, quotes included.
        /// </summary>
        [Fact]
        public void Confirm_LoopPickTaskDataConfirm_RunsTheProcedureOnTheFirstRowAndCommits()
        {
            DataSet rows = TestData.Set(TestData.Table("CompanyID,BillNo,StockID,Operator,MatCondition", "C01", "W1", "S01", "U1", "'M1','M2'", "C02", "W2", "S02", "U2", ""));
            data.Db.Seed("spWMS_LoopPickTaskDataConfirm", TestData.Table("NewBillNo", "PT1"));
            data.Db.SeedError("spWMS_LoopPickTaskDataConfirm", "死锁");

            DataSet result = Op2(Confirm(), "WMS_LoopPickTaskDataConfirm", rows);

            Assert.Equal(new object[] { "PT1" }, Column(result, "NewBillNo"));
            Assert.Equal(new object[] { "C01", "W1", "S01", "U1", "'M1','M2'" }, data.Params("spWMS_LoopPickTaskDataConfirm").Values);
            Assert.Equal(new[] { "spWMS_LoopPickTaskDataConfirm", "COMMIT" }, data.Texts());

            // The seeded error comes back as a one-row ErrorMsg table rather than as null, and the
            // work is rolled back.
            Assert.Equal(new object[] { "死锁" }, Column(Op2(Confirm(), "WMS_LoopPickTaskDataConfirm", rows), "ErrorMsg"));
            Assert.Equal("ROLLBACK", data.Texts().Last());
        }

        [Fact]
        public void Confirm_LoopPickTaskCheckDiffResult_CommitsOnRetVal1_RollsBackOnMinus1()
        {
            DataSet bill = TestData.Set(TestData.Table("CompanyID,StockID,DiffStockID,BillNo", "C01", "S01", "D01", "W1"));
            data.Db.Seed("spWMS_LoopPickTaskCheckDiffResult", TestData.Out("@RetVal", 1), TestData.Table("BillNo", "T1", "T2"));
            data.Db.Seed("spWMS_LoopPickTaskCheckDiffResult", TestData.Out("@RetVal", -1), TestData.Table("ErrorMsg", "差异仓不存在"));

            DataSet done = Op2(Confirm(), "WMS_LoopPickTaskCheckDiffResult", bill);
            DataSet refused = Op2(Confirm(), "WMS_LoopPickTaskCheckDiffResult", bill);

            Assert.Equal(new object[] { "T1", "T2" }, Column(done, "BillNo"));
            Assert.Equal(new object[] { "差异仓不存在" }, Column(refused, "ErrorMsg"));
            // The recorded @RetVal is the value sent, -1, appended after the four table columns,
            // not the seeded output.
            Assert.Equal(new object[] { "C01", "S01", "D01", "W1", -1 }, data.Params("spWMS_LoopPickTaskCheckDiffResult").Values);
            Assert.Equal(new[] { "spWMS_LoopPickTaskCheckDiffResult", "COMMIT", "spWMS_LoopPickTaskCheckDiffResult", "ROLLBACK" }, data.Texts());
        }

        /// <summary>
        /// Built by hand to get a typed bool column for the IsNeedSecendCheck read; the other
        /// tables seeded here are filled with strings through TestData.Table.
        /// </summary>
        private static DataTable SecondCheck(bool value)
        {
            DataTable table = new DataTable();
            table.Columns.Add("IsNeedSecendCheck", typeof(bool));
            table.Rows.Add(value);
            return table;
        }

        /// <summary>
        /// The seven SD_Inv_CheckMaster answers are used one per query, in order. BillState answers
        /// "0" when a row is found and "1" when none is. StockIsAudit answers "0" for no row and
        /// "1" for a row. StockUpdate answers "1" when IsNeedSecendCheck is true; otherwise it
        /// answers "3" if SD_Inv_TransMaster has a matching bill with BillStatus&lt;4, and "0" if
        /// not.
        /// </summary>
        [Fact]
        public void Confirm_CheckQueries_AnswerByTheRowsFound()
        {
            // B'1 checks that a single bill number is quote-doubled into the query text.
            string[] args = { "C01", "B'1", "Inv_Check" };
            foreach (DataTable answer in new[] { TestData.Table("X", "1"), TestData.Table("X"), TestData.Table("X"), TestData.Table("X", "1"), SecondCheck(true), SecondCheck(false), SecondCheck(false) })
            {
                data.Db.Seed("SD_Inv_CheckMaster", answer);
            }
            data.Db.Seed("SD_Inv_TransMaster", TestData.Table("X", "1"));
            data.Db.Seed("SD_Inv_TransMaster", TestData.Table("X"));

            Assert.Equal("0", Op(Confirm(), "ChecktPickTaskCheckBillState", args));
            Assert.Equal("1", Op(Confirm(), "ChecktPickTaskCheckBillState", "C01", "B'1", "Inv_ScanCheck"));
            // The bill argument "B1','B2" is split at ',' into two values. They are sent as the
            // parameters @BillNo0 and @BillNo1 instead of being spliced into the text.
            Assert.Equal("0", Op(Confirm(), "CheckPickTaskCheckStockIsAudit", "C01", "B1','B2", "Inv_Check"));
            Assert.Equal("1", Op(Confirm(), "CheckPickTaskCheckStockIsAudit", "C01", "B1','B2", "Inv_Check"));
            Assert.Equal("1", Op(Confirm(), "ChecktPickTaskCheckStockUpdate", args));
            Assert.Equal("3", Op(Confirm(), "ChecktPickTaskCheckStockUpdate", args));
            Assert.Equal("0", Op(Confirm(), "ChecktPickTaskCheckStockUpdate", args));

            // The shared prefix of the existence queries. Its spacing, including the leading
            // space, is part of the exact text compared.
            string head = " Select Top 1 1   From SD_Inv_CheckMaster  Where CompanyID = 'C01' and BillNo ";
            List<string> texts = data.Texts();
            // Inv_Check tests FirstAuditBillStatus In (0,3). The Inv_ScanCheck call instead needs
            // FirstAuditBillStatus = 4 and CallbackAuditBillStatus In (0,3).
            Assert.Equal(head + "= 'B''1'  and BillStatus = 4 And FirstAuditBillStatus In (0,3)", texts[0]);
            Assert.Equal(head + "= 'B''1'  and BillStatus = 4 And FirstAuditBillStatus = 4 And CallbackAuditBillStatus In (0,3)", texts[1]);
            Assert.Equal(head + "IN (@BillNo0,@BillNo1)  and BillStatus = 4 And FirstAuditBillStatus <> 4 ", texts[2]);
            Assert.Equal(new object[] { "B1", "B2" }, data.Db.Sent[2].Parameters.Values);
            // The first StockUpdate call sends only the IsNeedSecendCheck read at texts[4],
            // because the answer is true. texts[5] and texts[6] are the second call's read and its
            // SD_Inv_TransMaster query.
            Assert.Equal(" Select IsNeedSecendCheck   From SD_Inv_CheckMaster  Where CompanyID = 'C01' and BillNo = 'B''1'", texts[4]);
            Assert.Equal(" Select Top 1 1   From SD_Inv_TransMaster  Where CompanyID = 'C01' And BillTypeID In ('Inv_Pyrk','Inv_Pkck') and SourceBillNo = 'B''1' And SourcebtID = 'Inv_Check' And BillStatus<4", texts[6]);
        }

        /// <summary>
        /// For Inv_ScanCheck both modules answer StockIsAudit with "0" without sending any command,
        /// whether the bill argument is bare or quoted.
        /// </summary>
        [Fact]
        public void Confirm_Confirm2_StockIsAudit_ForTheScanWithoutAuditType_Answers0WithoutAnEmptyCommand()
        {
            Assert.Equal("0", Op(Confirm(), "CheckPickTaskCheckStockIsAudit", "C01", "B1", "Inv_ScanCheck"));
            Assert.Equal("0", Op(Confirm2(), "CheckPickTaskCheckStockIsAudit", "C01", "'B1'", "Inv_ScanCheck"));
            Assert.Empty(data.Texts());
        }

        [Fact]
        public void Confirm_LoopPickTaskCheckProject_And_CheckSDBillNoStatusIs4_FollowTheRetVal()
        {
            data.Db.Seed("spWMS_CheckProjectIsExistsStyle", TestData.Out("@RetVal", 1));
            data.Db.Seed("spWMS_CheckProjectIsExistsStyle", TestData.Out("@RetVal", -1));
            data.Db.Seed("spWMS_CheckSDBillNoStatusIs4", TestData.Out("@RetVal", 1));
            data.Db.Seed("spWMS_CheckSDBillNoStatusIs4", TestData.Out("@RetVal", -1), TestData.Table("ErrorMsg", "调拨单未生效"));
            data.Db.Seed("spWMS_CheckSDBillNoStatusIs4", TestData.Out("@RetVal", -1));
            string[] project = { "C01", "'M1','M2'" };
            string[] bill = { "C01", "B1" };

            Assert.Equal("1", Op(Confirm(), "WMS_LoopPickTaskCheckProject", project));
            Assert.Equal("-1", Op(Confirm(), "WMS_LoopPickTaskCheckProject", project));
            // The recorded @RetVal is again the -1 that was sent, after the company and the quoted
            // material list.
            Assert.Equal(new object[] { "C01", "'M1','M2'", -1 }, data.Params("spWMS_CheckProjectIsExistsStyle").Values);
            Assert.Equal("1", Op(Confirm(), "CheckSDBillNoStatusIs4", bill));
            Assert.Equal("调拨单未生效", Op(Confirm(), "CheckSDBillNoStatusIs4", bill));
            Assert.Equal("检查是否生效失败", Op(Confirm(), "CheckSDBillNoStatusIs4", bill));
            Assert.Equal(new object[] { "C01", "B1", -1 }, data.Params("spWMS_CheckSDBillNoStatusIs4").Values);

            // Across the five calls only one COMMIT and one ROLLBACK are recorded, in that order.
            Assert.Equal(new[] { "COMMIT", "ROLLBACK" }, data.Texts().Where(t => t == "COMMIT" || t == "ROLLBACK"));
        }

        [Fact]
        public void Confirm_ClearCheckDetail_And_UpdateStorerIsFrozen_BuildTheirSql()
        {
            Assert.Equal("1", Op(Confirm(), "ClearCheckDetail", "C01", "W'1", "'A01','A02'"));
            Assert.Equal("1", Op(Confirm(), "WMS_UpdateStorerIsFrozen", "C01", "W'1", "S01"));

            Assert.Contains("FROM dbo.Wms_MaterialCheckLog A WHERE A.CompanyID = 'C01' AND A.WaveBillNo = 'W''1' AND A.StorerID IN(@StorerID0,@StorerID1)", data.Texts()[0]);
            Assert.Contains("DELETE dbo.Wms_MaterialCheckLog WHERE CompanyID = 'C01' AND WaveBillNo = 'W''1' AND StorerID IN(@StorerID0,@StorerID1)", data.Texts()[0]);
            Assert.Equal(new object[] { "A01", "A02" }, data.Db.Sent[0].Parameters.Values);
            Assert.Contains("WHERE A.CompanyID = 'C01' AND A.StockID = 'S01' AND B.BillNo = 'W''1'", data.Texts()[1]);
        }

        /// <summary>
        /// Flag "1" writes ConfirmStatus=2 and flag "0" writes ConfirmStatus=1. Either way, the
        /// wave's counting tasks are ended in the same command, that command gets its own COMMIT,
        /// and the answer is "0".
        /// </summary>
        [Fact]
        public void Confirm_LoopPickTaskCheckLocalState_SetsConfirmStatusByTheFlag_AndEndsTheTasks()
        {
            Assert.Equal("0", Op(Confirm(), "WMS_LoopPickTaskCheckLocalState", "1", "C01", "W'1"));
            Assert.Equal("0", Op(Confirm(), "WMS_LoopPickTaskCheckLocalState", "0", "C01", "W2"));

            // The embedded \n breaks are part of the expected text. {0} takes the wave already
            // quoted, e.g. 'W''1'.
            string person = "\n Update Wms_PickTaskPerson Set EndDate=Isnull(EndDate,Getdate()),TaskStatus='2' Where CompanyID = 'C01'\nAND BillNo = {0} And TaskType='11' ";
            Assert.Equal(new[]
            {
                " UPDATE Wms_PickTaskCheckDetail SET ConfirmStatus=2 Where CompanyID ='C01' AND BillNo = 'W''1' " + string.Format(person, "'W''1'"), "COMMIT",
                " UPDATE Wms_PickTaskCheckDetail SET ConfirmStatus=1 Where CompanyID ='C01' AND BillNo = 'W2' " + string.Format(person, "'W2'"), "COMMIT"
            }, data.Texts());
        }

        /// <summary>
        /// The company's apostrophe is doubled, and the query also matches the CompanyID value
        /// '00000000'. On the seeded error the module does not throw: it writes a Wms_Log row
        /// tagged with the option name and the error message, then answers "0".
        /// </summary>
        [Fact]
        public void Confirm_GetCheckDiffStockID_ReturnsTheDiffStock_OrLogsTheErrorAnd0()
        {
            data.Db.Seed("SD_EDI_Stock", TestData.Table("DiffStockID", "D01"));
            data.Db.SeedError("SD_EDI_Stock", "死锁");

            Assert.Equal("D01", Op(Confirm(), "GetCheckDiffStockID", "C'01", "S01"));
            Assert.Equal("SELECT DiffStockID FROM dbo.SD_EDI_Stock WHERE CompanyID IN( 'C''01','00000000') AND OSStockID = 'S01' AND AllowUsed = 1", data.Texts()[0]);
            Assert.Equal("0", Op(Confirm(), "GetCheckDiffStockID", "C'01", "S01"));
            Assert.Contains("INSERT INTO Wms_Log(CompanyID, StockID, LogFlag, ErrorCode, ErrorMsg, ModifyDTM) VALUES ('C''01', 'S01', 'GetCheckDiffStockID', 'ex', '死锁', getdate())", data.Texts().Last());
        }

        [Fact]
        public void Confirm_InsertExcel_LoadsTheRowsIntoTheTempTable_CommitsOnRetVal1_RollsBackOnMinus1()
        {
            DataSet rows = TestData.Set(TestData.Table("SourceBillNo,StorerCode,BarCode,Qty", "S1", "A01", "BC1", "2", "S1", "A'02", "BC2", "3"));
            string[] args = { "C01", "W1", "P1", "S01", "U1" };
            data.Db.Seed("spWMS_Bas_StoreCheckConfirmImport2", TestData.Out("@RetVal", 1), TestData.Table("Msg", "导入2行"));
            data.Db.Seed("spWMS_Bas_StoreCheckConfirmImport2", TestData.Out("@RetVal", -1), TestData.Table("Msg", "条码不存在"));

            Assert.Equal(new object[] { "导入2行" }, Column(Op2(Confirm(), "WMS_InsertExcel", args, rows), "Msg"));
            // Values are written as N'..' literals. An apostrophe inside a value is replaced by
            // the ’ character rather than doubled, so A'02 arrives as A’02. Each insert text ends
            // with a space.
            Assert.Equal(new[]
            {
                "CREATE TABLE #TmpDetail(SourceBillNo VARCHAR(40),StorerCode VARCHAR(40),BarCode VARCHAR(40),Qty INT)",
                "Insert Into #TmpDetail (SourceBillNo, StorerCode, BarCode, Qty) Values(N'S1', N'A01', N'BC1', N'2') ",
                "Insert Into #TmpDetail (SourceBillNo, StorerCode, BarCode, Qty) Values(N'S1', N'A’02', N'BC2', N'3') ",
                "spWMS_Bas_StoreCheckConfirmImport2", "COMMIT"
            }, data.Texts());
            // Params is read after the call whose seeded output was 1, yet it shows -1, because it
            // records the value sent.
            Assert.Equal(new object[] { "C01", "W1", "P1", "S01", "U1", -1 }, data.Params("spWMS_Bas_StoreCheckConfirmImport2").Values);

            Assert.Equal(new object[] { "条码不存在" }, Column(Op2(Confirm(), "WMS_InsertExcel", args, rows), "Msg"));
            Assert.Equal("ROLLBACK", data.Texts().Last());
        }

        /// <summary>
        /// Seeds the two-step answers the move-request option reads, then runs the option with this
        /// TestData rather than the field, so a test can repeat it against a separate TestData.
        /// "NewBillNo" and WMS_CheckSDExistReqBill each get two answers, used in order; retVal is
        /// the first existence answer and effective the second. The first stock table has two
        /// S01/D01 lines and the second has one S02/D02 line.
        /// </summary>
        private static DataSet TransReq(TestData data, string retVal, string effective)
        {
            data.Db.Seed("NewBillNo", TestData.Table("NewBillNo,NewBillTypeID"));
            data.Db.Seed("NewBillNo", TestData.Table("NewBillNo,NewBillTypeID", "MR1", "Inv_MovReq", "MR2", "Inv_MovReq"));
            data.Db.Seed("WMS_CheckSDExistReqBill", TestData.Table("R", retVal));
            data.Db.Seed("WMS_CheckSDExistReqBill", TestData.Table("R", effective));
            DataTable first = TestData.Table("StockID,DiffStockID,MaterialID,SizeID,Qty", "S01", "D01", "M1", "S", "2", "S01", "D01", "M'2", "M", "-1");
            DataTable second = TestData.Table("StockID,DiffStockID,MaterialID,SizeID,Qty", "S02", "D02", "M3", "L", "4");
            return data.Module("AlraTia_MaterialStoreCheckConfirm").ExecEspecialOperate2(data.Conn, "CN", "WMS_LoopPickTaskCheckTransReq", new[] { "C01", "U1", "W1" }, TestData.Set(first, second));
        }

        /// <summary>
        /// With retVal "1", the module makes one request per stock table: it empties #MatSizeQty,
        /// inserts that table's lines and calls spWMS_LoopPickTaskCheckTransReq. After all tables
        /// it commits once. Each returned bill is then audited through spWMS_AuditBillAuto, and a
        /// second COMMIT ends the audits. The answer holds the last procedure's BillNo row, MR2.
        /// </summary>
        [Fact]
        public void Confirm_LoopPickTaskCheckTransReq_MakesAMoveRequestPerStock_ThenAuditsThem()
        {
            data.Db.Seed("spWMS_LoopPickTaskCheckTransReq", TestData.Out("@RetVal", 1), TestData.Table("BillNo,BillTypeID", "MR1", "Inv_MovReq"));
            data.Db.Seed("spWMS_LoopPickTaskCheckTransReq", TestData.Out("@RetVal", 1), TestData.Table("BillNo,BillTypeID", "MR2", "Inv_MovReq"));
            data.Db.Seed("spWMS_AuditBillAuto", TestData.Out("@RetVal", 1));

            Assert.Equal(new object[] { "MR2" }, Column(TransReq(data, "1", ""), "BillNo"));

            List<string> texts = data.Texts();
            string insert = "Insert Into #MatSizeQty (MaterialID, SizeID, Qty) Values";
            // Any text containing TRUNCATE is mapped to a single marker, so only its position is
            // checked. Skip(3) passes over the commands sent before the per-stock loop, the last
            // of which is the existence check asserted next.
            Assert.Equal(new[] { "TRUNCATE", insert + "(N'M1', N'S', N'2') ", insert + "(N'M’2', N'M', N'-1') ", "spWMS_LoopPickTaskCheckTransReq",
                "TRUNCATE", insert + "(N'M3', N'L', N'4') ", "spWMS_LoopPickTaskCheckTransReq", "COMMIT", "spWMS_AuditBillAuto", "spWMS_AuditBillAuto", "COMMIT" },
                texts.Skip(3).Select(t => t.Contains("TRUNCATE") ? "TRUNCATE" : t));
            Assert.Contains("WHERE CompanyID = 'C01' AND WmsBillNo = 'W1'", texts[2]);
            // The procedure receives the table's StockID and DiffStockID with the operator and
            // wave arguments, shown here for the second table, S02/D02.
            Assert.Equal(new object[] { "C01", "S02", "D02", "U1", "W1", -1 }, data.Params("spWMS_LoopPickTaskCheckTransReq").Values);
            // Both requests are audited in creation order, MR1 then MR2.
            Assert.Equal(new[] { "MR1", "MR2" }, AllParams("spWMS_AuditBillAuto").Select(p => p["@BillNo"]));
            Assert.Equal(new object[] { -1, "C01", "MR2", "Inv_MovReq", "U1", 4, "CN" }, data.Params("spWMS_AuditBillAuto").Values);
        }

        [Fact]
        public void Confirm_LoopPickTaskCheckTransReq_AuditOfTheNewRequestRefused_ReturnsTheAuditMessage()
        {
            data.Db.Seed("spWMS_LoopPickTaskCheckTransReq", TestData.Out("@RetVal", 1), TestData.Table("BillNo,BillTypeID", "MR1", "Inv_MovReq"));
            data.Db.Seed("spWMS_AuditBillAuto", TestData.Out("@RetVal", -1), TestData.Table("ErrorMsg", "调拨申请单已作废"));

            Assert.Equal(new object[] { "调拨申请单已作废" }, Column(TransReq(data, "1", ""), "ErrorMsg"));
            Assert.Equal("ROLLBACK", data.Texts().Last());
        }

        /// <summary>
        /// A refused request returns the procedure's own ErrorMsg rows and rolls the work back, and
        /// no audit is sent.
        /// </summary>
        [Fact]
        public void Confirm_LoopPickTaskCheckTransReq_RequestRefused_RollsBackWithTheProcedureRows()
        {
            data.Db.Seed("spWMS_LoopPickTaskCheckTransReq", TestData.Out("@RetVal", -1), TestData.Table("ErrorMsg", "库存不足"));

            Assert.Equal(new object[] { "库存不足" }, Column(TransReq(data, "1", ""), "ErrorMsg"));
            Assert.Equal("ROLLBACK", data.Texts().Last());
            Assert.DoesNotContain("spWMS_AuditBillAuto", data.Texts());
        }

        /// <summary>
        /// With retVal "-1" and effective "1", the module creates no requests. It reads the wave's
        /// existing requests with a query that checks B.BillStatus = 4, audits each bill, and
        /// answers with the NewBillNo rows. A second TestData runs the same path with a refused
        /// audit.
        /// </summary>
        [Fact]
        public void Confirm_LoopPickTaskCheckTransReq_ExistingRequestNotYetAudited_AuditsItAndReturnsIt()
        {
            data.Db.Seed("spWMS_AuditBillAuto", TestData.Out("@RetVal", 1));
            TestData refused = new TestData();
            refused.Db.Seed("spWMS_AuditBillAuto", TestData.Out("@RetVal", -1), TestData.Table("ErrorMsg", "调拨申请单已作废"));

            Assert.Equal(new object[] { "MR1", "MR2" }, Column(TransReq(data, "-1", "1"), "NewBillNo"));
            Assert.Equal(new object[] { "调拨申请单已作废" }, Column(TransReq(refused, "-1", "1"), "ErrorMsg"));

            Assert.Contains("B.BillStatus = 4", data.Texts()[3]);
            // On success, two audits are followed by two COMMITs. The refused run ends its single
            // audit with two ROLLBACKs.
            Assert.Equal(new[] { "SELECT DISTINCT BillNo NewBillNo, 'Inv_MovReq' NewBillTypeID FROM WMS_CheckSDExistReqBill WHERE CompanyID = 'C01' AND WmsBillNo = 'W1' ",
                "spWMS_AuditBillAuto", "spWMS_AuditBillAuto", "COMMIT", "COMMIT" }, data.Texts().Skip(4));
            Assert.Equal(new[] { "spWMS_AuditBillAuto", "ROLLBACK", "ROLLBACK" }, refused.Texts().Skip(5));
        }

        /// <summary>
        /// With both answers "-1", the module sends one Sys_ParameterDetail command per request
        /// bill, with the company, bill and checker set at its start, and then commits. When that
        /// command's seeded result is "0", it rolls back and answers a fixed message followed by
        /// ":" and that value, here ending in ":0".
        /// </summary>
        [Fact]
        public void Confirm_LoopPickTaskCheckTransReq_AuditedRequest_MakesTheMoveBills_OrRefuses()
        {
            data.Db.Seed("Sys_ParameterDetail", TestData.Table("R", "1"));
            TestData refused = new TestData();
            refused.Db.Seed("Sys_ParameterDetail", TestData.Table("R", "0"));

            Assert.Equal(new object[] { "MR1", "MR2" }, Column(TransReq(data, "-1", "-1"), "NewBillNo"));
            List<string> made = data.Texts().Where(t => t.Contains("Sys_ParameterDetail")).ToList();
            Assert.Equal(2, made.Count);
            Assert.Contains("SELECT @CompanyID   = 'C01',\n       @BillNo     = 'MR2',\n       @Checker   = 'U1'", made[1]);
            Assert.Equal("COMMIT", data.Texts().Last());

            Assert.Equal(new object[] { "产生调拨出入库失败:0" }, Column(TransReq(refused, "-1", "-1"), "ErrorMsg"));
            Assert.Equal("ROLLBACK", refused.Texts().Last());
        }

        /// <summary>
        /// When no request bills are found and the existence answer is -1, the module answers a
        /// fixed ErrorMsg and rolls back. When the existence check itself fails, the error message
        /// is returned instead, again with ROLLBACK. Neither case records a COMMIT.
        /// </summary>
        [Fact]
        public void Confirm_LoopPickTaskCheckTransReq_NoRequestBillsOrError_RollsBack()
        {
            data.Db.Seed("NewBillNo", TestData.Table("NewBillNo,NewBillTypeID"));
            data.Db.Seed("WMS_CheckSDExistReqBill", TestData.Table("R", "-1"));
            DataSet none = Op2(Confirm(), "WMS_LoopPickTaskCheckTransReq", new[] { "C01", "U1", "W1" }, new DataSet());
            Assert.Equal(new object[] { "当前波次已经生成过调拨申请单" }, Column(none, "ErrorMsg"));

            data.Db.SeedError("WMS_CheckSDExistReqBill", "死锁");
            DataSet error = Op2(Confirm(), "WMS_LoopPickTaskCheckTransReq", new[] { "C01", "U1", "W1" }, new DataSet());
            Assert.Equal(new object[] { "死锁" }, Column(error, "ErrorMsg"));
            Assert.Equal(new[] { "ROLLBACK", "ROLLBACK" }, data.Texts().Where(t => t == "ROLLBACK" || t == "COMMIT"));
        }
        #endregion

        #region 3.3 AlraTia_MaterialStoreCheckConfirm2
        /// <summary>
        /// Unlike the first confirm module, a failing query here is not turned into null: the
        /// exception leaves ExecEspecialOperate2 carrying the database message. GetCheckBillDetail
        /// passes the quoted bill list through unchanged.
        /// </summary>
        [Fact]
        public void Confirm2_QueryOptionTypes_ReturnTheProcedureRows_OrThrowOnError()
        {
            data.Db.Seed("spWMS_GetPickTaskCheckData2", TestData.Table("BillNo", "W1", "W2"));
            data.Db.Seed("spWMS_GetCheckBillNoDetail", TestData.Table("StockID", "S01", "S02"));
            data.Db.SeedError("spWMS_GetCheckBillNoDetail", "死锁");

            DataSet task = Op2(Confirm2(), "WMS_GetPickTaskCheckData", "C01", "W", "2026-01-01", "2026-01-31", "S01", "0");
            DataSet detail = Op2(Confirm2(), "GetCheckBillDetail", "C01", "'B1','B2'");

            Assert.Equal(new object[] { "W1", "W2" }, Column(task, "BillNo"));
            Assert.Equal(new object[] { "C01", "W", "2026-01-01", "2026-01-31", "S01", "0", "CN" }, data.Params("spWMS_GetPickTaskCheckData2").Values);
            Assert.Equal(new object[] { "S01", "S02" }, Column(detail, "StockID"));
            Assert.Equal(new object[] { "C01", "'B1','B2'" }, data.Params("spWMS_GetCheckBillNoDetail").Values);
            Assert.Equal("死锁", Assert.ThrowsAny<System.Exception>(() => Op2(Confirm2(), "GetCheckBillDetail", "C01", "B1")).Message);
        }

        /// <summary>
        /// The arguments give the company and the quoted wave list. One command first deletes the
        /// listed waves' rows from both WmsSD_PickTaskStockCheck tables. Then each row of the first
        /// table becomes a source-bill insert and each row of the second a detail insert, ending
        /// with COMMIT and the answer "0".
        /// </summary>
        [Fact]
        public void Confirm2_PickTaskCheckConfirm1_ReplacesTheWavesCheckRows_AndCommits()
        {
            DataTable bills = TestData.Table("CompanyID,BillNo,SourceBillNo", "C01", "W1", "S1", "C01", "W2", "S'2");
            DataTable lines = TestData.Table("CompanyID,BillNo,StorerID,Qty", "C01", "W1", "A01", "2", "C01", "W2", "A02", "3");

            Assert.Equal("0", Op(Confirm2(), "WMS_PickTaskCheckConfirm1", new[] { "C'01", "'W1', N'W2'" }, TestData.Set(bills, lines)));

            string bill = "Insert Into WmsSD_PickTaskStockCheckSourceBillNo (CompanyID, BillNo, SourceBillNo) ";
            string line = "Insert Into WmsSD_PickTaskStockCheckDetail (CompanyID, BillNo, StorerID, Qty) ";

            // The company is quote-doubled (C''01), while the wave list is spliced as given, with
            // the space after its comma dropped. Row values use N'' literals with ’ in place of an
            // apostrophe, so S'2 becomes S’2.
            Assert.Equal(new[]
            {
                "\nDELETE FROM WmsSD_PickTaskStockCheckSourceBillNo WHERE CompanyID = 'C''01' AND BillNo IN ('W1',N'W2')\nDELETE FROM WmsSD_PickTaskStockCheckDetail WHERE CompanyID = 'C''01' AND BillNo IN ('W1',N'W2')\n",
                bill + "Values(N'C01', N'W1', N'S1') ", bill + "Values(N'C01', N'W2', N'S’2') ",
                line + "Values(N'C01', N'W1', N'A01', N'2') ", line + "Values(N'C01', N'W2', N'A02', N'3') ",
                "COMMIT"
            }, data.Texts());
        }

        /// <summary>
        /// The first table lists source bills and the second the counted lines. With lines present,
        /// they are loaded into #Wms_MaterialCheckLog, and spWMS_PickTaskUpdateCheckDataConfirm2
        /// runs once per source bill with its number and type. The temp table is then dropped, the
        /// work committed, and the answer is "0". Without a second table the answer is "1" and no
        /// command is sent, which is why Texts() holds only the first call's commands.
        /// </summary>
        [Fact]
        public void Confirm2_PickTaskUpdateCheckConfirm_RunsPerSourceBill_Or1WithoutLines()
        {
            DataTable bills = TestData.Table("SourceBillNo,SourceBillTypeID", "S1", "Inv_Check", "S2", "Inv_ScanCheck");
            DataTable lines = TestData.Table("CompanyID,WaveBillNo,MaterialID,Qty", "C01", "W1", "M1", "2");

            Assert.Equal("0", Op(Confirm2(), "WMS_PickTaskUpdateCheckConfirm", new[] { "C01", "W1" }, TestData.Set(bills, lines)));
            Assert.Equal("1", Op(Confirm2(), "WMS_PickTaskUpdateCheckConfirm", new[] { "C01", "W1" }, TestData.Set(bills)));

            List<string> texts = data.Texts();
            Assert.StartsWith("Create Table #Wms_MaterialCheckLog(", texts[0]);
            Assert.Equal(new[] { "Insert Into #Wms_MaterialCheckLog (CompanyID, WaveBillNo, MaterialID, Qty) Values(N'C01', N'W1', N'M1', N'2') ",
                "spWMS_PickTaskUpdateCheckDataConfirm2", "spWMS_PickTaskUpdateCheckDataConfirm2", "Drop Table #Wms_MaterialCheckLog ", "COMMIT" }, texts.Skip(1));
            Assert.Equal(new object[] { "C01", "W1", "S2", "Inv_ScanCheck", "CN" }, data.Params("spWMS_PickTaskUpdateCheckDataConfirm2").Values);
        }

        /// <summary>
        /// One spWMS_PickTaskCheckDataUpdateStock2 call is sent per row, carrying company, wave,
        /// operator and "CN". A single COMMIT follows, and the answer is "0".
        /// </summary>
        [Fact]
        public void Confirm2_PickTaskCheckConfirm2_UpdatesTheStockOfEachRow_AndCommits()
        {
            DataTable rows = TestData.Table("CompanyID,BillNo,Operator", "C01", "W1", "U1", "C01", "W2", "U1");

            Assert.Equal("0", Op(Confirm2(), "WMS_PickTaskCheckConfirm2", TestData.Set(rows)));

            Assert.Equal(new[] { "spWMS_PickTaskCheckDataUpdateStock2", "spWMS_PickTaskCheckDataUpdateStock2", "COMMIT" }, data.Texts());
            Assert.Equal(new[] { "W1", "W2" }, AllParams("spWMS_PickTaskCheckDataUpdateStock2").Select(p => p["@BillNo"]));
            Assert.Equal(new object[] { "C01", "W2", "U1", "CN" }, data.Params("spWMS_PickTaskCheckDataUpdateStock2").Values);
        }

        /// <summary>
        /// Here the bill argument is already a quoted list and is spliced into IN (...) as is.
        /// BillState finds a row and answers "0"; StockIsAudit finds one and answers "1".
        /// StockUpdate reads IsNeedSecendCheck false, finds an open SD_Inv_TransMaster bill and
        /// answers "3". The last call has nothing seeded and answers "0"; with Inv_ScanCheck and a
        /// single bill, it compares BillNo with = and doubles the apostrophe.
        /// </summary>
        [Fact]
        public void Confirm2_CheckQueries_SpliceTheQuotedBillList()
        {
            string[] args = { "C01", "'B1','B''2'", "Inv_Check" };
            data.Db.Seed("SD_Inv_CheckMaster", TestData.Table("X", "1"));
            data.Db.Seed("SD_Inv_CheckMaster", TestData.Table("X", "1"));
            data.Db.Seed("SD_Inv_CheckMaster", SecondCheck(false));
            data.Db.Seed("SD_Inv_TransMaster", TestData.Table("X", "1"));

            Assert.Equal("0", Op(Confirm2(), "ChecktPickTaskCheckBillState", args));
            Assert.Equal("1", Op(Confirm2(), "CheckPickTaskCheckStockIsAudit", args));
            Assert.Equal("3", Op(Confirm2(), "ChecktPickTaskCheckStockUpdate", args));
            Assert.Equal("0", Op(Confirm2(), "ChecktPickTaskCheckBillState", "C01", "B'1", "Inv_ScanCheck"));

            List<string> texts = data.Texts();
            Assert.Contains("Where CompanyID = 'C01' and BillNo IN ('B1','B''2')  and BillStatus = 4 And FirstAuditBillStatus In (0,3)", texts[0]);
            Assert.Contains("Where CompanyID = 'C01' and BillNo IN ('B1','B''2')  and BillStatus = 4 And FirstAuditBillStatus <> 4 ", texts[1]);
            Assert.Equal(" Select IsNeedSecendCheck   From SD_Inv_CheckMaster  Where CompanyID = 'C01' and BillNo IN( 'B1','B''2')", texts[2]);
            Assert.Contains("SourceBillNo IN ('B1','B''2') And SourcebtID = 'Inv_Check' And BillStatus<4", texts[3]);
            Assert.Contains("Where CompanyID = 'C01' and BillNo = 'B''1'  and BillStatus = 4 And FirstAuditBillStatus = 4 And CallbackAuditBillStatus In (0,3)", texts[4]);
        }

        /// <summary>
        /// Both option types take the company and a quoted wave list. Each updates the waves' task
        /// master and counting tasks in one command with its own COMMIT and answers "0". The plain
        /// option sets ProjectStatus 1 and the loop option sets ProjectStatus 2.
        /// </summary>
        [Fact]
        public void Confirm2_LocalStates_SetTheWavesProjectStatus()
        {
            string[] args = { "C01", "'W1','W2'" };
            Assert.Equal("0", Op(Confirm2(), "WMS_PickTaskCheckLocalState", args));
            Assert.Equal("0", Op(Confirm2(), "WMS_LoopPickTaskCheckLocalState", args));

            string sql = " Update Wms_PickTaskMaster Set ProjectStatus = {0} Where CompanyID = 'C01' And BillNo IN('W1','W2') "
                + " Update Wms_PickTaskPerson Set EndDate=Isnull(EndDate,Getdate()),TaskStatus='2' Where CompanyID='C01' And BillNo IN ('W1','W2') And TaskType='11'";
            Assert.Equal(new[] { string.Format(sql, 1), "COMMIT", string.Format(sql, 2), "COMMIT" }, data.Texts());
        }

        /// <summary>
        /// Gives the same answers as the first module's diff check, but through
        /// spWMS_LoopPickTaskDiff2: quoted materials joined with " ,", "1" for no rows, and "-1" on
        /// error. Both the empty call and the failing call roll back.
        /// </summary>
        [Fact]
        public void Confirm2_LoopPickTaskDiff_ListsTheDiffMaterials_Or1WhenNone()
        {
            data.Db.Seed("spWMS_LoopPickTaskDiff2", TestData.Table("MaterialID", "M1", "M2"));
            data.Db.Seed("spWMS_LoopPickTaskDiff2", TestData.Table("MaterialID"));
            data.Db.SeedError("spWMS_LoopPickTaskDiff2", "死锁");
            string[] args = { "C01", "S01", "W1" };

            Assert.Equal("'M1' ,'M2'", Op(Confirm2(), "WMS_LoopPickTaskDiff", args));
            Assert.Equal(new object[] { "C01", "S01", "W1" }, data.Params("spWMS_LoopPickTaskDiff2").Values);
            Assert.Equal("1", Op(Confirm2(), "WMS_LoopPickTaskDiff", args));
            Assert.Equal("-1", Op(Confirm2(), "WMS_LoopPickTaskDiff", args));
            Assert.Equal(2, data.Texts().Count(t => t == "ROLLBACK"));
        }

        /// <summary>
        /// On success the answer is the NewBillNo string itself, and the work is committed. A blank
        /// NewBillNo, a result with no rows and a seeded error each roll back. They answer, in
        /// turn, one fixed retry message, a different fixed retry message, and the error text.
        /// </summary>
        [Fact]
        public void Confirm2_LoopPickTaskDataConfirm_CommitsAndReturnsTheNewTaskBill_ElseRollsBack()
        {
            string[] args = { "C01", "W1", "U1", "'M1'", "S01" };
            data.Db.Seed("spWMS_LoopPickTaskDataConfirm", TestData.Table("NewBillNo", "PT1"));
            data.Db.Seed("spWMS_LoopPickTaskDataConfirm", TestData.Table("NewBillNo", ""));
            data.Db.Seed("spWMS_LoopPickTaskDataConfirm", TestData.Table("NewBillNo"));
            data.Db.SeedError("spWMS_LoopPickTaskDataConfirm", "死锁");

            Assert.Equal("PT1", Op(Confirm2(), "WMS_LoopPickTaskDataConfirm", args));
            Assert.Equal(new object[] { "C01", "W1", "U1", "'M1'", "S01" }, data.Params("spWMS_LoopPickTaskDataConfirm").Values);
            Assert.Equal("生成任务方案失败,请重复当前操作!", Op(Confirm2(), "WMS_LoopPickTaskDataConfirm", args));
            Assert.Equal("脚本执行失败,请重复当前操作!", Op(Confirm2(), "WMS_LoopPickTaskDataConfirm", args));
            Assert.Equal("死锁", Op(Confirm2(), "WMS_LoopPickTaskDataConfirm", args));
            Assert.Equal(new[] { "COMMIT", "ROLLBACK", "ROLLBACK", "ROLLBACK" }, data.Texts().Where(t => t == "COMMIT" || t == "ROLLBACK"));
        }

        [Fact]
        public void Confirm2_InsertExcel_LoadsTheRows_CommitsOnRetVal1_RollsBackOnMinus1()
        {
            DataSet rows = TestData.Set(TestData.Table("StorerCode,BarCode,Qty", "A01", "BC1", "2", "A02", "BC2", "3"));
            string[] args = { "C01", "W1", "P1", "S01" };
            data.Db.Seed("spWMS_Bas_StoreCheckConfirmImport", TestData.Out("@RetVal", 1), TestData.Table("Msg", "导入2行"));
            data.Db.Seed("spWMS_Bas_StoreCheckConfirmImport", TestData.Out("@RetVal", -1), TestData.Table("Msg", "储位不存在"));

            Assert.Equal(new object[] { "导入2行" }, Column(Op2(Confirm2(), "WMS_InsertExcel", args, rows), "Msg"));
            Assert.Equal(new[] { "CREATE TABLE #TmpDetail(StorerCode VARCHAR(40),BarCode VARCHAR(40),Qty INT)",
                "Insert Into #TmpDetail (StorerCode, BarCode, Qty) Values(N'A01', N'BC1', N'2') ",
                "Insert Into #TmpDetail (StorerCode, BarCode, Qty) Values(N'A02', N'BC2', N'3') ", "spWMS_Bas_StoreCheckConfirmImport", "COMMIT" }, data.Texts());
            Assert.Equal(new object[] { "C01", "W1", "P1", "S01", -1 }, data.Params("spWMS_Bas_StoreCheckConfirmImport").Values);
            Assert.Equal(new object[] { "储位不存在" }, Column(Op2(Confirm2(), "WMS_InsertExcel", args, rows), "Msg"));
            Assert.Equal("ROLLBACK", data.Texts().Last());
        }

        /// <summary>
        /// A wave list without quotes is refused with the text "billNoList". The other three option
        /// types hit the seeded errors and return the message. Four ROLLBACK markers are recorded
        /// in total, and no COMMIT.
        /// </summary>
        [Fact]
        public void Confirm2_OnDatabaseErrorOrAnUnquotedBillList_RollsBackAndReturnsTheMessage()
        {
            foreach (string name in new[] { "spWMS_PickTaskUpdateCheckDataConfirm2", "spWMS_PickTaskCheckDataUpdateStock2", "Wms_PickTaskMaster" })
            {
                data.Db.SeedError(name, "死锁");
            }
            DataSet set = TestData.Set(TestData.Table("CompanyID,BillNo,Operator,SourceBillNo,SourceBillTypeID", "C01", "W1", "U1", "S1", "Inv_Check"), TestData.Table("CompanyID"));

            Assert.Equal("billNoList", Op(Confirm2(), "WMS_PickTaskCheckConfirm1", new[] { "C01", "W1" }, set));
            Assert.Equal("死锁", Op(Confirm2(), "WMS_PickTaskUpdateCheckConfirm", new[] { "C01", "W1" }, set));
            Assert.Equal("死锁", Op(Confirm2(), "WMS_PickTaskCheckConfirm2", set));
            Assert.Equal("死锁", Op(Confirm2(), "WMS_LoopPickTaskCheckLocalState", "C01", "'W1'"));
            Assert.Equal(4, data.Texts().Count(t => t == "ROLLBACK"));
            Assert.DoesNotContain("COMMIT", data.Texts());
        }

        /// <summary>
        /// Neither module knows this option type: Op answers "0" and Op2 returns a DataSet without
        /// tables, for every argument shape tried, and no command is recorded. The first module's
        /// DataSet-only Op2 and the second module's args-plus-set Op are checked outside the loop.
        /// </summary>
        [Fact]
        public void Confirm_Confirm2_UnknownOptionType_Gives0OrAnEmptyDataSet()
        {
            DataSet set = TestData.Set(TestData.Table("CompanyID", "C01"));
            foreach (Lgc_Bill_Base module in new[] { Confirm(), Confirm2() })
            {
                Assert.Equal("0", Op(module, "NoSuch", "C01"));
                Assert.Equal("0", Op(module, "NoSuch", set));
                Assert.Empty(Op2(module, "NoSuch", "C01").Tables);
                Assert.Empty(Op2(module, "NoSuch", new[] { "C01" }, set).Tables);
            }
            Assert.Empty(Op2(Confirm(), "NoSuch", set).Tables);
            Assert.Equal("0", Op(Confirm2(), "NoSuch", new[] { "C01" }, set));
            Assert.Empty(data.Texts());
        }
        #endregion
    }
}
