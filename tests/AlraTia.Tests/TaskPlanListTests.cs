/*
 * Tests for the AlraTia_TaskProjectList and AlraTia_PersonTaskGroup modules. Both are driven
 * through ExecEspecialOperate, ExecEspecialOperate2, GetBill and DelBill against a TestData fake
 * database. Seeded result tables stand in for what the guarded statements and procedures return,
 * and the tests compare the recorded SQL texts, parameters and COMMIT or ROLLBACK markers.
 * Together they cover three things: the status guards that refuse edits to started tasks, the
 * temp-table and bulk-insert paths fed from a DataSet, and how each module reports refusals, empty
 * answers and database errors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace AlraTia.Tests
{
    /// <summary>
    /// 作业 4.5、4.6：任务方案列表（AlraTia_TaskProjectList）、人员任务组（AlraTia_PersonTaskGroup）
    /// </summary>
    public class TaskPlanListTests
    {
        /// <summary>
        /// A fresh TestData per test instance, so the Texts() checks only see commands from the
        /// current test.
        /// </summary>
        private readonly TestData data = new TestData();

        /// <summary>
        /// Runs the string overload of AlraTia_TaskProjectList with company-first arguments passed
        /// straight through.
        /// </summary>
        private string Op(string optionType, params string[] args)
        {
            return data.Module("AlraTia_TaskProjectList").ExecEspecialOperate(data.Conn, "CN", optionType, args);
        }

        /// <summary>
        /// Builds a two-person table whose second PersonnelID contains a quote, then runs
        /// UpdateTaskPerson with five arguments: company, stock, bill and two further values.
        /// </summary>
        private string UpdateTaskPerson()
        {
            DataTable persons = TestData.Table("Sequence,PersonnelID,SourceBillNo,SourceBillTypeID", "1", "P1", "O1", "Sal_Ship", "2", "P'2", "O2", "Sal_Ship");
            return data.Module("AlraTia_TaskProjectList").ExecEspecialOperate(data.Conn, "CN", "UpdateTaskPerson", new[] { "C01", "S1", "B1", "1", "2" }, TestData.Set(persons));
        }

        /// <summary>
        /// Last recorded text with whitespace collapsed, so multi-line SQL can be compared with
        /// one-line strings.
        /// </summary>
        private string Last()
        {
            return TaskPlanTests.Flat(data.Texts().Last());
        }

        [Fact]
        public void TaskProjectList_PersonRecheckerAndPlanDeletion()
        {
            data.Db.Seed("Wms_PickTaskPerson", TestData.Table("Deleted", "1"));
            Assert.Equal("0", Op("PersonDelete", "C'01", "B1", "2"));
            // The delete happens only inside If Exists for a task still at status 0, and the
            // company C'01 appears escaped as 'C''01'.
            Assert.Equal("If Exists(Select Top 1 1 From Wms_PickTaskPerson Where CompanyID = 'C''01' And BillNo = 'B1' And Sequence = '2' And TaskStatus = 0) Begin Delete Wms_PickTaskPerson Where CompanyID = 'C''01' And BillNo = 'B1' And Sequence = '2' End", Last());
            Assert.Equal("0", Op("UpdateRechecker", "C01", "B1", "2", "P'9"));
            // UpdateRechecker uses the same status-0 guard and writes the new person with its
            // quote doubled, 'P''9'.
            Assert.Equal("If Exists(Select Top 1 1 From Wms_PickTaskPerson Where CompanyID = 'C01' And BillNo = 'B1' And Sequence = '2' And TaskStatus = 0) Begin Update Wms_PickTaskPerson Set PersonnelID = 'P''9' Where CompanyID = 'C01' And BillNo = 'B1' And Sequence = '2' End", Last());

            data.Db.Seed("Wms_PickTaskCheckDetail", TestData.Table("Result", "1"));
            Assert.Equal("0", Op("DeleteProjectTask", "C'01", "B1", "S1"));
            // The script declares variables filled from escaped literals and wraps its work in a
            // transaction; the StartsWith and EndsWith checks only pin down that frame.
            Assert.StartsWith("Declare @CompanyID nvarchar(40), @BillNo Nvarchar(40), @StockID Nvarchar(40) Select @CompanyID = 'C''01', @BillNo = 'B1', @StockID = 'S1' Begin Tran", Last());
            Assert.EndsWith("Select 1 End Else Begin Select 0 END Commit Tran", Last());
        }

        [Fact]
        public void TaskProjectList_RefusesWhenTheTaskOrPlanHasStarted()
        {
            Assert.Equal("任务状态已改变，不能操作！", Op("PersonDelete", "C01", "B1", "2"));
            Assert.Equal("任务状态已改变，不能操作！", Op("UpdateRechecker", "C01", "B1", "2", "P9"));
            data.Db.Seed("Wms_PickTaskCheckDetail", TestData.Table("Result", "0"));
            Assert.Equal("方案已开始执行，不能删除！", Op("DeleteProjectTask", "C01", "B1", "S1"));
        }

        [Fact]
        public void UpdateTaskPerson_FillsThePersonTableAndCommitsWhenTheProcSaysOne()
        {
            // The procedure's Result value is returned as is, so 1 here means success and leads to
            // a COMMIT.
            data.Db.Seed("spWMS_UpdateTaskProjectPerson", TestData.Table("Result", "1"));

            Assert.Equal("1", UpdateTaskPerson());

            // Expected order: create the temp table, one literal N'' insert per row, the
            // procedure, then COMMIT. In the second insert the straight quote of P'2 appears as a
            // typographic apostrophe.
            Assert.Equal(new[]
            {
                "CREATE TABLE #UpdateTaskPerson(Sequence VARCHAR(10),PersonnelID VARCHAR(20), SourceBillNo VARCHAR(40), SourceBillTypeID VARCHAR(20))",
                "Insert Into #UpdateTaskPerson (Sequence, PersonnelID, SourceBillNo, SourceBillTypeID) Values(N'1', N'P1', N'O1', N'Sal_Ship') ",
                "Insert Into #UpdateTaskPerson (Sequence, PersonnelID, SourceBillNo, SourceBillTypeID) Values(N'2', N'P’2', N'O2', N'Sal_Ship') ",
                "spWMS_UpdateTaskProjectPerson",
                "COMMIT"
            }, data.Texts());
            // The five arguments are passed to the procedure as parameters in their original
            // order.
            Assert.Equal(new object[] { "C01", "S1", "B1", "1", "2" }, data.Params("spWMS_UpdateTaskProjectPerson").Values);
        }

        [Fact]
        public void UpdateTaskPerson_RollsBackOnRefusalNoAnswerOrError()
        {
            // Three queued outcomes for the same procedure, consumed by the three calls below: a
            // refusal text, a Result table with no rows, and an error.
            data.Db.Seed("spWMS_UpdateTaskProjectPerson", TestData.Table("Result", "人员已开始作业"));
            data.Db.Seed("spWMS_UpdateTaskProjectPerson", TestData.Table("Result"));
            data.Db.SeedError("spWMS_UpdateTaskProjectPerson", "死锁");

            // The refusal text is returned verbatim, an empty answer gives a fixed fallback text,
            // and the error gives its message. All three roll back and none commits.
            Assert.Equal("人员已开始作业", UpdateTaskPerson());
            Assert.Equal("执行出错", UpdateTaskPerson());
            Assert.Equal("死锁", UpdateTaskPerson());
            Assert.Equal(3, data.Texts().Count(t => t == "ROLLBACK"));
            Assert.DoesNotContain("COMMIT", data.Texts());
        }

        [Fact]
        public void TaskProjectList_SowingStorerPersonTaskAndGetBill()
        {
            data.Db.Seed("Wms_PickTaskPickDetail", TestData.Table("ExchangeObject,SourceBillNo,SowingStorerID", "E1", "O1", "SW1", "E2", "O2", "SW2"));
            // GetSowingStorerInfo groups the pick detail by exchange object, source bill and
            // sowing storer, with the company escaped into the text.
            DataSet ds = data.Module("AlraTia_TaskProjectList").ExecEspecialOperate2(data.Conn, "CN", "GetSowingStorerInfo", new[] { "C'01", "B1" });
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            Assert.Equal("Select ExchangeObject, SourceBillNo, SowingStorerID From Wms_PickTaskPickDetail Where CompanyID = 'C''01' And BillNo = 'B1' Group By ExchangeObject, SourceBillNo, SowingStorerID", Last());

            // Unlike the plan modules, this variant binds a single @StockID rather than a
            // @StockIDS list.
            data.Module("AlraTia_TaskProjectList").ExecEspecialOperate2(data.Conn, "CN", "GetPersonTaskInfo", new[] { "C'01", "S1", "2024-05-01", "2024-05-31", "1" });
            Assert.EndsWith("Select @CompanyID = 'C''01', @StockID = 'S1', @StartDate = '2024-05-01', @EndDate = '2024-05-31', @TaskType = '1' Exec spWms_Inv_GetStockPersonTaskInfo @CompanyID, @StockID, @StartDate, @EndDate, @TaskType", Last());

            data.Db.Seed("Wms_PickTaskMaster", TestData.Table("BillNo", "B1", "B2"));
            // GetBill names result tables after the tables in the field DataSet and runs one SQL
            // string per table, in order; only the first table is seeded with rows.
            DataSet field = TestData.Set(new DataTable("Wms_PickTaskMaster"), new DataTable("Wms_PickTaskPerson"));
            string[] sql = { "Select * From Wms_PickTaskMaster Where CompanyID = 'C01'", "Select * From Wms_PickTaskPerson Where CompanyID = 'C01'" };
            ds = data.Module("AlraTia_TaskProjectList").GetBill(data.Conn, "CN", field, sql);
            Assert.Equal(new[] { "Wms_PickTaskMaster", "Wms_PickTaskPerson" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            // Skip(2) passes over the two queries run earlier in this test, so only GetBill's
            // statements are compared.
            Assert.Equal(sql, data.Texts().Skip(2));
        }

        [Fact]
        public void PersonTaskGroup_UploadReplacesTheMonthInOneTransaction_AndQueryRunsItsProc()
        {
            DataTable groups = TestData.Table("CompanyID,StockID,PersonnelID,Yearv,Monthv,TaskGroup", "C01", "S1", "P1", "2024", "5", "G1", "C01", "S2", "P2", "2024", "5", "G2");
            Func<string[], string> upload = args => data.Module("AlraTia_PersonTaskGroup").ExecEspecialOperate(data.Conn, "CN", "WMS_PersonTaskGroup_Upload", args, TestData.Set(groups));

            // The first upload filters deletion by a person list; the second passes an empty
            // person list.
            Assert.Equal("0", upload(new[] { "C01", "U1", "2024", "5", "'S1','S2'", "'P1','P2'" }));
            Assert.Equal("0", upload(new[] { "C01", "U1", "2024", "5", "'S1','S2'", "" }));

            // Take(5) covers the first upload's delete, its two literal inserts and its COMMIT,
            // then the second upload's delete, which has no PersonnelID clause because its list is
            // empty.
            Assert.Equal(new[]
            {
                "delete from Wms_PersonTaskGroup where CompanyID = @CompanyID and StockID in (@StockID0,@StockID1) and Yearv = @Yearv and Monthv = @Monthv and PersonnelID in (@PersonnelID0,@PersonnelID1) ",
                "Insert Into Wms_PersonTaskGroup (CompanyID, StockID, PersonnelID, Yearv, Monthv, TaskGroup) Values(N'C01', N'S1', N'P1', N'2024', N'5', N'G1') ",
                "Insert Into Wms_PersonTaskGroup (CompanyID, StockID, PersonnelID, Yearv, Monthv, TaskGroup) Values(N'C01', N'S2', N'P2', N'2024', N'5', N'G2') ",
                "COMMIT",
                "delete from Wms_PersonTaskGroup where CompanyID = @CompanyID and StockID in (@StockID0,@StockID1) and Yearv = @Yearv and Monthv = @Monthv "
            }, data.Texts().Take(5));
            Assert.Equal("COMMIT", data.Texts().Last());

            // For uploads a database error is thrown rather than returned, keeps the seeded
            // message, and is followed by a ROLLBACK.
            data.Db.SeedError("Wms_PersonTaskGroup", "死锁");
            Assert.Equal("死锁", Assert.ThrowsAny<Exception>(() => upload(new[] { "C01", "U1", "2024", "5", "'S1'", "" })).Message);
            Assert.Equal("ROLLBACK", data.Texts().Last());

            data.Db.Seed("spWMS_PersonTaskGroup", TestData.Table("PersonnelID,Qty", "P1", "10", "P2", "20"));
            // The query's seven arguments become seven named parameters in order; the stock and
            // person lists travel as single comma strings, not split.
            string[] query = { "C01", "U1", "2024", "5", "S1,S2", "P1,P2", "1" };
            DataSet ds = data.Module("AlraTia_PersonTaskGroup").ExecEspecialOperate2(data.Conn, "CN", "wms_persontaskgroup_query", query);
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            Dictionary<string, object> sent = data.Params("spWMS_PersonTaskGroup");
            Assert.Equal(new[] { "@CompanyID", "@UserID", "@Yearv", "@Monthv", "@stockList", "@personnelList", "@taskType" }, sent.Keys);
            Assert.Equal(query, sent.Values);
        }

        [Fact]
        public void PersonTaskGroup_UploadDeletesTheMonthByParameters()
        {
            DataSet groups = TestData.Set(TestData.Table("CompanyID,StockID,PersonnelID,Yearv,Monthv,TaskGroup", "C'01", "S1", "P1", "2024", "5", "G1"));
            // The company value here contains a quote, which the parameterized delete does not
            // need to escape.
            Assert.Equal("0", data.Module("AlraTia_PersonTaskGroup").ExecEspecialOperate(data.Conn, "CN", "WMS_PersonTaskGroup_Upload", new[] { "C'01", "U1", "2024", "5", "'S1','S2'", "'P1'" }, groups));
            Assert.Equal("delete from Wms_PersonTaskGroup where CompanyID = @CompanyID and StockID in (@StockID0,@StockID1) and Yearv = @Yearv and Monthv = @Monthv and PersonnelID in (@PersonnelID0) ", data.Texts()[0]);
            // Values are listed in the order the parameters were added (company, year, month,
            // stocks, persons), which differs from their order in the statement text; C'01 stays
            // raw.
            Assert.Equal(new object[] { "C'01", "2024", "5", "S1", "S2", "P1" }, data.Db.Sent[0].Parameters.Values);
        }

        [Fact]
        public void TaskModules_UnknownOptionTypesDoNothing()
        {
            string[] args = { "C01", "B1", "1" };
            DataSet ds = TestData.Set(TestData.Table("BillNo", "B1"));
            // For unknown options TaskProjectList returns an empty string or null and DelBill
            // returns 0. PersonTaskGroup instead returns 0 and an empty DataSet, and none of these
            // calls sends a command.
            Assert.Equal(string.Empty, Op("NoSuchOption", args));
            Assert.Equal(string.Empty, data.Module("AlraTia_TaskProjectList").ExecEspecialOperate(data.Conn, "CN", "NoSuchOption", args, ds));
            Assert.Null(data.Module("AlraTia_TaskProjectList").ExecEspecialOperate2(data.Conn, "CN", "NoSuchOption", args));
            Assert.Equal("0", data.Module("AlraTia_TaskProjectList").DelBill(data.Conn, "CN", ds, ds.Tables[0].Rows[0]));
            Assert.Equal("0", data.Module("AlraTia_PersonTaskGroup").ExecEspecialOperate(data.Conn, "CN", "NoSuchOption", ds));
            Assert.Equal("0", data.Module("AlraTia_PersonTaskGroup").ExecEspecialOperate(data.Conn, "CN", "NoSuchOption", args, ds));
            Assert.Empty(data.Module("AlraTia_PersonTaskGroup").ExecEspecialOperate2(data.Conn, "CN", "NoSuchOption", args).Tables);
            Assert.Empty(data.Texts());
        }
    }
}
