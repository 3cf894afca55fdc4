/*
 * Tests for the AlraTia_TaskList module, driving its ExecEspecialOperate (string result) and
 * ExecEspecialOperate2 (DataSet result) entry points with an option-type name and a string
 * argument array. Every call goes through a TestData fake database, and the tests then read back
 * the recorded command texts, parameter dictionaries and COMMIT or ROLLBACK markers. These checks
 * show which values are quoted into the SQL text and which are sent as parameters, which stored
 * procedure each option runs, and whether a failure comes back as returned text or as a thrown
 * exception.
 */
using System;
using System.Data;
using System.Linq;
using LgcPUB;
using Xunit;

namespace AlraTia.Tests
{
    /// <summary>
    /// 作业 4.1：任务列表 AlraTia_TaskList
    /// </summary>
    public class TaskListTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so each test starts with its
        /// own TestData and an empty record of sent commands.
        /// </summary>
        private readonly TestData data = new TestData();

        private Lgc_Bill_Base Module()
        {
            return data.Module("AlraTia_TaskList");
        }

        [Fact]
        public void StartTask_FinishTask_UpdateThePersonsTaskWithQuotedValues()
        {
            // StartTask takes company, bill number, person, sequence, source bill and task type;
            // the bill number W'1 carries a quote to check that literals are escaped by doubling
            // it.
            Assert.Equal("0", Module().ExecEspecialOperate(data.Conn, "CN", "StartTask", new[] { "C01", "W'1", "P1", "2", "S1", "5" }));
            Assert.Equal("0", Module().ExecEspecialOperate(data.Conn, "CN", "FinishTask", new[] { "C01", "W'1", "P1", "2" }));

            string start = data.Texts()[0];
            // The start statement only moves a person's task from status 0 to 1 and clears
            // EndDate, so a task already past status 0 is left untouched.
            Assert.StartsWith("Update Wms_PickTaskPerson Set BegDate = Getdate(), TaskStatus = 1, EndDate = Null Where CompanyID = 'C01' And BillNo = 'W''1' And PersonnelID = 'P1' And Sequence = '2' And TaskStatus = 0", start);
            Assert.Contains("Select @TaskType = '5'", start);
            Assert.Contains("And SourceBillNo = 'S1' And Direction = 1", start);
            // FinishTask sets status 2 and the end time with no status guard, and it is expected
            // as the second recorded text.
            Assert.Equal("Update Wms_PickTaskPerson Set EndDate = Getdate(), TaskStatus = 2 Where CompanyID = 'C01' And BillNo = 'W''1' And PersonnelID = 'P1' And Sequence = '2'", data.Texts()[1]);
        }

        [Fact]
        public void UpdatePerTaskStatus_PassesValuesAndTaskTypesAsParametersThenTheCondition()
        {
            // Company, bill and person become named parameters, the quoted task-type list becomes
            // one parameter per item, and the fifth argument is appended verbatim as the tail of
            // the Where clause.
            Assert.Equal("0", Module().ExecEspecialOperate(data.Conn, "CN", "UpdatePerTaskStatus", new[] { "C01", "W'1", "P1", "'11','12'", "And B.Sequence = 2" }));

            Assert.Equal("Update B Set B.SyncStatus = 1\r\nFrom Wms_PickTaskMaster As A\r\nInner Join Wms_PickTaskPerson As B On A.CompanyID = B.CompanyID And A.BillNo = B.BillNo \r\n"
                + "Where A.CompanyID = @CompanyID And A.BillNo = @BillNo And B.PersonnelID = @PersonnelID And B.TaskType In (@TaskType0,@TaskType1) And B.Sequence = 2", data.Texts().Single());
            // Parameter values are the raw inputs: W'1 keeps its single quote, and '11','12'
            // yields 11 and 12 with the quotes stripped.
            Assert.Equal(new object[] { "C01", "W'1", "P1", "11", "12" }, data.Db.Sent[0].Parameters.Values);
        }

        [Fact]
        public void SyncBillWmsStatus_RunsTheProcedureAndCommits_OrRollsBackWithTheError()
        {
            // The bill list reaches the procedure unchanged, quotes included, and success is
            // reported as the string 0 followed by a COMMIT.
            Assert.Equal("0", Module().ExecEspecialOperate(data.Conn, "CN", "SyncBillWmsStatus", new[] { "C01", "EN", "'B1','B2'" }));
            Assert.Equal(new object[] { "C01", "EN", "'B1','B2'" }, data.Params("spWms_Inv_SyncBillWmsStatus").Values);
            Assert.Equal(new[] { "spWms_Inv_SyncBillWmsStatus", "COMMIT" }, data.Texts());

            // Once the procedure is seeded to fail, the error text comes back as the return value
            // rather than as an exception, and the transaction is rolled back.
            data.Db.SeedError("spWms_Inv_SyncBillWmsStatus", "死锁");
            Assert.Equal("死锁", Module().ExecEspecialOperate(data.Conn, "CN", "SyncBillWmsStatus", new[] { "C01", "EN", "" }));
            Assert.Equal("ROLLBACK", data.Texts().Last());
        }

