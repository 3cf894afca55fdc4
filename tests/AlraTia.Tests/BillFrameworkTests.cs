using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Xunit;

namespace AlraTia.Tests
{
    /// <summary>
    /// 作业 0、1：工厂与单据框架（Lgc_Bill_SubBase）
    /// </summary>
    public class BillFrameworkTests
    {
        private readonly TestData data = new TestData();

        [Fact]
        public void Factory_GivesModuleByClassName_AndPlainBillModuleForUnknownName()
        {
            // A known class name gives that class, and ZenvivelOMS_DataSync is checked only by its
            // type name; an unknown name falls back to a plain Lgc_Bill_SubBase rather than null
            // or an exception.
            Assert.IsType<AlraTia_ScanPublic>(AlraTiaFactory.Factory("AlraTia_ScanPublic"));
            Assert.Equal("ZenvivelOMS_DataSync", AlraTiaFactory.Factory("ZenvivelOMS_DataSync").GetType().Name);
            Assert.IsType<Lgc_Bill_SubBase>(AlraTiaFactory.Factory("NoSuchModule"));
        }

        /// <summary>
        /// Two bill rows under the table name Wms_TestMaster, keyed by CompanyID and BillNo;
        /// AcceptChanges marks both rows Unchanged, so that edits a test makes afterwards show up
        /// as Modified, Deleted or Added rows, and the key columns are what the expected Where
        /// clauses use.
        /// </summary>
        private static DataTable Master()
        {
            DataTable master = TestData.Table("CompanyID,BillNo,BillTypeID,Qty", "C01", "B001", "WMS_T", "5", "C01", "B002", "WMS_T", "7");
            master.TableName = "Wms_TestMaster";
            master.PrimaryKey = new[] { master.Columns["CompanyID"], master.Columns["BillNo"] };
            master.AcceptChanges();
            return master;
        }

        [Fact]
        public void SaveBill2_RunsInsertUpdateDeleteOfTheChangeSetInOneTransaction()
        {
            DataTable master = Master();
            // One edited, one deleted and one added row give a change set with one row of each
            // state; the added Qty O'Neil checks that a quote is doubled inside the N'' literal.
            master.Rows[0]["Qty"] = "6";
            master.Rows[1].Delete();
            master.Rows.Add("C01", "B003", "WMS_T", "O'Neil");

            // SaveBill2 answers null when the whole change set was saved.
            Assert.Null(data.Module("AlraTia_Oper_RecBoxAdj").SaveBill2(data.Conn, "CN", new DataSet(), TestData.Set(master)));

            // The Update sets every column but filters only by the key columns; the Delete still
            // finds B002's key although that row is deleted; a single COMMIT closes all three
            // statements.
            Assert.Equal(new[]
            {
                "Update Wms_TestMaster Set CompanyID = N'C01', BillNo = N'B001', BillTypeID = N'WMS_T', Qty = N'6' Where CompanyID = N'C01' And BillNo = N'B001'",
                "Delete From Wms_TestMaster Where CompanyID = N'C01' And BillNo = N'B002'",
                "Insert Into Wms_TestMaster (CompanyID, BillNo, BillTypeID, Qty) Values (N'C01', N'B003', N'WMS_T', N'O''Neil')",
                "COMMIT"
            }, data.Texts());
        }

        [Fact]
        public void SaveBill_ReturnSaveSqlOnlyBuildsTheSql_ElseRunsIt()
        {
            DataTable master = Master();
            master.Rows[0].Delete();
            DataSet field = TestData.Set(new DataTable("ReturnSaveSql"));

            Assert.Equal("0", data.Module("AlraTia_PrintExpressSingleQuery").SaveBill(data.Conn, "CN", field, TestData.Set(master)));
            Assert.Empty(data.Texts());

            Assert.Equal("0", data.Module("AlraTia_PrintExpressSingleQuery").SaveBill(data.Conn, "CN", new DataSet(), TestData.Set(master)));
            Assert.Equal(new[] { "Delete From Wms_TestMaster Where CompanyID = N'C01' And BillNo = N'B001'", "COMMIT" }, data.Texts());
        }

