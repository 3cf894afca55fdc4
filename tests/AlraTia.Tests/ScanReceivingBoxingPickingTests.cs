/*
 * Exercises the receiving, style-receiving, boxing, label and picking operations that the
 * AlraTia_ScanPublic module dispatches by operation name, checking the exact command texts,
 * parameters and result tables it produces. Each test drives the module through its
 * ExecEspecialOperate or ExecEspecialOperate2 overloads against TestData's recorded connection:
 * results are queued per command with Db.Seed or Db.SeedError beforehand, and the sent texts and
 * parameters are inspected afterwards with Texts and Params. Row-batch operations are expected to
 * flatten every input row into one SQL string handed to a single procedure, then COMMIT or
 * ROLLBACK depending on @RetVal, on refusal rows or on a database error. Tests that loop over
 * several operations build a fresh TestData per case so queued results and recorded texts never
 * leak between cases.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using LgcPUB;
using Xunit;

namespace AlraTia.Tests
{
    /// <summary>
    /// 作业 2.1-2.4：AlraTia_ScanPublic 的收货、款式收货、装箱标签条码、拣货
    /// </summary>
    public class ScanReceivingBoxingPickingTests
    {
        /// <summary>
        /// Shared recorder for single-scenario tests; xUnit builds a new class instance per test,
        /// so each test starts with an empty text log.
        /// </summary>
        private readonly TestData data = new TestData();
        /// <summary>
        /// Resolves the module from the shared data on every access, so it always sees that
        /// instance's connection and seeded results.
        /// </summary>
        private Lgc_Bill_Base Scan { get { return data.Module("AlraTia_ScanPublic"); } }

        /// <summary>
        /// Column lists for TestData.Rows; the assertions expect every generated cell to hold its
        /// column name followed by the 1-based row number, e.g. row 2 of CompanyID is "CompanyID2".
        /// </summary>
        private const string RecCols = "CompanyID,BillNo,MaterialID,MaterialCode,MaterialShortName,SizeID,BarCode,SizeName,UnitID,Qty,PageQty,Materialtype,VendCustID,SourceBillNo,SourceBillTypeID,ReceiptType,StockID,PersonnelID,Operator,BoxCode,IsSysBoxCode,InRule";
        private const string BoxCols = "CompanyID,WaveBillNo,MaterialID,MaterialCode,MaterialShortName,SizeID,BarCode,SizeName,UnitID,ConfirmQty,VendCustID,SourceBillNo,SourceBillTypeID,VendCustAddress,SowingStorerID,BoxSize,BoxWeight,StockID,PersonnelID,Operator";
        private const string ConfirmCols = "CompanyID,BillNo,StockID,SourceBillNo,SourceBillTypeID,MaterialID,SizeID,InQty,CreateType,InOperator";
        private const string ModifyCols = "CompanyID,BillNo,BoxID,BoxCode,MaterialID,SizeID,MaterialCode,MaterialShortName,SizeName,BarCode,Qty,NewQty,DifQty,AddQty,DelQty,SumQty,DifSumQty,Operator,PersonnelID,BillTypeID";
        private const string PickCols = "CompanyID,BillNo,Sequence,SourceBillNo,SourceBillTypeID,ExpStorerID,SowingStorerID,VendCustID,VendCustAddress,MaterialID,MaterialCode,MaterialShortName,UnitID,SizeID,SizeName,BarCode,ConfirmQty,StockID,PersonnelID,Operator,BoxCode";

        /// <summary>
        /// Identity helper that gives lambdas an explicit delegate type, so Tuple.Create can infer
        /// its third type argument in the refusal and error tables below.
        /// </summary>
        private static Func<TestData, DataSet> F(Func<TestData, DataSet> f) { return f; }

        /// <summary>
        /// Counts literal occurrences of part in the SQL; Regex.Escape is needed because the
        /// fragments contain "(" and would otherwise be read as regex groups. With two input rows
        /// the expected count is 2.
        /// </summary>
        private static int Count(object sql, string part)
        {
            return Regex.Matches((string)sql, Regex.Escape(part)).Count;
        }

        private static DataSet Run(TestData d, string op, DataSet ds)
        {
            return d.Module("AlraTia_ScanPublic").ExecEspecialOperate2(d.Conn, "CN", op, ds);
        }

        /// <summary>
        /// String-argument overload of ExecEspecialOperate2; the unknown-operation test shows it is
        /// a distinct dispatcher from the DataSet one.
        /// </summary>
        private static DataSet Run(TestData d, string op, params string[] ar)
        {
            return d.Module("AlraTia_ScanPublic").ExecEspecialOperate2(d.Conn, "CN", op, ar);
        }

        /// <summary>
        /// Overload taking both arguments and a DataSet, used by the virtual pick deletion.
        /// </summary>
        private static DataSet Run(TestData d, string op, string[] ar, DataSet ds)
        {
            return d.Module("AlraTia_ScanPublic").ExecEspecialOperate2(d.Conn, "CN", op, ar, ds);
        }

        /// <summary>
        /// First cell of the first table; throws if the result has no table or no row, so callers
        /// only use it where a row is expected.
        /// </summary>
        private static string Cell(DataSet ds)
        {
            return Convert.ToString(ds.Tables[0].Rows[0][0]);
        }

        /// <summary>
        /// Two receipt rows with blank box codes; row 1 has ReceiptType "0" and row 2 "1", so the
        /// generated BoxCode differs per row, and the apostrophe in O'Neil checks quote doubling.
        /// </summary>
        private static DataTable RecRows()
        {
            DataTable t = TestData.Rows(RecCols, 2);
            t.Rows[0]["MaterialShortName"] = "O'Neil";
            t.Rows[0]["BoxCode"] = ""; t.Rows[0]["ReceiptType"] = "0";
            t.Rows[1]["BoxCode"] = ""; t.Rows[1]["ReceiptType"] = "1";
            return t;
        }

        // 2.1 收货、2.2 款式收货：同一段 SQL 拼成 @Sql，过程名各自
        [Fact]
        public void Receiving_UpdateReceiptDetail_And_StyleRec_BuildInsertSqlOfEachRow()
        {
            // The same row-to-SQL builder serves all three operation names, and each name is also
            // the procedure that gets called.
            foreach (string proc in new[] { "spWMS_UpdateReceiptDetail", "spWMS_UpdateReceiptDetail2", "spWMS_UpdateStyleRecDetail" })
            {
                TestData d = new TestData();
                // Queues @RetVal 1 plus a result table for the procedure; @RetVal 1 is what makes
                // the operation commit.
                d.Db.Seed(proc, TestData.Out("@RetVal", 1), TestData.Table("BillNo", "R1"));
                DataSet r = Run(d, proc, TestData.Set(RecRows()));

                // Only the procedure and COMMIT are sent, so the per-row inserts travel inside
                // @Sql rather than as separate commands.
                Assert.Equal(new[] { proc, "COMMIT" }, d.Texts());
                var p = d.Params(proc);
                Assert.Equal(2, Count(p["@Sql"], "Insert Into #MaterialTable(CompanyID ,BillNo ,MaterialID"));
                // The doubled quote in 'O''Neil' shows that values are embedded as escaped string
                // literals.
                Assert.Contains(" Select 'CompanyID1' CompanyID ,'BillNo1' BillNo , 'MaterialID1' MaterialID ,'MaterialCode1' MaterialCode , 'O''Neil' MaterialShortName ,'SizeID1' SizeID ,", (string)p["@Sql"]);
                Assert.Contains("'Operator1' Operator", (string)p["@Sql"]);
                // A blank BoxCode with ReceiptType "0" becomes the literal '1', while the second
                // row, with ReceiptType "1", gets the 'ZZZZZZZZZZ' literal asserted next.
                Assert.Contains(" '1' BoxCode,  'IsSysBoxCode1' IsSysBoxCode,  'InRule1' InRule ", (string)p["@Sql"]);
                Assert.Contains(" 'ZZZZZZZZZZ' BoxCode,  'IsSysBoxCode2' IsSysBoxCode,  'InRule2' InRule ", (string)p["@Sql"]);
                Assert.Equal("CN", p["@FormLang"]);
                Assert.Equal("R1", Cell(r));
            }
        }

        [Fact]
        public void Receiving_MaterialRecConfirm_MakesErrorStyleBillThenConfirms()
        {
            // Confirmation needs no result rows; @RetVal 1 alone lets it commit and return a
            // DataSet with no tables.
            DataTable t = TestData.Rows(ConfirmCols, 2);
            data.Db.Seed("WMS_MaterialRecConfirm", TestData.Out("@RetVal", 1));

            DataSet r = Run(data, "WMS_MaterialRecConfirm", TestData.Set(t));

            // The error-style bill procedure runs first and receives the very same @Sql as the
            // confirmation procedure that follows.
            Assert.Equal(new[] { "spWMS_CreateErrorStyleRecBill", "WMS_MaterialRecConfirm", "COMMIT" }, data.Texts());
            var p = data.Params("WMS_MaterialRecConfirm");
            Assert.Equal(2, Count(p["@Sql"], "Insert Into #MaterialTable(CompanyID,BillNo, StockID"));
            // InQty is aliased as Qty in the generated select.
            Assert.Contains("'SourceBillNo2' SourceBillNo ,'SourceBillTypeID2' SourceBillTypeID ,  'MaterialID2' MaterialID ,'SizeID2' SizeID,  'InQty2' Qty ,'CreateType2' CreateType ", (string)p["@Sql"]);
            // Header parameters such as @Operator and @CompanyID come from the first input row
            // only.
            Assert.Equal("InOperator1", p["@Operator"]);
            Assert.Equal("CompanyID1", p["@CompanyID"]);
            Assert.Equal(p["@Sql"], data.Params("spWMS_CreateErrorStyleRecBill")["@Sql"]);
            Assert.Empty(r.Tables);
        }

        [Fact]
        public void Receiving_MaterialRecConfirmWCF_FillsTempDetailAndMakesInvBillPerSourceBill()
        {
            // Master rows name source bills; detail rows 1 and 3 belong to SourceBillNo1 and row 2
            // to SourceBillNo2, so the temp table is filled and the invoice procedure called once
            // per master row.
            DataTable master = TestData.Rows("CompanyID,BillNo,SourceBillNo,SourceBillTypeID,InOperator", 2);
            DataTable detail = TestData.Table("SourceBillNo,SourceBillTypeID,Sequence,MaterialID,SizeID,InQty,RemainQty",
                "SourceBillNo1", "SourceBillTypeID1", "1", "M'1", "S1", "2", "0",
                "SourceBillNo2", "SourceBillTypeID2", "1", "M2", "S2", "3", "1",
                "SourceBillNo1", "SourceBillTypeID1", "2", "M3", "S3", "4", "x");
            data.Db.Seed("spWMS_CreateInvBillData", TestData.Table("NewBillNo", "IN1"));

            DataSet r = Run(data, "WMS_MaterialRecConfirmWCF", TestData.Set(master, detail));

            // The temp table is created once, then cleared before each source bill; Sequence
            // becomes a quoted ID, InQty and RemainQty are unquoted numbers, and the non-numeric
            // RemainQty "x" is written as NULL.
            const string ins = " Insert into #Wms_PickTaskReceiptDetail(ID, MaterialID, SizeID, InQty, RemainQty)  Select ";
            Assert.Equal(new[]
            {
                " Create Table #Wms_PickTaskReceiptDetail(ID int, MaterialID nvarchar(40), SizeID nvarchar(20), InQty Int, RemainQty Int) ",
                " Delete From #Wms_PickTaskReceiptDetail ", ins + "'1','M''1','S1',2,0 ", ins + "'2','M3','S3',4,NULL ", "spWMS_CreateInvBillData",
                " Delete From #Wms_PickTaskReceiptDetail ", ins + "'1','M2','S2',3,1 ", "spWMS_CreateInvBillData", "COMMIT"
            }, data.Texts());
            // Params reports the second, and last, call, so its header values come from master row
            // 2.
            var p = data.Params("spWMS_CreateInvBillData");
            Assert.Equal(new object[] { "CompanyID2", "BillNo2", "SourceBillNo2", "SourceBillTypeID2", "InOperator2", "CN" },
                new[] { "@CompanyID", "@BillNo", "@SourceBillNo", "@SourceBillTypeID", "@Operator", "@FormLang" }.Select(n => p[n]));
            Assert.Equal("IN1", Cell(r));

            // 过程未给出新单号：回滚，返回其结果
            TestData d = new TestData();
            d.Db.Seed("spWMS_CreateInvBillData", TestData.Table("ErrorMsg", "库存不足"));
            r = Run(d, "WMS_MaterialRecConfirmWCF", TestData.Set(master, detail));
            Assert.Equal("ROLLBACK", d.Texts().Last());
            Assert.Equal("库存不足", Cell(r));
        }

        [Fact]
        public void Receiving_RecConfirmStatus_SetsReceiptStatusOfEachSourceBill()
        {
            // Each row produces its own Update setting ReceiptStatus to '2', with the quote in S'2
            // doubled.
            DataTable t = TestData.Rows("CompanyID,BillNo,SourceBillNo,SourceBillTypeID", 2);
            t.Rows[1]["SourceBillNo"] = "S'2";

            DataSet r = Run(data, "WMS_MaterialRecConfirmStatus", TestData.Set(t));

            Assert.Equal(new[]
            {
                " Update Wms_PickTaskReceiptDetail Set ReceiptStatus  = '2'  Where CompanyID = 'CompanyID1' and BillNo = 'BillNo1'  and SourceBillNo = 'SourceBillNo1' and SourceBillTypeID = 'SourceBillTypeID1' ",
                " Update Wms_PickTaskReceiptDetail Set ReceiptStatus  = '2'  Where CompanyID = 'CompanyID2' and BillNo = 'BillNo2'  and SourceBillNo = 'S''2' and SourceBillTypeID = 'SourceBillTypeID2' ",
                "COMMIT"
            }, data.Texts());
            // On success a table with no rows is returned.
            Assert.Empty(r.Tables[0].Rows);
        }

        [Fact]
        public void Receiving_LookUps_AndDeleteBoxDetailForStorer()
        {
            data.Db.Seed("spWMS_GetPickTaskRecData", TestData.Table("BillNo", "P1"));
            // Eleven arguments a0..a10 are passed, yet the procedure receives a0..a7, then "CN",
            // then a9, a8, a10: the language is inserted at position 8 and the ninth and tenth
            // arguments swap places.
            string[] ar = Enumerable.Range(0, 11).Select(i => "a" + i).ToArray();
            Assert.Equal("P1", Cell(Run(data, "WMS_GetPickTaskRecData", ar)));
            var p = data.Params("spWMS_GetPickTaskRecData");
            Assert.Equal(new object[] { "a0", "a1", "a2", "a3", "a4", "a5", "a6", "a7", "CN", "a9", "a8", "a10" }, p.Values);

            data.Db.Seed("Wms_MaterialBoxDetail", TestData.Table("BoxID", "B9"));
            Assert.Equal("B9", Cell(Run(data, "Rec_GetBoxDetail4Storer", new[] { "C01", "K1", "W1", "X1" })));
            // This lookup passes its four arguments through unchanged as query parameters.
            Assert.Equal(new object[] { "C01", "K1", "W1", "X1" }, data.Db.Sent.Last().Parameters.Values);

            // Two results are queued for the same table: the first answers the storer-code lookup,
            // the second the query that follows.
            data.Db.Seed("Wms_Bas_Storer", TestData.Table("StorerID", "ST9"));
            data.Db.Seed("Wms_Bas_Storer", TestData.Table("StorerID,StorerQty", "ST9", "5"));
            DataSet inv = Run(data, "CheckRecStorerAndInv", new[] { "C01", "K1", "A'1" });
            // The code lookup is sent as literal SQL with the quote in A'1 doubled; the follow-up
            // query is parameterised with the StorerID found (ST9) in place of the code.
            Assert.Equal("SELECT StorerID FROM Wms_Bas_Storer WHERE CompanyID = 'C01' AND StockID = 'K1' AND StorerCode = 'A''1' ", data.Texts()[^2]);
            Assert.Equal(new object[] { "C01", "K1", "ST9" }, data.Db.Sent.Last().Parameters.Values);
            Assert.Equal("5", inv.Tables[0].Rows[0]["StorerQty"]);

            data.Db.Seed("spWMS_DeleteStyleRecDetail2", TestData.Table("Msg", "OK"));
            // The string-returning overload returns the first cell of the procedure's result, and
            // the delete still commits.
            Assert.Equal("OK", Scan.ExecEspecialOperate(data.Conn, "CN", "Rec_DeleteBoxDetail4Storer", new[] { "C01", "B1", "3", "P1", "U1" }));
            Assert.Equal(new[] { "spWMS_DeleteStyleRecDetail2", "COMMIT" }, data.Texts().Skip(data.Texts().Count - 2));
            Assert.Equal(new object[] { "C01", "B1", "3", "P1", "U1" }, data.Params("spWMS_DeleteStyleRecDetail2").Values);
        }

        [Fact]
        public void StyleRec_DeleteStyleRecDetail_RunsProcAndCommits()
        {
            data.Db.Seed("spWMS_DeleteStyleRecDetail", TestData.Out("@RetVal", 1));

            DataSet r = Run(data, "WMS_DeleteStyleRecDetail", new[] { "C01", "R1", "X1", "P1", "U1" });

            Assert.Equal(new[] { "spWMS_DeleteStyleRecDetail", "COMMIT" }, data.Texts());
            // Parameters are the five arguments, then "CN", then -1 in the last slot.
            Assert.Equal(new object[] { "C01", "R1", "X1", "P1", "U1", "CN", -1 }, data.Params("spWMS_DeleteStyleRecDetail").Values);
            Assert.Empty(r.Tables);
        }

        private DataSet BoxRows()
        {
            DataTable t = TestData.Rows(BoxCols, 3);
            t.Rows[0]["ConfirmQty"] = "2"; t.Rows[0]["BoxWeight"] = "1.5";
            t.Rows[1]["ConfirmQty"] = "0";
            t.Rows[2]["ConfirmQty"] = "3"; t.Rows[2]["BoxWeight"] = "";
            return TestData.Set(t);
        }

        // 2.3 封箱：确认数量 > 0 的行拼成 @Sql，表头参数取第一行
        [Fact]
        public void Boxing_MaterialBoxUp_And_Cust_BuildSqlOfRowsWithConfirmQty()
        {
            // Each pair is the operation name and the procedure it runs; the standard and _Cust
            // variants must build identical SQL.
            foreach (string[] op in new[] { new[] { "WMS_MaterialBoxUp", "spWMS_SowingOutBoxDetail" }, new[] { "WMS_MaterialBoxUp_Cust", "spWMS_SowingOutBoxDetail_Cust" } })
            {
                TestData d = new TestData();
                d.Db.Seed(op[1], TestData.Out("@RetVal", 1), TestData.Table("BoxCode", "X1"));
                DataSet r = Run(d, op[0], BoxRows());

                Assert.Equal(new[] { op[1], "COMMIT" }, d.Texts());
                var p = d.Params(op[1]);
                // Three rows in but only two inserts, because rows with a ConfirmQty of 0 are
                // skipped.
                Assert.Equal(2, Count(p["@Sql"], "Insert Into #MaterialTable(CompanyID, BillNo,"));
                // WaveBillNo is written under the alias BillNo.
                Assert.Contains(" Select 'CompanyID1' CompanyID ,'WaveBillNo1' BillNo ,", (string)p["@Sql"]);
                Assert.Contains(" 'UnitID1' UnitID ,'2' Qty ,", (string)p["@Sql"]);
                // BoxWeight goes in as an unquoted number, 1.5, while BoxSize stays quoted.
                Assert.Contains(" 'BoxSize1' BoxSize, 1.5 BoxWeight ", (string)p["@Sql"]);
                Assert.Contains(" 'BoxSize3' BoxSize, NULL BoxWeight ", (string)p["@Sql"]);
                // Proves the zero-quantity row 2 contributes nothing at all.
                Assert.DoesNotContain("WaveBillNo2", (string)p["@Sql"]);
                Assert.Equal(new object[] { "CompanyID1", "StockID1", "PersonnelID1", "Operator1" }, new[] { "@CompanyID", "@StockID", "@PersonnelID", "@Operator" }.Select(n => p[n]));
                Assert.Equal("X1", Cell(r));
            }
        }

        [Fact]
        public void Boxing_ModifyBoxCodeError_BuildsSqlOfEachRow()
        {
            // Every modify row is included, including all quantity and difference columns.
            DataTable t = TestData.Rows(ModifyCols, 2);
            data.Db.Seed("spWMS_ModifyBoxCodeError", TestData.Out("@RetVal", 1));

            DataSet r = Run(data, "WMS_ModifyBoxCodeError", TestData.Set(t));

            Assert.Equal(new[] { "spWMS_ModifyBoxCodeError", "COMMIT" }, data.Texts());
            var p = data.Params("spWMS_ModifyBoxCodeError");
            Assert.Equal(2, Count(p["@Sql"], "Insert Into #MaterialTable(CompanyID, BillNo,BoxID"));
            Assert.Contains("  'Qty2' Qty ,'NewQty2' NewQty,   'DifQty2' DifQty ,   'AddQty2' AddQty ,'DelQty2' DelQty,   'SumQty2' SumQty ,'DifSumQty2' DifSumQty ", (string)p["@Sql"]);
            // Header parameters, BillTypeID among them, are taken from the first row.
            Assert.Equal(new object[] { "Operator1", "CompanyID1", "PersonnelID1", "BillTypeID1" }, new[] { "@Operator", "@CompanyID", "@PersonnelID", "@BillTypeID" }.Select(n => p[n]));
            Assert.Empty(r.Tables);
        }

        [Fact]
        public void Boxing_UpdateMaterialBarCode_UpdatesBarCodes_AndWCFLeavesWaveBarDetail()
        {
            // The first row's new barcode contains a quote to check escaping inside the barcode
            // update.
            DataTable t = TestData.Rows("CompanyID,WaveBillNo,Sequence,MaterialID,SizeID,NewBarCode", 2);
            t.Rows[0]["NewBarCode"] = "69'1";

            Run(data, "WMS_UpdateMaterialBarCode", TestData.Set(t));
            Run(data, "WMS_UpdateMaterialBarCodeWCF", TestData.Set(t));

            // Per row, one batch touches ModifyDTM on the two material tables and sets the size
            // barcode; the non-WCF operation appends an AllowUsed = 0 update for that wave line.
            const string row1 = " Update SD_Mat_Material Set ModifyDTM = GetDate()  Where MaterialID = 'MaterialID1'  Update SD_Mat_MaterialParam Set ModifyDTM = GetDate()  Where MaterialID = 'MaterialID1'  Update SD_Mat_MaterialSize Set BarCode  = '69''1'  Where MaterialID = 'MaterialID1' and SizeID = 'SizeID1' ";
            var texts = data.Texts();
            // Expected log: two row batches and COMMIT for the first operation, then two row
            // batches and COMMIT for the WCF one.
            Assert.Equal(6, texts.Count);
            Assert.Equal(row1 + " Update Wms_MaterialSizeBarDetail Set AllowUsed = 0  Where CompanyID = 'CompanyID1' and WaveBillNo = 'WaveBillNo1'  and Sequence = 'Sequence1' ", texts[0]);
            Assert.EndsWith("and WaveBillNo = 'WaveBillNo2'  and Sequence = 'Sequence2' ", texts[1]);
            Assert.Equal(new[] { "COMMIT", row1, "COMMIT" }, new[] { texts[2], texts[3], texts[5] });
            Assert.Contains("'NewBarCode2'", texts[4]);
            // The WCF variant leaves Wms_MaterialSizeBarDetail untouched.
            Assert.DoesNotContain("Wms_MaterialSizeBarDetail", texts[4]);
        }

        [Fact]
        public void Boxing_DeleteBoxUpData_PrintBoxDetail_AndPrintLookUps()
        {
            data.Db.Seed("spWMS_DeleteMaterialBoxUpData", TestData.Table("Msg", "删除"));
            // The operation returns the procedure's first cell, with "CN" appended after the six
            // arguments.
            Assert.Equal("删除", Cell(Run(data, "WMS_DeleteMaterialBoxUpData", new[] { "C01", "K1", "U1", "P1", "W1", "B1" })));
            Assert.Equal(new object[] { "C01", "K1", "U1", "P1", "W1", "B1", "CN" }, data.Params("spWMS_DeleteMaterialBoxUpData").Values);
            Assert.Equal("COMMIT", data.Texts().Last());

            data.Db.Seed("spWMS_GetPrintBoxDetail", TestData.Out("@RetVal", 1), TestData.Table("BoxCode", "X7"));
            Assert.Equal("X7", Cell(Run(data, "WMS_GetPrintBoxDetail", new[] { "C01", "U1", "K1", "3", "1" })));
            // The fourth argument "3" reaches the procedure as the integer 3, and -1 fills the
            // final slot.
            Assert.Equal(new object[] { "C01", "U1", "K1", 3, "1", -1 }, data.Params("spWMS_GetPrintBoxDetail").Values);
            Assert.Equal("COMMIT", data.Texts().Last());

            // Label and print lookups pass their arguments through and append "CN"; no COMMIT is
            // asserted for these two.
            data.Db.Seed("spWMS_GetPrintBoxLabelData", TestData.Table("BoxCode", "L1"));
            Assert.Equal("L1", Cell(Run(data, "WMS_GetPrintBoxLabelData", new[] { "C01", "W1", "T1", "S1", "ST", "X1", "M1" })));
            Assert.Equal(new object[] { "C01", "W1", "T1", "S1", "ST", "X1", "M1", "CN" }, data.Params("spWMS_GetPrintBoxLabelData").Values);

            data.Db.Seed("spWMS_GetMaterialPrintData", TestData.Table("MaterialID", "M1"));
            Assert.Equal("M1", Cell(Run(data, "WMS_GetMaterialPrintData", new[] { "C01", "W1", "2" })));
            Assert.Equal(new object[] { "C01", "W1", "2", "CN" }, data.Params("spWMS_GetMaterialPrintData").Values);
        }

        [Fact]
        public void Boxing_PrintParamSet_InsertsFirstThenUpdatesTheOperatorsSetting()
        {
            // The configuration value contains quotes to check they are doubled inside both INSERT
            // and UPDATE.
            string[] ar = { "C01", "N1", "{'a':1}", "U1" };
            // Nothing is seeded for the first call, so the existence check finds no row and an
            // INSERT follows; the operation returns "1".
            Assert.Equal("1", Scan.ExecEspecialOperate(data.Conn, "CN", "FrmEWMS_PrintParamSet", ar));
            // The seeded row makes the second existence check succeed, so that call updates
            // instead of inserting.
            data.Db.Seed("WMS_Set_Config", TestData.Table("X", "1"));
            Assert.Equal("1", Scan.ExecEspecialOperate(data.Conn, "CN", "FrmEWMS_PrintParamSet", ar));

            var texts = data.Texts();
            // Expected log: texts 0 to 2 are check, INSERT, COMMIT; texts 3 to 5 are check,
            // UPDATE, COMMIT. Type is fixed at 1 and keyed by company and operator.
            Assert.Equal("SELECT TOP 1 1 FROM WMS_Set_Config WHERE CompanyID = 'C01' AND Type = 1 AND Operator = 'U1'", texts[0]);
            // Carriage returns are stripped because the INSERT text spans lines.
            Assert.Equal("INSERT dbo.WMS_Set_Config( CompanyID , Type,TypeName, Condition ,Operator , Remark, ModifyDTM )\nVALUES  ( 'C01' ,1, 'N1' , '{''a'':1}' ,'U1','电商仓储打印设置', GETDATE())", texts[1].Replace("\r", ""));
            Assert.Equal("UPDATE WMS_Set_Config SET Condition = '{''a'':1}',ModifyDTM = GETDATE() WHERE CompanyID = 'C01' AND Operator = 'U1' AND Type = 1", texts[4]);
            Assert.Equal(new[] { "COMMIT", "COMMIT" }, new[] { texts[2], texts[5] });
        }

        // 2.4 拣货
        [Fact]
        public void Picking_MaterialPick_RunsPickBoxDetail()
        {
            data.Db.Seed("spWMS_PickBoxDetail", TestData.Out("@RetVal", 1), TestData.Table("BoxCode", "X1"));

            DataSet r = Run(data, "WMS_MaterialPick", new[] { "C01", "K1", "P1", "U1", "W1" });

            Assert.Equal(new[] { "spWMS_PickBoxDetail", "COMMIT" }, data.Texts());
            // Here -1 comes before "CN" in the parameter list, unlike the delete and print
            // procedures.
            Assert.Equal(new object[] { "C01", "K1", "P1", "U1", "W1", -1, "CN" }, data.Params("spWMS_PickBoxDetail").Values);
            Assert.Equal("X1", Cell(r));
        }

        [Fact]
        public void Picking_MaterialPickTask_And_Cust_BuildPickSqlOfEachRow()
        {
            foreach (string[] op in new[] { new[] { "WMS_MaterialPickTask", "spWMS_MaterialPickTask" }, new[] { "WMS_MaterialPickTask_Cust", "spWMS_MaterialPickTask_Cust" } })
            {
                TestData d = new TestData();
                d.Db.Seed(op[1], TestData.Out("@RetVal", 1));
                DataTable t = TestData.Rows(PickCols, 2);
                DataSet r = Run(d, op[0], TestData.Set(t));

                Assert.Equal(new[] { op[1], "COMMIT" }, d.Texts());
                var p = d.Params(op[1]);
                // Pick tasks pass their batch in @PickSql, not @Sql, one insert per input row.
                Assert.Equal(2, Count(p["@PickSql"], "Insert Into #MaterialPickTask(CompanyID, BillNo, Sequence,"));
                Assert.Contains(" Select 'CompanyID2' CompanyID ,'BillNo2' BillNo ,  'Sequence2' Sequence ,'SourceBillNo2' SourceBillNo ,", (string)p["@PickSql"]);
                Assert.Contains(" 'BarCode2' BarCode ,'ConfirmQty2' Qty ", (string)p["@PickSql"]);
                // Header parameters, including @BoxCode, come from the first row.
                Assert.Equal(new object[] { "CompanyID1", "StockID1", "PersonnelID1", "Operator1", "BoxCode1" }, new[] { "@CompanyID", "@StockID", "@PersonnelID", "@Operator", "@BoxCode" }.Select(n => p[n]));
                Assert.Empty(r.Tables);
            }
        }

        [Fact]
        public void Picking_DeleteByVirtual_FillsTempPickDetailAndCommitsOnRetVal1()
        {
            // Second row has M'2 to check how an apostrophe is handled in this N'' literal insert.
            DataTable t = TestData.Table("PickStorerID,MaterialID,SizeID,Qty", "ST1", "M1", "S1", "2", "ST2", "M'2", "S2", "3");
            data.Db.Seed("spWMS_DeleteMaterialPickDataByVirtual", TestData.Out("@RetVal", 1));

            DataSet r = Run(data, "WMS_DeleteMaterialPickDataByVirtual", new[] { "C01", "K1", "U1", "P1", "W1" }, TestData.Set(t));

            // Unlike the other builders, each row becomes its own Insert into #PickDetail before
            // the procedure runs, and the apostrophe in M'2 is replaced with a typographic quote
            // (’) rather than doubled.
            Assert.Equal(new[]
            {
                "CREATE TABLE #PickDetail(PickStorerID VARCHAR(20), MaterialID VARCHAR(20), SizeID VARCHAR(20), Qty NUMERIC(24,6))",
                "Insert Into #PickDetail (PickStorerID, MaterialID, SizeID, Qty) Values(N'ST1', N'M1', N'S1', N'2') ",
                "Insert Into #PickDetail (PickStorerID, MaterialID, SizeID, Qty) Values(N'ST2', N'M’2', N'S2', N'3') ",
                "spWMS_DeleteMaterialPickDataByVirtual", "COMMIT"
            }, data.Texts());
            // The five string arguments are followed by -1.
            Assert.Equal(new object[] { "C01", "K1", "U1", "P1", "W1", -1 }, data.Params("spWMS_DeleteMaterialPickDataByVirtual").Values);
            Assert.Empty(r.Tables);

            // 过程返回行或 @RetVal 不为 1：回滚，返回其结果
            TestData d = new TestData();
            d.Db.Seed("spWMS_DeleteMaterialPickDataByVirtual", TestData.Out("@RetVal", 1), TestData.Table("ErrorMsg", "已出库"));
            r = Run(d, "WMS_DeleteMaterialPickDataByVirtual", new[] { "C01", "K1", "U1", "P1", "W1" }, TestData.Set(t));
            Assert.Equal("ROLLBACK", d.Texts().Last());
            Assert.Equal("已出库", Cell(r));
        }

        [Fact]
        public void Picking_DeletePickData_CheckPickTask_AndLookUps()
        {
            data.Db.Seed("spWMS_DeleteMaterialPickData", TestData.Table("Msg", "OK"));
            // The seventh argument "5" is sent as the integer 5, and "CN" is appended last.
            Assert.Equal("OK", Cell(Run(data, "WMS_DeleteMaterialPickData", new[] { "C01", "K1", "U1", "P1", "W1", "2", "5", "1" })));
            Assert.Equal(new object[] { "C01", "K1", "U1", "P1", "W1", "2", 5, "1", "CN" }, data.Params("spWMS_DeleteMaterialPickData").Values);
            Assert.Equal("COMMIT", data.Texts().Last());

            data.Db.Seed("spWMS_GetMaterialPickData4Delete", TestData.Table("Sequence", "2"));
            Assert.Equal("2", Cell(Run(data, "WMS_GetMaterialPickData4Delete", new[] { "C01", "K1", "U1", "P1", "W1" })));
            Assert.Equal(new object[] { "C01", "K1", "U1", "P1", "W1", "CN" }, data.Params("spWMS_GetMaterialPickData4Delete").Values);

            data.Db.Seed("spWMS_GetMaterialPickData4DeleteByVirtual", TestData.Table("Sequence", "3"));
            // This virtual variant appends no language parameter.
            Assert.Equal("3", Cell(Run(data, "WMS_GetMaterialPickData4DeleteByVirtual", new[] { "C01", "K1", "P1", "W1" })));
            Assert.Equal(new object[] { "C01", "K1", "P1", "W1" }, data.Params("spWMS_GetMaterialPickData4DeleteByVirtual").Values);

            data.Db.Seed("spWMS_CheckPickTask", TestData.Table("Msg", "锁定"));
            // Ten arguments pass through in order, with "CN" appended.
            string[] ar = Enumerable.Range(0, 10).Select(i => "a" + i).ToArray();
            Assert.Equal("锁定", Cell(Run(data, "WMS_CheckPickTask", ar)));
            Assert.Equal(ar.Concat(new[] { "CN" }), data.Params("spWMS_CheckPickTask").Values);

            data.Db.Seed("Wms_PickTaskPickDetail", TestData.Table("PickQty", "4"));
            // The search builds SET statements for its variables, doubling the quote in W'1 and
            // keeping an empty storer code as ''.
            Assert.Equal("4", Cell(Run(data, "SearchPickDetail", new[] { "C01", "W'1", "" })));
            Assert.Contains("SET @CompanyID = 'C01'\nSET @BillNo = 'W''1'\nSET @StorerCode = ''", data.Texts().Last().Replace("\r", ""));
        }

        // 过程 @RetVal = -1：回滚，返回一行的 ckSaveError
        [Fact]
        public void RetValMinus1_RollsBackAndReturnsSaveError()
        {
            // Nothing is seeded, so none of these calls reports the @RetVal 1 the success tests
            // seed; each operation must roll back and return a single-row table named dtCheck
            // carrying the fixed failure message.
            var cases = new Func<TestData, DataSet>[]
            {
                d => Run(d, "spWMS_UpdateReceiptDetail", TestData.Set(RecRows())),
                d => Run(d, "spWMS_UpdateStyleRecDetail", TestData.Set(RecRows())),
                d => Run(d, "WMS_MaterialRecConfirm", TestData.Set(TestData.Rows(ConfirmCols, 1))),
                d => Run(d, "WMS_MaterialBoxUp", BoxRows()),
                d => Run(d, "WMS_MaterialBoxUp_Cust", BoxRows()),
                d => Run(d, "WMS_ModifyBoxCodeError", TestData.Set(TestData.Rows(ModifyCols, 1))),
                d => Run(d, "WMS_MaterialPickTask", TestData.Set(TestData.Rows(PickCols, 1))),
                d => Run(d, "WMS_MaterialPickTask_Cust", TestData.Set(TestData.Rows(PickCols, 1))),
                d => Run(d, "WMS_DeleteStyleRecDetail", new[] { "C01", "R1", "X1", "P1", "U1" }),
                d => Run(d, "WMS_GetPrintBoxDetail", new[] { "C01", "U1", "K1", "3", "1" }),
                d => Run(d, "WMS_MaterialPick", new[] { "C01", "K1", "P1", "U1", "W1" }),
            };
            foreach (var run in cases)
            {
                // A fresh recorder per case keeps each run's rollback as the last text.
                TestData d = new TestData();
                DataSet r = run(d);
                Assert.Equal("ROLLBACK", d.Texts().Last());
                Assert.Equal("dtCheck", r.Tables[0].TableName);
                Assert.Equal("保存失败！", Cell(r));
                Assert.Single(r.Tables[0].Rows);
            }
        }

        // 过程返回行即拒绝：原样返回并回滚
        [Fact]
        public void RefusalRows_AreReturnedAndRolledBack()
        {
            // Each case pairs a procedure with a refusal table it returns and the operation that
            // calls it; no @RetVal is seeded.
            var cases = new[]
            {
                Tuple.Create("spWMS_SowingOutBoxDetail", TestData.Table("MaterialID,DifQty", "M1", "2"), F(d => Run(d, "WMS_MaterialBoxUp", BoxRows()))),
                Tuple.Create("spWMS_SowingOutBoxDetail", TestData.Table("MaterialID,StorerQty", "M1", "2"), F(d => Run(d, "WMS_MaterialBoxUp", BoxRows()))),
                Tuple.Create("spWMS_SowingOutBoxDetail_Cust", TestData.Table("MaterialID,DifQty", "M1", "2"), F(d => Run(d, "WMS_MaterialBoxUp_Cust", BoxRows()))),
                Tuple.Create("spWMS_SowingOutBoxDetail_Cust", TestData.Table("MaterialID,StorerQty", "M1", "2"), F(d => Run(d, "WMS_MaterialBoxUp_Cust", BoxRows()))),
                Tuple.Create("spWMS_CreateErrorStyleRecBill", TestData.Table("MaterialID,ErrQty", "M1", "2"), F(d => Run(d, "WMS_MaterialRecConfirm", TestData.Set(TestData.Rows(ConfirmCols, 1))))),
                Tuple.Create("spWMS_MaterialPickTask", TestData.Table("MaterialID,Qty", "M1", "2"), F(d => Run(d, "WMS_MaterialPickTask", TestData.Set(TestData.Rows(PickCols, 1))))),
                Tuple.Create("spWMS_MaterialPickTask_Cust", TestData.Table("MaterialID,Qty", "M1", "2"), F(d => Run(d, "WMS_MaterialPickTask_Cust", TestData.Set(TestData.Rows(PickCols, 1))))),
                Tuple.Create("spWMS_DeleteStyleRecDetail", TestData.Table("MaterialID,Qty", "M1", "2"), F(d => Run(d, "WMS_DeleteStyleRecDetail", new[] { "C01", "R1", "X1", "P1", "U1" }))),
                Tuple.Create("spWMS_ModifyBoxCodeError", TestData.Table("MaterialID,Qty", "M1", "2"), F(d => Run(d, "WMS_ModifyBoxCodeError", TestData.Set(TestData.Rows(ModifyCols, 1))))),
            };
            foreach (var c in cases)
            {
                TestData d = new TestData();
                d.Db.Seed(c.Item1, c.Item2);
                DataSet r = c.Item3(d);
                // Only the refusing procedure and ROLLBACK are sent, so for confirmation the
                // second procedure never runs once the error-style bill refuses.
                Assert.Equal(new[] { c.Item1, "ROLLBACK" }, d.Texts());
                // The refusal table comes back as is, checked by its second column name and value.
                Assert.Equal(c.Item2.Columns[1].ColumnName, r.Tables[0].Columns[1].ColumnName);
                Assert.Equal("2", r.Tables[0].Rows[0][1]);
            }
        }

        // 数据库异常：事务内的作业回滚并返回一行的异常信息（或抛出），查询抛出
        [Fact]
        public void DatabaseException_RollsBackWithMessage_OrThrows()
        {
            // Item1 is text that appears in the command made to fail: a procedure name, or a table
            // name inside literal SQL.
            var inTable = new[]
            {
                Tuple.Create("spWMS_UpdateReceiptDetail", F(d => Run(d, "spWMS_UpdateReceiptDetail", TestData.Set(RecRows())))),
                Tuple.Create("spWMS_SowingOutBoxDetail", F(d => Run(d, "WMS_MaterialBoxUp", BoxRows()))),
                Tuple.Create("WMS_MaterialRecConfirm", F(d => Run(d, "WMS_MaterialRecConfirm", TestData.Set(TestData.Rows(ConfirmCols, 1))))),
                Tuple.Create("Wms_PickTaskReceiptDetail", F(d => Run(d, "WMS_MaterialRecConfirmStatus", TestData.Set(TestData.Rows("CompanyID,BillNo,SourceBillNo,SourceBillTypeID", 1))))),
                Tuple.Create("SD_Mat_Material", F(d => Run(d, "WMS_UpdateMaterialBarCode", TestData.Set(TestData.Rows("CompanyID,WaveBillNo,Sequence,MaterialID,SizeID,NewBarCode", 1))))),
                Tuple.Create("spWMS_PickBoxDetail", F(d => Run(d, "WMS_MaterialPick", new[] { "C01", "K1", "P1", "U1", "W1" }))),
                Tuple.Create("spWMS_DeleteMaterialPickDataByVirtual", F(d => Run(d, "WMS_DeleteMaterialPickDataByVirtual", new[] { "C01", "K1", "U1", "P1", "W1" }, TestData.Set(TestData.Rows("PickStorerID,MaterialID,SizeID,Qty", 1))))),
            };
            foreach (var c in inTable)
            {
                TestData d = new TestData();
                d.Db.SeedError(c.Item1, "死锁");
                DataSet r = c.Item2(d);
                // The failing command is the one just before ROLLBACK, and the exception message
                // becomes the returned cell instead of propagating.
                Assert.Contains(c.Item1, d.Texts()[^2]);
                Assert.Equal("ROLLBACK", d.Texts().Last());
                Assert.Equal("死锁", Cell(r));
            }

            // 第二张源单出错
            TestData w = new TestData();
            // The first invoice call succeeds and the second throws, so the whole run rolls back
            // including the first source bill.
            w.Db.Seed("spWMS_CreateInvBillData", TestData.Table("NewBillNo", "IN1"));
            w.Db.SeedError("spWMS_CreateInvBillData", "死锁");
            DataSet wr = Run(w, "WMS_MaterialRecConfirmWCF", TestData.Set(TestData.Rows("CompanyID,BillNo,SourceBillNo,SourceBillTypeID,InOperator", 2), TestData.Rows("SourceBillNo,SourceBillTypeID,Sequence,MaterialID,SizeID,InQty,RemainQty", 2)));
            Assert.Equal(new[] { "spWMS_CreateInvBillData", "ROLLBACK" }, w.Texts().Skip(w.Texts().Count - 2));
            Assert.Equal("死锁", Cell(wr));

            // These operations roll back but rethrow, so the caller sees the exception message.
            data.Db.SeedError("spWMS_DeleteMaterialPickData", "死锁");
            Assert.Equal("死锁", Assert.ThrowsAny<Exception>(() => Run(data, "WMS_DeleteMaterialPickData", new[] { "C01", "K1", "U1", "P1", "W1", "2", "5", "1" })).Message);
            data.Db.SeedError("spWMS_DeleteMaterialBoxUpData", "死锁");
            Assert.Equal("死锁", Assert.ThrowsAny<Exception>(() => Run(data, "WMS_DeleteMaterialBoxUpData", new[] { "C01", "K1", "U1", "P1", "W1", "B1" })).Message);
            data.Db.SeedError("spWMS_DeleteStyleRecDetail2", "死锁");
            Assert.Equal("死锁", Assert.ThrowsAny<Exception>(() => Scan.ExecEspecialOperate(data.Conn, "CN", "Rec_DeleteBoxDetail4Storer", new[] { "C01", "B1", "3", "P1", "U1" })).Message);
            // All three rethrowing operations sent exactly their procedure followed by ROLLBACK.
            Assert.Equal(new[] { "spWMS_DeleteMaterialPickData", "ROLLBACK", "spWMS_DeleteMaterialBoxUpData", "ROLLBACK", "spWMS_DeleteStyleRecDetail2", "ROLLBACK" }, data.Texts());

            // An empty result is queued for the existence check, so the following INSERT is the
            // command that throws; this operation returns the message as a string rather than
            // throwing.
            data.Db.Seed("WMS_Set_Config");
            data.Db.SeedError("WMS_Set_Config", "死锁");
            Assert.Equal("死锁", Scan.ExecEspecialOperate(data.Conn, "CN", "FrmEWMS_PrintParamSet", new[] { "C01", "N1", "x", "U1" }));
            Assert.Equal("ROLLBACK", data.Texts().Last());

            // Read-only lookups let the exception propagate with its message.
            data.Db.SeedError("spWMS_GetPickTaskRecData", "死锁");
            Assert.Equal("死锁", Assert.ThrowsAny<Exception>(() => Run(data, "WMS_GetPickTaskRecData", Enumerable.Range(0, 11).Select(i => "a" + i).ToArray())).Message);
            data.Db.SeedError("Wms_PickTaskPickDetail", "死锁");
            Assert.Equal("死锁", Assert.ThrowsAny<Exception>(() => Run(data, "SearchPickDetail", new[] { "C01", "W1", "" })).Message);
        }

        // DataSet 参数没有表：分派返回空结果
        [Fact]
        public void DataSetWithoutTables_GivesTheDispatchersEmptyResult()
        {
            // Each of these operations given a DataSet with no tables returns a DataSet with no
            // tables.
            foreach (string op in new[] { "spWMS_UpdateReceiptDetail", "spWMS_UpdateReceiptDetail2", "WMS_MaterialRecConfirm", "WMS_MaterialRecConfirmWCF", "WMS_MaterialRecConfirmStatus",
                "spWMS_UpdateStyleRecDetail", "WMS_MaterialBoxUp", "WMS_MaterialBoxUp_Cust", "WMS_ModifyBoxCodeError", "WMS_UpdateMaterialBarCode", "WMS_UpdateMaterialBarCodeWCF",
                "WMS_MaterialPickTask", "WMS_MaterialPickTask_Cust" })
            {
                Assert.Empty(Run(data, op, new DataSet()).Tables);
            }
            // The virtual delete returns null instead, and no command reaches the database for any
            // of them.
            Assert.Null(Run(data, "WMS_DeleteMaterialPickDataByVirtual", new[] { "C01" }, new DataSet()));
            Assert.Empty(data.Texts());
        }

        // 未知的操作类型：各分派抛出“错误的标签!0N”
        [Fact]
        public void UnknownOptionType_ThrowsWrongLabelOfEachDispatcher()
        {
            // Each dispatcher tags its unknown-operation exception with its own two-digit number
            // before the operation name: 01 and 03 for the two ExecEspecialOperate overloads
            // taking arguments or a DataSet, 04, 05 and 06 for the three ExecEspecialOperate2
            // overloads, and 07 for ExecEspecialOperate with both.
            string[] ar = { "C01" };
            DataSet ds = TestData.Set(TestData.Table("A", "1"));
            Assert.Equal("错误的标签!01Nope", Assert.Throws<Exception>(() => Scan.ExecEspecialOperate(data.Conn, "CN", "Nope", ar)).Message);
            Assert.Equal("错误的标签!03Nope", Assert.Throws<Exception>(() => Scan.ExecEspecialOperate(data.Conn, "CN", "Nope", ds)).Message);
            Assert.Equal("错误的标签!04Nope", Assert.Throws<Exception>(() => Run(data, "Nope", ar)).Message);
            Assert.Equal("错误的标签!05Nope", Assert.Throws<Exception>(() => Run(data, "Nope", ds)).Message);
            Assert.Equal("错误的标签!06Nope", Assert.Throws<Exception>(() => Run(data, "Nope", ar, ds)).Message);
            Assert.Equal("错误的标签!07Nope", Assert.Throws<Exception>(() => Scan.ExecEspecialOperate(data.Conn, "CN", "Nope", ar, ds)).Message);
            // Rejection happens before any command is sent.
            Assert.Empty(data.Texts());
        }
    }
}
