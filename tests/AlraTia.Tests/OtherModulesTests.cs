/*
 * Checks the special operations of the remaining modules: lookups and weight queries, batch
 * express saving, storer moves, bill modification, data sync, OMS upload and storer
 * initialisation. Most tests seed an answer by a table, view or procedure name and call one option
 * with string arguments or a DataSet. They then inspect the recorded SQL: which values were
 * written in with doubled quotes and which lists became numbered parameters. The last tests cover
 * seeded database errors, which must roll back and come back as messages, and unknown option
 * names, whose default answer differs by module and must send no command.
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
    /// 作业 5.1 - 5.6：运单打印、门店快递批量、储位上下架、单据修改、数据同步、初始化储位
    /// </summary>
    public class OtherModulesTests
    {
        private readonly TestData data = new TestData();

        /// <summary>
        /// Parameters of the i-th recorded command, counted over all entries, including COMMIT and
        /// ROLLBACK.
        /// </summary>
        private Dictionary<string, object> Sent(int i)
        {
            return data.Db.Sent[i].Parameters;
        }

        [Fact]
        public void PrintExpressSingle_GetLookupDataByCompany_AddLogInfoDoesNothing()
        {
            Lgc_Bill_Base m = data.Module("AlraTia_PrintExpressSingle");
            // Three tables under one seed, because the lookup is a single text command whose first
            // seeded name is Wms_MaterialWeightMaster and it reads three result sets from it.
            data.Db.Seed("Wms_MaterialWeightMaster", TestData.Table("StockID", "S1"), TestData.Table("WaveBillNo", "W1"), TestData.Table("ConsigneeID", "K1"));

            DataSet ds = m.ExecEspecialOperate2(data.Conn, "CN", "GetLookupData", new[] { "C01" });

            Assert.Equal(new object[] { "S1", "W1", "K1" }, ds.Tables.Cast<DataTable>().Select(t => t.Rows[0][0]));
            Assert.Equal("C01", Sent(0)["@CompanyID"]);
            // AddLogInfo is not handled by this overload and sends no command, so the lookup stays
            // the only recorded text.
            Assert.Equal("OptionType is null!", m.ExecEspecialOperate(data.Conn, "CN", "AddLogInfo", new string[0], new DataSet()));
            Assert.Single(data.Texts());
        }

        [Fact]
        public void PrintExpressSingle_GetWeightInfo_PassesStockAndWaveListsAsParameters()
        {
            Lgc_Bill_Base m = data.Module("AlraTia_PrintExpressSingle");

            // The stock and wave lists come as quoted, comma-separated strings; the second call
            // passes a blank wave list.
            m.ExecEspecialOperate2(data.Conn, "CN", "GetWeightInfo", new[] { "C01", "'S1','S2'", "'W1','W2'", "K1", "0", "2026-01-01", "2026-01-31" });
            m.ExecEspecialOperate2(data.Conn, "CN", "GetWeightInfo", new[] { "C01", "'S1'", " ", "K1", "0", "2026-01-01", "2026-01-31" });

            string[] texts = data.Texts().ToArray();
            // Each list is split into numbered parameters (@StockID0, @StockID1), each used twice
            // in the text, and the stock list is reused for ConsigneeID.
            Assert.Equal(2, texts[0].Split("a.StockID in (@StockID0,@StockID1)").Length - 1);
            Assert.Equal(2, texts[0].Split(" AND a.WaveBillNo in (@WaveBillNo0,@WaveBillNo1) ").Length - 1);
            Assert.Contains("c.ConsigneeID in (@StockID0,@StockID1)", texts[0]);
            // The wave parameters are added first, then the stock parameters, then the company.
            Assert.Equal(new object[] { "W1", "W2", "S1", "S2", "C01" }, Sent(0).Values.Take(5));
            // A blank wave list drops the WaveBillNo condition and its parameters; what remains is
            // the stock, company, consignee, the 0, and the two dates.
            Assert.DoesNotContain("WaveBillNo in", texts[1]);
            Assert.Equal(new object[] { "S1", "C01", "K1", "0", "2026-01-01", "2026-01-31" }, Sent(1).Values);
        }

        [Fact]
        public void BatchShopToExpress_GetMasterAndDetail_AndSaveDataThroughTheProcedure()
        {
            Lgc_Bill_Base m = data.Module("AlraTia_BatchShopToExpress");
            // The master-and-detail query is answered from this view name.
            data.Db.Seed("vwSD_VendorManerage", TestData.Table("ExpressID", "E1", "E2"));
            data.Db.Seed("spWMS_SaveBatchShopToExpressInfo", TestData.Table("ErrorCode", "1"));
            // The Insert text reaches the procedure unchanged as a parameter value; it is not run
            // as a command of its own.
            string sql = "Insert Into Wms_Bas_ConsigneeOfExpress (CompanyID, ConsigneeID, ExpressID) Values ('C01', 'K1', 'E1')";

            Assert.Equal(2, m.ExecEspecialOperate2(data.Conn, "CN", "GetMasterAndDetail", new[] { "C01" }).Tables[0].Rows.Count);
            Assert.Equal("1", m.ExecEspecialOperate2(data.Conn, "CN", "SaveData", new[] { "C01", "U01", sql }).Tables[0].Rows[0][0]);

            Assert.Equal("C01", Sent(0)["@CompanyID"]);
            Assert.Equal(new object[] { "C01", "U01", sql }, data.Params("spWMS_SaveBatchShopToExpressInfo").Values);
        }

        [Fact]
        public void StorerMove_StorerUpAndDown_SetTheParentStorerAndLogTheMove_TheStorerListAsParameters()
        {
            Lgc_Bill_Base m = data.Module("AlraTia_StorerMove");
            // Seeded under the storer table, so both move texts get the same two-row answer.
            data.Db.Seed("Wms_Bas_Storer", TestData.Table("n", "1", "2"));

            // StorerUp takes the parent storer as its fifth argument and StorerDown does not, so
            // the storer list is the sixth argument for one and the fifth for the other; the stock
            // S'1 shows a quote doubled in the SET.
            Assert.Equal("2", m.ExecEspecialOperate(data.Conn, "CN", "StorerUp", new[] { "C01", "U01", "P01", "S'1", "PS1", "'R1','R2'" }));
            Assert.Equal("2", m.ExecEspecialOperate(data.Conn, "CN", "StorerDown", new[] { "C01", "U01", "P01", "S1", "'R1','R2'" }));
            // This module does not handle GetLookupData: it gives an empty set and sends no
            // command.
            Assert.Empty(m.ExecEspecialOperate2(data.Conn, "CN", "GetLookupData", new string[0]).Tables);

            string up = data.Texts()[0], down = data.Texts()[1];
            Assert.Matches(@"= 'C01'\s+SET @StockID += 'S''1'\s+SET @ParentStorerID = 'PS1'\s+SET @Operator += 'U01'\s+SET @PersonnelID += 'P01'", up);
            Assert.Matches(@"= 'C01'\s+SET @StockID += 'S1'\s+SET @Operator += 'U01'\s+SET @PersonnelID += 'P01'", down);
            // The move log writes 1 for an up move and 0 for a down move.
            Assert.Contains("SELECT @CompanyID, @StockID, 1, '', StorerID", up);
            Assert.Contains("SELECT @CompanyID, @StockID, 0, '', StorerID", down);
            // Two occurrences, because the list parameters are used both in the log insert and in
            // the storer update.
            Assert.Equal(2, up.Split("StorerID IN (@StorerID0,@StorerID1)").Length - 1);
            Assert.Equal(2, down.Split("StorerID IN (@StorerID0,@StorerID1)").Length - 1);
            // Only the list values become parameters; the other arguments are written into the
            // text.
            Assert.Equal(new object[] { "R1", "R2" }, Sent(0).Values);
            Assert.Equal(new object[] { "R1", "R2" }, Sent(1).Values);
        }

        [Fact]
        public void StorerMove_StorerDown_LogsAndClearsTheStorersOfTheGivenStockOnly()
        {
            data.Module("AlraTia_StorerMove").ExecEspecialOperate(data.Conn, "CN", "StorerDown", new[] { "C01", "U01", "P01", "S1", "R1" });

            // Both the logging select and the clearing update filter by stock as well as by
            // company.
            Assert.Matches(@"FROM\s+Wms_Bas_Storer\s+WHERE\s+CompanyID = @CompanyID\s+AND\s+StockID = @StockID\s+AND\s+StorerID IN", data.Texts()[0]);
            Assert.Matches(@"SET\s+ParentStorerID = ''\s+WHERE\s+CompanyID = @CompanyID\s+AND\s+StockID = @StockID\s+AND\s+StorerID IN", data.Texts()[0]);
        }

        /// <summary>
        /// Three bills of different types, used with the DataSet overloads.
        /// </summary>
        private static DataTable Bills()
        {
            return TestData.Table("CompanyID,BillNo,BillTypeID", "C01", "B1", "Sal_Ship", "C01", "B2", "Pur_Receipt", "C01", "B3", "Inv_MovReq");
        }

        [Fact]
        public void BillModify_DelLocalSourceBill_StopsAtTheFirstBillTheDatabaseRefuses()
        {
            Lgc_Bill_Base m = data.Module("AlraTia_BillModify");
            // Three answers in turn: 1 for B1, a refusal message for B2, and a final 1 that stays.
            // The refusal stops the loop before B3, and the later single-bill call for B'4 gets
            // the kept 1.
            data.Db.Seed("Wms_PickTaskContainBillList", TestData.Table("r", "1"));
            data.Db.Seed("Wms_PickTaskContainBillList", TestData.Table("r", "单据已经生成任务方案，不能操作！"));
            data.Db.Seed("Wms_PickTaskContainBillList", TestData.Table("r", "1"));

            Assert.Equal("单据已经生成任务方案，不能操作！", m.ExecEspecialOperate(data.Conn, "CN", "DelLocalSourceBill", TestData.Set(Bills())));
            Assert.Equal("1", m.ExecEspecialOperate(data.Conn, "CN", "DelLocalSourceBill", new[] { "C01", "B'4", "Pur_Reject" }));

            string[] texts = data.Texts().ToArray();
            // Three texts: B1, B2 and the single bill; no COMMIT or ROLLBACK is recorded for these
            // deletions.
            Assert.Equal(3, texts.Length);
            Assert.Contains("Select @CompanyID = 'C01', @BillNo = 'B1', @BillTypeID = 'Sal_Ship', @FormLang = 'CN'", texts[0]);
            Assert.Contains("@BillNo = 'B2', @BillTypeID = 'Pur_Receipt'", texts[1]);
            Assert.Contains("@BillNo = 'B''4', @BillTypeID = 'Pur_Reject'", texts[2]);
        }

        [Fact]
        public void BillModify_UpdateERPBillWMSStatus_ResetsEachBill_AndBackAuditsWhenAsked()
        {
            Lgc_Bill_Base m = data.Module("AlraTia_BillModify");
            // Only the back-audit procedure is seeded; the reset texts get no answer.
            data.Db.Seed("spWMS_BackAuditERPBillNo", TestData.Out("@RetVal", 1));

            // With a DataSet, the strings are the company, operator and user name, applied to
            // every bill. With six strings, they are the company, bill, type, operator, user name
            // and a back-audit flag of 1.
            Assert.Equal("1", m.ExecEspecialOperate(data.Conn, "CN", "UpdateERPBillWMSStatus", new[] { "C01", "U01", "张三" }, TestData.Set(Bills())));
            Assert.Equal("1", m.ExecEspecialOperate(data.Conn, "CN", "UpdateERPBillWMSStatus", new[] { "C01", "B9", "Sal_Reject", "U'02", "李四", "1" }));

            string[] texts = data.Texts().ToArray();
            // Three resets from the DataSet call, then the single bill's reset, its back-audit
            // procedure and one COMMIT; the DataSet call records no transaction entry.
            Assert.Equal(new[] { "spWMS_BackAuditERPBillNo", "COMMIT" }, texts.Skip(4));
            Assert.Contains("Select @CompanyID = 'C01', @BillNo = 'B1', @BillTypeID = 'Sal_Ship', @Operator = 'U01', @UserName = '张三'", texts[0]);
            Assert.Contains("@BillNo = 'B3', @BillTypeID = 'Inv_MovReq'", texts[2]);
            Assert.Contains("@BillNo = 'B9', @BillTypeID = 'Sal_Reject', @Operator = 'U''02', @UserName = '李四'", texts[3]);
            // The back-audit procedure receives the company, bill, type and operator, followed by
            // -1.
            Assert.Equal(new object[] { "C01", "B9", "Sal_Reject", "U'02", -1 }, Sent(4).Values);
        }

        [Fact]
        public void BillModify_UpdateERPBillWMSStatus_BackAuditRefused_IsNotReportedAsDone()
        {
            // RetVal 0 from the back-audit procedure makes the call answer "0" and roll back the
            // reset.
            data.Db.Seed("spWMS_BackAuditERPBillNo", TestData.Out("@RetVal", 0));

            Assert.Equal("0", data.Module("AlraTia_BillModify").ExecEspecialOperate(data.Conn, "CN", "UpdateERPBillWMSStatus", new[] { "C01", "B9", "Sal_Reject", "U02", "李四", "1" }));
            Assert.Equal("ROLLBACK", data.Texts().Last());
        }

        [Fact]
        public void BillModify_GetERP_BillTable_AndGetLocalUsedBill_BuildTheirQueries_TheBillTypesAsParameters()
        {
            Lgc_Bill_Base m = data.Module("AlraTia_BillModify");
            data.Db.Seed("Wms_PickTaskContainBillList", TestData.Table("BillNo", "B1", "B2"));

            // Arguments 2 to 7 are empty here, and the last one is a raw condition that is
            // appended to the text as given.
            m.ExecEspecialOperate2(data.Conn, "CN", "GetERP_BillTable", new[] { "C'01", "'Sal_Ship'", "", "", "", "", "", "S1", "S2", "V1", "And A.BillNo Like 'B%'" });
            DataSet used = m.ExecEspecialOperate2(data.Conn, "CN", "GetLocalUsedBill", new[] { "C01", "Select 'B1' BillNo Into #BillList" });

            string erp = data.Texts()[0];
            // The type list becomes @BillTypeID0 and the company is written in with its quote
            // doubled; the same filter is built for the in-bill and out-bill views.
            Assert.Contains("from vwWMS_InBill A Where BillTypeID in (@BillTypeID0)  And A.CompanyID = 'C''01'", erp);
            Assert.Contains("from vwWMS_OutBill A Where BillTypeID in (@BillTypeID0)  And", erp);
            Assert.Equal(new object[] { "Sal_Ship" }, Sent(0).Values);
            Assert.Contains("And A.StockID = 'S1' And A.BillNo Like 'B%' And A.BillStatus = 4", erp);
            // S2 filters OutStockID before the Union All and InStockID in the last part.
            Assert.Contains(" And A.VendCustID = 'V1'  And A.OutStockID = 'S2'  Union All Select", erp);
            Assert.EndsWith(" And A.InStockID = 'S2'  ) As A Order By BillTypeID, BillNo, VendCustID, ExchangeStockID ", erp);
            // GetLocalUsedBill puts the caller's temp-table script in front of its own query over
            // #BillList, then filters by company.
            Assert.StartsWith("Select 'B1' BillNo Into #BillList Select A.* From #BillList As A", data.Texts()[1]);
            Assert.Contains("B.CompanyID = 'C01'", data.Texts()[1]);
            Assert.Equal(2, used.Tables[0].Rows.Count);
        }

        [Fact]
        public void DataSync_DeleteAndInsertTable_DeletesByTheWhereThenInsertsEachRow_IntoTheNamedTableAsAQuotedIdentifier()
        {
            // The expected insert writes O'Neil with a typographic apostrophe:
            // DeleteAndInsertTable replaces the straight quote instead of doubling it.
            DataTable rows = TestData.Table("CompanyID,Name", "C01", "A", "C01", "O'Neil");
            data.Db.Seed("Wms_Bas_Test", TestData.Table("n", "1"));

            DataSet result = data.Module("AlraTia_DataSync").ExecEspecialOperate2(data.Conn, "CN", "DeleteAndInsertTable", new[] { "Wms_Bas_Test", "Where CompanyID = 'C01'" }, TestData.Set(rows));

            // The answer row is 1 and 3, which matches the delete plus the two inserts.
            Assert.Equal(new object[] { "1", "3" }, result.Tables[0].Rows[0].ItemArray);
            // The table name is put in brackets, and the where argument is appended after it as
            // given.
            Assert.Equal(new[]
            {
                " Delete From [Wms_Bas_Test] Where CompanyID = 'C01'",
                "Insert Into [Wms_Bas_Test] (CompanyID, Name) Values(N'C01', N'A') ",
                "Insert Into [Wms_Bas_Test] (CompanyID, Name) Values(N'C01', N'O’Neil') ",
                "COMMIT"
            }, data.Texts());
        }

        [Fact]
        public void OMSDataSync_UploadCancelInfo_MarksStylesAndMaterialsCancelledInOneTransaction()
        {
            DataTable styles = TestData.Table("CompanyID,ExhibitionID,StyleID,ColorID", "C01", "EX1", "ST1", "RED", "C01", "EX1", "ST2", "BLUE");
            DataTable materials = TestData.Table("CompanyID,ExhibitionID,MaterialID", "C01", "EX1", "M1");
            data.Db.Seed("SD_Web_Exhibition_StylesColor", TestData.Table("n", "1"));

            Assert.Equal("2", data.Module("ZenvivelOMS_DataSync").ExecEspecialOperate(data.Conn, "CN", "UploadCancelInfo", TestData.Set(styles, materials)));

            // One parameterized update per style row and one per material row, then COMMIT: four
            // commands in one transaction.
            Assert.Equal(4, data.Texts().Count);
            Assert.Equal("COMMIT", data.Texts()[3]);
            Assert.Equal(new object[] { "C01", "EX1", "ST2", "BLUE" }, Sent(1).Values);
            Assert.Contains("UPDATE SD_Web_Exhibition_Material", data.Texts()[2]);
            Assert.Equal(new object[] { "C01", "EX1", "M1" }, Sent(2).Values);
        }

        [Fact]
        public void OMSDataSync_UploadOrderingBill_ReplacesEachBillWithItsDetailAndSizes()
        {
            // Two bills, each with one detail row and one size row; detail O1 has an empty Price.
            DataTable master = TestData.Table("CompanyID,BillNo,ExhibitionID,ExhibitionSequence,VendCustID", "C01", "O1", "EX1", "2", "K1", "C01", "O2", "EX1", "2", "K2");
            DataTable detail = TestData.Table("BillNo,Sequence,MaterialID,Qty,Price", "O1", "1", "M1", "5", "", "O2", "1", "M2", "6", "9.5");
            DataTable size = TestData.Table("BillNo,Sequence,SizeID,Qty", "O1", "1", "Z1", "5", "O2", "1", "Z2", "6");
            foreach (DataTable t in new[] { master, detail })
            {
                // Adds, empty, the other columns the upload reads, so the test can see how empty
                // values are passed.
                foreach (string c in "BillDate,OperationAreaID,BillTypeID,ManualBillNo,SettleTypeID,CurrencyOperator,Operator,SourceType,BillStatus,Remark,ModifyDTM,StyleID,ColorID,PayAmount,RetailPrice,BalaPrice,Discount,Discount2,ShipDate,RetailAmount,IsCancel".Split(','))
                {
                    if (!t.Columns.Contains(c)) t.Columns.Add(c);
                }
            }
            data.Db.Seed("SD_Web_OrderDetail", TestData.Table("n", "1"));

            Assert.Equal("4", data.Module("ZenvivelOMS_DataSync").ExecEspecialOperate(data.Conn, "CN", "UploadOrderingBill", TestData.Set(master, detail, size)));

            List<string> texts = data.Texts();
            // Ten commands end in one COMMIT: the meeting check comes first, the second bill's key
            // is a parameter at index 3, and its master insert follows at index 4.
            Assert.Equal(10, texts.Count);
            Assert.Equal(new object[] { "C01", "EX1" }, Sent(0).Values);
            Assert.Equal(new object[] { "C01", "O2" }, Sent(3).Values);
            Assert.Contains("INSERT INTO SD_Web_OrderMaster", texts[4]);
            Assert.Equal("K2", Sent(4)["@VendCustID"]);
            Assert.Equal("2", Sent(4)["@ExhibitionSequence"]);
            // An empty Price is sent as DBNull, while 9.5 stays text.
            Assert.Equal(DBNull.Value, Sent(5)["@Price"]);
            Assert.Equal("9.5", Sent(6)["@Price"]);
            Assert.Equal(new object[] { "C01", "O2", "1", "Z2", "6" }, Sent(8).Values);
            Assert.Equal("COMMIT", texts[9]);
        }

        [Fact]
        public void OMSDataSync_UpdateCancelInfo2Upload_AndTheQueries_PassTheirParameters()
        {
            Lgc_Bill_Base m = data.Module("ZenvivelOMS_DataSync");
            data.Db.Seed("SD_Web_OrderingMeeting_Notify", TestData.Table("n", "1"));
            data.Db.Seed("spOMS_Bas_GetCurrentOrderingInfo", TestData.Table("ExhibitionID", "EX1"));

            // The notify id is passed as a parameter, not written into the text.
            Assert.Equal("1", m.ExecEspecialOperate(data.Conn, "CN", "UpdateCancelInfo2Upload", new[] { "N1" }));
            Assert.Equal("EX1", m.ExecEspecialOperate2(data.Conn, "CN", "GetCurrentOrderMeetingInfo", new[] { "C01" }).Tables[0].Rows[0][0]);
            m.ExecEspecialOperate2(data.Conn, "CN", "QueryCancelInfo", new[] { "C01", "EX1" });
            m.ExecEspecialOperate2(data.Conn, "CN", "QueryOrderingBill", new[] { "C01", "EX1", "3" });

            Assert.Equal("update SD_Web_OrderingMeeting_Notify set Remark = 'cancel_upload' where NotifyID = @NotifyID", data.Texts()[0]);
            Assert.Equal("N1", Sent(0)["@NotifyID"]);
            Assert.Equal("C01", Sent(1)["@CompanyID"]);
            Assert.Contains("FROM   SD_Web_Exhibition_StylesColor", data.Texts()[2]);
            Assert.Equal(new object[] { "C01", "EX1" }, Sent(2).Values);
            Assert.Contains("FROM   SD_Web_OrderMaster a", data.Texts()[3]);
            Assert.Equal(new object[] { "C01", "EX1", "3" }, Sent(3).Values);
        }

        [Fact]
        public void StorerInitHWcf_ChecksSayOneWhenTheStockIsFree_AndUpdateSetsTheFlag()
        {
            Lgc_Bill_Base m = data.Module("AlraTia_StorerInitHWcf");
            // The first check finds a row and answers 1; the second finds none and answers 0, and
            // the empty answer stays for the flag update as well.
            data.Db.Seed("Bas_Stock", TestData.Table("x", "1"));
            data.Db.Seed("Bas_Stock", TestData.Table("x"));

            Assert.Equal("1", m.ExecEspecialOperate(data.Conn, "CN", "CheckInitStorerAudit", new[] { "C01", "S'1" }));
            Assert.Equal("0", m.ExecEspecialOperate(data.Conn, "CN", "CheckInitStorerBackAudit", new[] { "C01", "S1" }));
            Assert.Equal("0", m.ExecEspecialOperate(data.Conn, "CN", "UpdateInitStorerFlag", new[] { "C01", "S1", "1" }));

            string[] texts = data.Texts().ToArray();
            // The audit check writes the stock in with its quote doubled and only looks at bills
            // below status 4; the back-audit check has no status condition.
            Assert.Contains("where a.CompanyID = 'C01' And a.StockID = 'S''1' ", texts[0]);
            Assert.Contains("b.BillStatus<4", texts[0]);
            Assert.Contains("where a.StockID = 'S1' And a.CompanyID = 'C01'", texts[1]);
            Assert.DoesNotContain("BillStatus", texts[1]);
            Assert.Equal("Update Bas_Stock Set InitStorerFlag='1' where CompanyID = 'C01' And StockID = 'S1'", texts[2]);
        }

        [Fact]
        public void DatabaseErrors_RollBackAndComeBackAsMessages()
        {
            // One error per module, each seeded under the name by which its command is answered.
            data.Db.SeedError("spWMS_SaveBatchShopToExpressInfo", "死锁");
            data.Db.SeedError("Wms_PickTaskContainBillList", "超时");
            data.Db.SeedError("Wms_Bas_Test", "主键重复");
            data.Db.SeedError("SD_Web_Exhibition_Material", "死锁");
            data.Db.SeedError("Bas_Stock", "无权限");
            DataSet cancel = TestData.Set(TestData.Table("CompanyID,ExhibitionID,StyleID,ColorID", "C01", "EX1", "ST1", "RED"), TestData.Table("CompanyID,ExhibitionID,MaterialID", "C01", "EX1", "M1"));

            DataSet save = data.Module("AlraTia_BatchShopToExpress").ExecEspecialOperate2(data.Conn, "CN", "SaveData", new[] { "C01", "U01", "x" });
            // BatchShopToExpress returns the message first and -1 second, the reverse of
            // DataSync's row of -1 and then the message.
            Assert.Equal(new object[] { "死锁", "-1" }, save.Tables[0].Rows[0].ItemArray);
            Assert.Equal("超时", data.Module("AlraTia_BillModify").ExecEspecialOperate(data.Conn, "CN", "DelLocalSourceBill", new[] { "C01", "B1", "Sal_Ship" }));
            // After the failure, DelLocalSourceBill writes a Wms_Log row that puts the bill number
            // and type in the StockID and LogFlag columns, the option name in ErrorCode, and the
            // exception text, starting with its type name, in ErrorMsg.
            Assert.StartsWith(" INSERT INTO Wms_Log(CompanyID, StockID, LogFlag, ErrorCode, ErrorMsg, ModifyDTM) VALUES ('C01', 'B1', 'Sal_Ship', 'DelLocalSourceBill', 'System.Data.DataException: 超时", data.Texts().Last());
            DataSet sync = data.Module("AlraTia_DataSync").ExecEspecialOperate2(data.Conn, "CN", "DeleteAndInsertTable", new[] { "Wms_Bas_Test", "" }, TestData.Set(TestData.Table("A", "1", "2")));
            Assert.Equal(new object[] { "-1", "主键重复" }, sync.Tables[0].Rows[0].ItemArray);
            Assert.Equal("ROLLBACK", data.Texts().Last());
            Assert.Equal("死锁", data.Module("ZenvivelOMS_DataSync").ExecEspecialOperate(data.Conn, "CN", "UploadCancelInfo", cancel));
            Assert.Equal("ROLLBACK", data.Texts().Last());
            // StorerInitHWcf gives the message back; no ROLLBACK is asserted for it.
            Assert.Equal("无权限", data.Module("AlraTia_StorerInitHWcf").ExecEspecialOperate(data.Conn, "CN", "UpdateInitStorerFlag", new[] { "C01", "S1", "1" }));
        }

        [Fact]
        public void OMSDataSync_UploadOrderingBill_AlreadyConfirmedMeeting_Gives101AndWritesNothing()
        {
            // A row from SD_Web_OrderingMeeting makes the upload answer -101 after its one check
            // query; no delete or insert follows.
            data.Db.Seed("SD_Web_OrderingMeeting", TestData.Table("ExhibitionID", "EX1"));
            DataSet bill = TestData.Set(TestData.Table("CompanyID,ExhibitionID,BillNo", "C01", "EX1", "O1"), new DataTable(), new DataTable());

            Assert.Equal("-101", data.Module("ZenvivelOMS_DataSync").ExecEspecialOperate(data.Conn, "CN", "UploadOrderingBill", bill));
            Assert.Single(data.Texts());
        }

        [Fact]
        public void UnknownOptionTypes_BillModifyThrows_OthersAnswerTheirDefault()
        {
            // For an unknown option, BillModify throws 错误的标签! plus the option name with either
            // DataSet overload, but answers -1 or null for string arguments alone.
            Exception ex = Assert.Throws<Exception>(() => data.Module("AlraTia_BillModify").ExecEspecialOperate(data.Conn, "CN", "NoSuchOption", new DataSet()));
            Assert.Equal("错误的标签!NoSuchOption", ex.Message);
            Assert.Throws<Exception>(() => data.Module("AlraTia_BillModify").ExecEspecialOperate(data.Conn, "CN", "NoSuchOption", new string[0], new DataSet()));
            Assert.Equal("-1", data.Module("AlraTia_BillModify").ExecEspecialOperate(data.Conn, "CN", "NoSuchOption", new string[0]));
            Assert.Null(data.Module("AlraTia_BillModify").ExecEspecialOperate2(data.Conn, "CN", "NoSuchOption", new string[0]));
            Assert.Equal("OptionType is null!", data.Module("AlraTia_StorerMove").ExecEspecialOperate(data.Conn, "CN", "NoSuchOption", new string[0]));
            Assert.Equal("OptionType is null!", data.Module("AlraTia_BatchShopToExpress").ExecEspecialOperate(data.Conn, "CN", "NoSuchOption", new DataSet()));
            Assert.Empty(data.Module("AlraTia_BatchShopToExpress").ExecEspecialOperate2(data.Conn, "CN", "NoSuchOption", new string[0]).Tables);
            // Other modules answer their own defaults: OptionType is null!, an empty set, 0, an
            // empty string or null.
            Assert.Equal("0", data.Module("AlraTia_StorerInitHWcf").ExecEspecialOperate(data.Conn, "CN", "NoSuchOption", new string[0]));
            Assert.Equal("", data.Module("ZenvivelOMS_DataSync").ExecEspecialOperate(data.Conn, "CN", "NoSuchOption", new DataSet()));
            Assert.Null(data.Module("ZenvivelOMS_DataSync").ExecEspecialOperate2(data.Conn, "CN", "NoSuchOption", new string[0]));
            Assert.Null(data.Module("AlraTia_DataSync").ExecEspecialOperate2(data.Conn, "CN", "NoSuchOption", new string[0], new DataSet()));
            // None of these unknown options sends a command.
            Assert.Empty(data.Texts());
        }
    }
}
