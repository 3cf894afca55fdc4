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
        private readonly TestData data = new TestData();

        private Lgc_Bill_Base Confirm() { return data.Module("AlraTia_MaterialStoreCheckConfirm"); }

        private Lgc_Bill_Base Confirm2() { return data.Module("AlraTia_MaterialStoreCheckConfirm2"); }

        private static DataTable Named(string name, DataTable table)
        {
            table.TableName = name;
            return table;
        }

        private static object[] Column(DataSet ds, string column)
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[column]).ToArray();
        }

        private List<Dictionary<string, object>> AllParams(string proc)
        {
            return data.Db.Sent.Where(c => c.Text == proc).Select(c => c.Parameters).ToList();
        }

        #region 3.1 SaveBill2
        private static DataSet CountedLines()
        {
            return TestData.Set(Named("Wms_MaterialCheckLog", TestData.Table("CompanyID,BillTypeID,WaveBillNo,SourceBillNo,PersonnelID,Qty",
                "C01", "Inv_Check", "W'1", "S1", "P1", "2", "C01", "Inv_Check", "W'1", "S2", "P'2", "3")));
        }

        [Fact]
        public void SaveBill2_SavesTheCountedLines_AndAddsEachQtyToTheCountersTask()
        {
            string person = "Update Wms_PickTaskPerson Set InQty=Isnull(InQty,0)+{0},BegDate=Isnull(BegDate,Getdate()),TaskStatus='1'  Where CompanyID='C01' And BillNo='W''1' And PersonnelID='{1}' {2}And TaskType='11'";
            foreach (string module in new[] { "AlraTia_MaterialStoreCheck", "AlraTia_MaterialStoreCheck2" })
            {
                TestData data = new TestData();
                data.Db.Seed("Wms_PickTaskMaster", TestData.Table("CheckType", "1"));
                bool first = module == "AlraTia_MaterialStoreCheck";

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

        [Fact]
        public void SaveBill2_NoTaskMasterOrDatabaseError_RollsBackAndReturnsTheMessage()
        {
            foreach (string module in new[] { "AlraTia_MaterialStoreCheck", "AlraTia_MaterialStoreCheck2" })
            {
                TestData data = new TestData();
                DataSet result = data.Module(module).SaveBill2(data.Conn, "CN", new DataSet(), CountedLines());
                Assert.Equal("There is no row at position 0.", result.Tables[0].Rows[0][0]);

                data.Db.SeedError("Wms_PickTaskPerson", "死锁");
                data.Db.Seed("Wms_PickTaskMaster", TestData.Table("CheckType", "1"));
                result = data.Module(module).SaveBill2(data.Conn, "CN", new DataSet(), CountedLines());
                Assert.Equal("死锁", result.Tables[0].Rows[0][0]);
                Assert.Equal(2, data.Texts().Count(t => t == "ROLLBACK"));
                Assert.DoesNotContain("COMMIT", data.Texts());
            }
        }
        #endregion

        #region 3.2 AlraTia_MaterialStoreCheckConfirm
        [Fact]
        public void Confirm_GetPickTaskCheckData_GetCheckExportDetail_ReturnTheProcedureRows_OrNullOnError()
        {
            data.Db.Seed("spWMS_GetPickTaskCheckData", TestData.Table("BillNo", "W1", "W2"));
            data.Db.Seed("spWMS_GetCheckExportDetail", TestData.Table("BillNo", "B1", "B2"));
            data.Db.SeedError("spWMS_GetPickTaskCheckData", "死锁");
            data.Db.SeedError("spWMS_GetCheckExportDetail", "死锁");

            DataSet task = Confirm().ExecEspecialOperate2(data.Conn, "CN", "WMS_GetPickTaskCheckData", new[] { "C01", "W", "2026-01-01", "2026-01-31", "S01", "1" });
            DataSet export = Confirm().ExecEspecialOperate2(data.Conn, "CN", "GetCheckExportDetail", new[] { "C01", "B1" });

            Assert.Equal(new object[] { "W1", "W2" }, Column(task, "BillNo"));
            Assert.Equal(new object[] { "C01", "W", "2026-01-01", "2026-01-31", "S01", "1", "CN" }, data.Params("spWMS_GetPickTaskCheckData").Values);
            Assert.Equal(new object[] { "B1", "B2" }, Column(export, "BillNo"));
            Assert.Equal(new object[] { "C01", "B1" }, data.Params("spWMS_GetCheckExportDetail").Values);

            Assert.Null(Confirm().ExecEspecialOperate2(data.Conn, "CN", "WMS_GetPickTaskCheckData", new[] { "C01", "W", "", "", "S01", "1" }));
            Assert.Null(Confirm().ExecEspecialOperate2(data.Conn, "CN", "GetCheckExportDetail", new[] { "C01", "B1" }));
        }

        [Fact]
        public void Confirm_PickTaskCheckConfirm1_LoadsTheCountedLines_RunsTheConfirmProcedure_AndCommits()
        {
            DataTable bill = TestData.Table("CompanyID,BillNo,SourceBillNo,SourceBillTypeID", "C01", "W1", "S1", "Inv_Check");
            DataTable lines = TestData.Table("CompanyID,BillNo,SourceBillNo,SourceBillTypeID,MaterialID,MaterialCode,MaterialShortName,SizeID,Qty",
                "C01", "W1", "S1", "Inv_Check", "M1", "MC1", "T'恤", "S", "2", "C01", "W1", "S1", "Inv_Check", "M2", "MC2", "裤", "M", "3");

            Assert.Equal("1", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_PickTaskCheckConfirm1", TestData.Set(bill, lines)));

            string insert = "Insert Into #Wms_MaterialCheckLog(CompanyID,WaveBillNo,SourceBillNo,SourceBillTypeID,MaterialID,MaterialCode,MaterialShortName,SizeID,Qty) Values";
            List<string> texts = data.Texts();
            Assert.StartsWith("Create Table #Wms_MaterialCheckLog(", texts[0]);
            Assert.Equal(insert + "('C01','W1','S1','Inv_Check','M1','MC1','T''恤','S',2)", texts[1]);
            Assert.Equal(insert + "('C01','W1','S1','Inv_Check','M2','MC2','裤','M',3)", texts[2]);
            Assert.Equal(new[] { "spWMS_PickTaskCheckDataConfirm", "Drop Table #Wms_MaterialCheckLog ", "COMMIT" }, texts.Skip(3));
            Assert.Equal(new object[] { "C01", "W1", "S1", "Inv_Check", "CN" }, data.Params("spWMS_PickTaskCheckDataConfirm").Values);
        }

        [Fact]
        public void Confirm_PickTaskCheckConfirm2_UpdatesTheStockOfEachRow_AndCommits()
        {
            DataTable rows = TestData.Table("CompanyID,BillNo,SourceBillNo,SourceBillTypeID,Operator", "C01", "W1", "S1", "Inv_Check", "U1", "C01", "W1", "S2", "Inv_Check", "U1");

            Assert.Equal("0", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_PickTaskCheckConfirm2", TestData.Set(rows)));

            Assert.Equal(new[] { "spWMS_PickTaskCheckDataUpdateStock", "spWMS_PickTaskCheckDataUpdateStock", "COMMIT" }, data.Texts());
            Assert.Equal(new object[] { "C01", "W1", "S2", "Inv_Check", "U1", "CN" }, data.Params("spWMS_PickTaskCheckDataUpdateStock").Values);
            Assert.Equal("S1", AllParams("spWMS_PickTaskCheckDataUpdateStock")[0]["@SourceBillNo"]);
        }

        [Fact]
        public void Confirm_DataSetOptionTypes_OnDatabaseError_RollBackAndReturnTheMessage()
        {
            data.Db.SeedError("spWMS_PickTaskCheckDataConfirm", "死锁");
            data.Db.SeedError("spWMS_PickTaskCheckDataUpdateStock", "死锁");
            data.Db.SeedError("Wms_PickTaskCheckDetail", "死锁");
            DataTable bill = TestData.Table("CompanyID,BillNo,SourceBillNo,SourceBillTypeID,Operator", "C01", "W1", "S1", "Inv_Check", "U1");
            DataSet set = TestData.Set(bill, TestData.Table("CompanyID"));

            Assert.Equal("死锁", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_PickTaskCheckConfirm1", set));
            Assert.Equal("死锁", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_PickTaskCheckConfirm2", set));
            Assert.Equal("死锁", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_PickTaskCheckLocalState", set));
            Assert.Equal(3, data.Texts().Count(t => t == "ROLLBACK"));
            Assert.DoesNotContain("COMMIT", data.Texts());
        }

        [Fact]
        public void Confirm_PickTaskCheckLocalState_MarksEachSourceBillConfirmed_AndEndsItsTask()
        {
            DataTable rows = TestData.Table("CompanyID,BillNo,SourceBillNo,SourceBillTypeID", "C01", "W1", "S'1", "Inv_Check", "C01", "W1", "S2", "Inv_Check");

            Assert.Equal("0", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_PickTaskCheckLocalState", TestData.Set(rows)));

            Assert.Equal(new[]
            {
                "Update Wms_PickTaskCheckDetail Set ConfirmStatus=1 Where CompanyID='C01' And BillNo='W1' And SourceBillNo='S''1' And SourceBillTypeID='Inv_Check'",
                "Update Wms_PickTaskPerson Set EndDate=Isnull(EndDate,Getdate()),TaskStatus='2' Where CompanyID='C01' And BillNo='W1' And TaskType='11' And SourceBillNo='S''1' And SourceBillTypeID='Inv_Check'",
                "Update Wms_PickTaskCheckDetail Set ConfirmStatus=1 Where CompanyID='C01' And BillNo='W1' And SourceBillNo='S2' And SourceBillTypeID='Inv_Check'",
                "Update Wms_PickTaskPerson Set EndDate=Isnull(EndDate,Getdate()),TaskStatus='2' Where CompanyID='C01' And BillNo='W1' And TaskType='11' And SourceBillNo='S2' And SourceBillTypeID='Inv_Check'",
                "COMMIT"
            }, data.Texts().Distinct());
            Assert.Equal("COMMIT", data.Texts().Last());
        }

        [Fact]
        public void Confirm_LoopPickTaskDiff_ListsTheDiffMaterials_Or1WhenNone_OrMinus1OnError()
        {
            DataSet bill = TestData.Set(TestData.Table("CompanyID,StockID,BillNo", "C01", "S01", "W1"));
            data.Db.Seed("spWMS_LoopPickTaskDiff", TestData.Table("MaterialID", "M1", "M'2"));
            data.Db.Seed("spWMS_LoopPickTaskDiff", TestData.Table("MaterialID"));
            data.Db.SeedError("spWMS_LoopPickTaskDiff", "死锁");

            Assert.Equal("'M1' ,'M''2'", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_LoopPickTaskDiff", bill));
            Assert.Equal(new object[] { "C01", "S01", "W1" }, data.Params("spWMS_LoopPickTaskDiff").Values);
            Assert.Equal("1", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_LoopPickTaskDiff", bill));
            Assert.Equal("-1", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_LoopPickTaskDiff", bill));

            Assert.Equal(new[] { "spWMS_LoopPickTaskDiff", "spWMS_LoopPickTaskDiff", "ROLLBACK", "spWMS_LoopPickTaskDiff", "ROLLBACK" }, data.Texts());
        }

        [Fact]
        public void Confirm_LoopPickTaskDataConfirm_RunsTheProcedureOnTheFirstRowAndCommits()
        {
            DataSet rows = TestData.Set(TestData.Table("CompanyID,BillNo,StockID,Operator,MatCondition", "C01", "W1", "S01", "U1", "'M1','M2'", "C02", "W2", "S02", "U2", ""));
            data.Db.Seed("spWMS_LoopPickTaskDataConfirm", TestData.Table("NewBillNo", "PT1"));
            data.Db.SeedError("spWMS_LoopPickTaskDataConfirm", "死锁");

            DataSet result = Confirm().ExecEspecialOperate2(data.Conn, "CN", "WMS_LoopPickTaskDataConfirm", rows);

            Assert.Equal(new object[] { "PT1" }, Column(result, "NewBillNo"));
            Assert.Equal(new object[] { "C01", "W1", "S01", "U1", "'M1','M2'" }, data.Params("spWMS_LoopPickTaskDataConfirm").Values);
            Assert.Equal(new[] { "spWMS_LoopPickTaskDataConfirm", "COMMIT" }, data.Texts());

            Assert.Equal(new object[] { "死锁" }, Column(Confirm().ExecEspecialOperate2(data.Conn, "CN", "WMS_LoopPickTaskDataConfirm", rows), "ErrorMsg"));
            Assert.Equal("ROLLBACK", data.Texts().Last());
        }

        [Fact]
        public void Confirm_LoopPickTaskCheckDiffResult_CommitsOnRetVal1_RollsBackOnMinus1()
        {
            DataSet bill = TestData.Set(TestData.Table("CompanyID,StockID,DiffStockID,BillNo", "C01", "S01", "D01", "W1"));
            data.Db.Seed("spWMS_LoopPickTaskCheckDiffResult", TestData.Out("@RetVal", 1), TestData.Table("BillNo", "T1", "T2"));
            data.Db.Seed("spWMS_LoopPickTaskCheckDiffResult", TestData.Out("@RetVal", -1), TestData.Table("ErrorMsg", "差异仓不存在"));

            DataSet done = Confirm().ExecEspecialOperate2(data.Conn, "CN", "WMS_LoopPickTaskCheckDiffResult", bill);
            DataSet refused = Confirm().ExecEspecialOperate2(data.Conn, "CN", "WMS_LoopPickTaskCheckDiffResult", bill);

            Assert.Equal(new object[] { "T1", "T2" }, Column(done, "BillNo"));
            Assert.Equal(new object[] { "差异仓不存在" }, Column(refused, "ErrorMsg"));
            Assert.Equal(new object[] { "C01", "S01", "D01", "W1", -1 }, data.Params("spWMS_LoopPickTaskCheckDiffResult").Values);
            Assert.Equal(new[] { "spWMS_LoopPickTaskCheckDiffResult", "COMMIT", "spWMS_LoopPickTaskCheckDiffResult", "ROLLBACK" }, data.Texts());
        }

        [Fact]
        public void Confirm_ChecktPickTaskCheckBillState_0WhenTheCheckBillIsReady_Else1()
        {
            data.Db.Seed("SD_Inv_CheckMaster", TestData.Table("X", "1"));
            data.Db.Seed("SD_Inv_CheckMaster", TestData.Table("X"));

            Assert.Equal("0", Confirm().ExecEspecialOperate(data.Conn, "CN", "ChecktPickTaskCheckBillState", new[] { "C01", "B'1", "Inv_Check" }));
            Assert.Equal("1", Confirm().ExecEspecialOperate(data.Conn, "CN", "ChecktPickTaskCheckBillState", new[] { "C01", "B'1", "Inv_ScanCheck" }));

            string head = " Select Top 1 1   From SD_Inv_CheckMaster  Where CompanyID = 'C01' and BillNo = 'B''1'  and BillStatus = 4 And FirstAuditBillStatus ";
            Assert.Equal(new[] { head + "In (0,3)", head + "= 4 And CallbackAuditBillStatus In (0,3)" }, data.Texts());
        }

        [Fact]
        public void Confirm_CheckPickTaskCheckStockIsAudit_SplicesTheBillList_0WhenAllAreAudited()
        {
            data.Db.Seed("SD_Inv_CheckMaster", TestData.Table("X"));
            data.Db.Seed("SD_Inv_CheckMaster", TestData.Table("X", "1"));
            string[] args = { "C01", "B1','B2", "Inv_Check" };

            Assert.Equal("0", Confirm().ExecEspecialOperate(data.Conn, "CN", "CheckPickTaskCheckStockIsAudit", args));
            Assert.Equal("1", Confirm().ExecEspecialOperate(data.Conn, "CN", "CheckPickTaskCheckStockIsAudit", args));

            Assert.Equal(" Select Top 1 1   From SD_Inv_CheckMaster  Where CompanyID = 'C01' and BillNo IN ('B1','B2')  and BillStatus = 4 And FirstAuditBillStatus <> 4 ", data.Texts()[0]);
        }

        private static DataTable SecondCheck(bool value)
        {
            DataTable table = new DataTable();
            table.Columns.Add("IsNeedSecendCheck", typeof(bool));
            table.Rows.Add(value);
            return table;
        }

        [Fact]
        public void Confirm_ChecktPickTaskCheckStockUpdate_1ForASecondCheck_3ForAnOpenDiffBill_Else0()
        {
            string[] args = { "C01", "B1", "Inv_Check" };
            data.Db.Seed("SD_Inv_CheckMaster", SecondCheck(true));
            data.Db.Seed("SD_Inv_CheckMaster", SecondCheck(false));
            data.Db.Seed("SD_Inv_TransMaster", TestData.Table("X", "1"));
            data.Db.Seed("SD_Inv_TransMaster", TestData.Table("X"));
            data.Db.SeedError("SD_Inv_TransMaster", "死锁");

            Assert.Equal("1", Confirm().ExecEspecialOperate(data.Conn, "CN", "ChecktPickTaskCheckStockUpdate", args));
            Assert.Equal("3", Confirm().ExecEspecialOperate(data.Conn, "CN", "ChecktPickTaskCheckStockUpdate", args));
            Assert.Equal("0", Confirm().ExecEspecialOperate(data.Conn, "CN", "ChecktPickTaskCheckStockUpdate", args));

            Assert.Equal(" Select IsNeedSecendCheck   From SD_Inv_CheckMaster  Where CompanyID = 'C01' and BillNo = 'B1'", data.Texts()[0]);
            Assert.Equal(" Select Top 1 1   From SD_Inv_TransMaster  Where CompanyID = 'C01' And BillTypeID In ('Inv_Pyrk','Inv_Pkck') and SourceBillNo = 'B1' And SourcebtID = 'Inv_Check' And BillStatus<4", data.Texts()[2]);
            Assert.Equal("死锁", Confirm().ExecEspecialOperate(data.Conn, "CN", "ChecktPickTaskCheckStockUpdate", args));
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

            Assert.Equal("1", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_LoopPickTaskCheckProject", project));
            Assert.Equal("-1", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_LoopPickTaskCheckProject", project));
            Assert.Equal(new object[] { "C01", "'M1','M2'", -1 }, data.Params("spWMS_CheckProjectIsExistsStyle").Values);
            Assert.Equal("1", Confirm().ExecEspecialOperate(data.Conn, "CN", "CheckSDBillNoStatusIs4", bill));
            Assert.Equal("调拨单未生效", Confirm().ExecEspecialOperate(data.Conn, "CN", "CheckSDBillNoStatusIs4", bill));
            Assert.Equal("检查是否生效失败", Confirm().ExecEspecialOperate(data.Conn, "CN", "CheckSDBillNoStatusIs4", bill));
            Assert.Equal(new object[] { "C01", "B1", -1 }, data.Params("spWMS_CheckSDBillNoStatusIs4").Values);

            Assert.Equal(new[] { "COMMIT", "ROLLBACK" }, data.Texts().Where(t => t == "COMMIT" || t == "ROLLBACK"));
        }

        [Fact]
        public void Confirm_ClearCheckDetail_And_UpdateStorerIsFrozen_BuildTheirSql()
        {
            Assert.Equal("1", Confirm().ExecEspecialOperate(data.Conn, "CN", "ClearCheckDetail", new[] { "C01", "W'1", "'A01','A02'" }));
            Assert.Equal("1", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_UpdateStorerIsFrozen", new[] { "C01", "W'1", "S01" }));

            Assert.Contains("FROM dbo.Wms_MaterialCheckLog A WHERE A.CompanyID = 'C01' AND A.WaveBillNo = 'W''1' AND A.StorerID IN('A01','A02')", data.Texts()[0]);
            Assert.Contains("DELETE dbo.Wms_MaterialCheckLog WHERE CompanyID = 'C01' AND WaveBillNo = 'W''1' AND StorerID IN('A01','A02')", data.Texts()[0]);
            Assert.Contains("WHERE A.CompanyID = 'C01' AND A.StockID = 'S01' AND B.BillNo = 'W''1'", data.Texts()[1]);

            data.Db.SeedError("Wms_MaterialCheckLog", "死锁");
            data.Db.SeedError("Wms_Bas_Storer", "超时");
            Assert.Equal("死锁", Confirm().ExecEspecialOperate(data.Conn, "CN", "ClearCheckDetail", new[] { "C01", "W1", "'A01'" }));
            Assert.Equal("超时", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_UpdateStorerIsFrozen", new[] { "C01", "W1", "S01" }));
        }

        [Fact]
        public void Confirm_LoopPickTaskCheckLocalState_SetsConfirmStatusByTheFlag_AndEndsTheTasks()
        {
            Assert.Equal("0", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_LoopPickTaskCheckLocalState", new[] { "1", "C01", "W'1" }));
            Assert.Equal("0", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_LoopPickTaskCheckLocalState", new[] { "0", "C01", "W2" }));

            string person = "\n Update Wms_PickTaskPerson Set EndDate=Isnull(EndDate,Getdate()),TaskStatus='2' Where CompanyID = 'C01'\nAND BillNo = {0} And TaskType='11' ";
            Assert.Equal(new[]
            {
                " UPDATE Wms_PickTaskCheckDetail SET ConfirmStatus=2 Where CompanyID ='C01' AND BillNo = 'W''1' " + string.Format(person, "'W''1'"), "COMMIT",
                " UPDATE Wms_PickTaskCheckDetail SET ConfirmStatus=1 Where CompanyID ='C01' AND BillNo = 'W2' " + string.Format(person, "'W2'"), "COMMIT"
            }, data.Texts());
            data.Db.SeedError("Wms_PickTaskCheckDetail", "死锁");
            Assert.Equal("死锁", Confirm().ExecEspecialOperate(data.Conn, "CN", "WMS_LoopPickTaskCheckLocalState", new[] { "1", "C01", "W1" }));
            Assert.Equal("ROLLBACK", data.Texts().Last());
        }

        [Fact]
        public void Confirm_GetCheckDiffStockID_ReturnsTheDiffStock_OrLogsTheErrorAnd0()
        {
            data.Db.Seed("SD_EDI_Stock", TestData.Table("DiffStockID", "D01"));
            data.Db.SeedError("SD_EDI_Stock", "死锁");

            Assert.Equal("D01", Confirm().ExecEspecialOperate(data.Conn, "CN", "GetCheckDiffStockID", new[] { "C'01", "S01" }));
            Assert.Equal("SELECT DiffStockID FROM dbo.SD_EDI_Stock WHERE CompanyID IN( 'C''01','00000000') AND OSStockID = 'S01' AND AllowUsed = 1", data.Texts()[0]);
            Assert.Equal("0", Confirm().ExecEspecialOperate(data.Conn, "CN", "GetCheckDiffStockID", new[] { "C'01", "S01" }));
            Assert.Contains("INSERT INTO Wms_Log(CompanyID, StockID, LogFlag, ErrorCode, ErrorMsg, ModifyDTM) VALUES ('C''01', 'S01', 'GetCheckDiffStockID', 'ex', '死锁', getdate())", data.Texts().Last());
        }

        [Fact]
        public void Confirm_InsertExcel_LoadsTheRowsIntoTheTempTable_CommitsOnRetVal1_RollsBackOnMinus1()
        {
            DataSet rows = TestData.Set(TestData.Table("SourceBillNo,StorerCode,BarCode,Qty", "S1", "A01", "BC1", "2", "S1", "A'02", "BC2", "3"));
            string[] args = { "C01", "W1", "P1", "S01", "U1" };
            data.Db.Seed("spWMS_Bas_StoreCheckConfirmImport2", TestData.Out("@RetVal", 1), TestData.Table("Msg", "导入2行"));
            data.Db.Seed("spWMS_Bas_StoreCheckConfirmImport2", TestData.Out("@RetVal", -1), TestData.Table("Msg", "条码不存在"));

            Assert.Equal(new object[] { "导入2行" }, Column(Confirm().ExecEspecialOperate2(data.Conn, "CN", "WMS_InsertExcel", args, rows), "Msg"));
            Assert.Equal(new[]
            {
                "CREATE TABLE #TmpDetail(SourceBillNo VARCHAR(40),StorerCode VARCHAR(40),BarCode VARCHAR(40),Qty INT)",
                "Insert Into #TmpDetail (SourceBillNo, StorerCode, BarCode, Qty) Values(N'S1', N'A01', N'BC1', N'2') ",
                "Insert Into #TmpDetail (SourceBillNo, StorerCode, BarCode, Qty) Values(N'S1', N'A’02', N'BC2', N'3') ",
                "spWMS_Bas_StoreCheckConfirmImport2", "COMMIT"
            }, data.Texts());
            Assert.Equal(new object[] { "C01", "W1", "P1", "S01", "U1", -1 }, data.Params("spWMS_Bas_StoreCheckConfirmImport2").Values);

            Assert.Equal(new object[] { "条码不存在" }, Column(Confirm().ExecEspecialOperate2(data.Conn, "CN", "WMS_InsertExcel", args, rows), "Msg"));
            Assert.Equal("ROLLBACK", data.Texts().Last());
        }

        [Fact]
        public void Confirm_UnknownOptionType_Gives0OrAnEmptyDataSet()
        {
            DataSet set = TestData.Set(TestData.Table("CompanyID", "C01"));
            Assert.Equal("0", Confirm().ExecEspecialOperate(data.Conn, "CN", "NoSuch", new[] { "C01" }));
            Assert.Equal("0", Confirm().ExecEspecialOperate(data.Conn, "CN", "NoSuch", set));
            Assert.Empty(Confirm().ExecEspecialOperate2(data.Conn, "CN", "NoSuch", new[] { "C01" }).Tables);
            Assert.Empty(Confirm().ExecEspecialOperate2(data.Conn, "CN", "NoSuch", set).Tables);
            Assert.Empty(Confirm().ExecEspecialOperate2(data.Conn, "CN", "NoSuch", new[] { "C01" }, set).Tables);
            Assert.Empty(data.Texts());
        }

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

        [Fact]
        public void Confirm_LoopPickTaskCheckTransReq_MakesAMoveRequestPerStock_ThenAuditsThem()
        {
            data.Db.Seed("spWMS_LoopPickTaskCheckTransReq", TestData.Out("@RetVal", 1), TestData.Table("BillNo,BillTypeID", "MR1", "Inv_MovReq"));
            data.Db.Seed("spWMS_LoopPickTaskCheckTransReq", TestData.Out("@RetVal", 1), TestData.Table("BillNo,BillTypeID", "MR2", "Inv_MovReq"));
            data.Db.Seed("spWMS_AuditBillAuto", TestData.Out("@RetVal", 1));

            Assert.Equal(new object[] { "MR2" }, Column(TransReq(data, "1", ""), "BillNo"));

            List<string> texts = data.Texts();
            Assert.Equal(new[] { "TRUNCATE", "Insert Into #MatSizeQty (MaterialID, SizeID, Qty) Values(N'M1', N'S', N'2') ", "Insert Into #MatSizeQty (MaterialID, SizeID, Qty) Values(N'M’2', N'M', N'-1') ", "spWMS_LoopPickTaskCheckTransReq",
                "TRUNCATE", "Insert Into #MatSizeQty (MaterialID, SizeID, Qty) Values(N'M3', N'L', N'4') ", "spWMS_LoopPickTaskCheckTransReq", "COMMIT", "spWMS_AuditBillAuto", "spWMS_AuditBillAuto", "COMMIT" },
                texts.Skip(3).Select(t => t.Contains("TRUNCATE") ? "TRUNCATE" : t));
            Assert.Contains("WHERE CompanyID = 'C01' AND WmsBillNo = 'W1'", texts[2]);
            Assert.Equal(new object[] { "C01", "S02", "D02", "U1", "W1", -1 }, data.Params("spWMS_LoopPickTaskCheckTransReq").Values);
            Assert.Equal(new[] { "MR1", "MR2" }, AllParams("spWMS_AuditBillAuto").Select(p => p["@BillNo"]));
            Assert.Equal(new object[] { -1, "C01", "MR2", "Inv_MovReq", "U1", 4, "CN" }, data.Params("spWMS_AuditBillAuto").Values);
        }

        [Fact]
        public void Confirm_LoopPickTaskCheckTransReq_RequestRefused_RollsBackWithTheProcedureRows()
        {
            data.Db.Seed("spWMS_LoopPickTaskCheckTransReq", TestData.Out("@RetVal", -1), TestData.Table("ErrorMsg", "库存不足"));

            Assert.Equal(new object[] { "库存不足" }, Column(TransReq(data, "1", ""), "ErrorMsg"));
            Assert.Equal("ROLLBACK", data.Texts().Last());
            Assert.DoesNotContain("spWMS_AuditBillAuto", data.Texts());
        }

        [Fact]
        public void Confirm_LoopPickTaskCheckTransReq_ExistingRequestNotYetAudited_AuditsItAndReturnsIt()
        {
            data.Db.Seed("spWMS_AuditBillAuto", TestData.Out("@RetVal", 1));
            TestData refused = new TestData();
            refused.Db.Seed("spWMS_AuditBillAuto", TestData.Out("@RetVal", -1), TestData.Table("ErrorMsg", "调拨申请单已作废"));

            Assert.Equal(new object[] { "MR1", "MR2" }, Column(TransReq(data, "-1", "1"), "NewBillNo"));
            Assert.Equal(new object[] { "调拨申请单已作废" }, Column(TransReq(refused, "-1", "1"), "ErrorMsg"));

            Assert.Contains("B.BillStatus = 4", data.Texts()[3]);
            Assert.Equal(new[] { "SELECT DISTINCT BillNo NewBillNo, 'Inv_MovReq' NewBillTypeID FROM WMS_CheckSDExistReqBill WHERE CompanyID = 'C01' AND WmsBillNo = 'W1' ",
                "spWMS_AuditBillAuto", "spWMS_AuditBillAuto", "COMMIT", "COMMIT" }, data.Texts().Skip(4));
            Assert.Equal(new[] { "spWMS_AuditBillAuto", "ROLLBACK", "ROLLBACK" }, refused.Texts().Skip(5));
        }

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

        [Fact]
        public void Confirm_LoopPickTaskCheckTransReq_AuditedRequestWithoutBills_OrAnError_RollsBackWithAMessage()
        {
            data.Db.Seed("NewBillNo", TestData.Table("NewBillNo,NewBillTypeID"));
            data.Db.Seed("WMS_CheckSDExistReqBill", TestData.Table("R", "-1"));
            DataSet none = Confirm().ExecEspecialOperate2(data.Conn, "CN", "WMS_LoopPickTaskCheckTransReq", new[] { "C01", "U1", "W1" }, new DataSet());
            Assert.Equal(new object[] { "当前波次已经生成过调拨申请单" }, Column(none, "ErrorMsg"));

            data.Db.SeedError("WMS_CheckSDExistReqBill", "死锁");
            DataSet error = Confirm().ExecEspecialOperate2(data.Conn, "CN", "WMS_LoopPickTaskCheckTransReq", new[] { "C01", "U1", "W1" }, new DataSet());
            Assert.Equal(new object[] { "死锁" }, Column(error, "ErrorMsg"));
            Assert.Equal(new[] { "ROLLBACK", "ROLLBACK" }, data.Texts().Where(t => t == "ROLLBACK" || t == "COMMIT"));
        }
        #endregion
    }
}
