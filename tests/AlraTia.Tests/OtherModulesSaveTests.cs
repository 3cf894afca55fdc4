/*
 * Checks the modules whose bill save is followed by a stock procedure, the load-car and box-out
 * special operations, and which modules rely only on the base framework. Saves go through
 * SaveBill2 with a two-row log table. The expected commands are the generated Inserts, then the
 * module's procedure, then COMMIT. A refusal row, an unseeded procedure or a seeded error must
 * instead end in ROLLBACK, with the reason in the first cell. The box-out test also waits for a
 * background thread whose commands land in the same recording after the call has returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using LgcPUB;
using Xunit;

namespace AlraTia.Tests
{
    /// <summary>
    /// 作业 5.7、5.8：记日志的单据保存（装车、按箱出库及其线程、拣货、移库、上架、尺码调整、储位移动、款式）与只用基类的模块
    /// </summary>
    public class OtherModulesSaveTests
    {
        private readonly TestData data = new TestData();

        /// <summary>
        /// These six modules call spWMS_UpdateStoreInfo once, for the first log row.
        /// AlraTia_StoreMoveLog calls it once per row and AlraTia_InvSizeAjust calls
        /// spWMS_CheckBill, so those two are tested separately.
        /// </summary>
        private static readonly string[] UpdateStoreSaves = { "AlraTia_LoadCarTran", "AlraTia_MaterialOutTran", "AlraTia_MaterialPick", "AlraTia_PutShelfLog", "AlraTia_MaterialStorerMvCn", "AlraTia_MaterialStyleMeg" };

        /// <summary>
        /// Two log rows, L1 and L2, of the same bill B01; status is a parameter so that the
        /// InvSizeAjust test can pass 4 for an audited bill.
        /// </summary>
        private static DataSet Log(string status = "1")
        {
            DataTable t = TestData.Table("CompanyID,LogID,BillTypeID,Operator,BillNo,BillStatus", "C01", "L1", "WMS_Log", "U01", "B01", status, "C01", "L2", "WMS_Log", "U01", "B01", status);
            t.TableName = "Wms_TestLog";
            return TestData.Set(t);
        }

        /// <summary>
        /// The expected Insert for one log row with status 1; only LogID differs between the two
        /// rows.
        /// </summary>
        private static string Insert(string logId)
        {
            return "Insert Into Wms_TestLog (CompanyID, LogID, BillTypeID, Operator, BillNo, BillStatus) Values (N'C01', N'" + logId + "', N'WMS_Log', N'U01', N'B01', N'1')";
        }

        /// <summary>
        /// An empty field set, so the save SQL is run and not only built (compare ReturnSaveSql in
        /// BillFrameworkTests).
        /// </summary>
        private static DataSet Save(TestData d, string module, string status = "1")
        {
            return d.Module(module).SaveBill2(d.Conn, "CN", new DataSet(), Log(status));
        }

        [Fact]
        public void Factory_GivesTheBaseOnlyModules()
        {
            // 它们的单据入口点即单据框架，已由 BillFrameworkTests 经这两个模块测过
            Assert.IsType<AlraTia_Oper_RecBoxAdj>(AlraTiaFactory.Factory("AlraTia_Oper_RecBoxAdj"));
            Assert.IsType<AlraTia_PrintExpressSingleQuery>(AlraTiaFactory.Factory("AlraTia_PrintExpressSingleQuery"));
        }

        [Fact]
        public void LoggedSaves_RunTheSaveSqlThenUpdateStoreInfoForTheLog_AndCommit()
        {
            foreach (string module in UpdateStoreSaves)
            {
                // A new TestData for each module, so one module's seeds and recorded commands do
                // not mix with the next module's.
                TestData d = new TestData();
                d.Db.Seed("spWMS_UpdateStoreInfo", TestData.Out("@RetVal", 1));

                Assert.Null(Save(d, module));

                Assert.Equal(new[] { Insert("L1"), Insert("L2"), "spWMS_UpdateStoreInfo", "COMMIT" }, d.Texts());
                // Only AlraTia_MaterialOutTran passes the log's Operator to the procedure; the
                // other modules pass an empty string in that position.
                string user = module == "AlraTia_MaterialOutTran" ? "U01" : "";
                // The procedure gets the first row's LogID L1 as its bill number, with one call
                // for the whole log.
                Assert.Equal(new object[] { "C01", "L1", "WMS_Log", user, 0, "", "CN", -1, -1 }, d.Params("spWMS_UpdateStoreInfo").Values);
            }
        }

        [Fact]
        public void StoreMoveLog_UpdatesStoreInfoForEachLogRow()
        {
            data.Db.Seed("spWMS_UpdateStoreInfo", TestData.Out("@RetVal", 1));

            Assert.Null(Save(data, "AlraTia_StoreMoveLog"));

            Assert.Equal(new[] { Insert("L1"), Insert("L2"), "spWMS_UpdateStoreInfo", "spWMS_UpdateStoreInfo", "COMMIT" }, data.Texts());
            // Filtering the recording to procedure calls and reading @BillNo shows one call per
            // row, carrying L1 and then L2.
            Assert.Equal(new object[] { "L1", "L2" }, data.Db.Sent.Where(c => c.IsProcedure).Select(c => c.Parameters["@BillNo"]));
        }

        [Fact]
        public void InvSizeAjust_ChecksTheBillInTheSaveTransaction_AndSkipsAnAuditedBill()
        {
            data.Db.Seed("spWMS_CheckBill", TestData.Out("@RetVal", 1));

            // Status 4 makes the save do nothing and still answer null: not even the Inserts are
            // recorded.
            Assert.Null(Save(data, "AlraTia_InvSizeAjust", "4"));
            Assert.Empty(data.Texts());
            Assert.Null(Save(data, "AlraTia_InvSizeAjust"));

            Assert.Equal(new[] { Insert("L1"), Insert("L2"), "spWMS_CheckBill", "COMMIT" }, data.Texts());
            // spWMS_CheckBill receives the bill number B01, not the LogID that
            // spWMS_UpdateStoreInfo receives.
            Assert.Equal(new object[] { "C01", "B01", "WMS_Log", "", 0, "", "CN", -1, -1 }, data.Params("spWMS_CheckBill").Values);
        }

        [Fact]
        public void LoggedSaves_RefusalRows_RetValMinusOne_AndDatabaseErrors_RollBack()
        {
            foreach (string module in UpdateStoreSaves.Concat(new[] { "AlraTia_StoreMoveLog", "AlraTia_InvSizeAjust" }))
            {
                string proc = module == "AlraTia_InvSizeAjust" ? "spWMS_CheckBill" : "spWMS_UpdateStoreInfo";
                // Three separate databases per module: one whose procedure answers a refusal row,
                // one with nothing seeded for the procedure, and one whose procedure throws.
                TestData refused = new TestData(), minusOne = new TestData(), failing = new TestData();
                refused.Db.Seed(proc, TestData.Out("@RetVal", 1), TestData.Table("ErrorMsg", "库存不足"));
                // StoreMoveLog calls the procedure once per row, so a success answer is queued
                // ahead of the error: the first call dequeues the success, and the second meets
                // the error.
                if (module == "AlraTia_StoreMoveLog") failing.Db.Seed(proc, TestData.Out("@RetVal", 1)); // 第二行才出错
                failing.Db.SeedError(proc, "死锁");

                Assert.Equal("库存不足", Save(refused, module).Tables[0].Rows[0][0]);
                // With no answer seeded, the save reports the generic 保存失败！.
                Assert.Equal("保存失败！", Save(minusOne, module).Tables[0].Rows[0][0]);
                Assert.Equal("死锁", Save(failing, module).Tables[0].Rows[0][0]);
                foreach (TestData d in new[] { refused, minusOne, failing })
                {
                    Assert.Equal("ROLLBACK", d.Texts().Last());
                }
            }
        }

        /// <summary>
        /// A one-row master table (company, stock, personnel, operator) and a detail table with one
        /// row per box, whose columns are inserted into the temp table.
        /// </summary>
        private static DataSet LoadCar(params string[] boxes)
        {
            DataTable master = TestData.Table("CompanyID,StockID,PersonnelID,Operator", "C01", "S1", "P01", "U01");
            DataTable detail = TestData.Table("BoxID,BoxCode,WaveBillNo,SourceBillNo,SourceBillTypeID,Qty,Driver,CarCode,TransPers");
            foreach (string box in boxes) detail.Rows.Add(box, "B" + box, "W1", "SB1", "Sal_Ship", "2", "张三", "粤A1", "李四");
            return TestData.Set(master, detail);
        }

        [Fact]
        public void LoadCarTran_Submit_FillsTheTempTableAndCommitsWhenTheProcedureSaysOne()
        {
            data.Db.Seed("spWMS_LoadCarTranSubmit", TestData.Out("@RetVal", 1));

            // The operation answers the procedure's @RetVal as text.
            Assert.Equal("1", data.Module("AlraTia_LoadCarTran").ExecEspecialOperate(data.Conn, "CN", "spWMS_LoadCarTranSubmit", LoadCar("X1", "X2")));

            List<string> texts = data.Texts();
            // First the temp table is created, then one insert per box (two here), then the
            // procedure runs and commits, hence Skip(3); Sent[2] is the insert for box X2.
            Assert.StartsWith("CREATE TABLE #tmp_TCTdetail(", texts[0]);
            Assert.Equal(new[] { "spWMS_LoadCarTranSubmit", "COMMIT" }, texts.Skip(3));
            Assert.Equal(new object[] { "X2", "BX2", "W1", "SB1", "Sal_Ship", "2", "张三", "粤A1", "李四" }, data.Db.Sent[2].Parameters.Values);
            // The first four procedure parameters come from the master row, in column order.
            Assert.Equal(new object[] { "C01", "S1", "P01", "U01" }, data.Params("spWMS_LoadCarTranSubmit").Values.Take(4));
        }

        [Fact]
        public void LoadCarTran_Submit_RefusedFailingOrWithoutDetail()
        {
            Lgc_Bill_Base m = data.Module("AlraTia_LoadCarTran");
            // Queued answers: RetVal -1 for the first submit, then an error that stays for every
            // later submit.
            data.Db.Seed("spWMS_LoadCarTranSubmit", TestData.Out("@RetVal", -1));
            data.Db.SeedError("spWMS_LoadCarTranSubmit", "死锁");

            Assert.Equal("-1", m.ExecEspecialOperate(data.Conn, "CN", "spWMS_LoadCarTranSubmit", LoadCar("X1")));
            Assert.Equal("ROLLBACK", data.Texts().Last());
            Assert.Equal("死锁", m.ExecEspecialOperate(data.Conn, "CN", "spWMS_LoadCarTranSubmit", LoadCar("X1")));
            Assert.Equal("ROLLBACK", data.Texts().Last());
            // A set whose table has no rows, like an unknown option name, is answered without
            // touching the database: the number of recorded commands does not change.
            int sent = data.Texts().Count;
            Assert.Equal("参数为空", m.ExecEspecialOperate(data.Conn, "CN", "spWMS_LoadCarTranSubmit", TestData.Set(new DataTable())));
            Assert.Equal("OptionType is null!", m.ExecEspecialOperate(data.Conn, "CN", "NoSuchOption", LoadCar("X1")));
            Assert.Equal(sent, data.Texts().Count);
        }

        [Fact]
        public void MaterialOutTran_WMS_BoxTran_QueriesTheBox_OrThrowsOnError()
        {
            Lgc_Bill_Base m = data.Module("AlraTia_MaterialOutTran");
            data.Db.Seed("spWMS_GetBoxDetial4BoxOutTran", TestData.Table("BoxCode", "X1", "X2"));
            data.Db.SeedError("spWMS_GetBoxDetial4BoxOutTran", "超时");

            Assert.Equal(2, m.ExecEspecialOperate2(data.Conn, "CN", "WMS_BoxTran", new[] { "C01", "S1", "X1", "2" }).Tables[0].Rows.Count);
            // The fourth argument arrives as the integer 2, while the others stay strings.
            Assert.Equal(new object[] { "C01", "S1", "X1", 2 }, data.Params("spWMS_GetBoxDetial4BoxOutTran").Values);
            // Unlike the saves, this query does not turn a database error into a result: the
            // exception reaches the caller, carrying the seeded message.
            Assert.Equal("超时", Assert.ThrowsAny<System.Exception>(() => m.ExecEspecialOperate2(data.Conn, "CN", "WMS_BoxTran", new[] { "C01", "S1", "X1", "2" })).Message);
            // An unknown option with a DataSet gives an empty set without sending any command.
            Assert.Empty(m.ExecEspecialOperate2(data.Conn, "CN", "NoSuchOption", new string[0], new DataSet()).Tables);
        }

        /// <summary>
        /// Nine submit arguments; apart from the company, they reappear in order after the new bill
        /// number among the parameters of the fourth command.
        /// </summary>
        private static readonly string[] BoxOut = { "C01", "S1", "U01", "P01", "R01", "OV", "OC", "EX", "E01" };

        /// <summary>
        /// Seeds the user code U01C and the new bill number OB0001, then submits boxes X1 and X2.
        /// </summary>
        private DataSet BoxTran()
        {
            data.Db.Seed("Sys_User", TestData.Table("UserCode", "U01C"));
            data.Db.Seed("spSys_GetBillNo", TestData.Table("BillNo", "OB0001"));
            return data.Module("AlraTia_MaterialOutTran").ExecEspecialOperate2(data.Conn, "CN", "WMS_BoxTran", BoxOut, TestData.Set(TestData.Table("BoxID", "X1", "X2")));
        }

        /// <summary>
        /// One success row of the split procedure (ErrorCode 1), with values derived from the box
        /// and the bill (N plus bill, OUT plus box), so the test can tell which split row reached
        /// which update.
        /// </summary>
        private static DataTable Split(string box, string bill)
        {
            return TestData.Table("ErrorCode,ErrorMsg,SourceBillNo,SourceBillTypeID,BoxCode,NewSourceBillNo,NewSourceBillType,OutBillNo,OutBillType,SplitTime",
                "1", "", bill, "Sal_Ship", box, "N" + bill, "Inv_MovOut", "OUT" + box, "Inv_Out", "2026-01-01");
        }

        [Fact]
        public void MaterialOutTran_SaveBoxTran_OutsTheBoxes_ThenItsThreadSplitsThemIntoOutBills()
        {
            DataTable none = TestData.Table("BoxCode");
            // Text commands whose first seeded name is Wms_MaterialOutTranBoxDetail get an empty
            // BoxCode table three times. The fourth and every later one get the two tables of box
            // rows and sizes.
            foreach (DataTable t in new[] { none, none, none }) data.Db.Seed("Wms_MaterialOutTranBoxDetail", t);
            data.Db.Seed("Wms_MaterialOutTranBoxDetail",
                TestData.Table("CompanyID,StockID,BillNo,SourceBillNo,SourceBillTypeID,BoxCode,Operator,PersonnelID", "C01", "S1", "W1", "SB1", "Sal_Ship", "X1", "U01", "P01", "C01", "S1", "W1", "SB2", "Sal_Ship", "X2", "U01", "P01"),
                TestData.Table("StockID,BoxCode,SourceBillNo,SourceBillTypeID,MaterialID,SizeID,Qty", "S1", "X1", "SB1", "Sal_Ship", "M1", "Z1", "2", "S1", "X2", "SB2", "Sal_Ship", "M2", "Z2", "3"));
            // An answer with no tables, for commands whose first seeded name is
            // Wms_MaterialOutTranBoxMaster.
            data.Db.Seed("Wms_MaterialOutTranBoxMaster");
            data.Db.Seed("spWMS_UpdateStorerInfo4BoxOut", TestData.Table("ErrorCode,ErrorMsg", "1", ""));
            // ErrorCode is seeded as a name too, so a text whose earliest seeded name is that
            // column gets an empty table; Clone copies only the split columns, not the row.
            data.Db.Seed("ErrorCode", Split("", "").Clone());
            data.Db.Seed("spWMS_CreateOutBillData2", Split("X1", "SB1"));
            data.Db.Seed("spWMS_CreateOutBillData2", Split("X2", "SB2"));

            // The call answers at once with 1 and the new bill number, while the thread's work may
            // still be running.
            Assert.Equal(new object[] { "1", "OB0001" }, BoxTran().Tables[0].Rows[0].ItemArray);

            // 出库单据由线程完成：等它的最后一条命令（补做失败的出箱）
            for (int i = 0; i < 100 && !data.Texts().Any(t => t.Contains("#BoxInfo")); i++) Thread.Sleep(100);
            List<string> texts = data.Texts();
            // The third command asks for a bill number, passing the user code from Sys_User and a
            // 3.
            Assert.Contains("Exec spSys_GetBillNo 'Wms_MaterialOutTranBoxMaster','BillNo','OB','U01C', 3 ", texts[2]);
            // Positions 2 and 10 of the fourth command's parameters are left out of the
            // comparison; the rest are the company, the new bill number and the eight remaining
            // submit arguments.
            Assert.Equal(new object[] { "C01", "OB0001", "S1", "U01", "P01", "R01", "OV", "OC", "EX", "E01" }, data.Params(texts[3]).Values.Where((v, i) => i != 2 && i != 10));
            Assert.Equal(new object[] { "C01", "S1", "X2" }, data.Params("spWMS_UpdateStorerInfo4BoxOut").Values);
            // The submit transaction commits as the ninth command; the thread's commands come
            // after it.
            Assert.Equal("COMMIT", texts[8]);

            // The thread's first command filters by the new bill number OB0001.
            Assert.Contains("a.BillNo = 'OB0001'", texts[9]);
            Assert.Contains("INSERT INTO #MatSizeQty(MaterialID, SizeID, Qty) VALUES ('M2', 'Z2', @Qty)", texts);
            // The size quantity is sent as the parameter @Qty, while the material and size are
            // written into the text.
            Assert.Equal("3", data.Params("INSERT INTO #MatSizeQty(MaterialID, SizeID, Qty) VALUES ('M2', 'Z2', @Qty)")["@Qty"]);
            Assert.Equal(new object[] { "C01", "U01", "P01", "SB2", "Sal_Ship", "X2", -1 }, data.Params("spWMS_CreateOutBillData2").Values);
            // One update per box writes the new source bill and the out bill from that box's split
            // row; the update for X2 is followed directly by a COMMIT.
            string[] updates = texts.Where(t => t.Contains("SET    NewSourceBillNo")).ToArray();
            Assert.Equal(2, updates.Length);
            Assert.Contains("NewSourceBillNo = 'NSB2', NewSourceBillType = 'Inv_MovOut', OutBillNo = 'OUTX2', OutBillType = 'Inv_Out', SplitTime = '2026-01-01'", updates[1]);
            Assert.Contains("AND    a.SourceBillNo = 'SB2'\nAND    a.SourceBillTypeID = 'Sal_Ship'\nAND    a.BoxCode = 'X2'", updates[1]);
            Assert.Equal(new[] { "COMMIT" }, texts.SkipWhile(t => t != updates[1]).Skip(1).Take(1));
            Assert.Contains("#BoxInfo", texts.Last());
            // Five COMMITs in all: one for the submit and four in the thread.
            Assert.Equal(5, texts.Count(t => t == "COMMIT"));
        }

        [Fact]
        public void MaterialOutTran_SaveBoxTran_BoxesAlreadyOutOrStorerRefusing_RollBackWithTheReason()
        {
            data.Db.Seed("Wms_MaterialOutTranBoxDetail", TestData.Table("BoxCode", "X1", "X2"));
            // The first submit finds X1 and X2 already out and stops after one command, which is
            // not a transaction; the empty answer that follows stays for every later submit.
            data.Db.Seed("Wms_MaterialOutTranBoxDetail", TestData.Table("BoxCode"));
            // The storer procedure answers in turn: an ErrorCode 0 row with its message, a row
            // describing a short stock, an answer with no tables, and then an error that stays.
            data.Db.Seed("spWMS_UpdateStorerInfo4BoxOut", TestData.Table("ErrorCode,ErrorMsg", "0", "储位冻结"));
            data.Db.Seed("spWMS_UpdateStorerInfo4BoxOut", TestData.Table("MaterialCode,SizeName,StorerQty", "M1", "XL", "1.000"));
            data.Db.Seed("spWMS_UpdateStorerInfo4BoxOut");
            data.Db.SeedError("spWMS_UpdateStorerInfo4BoxOut", "死锁");

            // The answer is -1 and the list of boxes, each quoted and followed by a comma.
            Assert.Equal(new object[] { "-1", "以下箱号已经按箱出库,请不要提交:\n'X1','X2'," }, BoxTran().Tables[0].Rows[0].ItemArray);
            Assert.Single(data.Texts());
            Assert.Equal("储位冻结", BoxTran().Tables[0].Rows[0][1]);
            // A row of MaterialCode, SizeName and StorerQty becomes a shortage message; StorerQty
            // 1.000 is printed as 1.
            Assert.Equal("货号[M1]尺码[XL]在出库QC储位上库存不足，库存数量:1!", BoxTran().Tables[0].Rows[0][1]);
            // An answer with no result table gives the generic storer failure text.
            Assert.Equal("更新储位库存失败", BoxTran().Tables[0].Rows[0][1]);
            Assert.Equal("死锁", BoxTran().Tables[0].Rows[0][1]);
            // Four rollbacks come from the four storer failures; the first submit recorded only
            // its single check.
            Assert.Equal(4, data.Texts().Count(t => t == "ROLLBACK"));
            Assert.DoesNotContain("COMMIT", data.Texts());
        }
    }
}
