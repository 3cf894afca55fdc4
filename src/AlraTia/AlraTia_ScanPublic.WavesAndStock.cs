/*
 * Warehouse handling for outbound waves, storage-location stock, return-goods boxes, stock moves,
 * bill auto-approval and per-user settings, over the DataAccess helpers. Most methods read
 * positional values from a string array, bind them to named parameters or format them into SQL,
 * and run a query or stored procedure on a fresh connection. Methods that write open a connection
 * and transaction together, commit when the work succeeds, roll back on failure and close the
 * connection in a finally block. CreateWaveBillOut and spWMS_Inv_StorerMove2 first fill a session
 * temp table on the transaction's connection and then call a procedure on that same transaction,
 * so the temp table is in place when the procedure runs.
 */
using DBACCESS;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace AlraTia
{
    public partial class AlraTia_ScanPublic:AlraTia_Base
    {      
        /// <summary>
        /// Each list entry is a positional row. Indexes 0–2 (company, source bill, bill type) and
        /// 7–10 (stock, user, personnel, sowing storer) are read from the first entry only. Indexes
        /// 3–6 (material, size, storer, qty) are read from every entry. The list must hold at least
        /// one entry. Returns the result of ReturnErrorCodeAndMessage: code "1" with the new wave
        /// bill number, or "-1" with an error text.
        /// </summary>
        public static DataSet CreateWaveBillOut(string connString, string sysLang, List<string[]> list)
        {
            // The connection and transaction opened here are shared by every statement in the
            // transaction overload, and the finally block at the end closes the connection.
            IDbConnection myConn = DataAccess.GetConn(connString);
            IDbTransaction myTran = DataAccess.OpenTrans(myConn);
            string[] saddParamter = list[0];

            string companyID = saddParamter[0];
            string sourceBillNo = saddParamter[1];
            string sourceBillTypeID = saddParamter[2];
            string MaterialID = string.Empty;
            string sizeID = string.Empty;
            string companyStockID = string.Empty;
            string qty = string.Empty;
            string stockID = saddParamter[7];
            string userID = saddParamter[8];
            string personnelID = saddParamter[9];
            string sowStorerID = saddParamter[10];
 
            //建立Detail表
            DataTable dtableDetailGet = new DataTable();
            // These column names match the columns of the #PickDetail temp table that the
            // transaction overload creates and fills from this table.
            DataColumnCollection clumnsPickDetail = dtableDetailGet.Columns;
            clumnsPickDetail.Add("CompanyID", typeof(string));
            clumnsPickDetail.Add("BillNo", typeof(string));
            clumnsPickDetail.Add("BillTypeID", typeof(string));
            clumnsPickDetail.Add("MaterialID", typeof(string));
            clumnsPickDetail.Add("SizeID", typeof(string));
            clumnsPickDetail.Add("StorerID", typeof(string));
            clumnsPickDetail.Add("Qty", typeof(string));
            
            // The header values repeat on every detail row. For example, two list entries for bill
            // B1 give two rows, both with BillNo B1, each with its own material, size, storer and
            // qty.
            for (int i = 0; i < list.Count; i++)
            {
                string[] sadd = list[i];
                MaterialID = sadd[3];
                sizeID = sadd[4];
                companyStockID = sadd[5];
                qty = sadd[6];

                DataRow dr = dtableDetailGet.NewRow();

                dr["CompanyID"] = companyID;
                dr["BillNo"] = sourceBillNo;
                dr["BillTypeID"] = sourceBillTypeID;
                dr["MaterialID"] = MaterialID;
                dr["SizeID"] = sizeID;
                dr["StorerID"] = companyStockID;
                dr["Qty"] = qty;

                dtableDetailGet.Rows.Add(dr);
            }

            try
            {
                    // Runs on myTran, so the temp table, its inserted rows and the wave procedure
                    // all commit or roll back together.
                    string waveBillNo = CreateWaveBillOut(myTran, companyID,
                    stockID, userID, personnelID, sourceBillNo,
                    sourceBillTypeID, sowStorerID, dtableDetailGet);
                    //产生任务波次异常，直接终止返回错误提示
                    if (isNull(waveBillNo))
                    {
                        // An empty wave number means the procedure returned no bill, so all staged
                        // work is discarded before the error code "-1" is returned.
                        myTran.Rollback();
                        return AlraTia_Base.ReturnErrorCodeAndMessage("-1", "产生任务波次失败!" + "null"  );
                    }

                    myTran.Commit();
                    // On success the message part carries the wave bill number, not a text
                    // message.
                    return AlraTia_Base.ReturnErrorCodeAndMessage("1", waveBillNo);
            }
            catch (Exception ex)
            {
                // The error log is written under the label "CreateOutWaveByBox", not under this
                // method's name, so searches of the log must use that label.
                myTran.Rollback();
                AlraTiaPublic.SaveErrorLog(connString, companyID, stockID,
                    "CreateOutWaveByBox",
                    sourceBillNo, ex.Message);
                return AlraTia_Base.ReturnErrorCodeAndMessage("-1", "产生出货任务失败！" + ex.Message);
            }
            finally
            {
                // Runs on every path, including the early return after a rollback, so the
                // connection is closed on every outcome.
                DataAccess.Close(myConn);
            }            
        }

        /// <summary>
        /// Positions used: 0 company code, 1 stock code, 3 company ID, 4 source bill, 5 bill type.
        /// The whole array, including position 2, is also passed on to ProjectCalcPickDetail.
        /// Returns the first table of that call's result.
        /// </summary>
        public static DataTable GetTaskDetail(string connString, string sysLang, string[] arParameter)
        {

            string stockCode = arParameter[1];
            string companycode = arParameter[0];
            string mcompanyID = arParameter[3];
            string sourceBillNo = arParameter[4];
            string sourceBillTypeID = arParameter[5];
            using IDbConnection myConn = DataAccess.GetConn(connString);
            IDbTransaction myTran = DataAccess.OpenTrans(myConn);

            // Selects the sowing storer for the company and stock: ExtentCode '3', StorerKind '3',
            // and enabled through AllowUsed = 1.
            string findSowStorerIDScript = @" SELECT StorerID FROM Wms_Bas_Storer WHERE CompanyID = '{0}' AND StockID = '{1}' AND ExtentCode = '3' AND StorerKind = '3' and AllowUsed = 1 ";
            // This lookup runs on its own connection through connString and not on myTran.
            string sowStorerID = DataAccess.ExecuteScalar<string>(connString, string.Format(findSowStorerIDScript, SF(companycode), SF(stockCode)));
            DataSet dsDetailParm = new DataSet();
            DataTable dtableDetailParm = new DataTable();
            dsDetailParm.Tables.Add(dtableDetailParm);
            DataColumnCollection clumnsDetailParm = dtableDetailParm.Columns;
            clumnsDetailParm.Add("BillNo", typeof(string));
            clumnsDetailParm.Add("BillTypeID", typeof(string));
            clumnsDetailParm.Add("SowingStorerID", typeof(string));
            // The parameter set carries exactly one row: the source bill, its type and the sowing
            // storer found above.
            DataRow dr = dsDetailParm.Tables[0].NewRow();
            dr["BillNo"] = sourceBillNo;
            dr["BillTypeID"] = sourceBillTypeID;
            dr["SowingStorerID"] = sowStorerID;
            dsDetailParm.Tables[0].Rows.Add(dr);
            DataSet detailDs = AlraTia_ProjectThird.ProjectCalcPickDetail(connString, sysLang,
                                arParameter, dsDetailParm);
            DataTable taskDetailTable = detailDs.Tables[0];

            myTran.Commit();
            return taskDetailTable;
        }

        /// <summary>
        /// Only the option text "GetOutBillSize" (surrounding spaces are ignored) runs the
        /// procedure. Any other option returns null. arParameter[0] is the company and
        /// arParameter[1] the move-bill list. The ship-bill and purchase-reject lists are passed as
        /// empty strings, and RetMatCollect is fixed at 1.
        /// </summary>
        public static System.Data.DataSet GetOutBillSize(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet detailDs = null;
            string scriptName = string.Empty;

            if (optionType.Trim() == "GetOutBillSize")//获取出货数量
            {
                IDbDataParameter[] dbPara = new IDbDataParameter[6];
                dbPara[0] = DataAccess.CreateInParam("@CompanyID", DbType.String, 0, arParameter[0]);
                dbPara[1] = DataAccess.CreateInParam("@RetMatCollect", DbType.Int32, 0, 1);
                dbPara[2] = DataAccess.CreateInParam("@ShipBillList", DbType.String, 0, "");
                dbPara[3] = DataAccess.CreateInParam("@MovBillList", DbType.String, 0, arParameter[1]);
                dbPara[4] = DataAccess.CreateInParam("@PurRejectBillList", DbType.String, 0, "");
                dbPara[5] =DataAccess.CreateInParam("@PriorityScript", DbType.String, 0, "");
                

                IDbConnection myConn = DataAccess.GetConn(connString);               
                detailDs = DataAccess.RunProc(myConn, dbPara, "spWms_Inv_GetTaskOutDetail", true);
            }
            return detailDs;
        }
       
        /// <summary>
        /// Creates #PickDetail on the transaction's session, fills it from dtPickDetail, then calls
        /// spWMS_CreateWaveBillOut on the same session. The order matters: the create must come
        /// before the inserts, and both must come before the procedure call. Returns the output
        /// wave bill number, or an empty string when none comes back.
        /// </summary>
        public static string CreateWaveBillOut(IDbTransaction tran, string CompanyID, string StockID, string UserID,
                string PersonnelID, string SourceBillNo,
                string SourceBillTypeID,  string SowStorerID,
                DataTable dtPickDetail)
        {
            string sqlCreatePickDetail = @"
 Create Table #PickDetail(
    CompanyID VARCHAR(20), BillNo VARCHAR(40), BillTypeID VARCHAR(20), 
    MaterialID VARCHAR(20), SizeID VARCHAR(20), StorerID VARCHAR(20), Qty int )
";
            // The insert SQL is only built here. It runs after the create statement below, because
            // the table must exist first.
            var clPickDetail = AlraTia_Base.GetAllRowSaveSql("#PickDetail", dtPickDetail);
            DataAccess.TranExecuteNonQuery(tran, sqlCreatePickDetail);
            DataAccess.TranExecuteNonQuery(tran, clPickDetail);

            string[] aReturn;
            string[] aOutPutParameter = new string[] { "@WaveBillNo" };
            // PickType is fixed at "0" and SowingType at "1". @WaveBillNo is the only output, and
            // its initial value is empty.
            IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    DataAccess.CreateInParam("@CompanyID", DbType.String, 100, CompanyID),
                    DataAccess.CreateInParam("@StockID", DbType.String, 100, StockID),
                    DataAccess.CreateInParam("@UserID", DbType.String, 100, UserID),
                    DataAccess.CreateInParam("@PersonnelID", DbType.String, 100, PersonnelID),
                    DataAccess.CreateInParam("@SourceBillNo", DbType.String, 100, SourceBillNo),
                    DataAccess.CreateInParam("@SourceBillTypeID", DbType.String, 100, SourceBillTypeID),
                    DataAccess.CreateInParam("@PickType", DbType.String, 100, "0"),
                    DataAccess.CreateInParam("@SowingType", DbType.String, 100, "1"),
                    DataAccess.CreateInParam("@SowStorerID", DbType.String, 100,SowStorerID ),
                    DataAccess.CreateInOutParam("@WaveBillNo", DbType.String, 100, "")
                };
            // aOutPutParameter names one output, so aReturn[0] is read as the @WaveBillNo value.
            DataAccess.TranRunProc("spWMS_CreateWaveBillOut", dbPara, tran, aOutPutParameter, out aReturn);
            string sWaveBillNo = "";
            // A null array or a blank value both leave the empty string. The connection-string
            // overload treats that as failure and rolls back.
            if (aReturn != null && !isNull(aReturn[0]))
            {
                sWaveBillNo = aReturn[0];
            }
            return sWaveBillNo;
        }

        /// <summary>
        /// 获取摆货控制表
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public static DataTable GetCheckTaskDetail(string connString, string[] arParameter)
        {
            // Positions: 0 company, 1 wave bill number (matched against both a.BillNo and the
            // log's WaveBillNo), 2 personnel.
            string companyID = arParameter[0];
            string BillNo = arParameter[1];
            string personnelID = arParameter[2];

            // The query selects a.* and groups by a fixed column list, so the GROUP BY must name
            // every column of wms_picktaskstockcheckperson. A column added to that table has to be
            // added to the GROUP BY as well. With the left join, a check row that has no log rows
            // still appears, with Qty NULL.
            string script = @"Select a.*,Sum(b.Qty) as Qty from wms_picktaskstockcheckperson a
 left join Wms_PickTaskStockCheckLog b
 on a.CompanyID = b.CompanyID and a.BillNo = b.WaveBillNo and a.SourceBillNo = b.SourceBillNo
 and a.StorerID=b.StorerID
 WHERE a.CompanyID = '{0}' AND a.BillNo = '{1}'  AND a.PersonnelID = '{2}'
group by a.CompanyID, a.BillNo, a.[Sequence], a.SourceBillNo, a.SourceBillTypeID, a.StorerID, a.StorerCode, a.PersonnelID, a.Confirmstatus ,a.ModifyDTM
";
            DataTable dt = DataAccess.ExecDataTableQuery(connString,
                        string.Format(script, SF(companyID), SF(BillNo), SF(personnelID)));

            return dt;
        }
        /// <summary>
        /// 查询存储位码数与库存
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public static DataSet GetStorerInvByStorerCode(string connString, string[] arParameter)
        {
            // Lists each material and size with positive stock in the storer whose code matches in
            // the given company and stock. Positions: 0 company, 1 stock, 2 storer code. Materials
            // with no size or no size-name row are dropped by the inner joins.
            string script = @"
SELECT a.MaterialID, a.MaterialCode, a.MaterialShortName, b.SizeID, c.SizeName, b.BarCode,  a.UnitID, a.StyleID, d.StorerQty 
FROM   SD_Mat_Material a
       INNER JOIN SD_Mat_MaterialSize b ON a.MaterialID = b.MaterialID
       INNER JOIN SD_Mat_Size c ON b.SizeID = c.SizeID
       INNER JOIN Wms_Inv_MaterialStorer d
         ON b.MaterialID = d.MaterialID
         AND b.SizeID = d.SizeID
       INNER JOIN Wms_Bas_Storer e
         ON e.StorerID = d.StorerID
         AND d.CompanyID = e.CompanyID
         AND d.StockID = e.StockID
WHERE  e.CompanyID = @CompanyID
AND    e.StockID = @StockID
AND    e.StorerCode = @StorerCode
AND    d.StorerQty > 0
";
            IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    GetDBParamString("@CompanyID", 50, arParameter[0]),
                    GetDBParamString("@StockID", 50, arParameter[1]),
                    GetDBParamString("@StorerCode", 50, arParameter[2])
                };

            return DataAccess.ExecDataSetQuery(connString, script, dbPara);
        }
        

        /// <summary>
        /// 查询存储位码数与库存
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public static DataSet GetStorerInvBySize(string connString, string[] arParameter)
        {
            // The SQL and parameters are identical to GetStorerInvByStorerCode. It filters on the
            // storer code in arParameter[2] and applies no size filter.
            string script = @"
SELECT a.MaterialID, a.MaterialCode, a.MaterialShortName, b.SizeID, c.SizeName, b.BarCode,  a.UnitID, a.StyleID, d.StorerQty 
FROM   SD_Mat_Material a
       INNER JOIN SD_Mat_MaterialSize b ON a.MaterialID = b.MaterialID
       INNER JOIN SD_Mat_Size c ON b.SizeID = c.SizeID
       INNER JOIN Wms_Inv_MaterialStorer d
         ON b.MaterialID = d.MaterialID
         AND b.SizeID = d.SizeID
       INNER JOIN Wms_Bas_Storer e
         ON e.StorerID = d.StorerID
         AND d.CompanyID = e.CompanyID
         AND d.StockID = e.StockID
WHERE  e.CompanyID = @CompanyID
AND    e.StockID = @StockID
AND    e.StorerCode = @StorerCode
AND    d.StorerQty > 0
";
            IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    GetDBParamString("@CompanyID", 50, arParameter[0]),
                    GetDBParamString("@StockID", 50, arParameter[1]),
                    GetDBParamString("@StorerCode", 50, arParameter[2])
                };

            return DataAccess.ExecDataSetQuery(connString, script, dbPara);
        }


        /// <summary>
        /// 通过存储位ID查询存储位码数与库存
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public static DataSet GetStorerInvByStorerID(string connString, string[] arParameter)
        {
            // Filters Wms_Inv_MaterialStorer directly by storer ID, without joining
            // Wms_Bas_Storer, so the storer's own record is not consulted. Positions: 0 company, 1
            // stock, 2 storer ID.
            string script = @"
SELECT a.MaterialID, a.MaterialCode, a.MaterialShortName, b.SizeID, c.SizeName, b.BarCode,  a.UnitID, a.StyleID, d.StorerQty 
FROM   SD_Mat_Material a
       INNER JOIN SD_Mat_MaterialSize b ON a.MaterialID = b.MaterialID
       INNER JOIN SD_Mat_Size c ON b.SizeID = c.SizeID
       INNER JOIN Wms_Inv_MaterialStorer d
         ON b.MaterialID = d.MaterialID
         AND b.SizeID = d.SizeID
WHERE  d.CompanyID = @CompanyID
AND    d.StockID = @StockID
AND    d.StorerID = @StorerID
AND    d.StorerQty > 0
";
            IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    GetDBParamString("@CompanyID", 50, arParameter[0]),
                    GetDBParamString("@StockID", 50, arParameter[1]),
                    GetDBParamString("@StorerID", 50, arParameter[2])
                };

            return DataAccess.ExecDataSetQuery(connString, script, dbPara);
        }


        /// <summary>
        /// 售后盘点-验证回货存储位码数与库存
        /// 1是否可用
        /// 2验证是否有库存
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public static DataSet CheckRecStorerAndInv(string connString, string[] arParameter)
        {
            // Positions: 0 company, 1 stock, 2 storer code. Returns null when the code resolves to
            // no storer. Returns an empty table when the storer exists but is not enabled.
            string CompanyID = arParameter[0];
            string StockID = arParameter[1];
            string StorerCode = arParameter[2];

            //先找出存储位ID
            string findScript = @"SELECT StorerID FROM Wms_Bas_Storer WHERE CompanyID = {0} AND StockID = {1} AND StorerCode = {2} ";
            string oriStorerID = DataAccess.ExecuteScalar<string>(connString, string.Format(findScript,
                                     SPF(CompanyID), SPF(StockID), SPF(StorerCode)));
            if (isNull(oriStorerID)) return null;

            //然后判断是否有库存
            string strScript = @"
SELECT a.StorerID, a.ExtentCode, a.ParentStorerID, isnull(b.StorerQty, 0) StorerQty
FROM   Wms_Bas_Storer a
       LEFT JOIN (SELECT   a.StorerID, sum(a.StorerQty) StorerQty
                  FROM     Wms_Inv_MaterialStorer a
                  WHERE    a.CompanyID = @CompanyID
                  AND      a.StockID = @StockID
                  AND      a.StorerID = @StorerID
                  GROUP BY a.StorerID) b
         ON a.StorerID = b.StorerID
WHERE  a.CompanyID = @CompanyID
AND    a.StockID = @StockID
AND    a.StorerID = @StorerID
AND    a.AllowUsed = 1
";
            IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    GetDBParamString("@CompanyID", 50, CompanyID),
                    GetDBParamString("@StockID", 50, StockID),
                    GetDBParamString("@StorerID", 50, oriStorerID)
                };

            return DataAccess.ExecDataSetQuery(connString, strScript, dbPara);
        }

        public static DataSet Rec_GetBoxDetail4Storer(string connString, string[] arParameter)
        {
            
            // Lines of one box within one wave, with the newest BoxID first. Positions: 0 company,
            // 1 stock, 2 wave bill, 3 box code. Lines whose size has no SD_Mat_Size row are left
            // out by the inner join.
            string script = @"
SELECT   a.CompanyID, a.[Sequence], b.StockID, a.WaveBillNo, a.BoxID, b.BoxCode, a.MaterialID, MaterialCode, MaterialShortName,
         a.SizeID, c.SizeName, a.BarCode, a.Qty, b.ModifyDTM
FROM     Wms_MaterialBoxDetail a
         INNER JOIN Wms_MaterialBoxMaster b
           ON a.CompanyID = b.CompanyID
           AND a.BoxID = b.BoxID
         INNER JOIN SD_Mat_Size c ON a.SizeID = c.SizeID
WHERE    b.CompanyID = @CompanyID
AND      b.StockID = @StockID
AND      a.WaveBillNo = @WaveBillNo
AND      b.BoxCode = @BoxCode
ORDER BY a.BoxID DESC
";
            IDbDataParameter[] dbPara = new IDbDataParameter[] {
                GetDBParamString("@CompanyID", 50, arParameter[0]),
                GetDBParamString("@StockID", 50, arParameter[1]),
                GetDBParamString("@WaveBillNo", 50, arParameter[2]),
                GetDBParamString("@BoxCode", 50, arParameter[3])
                };
            return DataAccess.ExecDataSetQuery(connString, script, dbPara);
        }

        
        /// <summary>
        /// 回货删除
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public static string Rec_DeleteBoxDetail4Storer(string connString, string[] arParameter)
        {
            // Stays null unless the procedure returns. On failure the exception is rethrown after
            // the rollback, so the GetCol0Row0 call at the end is reached only on success.
            DataSet ds = null;
            using (IDbConnection myConn = DataAccess.GetConn(connString))
            {
                IDbTransaction myTran = DataAccess.OpenTrans(myConn);
                try
                {
                    // Positions: 0 company, 1 box ID, 2 sequence, 3 personnel, 4 operator.
                    IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    GetDBParamString("@CompanyID", 100, arParameter[0]),
                        GetDBParamString("@BoxID", 100, arParameter[1]),
                        GetDBParamString("@Sequence", 100, arParameter[2]),
                        GetDBParamString("@PersonnelID", 100, arParameter[3]),
                        GetDBParamString("@Operator", 100, arParameter[4])
                    };
                    ds = DataAccess.TranRunProc("spWMS_DeleteStyleRecDetail2", dbPara, myTran);
                    myTran.Commit();
                }
                catch (Exception err)
                {
                    myTran.Rollback();
                    throw err;
                }
                finally
                {
                    DataAccess.Close(myConn);
                }
            }
            return GetCol0Row0(ds);
        }

       


        /// <summary>
        /// 回货/摆货/出储拣货/配对
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        public static string spWMS_Inv_StorerMove2(string connString, string sysLang, string[] arParameter, DataSet dsParameter)
        {
            IList<string> sqls = new List<string> ();
            // Drops any #StorerInvMove already on the session before creating it, so the create
            // cannot fail on a leftover table.
            string createTableScript = "IF object_id('tempdb..#StorerInvMove') IS NOT NULL "  +
                  "  DROP TABLE #StorerInvMove " +
                  " Create Table #StorerInvMove(MaterialID varchar(60), MaterialCode varchar(100), SizeID varchar(60), SizeName varchar(100), Qty numeric(24, 6)) ";
            string insertScript = "Insert Into #StorerInvMove(MaterialID,MaterialCode,SizeID,SizeName,Qty) Values ('{0}','{1}','{2}','{3}',{4})";
            sqls.Add(createTableScript);
            // dsParameter.Tables[0] must have the columns MaterialID, MaterialCode, SizeID,
            // SizeName and ConfirmQty. An empty table stages only the create statement, and the
            // move procedure still runs.
            foreach (DataRow row in dsParameter.Tables[0].Rows)
            {
                // Single quotes are doubled because each value is placed inside quotes in the
                // VALUES list. For example, O'B becomes 'O''B'.
                string MaterialID = row["MaterialID"].ToString().Replace("'", "''");
                string MaterialCode = row["MaterialCode"].ToString().Replace("'", "''");
                string SizeID = row["SizeID"].ToString().Replace("'", "''");
                string SizeName = row["SizeName"].ToString().Replace("'", "''");
                // Invariant culture keeps the decimal point as '.'. A quantity of 2.5 is written
                // as 2.5, not as 2,5, which would split into two values in the VALUES list.
                string ConfirmQty = Convert.ToDecimal(row["ConfirmQty"], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

                sqls.Add(string.Format(insertScript, MaterialID, MaterialCode, SizeID, SizeName, ConfirmQty));
            }
            
            IDbConnection myConn = DataAccess.GetConn(connString);
            IDbTransaction myTran = DataAccess.OpenTrans(myConn);
            string[] aOutPut = new string[] { "@RetVal" };
            try
            {
                // The staged statements run on the transaction before the procedure, so the
                // procedure can read the temp table on the same session.
                DataAccess.TranExecuteNonQuery(myTran, sqls);

                // Positions: 0 company, 1 stock, 2 source storer, 3 target storer, 4 move type, 5
                // personnel, 6 operator, 7 wave bill.
                IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    AlraTia_Base.GetDBParamString("@CompanyID", 100,arParameter[0]),
                    AlraTia_Base.GetDBParamString("@StockID", 100,arParameter[1]),
                    AlraTia_Base.GetDBParamString("@oriStorerID", 100,arParameter[2]),
                    AlraTia_Base.GetDBParamString("@desStorerID", 100,arParameter[3]),
                    AlraTia_Base.GetDBParamString("@MoveType", 100,arParameter[4]),
                    AlraTia_Base.GetDBParamString("@PersonnelID", 100,arParameter[5]),
                    AlraTia_Base.GetDBParamString("@Operator", 100,arParameter[6]),
                    AlraTia_Base.GetDBParamString("@WaveBillNo", 100,arParameter[7])
                    };

                DataAccess.TranRunProc("spWMS_Inv_StorerMove2", dbPara, myTran);
                myTran.Commit();
            }
            catch (System.Exception err)
            {
                myTran.Rollback();
                throw err;
            }
            finally
            {
                DataAccess.Close(myConn);
            }
            // Success always returns "1". Failures reach the caller as exceptions after the
            // rollback.
            return "1";
        }

        /// <summary>
        /// 根据特定的选项，调用不同的存储过程，返回不同的数据
        /// </summary>
        /// <param name="optionType">选项</param>
        /// <param name="sysLang"></param>
        /// <param name="arParameter">传递的参数</param>
        /// <returns></returns>
        private DataSet ExecWMS_GetMaterialSowingData2(string connString, string optionType, string sysLang, string[] arParameter)
        {
            // Positions: 0 company, 1 bill, 2 box code, 3 stock, 4 personnel, 5 operation type.
            // sysLang is sent as @FormLang.
            IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    AlraTia_Base.GetDBParamString("@CompanyID", 50, arParameter[0]),
                    AlraTia_Base.GetDBParamString("@BillNo", 50, arParameter[1]),
                    AlraTia_Base.GetDBParamString("@BoxCode", 50, arParameter[2]),
                    AlraTia_Base.GetDBParamString("@StockID", 50, arParameter[3]),
                    AlraTia_Base.GetDBParamString("@PersonnelID", 50, arParameter[4]),
                    AlraTia_Base.GetDBParamString("@operType", 50, arParameter[5]),
                    AlraTia_Base.GetDBParamString("@FormLang", 50, sysLang)
                };
            return DataAccess.RunProc(connString,dbPara, 
                "spWMS_GetMaterialSowingData2");
        }

        
        

        /// <summary>
        /// 获取当前摆货箱的摆货单
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public static string GetWaveBillNoByBoxCode(string connString, string[] arParameter)
        {
            // Only detail lines with BoxType '0' or '1' count. ExecuteScalar takes the first
            // column, so only WaveBillNo is returned and BoxCode is ignored. With several matching
            // lines and no ORDER BY, the row that supplies the value is not fixed.
            string script = @"
SELECT a.WaveBillNo,f.BoxCode
FROM   Wms_MaterialBoxDetail a
       INNER JOIN Wms_MaterialBoxMaster f
         ON a.CompanyID = f.CompanyID
         AND a.BoxID = f.BoxID
WHERE  f.CompanyID = @CompanyID
AND    f.StockID = @StockID
AND    f.BoxCode = @BoxCode
AND    a.BoxType IN ('0', '1')
";
            IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    GetDBParamString("@CompanyID", 100, arParameter[0]),
                    GetDBParamString("@StockID", 100, arParameter[1]),
                    GetDBParamString("@BoxCode", 100, arParameter[2])
                };

           return  DataAccess.ExecuteScalar<string>(connString, script, dbPara);
        }

        public static DataSet DeleteSourceBillFromWave(string connString, string[] arParameter)
        {
            // Positions: 0 company, 1 wave bill, 2 source bill to remove from it. No explicit
            // transaction is opened here.
            IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    GetDBParamString("@CompanyID", 50, arParameter[0]),
                    GetDBParamString("@BillNo", 50, arParameter[1]),
                    GetDBParamString("@SourceBillNo", 50, arParameter[2])
                };

            return DataAccess.RunProc(connString,dbPara, "spWMS_DeleteSourceBillFromWave");
        }

        public static DataSet SearchWmsAdjustLog(string connString, string[] arParameter)
        {
            // Ten positional values, with company and stock last (positions 8 and 9). The date
            // range is passed as text, so the procedure decides how to read it.
            IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    GetDBParamString("@MoveType", 50, arParameter[0]),
                    GetDBParamString("@dteDateS", 50, arParameter[1]),
                    GetDBParamString("@dteDateE", 50, arParameter[2]),
                    GetDBParamString("@OldStorerCode", 50, arParameter[3]),
                    GetDBParamString("@StorerCode", 50, arParameter[4]),
                    GetDBParamString("@PersonnelID", 50, arParameter[5]),
                    GetDBParamString("@Material", 50, arParameter[6]),
                    GetDBParamString("@Size", 50, arParameter[7]),
                    GetDBParamString("@CompanyID", 50, arParameter[8]),
                    GetDBParamString("@StockID", 50, arParameter[9])
                };

            return DataAccess.RunProc(connString,dbPara, "spWMS_StorerMoveLog");
        }

        public static DataSet StorerInvQuery(string connString, string[] arParameter)
        {
            string CompanyID = arParameter[0];
            string StockID = arParameter[1];
            string StorerID = arParameter[2];
            string MaterialIDSizeID = arParameter[3];



            // SQLStr.StorerInvQuery is formatted with company, stock, storer and the material-size
            // value, in that order, for placeholders {0} to {3}.
            return DataAccess.ExecDataSetQuery(connString, string.Format(SQLStr.StorerInvQuery, 
                SF(CompanyID), SF(StockID), SF(StorerID), SF(MaterialIDSizeID)));
        }


        /// <summary>
        /// 自动生效
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="CompanyID"></param>
        /// <param name="BillNo"></param>
        /// <param name="BillTypeID"></param>
        /// <param name="Checker"></param>
        /// <returns></returns>
        public static string AuditBillAuto(string connString, string sysLang, string CompanyID,
                    string BillNo, string BillTypeID, string Checker)
        {
            // The transaction commits only when @RetVal comes back as "1". Any other value, or no
            // output at all, rolls back and returns "<BillNo>：自动生效失败".
            string[] aOutPutParameter = new string[] { "@RetVal" };
            string[] aReturn;
            IDbConnection myConn = DataAccess.GetConn(connString);
            IDbTransaction myTran = DataAccess.OpenTrans(myConn);
            // Exceptions are caught, logged and returned as their message. Callers tell success
            // from failure only by whether the result is the empty string.
            try
            {
                IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    DataAccess.CreateInOutParam("@RetVal", DbType.Int32, 1, -1),
                    DataAccess.CreateInParam("@CompanyID", DbType.String, 100, CompanyID),
                    DataAccess.CreateInParam("@BillNo", DbType.String, 100, BillNo),
                    DataAccess.CreateInParam("@BillTypeID", DbType.String, 100, BillTypeID),
                    DataAccess.CreateInParam("@Checker", DbType.String, 100, Checker),
                    DataAccess.CreateInParam("@AuditType", DbType.String, 100, 4),
                    DataAccess.CreateInParam("@FormLang", DbType.String, 100, sysLang)
                };

                DataAccess.TranRunProc("spWMS_AuditBillAuto", dbPara, myTran, aOutPutParameter, out aReturn);
                if (aReturn != null && aReturn[0] == "1")
                {
                    myTran.Commit();
                    return "";
                }
                else
                {
                    myTran.Rollback();
                    return BillNo + "：自动生效失败";
                }
            }
            catch (Exception err)
            {
                myTran.Rollback();
                AlraTiaPublic.SaveErrorLog(connString, CompanyID, BillNo, "AuditBillAuto", BillTypeID,
                                    err.Message);
                return err.Message;
            }
            finally
            {
                DataAccess.Close(myConn);
            }
        }


        /// <summary>
        /// 获取全部个性话参数.客户端缓存后使用
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="CompanyID">公司代码</param>
        /// <param name="Flag">功能:AppStartVer,AppStart,BarCode等</param>
        /// <param name="UserID"></param>
        /// <returns></returns>
        public static DataTable GetUserPreference(string connString, string CompanyID, string Flag, string UserID)
        {
            // Returns every key/value pair for one company, flag and user.
            string script = @"
SELECT CompanyID, Flag, UserID, K, V, ModifyDTM
FROM   Wms_UserPreference
WHERE  CompanyID = '{0}' AND Flag = '{1}' AND UserID = '{2}'
";

            return DataAccess.ExecDataTableQuery(connString,
                string.Format(script, SF(CompanyID), SF(Flag), SF(UserID)));
        }


        /// <summary>
        /// 保存用户个性化参数
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="CompanyID">公司代码</param>
        /// <param name="Flag">功能:AppStartVer,AppStart,BarCode等</param>
        /// <param name="UserID"></param>
        /// <param name="K"></param>
        /// <param name="V"></param>
        /// <returns></returns>
        public static DataTable SaveUserPreference(string connString, string CompanyID, string Flag, string UserID,
                string K, string V)
        {
            // Updates V when the key exists and inserts it otherwise. It then returns the user's
            // full list for that flag, so the client can refresh its cache in one round trip. An
            // update changes only V and leaves ModifyDTM unchanged. Only an insert stamps
            // ModifyDTM with getdate().
            string script = @"
IF EXISTS
     (SELECT TOP 1 V
      FROM   Wms_UserPreference
      WHERE  CompanyID = '{0}' AND Flag = '{1}' AND UserID = '{2}' AND K = '{3}')
  BEGIN
    UPDATE a
    SET    a.V = '{4}'
    FROM   Wms_UserPreference a
    WHERE  CompanyID = '{0}' AND Flag = '{1}' AND UserID = '{2}' AND K = '{3}'
  END
ELSE
  BEGIN
    INSERT INTO Wms_UserPreference(CompanyID, Flag, UserID, K, V, ModifyDTM)
    VALUES      ('{0}', '{1}', '{2}', '{3}', '{4}', getdate())
  END

--返回当前用户全部的配置,客户端缓存后使用
SELECT CompanyID, Flag, UserID, K, V, ModifyDTM
FROM   Wms_UserPreference
WHERE  CompanyID = '{0}' AND Flag = '{1}' AND UserID = '{2}'
";
            return DataAccess.ExecDataTableQuery(connString,
                string.Format(script, SF(CompanyID), SF(Flag), SF(UserID), SF(K), SF(V)));
        }


        /// <summary>
        /// Returns "1" on success, or the exception message on failure. Both outcomes are written
        /// through SaveErrorLog, tagged "Success" or "Error". The success entry is written after
        /// the commit.
        /// </summary>
        public static string Send_CreateOutStorer(string connString, string CompanyID, string WaveBillNo)
        {
            IDbConnection myConn = DataAccess.GetConn(connString);
            IDbTransaction myTran = DataAccess.OpenTrans(myConn);
            try
            {
                // CompanyID is bound with size 10 and WaveBillNo with size 40.
                IDbDataParameter[] dbPara = new IDbDataParameter[] {
                    AlraTia_Base.GetDBParamString("@CompanyID",10,CompanyID),
                    AlraTia_Base.GetDBParamString("@WaveBillNo",40,WaveBillNo)};
                DataAccess.TranRunProc("spWMS_Send_CreateOutStorer", dbPara, myTran);
                myTran.Commit();

                AlraTiaPublic.SaveErrorLog(connString, CompanyID, WaveBillNo, "Send_CreateOutStorer",
                                    "Success", "");

                return "1";
            }
            catch (Exception err)
            {
                myTran.Rollback();
                // The failure entry stores err.ToString(), which keeps the stack trace. The caller
                // receives only err.Message.
                AlraTiaPublic.SaveErrorLog(connString, CompanyID, WaveBillNo, "Send_CreateOutStorer",
                                    "Error", err.ToString());
                return err.Message;
            }
            finally
            {
                DataAccess.Close(myConn);
            }
        }



    }

}
