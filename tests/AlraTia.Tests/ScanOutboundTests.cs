/*
 * Exercises the outbound operations of the AlraTia_ScanPublic module through its dispatcher
 * methods: pick adjustment, sowing, outbound confirmation, box-split confirmation and waves. Each
 * fact registers canned results in the TestData fake database under a procedure or table name. It
 * then calls a dispatcher with an operation type and a string array and/or DataSet, and checks
 * three things: the returned DataSet or string, the exact ordered list of command texts sent, and
 * the parameter values of named procedures. Shared fixtures supply two source bills whose first
 * number contains an apostrophe, so every expected SQL literal also checks quote doubling. The
 * last facts drive the failure branches: @RetVal not 1, refusal rows, thrown database errors and
 * empty input.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LgcPUB;
using Xunit;

namespace AlraTia.Tests
{
    /// <summary>
    /// 作业 2.5-2.9：拣货调整、播种、出库确认、出箱拆分确认、波次（AlraTia_ScanPublic）
    /// </summary>
    public class ScanOutboundTests
    {
        /// <summary>
        /// xUnit creates a new class instance for every fact, so each test starts with a fresh
        /// TestData whose seeds and recorded command texts do not carry over from other tests.
        /// </summary>
        private readonly TestData data = new TestData();

        /// <summary>
        /// All three overloads target the same module and always pass "CN" as the language; many
        /// expected procedure parameter lists end with that "CN". This overload sends only the
        /// string parameters.
        /// </summary>
        private DataSet Exec2(string type, string[] p) { return data.Module("AlraTia_ScanPublic").ExecEspecialOperate2(data.Conn, "CN", type, p); }
        /// <summary>
        /// Sends both the string parameters and a DataSet, for operations that need a header value
        /// besides the rows.
        /// </summary>
        private DataSet Exec2(string type, string[] p, DataSet ds) { return data.Module("AlraTia_ScanPublic").ExecEspecialOperate2(data.Conn, "CN", type, p, ds); }
        /// <summary>
        /// Sends only a DataSet; these operations read their rows from its tables, first table for
        /// bills or lines, later tables for box lines and boxes.
        /// </summary>
        private DataSet Exec2(string type, DataSet ds) { return data.Module("AlraTia_ScanPublic").ExecEspecialOperate2(data.Conn, "CN", type, ds); }
        /// <summary>
        /// Returns the values sent with the named procedure, in order. When a procedure runs once
        /// per source bill, the expectations show the values of the last call: in the
        /// CrStockConfirmWCF fact they name SO2.
        /// </summary>
        private object[] P(string proc) { return data.Params(proc).Values.ToArray(); }
        /// <summary>
        /// Throws rather than returning null when the result has no table or no row, so a fact that
        /// calls this on an error-free empty result fails loudly.
        /// </summary>
        private static object Cell(DataSet ds) { return ds.Tables[0].Rows[0][0]; }
        /// <summary>
        /// Command texts accumulate over every call in a fact, so this takes the newest entries,
        /// usually the last procedure followed by COMMIT or ROLLBACK.
        /// </summary>
        private List<string> Tail(int count) { return data.Texts().Skip(data.Texts().Count - count).ToList(); }

        /// <summary>
        /// 收到的命令：第一张源单的语句、第二张源单的同一语句，然后 tail
        /// </summary>
        private void AssertPerBill(string first, params string[] tail)
        {
            // The comparison is exact and ordered, so any extra command, such as an unexpected
            // COMMIT or a repeated statement, makes it fail.
            Assert.Equal(new[] { first, Bill2(first) }.Concat(tail), data.Texts());
        }

        /// <summary>
        /// Derives the second bill's statement from the first by swapping the escaped literal
        /// 'SO''1' for 'SO2' and 'T1' for 'T2', matching the two rows of Bills(); it only works for
        /// statements that contain both literals.
        /// </summary>
        private static string Bill2(string sql) { return sql.Replace("'SO''1'", "'SO2'").Replace("'T1'", "'T2'"); }

        private static DataTable Bills()
        {
            // Two source bills of company C01 on wave W1 with operator U1. The first number SO'1
            // has an apostrophe, so expected inline SQL shows it as 'SO''1' while procedure
            // parameters keep SO'1.
            return TestData.Table("CompanyID,BillNo,SourceBillNo,SourceBillTypeID,OutOperator", "C01", "W1", "SO'1", "T1", "U1", "C01", "W1", "SO2", "T2", "U1");
        }

        private static DataTable BoxLines()
        {
            // Three lines keyed by SourceBillNo and SourceBillTypeID: sequences 1 and 2 belong to
            // SO'1 and sequence 1 to SO2. The confirm operations fill their temp table per bill
            // from the matching lines, so SO'1 gets two inserts and SO2 one.
            return TestData.Table("SourceBillNo,SourceBillTypeID,Sequence,MaterialID,SizeID,Qty", "SO'1", "T1", "1", "M'1", "S1", "2", "SO'1", "T1", "2", "M2", "S2", "3", "SO2", "T2", "1", "M3", "S3", "4");
        }

        // ---- 2.5 拣货调整 ----
        [Fact]
        public void CrStockData_RunsItsProcedureWithTheTaskFilter()
        {
            // The seeded one-column table comes back as the operation's result, which lets the
            // fact check that the result is the procedure's own first table.
            data.Db.Seed("spWMS_GetPickTaskCrStockData", TestData.Table("BillNo", "W1"));

            // Eight string parameters go in; the procedure receives them unchanged in the same
            // order with "CN" appended as a ninth value.
            DataSet ds = Exec2("WMS_GetPickTaskCrStockData", new[] { "C01", "W1", "d1", "d2", "d3", "d4", "S1", "0" });

            Assert.Equal("W1", Cell(ds));
            Assert.Equal(new object[] { "C01", "W1", "d1", "d2", "d3", "d4", "S1", "0", "CN" }, P("spWMS_GetPickTaskCrStockData"));
        }

        [Fact]
        public void MaterialCrStock_PassesTheRowsAsInsertSql_AndCommits()
        {
            // TestData.Rows fills each cell with its column name plus the row number, as the
            // expected values CompanyID1 and BarCode2 show. Only row 0's MaterialID gets an
            // apostrophe, to test escaping inside the generated SQL.
            DataTable t = TestData.Rows("CompanyID,BillNo,Sequence,SourceBillNo,SourceBillTypeID,OutStockID,InStockID,OutStorerID,InStorerID,InStorerCode,MaterialID,MaterialCode,MaterialShortName,UnitID,SizeID,SizeName,BarCode,InQty,PersonnelID,Operator", 2);
            t.Rows[0]["MaterialID"] = "M'1";
            // @RetVal 1 is the success path; the RetValMinusOne fact below shows what happens
            // without it.
            data.Db.Seed("spWMS_MaterialCrStock", TestData.Out("@RetVal", 1));

            DataSet ds = Exec2("WMS_MaterialCrStock", TestData.Set(t));

            // On success the operation returns a DataSet with no tables at all, not an empty
            // table.
            Assert.Empty(ds.Tables);
            Assert.Equal(new[] { "spWMS_MaterialCrStock", "COMMIT" }, data.Texts());
            object[] p = P("spWMS_MaterialCrStock");
            // After the SQL text come -1, the language and the CompanyID, PersonnelID and Operator
            // of the first row only; the other rows reach the procedure only through the SQL.
            Assert.Equal(new object[] { -1, "CN", "CompanyID1", "PersonnelID1", "Operator1" }, p.Skip(1));
            string sql = (string)p[0];
            // Splitting on the insert prefix gives one more piece than there are inserts: two rows
            // give three pieces, so Length - 1 equals 2, one insert per row.
            Assert.Equal(2, sql.Split("Insert Into #MaterialCrStock(").Length - 1);
            // MaterialID M'1 appears as 'M''1' and each value is aliased to its column name,
            // showing how every row becomes a literal select.
            Assert.Contains("'M''1' MaterialID ,'MaterialCode1' MaterialCode ,", sql);
            // The SQL ends with the last row's last columns, and InQty is aliased as Qty, so the
            // procedure reads quantity under a different name than the input column.
            Assert.EndsWith(" '" + "BarCode2' BarCode ,'InQty2' Qty ", sql);
        }

        [Fact]
        public void CrStockConfirm_MarksTheSourceBillsOut_AndCommits()
        {
            // Runs one UPDATE per Bills row that sets OutStatus to '1' only while it is still null
            // or '0', then one COMMIT for both rows together.
            DataSet ds = Exec2("WMS_MaterialCrStockConfirm", TestData.Set(Bills()));

            // The success result here has a first table with no rows, unlike the procedure-based
            // jobs that return no tables.
            Assert.Empty(ds.Tables[0].Rows);
            AssertPerBill(" Update Wms_PickTaskCrStockDetail Set OutStatus  = '1'  Where CompanyID = 'C01' and BillNo = 'W1' and IsNull(OutStatus,'0')  = '0'  and SourceBillNo = 'SO''1' and SourceBillTypeID = 'T1' ", "COMMIT");
        }

        [Fact]
        public void CrStockConfirmWCF_FillsTheBoxLinesOfEachSourceBill_ThenCreatesItsMoveBill()
        {
            // Seeds success for spWMS_CreateMoveBillData, which the expected texts show running
            // once per source bill.
            data.Db.Seed("spWMS_CreateMoveBillData", TestData.Out("@RetVal", 1));

            DataSet ds = Exec2("WMS_MaterialCrStockConfirmWCF", TestData.Set(Bills(), BoxLines()));

            Assert.Empty(ds.Tables);
            // The temp table is created once; for each source bill it is cleared, filled with that
            // bill's lines (ID from Sequence, quantity as an unquoted integer) and passed to the
            // procedure. A single COMMIT at the end keeps both bills in one transaction.
            Assert.Equal(new[]
            {
                " Create Table #Wms_MaterialBoxDetail(ID int, MaterialID nvarchar(40), SizeID nvarchar(20), ShipQty Int) ",
                " Delete From #Wms_MaterialBoxDetail ",
                " Insert into #Wms_MaterialBoxDetail(ID, MaterialID, SizeID, ShipQty)  Select '1','M''1','S1',2",
                " Insert into #Wms_MaterialBoxDetail(ID, MaterialID, SizeID, ShipQty)  Select '2','M2','S2',3",
                "spWMS_CreateMoveBillData",
                " Delete From #Wms_MaterialBoxDetail ",
                " Insert into #Wms_MaterialBoxDetail(ID, MaterialID, SizeID, ShipQty)  Select '1','M3','S3',4",
                "spWMS_CreateMoveBillData",
                "COMMIT"
            }, data.Texts());
            // Parameters of the last call: company, wave bill, source bill, type, operator,
            // language and -1. SO2 is unescaped because it is sent as a value, not inside SQL.
            Assert.Equal(new object[] { "C01", "W1", "SO2", "T2", "U1", "CN", -1 }, P("spWMS_CreateMoveBillData"));
        }

        [Fact]
        public void CrStockConfirmStatus_MarksTheSourceBillsDone_AndCommits()
        {
            // The status job sets OutStatus to '2'. Unlike the confirm job, its WHERE has no
            // filter on the current OutStatus.
            DataSet ds = Exec2("WMS_MaterialCrStockConfirmStatus", TestData.Set(Bills()));

            Assert.Empty(ds.Tables[0].Rows);
            AssertPerBill(" Update Wms_PickTaskCrStockDetail Set OutStatus  = '2'  Where CompanyID = 'C01' and BillNo = 'W1'  and SourceBillNo = 'SO''1' and SourceBillTypeID = 'T1' ", "COMMIT");
        }

        // ---- 2.6 播种 ----
        [Fact]
        public void SowingLookUpsAndDelete_RunTheirProcedures()
        {
            // Each lookup gets its own seeded one-column table so the facts can tell which
            // procedure answered which operation.
            data.Db.Seed("spWMS_GetMaterialSowingData", TestData.Table("BoxCode", "X1"));
            data.Db.Seed("spWMS_GetMaterialSowingData2", TestData.Table("BoxCode", "X2"));
            data.Db.Seed("spWMS_GetMaterialSowData4Delete", TestData.Table("Sequence", "1"));
            data.Db.Seed("spWMS_DeleteMaterialSowData", TestData.Table("ErrorCode", "1"));
            // The two sowing lookups share this array, and the expectation below shows both
            // procedures getting it unchanged with "CN" appended.
            string[] p = { "C01", "W1", "X1", "S1", "P1", "0" };

            Assert.Equal("X1", Cell(Exec2("WMS_GetMaterialSowingData", p)));
            Assert.Equal("X2", Cell(Exec2("WMS_GetMaterialSowingData2", p)));
            Assert.Equal("1", Cell(Exec2("WMS_GetMaterialSowData4Delete", new[] { "C01", "S1", "U1", "P1", "W1" })));
            // The last two strings are delete arguments. The procedure receives "2" as a string
            // and "3" converted to the integer 3.
            Assert.Equal("1", Cell(Exec2("WMS_DeleteMaterialSowData", new[] { "C01", "S1", "U1", "P1", "W1", "2", "3" })));

            object[] expected = { "C01", "W1", "X1", "S1", "P1", "0", "CN" };
            Assert.Equal(expected, P("spWMS_GetMaterialSowingData"));
            Assert.Equal(expected, P("spWMS_GetMaterialSowingData2"));
            Assert.Equal(new object[] { "C01", "S1", "U1", "P1", "W1", "CN" }, P("spWMS_GetMaterialSowData4Delete"));
            Assert.Equal(new object[] { "C01", "S1", "U1", "P1", "W1", "2", 3, "CN" }, P("spWMS_DeleteMaterialSowData"));
            // Only the last command is checked: the delete finishes with a COMMIT.
            Assert.Equal("COMMIT", data.Texts().Last());
        }

        [Fact]
        public void MaterialSowTask_PassesTheRowsAsSowSql_AndCommits()
        {
            // Sowing rows use the wave-task column set; two generated rows again, with an
            // apostrophe placed in the second row's SizeName.
            DataTable t = TestData.Rows("CompanyID,WaveBillNo,OperType,WaveSequence,OldStorerID,ExpSowingStorerID,SowingStorerID,MaterialID,MaterialCode,MaterialShortName,UnitID,SizeID,SizeName,BarCode,BoxID,BoxSequence,ConfirmQty,StockID,PersonnelID,Operator", 2);
            t.Rows[1]["SizeName"] = "X'L";
            data.Db.Seed("spWMS_UpdateSowingInfo", TestData.Out("@RetVal", 1));

            Assert.Empty(Exec2("WMS_MaterialSowTask", TestData.Set(t)).Tables);

            Assert.Equal(new[] { "spWMS_UpdateSowingInfo", "COMMIT" }, data.Texts());
            object[] p = P("spWMS_UpdateSowingInfo");
            // Header parameters come from the first row: company, StockID, personnel and operator,
            // after -1 and the language.
            Assert.Equal(new object[] { -1, "CN", "CompanyID1", "StockID1", "PersonnelID1", "Operator1" }, p.Skip(1));
            string sql = (string)p[0];
            Assert.Equal(2, sql.Split("Insert Into #MaterialSowing(").Length - 1);
            // WaveBillNo is aliased as BillNo and WaveSequence as Sequence, so the procedure's
            // temp table uses the sowing names, not the input names.
            Assert.Contains("Select 'CompanyID1' CompanyID ,'WaveBillNo1' BillNo ,  'OperType1' OperType ,  'WaveSequence1' Sequence ,", sql);
            // The second row closes the SQL, with X'L doubled and ConfirmQty aliased as Qty.
            Assert.EndsWith("'X''L' SizeName, 'BarCode2' BarCode ,'BoxID2' BoxID, 'BoxSequence2' BoxSequence ,'ConfirmQty2' Qty ", sql);
        }

        // ---- 2.7 出库确认 ----
        [Fact]
        public void OutDataLookUpsAndBillCancel_RunTheirProcedures()
        {
            // Three seeds: two out-data lookups and the bill cancel, each returning a distinct
            // first cell.
            data.Db.Seed("spWMS_GetPickTaskOutData", TestData.Table("BillNo", "W1"));
            data.Db.Seed("spWMS_GetPickTaskOutData2", TestData.Table("BillNo", "W2"));
            data.Db.Seed("spWMS_BillCancel", TestData.Table("code", "1"));

            // Twelve inputs reach spWMS_GetPickTaskOutData reordered: the first nine as given,
            // then "CN", then input 11 (S2) before input 10 (V1), then input 12 (SO1).
            Assert.Equal("W1", Cell(Exec2("WMS_GetPickTaskOutData", new[] { "C01", "W1", "d1", "d2", "d3", "d4", "S1", "0", "4", "V1", "S2", "SO1" })));
            Assert.Equal("W2", Cell(Exec2("WMS_GetPickTaskOutData2", new[] { "C01", "W2", "S1", "SO1" })));
            Assert.Equal("1", Cell(Exec2("WMS_MaterialOut_BillCancel", new[] { "C01", "SO1", "T1" })));

            Assert.Equal(new object[] { "C01", "W1", "d1", "d2", "d3", "d4", "S1", "0", "4", "CN", "S2", "V1", "SO1" }, P("spWMS_GetPickTaskOutData"));
            // The second out-data lookup and the bill cancel pass their inputs unchanged and get
            // no language value.
            Assert.Equal(new object[] { "C01", "W2", "S1", "SO1" }, P("spWMS_GetPickTaskOutData2"));
            Assert.Equal(new object[] { "C01", "SO1", "T1" }, P("spWMS_BillCancel"));
        }

        [Fact]
        public void OutConfirm_MarksTheSourceBillsOut_AndCommits()
        {
            // Each source bill gets a single command holding two updates, first on the out detail
            // and then on the pick detail, both moving OutStatus from null or '0' to '1'.
            DataSet ds = Exec2("WMS_MaterialOutConfirm", TestData.Set(Bills()));

            Assert.Empty(ds.Tables[0].Rows);
            AssertPerBill(" Update Wms_PickTaskOutDetail Set OutStatus  = '1'  Where CompanyID = 'C01' and BillNo = 'W1' and IsNull(OutStatus,'0')  = '0'  and SourceBillNo = 'SO''1' and SourceBillTypeID = 'T1' " +
                " Update Wms_PickTaskPickDetail Set OutStatus  = '1'  Where CompanyID = 'C01' and BillNo = 'W1' and IsNull(OutStatus,'0')  = '0'  and SourceBillNo = 'SO''1' and SourceBillTypeID = 'T1' ", "COMMIT");
        }

        [Fact]
        public void OutConfirmStatus_MarksTheSourceBillsDone_AndCommits()
        {
            // The out status job returns a DataSet with no tables, while the pick-adjustment
            // status job returns an empty first table.
            Assert.Empty(Exec2("WMS_MaterialOutConfirmStatus", TestData.Set(Bills())).Tables);

            AssertPerBill(OutDone, "COMMIT");
        }

        /// <summary>
        /// Shared with the auto-confirm fact, whose final commands are these two per-bill status
        /// updates.
        /// </summary>
        private const string OutDone = " Update Wms_PickTaskOutDetail Set OutStatus  = '2'  Where CompanyID = 'C01' and BillNo = 'W1'   and SourceBillNo = 'SO''1' and SourceBillTypeID = 'T1' " +
            " Update Wms_PickTaskPickDetail Set OutStatus  = '2'  Where CompanyID = 'C01' and BillNo = 'W1'   and SourceBillNo = 'SO''1' and SourceBillTypeID = 'T1' ";

        /// <summary>
        /// 第一张源单：装箱明细写入临时表，然后出库单过程
        /// </summary>
        private static readonly string[] OutBoxLines =
        {
            " Create Table #Wms_MaterialBoxDetail(ID int, MaterialID nvarchar(40), SizeID nvarchar(20), ShipQty Int, RemainQty Int) ",
            " Delete From #Wms_MaterialBoxDetail ",
            " Insert into #Wms_MaterialBoxDetail(ID, MaterialID, SizeID, ShipQty, RemainQty)  Select '1','M''1','S1',2,0",
            " Insert into #Wms_MaterialBoxDetail(ID, MaterialID, SizeID, ShipQty, RemainQty)  Select '2','M2','S2',3,0",
            "spWMS_CreateOutBillData"
        };

        /// <summary>
        /// One box per source bill. The column is named SourceBillType here, not SourceBillTypeID
        /// as in Bills().
        /// </summary>
        private static DataTable Boxes()
        {
            return TestData.Table("CompanyID,SourceBillNo,SourceBillType,BoxCode", "C01", "SO'1", "T1", "X1", "C01", "SO2", "T2", "X2");
        }

        [Fact]
        public void OutConfirmWCF_CreatesAnOutBillPerSourceBill_LinksItsBoxes_AndAuditsIt()
        {
            // The first command is an empty SELECT that yields ErrorCode and ErrorMsg columns;
            // this seed answers it with an empty table of the same shape.
            data.Db.Seed("ErrorMsg", TestData.Table("ErrorCode,ErrorMsg"));
            // Two seeds for the two calls of spWMS_CreateOutBillData. The audit expectation at the
            // end names OB2, showing that the second call received the second seed.
            data.Db.Seed("spWMS_CreateOutBillData", TestData.Out("@RetVal", 1), TestData.Table("ErrorCode,OutBillNo,OutBillType", "1", "OB1", "OT"));
            data.Db.Seed("spWMS_CreateOutBillData", TestData.Out("@RetVal", 1), TestData.Table("ErrorCode,OutBillNo,OutBillType", "1", "OB2", "OT"));
            // With SysParaValue "1" seeded for this parameter lookup, the expected texts show
            // spWMS_AuditBillAuto running right after it.
            data.Db.Seed("Sys_ParameterDetail", TestData.Table("SysParaValue", "1"));
            data.Db.Seed("spWMS_AuditBillAuto", TestData.Out("@RetVal", 1));

            // The third table holds the boxes that are linked to each bill's new out bill.
            DataSet ds = Exec2("WMS_MaterialOutConfirmWCF", TestData.Set(Bills(), BoxLines(), Boxes()));

            // On success the first table has no rows.
            Assert.Empty(ds.Tables[0].Rows);
            List<string> texts = data.Texts();
            // texts[0] is the empty error template that the run starts from.
            Assert.Equal("SELECT '' ErrorCode, '' ErrorMsg WHERE 1=2", texts[0]);
            Assert.Equal(OutBoxLines, texts.Skip(1).Take(5));
            // After the out bill procedure, the bill's boxes go into a temp copy of
            // Wms_OutBoxMaster and spWMS_UpdateOutBoxMaster runs; COMMIT follows, then the
            // parameter lookup, the audit and a second COMMIT. The box insert is expected to show
            // the apostrophe of SO'1 as ’, not as a doubled quote.
            Assert.Equal(new[]
            {
                "SELECT CompanyID, SourceBillNo, SourceBillType, BoxCode,NewSourceBillNo, NewSourceBillType, OutBillNo, OutBillType INTO #Wms_OutBoxMaster FROM Wms_OutBoxMaster WHERE 1 = 2",
                "Insert Into #Wms_OutBoxMaster (CompanyID, SourceBillNo, SourceBillType, BoxCode) Values(N'C01', N'SO’1', N'T1', N'X1') ",
                "spWMS_UpdateOutBoxMaster",
                "COMMIT",
                "SELECT SysParaValue FROM    Sys_ParameterDetail WHERE  CompanyID = 'C01' AND    SysParaCode = 'WM0007'",
                "spWMS_AuditBillAuto",
                "COMMIT"
            }, texts.Skip(6).Take(7));
            // 24 texts are 1 error template + 12 for the first bill (create, delete, two line
            // inserts, procedure, then the seven above) + 11 for the second bill, which has one
            // line less.
            Assert.Equal(24, texts.Count);
            Assert.Equal("Insert Into #Wms_OutBoxMaster (CompanyID, SourceBillNo, SourceBillType, BoxCode) Values(N'C01', N'SO2', N'T2', N'X2') ", texts[18]);
            // The procedure takes company, wave, source bill, type, operator, language and -1;
            // these are the second bill's values.
            Assert.Equal(new object[] { "C01", "W1", "SO2", "T2", "U1", "CN", -1 }, P("spWMS_CreateOutBillData"));
            // The audit receives -1, company, the new out bill number and type from the
            // procedure's result row, the operator, 4 and the language.
            Assert.Equal(new object[] { -1, "C01", "OB2", "OT", "U1", 4, "CN" }, P("spWMS_AuditBillAuto"));
        }

        [Fact]
        public void UpDateOutBillStatus_SyncsTheBillWmsStatus()
        {
            // This operation uses the dispatcher overload that returns a string instead of a
            // DataSet.
            Lgc_Bill_Base m = data.Module("AlraTia_ScanPublic");

            // With four inputs it returns "0" and passes the status as WmsStatus in an insert into
            // #BillListTable; the bill number's apostrophe is doubled there.
            Assert.Equal("0", m.ExecEspecialOperate(data.Conn, "CN", "WmsUpDateOutBillStatus", new[] { "C01", "SO'1", "T1", "9" }));
            // With only three inputs it returns "-1", and the text list below shows nothing was
            // sent for this call.
            Assert.Equal("-1", m.ExecEspecialOperate(data.Conn, "CN", "WmsUpDateOutBillStatus", new[] { "C01", "SO1", "T1" }));

            Assert.Equal(new[] { "spWms_Inv_SyncBillWmsStatus", "COMMIT" }, data.Texts());
            // The procedure receives company, language and the insert SQL, in which the single row
            // has Sequence '0001'.
            Assert.Equal(new object[] { "C01", "CN", " Insert into #BillListTable(CompanyID,Sequence,SourceBillTypeID,SourceBillNo,WmsStatus)  Select 'C01' CompanyID,'0001' Sequence,'T1' SourceBillTypeID,'SO''1' SourceBillNo,'9' WmsStatus " },
                P("spWms_Inv_SyncBillWmsStatus"));
        }

        [Fact]
        public void AutoOutConfirm_ConfirmsTheBillsPickedInTheLastTenDays()
        {
            // Wms_PickTaskMaster answers the auto-confirm query with three tables: bills, box
            // lines and boxes, in the same shapes the WCF confirm uses.
            data.Db.Seed("Wms_PickTaskMaster", Bills(), BoxLines(), Boxes());
            data.Db.Seed("spWMS_CreateOutBillData", TestData.Out("@RetVal", 1));

            ((AlraTia_ScanPublic)data.Module("AlraTia_ScanPublic")).ExecWMS_AutoOutConfirm(data.Conn, new[] { "C01", "S'1" });

            List<string> texts = data.Texts();
            // The selection is limited to the company, the stock (apostrophe doubled) and rows
            // modified within the last ten days.
            Assert.Contains("WHERE A.CompanyID = 'C01' AND A.StockID = 'S''1' AND A.ModifyDTM>=(GETDATE()-10)", texts[0]);
            // The first bill's box lines are set up exactly as in the WCF confirm.
            Assert.Equal(OutBoxLines, texts.Skip(1).Take(5));
            // texts[6] clears the temp table again, so texts[7] is the second bill's single line
            // and texts[8] its out bill call; the table is not created again.
            Assert.Equal(" Insert into #Wms_MaterialBoxDetail(ID, MaterialID, SizeID, ShipQty, RemainQty)  Select '1','M3','S3',4,0", texts[7]);
            // Unlike the WCF confirm, both boxes are inserted into one temp copy and linked with a
            // single spWMS_UpdateOutBoxMaster call after all bills.
            Assert.Equal(new[]
            {
                "SELECT CompanyID, SourceBillNo, SourceBillType, BoxCode, NewSourceBillNo, NewSourceBillType, OutBillNo, OutBillType INTO #Wms_OutBoxMaster FROM Wms_OutBoxMaster WHERE 1 = 2",
                "Insert Into #Wms_OutBoxMaster (CompanyID, SourceBillNo, SourceBillType, BoxCode) Values(N'C01', N'SO’1', N'T1', N'X1') ",
                "Insert Into #Wms_OutBoxMaster (CompanyID, SourceBillNo, SourceBillType, BoxCode) Values(N'C01', N'SO2', N'T2', N'X2') ",
                "spWMS_UpdateOutBoxMaster"
            }, texts.Skip(9).Take(4));
            // The run ends with the OutDone updates for both bills and one COMMIT, so the whole
            // auto confirm is one transaction.
            Assert.Equal(new[] { OutDone, Bill2(OutDone), "COMMIT" }, Tail(3));
            // Sent[5] is the first spWMS_CreateOutBillData call; it carries SO'1 unescaped as a
            // parameter value.
            Assert.Equal(new object[] { "C01", "W1", "SO'1", "T1", "U1", "CN", -1 }, data.Db.Sent[5].Parameters.Values);
        }

        // ---- 2.8 出箱拆分确认 ----
        [Fact]
        public void OutBoxLookUps_RunTheirProcedureOrQuery()
        {
            // Seeds two box lookups and the table behind the wave-by-box query.
            data.Db.Seed("spWMS_GetPickTaskOutBox", TestData.Table("BoxCode", "X1"));
            data.Db.Seed("spWMS_GetPickTaskOutBox2", TestData.Table("BoxCode", "X2"));
            data.Db.Seed("Wms_MaterialBoxDetail", TestData.Table("WaveBillNo", "W3"));

            Assert.Equal("X1", Cell(Exec2("OutBoxConfrim_GetPickTaskOutBox", new[] { "C01", "W1", "d1", "d2", "d3", "d4", "S1", "0", "4", "V1", "S2", "SO1" })));
            Assert.Equal("X2", Cell(Exec2("OutBoxConfrim_GetPickTaskOutBox2", new[] { "C01", "W2", "S1", "SO1" })));
            // OUT_GetWaveInfoByBoxCode runs inline SQL instead of a procedure, and returns the
            // WaveBillNo of the box.
            Assert.Equal("W3", Cell(Exec2("OUT_GetWaveInfoByBoxCode", new[] { "C01", "S1", "X3" })));

            // Mirrors the out-data lookup: "CN" after input 9, then S2 before V1, then SO1.
            Assert.Equal(new object[] { "C01", "W1", "d1", "d2", "d3", "d4", "S1", "0", "4", "CN", "S2", "V1", "SO1" }, P("spWMS_GetPickTaskOutBox"));
            Assert.Equal(new object[] { "C01", "W2", "S1", "SO1" }, P("spWMS_GetPickTaskOutBox2"));
            // The third command is the wave query. It deletes entries of a temp box-detail table
            // that already join to Wms_MaterialOutTranBoxDetail, and is sent with company, stock
            // and box code as parameters.
            Assert.Contains("Delete a\n    From #Wms_MaterialBoxDetail a\n    Inner Join Wms_MaterialOutTranBoxDetail b", data.Texts()[2]);
            Assert.Equal(new object[] { "C01", "S1", "X3" }, data.Db.Sent[2].Parameters.Values);
        }

        [Fact]
        public void GetDetail4Split_SelectsTheGivenBoxesAsOneUnion()
        {
            // Two generated box rows; the first BoxCode gets an apostrophe.
            DataTable boxes = TestData.Rows("CompanyID,StockID,BillNo,SourceBillNo,SourceBillTypeID,BoxCode,Operator,PersonnelID", 2);
            boxes.Rows[0]["BoxCode"] = "X'1";
            // The seed returns two tables, an empty one and one holding X'1; the operation's
            // result carries the second at index 1.
            data.Db.Seed("Wms_MaterialBoxMaster", TestData.Table("BoxCode"), TestData.Table("BoxCode", "X'1"));

            DataSet ds = Exec2("OutBoxConfrim_GetDetail4Split", TestData.Set(boxes));

            // The box code comes back with a single apostrophe, since this is a result value and
            // not SQL.
            Assert.Equal("X'1", ds.Tables[1].Rows[0][0]);
            // All rows go into #BoxInfo through one INSERT whose selects are joined by Union All,
            // and the whole operation sends a single command.
            Assert.Contains("INSERT INTO #BoxInfo(CompanyID, StockID, BillNo, SourceBillNo, SourceBillTypeID, BoxCode, Operator, PersonnelID)\n" +
                "Select 'CompanyID1' CompanyID,'StockID1' StockID,'BillNo1' BillNo,'SourceBillNo1' SourceBillNo,'SourceBillTypeID1' SourceBillTypeID,'X''1' BoxCode,'Operator1' Operator,'PersonnelID1' PersonnelID" +
                " Union All Select 'CompanyID2' CompanyID,'StockID2' StockID,'BillNo2' BillNo,'SourceBillNo2' SourceBillNo,'SourceBillTypeID2' SourceBillTypeID,'BoxCode2' BoxCode,'Operator2' Operator,'PersonnelID2' PersonnelID\n", data.Texts().Single());
        }

        /// <summary>
        /// Shared columns for split results: the code and message, the original bill and box, the
        /// new bill and out bill, and the split time.
        /// </summary>
        private const string SplitColumns = "ErrorCode,ErrorMsg,SourceBillNo,SourceBillTypeID,BoxCode,NewSourceBillNo,NewSourceBillType,OutBillNo,OutBillType,SplitTime";

        private static DataSet SplitBoxes()
        {
            // Two boxes, one per source bill, with the same stock, operator and personnel.
            DataTable boxes = TestData.Table("CompanyID,StockID,Operator,PersonnelID,SourceBillNo,SourceBillTypeID,BoxCode", "C01", "S1", "U1", "P1", "SO'1", "T1", "X1", "C01", "S1", "U1", "P1", "SO2", "T2", "X2");
            // Lines per box: X1 holds M'1 x2 and M2 x3, and X2 holds M3 x4, so the first box gets
            // two quantity inserts and the second one.
            DataTable lines = TestData.Table("StockID,SourceBillNo,SourceBillTypeID,BoxCode,MaterialID,SizeID,Qty", "S1", "SO'1", "T1", "X1", "M'1", "S1", "2", "S1", "SO'1", "T1", "X1", "M2", "S2", "3", "S1", "SO2", "T2", "X2", "M3", "S3", "4");
            return TestData.Set(boxes, lines);
        }

        [Fact]
        public void ConfirmSecond_SplitsEachBoxInItsOwnTransaction_AuditsTheOutBill_AndLogsTheSplit()
        {
            // Answers the command whose text contains SplitTime with an empty table in the
            // split-result shape.
            data.Db.Seed("SplitTime", TestData.Table(SplitColumns));
            data.Db.Seed("spWMS_CreateOutBillData2", TestData.Table(SplitColumns, "1", "", "SO'1", "T1", "X1", "NS1", "NT", "OB1", "OT", "t1"));
            data.Db.Seed("spWMS_CreateOutBillData2", TestData.Table(SplitColumns, "1", "", "SO2", "T2", "X2", "NS2", "NT", "OB2", "OT", "t2"));
            data.Db.Seed("Sys_ParameterDetail", TestData.Table("SysParaValue", "1"));
            data.Db.Seed("spWMS_AuditBillAuto", TestData.Out("@RetVal", 1));

            DataSet ds = Exec2("OutBoxConfrim_Confirm_Second", SplitBoxes());

            // The result lists one row per box, carrying the out bill number from that box's
            // procedure row.
            Assert.Equal(new object[] { "OB1", "OB2" }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["OutBillNo"]));
            List<string> texts = data.Texts();
            // 23 texts: index 0, then box and line staging inserts at indices 1-5 and a COMMIT at
            // 6; each box then runs recreate, inserts, procedure, COMMIT, parameter lookup, audit
            // and COMMIT (8 texts for X1, 7 for X2), followed by one final log insert.
            Assert.Equal(23, texts.Count);
            // texts[1] stages the first box, with its bill number doubled, after a generated value
            // that starts the Values list.
            Assert.EndsWith("','C01','S1','U1','P1','SO''1','T1','X1')", texts[1]);
            Assert.EndsWith("','S1','SO2','T2','X2','M3','S3','4')", texts[5]);
            // Each box is handled in its own transactions: the staging COMMIT comes first, then
            // #MatSizeQty is dropped if present, recreated and filled for this box only before the
            // split procedure runs.
            Assert.Equal(new[]
            {
                "COMMIT",
                "IF OBJECT_ID('tempdb..#MatSizeQty') IS NOT NULL   DROP TABLE #MatSizeQty ; CREATE TABLE #MatSizeQty(MaterialID VARCHAR(60), SizeID VARCHAR(60), Qty NUMERIC(24, 6)) ",
                "INSERT INTO #MatSizeQty(MaterialID, SizeID, Qty) VALUES ('M''1', 'S1', @Qty)",
                "INSERT INTO #MatSizeQty(MaterialID, SizeID, Qty) VALUES ('M2', 'S2', @Qty)",
                "spWMS_CreateOutBillData2",
                "COMMIT",
                "SELECT SysParaValue FROM    Sys_ParameterDetail WHERE  CompanyID = 'C01' AND    SysParaCode = 'WM0007'",
                "spWMS_AuditBillAuto",
                "COMMIT"
            }, texts.Skip(6).Take(9));
            // The second box's single line sits at texts[16], after its recreate at index 15.
            Assert.Equal("INSERT INTO #MatSizeQty(MaterialID, SizeID, Qty) VALUES ('M3', 'S3', @Qty)", texts[16]);
            // Quantities go as an @Qty parameter with string values "2", "3" and "4"; Sent indices
            // 8, 9 and 16 are the three quantity inserts.
            Assert.Equal(new object[] { "2", "3", "4" }, new[] { 8, 9, 16 }.Select(i => data.Db.Sent[i].Parameters["@Qty"]));
            // The split procedure receives company, operator, personnel, source bill, type and box
            // of the last box, then -1.
            Assert.Equal(new object[] { "C01", "U1", "P1", "SO2", "T2", "X2", -1 }, P("spWMS_CreateOutBillData2"));
            Assert.Equal(new object[] { -1, "C01", "OB2", "OT", "U1", 4, "CN" }, P("spWMS_AuditBillAuto"));
            // The final log reuses the 17 characters after Values(' in texts[1] as LogFlag, which
            // ties this result log to the rows staged at the start.
            Assert.StartsWith("\nINSERT INTO Wms_BoxSplitLogResult(LogFlag, ErrorCode, ErrorMsg)\n  SELECT '" + texts[1].Substring(texts[1].IndexOf("Values('") + 8, 17) + "' LogFlag, '1' ErrorCode, '' ErrorMsg", texts[22]);
        }

        [Fact]
        public void ConfirmThird_LinksTheSplitBoxesToTheirNewBills_AndCommits()
        {
            // Eight columns per generated row; the second row's BoxCode gets an apostrophe.
            DataTable t = TestData.Rows("NewSourceBillNo,NewSourceBillType,OutBillNo,OutBillType,SplitTime,SourceBillNo,SourceBillTypeID,BoxCode", 2);
            t.Rows[1]["BoxCode"] = "X'2";

            // The company comes from the string array and the rows from the DataSet; on success
            // this operation returns null.
            Assert.Null(data.Module("AlraTia_ScanPublic").ExecEspecialOperate2(data.Conn, "CN", "OutBoxConfrim_Confirm_Third", new[] { "C'01" }, TestData.Set(t)));

            List<string> texts = data.Texts();
            // Each row becomes its own UPDATE. The new bill values are inline literals, and the
            // company is the @CompanyID parameter.
            Assert.Equal("\nUPDATE a\nSET    NewSourceBillNo = 'NewSourceBillNo1', NewSourceBillType = 'NewSourceBillType1', OutBillNo = 'OutBillNo1', OutBillType = 'OutBillType1', SplitTime = 'SplitTime1'\n" +
                "FROM   Wms_MaterialOutTranBoxDetail a\nWHERE  a.CompanyID = @CompanyID\nAND    a.SourceBillNo = 'SourceBillNo1'\nAND    a.SourceBillTypeID = 'SourceBillTypeID1'\nAND    a.BoxCode = 'BoxCode1'\n", texts[0]);
            Assert.Contains("a.SourceBillNo = 'SourceBillNo2'\nAND    a.SourceBillTypeID = 'SourceBillTypeID2'\nAND    a.BoxCode = 'X''2'", texts[1]);
            // The company goes through as a parameter value exactly as given, apostrophe included.
            Assert.Equal(new object[] { "C'01" }, data.Params(texts[1]).Values);
            // Both updates are followed by one COMMIT.
            Assert.Equal(new[] { "COMMIT" }, texts.Skip(2));
        }

        [Fact]
        public void CancelSourceBill_CancelsEachSourceBill()
        {
            // The result is not checked; only the commands sent are.
            Exec2("OutBoxConfrim_CancelSourceBill", TestData.Set(Bills()));

            // Each bill's command sets BillStatus 6 on both request master tables. The list then
            // ends with an ErrorCode '1' select, and there is no COMMIT entry among the texts.
            AssertPerBill("UPDATE SD_Inv_MoveReqMaster SET BillStatus = 6, ModifyDTM = getdate( ) WHERE CompanyID = 'C01' AND BillNo = 'SO''1' AND BillTypeID = 'T1'; \n" +
                "                           UPDATE SD_Inv_QTOutReqMaster SET BillStatus = 6, ModifyDTM = getdate( ) WHERE CompanyID = 'C01' AND BillNo = 'SO''1' AND BillTypeID = 'T1'", "SELECT '1' ErrorCode, '' ErrorMsg");
        }

        [Fact]
        public void FinishSourceBill_FinishesEachSourceBillsOutStatus()
        {
            // Also checked only through the commands it sends.
            Exec2("OutBoxConfrim_FinishSourceBill", TestData.Set(Bills()));

            // Per bill: OutStatus 2 on the pick and out details, then BillStatus 6 on the move
            // request master, and finally the same '1' result select.
            AssertPerBill("\nUPDATE Wms_PickTaskPickDetail SET OutStatus = 2 WHERE CompanyID = 'C01' AND SourceBillNo = 'SO''1' AND SourceBillTypeID = 'T1'" +
                "\nUPDATE Wms_PickTaskOutDetail SET OutStatus = 2 WHERE CompanyID = 'C01' AND SourceBillNo = 'SO''1' AND SourceBillTypeID = 'T1'" +
                "\n\nUPDATE SD_Inv_MoveReqMaster SET BillStatus = 6 WHERE CompanyID = 'C01' AND BillNo = 'SO''1' AND BillTypeID = 'T1'\n", "SELECT '1' ErrorCode, '' ErrorMsg");
        }

        [Fact]
        public void OutGetTaskDetail_SelectsTheAuditedOutBillsNotYetInAWave()
        {
            // The static lookup reads the out-bill view.
            data.Db.Seed("vwWMS_OutBill", TestData.Table("BillNo", "SO1"));

            // The third element is appended as raw SQL after the stock filter; the other four
            // become parameters.
            DataTable t = AlraTia_ScanPublic.OUT_GetTaskDetail(data.Conn, "CN", new[] { "C01", "S1", " AND a.BillTypeID = 'T1'", "2026-01-01", "2026-01-31" });

            Assert.Equal("SO1", t.Rows[0][0]);
            string sql = data.Texts().Single();
            Assert.Contains("WHERE    a.CompanyID = @CompanyID\n", sql);
            // The appended fragment follows @StockID directly, and the bill date range uses
            // @SBillDate and @EBillDate.
            Assert.Contains("AND      a.StockID = @StockID  AND a.BillTypeID = 'T1'\nAND a.BillDate >= @SBillDate  AND a.BillDate <= @EBillDate\n", sql);
            Assert.Equal(new object[] { "C01", "S1", "2026-01-01", "2026-01-31" }, data.Params(sql).Values);
        }

        [Fact]
        public void OutGetTaskDetail_AStockCodeWithAQuoteIsAValue()
        {
            // A stock code with an apostrophe and an empty extra filter.
            AlraTia_ScanPublic.OUT_GetTaskDetail(data.Conn, "CN", new[] { "C01", "O'NEIL", "", "2026-01-01", "2026-01-31" });

            // The stock code reaches @StockID unchanged, so no doubling is applied to parameter
            // values.
            Assert.Equal("O'NEIL", data.Params(data.Texts().Single())["@StockID"]);
        }

        // ---- 2.9 波次 ----
        [Fact]
        public void WaveLookUpAndSourceBillDelete_RunTheirQueryOrProcedure()
        {
            // The box-detail seed gives both WaveBillNo and BoxCode; the string result is the wave
            // number.
            data.Db.Seed("Wms_MaterialBoxDetail", TestData.Table("WaveBillNo,BoxCode", "W1", "X1"));
            data.Db.Seed("spWMS_DeleteSourceBillFromWave", TestData.Table("ErrorCode", "1"));

            Assert.Equal("W1", data.Module("AlraTia_ScanPublic").ExecEspecialOperate(data.Conn, "CN", "GetWaveBillNoByBoxCode", new[] { "C01", "S1", "X1" }));
            Assert.Equal("1", Cell(Exec2("DeleteSourceBillFromWave", new[] { "C01", "W1", "SO1" })));

            // Sent[0] is the box query, sent with company, stock and box code as parameters.
            Assert.Equal(new object[] { "C01", "S1", "X1" }, data.Db.Sent[0].Parameters.Values);
            Assert.Equal(new object[] { "C01", "W1", "SO1" }, P("spWMS_DeleteSourceBillFromWave"));
        }

        [Fact]
        public void CreateWaveBillOut_FillsThePickLines_AndReturnsTheNewWave()
        {
            // The new wave number comes back through the @WaveBillNo output.
            data.Db.Seed("spWMS_CreateWaveBillOut", TestData.Out("@WaveBillNo", "WV1"));
            // Each line holds eleven strings. The first seven fill #PickDetail, and the header
            // values at 7-10 are taken from a line for the procedure.
            List<string[]> lines = new List<string[]>
            {
                new[] { "C01", "SO1", "T1", "M1", "S1", "ST1", "2", "K1", "U1", "P1", "SS1" },
                new[] { "C01", "SO1", "T1", "M2", "S2", "ST2", "3", "K1", "U1", "P1", "SS1" }
            };

            DataSet ds = AlraTia_ScanPublic.CreateWaveBillOut(data.Conn, "CN", lines);

            // Success gives one row: code "1" and the new wave number.
            Assert.Equal(new object[] { "1", "WV1" }, ds.Tables[0].Rows[0].ItemArray);
            List<string> texts = data.Texts();
            Assert.StartsWith("\n Create Table #PickDetail(", texts[0]);
            // Every line becomes one N-prefixed insert, quantity included as a string, followed by
            // the procedure and a COMMIT.
            Assert.Equal(new[]
            {
                "Insert Into #PickDetail (CompanyID, BillNo, BillTypeID, MaterialID, SizeID, StorerID, Qty) Values(N'C01', N'SO1', N'T1', N'M1', N'S1', N'ST1', N'2') ",
                "Insert Into #PickDetail (CompanyID, BillNo, BillTypeID, MaterialID, SizeID, StorerID, Qty) Values(N'C01', N'SO1', N'T1', N'M2', N'S2', N'ST2', N'3') ",
                "spWMS_CreateWaveBillOut",
                "COMMIT"
            }, texts.Skip(1));
            // Procedure values in order: line items 0, 7, 8, 9, 1 and 2, then "0" and "1", item 10
            // and an empty string.
            Assert.Equal(new object[] { "C01", "K1", "U1", "P1", "SO1", "T1", "0", "1", "SS1", "" }, P("spWMS_CreateWaveBillOut"));
        }

        [Fact]
        public void AuditBillAuto_AuditsTheBill_AndCommits()
        {
            // Seeds success for the audit procedure.
            data.Db.Seed("spWMS_AuditBillAuto", TestData.Out("@RetVal", 1));

            // Success returns an empty string; a failure returns the error text, as the exception
            // fact shows.
            Assert.Equal("", AlraTia_ScanPublic.AuditBillAuto(data.Conn, "CN", "C01", "OB1", "OT", "U1"));

            Assert.Equal(new[] { "spWMS_AuditBillAuto", "COMMIT" }, data.Texts());
            // Same parameter order as the audit run inside the confirm flows: -1, company, bill,
            // type, operator, 4, language.
            Assert.Equal(new object[] { -1, "C01", "OB1", "OT", "U1", 4, "CN" }, P("spWMS_AuditBillAuto"));
        }

        // ---- 作业所依赖的分支 ----
        private DataSet CrStockSet() { return TestData.Set(TestData.Rows("CompanyID,BillNo,Sequence,SourceBillNo,SourceBillTypeID,OutStockID,InStockID,OutStorerID,InStorerID,InStorerCode,MaterialID,MaterialCode,MaterialShortName,UnitID,SizeID,SizeName,BarCode,InQty,PersonnelID,Operator", 2)); }
        /// <summary>
        /// Sowing rows in the same shape as the MaterialSowTask fact, used by the failure facts.
        /// </summary>
        private DataSet SowSet() { return TestData.Set(TestData.Rows("CompanyID,WaveBillNo,OperType,WaveSequence,OldStorerID,ExpSowingStorerID,SowingStorerID,MaterialID,MaterialCode,MaterialShortName,UnitID,SizeID,SizeName,BarCode,BoxID,BoxSequence,ConfirmQty,StockID,PersonnelID,Operator", 2)); }

        /// <summary>
        /// 过程、选项类型、参数：同一套“@RetVal / 拒绝行 / 异常”处理的三个作业
        /// </summary>
        private IEnumerable<Tuple<string, string, DataSet>> ProcJobs()
        {
            // Each tuple names the procedure to watch, the operation type that reaches it and the
            // DataSet to send.
            yield return Tuple.Create("spWMS_MaterialCrStock", "WMS_MaterialCrStock", CrStockSet());
            yield return Tuple.Create("spWMS_UpdateSowingInfo", "WMS_MaterialSowTask", SowSet());
            // The WCF confirm calls its procedure once per bill, which the exception fact has to
            // allow for.
            yield return Tuple.Create("spWMS_CreateMoveBillData", "WMS_MaterialCrStockConfirmWCF", TestData.Set(Bills(), BoxLines()));
        }

        [Fact]
        public void RetValMinusOne_GivesTheSaveErrorOrTheJobsOwnMessage_AndRollsBack()
        {
            // No @RetVal 1 is seeded for these jobs, so every job takes its failure branch.
            foreach (var job in ProcJobs())
            {
                DataSet ds = Exec2(job.Item2, job.Item3);
                // Each job returns a table named dtCheck whose first cell is the save-failure
                // message, and it rolls back right after the procedure.
                Assert.Equal(new object[] { "dtCheck", "保存失败！" }, new[] { ds.Tables[0].TableName, Cell(ds) });
                Assert.Equal(new[] { job.Item1, "ROLLBACK" }, Tail(2));
            }

            data.Db.Seed("SplitTime", TestData.Table(SplitColumns));
            // Without a split procedure seed, the row at index 1 carries code -32 and the
            // unknown-error-001 message.
            Assert.Equal(new object[] { "-32", "未知错误001" }, Exec2("OutBoxConfrim_Confirm_Second", SplitBoxes()).Tables[0].Rows[1].ItemArray.Take(2));
            Assert.Equal(new[] { "spWMS_CreateOutBillData2", "ROLLBACK" }, Tail(3).Take(2));
            // The final result log records the same code and message.
            Assert.EndsWith("'-32' ErrorCode, '未知错误001' ErrorMsg\n", data.Texts().Last());

            // 自动生效（spWMS_AuditBillAuto）的 @RetVal -1：拆箱与出库确认各自返回其消息
            data.Db.Seed("spWMS_CreateOutBillData2", TestData.Table(SplitColumns, "1", "", "SO'1", "T1", "X1", "NS1", "NT", "OB1", "OT", "t1"));
            data.Db.Seed("Sys_ParameterDetail", TestData.Table("SysParaValue", "1"));
            // The audit failure is reported at row 3 as the new out bill number followed by the
            // auto-effect-failure message, with ROLLBACK after the audit.
            Assert.Equal(new object[] { "-1", "OB1：自动生效失败" }, Exec2("OutBoxConfrim_Confirm_Second", SplitBoxes()).Tables[0].Rows[3].ItemArray.Take(2));
            Assert.Equal(new[] { "spWMS_AuditBillAuto", "ROLLBACK" }, Tail(3).Take(2));

            data.Db.Seed("ErrorMsg", TestData.Table("ErrorCode,ErrorMsg"));
            // Without a seeded procedure, the WCF confirm returns -1 with the unknown-error-001
            // message ending in :NULL.
            Assert.Equal(new object[] { "-1", "未知错误001:NULL" }, Exec2("WMS_MaterialOutConfirmWCF", TestData.Set(Bills(), BoxLines())).Tables[0].Rows[1].ItemArray);
            Assert.Equal(new[] { "spWMS_CreateOutBillData", "ROLLBACK" }, Tail(2));
            data.Db.Seed("Wms_PickTaskMaster", Bills(), BoxLines());
            ((AlraTia_ScanPublic)data.Module("AlraTia_ScanPublic")).ExecWMS_AutoOutConfirm(data.Conn, new[] { "C01", "S1" });
            Assert.Equal(new[] { "spWMS_CreateOutBillData", "ROLLBACK" }, Tail(3).Take(2));
            // Automatic confirmation has no caller to return to, so the failure goes into a log
            // insert with operator 'Auto', code -1 and the save-failure message.
            Assert.Contains("VALUES ('C01', 'S1', 'Auto', '-1', '保存失败！', getdate())", data.Texts().Last()); // 自动出库确认：失败写入日志

            // The out bill is created, but the audit has no success seed left, so the audit step
            // fails.
            data.Db.Seed("spWMS_CreateOutBillData", TestData.Out("@RetVal", 1), TestData.Table("ErrorCode,OutBillNo,OutBillType", "1", "OB2", "OT"));
            Assert.Equal(new object[] { "-1", "OB2：自动生效失败" }, Exec2("WMS_MaterialOutConfirmWCF", TestData.Set(Bills(), BoxLines())).Tables[0].Rows[1].ItemArray);
            Assert.Equal(new[] { "spWMS_AuditBillAuto", "ROLLBACK" }, Tail(2));

            // A failed wave creation returns -1 with the create-wave-failed message followed by
            // null, then rolls back.
            Assert.Equal(new object[] { "-1", "产生任务波次失败!null" }, AlraTia_ScanPublic.CreateWaveBillOut(data.Conn, "CN", new List<string[]> { new[] { "C01", "SO1", "T1", "M1", "S1", "ST1", "2", "K1", "U1", "P1", "SS1" } }).Tables[0].Rows[0].ItemArray);
            Assert.Equal(new[] { "spWMS_CreateWaveBillOut", "ROLLBACK" }, Tail(2));
        }

        [Fact]
        public void RefusalRows_AreReturned_AndRolledBack()
        {
            foreach (var job in ProcJobs())
            {
                // The procedure returns refusal rows (insufficient stock, frozen location) instead
                // of succeeding.
                data.Db.Seed(job.Item1, TestData.Table("ErrorMsg", "库存不足", "储位冻结"));
                DataSet ds = Exec2(job.Item2, job.Item3);
                // The refusal messages come back as the first table in their original order, and
                // the job rolls back.
                Assert.Equal(new object[] { "库存不足", "储位冻结" }, ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[0]));
                Assert.Equal(new[] { job.Item1, "ROLLBACK" }, Tail(2));
            }

            data.Db.Seed("SplitTime", TestData.Table(SplitColumns));
            // The split procedure refuses the box with code -1 and a box-already-shipped message.
            data.Db.Seed("spWMS_CreateOutBillData2", TestData.Table(SplitColumns, "-1", "箱已出库", "SO'1", "T1", "X1", "", "", "", "", ""));
            int sent = data.Texts().Count;
            DataSet split = Exec2("OutBoxConfrim_Confirm_Second", SplitBoxes());
            Assert.Equal(new object[] { "-1", "箱已出库", "-1", "箱已出库" }, split.Tables[0].Rows.Cast<DataRow>().SelectMany(r => r.ItemArray.Take(2)));
            // Counting only COMMIT and ROLLBACK after this point: the staging COMMIT, then one
            // ROLLBACK for each of the two boxes.
            Assert.Equal(new[] { "COMMIT", "ROLLBACK", "ROLLBACK" }, data.Texts().Skip(sent).Where(t => t == "COMMIT" || t == "ROLLBACK"));
            Assert.EndsWith("'-1' ErrorCode, '箱已出库' ErrorMsg\n", data.Texts().Last());

            data.Db.Seed("ErrorMsg", TestData.Table("ErrorCode,ErrorMsg"));
            // @RetVal -1 together with an error table that says the outbound quantity exceeds the
            // available quantity.
            data.Db.Seed("spWMS_CreateOutBillData", TestData.Out("@RetVal", -1), TestData.Table("ErrorCode,ErrorMsg", "-1", "出库数量 2 大于可出数量 1"));
            DataSet refused = Exec2("WMS_MaterialOutConfirmWCF", TestData.Set(Bills(), BoxLines()));
            // The result holds two identical code-and-message rows.
            Assert.Equal(new object[] { "-1", "出库数量 2 大于可出数量 1", "-1", "出库数量 2 大于可出数量 1" }, refused.Tables[0].Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
            Assert.Equal(new[] { "spWMS_CreateOutBillData", "ROLLBACK" }, Tail(2));

            data.Db.Seed("Wms_PickTaskMaster", Bills(), BoxLines());
            ((AlraTia_ScanPublic)data.Module("AlraTia_ScanPublic")).ExecWMS_AutoOutConfirm(data.Conn, new[] { "C01", "S1" });
            Assert.Equal(new[] { "spWMS_CreateOutBillData", "ROLLBACK" }, Tail(3).Take(2));
            // Automatic confirmation writes the refusal message into its log.
            Assert.Contains("VALUES ('C01', 'S1', 'Auto', '-1', '出库数量 2 大于可出数量 1', getdate())", data.Texts().Last()); // 自动出库确认：拒绝写入日志
        }

        [Fact]
        public void DatabaseException_InTheSavingJobs_ReturnsItsMessage_AndRollsBack()
        {
            foreach (var job in ProcJobs())
            {
                if (job.Item2.EndsWith("WCF")) data.Db.Seed(job.Item1, TestData.Out("@RetVal", 1)); // 第二张源单时出错
                data.Db.SeedError(job.Item1, "死锁");
                Assert.Equal("死锁", Cell(Exec2(job.Item2, job.Item3)));
                Assert.Equal(new[] { job.Item1, "ROLLBACK" }, Tail(2));
            }

            // Database errors are seeded on the detail tables that the confirm and status updates
            // write to.
            data.Db.SeedError("Wms_PickTaskCrStockDetail", "死锁");
            data.Db.SeedError("Wms_PickTaskOutDetail", "死锁");
            foreach (string type in new[] { "WMS_MaterialCrStockConfirm", "WMS_MaterialCrStockConfirmStatus", "WMS_MaterialOutConfirm", "WMS_MaterialOutConfirmStatus" })
            {
                Assert.Equal("死锁", Cell(Exec2(type, TestData.Set(Bills()))));
                // Each update job returns the error text in its first cell and ends with ROLLBACK.
                Assert.Equal("ROLLBACK", data.Texts().Last());
            }

            data.Db.SeedError("spWms_Inv_SyncBillWmsStatus", "死锁");
            // The status sync returns the error text as its string result.
            Assert.Equal("死锁", data.Module("AlraTia_ScanPublic").ExecEspecialOperate(data.Conn, "CN", "WmsUpDateOutBillStatus", new[] { "C01", "SO1", "T1", "9" }));
            Assert.Equal("ROLLBACK", data.Texts().Last());

            data.Db.SeedError("spWMS_DeleteMaterialSowData", "死锁");
            // The sow-data delete lets the exception propagate, but the last command sent before
            // that is still a ROLLBACK.
            Assert.Equal("死锁", Assert.ThrowsAny<Exception>(() => Exec2("WMS_DeleteMaterialSowData", new[] { "C01", "S1", "U1", "P1", "W1", "2", "3" })).Message);
            Assert.Equal("ROLLBACK", data.Texts().Last());
        }

        [Fact]
        public void DatabaseException_InOutConfirmSplitAndWave_ReturnsOrLogsItsMessage()
        {
            // The error text contains an apostrophe.
            data.Db.SeedError("Wms_MaterialOutTranBoxDetail", "死'锁");
            Exec2("OutBoxConfrim_Confirm_Third", new[] { "C01" }, TestData.Set(TestData.Rows("NewSourceBillNo,NewSourceBillType,OutBillNo,OutBillType,SplitTime,SourceBillNo,SourceBillTypeID,BoxCode", 2)));
            // After ROLLBACK, the error comes back through a SELECT whose message literal doubles
            // that apostrophe.
            Assert.Equal(new[] { "ROLLBACK", "SELECT '-1' ErrorCode, '死''锁' ErrorMsg" }, Tail(2));

            data.Db.SeedError("SD_Inv_MoveReqMaster", "死锁");
            foreach (string type in new[] { "OutBoxConfrim_CancelSourceBill", "OutBoxConfrim_FinishSourceBill" })
            {
                Exec2(type, TestData.Set(Bills()));
                // Cancel and finish report the error through a SELECT with code -1.
                Assert.Equal("SELECT '-1' ErrorCode, '死锁' ErrorMsg", data.Texts().Last());
            }

            data.Db.SeedError("spWMS_CreateOutBillData", "死锁");
            data.Db.Seed("Wms_PickTaskMaster", Bills(), BoxLines());
            ((AlraTia_ScanPublic)data.Module("AlraTia_ScanPublic")).ExecWMS_AutoOutConfirm(data.Conn, new[] { "C01", "S1" });
            Assert.Equal("ROLLBACK", Tail(2)[0]);
            // An exception in automatic confirmation is logged with a null code and the exception
            // message.
            Assert.Contains("VALUES  ( 'C01' ,  'S1' , 'Auto' ,  null ,'死锁' ,GETDATE() )", data.Texts().Last());

            data.Db.Seed("SplitTime", TestData.Table(SplitColumns));
            data.Db.SeedError("spWMS_CreateOutBillData2", "死锁");
            DataSet split = Exec2("OutBoxConfrim_Confirm_Second", SplitBoxes());
            // An exception in the split procedure gives code -33 with the unknown-error-002
            // message and the exception text appended, at row index 1.
            Assert.Equal(new object[] { "-33", "未知错误002: 死锁" }, split.Tables[0].Rows[1].ItemArray.Take(2));
            Assert.Equal(new[] { "spWMS_CreateOutBillData2", "ROLLBACK" }, Tail(3).Take(2));

            data.Db.Seed("spWMS_CreateOutBillData2", TestData.Table(SplitColumns, "1", "", "SO'1", "T1", "X1", "NS1", "NT", "OB1", "OT", "t1"));
            data.Db.SeedError("Sys_ParameterDetail", "超时"); // 第二箱：提交之后出错，不再回滚
            split = Exec2("OutBoxConfrim_Confirm_Second", SplitBoxes());
            // The first box's out bill number is still returned even though a later step failed.
            Assert.Equal("OB1", split.Tables[0].Rows[1]["OutBillNo"]);
            Assert.Equal(new[] { "spWMS_CreateOutBillData2", "COMMIT", "SELECT SysParaValue FROM    Sys_ParameterDetail WHERE  CompanyID = 'C01' AND    SysParaCode = 'WM0007'" }, Tail(4).Take(3));

            data.Db.SeedError("spWMS_CreateWaveBillOut", "死锁");
            // A wave exception returns -1 with the create-task-failed message and the exception
            // text.
            Assert.Equal(new object[] { "-1", "产生出货任务失败！死锁" }, AlraTia_ScanPublic.CreateWaveBillOut(data.Conn, "CN", new List<string[]> { new[] { "C01", "SO1", "T1", "M1", "S1", "ST1", "2", "K1", "U1", "P1", "SS1" } }).Tables[0].Rows[0].ItemArray);
            Assert.Equal("ROLLBACK", Tail(2)[0]);
            // The log names company, the line's item 7, the operation name and the bill number.
            Assert.Contains("VALUES ('C01', 'K1', 'CreateOutWaveByBox', 'SO1', '死锁', getdate())", data.Texts().Last());

            data.Db.SeedError("spWMS_AuditBillAuto", "死锁");
            // The audit returns the exception text instead of an empty string.
            Assert.Equal("死锁", AlraTia_ScanPublic.AuditBillAuto(data.Conn, "CN", "C01", "OB1", "OT", "U1"));
            Assert.Equal("ROLLBACK", Tail(2)[0]);
            // The log records company, bill number, operation name and bill type.
            Assert.Contains("VALUES ('C01', 'OB1', 'AuditBillAuto', 'OT', '死锁', getdate())", data.Texts().Last());

            data.Db.Seed("ErrorMsg", TestData.Table("ErrorCode,ErrorMsg")); // 在最后：其后含 ErrorMsg 的查询都由它应答
            int sent = data.Texts().Count;
            // Both bills report the error row, and nothing is committed after this point.
            Assert.Equal(new object[] { "-1", "死锁", "-1", "死锁" }, Exec2("WMS_MaterialOutConfirmWCF", TestData.Set(Bills(), BoxLines())).Tables[0].Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
            Assert.DoesNotContain("COMMIT", data.Texts().Skip(sent));
        }

        [Fact]
        public void DatabaseException_InTheLookUps_GivesNullOrAnErrorRow_OrThrows()
        {
            // One twelve-value array serves every lookup; each lookup reads only the positions it
            // needs.
            string[] p = { "C01", "W1", "d1", "d2", "d3", "d4", "S1", "0", "4", "V1", "S2", "SO1" };
            foreach (string proc in new[] { "spWMS_GetPickTaskCrStockData", "spWMS_GetMaterialSowingData", "spWMS_GetPickTaskOutBox", "spWMS_GetPickTaskOutBox2", "spWMS_BillCancel" }) data.Db.SeedError(proc, "死锁");

            // These lookups differ in how they report errors: the pick-adjustment lookup throws
            // the error.
            Assert.Equal("死锁", Assert.ThrowsAny<Exception>(() => Exec2("WMS_GetPickTaskCrStockData", p)).Message);
            // The sowing and out-box lookups return null.
            Assert.Null(Exec2("WMS_GetMaterialSowingData", p));
            Assert.Null(Exec2("OutBoxConfrim_GetPickTaskOutBox", p));
            Assert.Null(Exec2("OutBoxConfrim_GetPickTaskOutBox2", p));
            // The bill cancel returns code -101 with the error text.
            Assert.Equal(new object[] { "-101", "死锁" }, Exec2("WMS_MaterialOut_BillCancel", p).Tables[0].Rows[0].ItemArray);
        }

        [Fact]
        public void EmptyDataSetParameter_GivesTheDispatchersEmptyResult()
        {
            foreach (string type in new[] { "WMS_MaterialCrStock", "WMS_MaterialCrStockConfirm", "WMS_MaterialCrStockConfirmWCF", "WMS_MaterialCrStockConfirmStatus", "WMS_MaterialSowTask",
                "WMS_MaterialOutConfirm", "WMS_MaterialOutConfirmWCF", "WMS_MaterialOutConfirmStatus", "OutBoxConfrim_GetDetail4Split", "OutBoxConfrim_Confirm_Second",
                "OutBoxConfrim_CancelSourceBill", "OutBoxConfrim_FinishSourceBill" })
            {
                // Each of these operations, given a DataSet with no tables, returns a DataSet with
                // no tables.
                Assert.Empty(Exec2(type, new DataSet()).Tables);
            }
            // The split-link operation returns null for an empty DataSet, as it does on success.
            Assert.Null(data.Module("AlraTia_ScanPublic").ExecEspecialOperate2(data.Conn, "CN", "OutBoxConfrim_Confirm_Third", new[] { "C01" }, new DataSet()));
            data.Db.Seed("SplitTime", TestData.Table(SplitColumns));
            // Bills() lacks the split columns, so the split returns code -31 with the
            // parameter-error message.
            Assert.Equal(new object[] { "-31", "参数错误" }, Exec2("OutBoxConfrim_Confirm_Second", TestData.Set(Bills())).Tables[0].Rows[0].ItemArray.Take(2));
            // Only one command is sent in total, the split result template, before the parameter
            // check stops the run.
            Assert.Single(data.Texts());
        }
    }
}
