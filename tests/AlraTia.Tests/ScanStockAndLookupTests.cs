/*
 * Exercises the scan module's special operations by name through a shared test harness and checks
 * their outputs. For each operation, the tests check the exact SQL texts the module sends, the
 * positional parameters it binds and whether the work ends in COMMIT or ROLLBACK. Each test seeds
 * canned answers on `data.Db` before the call, runs the operation through the `Op`/`Op2` wrappers
 * or a static helper, and then reads the recorded command log through `Texts`, `Last` and `P`.
 * Success cases come first, grouped by feature region. The final region replays the save
 * operations against an unset return value, refusal rows, database errors and empty input.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using LgcPUB;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlraTia.Tests
{
    /// <summary>
    /// 作业 2.10–2.19：AlraTia_ScanPublic 的移位、装箱单与调码、工作组、直发快递、任务与库存查询、调仓、拣货推送、POS、用户参数
    /// </summary>
    public class ScanStockAndLookupTests
    {
        /// <summary>
        /// xUnit builds a new instance of the test class for every test, so each test gets its own
        /// `TestData` with a fresh command log and fresh seeds. That is why
        /// `EmptyParameters_SendNothing` can assert an empty log at the end.
        /// </summary>
        private readonly TestData data = new TestData();
        /// <summary>
        /// Resolves the module by name on every access rather than caching it. Tests that need the
        /// string-returning overload with a `DataSet` call `M` directly.
        /// </summary>
        private Lgc_Bill_Base M { get { return data.Module("AlraTia_ScanPublic"); } }

        /// <summary>
        /// The fixed `"CN"` is the second argument of every call. It reappears among the bound
        /// parameters of many procedures, usually near the end, so the expected arrays below
        /// include it.
        /// </summary>
        private string Op(string option, params string[] args) { return M.ExecEspecialOperate(data.Conn, "CN", option, args); }
        /// <summary>
        /// Three `Op2` overloads select the module's args-only, `DataSet`-only and
        /// args-plus-`DataSet` entry points. A bare `null` must be cast to `DataSet` (as
        /// `ChkPOSConnect` does) to choose the second one.
        /// </summary>
        private DataSet Op2(string option, params string[] args) { return M.ExecEspecialOperate2(data.Conn, "CN", option, args); }
        private DataSet Op2(string option, DataSet ds) { return M.ExecEspecialOperate2(data.Conn, "CN", option, ds); }
        private DataSet Op2(string option, string[] args, DataSet ds) { return M.ExecEspecialOperate2(data.Conn, "CN", option, args, ds); }
        /// <summary>
        /// Returns the bound parameter values of the recorded command found by `text`, in binding
        /// order. The expected arrays are therefore positional: a swapped argument fails the
        /// comparison even when the same values are present.
        /// </summary>
        private object[] P(string text) { return data.Params(text).Values.ToArray(); }
        /// <summary>
        /// Most recent command text sent. After a save this is usually `COMMIT` or `ROLLBACK`, or a
        /// trailing log insert.
        /// </summary>
        private string Last { get { return data.Texts().Last(); } }

        /// <summary>
        /// 两行数据：每列的值为 列名+行号；numbers 中的列为 行号.5
        /// </summary>
        private static DataTable Two(string columns, string numbers = "")
        {
            // Builds two rows in which every cell is its column name plus the row number, for
            // example `StorerID1` and `StorerID2`. Each value is then traceable to its row and
            // column in the generated SQL.
            DataTable t = TestData.Rows(columns, 2);
            // With the default `numbers` of `""`, `Split` yields a single empty entry that the
            // filter drops, so no column is overwritten.
            foreach (string c in numbers.Split(',').Where(c => c != ""))
            {
                // The decimal values `1.5` and `2.5` make it visible whether the module binds a
                // numeric column as a parameter, inlines it unquoted, or quotes it like text.
                t.Rows[0][c] = "1.5";
                t.Rows[1][c] = "2.5";
            }
            return t;
        }

        /// <summary>
        /// Shared row fixtures used both by the success tests and by `Saves()`. Each test instance
        /// rebuilds them, so no seed or mutation carries across tests. `DwUpQty` is the only
        /// numeric column here.
        /// </summary>
        private readonly DataSet MoveRows = TestData.Set(Two("CompanyID,StockID,PersonnelID,Operator,OperType,StorerID,MaterialID,MaterialCode,MaterialShortName,SizeID,DwUpQty,NewStorerID", "DwUpQty"));
        private readonly DataSet GroupRows = TestData.Set(Two("CompanyID,BillNo,TaskType,StockID,GrpPersonnelID,PersonnelID,SourceBillNo,SourceBillTypeID,Operator,IsAllProc,IsCust"));
        private readonly DataSet MvCnRows = TestData.Set(Two("CompanyID,BillNo,SourceBillNo,SourceBillTypeID,StorerID,StorerCode,BoxID,BoxCode,MaterialID,MaterialCode,MaterialShortName,SizeID,SizeName,BarCode,ConfirmQty,StockID,PersonnelID,Operator"));
        /// <summary>
        /// The pick-list save takes two tables: detail rows with profit/loss quantities, and
        /// per-size rows linked to them by `Sequence`.
        /// </summary>
        private readonly DataSet PLRows = TestData.Set(
            Two("CompanyID,BillNo,BillTypeID,Operator,StockID,CheckDate,ManualBillNo,Sequence,AdjustType,MaterialID,MaterialCode,MaterialShortName,UnitID,ProfitQty,LossQty,Remark", "ProfitQty,LossQty"),
            Two("Sequence,MaterialID,SizeID,Qty", "Qty"));

        #region 2.10 储位移动
        [Fact]
        public void UpdateStorerMove_LoadsTheMoveRowsThenRunsTheProcFromTheFirstRow_AndCommits()
        {
            data.Db.Seed("spWMS_UpdateStorerMove", TestData.Out("@RetVal", 1));

            Op2("WMS_UpdateStorerMove", MoveRows);

            List<string> texts = data.Texts();
            Assert.StartsWith(" Create Table #MasterStorerMove(", texts[0]);
            Assert.StartsWith(" Insert into #MasterStorerMove(StorerID,MaterialID,MaterialCode,MaterialShortName,SizeID,Qty,NewStorerID)  Select 'StorerID1','MaterialID1'  ,'MaterialCode1','MaterialShortName1','SizeID1',@DwUpQty0,'NewStorerID1' Insert into", texts[1]);
            Assert.EndsWith("Select 'StorerID2','MaterialID2'  ,'MaterialCode2','MaterialShortName2','SizeID2',@DwUpQty1,'NewStorerID2'", texts[1]);
            Assert.Equal(new object[] { "1.5", "2.5" }, P(texts[1]));
            // Exactly four commands in order: create temp table, the combined insert, the
            // procedure, then `COMMIT`.
            Assert.Equal(new[] { "spWMS_UpdateStorerMove", "COMMIT" }, texts.Skip(2));
            // Header values for the procedure come only from the first row (`CompanyID1`,
            // `StockID1`, ...). The second row contributes only to the temp table.
            Assert.Equal(new object[] { -1, "CN", "CompanyID1", "StockID1", "PersonnelID1", "Operator1", "OperType1" }, P("spWMS_UpdateStorerMove"));
        }

        [Fact]
        public void UpdateStorerMove2_LoadsTheSizesThenMovesByTheArguments_AndCommits()
        {
            // Seeds both a successful `@RetVal` and a result table; the module hands that table
            // back as the first table of the result.
            data.Db.Seed("spWMS_UpdateStorerUpDownDetail", TestData.Out("@RetVal", 1), TestData.Table("Msg", "ok"));

            DataSet result = Op2("WMS_UpdateStorerMove2", new[] { "C01", "ST1", "S1", "S2", "1", "P1", "U1" }, TestData.Set(Two("MaterialID,SizeID,Qty", "Qty")));

            Assert.Equal("ok", result.Tables[0].Rows[0][0]);
            // The temp table declares `Qty int`, yet each row is inserted as the Unicode string
            // `N'1.5'`, leaving the conversion to the database. One insert command is sent per
            // row.
            Assert.Equal(new[]
            {
                " CREATE TABLE #StorerInvMove( MaterialID VARCHAR(60) not null, SizeID VARCHAR(60)  not null, Qty int  not null)",
                "Insert Into #StorerInvMove (MaterialID, SizeID, Qty) Values(N'MaterialID1', N'SizeID1', N'1.5') ",
                "Insert Into #StorerInvMove (MaterialID, SizeID, Qty) Values(N'MaterialID2', N'SizeID2', N'2.5') ",
                "spWMS_UpdateStorerUpDownDetail", "COMMIT"
            }, data.Texts());
            // The seven arguments are bound in the order given, followed by the `-1` `@RetVal`.
            Assert.Equal(new object[] { "C01", "ST1", "S1", "S2", "1", "P1", "U1", -1 }, P("spWMS_UpdateStorerUpDownDetail"));
        }

        [Fact]
        public void GetStorerMoveHelp_PassesTheRowsAsSqlAndTheMoveType()
        {
            data.Db.Seed("spWMS_GetStorerMoveHelp", TestData.Table("StorerCode", "A-01", "A-02"));

            DataSet result = Op2("WMS_GetStorerMoveHelp", TestData.Set(Two("CompanyID,StockID,MaterialID,SizeID,MoveOperType")));

            Assert.Equal(2, result.Tables[0].Rows.Count);
            object[] sent = P("spWMS_GetStorerMoveHelp");
            // Here the row SQL is not run as its own command but passed as the procedure's first
            // parameter. It ends with the second row's insert into `#MaterialTable`.
            Assert.EndsWith("'SizeID1' SizeID Insert Into #MaterialTable(CompanyID, StockID, MaterialID, SizeID)  Select 'CompanyID2' CompanyID ,'StockID2' StockID ,  'MaterialID2' MaterialID ,'SizeID2' SizeID", (string)sent[0]);
            // After the SQL come `-1`, `"CN"`, then `MoveOperType` and `CompanyID` from the first
            // row, with the move type ahead of the company.
            Assert.Equal(new object[] { -1, "CN", "MoveOperType1", "CompanyID1" }, sent.Skip(1));
        }

        [Fact]
        public void InvStorerMove2_LoadsTheConfirmedQuantitiesAndMoves_ReturnsOne()
        {
            // `MC'1` carries a quote to check doubling, and `ConfirmQty` values `"2"` and `"1.5"`
            // are expected unquoted in the insert.
            DataTable rows = TestData.Table("MaterialID,MaterialCode,SizeID,SizeName,ConfirmQty", "M1", "MC'1", "Z1", "S", "2", "M2", "MC2", "Z2", "M", "1.5");

            // The option name is the procedure name itself. It returns `"1"` with no `@RetVal`
            // seeded, so this path's result does not depend on a return value.
            Assert.Equal("1", M.ExecEspecialOperate(data.Conn, "CN", "spWMS_Inv_StorerMove2", new[] { "C01", "ST1", "S1", "S2", "2", "P1", "U1", "W1" }, TestData.Set(rows)));

            List<string> texts = data.Texts();
            Assert.Contains("Create Table #StorerInvMove(", texts[0]);
            Assert.Equal("Insert Into #StorerInvMove(MaterialID,MaterialCode,SizeID,SizeName,Qty) Values ('M1','MC''1','Z1','S',2)", texts[1]);
            Assert.Equal("Insert Into #StorerInvMove(MaterialID,MaterialCode,SizeID,SizeName,Qty) Values ('M2','MC2','Z2','M',1.5)", texts[2]);
            Assert.Equal(new[] { "spWMS_Inv_StorerMove2", "COMMIT" }, texts.Skip(3));
            Assert.Equal(new object[] { "C01", "ST1", "S1", "S2", "2", "P1", "U1", "W1" }, P("spWMS_Inv_StorerMove2"));
        }

        [Fact]
        public void ReCheckBoxMaster_LoadsTheBoxRowsAndUpdatesTheRecheck_ReturnsEmpty()
        {
            // Success here is an empty string rather than `"1"`. `texts[1]` holds the first row's
            // insert, so checking `texts[2]` confirms one command per row, with `RecQty` inserted
            // as a string.
            Assert.Equal("", M.ExecEspecialOperate(data.Conn, "CN", "Wms_ReCheckBoxMaster", new[] { "C01", "U1" }, TestData.Set(Two("BoxCode,BillNo,MaterialID,SizeID,RecQty"))));

            List<string> texts = data.Texts();
            Assert.StartsWith("CREATE TABLE #TMP(BoxCode", texts[0]);
            Assert.Equal("Insert Into #TMP (BoxCode, BillNo, MaterialID, SizeID, RecQty) Values(N'BoxCode2', N'BillNo2', N'MaterialID2', N'SizeID2', N'RecQty2') ", texts[2]);
            Assert.Equal(new[] { "spWMS_UpdateRecCheckDetail", "COMMIT" }, texts.Skip(3));
            // Only the two call arguments reach `spWMS_UpdateRecCheckDetail`; `"CN"` is not bound.
            Assert.Equal(new object[] { "C01", "U1" }, P("spWMS_UpdateRecCheckDetail"));
        }

        [Fact]
        public void MaterialStorerMvCn_PassesThePickRowsAsSql_AndCommits()
        {
            data.Db.Seed("spWMS_MaterialStorerMvCn", TestData.Out("@RetVal", 1));

            Op2("WMS_MaterialStorerMvCn", MvCnRows);

            Assert.Equal(new[] { "spWMS_MaterialStorerMvCn", "COMMIT" }, data.Texts());
            object[] sent = P("spWMS_MaterialStorerMvCn");
            // As with the move help, the rows travel as SQL inside the first parameter.
            // `ConfirmQty` is quoted and renamed to `Qty` in the select list.
            Assert.Contains("Select 'CompanyID2' CompanyID ,'BillNo2' BillNo ,  'SourceBillNo2' SourceBillNo", (string)sent[0]);
            Assert.EndsWith(" 'SizeID2' SizeID ,'SizeName2' SizeName, 'BarCode2' BarCode ,'ConfirmQty2' Qty ", (string)sent[0]);
            Assert.Equal(new object[] { -1, "CN", "CompanyID1", "StockID1", "PersonnelID1", "Operator1" }, sent.Skip(1));
        }
        #endregion

        #region 2.11 装箱单与调码
        [Fact]
        public void CheckCreatePLBill_IsOneOnlyWhenTheProcAnswersOne()
        {
            // Two answers are seeded under the same key, and the successive calls below get `"1"`
            // and then `"0"`, so seeds for one key are consumed in order.
            data.Db.Seed("spWMS_CheckPYPKBill", TestData.Table("R", "1"));
            data.Db.Seed("spWMS_CheckPYPKBill", TestData.Table("R", "0"));

            Assert.Equal("1", Op("WMS_CheckCreatePLBillWCF", "C01", "B1", "T1", "2"));
            // Unlike most saves, `"CN"` is appended last here and no `@RetVal` is bound.
            Assert.Equal(new object[] { "C01", "B1", "T1", "2", "CN" }, P("spWMS_CheckPYPKBill"));
            Assert.Equal("0", Op("WMS_CheckCreatePLBillWCF", "C01", "B1", "T1", "2"));
        }

        [Fact]
        public void CreatePLBill_LoadsDetailAndSizeRowsThenCreatesFromTheFirstRow_AndCommits()
        {
            data.Db.Seed("spWMS_CreatePYPKBill", TestData.Out("@RetVal", 1));

            Op2("WMS_CreatePLBillWCF", PLRows);

            List<string> texts = data.Texts();
            // All detail and size inserts for the pick list go into one command text. `ProfitQty`,
            // `LossQty` and `Qty` appear as bare numbers (`2.5`), not quoted.
            Assert.Contains(" Select 'Sequence2' Sequence ,'AdjustType2' AdjustType,'MaterialID2' MaterialID ,  'MaterialCode2' MaterialCode ,  'MaterialShortName2' MaterialShortName ,  'UnitID2' UnitID ,2.5 ProfitQty ,2.5 LossQty , 'Remark2' Remark ", texts[0]);
            Assert.EndsWith(" Insert Into #Wms_SizeAdjustSize(Sequence, MaterialID, SizeID, Qty)  Select 'Sequence2' Sequence ,'MaterialID2' MaterialID ,'SizeID2' SizeID,2.5 Qty ", texts[0]);
            // Four inserts: two detail rows plus two size rows. `Split` on the marker gives one
            // more piece than occurrences, hence the `- 1`.
            Assert.Equal(4, texts[0].Split("Insert Into").Length - 1);
            Assert.Equal(new[] { "spWMS_CreatePYPKBill", "COMMIT" }, texts.Skip(1));
            // Header values come from the first detail row. `"CN"` sits sixth, between `StockID`
            // and `CheckDate`, and `@RetVal` is last.
            Assert.Equal(new object[] { "CompanyID1", "BillNo1", "BillTypeID1", "Operator1", "StockID1", "CN", "CheckDate1", "ManualBillNo1", -1 }, P("spWMS_CreatePYPKBill"));
        }

        [Fact]
        public void SizeAdjustPLStatus_SetsTheAdjustStatusToTwo_AndCommits()
        {
            // Uses the params-string overload. `B'1` checks quote doubling in the inline `WHERE`.
            Op2("WMS_SizeAdjustPLStatus", "C01", "B'1");

            // A direct update with no procedure. The `AdjustStatus = '1'` guard means only bills
            // in status 1 move to status 2.
            Assert.Equal(new[] { " Update Wms_Inv_SizeAdjustMaster Set AdjustStatus  = '2'  Where CompanyID = 'C01' and BillNo = 'B''1' and  AdjustStatus  = '1' ", "COMMIT" }, data.Texts());
        }

        [Fact]
        public void UpdateSizeAdjustStorer_RunsTheAdjustProc_AndCommits()
        {
            data.Db.Seed("spWMS_UpdateInvSizeAdjust", TestData.Out("@RetVal", 1));

            // All four arguments pass through in order, followed by `"CN"` and `-1`.
            Op2("WMS_UpdateSizeAdjustStorer", "C01", "B1", "U1", "2");

            Assert.Equal(new[] { "spWMS_UpdateInvSizeAdjust", "COMMIT" }, data.Texts());
            Assert.Equal(new object[] { "C01", "B1", "U1", "2", "CN", -1 }, P("spWMS_UpdateInvSizeAdjust"));
        }
        #endregion

        #region 2.12 工作组与人员
        [Fact]
        public void SavePersGroupInfo_PassesTheGroupRowsAsSqlWithTheGroupLeader_AndCommits()
        {
            data.Db.Seed("spWMS_SavePersGroupInfo", TestData.Out("@RetVal", 1));

            Op2("WMS_SavePersGroupInfo", GroupRows);

            Assert.Equal(new[] { "spWMS_SavePersGroupInfo", "COMMIT" }, data.Texts());
            object[] sent = P("spWMS_SavePersGroupInfo");
            // The group rows are passed as SQL in the first parameter. `IsAllProc`, `IsCust` and
            // `Operator` are absent from the temp insert.
            Assert.EndsWith(" Insert Into #TmpPersonGroupData(CompanyID,BillNo,TaskType,StockID,GrpPersonnelID,PersonnelID,SourceBillNo,SourceBillTypeID)  Select 'CompanyID2' CompanyID ,'BillNo2' BillNo ,  'TaskType2' TaskType ,  'StockID2' StockID ,  'GrpPersonnelID2' GrpPersonnelID , 'PersonnelID2' PersonnelID ,'SourceBillNo2' SourceBillNo , 'SourceBillTypeID2' SourceBillTypeID ", (string)sent[0]);
            // Those three values are instead bound as separate parameters, taken from the first
            // row along with company, stock and group leader.
            Assert.Equal(new object[] { -1, "CN", "CompanyID1", "StockID1", "GrpPersonnelID1", "Operator1", "IsAllProc1", "IsCust1" }, sent.Skip(1));
        }

        [Fact]
        public void SaveBatchSelPersGroupInfo_PassesTheBillSqlAndOperator_AndCommits()
        {
            data.Db.Seed("spWMS_SaveBatchSelPersGroupInfo", TestData.Out("@RetVal", 1));

            // The third argument is already SQL; it is forwarded unchanged as the procedure's
            // second parameter, ahead of the operator.
            Op2("WMS_SaveBatchSelPersGroupInfo", "C01", "U1", "Insert Into #Bill Select 'B1'");

            Assert.Equal(new[] { "spWMS_SaveBatchSelPersGroupInfo", "COMMIT" }, data.Texts());
            Assert.Equal(new object[] { "C01", "Insert Into #Bill Select 'B1'", "U1", "CN", -1 }, P("spWMS_SaveBatchSelPersGroupInfo"));
        }

        [Fact]
        public void GroupAndPersonnelLookups_PassTheArgumentsInTheirPlaces()
        {
            // Seeded under the table name the query reads. The code `P'01` checks that the quote
            // survives into the result and is doubled in the query.
            data.Db.Seed("Bas_Personnel", TestData.Table("PersonnelCode", "P'01"));

            Assert.Equal("P'01", Op2("Personnel", "C01", "P'01").Tables[0].Rows[0][0]);
            // The personnel lookup is an inline join to the stock table filtered by company and
            // personnel code.
            Assert.Equal(" Select a.PersonnelID,a.PersonnelCode,a.PersonnelName,b.StockID,b.StockCode,b.StockName,a.IsStocker  From Bas_Personnel a  Inner Join Bas_Stock b On  a.CompanyID = b.CompanyID and a.StockID = b.StockID  Where a.CompanyID = 'C01' and a.PersonnelCode = 'P''01' ", Last);

            // Nine arguments map one-to-one onto the procedure, with `"CN"` appended as the tenth.
            Op2("WMS_GetPersGroupInfo", "C01", "B1", "ST1", "SB1", "SBT", "G1", "U1", "TT", "BT");
            Assert.Equal(new object[] { "C01", "B1", "ST1", "SB1", "SBT", "G1", "U1", "TT", "BT", "CN" }, P("spWMS_GetPersGroupInfo"));
            Op2("WMS_GetBatchSelPersGroupInfo", "C01", "B1", "D1", "D2", "D3", "D4", "ST1", "U1");
            Assert.Equal(new object[] { "C01", "B1", "D1", "D2", "D3", "D4", "ST1", "U1", "CN" }, P("spWMS_GetBatchSelPersGroupInfo"));
        }
        #endregion

        #region 2.13 门店直发快递
        [Fact]
        public void GetBatchShopToExpressInfo_PassesShopCustomerAndOperator()
        {
            data.Db.Seed("spWMS_GetBatchShopToExpressInfo", TestData.Table("ShopID", "SH1"));

            Assert.Equal("SH1", Op2("WMS_GetBatchShopToExpressInfo", "C01", "SH1", "V1", "U1").Tables[0].Rows[0][0]);
            Assert.Equal(new object[] { "C01", "SH1", "V1", "U1", "CN" }, P("spWMS_GetBatchShopToExpressInfo"));
        }

        [Fact]
        public void SaveBatchShopToExpressInfo_PassesTheBillSqlAndOperator_CommitsAndReturnsTheProcsAnswer()
        {
            data.Db.Seed("spWMS_SaveBatchShopToExpressInfo", TestData.Out("@RetVal", 1), TestData.Table("ErrorCode", "1"));

            Assert.Equal("1", Op2("WMS_SaveBatchShopToExpressInfo", "C01", "U1", "Insert Into #Bill Select 'B1'").Tables[0].Rows[0][0]);

            Assert.Equal(new[] { "spWMS_SaveBatchShopToExpressInfo", "COMMIT" }, data.Texts());
            Assert.Equal(new object[] { "C01", "Insert Into #Bill Select 'B1'", "U1", "CN", -1 }, P("spWMS_SaveBatchShopToExpressInfo"));
        }
        #endregion

        #region 2.14 任务查询
        [Fact]
        public void TaskLookups_CallTheirProcsWithTheArgumentsInTheirPlaces()
        {
            // Local helper: run the option, require that the last command is exactly the named
            // procedure, then compare its bound parameters.
            void Check(string option, string[] args, string proc, params object[] sent)
            {
                Op2(option, args);
                Assert.Equal(proc, Last);
                Assert.Equal(sent, P(proc));
            }
            data.Db.Seed("spWMS_GetTaskProjectBillNo", TestData.Table("BillNo", "W1", "W2"));
            Assert.Equal(2, Op2("WMS_GetTaskProjectBillNo", "C01", "BT", "P1", "ST1").Tables[0].Rows.Count);
            Assert.Equal(new object[] { "C01", "BT", "P1", "ST1", "CN" }, P("spWMS_GetTaskProjectBillNo"));
            // `WMS_GetPickTaskCheckData` reuses `spWMS_GetTaskProjectBillNo`; the new argument
            // values show its parameters came from this call.
            Check("WMS_GetPickTaskCheckData", new[] { "C01", "BT2", "P2", "ST2" }, "spWMS_GetTaskProjectBillNo", "C01", "BT2", "P2", "ST2", "CN");
            Check("WMS_GetTaskProjectSourceBillNo", new[] { "C01", "W1", "BT", "P1", "SS1", "1", "ST1" }, "spWMS_GetTaskProjectSourceBillNo", "C01", "W1", "BT", "P1", "SS1", "1", "ST1", "CN");
            // Five arguments fill a seven-parameter procedure: the two slots after `P1` are sent
            // as empty strings, and `ST1` moves to the seventh place.
            Check("WMS_GetCheckSourceBillNo", new[] { "C01", "W1", "BT", "P1", "ST1" }, "spWMS_GetTaskProjectSourceBillNo", "C01", "W1", "BT", "P1", "", "", "ST1", "CN");
            Check("WMS_GetTaskProjectSourceBillNo2", new[] { "C01", "ST1", "BT", "P1" }, "spWMS_GetTaskProjectSourceBillNo2", "C01", "ST1", "BT", "P1", "CN");
            Check("WMS_GetScanTaskSearchData", new[] { "C01", "W1", "BT", "SB1", "SBT", "BX1", "M1", "ST1" }, "spWMS_GetScanTaskSearchData", "C01", "W1", "BT", "SB1", "SBT", "BX1", "M1", "ST1", "CN");
            Check("WMS_GetTaskSourceBillNoAll", new[] { "C01", "ST1", "P1", "BT" }, "spWMS_GetTaskSourceBillNoAll", "C01", "ST1", "P1", "BT", "CN");

            data.Db.Seed("wms_picktaskstockcheckperson", TestData.Table("StorerID,Qty", "S1", "3"));
            // Called as a static method with the connection directly. `W'1` checks that the bill
            // number is quote-doubled in the inline `WHERE`.
            Assert.Equal("S1", AlraTia_ScanPublic.GetCheckTaskDetail(data.Conn, new[] { "C01", "W'1", "P1" }).Rows[0][0]);
            Assert.Contains("WHERE a.CompanyID = 'C01' AND a.BillNo = 'W''1'  AND a.PersonnelID = 'P1'", Last);
        }

        [Fact]
        public void SetFinishedTask_RunsTheFinishProc_AndCommits()
        {
            data.Db.Seed("spWMS_SetFinishedTask", TestData.Out("@RetVal", 1));

            Op2("WMS_SetFinishedTask", "C01", "W1", "SB1", "SBT", "P1", "1");

            Assert.Equal(new[] { "spWMS_SetFinishedTask", "COMMIT" }, data.Texts());
            Assert.Equal(new object[] { "C01", "W1", "SB1", "SBT", "P1", "1", "CN", -1 }, P("spWMS_SetFinishedTask"));
        }

        [Fact]
        public void GetTaskDetail_FindsTheSowingStorerOfCompanyAndStock_ThenCalculatesThePickDetailOfTheSourceBill()
        {
            // The first query looks up the sowing storer; its `StorerID` (`SOW1`) is fed into the
            // temp bill list used by the pick calculation.
            data.Db.Seed("Wms_Bas_Storer", TestData.Table("StorerID", "SOW1"));
            data.Db.Seed("spWMS_ProjectCalcPickDetail", TestData.Table("MaterialID,Qty", "M1", "2"));

            // Arguments: company, stock, a comma-separated list passed as one string, `A1`, then
            // the source bill and its type.
            DataTable detail = AlraTia_ScanPublic.GetTaskDetail(data.Conn, "CN", new[] { "C01", "ST1", "1,2", "A1", "SB1", "SBT" });

            Assert.Equal("M1", detail.Rows[0][0]);
            List<string> texts = data.Texts();
            // The storer query is fixed to `ExtentCode = '3'` for the given company and stock.
            Assert.Contains("WHERE CompanyID = 'C01' AND StockID = 'ST1' AND ExtentCode = '3'", texts[0]);
            // `texts[2]` is the single `#BillList` row built from arguments 5 and 6 plus the
            // storer found above.
            Assert.Equal("Insert Into #BillList (BillNo, BillTypeID, SowingStorerID) Values(N'SB1', N'SBT', N'SOW1') ", texts[2]);
            // Only the first four arguments reach the calculation procedure; neither `"CN"` nor
            // the bill pair is bound.
            Assert.Equal(new object[] { "C01", "ST1", "1,2", "A1" }, P("spWMS_ProjectCalcPickDetail"));
        }
        #endregion

        #region 2.15 库存查询
        [Fact]
        public void StockLookups_QueryByTheArgumentsInTheirPlaces()
        {
            data.Db.Seed("SD_Mat_Material", TestData.Table("MaterialID,StorerQty", "M1", "5"));
            // These stock lookups use real SQL parameters (`@StorerCode`, `@StorerID`) rather than
            // inlined literals, so `P(Last)` returns the three argument values.
            Assert.Equal("M1", Op2("GetStorerInvByStorerCode", "C01", "ST1", "A-01").Tables[0].Rows[0][0]);
            Assert.Contains("AND    e.StorerCode = @StorerCode", Last);
            Assert.Equal(new object[] { "C01", "ST1", "A-01" }, P(Last));
            Op2("GetStorerInvByStorerID", "C01", "ST1", "S1");
            Assert.Contains("AND    d.StorerID = @StorerID", Last);
            Assert.Equal(new object[] { "C01", "ST1", "S1" }, P(Last));
            // `GetStorerInvBySize` is static and answers from the same seeded table, yielding its
            // single row.
            Assert.Single(AlraTia_ScanPublic.GetStorerInvBySize(data.Conn, new[] { "C01", "ST1", "A-02" }).Tables[0].Rows);
            Assert.Equal(new object[] { "C01", "ST1", "A-02" }, P(Last));

            Op2("StorerInvQuery", "C01", "ST1", "A-0'1", "BC1");
            // `StorerInvQuery` instead inlines the values into a variable-assigning `SELECT`, with
            // the quote in `A-0'1` doubled. Removing `\r` makes the comparison independent of
            // line-ending style.
            Assert.Contains("SELECT @CompanyID   = 'C01',\n       @StockID     = 'ST1',\n       @StorerCode  = 'A-0''1',\n       @BarCode     = 'BC1'", Last.Replace("\r", ""));
            // The storer code is also used as a `LIKE` prefix, so `A-0'1` matches any code
            // starting with it.
            Assert.Contains("StorerCode LIKE 'A-0''1%'", Last);

            Op2("SearchWmsAdjustLog", "1", "D1", "D2", "A-01", "A-02", "P1", "M1", "Z1", "C01", "ST1");
            // Ten arguments go to `spWMS_StorerMoveLog` in the order given, without `"CN"`.
            Assert.Equal(new object[] { "1", "D1", "D2", "A-01", "A-02", "P1", "M1", "Z1", "C01", "ST1" }, P("spWMS_StorerMoveLog"));
        }

        [Fact]
        public void CheckStorerInv_LoadsTheCountedRowsThenComparesWithStock()
        {
            data.Db.Seed("spWMS_CheckStorerInv", TestData.Table("StorerID,DifQty", "S1", "-1"));
            DataTable rows = TestData.Table("StorerID,MaterialID,SizeID,Qty", "S1", "M'1", "Z1", "2", "S2", "M2", "Z2", "3");

            DataSet result = Op2("Comm_CheckStorerInv", new[] { "C01", "U1" }, TestData.Set(rows));

            Assert.Equal("-1", result.Tables[0].Rows[0]["DifQty"]);
            List<string> texts = data.Texts();
            Assert.StartsWith("CREATE TABLE #StorerInvCheck(", texts[0]);
            // Both counted rows are concatenated into one command; `Qty` is inserted quoted
            // (`'2'`) and the `M'1` quote is doubled.
            Assert.Equal("INSERT INTO #StorerInvCheck(StorerID, MaterialID, SizeID, Qty)\n                         VALUES ('S1', 'M''1', 'Z1', '2')"
                + "INSERT INTO #StorerInvCheck(StorerID, MaterialID, SizeID, Qty)\n                         VALUES ('S2', 'M2', 'Z2', '3')", texts[1].Replace("\r", ""));
            // The comparison procedure gets company, user and `"CN"`; the seeded `DifQty` of `-1`
            // comes back in the result.
            Assert.Equal(new object[] { "C01", "U1", "CN" }, P("spWMS_CheckStorerInv"));
        }

        [Fact]
        public void GetOutBillSize_GetsTheOutDetailOfTheMoveBills_OnlyForItsOptionType()
        {
            data.Db.Seed("spWms_Inv_GetTaskOutDetail", TestData.Table("MaterialID,Qty", "M1", "4"));

            DataSet sizes = AlraTia_ScanPublic.GetOutBillSize(data.Conn, "CN", "GetOutBillSize", new[] { "C01", "MB1,MB2" });

            Assert.Equal("M1", sizes.Tables[0].Rows[0][0]);
            // The move bill list `"MB1,MB2"` goes whole into the fourth parameter. The integer `1`
            // is second, and the remaining slots are empty strings.
            Assert.Equal(new object[] { "C01", 1, "", "MB1,MB2", "", "" }, P("spWms_Inv_GetTaskOutDetail"));
            // Any other option name yields `null` without touching the database; the single
            // recorded text proves only the first call sent a command.
            Assert.Null(AlraTia_ScanPublic.GetOutBillSize(data.Conn, "CN", "Other", new[] { "C01", "MB1" }));
            Assert.Single(data.Texts());
        }
        #endregion

        #region 2.16 调仓
        [Fact]
        public void TransferCheckStorerInv_LoadsTheBoxCodesAndChecksStockOfCompanyAndStock()
        {
            data.Db.Seed("Wms_MaterialBoxMaster", TestData.Table("MaterialID,SizeID,Qty", "M1", "Z1", "6"));

            DataSet result = Op2("MaterialTransferStock_CheckStorerInv", new[] { "C01", "ST1" }, TestData.Set(TestData.Table("BoxCode", "BX1", "BX2")));

            Assert.Equal("6", result.Tables[0].Rows[0]["Qty"]);
            List<string> texts = data.Texts();
            // One `#TMPBoxCode` insert per box row, after the create. The stock query then filters
            // on company, stock and positive `Qty`.
            Assert.Equal(new[] { "CREATE TABLE #TMPBoxCode(BoxCode VARCHAR(40))", "Insert Into #TMPBoxCode (BoxCode) Values(N'BX1') ", "Insert Into #TMPBoxCode (BoxCode) Values(N'BX2') " }, texts.Take(3));
            Assert.Contains("WHERE B.CompanyID = 'C01' AND B.StockID = 'ST1' AND C.Qty > 0", texts[3]);
            // The read-only check still finishes with `COMMIT`.
            Assert.Equal("COMMIT", texts[4]);
        }

        [Fact]
        public void CreateMoveReqBill_LoadsTheQuantities_ReturnsTheNewBillNo_AndCommits()
        {
            // The new bill number arrives through the `@BillNo` output parameter. The result
            // exposes it as a `BillNo` column.
            data.Db.Seed("spWMS_CreateMoveReqBill2", TestData.Out("@BillNo", "MR001"));

            DataSet result = Op2("MaterialTransferStock_CreateMoveReqBill", new[] { "C01", "MB", "U1", "OS1", "IS1", "" }, TestData.Set(Two("MaterialID,SizeID,Qty")));

            Assert.Equal("MR001", result.Tables[0].Rows[0]["BillNo"]);
            // `Qty` is declared `INT` but inserted as the string `N'Qty1'`; this run only checks
            // the command shape, not conversion.
            Assert.Equal(new[] { "CREATE TABLE #MatSizeQty(MaterialID VARCHAR(20), SizeID VARCHAR(20), Qty INT)",
                "Insert Into #MatSizeQty (MaterialID, SizeID, Qty) Values(N'MaterialID1', N'SizeID1', N'Qty1') ",
                "Insert Into #MatSizeQty (MaterialID, SizeID, Qty) Values(N'MaterialID2', N'SizeID2', N'Qty2') ",
                "spWMS_CreateMoveReqBill2", "COMMIT" }, data.Texts());
            // The empty sixth argument is forwarded as an empty string, not dropped.
            Assert.Equal(new object[] { "C01", "MB", "U1", "OS1", "IS1", "" }, P("spWMS_CreateMoveReqBill2"));
        }

        [Fact]
        public void CreatePickTaskBillNoTransfer_CommitsWhenTheProcGivesTheBillNo()
        {
            data.Db.Seed("spWMS_CreatePickTaskBillNoTransfer", TestData.Out("@RetVal", 1), TestData.Table("BillNo", "PK1"));

            DataSet result = Op2("MaterialTransferStock_CreatePickTaskBillNoTransfer", new[] { "C01", "R1", "RT", "U1", "P1", "ST1" }, TestData.Set(Two("BoxID,BoxCode")));

            Assert.Equal("PK1", result.Tables[0].Rows[0][0]);
            // `texts[0]` creates `#BoxCode` and `texts[1]` inserts the first box, so `texts[2]` is
            // the second.
            Assert.Equal("Insert Into #BoxCode (BoxID, BoxCode) Values(N'BoxID2', N'BoxCode2') ", data.Texts()[2]);
            Assert.Equal(new[] { "spWMS_CreatePickTaskBillNoTransfer", "COMMIT" }, data.Texts().Skip(3));
            Assert.Equal(new object[] { "C01", "R1", "RT", "U1", "P1", "ST1", -1 }, P("spWMS_CreatePickTaskBillNoTransfer"));
        }

        [Fact]
        public void UpdateMoveReqBill_AuditsTheMoveRequest_ReturnsOne_AndBoxLookupPassesItsArguments()
        {
            // Returns `"1"` on success. The audit is inline SQL that assigns the four arguments to
            // variables, with `MR'1` quote-doubled, and then updates the move request master.
            Assert.Equal("1", Op("MaterialTransferStock_UpdateMoveReqBill", "C01", "MR'1", "U1", "张三"));
            Assert.Contains("SELECT @CompanyID = 'C01',@BillNo = 'MR''1',@Checker = 'U1',@UserName = '张三'", Last);
            Assert.Contains("UPDATE SD_Inv_MoveReqMaster", Last);

            Op2("MaterialTransferStock_GetBoxDetialIsTransfer", "C01", "ST1", "BX1");
            // The box lookup forwards its three arguments unchanged, without `"CN"`.
            Assert.Equal(new object[] { "C01", "ST1", "BX1" }, P("spWMS_GetBoxDetialIsTransfer"));
        }
        #endregion

        #region 2.17 拣货信息推送
        /// <summary>
        /// 在 127.0.0.1 的空闲端口上开一个 HttpListener，以 status/answer 应答每个请求；返回收到的请求体
        /// </summary>
        private static List<string> Serve(int status, string answer, Action<string> run)
        {
            // Binding to port 0 lets the OS pick a free loopback port. The probe is stopped right
            // away so `HttpListener` can claim the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // `HttpListener` prefixes must end in `/`; the sent URL is this prefix.
            string url = "http://127.0.0.1:" + port + "/pick/";
            List<string> bodies = new List<string>();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Serves requests on a worker thread so `run` can call the module synchronously on
                // the test thread.
                Task serving = Task.Run(() =>
                {
                    try
                    {
                        // The loop has no exit of its own. When `listener.Stop()` runs,
                        // `GetContext` throws, the empty `catch` absorbs it, and the task
                        // completes.
                        while (true)
                        {
                            HttpListenerContext context = listener.GetContext();
                            // The whole request body is read before answering, so `bodies` holds
                            // what the module posted, in arrival order.
                            using (StreamReader reader = new StreamReader(context.Request.InputStream)) lock (bodies) bodies.Add(reader.ReadToEnd());
                            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(answer);
                            context.Response.StatusCode = status;
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            context.Response.Close();
                        }
                    }
                    catch (Exception) { }
                });
                // `Stop` sits in `finally` so the worker loop ends even if `run` throws an
                // assertion.
                try { run(url); }
                finally { listener.Stop(); }
                // Gives the worker ten seconds to notice the stop; a hung loop fails the test
                // rather than leaking the listener.
                Assert.True(serving.Wait(TimeSpan.FromSeconds(10)));
            }
            return bodies;
        }

        private void SeedPush(string url, params string[] storers)
        {
            // The storer list to push is always seeded. A `null` URL stops here, leaving no config
            // and no pick lines for the error-path tests.
            data.Db.Seed("WMS_Send_OutStorer", TestData.Table("StorerCode", storers));
            if (url == null) return;
            // The config rows are keyed by `CKey`; only the `URL` entry matters to the post
            // target.
            data.Db.Seed("SDI_Config", TestData.Table("CKey,CValue", "Name", "x", "URL", url));
            // Three pick lines: storer `S1` has `BC1`×`2.000000` and `BC2`×3, and `S2` has
            // `BC1`×4. The posted JSON shows `2.000000` as the number 2.
            data.Db.Seed("Wms_PickTaskPickDetail", TestData.Table("ExpStorerID,ExpStorerCode,BarCode,Qty", "1", "S1", "BC1", "2.000000", "1", "S1", "BC2", "3", "2", "S2", "BC1", "4"));
        }

        [Fact]
        public void SendOutStorer_PostsEachStorersPickLinesToTheConfiguredUrl_AndRecordsSuccess()
        {
            List<string> bodies = Serve(200, "ok", url =>
            {
                SeedPush(url, "S1", "S2");
                Assert.Equal("1", Op("Send_OutStorer", "C01", "W1", "0"));
            });

            // One POST per storer: two storers give two bodies, each holding only that storer's
            // lines.
            Assert.Equal(2, bodies.Count);
            Assert.True(JToken.DeepEquals(JObject.Parse("{WaveBillNo:'W1',StorerCode:'S1',details:[{BarCode:'BC1',Qty:2},{BarCode:'BC2',Qty:3}]}"), JObject.Parse(bodies[0])));
            Assert.True(JToken.DeepEquals(JObject.Parse("{WaveBillNo:'W1',StorerCode:'S2',details:[{BarCode:'BC1',Qty:4}]}"), JObject.Parse(bodies[1])));
            List<string> texts = data.Texts();
            // The push first runs the create procedure and commits; the unsent rows are read only
            // afterwards.
            Assert.Equal(new[] { "spWMS_Send_CreateOutStorer", "COMMIT" }, texts.Take(2));
            Assert.Equal(new object[] { "C01", "W1" }, P("spWMS_Send_CreateOutStorer"));
            // The pending-row query takes only `SendStatus <> 1`, so storers already pushed
            // successfully are not resent.
            Assert.Contains("WHERE  CompanyID = 'C01' AND WaveBillNo = 'W1' AND DataType = '0' AND SendStatus <> 1", texts[3]);
            string update = texts.Single(t => t.Contains("UPDATE a") && t.Contains("a.StorerCode = 'S2'"));
            // After a 200 answer the storer row gets status `'1'`, an empty result and the URL
            // actually used.
            Assert.Contains("SET    a.SendStatus = '1', a.SendResult = '', a.SendUrl = 'http://127.0.0.1:", update);
            // The stored `SendData` equals the exact body the server received.
            Assert.Contains("a.SendData = '" + bodies[1] + "'", update);
            // The run ends with a log row whose action is the option name plus data type
            // (`Send_OutStorer0`) and whose outcome is `Success`.
            Assert.Contains("VALUES ('C01', 'W1', 'Send_OutStorer0', 'Success', 'S2', getdate())", Last);
        }

        [Fact]
        public void SendOutStorer_ErrorAnswer_RecordsMinusOneWithTheAnswerText_AndReturnsPushFailed()
        {
            string result = null;
            List<string> bodies = Serve(500, "服务异常", url =>
            {
                SeedPush(url, "S2");
                result = Op("Send_OutStorer", "C01", "W1", "0");
            });

            Assert.Single(bodies);
            // A non-success status returns a message that starts with the failing storer code and
            // ends with the server's answer text.
            Assert.StartsWith("推送失败:S2", result);
            Assert.EndsWith("错误信息:服务异常", result);
            // The storer row is marked `'-1'`, and the answer text is saved as its result.
            Assert.Contains("SET    a.SendStatus = '-1', a.SendResult = '错误信息:服务异常'", data.Texts().Single(t => t.Contains("UPDATE a")));
            // The error log row carries the same full message that was returned.
            Assert.Contains("'Send_OutStorer0', 'Error', '" + result + "'", Last);
        }

        [Fact]
        public void SendOutStorer_OtherDataTypeNothingToSendNoConfigOrNoPickLines_DoesNotPost()
        {
            // Only data type `0` is pushed; other types return an error text and log it. The
            // create procedure still runs and commits first.
            Assert.Equal("暂不支持拣货信息之外的推送", Op("Send_OutStorer", "C01", "W1", "1"));
            Assert.Equal(new[] { "spWMS_Send_CreateOutStorer", "COMMIT" }, data.Texts().Take(2));
            Assert.Contains("'Send_OutStorer1', 'Error', '暂不支持拣货信息之外的推送'", Last);

            // With nothing to send the result is still `"1"`, and the last command is the
            // pending-row query; no post or log follows.
            Assert.Equal("1", Op("Send_OutStorer", "C01", "W1", "0"));
            Assert.Contains("FROM   WMS_Send_OutStorer", Last);

            // Storers exist but no config is seeded, so the module reports that the push interface
            // is not configured.
            SeedPush(null, "S1");
            Assert.Equal("推送的配置信息不存在,请配置推送接口", Op("Send_OutStorer", "C01", "W1", "0"));
            Assert.Contains("'Send_OutStorer0', 'Error', '推送的配置信息不存在,请配置推送接口'", Last);

            // A URL is configured but no pick lines exist, so the module returns `获取拣货信息:null`
            // without posting.
            data.Db.Seed("SDI_Config", TestData.Table("CKey,CValue", "URL", "http://127.0.0.1:9/"));
            Assert.Equal("获取拣货信息:null", Op("Send_OutStorer", "C01", "W1", "0"));
            Assert.Contains("'Send_OutStorer0', 'Error', '获取拣货信息:null'", Last);
        }

        [Fact]
        public void SendCreateAndGetOutStorer_CreateLogsSuccess_GetPassesTheFilters()
        {
            // The create operation logs `Success` with an empty storer code.
            Assert.Equal("1", Op("Send_CreateOutStorer", "C01", "W1"));
            Assert.Equal(new[] { "spWMS_Send_CreateOutStorer", "COMMIT" }, data.Texts().Take(2));
            Assert.Contains("VALUES ('C01', 'W1', 'Send_CreateOutStorer', 'Success', '', getdate())", Last);

            Op2("Send_GetOutStorer", "C01", "ST1", "W1", "0", "1", "2026-01-01", "2026-01-31");
            // The fourth and fifth arguments `"0"` and `"1"` arrive as the integers `1` and `0`,
            // in that order. The date strings pass through unchanged.
            Assert.Equal(new object[] { "C01", "ST1", "W1", 1, 0, "2026-01-01", "2026-01-31" }, P("spWMS_Send_GetOutStorer"));
        }
        #endregion

        #region 2.18 POS 离线数据
        [Fact]
        public void UpLoadPosData_BuildsInsertsOfEveryTable_AndUploadsThem()
        {
            DataTable sale = new DataTable("PosSale");
            sale.Columns.Add("ShopID");
            sale.Columns.Add("Amount", typeof(decimal));
            sale.Columns.Add("SaleDate", typeof(DateTime));
            // A quote in `S'1`, a decimal and a null date cover quoting, number formatting and
            // null handling in one row.
            sale.Rows.Add("S'1", 12m, DBNull.Value);
            sale.Rows.Add("S2", DBNull.Value, DBNull.Value);
            DataTable pay = TestData.Table("PayID", "PY1");
            pay.TableName = "PosPay";
            data.Db.Seed("spSD_POSoffLineDataOperation", TestData.Table("Result", "1"));

            DataSet result = Op2("UpLoadPosData", TestData.Set(sale, pay));

            Assert.Equal("1", result.Tables[0].Rows[0][0]);
            // Each table becomes inserts into `#` plus its name, with bracketed column names, all
            // concatenated into the second parameter. `12m` is quoted as `'12'`, a null decimal
            // becomes bare `0`, and a null date becomes `null`.
            Assert.Equal(new object[] { "", "Insert Into [#PosSale] ([ShopID],[Amount],[SaleDate]) Values ('S''1','12',null) Insert Into [#PosSale] ([ShopID],[Amount],[SaleDate]) Values ('S2',0,null) Insert Into [#PosPay] ([PayID]) Values ('PY1') ",
                "", "", "", 2, "CN" }, P("spSD_POSoffLineDataOperation"));
        }

        [Fact]
        public void UpLoadPosData_NamesOfTableAndColumnsStayNames()
        {
            // A space in a table or column name is kept inside the brackets rather than rejected
            // or altered.
            DataTable t = TestData.Table("Shop ID,Qty", "S1", "2");
            t.TableName = "Pos Sale";

            Op2("UpLoadPosData", TestData.Set(t));

            Assert.Equal("Insert Into [#Pos Sale] ([Shop ID],[Qty]) Values ('S1','2') ", P("spSD_POSoffLineDataOperation")[1]);
        }

        [Fact]
        public void ChkPOSConnect_AsksTheServerTime()
        {
            data.Db.Seed("Getdate", TestData.Table("Now", "2026-01-01"));

            Assert.Equal("2026-01-01", Op2("ChkPOSConnect", (DataSet)null).Tables[0].Rows[0][0]);
            // The connectivity check sends only `Select Getdate()` and returns its result table.
            Assert.Equal(new[] { "Select Getdate()" }, data.Texts());
        }
        #endregion

        #region 2.19 用户参数
        [Fact]
        public void UserPreference_GetReadsTheUsersKeys_SaveUpsertsTheKeyAndReadsThemBack()
        {
            data.Db.Seed("Wms_UserPreference", TestData.Table("K,V", "k1", "v1"));

            // Preferences are read per company, flag and user.
            Assert.Equal("v1", Op2("GetUserPreference", "C01", "F", "U1").Tables[0].Rows[0]["V"]);
            Assert.Contains("WHERE  CompanyID = 'C01' AND Flag = 'F' AND UserID = 'U1'", Last);

            // The save sends both an `UPDATE` and an `INSERT ... VALUES` in one text with quotes
            // doubled, then returns the stored key rows.
            Assert.Single(Op2("SaveUserPreference", "C01", "F", "U1", "k'2", "v'2").Tables[0].Rows);
            Assert.Contains("SET    a.V = 'v''2'", Last);
            Assert.Contains("VALUES      ('C01', 'F', 'U1', 'k''2', 'v''2', getdate())", Last);
        }
        #endregion

        #region 分支：@RetVal -1、拒绝行、数据库异常、空参数
        /// <summary>
        /// Seven procedure-backed saves that follow the same contract. Each is paired with its
        /// procedure name so a test can seed an answer or error for it.
        /// </summary>
        private List<(string proc, Func<DataSet> run)> Saves()
        {
            return new List<(string, Func<DataSet>)>
            {
                ("spWMS_UpdateStorerMove", () => Op2("WMS_UpdateStorerMove", MoveRows)),
                ("spWMS_MaterialStorerMvCn", () => Op2("WMS_MaterialStorerMvCn", MvCnRows)),
                ("spWMS_CreatePYPKBill", () => Op2("WMS_CreatePLBillWCF", PLRows)),
                ("spWMS_UpdateInvSizeAdjust", () => Op2("WMS_UpdateSizeAdjustStorer", "C01", "B1", "U1", "2")),
                ("spWMS_SavePersGroupInfo", () => Op2("WMS_SavePersGroupInfo", GroupRows)),
                ("spWMS_SaveBatchSelPersGroupInfo", () => Op2("WMS_SaveBatchSelPersGroupInfo", "C01", "U1", "x")),
                ("spWMS_SetFinishedTask", () => Op2("WMS_SetFinishedTask", "C01", "W1", "SB1", "SBT", "P1", "1")),
            };
        }

        [Fact]
        public void Saves_RetValMinusOne_RollBackWithSaveError()
        {
            foreach ((string proc, Func<DataSet> run) in Saves())
            {
                // With nothing seeded `@RetVal` stays `-1`. The module returns a `dtCheck` table
                // holding its save error text, and the last two commands are the procedure and
                // `ROLLBACK`.
                Assert.Equal("保存失败！", run().Tables["dtCheck"].Rows[0][0]);
                Assert.Equal(new[] { proc, "ROLLBACK" }, data.Texts().Skip(data.Texts().Count - 2));
            }

            // Seeding the `Msg` table without `@RetVal` returns that message and still rolls back.
            data.Db.Seed("spWMS_UpdateStorerUpDownDetail", TestData.Table("Msg", "库存不足"));
            Assert.Equal("库存不足", Op2("WMS_UpdateStorerMove2", new[] { "C01", "ST1", "S1", "S2", "1", "P1", "U1" }, TestData.Set(Two("MaterialID,SizeID,Qty"))).Tables[0].Rows[0][0]);
            Assert.Equal("ROLLBACK", Last);
            data.Db.Seed("spWMS_CreatePickTaskBillNoTransfer", TestData.Table("BillNo", "PK1"));
            Op2("MaterialTransferStock_CreatePickTaskBillNoTransfer", new[] { "C01", "R1", "RT", "U1", "P1", "ST1" }, TestData.Set(Two("BoxID,BoxCode")));
            Assert.Equal("ROLLBACK", Last);
        }

        [Fact]
        public void Saves_RefusalRows_RollBackAndReturnThem()
        {
            foreach ((string proc, Func<DataSet> run) in Saves())
            {
                // Even with `@RetVal` 1, an `ErrorMsg` table from the procedure counts as a
                // refusal: its rows come back as the first table and the work is rolled back.
                data.Db.Seed(proc, TestData.Out("@RetVal", 1), TestData.Table("ErrorMsg", "储位冻结"));
                Assert.Equal("储位冻结", run().Tables[0].Rows[0]["ErrorMsg"]);
                Assert.Equal("ROLLBACK", Last);
            }

            // The move request save rolls back on refusal rows even though its `@BillNo` output
            // was set.
            data.Db.Seed("spWMS_CreateMoveReqBill2", TestData.Out("@BillNo", "MR1"), TestData.Table("ErrorMsg", "库存不足"));
            Assert.Equal("库存不足", Op2("MaterialTransferStock_CreateMoveReqBill", new[] { "C01", "MB", "U1", "OS1", "IS1", "" }, TestData.Set(Two("MaterialID,SizeID,Qty"))).Tables[0].Rows[0][0]);
            Assert.Equal("ROLLBACK", Last);
        }

        [Fact]
        public void DatabaseErrors_RollBackAndReturnTheMessage_OrRaiseIt()
        {
            // The shop-to-express save is added to the list, as it shares the error path.
            foreach ((string proc, Func<DataSet> run) in Saves().Append(("spWMS_SaveBatchShopToExpressInfo", () => Op2("WMS_SaveBatchShopToExpressInfo", "C01", "U1", "x"))))
            {
                // `SeedError` makes the command throw. The error message comes back as the first
                // cell and the transaction is rolled back.
                data.Db.SeedError(proc, "死锁");
                Assert.Equal("死锁", run().Tables[0].Rows[0][0]);
                Assert.Equal("ROLLBACK", Last);
            }

            data.Db.SeedError("Wms_Inv_SizeAdjustMaster", "死锁");
            Assert.Equal("死锁", Op2("WMS_SizeAdjustPLStatus", "C01", "B1").Tables[0].Rows[0][0]);
            Assert.Equal("ROLLBACK", Last);
            data.Db.SeedError("spWMS_UpdateStorerUpDownDetail", "死锁");
            Assert.Equal("死锁", Op2("WMS_UpdateStorerMove2", new[] { "C01", "ST1", "S1", "S2", "1", "P1", "U1" }, TestData.Set(Two("MaterialID,SizeID,Qty"))).Tables[0].Rows[0][0]);
            Assert.Equal("ROLLBACK", Last);
            data.Db.SeedError("spWMS_UpdateRecCheckDetail", "死锁");
            // The re-check operation returns the error message as its string result.
            Assert.Equal("死锁", M.ExecEspecialOperate(data.Conn, "CN", "Wms_ReCheckBoxMaster", new[] { "C01", "U1" }, TestData.Set(Two("BoxCode,BillNo"))));
            Assert.Equal("ROLLBACK", Last);
            data.Db.SeedError("spWMS_Inv_StorerMove2", "死锁");
            // The move by confirmed quantities rolls back and then rethrows, so the exception
            // message is checked instead of a return value.
            Assert.Equal("死锁", Assert.ThrowsAny<Exception>(() => M.ExecEspecialOperate(data.Conn, "CN", "spWMS_Inv_StorerMove2", new[] { "C01", "ST1", "S1", "S2", "2", "P1", "U1", "W1" }, TestData.Set(TestData.Table("MaterialID,MaterialCode,SizeID,SizeName,ConfirmQty", "M1", "", "Z1", "", "1")))).Message);
            Assert.Equal("ROLLBACK", Last);
            data.Db.SeedError("spWMS_CreateMoveReqBill2", "死锁");
            Assert.Equal("死锁", Op2("MaterialTransferStock_CreateMoveReqBill", new[] { "C01", "MB", "U1", "OS1", "IS1", "" }, TestData.Set(Two("MaterialID,SizeID,Qty"))).Tables[0].Rows[0][0]);
            Assert.Equal("ROLLBACK", Last);
            data.Db.SeedError("SD_Inv_MoveReqMaster", "死锁");
            // The audit returns the message and logs the full exception text under its own log
            // keys.
            Assert.Equal("死锁", Op("MaterialTransferStock_UpdateMoveReqBill", "C01", "MR1", "U1", "U"));
            Assert.Contains("'UpdateMoveReqBill', 'UpdateMoveReqBill', 'System.Data.DataException: 死锁", Last);
            data.Db.SeedError("spWMS_Send_CreateOutStorer", "死锁");
            Assert.Equal("死锁", Op("Send_CreateOutStorer", "C01", "W1"));
            Assert.Contains("'Send_CreateOutStorer', 'Error', 'System.Data.DataException: 死锁", Last);
            data.Db.SeedError("spWMS_GetTaskProjectBillNo", "死锁");
            // The lookups return `null` on a database error; no rollback is checked, as they run
            // no transaction.
            Assert.Null(Op2("WMS_GetTaskProjectBillNo", "C01", "BT", "P1", "ST1"));
            data.Db.SeedError("Getdate", "网络中断");
            Assert.Null(Op2("ChkPOSConnect", (DataSet)null));
        }

        [Fact]
        public void EmptyParameters_SendNothing()
        {
            DataSet none = new DataSet();
            // Row-driven saves given an empty `DataSet` return a `DataSet` with no tables.
            Assert.Empty(Op2("WMS_UpdateStorerMove", none).Tables);
            Assert.Empty(Op2("WMS_GetStorerMoveHelp", none).Tables);
            Assert.Empty(Op2("WMS_SavePersGroupInfo", none).Tables);
            Assert.Empty(Op2("WMS_CreatePLBillWCF", (DataSet)null).Tables);
            Assert.Empty(Op2("WMS_MaterialStorerMvCn", none).Tables);
            // Operations that need more arguments than `{ "C01" }` return `null`.
            Assert.Null(Op2("WMS_UpdateStorerMove2", new[] { "C01" }, none));
            Assert.Null(Op2("MaterialTransferStock_CheckStorerInv", new[] { "C01" }, none));
            Assert.Null(Op2("MaterialTransferStock_CreateMoveReqBill", new[] { "C01" }, null));
            Assert.Null(Op2("MaterialTransferStock_CreatePickTaskBillNoTransfer", new[] { "C01" }, none));
            // The string-returning operations report `"-1"` for too few arguments or missing rows.
            Assert.Equal("-1", M.ExecEspecialOperate(data.Conn, "CN", "spWMS_Inv_StorerMove2", new[] { "C01" }, none));
            Assert.Equal("-1", M.ExecEspecialOperate(data.Conn, "CN", "Wms_ReCheckBoxMaster", new[] { "C01" }, null));
            // Rows alone are not enough: an empty argument array also yields `"-1"` before any
            // command.
            Assert.Equal("-1", M.ExecEspecialOperate(data.Conn, "CN", "Wms_ReCheckBoxMaster", new string[0], TestData.Set(Two("BoxCode"))));
            Assert.Empty(data.Texts());
        }
        #endregion
    }
}