        [Fact]
        public void DelBill_DeletesDetailThenMasterByTheMasterKey_AndTheAuditFlow()
        {
            DataTable master = Master();
            // The second table of the info set is the detail table: its rows are deleted by the
            // master key before the master row, and then the audit-flow rows keyed by BillKey1 and
            // BillKey2 are deleted, all under one COMMIT.
            DataSet info = TestData.Set(master, new DataTable("Wms_TestDetail"));

            Assert.Equal("0", data.Module("AlraTia_Oper_RecBoxAdj").DelBill(data.Conn, "CN", info, master.Rows[1]));

            Assert.Equal(new[]
            {
                "Delete From Wms_TestDetail Where CompanyID = N'C01' And BillNo = N'B002'",
                "Delete From Wms_TestMaster Where CompanyID = N'C01' And BillNo = N'B002'",
                "Delete From Sys_AF_AuditFlow Where BillKey1 = N'C01' And BillKey2 = N'B002'",
                "COMMIT"
            }, data.Texts());
        }

        /// <summary>
        /// The quote in AuditUserID shows up doubled in the Checker literal; an empty AuditTime
        /// makes the status update use GetDate() instead of a literal time, as the refusal test
        /// asserts.
        /// </summary>
        private static DataRow AuditRow(string time)
        {
            return TestData.Table("AuditTime,AuditUserID", time, "U'01").Rows[0];
        }

        [Fact]
        public void SetBillStatus2_Audit_SetsCheckerAndCheckDate_RunsTheAuditFlow_AndCommits()
        {
            DataTable master = Master();
            // A RetVal row of 1 from the audit procedure lets the call go on to the second status
            // update and the commit; the next test seeds 0 instead.
            data.Db.Seed("spWMS_AuditBill_WF", TestData.Table("RetVal", "1"));

            // Target status "4" writes Checker and CheckDate along with BillStatus; the strings of
            // the last list are joined with And into the Where clause exactly as given, so their
            // quoting is up to the caller.
            DataSet result = data.Module("AlraTia_Oper_RecBoxAdj").SetBillStatus2(data.Conn, "CN", TestData.Set(master), new DataTable(), master.Rows[0],
                AuditRow("2026-12-01 08:30:00"), false, "1", "4", new List<string> { "CompanyID = 'C01'", "BillNo = 'B001'" });

            Assert.Empty(result.Tables[0].Rows);
            Assert.Equal(new[]
            {
                "Update Wms_TestMaster Set BillStatus = N'4'  , Checker ='U''01', CheckDate =  '2026-12-01 08:30:00'  Where  CompanyID = 'C01' And BillNo = 'B001'",
                "spWMS_AuditBill_WF",
                "Update Wms_TestMaster Set BillStatus = N'4' Where CompanyID = 'C01' And BillNo = 'B001'",
                "COMMIT"
            }, data.Texts());
            Dictionary<string, object> audit = data.Params("spWMS_AuditBill_WF");
            // The audit procedure receives the current row's key, the bill type, a 0, the auditing
            // user and the language, in that parameter order.
            Assert.Equal(new object[] { "C01", "B001", "WMS_T", 0, "U'01", "CN" }, audit.Values.ToArray());
        }