        [Fact]
        public void QueryOptionTypes_CallTheirProcedureWithTheParametersInPlace()
        {
            // A single six-value argument array serves every option; the expected values show
            // which positions each procedure reads.
            string[] args = { "C01", "A1", "A2", "A3", "A4", "A5" };
            var cases = new[]
            {
                new { Option = "GetTaskListTable", Proc = "spWms_Inv_GetTaskListInfo", Values = new object[] { "C01", "A1", "A2", "A3" } },
                new { Option = "GetTaskDeatailInfo", Proc = "spWms_Inv_GetTaskDeatailInfo", Values = new object[] { "C01", "A1", "A2", "A3", "A4" } },
                new { Option = "GetMgPersTaskListTable", Proc = "spWms_Inv_GetMGPersTaskInfo", Values = new object[] { "C01", "A1" } },
                new { Option = "GetTaskMonitorInfo", Proc = "spWms_Inv_GetTaskMonitorInfo", Values = new object[] { "C01", "A1", "A2", "A4", "A3", "A5" } },
                new { Option = "GetTaskReceiptInfo", Proc = "spWMS_Check_GetRecCheckDetail", Values = new object[] { "C01", "A1" } },
            };
            foreach (var c in cases)
            {
                // Rows are named after the option, so a result coming from the wrong procedure
                // would fail the comparison below.
                data.Db.Seed(c.Proc, TestData.Table("BillNo", c.Option + "1", c.Option + "2"));

                DataSet result = Module().ExecEspecialOperate2(data.Conn, "CN", c.Option, args);

                Assert.Equal(new object[] { c.Option + "1", c.Option + "2" }, result.Tables[0].Rows.Cast<DataRow>().Select(r => r[0]));
                Assert.Equal(c.Values, data.Params(c.Proc).Values);
            }
            // GetTaskMonitorInfo reads args[4] before args[3]; its fifth parameter, @VendCustID,
            // receives args[3], which is A3.
            Assert.Equal("@VendCustID", data.Params("spWms_Inv_GetTaskMonitorInfo").Keys.ElementAt(4));
        }

        [Fact]
        public void CreatPURReceiptToMPSCheck_ReturnsTheNewBillNoAndCommits()
        {
            data.Db.Seed("spWMS_InBillToMPSCheck", TestData.Table("NewBillNo", "QC001"));

            Assert.Equal("QC001", Module().ExecEspecialOperate(data.Conn, "CN", "CreatPURReceiptToMPSCheck", new[] { "C01", "R1", "S1", "U1" }));

            Assert.Equal(new object[] { "C01", "R1", "S1", "U1" }, data.Params("spWMS_InBillToMPSCheck").Values);
            Assert.Equal(new[] { "spWMS_InBillToMPSCheck", "COMMIT" }, data.Texts());
        }

        [Fact]
        public void CreatPURReceiptToMPSCheck_NoNewBillNo_RollsBackAndThrows()
        {
            string[] args = { "C01", "R1", "S1", "U1" };
            data.Db.Seed("spWMS_InBillToMPSCheck", TestData.Table("NewBillNo", ""));
            // The two seeds for the same procedure are expected to answer the two calls below in
            // order: first an empty NewBillNo, then a table with no NewBillNo column at all.
            data.Db.Seed("spWMS_InBillToMPSCheck", TestData.Table("ErrorMsg", "到货单未审核"));

            // An empty bill number raises a plain Exception with a fixed failure text; the missing
            // column raises an exception of any type whose message names the column.
            Exception empty = Assert.Throws<Exception>(() => Module().ExecEspecialOperate(data.Conn, "CN", "CreatPURReceiptToMPSCheck", args));
            Exception noColumn = Assert.ThrowsAny<Exception>(() => Module().ExecEspecialOperate(data.Conn, "CN", "CreatPURReceiptToMPSCheck", args));

            Assert.Equal("采购到货单流转大货检验单失败", empty.Message);
            Assert.Contains("NewBillNo", noColumn.Message);
            // Leaving out the two procedure calls, the only recorded texts are two ROLLBACKs, one
            // per failed call.
            Assert.Equal(new[] { "ROLLBACK", "ROLLBACK" }, data.Texts().Where(t => t != "spWMS_InBillToMPSCheck"));
        }

        [Fact]
        public void UnknownOptionType_GivesEmptyStringOrNull()
        {
            // An unknown option returns an empty string from the string overload and null from the
            // DataSet overload, and no command is sent.
            Assert.Equal("", Module().ExecEspecialOperate(data.Conn, "CN", "NoSuch", new[] { "C01" }));
            Assert.Null(Module().ExecEspecialOperate2(data.Conn, "CN", "NoSuch", new[] { "C01" }));
            Assert.Empty(data.Texts());
        }
    }
}