        [Fact]
        public void SetBillStatus_AuditRefusedOrFailing_RollsBack()
        {
            DataTable master = Master();
            // RetVal 0 counts as a refusal: SetBillStatus answers 保存失败！ and SetBillStatus2 puts
            // the same text into the first cell of its first table, each after a ROLLBACK.
            data.Db.Seed("spWMS_AuditBill_WF", TestData.Table("RetVal", "0"));
            Lgc_Bill_SubBase module = (Lgc_Bill_SubBase)data.Module("AlraTia_Oper_RecBoxAdj");
            List<string> where = new List<string> { "BillNo = 'B001'" };

            Assert.Equal("保存失败！", module.SetBillStatus(data.Conn, "CN", TestData.Set(master), new DataTable(), master.Rows[0], AuditRow(""), false, "1", "4", where));
            Assert.Contains("CheckDate =  GetDate()", data.Texts()[0]);
            Assert.Equal("ROLLBACK", data.Texts().Last());
            DataSet refused = module.SetBillStatus2(data.Conn, "CN", TestData.Set(master), new DataTable(), master.Rows[0], AuditRow(""), false, "1", "4", where);
            Assert.Equal("保存失败！", refused.Tables[0].Rows[0][0]);
            Assert.Equal("ROLLBACK", data.Texts().Last());

            // An error seeded under the table name makes the first status Update throw; the
            // database message comes back unchanged as the result of both overloads, after a
            // rollback. The error stays seeded, so both calls fail.
            data.Db.SeedError("Wms_TestMaster", "死锁");
            Assert.Equal("死锁", module.SetBillStatus(data.Conn, "CN", TestData.Set(master), new DataTable(), master.Rows[0], AuditRow(""), false, "1", "2", where));
            Assert.Equal("ROLLBACK", data.Texts().Last());
            DataSet result = module.SetBillStatus2(data.Conn, "CN", TestData.Set(master), new DataTable(), master.Rows[0], AuditRow(""), false, "1", "2", where);
            Assert.Equal("死锁", result.Tables[0].Rows[0][0]);
            Assert.Equal("ROLLBACK", data.Texts().Last());
        }

        [Fact]
        public void CheckBillData_ReturnsTheCheckRows_OrNullWhenThereAreNone()
        {
            DataSet bill = TestData.Set(Master());
            Lgc_Bill_SubBase module = (Lgc_Bill_SubBase)data.Module("AlraTia_Oper_RecBoxAdj");
            // Two queued answers: the first check gets the two message rows, and the second check
            // gets the empty table, which CheckBillData reports as null.
            data.Db.Seed("spWMS_CheckBill_WF", TestData.Table("ErrorMsg", "库存不足", "储位冻结"));
            data.Db.Seed("spWMS_CheckBill_WF", TestData.Table("ErrorMsg"));

            DataSet problems = module.CheckBillData(data.Conn, "CN", new DataSet(), bill);

            Assert.Equal(new object[] { "库存不足", "储位冻结" }, problems.Tables["CheckTable"].Rows.Cast<DataRow>().Select(r => r[0]));
            // Only the first five parameters are compared: the key, the bill type, a 2 and the
            // language.
            Assert.Equal(new object[] { "C01", "B001", "WMS_T", 2, "CN" }, data.Params("spWMS_CheckBill_WF").Values.Take(5));
            Assert.Null(module.CheckBillData(data.Conn, "CN", new DataSet(), bill));
        }

        [Fact]
        public void BackAuditCheck_ReturnsTheProcedureRowsAndItsRetVal()
        {
            // TestData.Out fills the outputs argument of Seed, so @RetVal comes back as an output
            // parameter next to the table of rows.
            data.Db.Seed("spSD_BackAuditCheckBill", TestData.Out("@RetVal", -1), TestData.Table("ErrorMsg", "下游单据已审核"));
            Lgc_Bill_SubBase module = (Lgc_Bill_SubBase)data.Module("AlraTia_Oper_RecBoxAdj");
            // Reflection's Invoke writes by-reference results back into the argument array, which
            // is why args[0] holds the procedure's RetVal after the call.
            object[] args = { 0, data.Conn, "CN", "C01", "WMS_T", "B001" };

            // 宿主在状态回退前调用（受保护的入口点）
            DataTable rows = (DataTable)typeof(Lgc_Bill_SubBase).GetMethod("BackAuditCheck", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(module, args);

            Assert.Equal(-1, args[0]);
            Assert.Equal("下游单据已审核", rows.Rows[0][0]);
            Assert.Equal("B001", data.Params("spSD_BackAuditCheckBill")["@BillNo"]);
        }
    }
}
