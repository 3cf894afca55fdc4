/*
 * Holds warehouse database routines for four areas: checking count results against storer
 * inventory, deleting pick, sow and box-up records, finding wave and source bills by box code, and
 * the shipping out-box confirm steps. Nearly every method takes a connection string, the language
 * code and either a positional string array or a DataSet of rows, and hands them to a stored
 * procedure or to SQL text run through DataAccess. The out-box confirm methods are stages that
 * pass data between them. OutBoxConfrim_GetDetail4Split returns box rows plus their detail rows in
 * the table layout that OutBoxConfrim_Confirm_Second reads. Confirm_Second returns result rows
 * whose columns match what OutBoxConfrim_Confirm_Third reads. Cancel and finish then close the
 * source bills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using DBACCESS;
using System.Globalization;
using Newtonsoft.Json;

namespace AlraTia
{
    public partial class AlraTia_ScanPublic : AlraTia_Base
    {
        #region 盘点相关

        /// <summary>
        /// 将盘点结果与库存比较
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="arParameter"></param>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static DataSet Comm_CheckStorerInv(string connString, string sysLang, string[] arParameter, DataSet ds)
        {
            //create temp
            string sqlTemp = @"CREATE TABLE #StorerInvCheck(
                             StorerID VARCHAR(60),
                             MaterialID VARCHAR(60),
                             SizeID VARCHAR(60),
                             Qty NUMERIC(24, 6)
                         )";

            //insert item
            string sql = @"INSERT INTO #StorerInvCheck(StorerID, MaterialID, SizeID, Qty)
                         VALUES ('{0}', '{1}', '{2}', '{3}')";
            // Gathers one INSERT statement per input row into a single batch, so every row is sent
            // to the server in one call.
            StringBuilder sqlItems = new StringBuilder();

            // Reads only the first table of ds, which must have StorerID, MaterialID, SizeID and
            // Qty columns; a missing column throws before any connection is opened.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string store = dr["StorerID"].ToString();
                string material = dr["MaterialID"].ToString();
                string size = dr["SizeID"].ToString();
                string qty = dr["Qty"].ToString();

                // Every value, Qty included, goes through AlraTia_Base.SF and is written as a
                // quoted literal, so the server has to convert the Qty text to NUMERIC(24, 6) when
                // it inserts it.
                sqlItems.Append(string.Format(sql, AlraTia_Base.SF(store), AlraTia_Base.SF(material), AlraTia_Base.SF(size), AlraTia_Base.SF(qty)));
            }

            // A single connection is used for every step because a #temp table is visible only in
            // the session that created it.
            using (IDbConnection conn = DataAccess.GetConn(connString))
            {
                try
                {
                    // The temp table must exist before the insert batch runs, and both must finish
                    // on this same connection before the procedure is called, so that
                    // #StorerInvCheck is present in the session when spWMS_CheckStorerInv
                    // executes.
                    DataAccess.ExecuteNonQuery(conn, sqlTemp, false);
                    DataAccess.ExecuteNonQuery(conn, sqlItems.ToString(), false);

                    // arParameter[0] is the company and arParameter[1] is the user; the language
                    // comes from sysLang, not from the array.
                    IDbDataParameter[] idbParam = new IDbDataParameter[] {                         
                        DataAccess.CreateInParam<string> ("@CompanyID", DbType.String, 50, arParameter[0]),
                        DataAccess.CreateInParam<string> ("@UserID", DbType.String, 50, arParameter[1]),
                        DataAccess.CreateInParam<string> ("@SysLan", DbType.String, 50, sysLang)
                    };

                    return DataAccess.RunProc(conn, idbParam, "spWMS_CheckStorerInv", false);
                }
                catch (Exception ex)
                {
                    DataAccess.Close(conn);
                    throw ex;
                }
                finally
                {
                    DataAccess.Close(conn);
                }
            }
        }
        #endregion

        #region ///拣料

        private DataSet WMS_GetTaskSourceBillNoAll(string connString, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] idbParam = new IDbDataParameter[] {
                GetDBParamString("@CompanyID", 50, arParameter[0]),
                GetDBParamString("@StockID", 50, arParameter[1]),
                GetDBParamString("@PersonnelID", 50, arParameter[2]),        
                GetDBParamString("@BillTypeID", 50, arParameter[3]),
                GetDBParamString("@FormLang", 50, sysLang),
                
            };
            return DataAccess.RunProc(connString, idbParam, "spWMS_GetTaskSourceBillNoAll");
        }

        /// <summary>
        /// Runs spWMS_GetMaterialPickData4Delete with no explicit transaction; arParameter must
        /// hold company, stock, operator, personnel and bill number at indexes 0 to 4.
        /// </summary>
        private DataSet WMS_GetMaterialPickData4Delete(string connString, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] idbParam = new IDbDataParameter[] {                    
                GetDBParamString("@CompanyID", 50, arParameter[0]),
                GetDBParamString("@StockID", 50, arParameter[1]),
                GetDBParamString("@Operator", 50, arParameter[2]),
                GetDBParamString("@PersonnelID", 50, arParameter[3]),
                GetDBParamString("@BillNo", 50, arParameter[4]),
                GetDBParamString("@FormLang", 50, sysLang),  
            };

            return DataAccess.RunProc(connString, idbParam, "spWMS_GetMaterialPickData4Delete");
        }

        /// <summary>
        /// Deletes one pick line through spWMS_DeleteMaterialPickData inside a transaction;
        /// arParameter[5] is the sequence, [6] the quantity and [7] a one-character move target.
        /// </summary>
        private DataSet WMS_DeleteMaterialPickData(string connString, string sysLang, string[] arParameter)
        {
            // Set to the procedure's result only when the commit goes through; on failure the
            // method throws, so it never returns null from a failed run.
            DataSet returnDS = null;
            IDbDataParameter[] idbParam = new IDbDataParameter[] {
                GetDBParamString("@CompanyID", 50, arParameter[0]),
                GetDBParamString("@StockID", 50, arParameter[1]),
                GetDBParamString("@Operator", 50, arParameter[2]),
                GetDBParamString("@PersonnelID", 50, arParameter[3]),
                GetDBParamString("@BillNo", 50, arParameter[4]),
                GetDBParamString("@Sequence", 50, arParameter[5]),
                GetDBParamInt("@Qty", Convert.ToInt32(arParameter[6])),
                GetDBParamString("@MoveTarget", 1, arParameter[7]),
                GetDBParamString("@FormLang", 50, sysLang),
            };
            // The transaction is opened on this connection and covers the single procedure call;
            // the finally block closes the connection whether the commit or the rollback ran.
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction trans = DataAccess.OpenTrans(conn);
            try
            {
                returnDS = DataAccess.TranRunProc("spWMS_DeleteMaterialPickData", idbParam, trans);
                trans.Commit();
            }
            catch (System.Exception ex)
            {
                // Rolls back whatever the procedure did and then rethrows, so the caller gets the
                // exception rather than a partial result.
                trans.Rollback();
                throw ex;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            return returnDS;

        }

        #endregion

        #region ///装箱

        /// <summary>
        /// Sow counterpart of the pick lookup: it takes the same five leading arguments and calls
        /// spWMS_GetMaterialSowData4Delete without a transaction.
        /// </summary>
        private DataSet WMS_GetMaterialSowData4Delete(string connString, string sysLang, string[] arParameter)
        {
            IDbDataParameter[] idbParam = new IDbDataParameter[] {                    
                GetDBParamString("@CompanyID", 50, arParameter[0]),
                GetDBParamString("@StockID", 50, arParameter[1]),
                GetDBParamString("@Operator", 50, arParameter[2]),
                GetDBParamString("@PersonnelID", 50, arParameter[3]),
                GetDBParamString("@BillNo", 50, arParameter[4]),  
                GetDBParamString("@FormLang", 50, sysLang), 
            };

            return DataAccess.RunProc(connString, idbParam, "spWMS_GetMaterialSowData4Delete");
        }

        /// <summary>
        /// Deletes one sow line inside a transaction; it matches the pick delete except that it has
        /// no move target, so arParameter needs only indexes 0 to 6.
        /// </summary>
        private DataSet WMS_DeleteMaterialSowData(string connString, string sysLang, string[] arParameter)
        {
            DataSet returnDS = null;
            IDbDataParameter[] idbParam = new IDbDataParameter[] {
                GetDBParamString("@CompanyID", 50, arParameter[0]),
                GetDBParamString("@StockID", 50, arParameter[1]),
                GetDBParamString("@Operator", 50, arParameter[2]),
                GetDBParamString("@PersonnelID", 50, arParameter[3]),
                GetDBParamString("@BillNo", 50, arParameter[4]),
                GetDBParamString("@Sequence", 50, arParameter[5]),
                GetDBParamInt("@Qty", Convert.ToInt32(arParameter[6])),
                GetDBParamString("@FormLang", 50, sysLang),
            };
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction trans = DataAccess.OpenTrans(conn);
            try
            {
                returnDS = DataAccess.TranRunProc("spWMS_DeleteMaterialSowData", idbParam, trans);
                trans.Commit();
            }
            catch (System.Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            return returnDS;

        }
        #endregion

        #region ///整箱再分箱

        /// <summary>
        /// Removes box-up data for one box: arParameter[5] is a BoxID rather than a sequence, and
        /// no quantity is passed, so the procedure works on the box as a whole.
        /// </summary>
        private DataSet WMS_DeleteMaterialBoxUpData(string connString, string sysLang, string[] arParameter)
        {
            DataSet returnDS = null;
            IDbDataParameter[] idbParam = new IDbDataParameter[] {
                GetDBParamString("@CompanyID", 50, arParameter[0]),
                GetDBParamString("@StockID", 50, arParameter[1]),
                GetDBParamString("@Operator", 50, arParameter[2]),
                GetDBParamString("@PersonnelID", 50, arParameter[3]),
                GetDBParamString("@BillNo", 50, arParameter[4]),
                GetDBParamString("@BoxID", 50, arParameter[5]),
                GetDBParamString("@FormLang", 50, sysLang),
            };
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction trans = DataAccess.OpenTrans(conn);
            try
            {
                returnDS = DataAccess.TranRunProc("spWMS_DeleteMaterialBoxUpData", idbParam, trans);
                trans.Commit();
            }
            catch (System.Exception ex)
            {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            return returnDS;

        }

        #endregion


        #region 发运出箱确认新增 当两个出箱单同时操作时，如果条码为同一个会产生问题，增加记录
        /// <summary>
        /// 根据箱码获取波次信息
        /// </summary>
        public static DataSet OUT_GetWaveInfoByBoxCode(string connString, string sysLang, string[] arParameter)
        {
            // The first statement gathers the distinct wave and source bill pairs from type '3'
            // box details whose box in this stock has the given BoxCode. The DELETE then drops any
            // pair whose source bill already has a row in Wms_MaterialOutTranBoxDetail for the
            // company, and only the pairs that remain are returned.
            string sql = @"
SELECT DISTINCT WaveBillNo,SourceBillNo,SourceBillTypeID
into   #Wms_MaterialBoxDetail
FROM   Wms_MaterialBoxDetail a
WHERE  BoxType = '3'
AND    CompanyID = @CompanyID
AND    EXISTS
         (SELECT 1
          FROM   Wms_MaterialBoxMaster b
          WHERE  a.BoxID = b.BoxID
          AND    b.CompanyID = a.CompanyID
          AND    b.StockID = @StockID
          AND    b.BoxCode = @BoxCode)

Delete a
    From #Wms_MaterialBoxDetail a
    Inner Join Wms_MaterialOutTranBoxDetail b
    On  a.SourceBillNo = b.SourceBillNo
    And a.SourceBillTypeID = b.SourceBillTypeID
where b.CompanyID = @CompanyID 

Select * from #Wms_MaterialBoxDetail
";
            // Expects company, stock and box code at indexes 0 to 2; all three are bound as
            // parameters, so the SQL text itself never changes.
            IDbDataParameter[] parameters = new IDbDataParameter[] {
                GetDBParamString("@CompanyID", 50, arParameter[0]),
                GetDBParamString("@StockID", 50, arParameter[1]),
                GetDBParamString("@BoxCode", 50, arParameter[2])
                 };

            return DataAccess.ExecDataSetQuery(connString, sql, parameters);
        }
        #endregion

        #region 波次单生成发运出箱单
        /// <summary>
        /// Lists outbound bills in status '4' with WmsStatus '0' or '1' (a null counts as '0')
        /// inside a bill-date range, leaving out any bill that already appears as a source in
        /// Wms_PickTaskContainBillList.
        /// </summary>
        public static DataTable OUT_GetTaskDetail(string connString, string sysLang, string[] arParameter)
        {
            string sql = @"
SELECT   a.BillNo, a.ManualBillNo, CONVERT(INT, a.Qty) AS Qty, a.BillTypeID, a.CheckDate, a.ExchangeObject
FROM     vwWMS_OutBill a
WHERE    a.CompanyID = @CompanyID
AND      a.BillStatus = '4'
AND      Isnull(a.WmsStatus, '0') <= '1'
AND      a.StockID = @StockID {2}
AND a.BillDate >= @SBillDate  AND a.BillDate <= @EBillDate
AND      NOT EXISTS
           (SELECT TOP 1 1
            FROM   Wms_PickTaskContainBillList b
            WHERE  a.CompanyID = b.CompanyID
            AND    a.BillNo = b.SourceBillNo)
ORDER BY a.BillNo
";

            // The array is used as format arguments, so only {2} is filled: arParameter[2] is
            // pasted in straight after the StockID condition as an extra filter fragment (for
            // example "AND a.BillTypeID = 'X'"), and an empty string adds nothing. The other
            // values are bound as parameters, so the array needs at least five elements.
            sql = string.Format(sql, arParameter);
            return DataAccess.ExecDataTableQuery(connString, sql, new IDbDataParameter[] {
                GetDBParamString("@CompanyID", 50, arParameter[0]),
                GetDBParamString("@StockID", 50, arParameter[1]),
                GetDBParamString("@SBillDate", 50, arParameter[3]),
                GetDBParamString("@EBillDate", 50, arParameter[4]) });
        }
        #endregion

        #region 发运出箱确认
        #region 获取波次数据

        /// <summary>
        /// Any exception from spWMS_GetPickTaskOutBox is swallowed and null is returned, so callers
        /// must check for null before reading tables.
        /// </summary>
        private DataSet OutBoxConfrim_GetPickTaskOutBox(string connString, string sysLang, string[] arParameter)
        {
            DataSet ds = null;
            // Index order is not the order of the parameters: arParameter[9] feeds @VendCustID and
            // [10] feeds @InStockID. sysLang supplies @FormLang, which makes arParameter[9]
            // through [11] the last three entries the array needs.
            IDbDataParameter[] parameters ={		
				DataAccess.CreateInParam<string>("@CompanyID", DbType.String,10, arParameter[0].ToString()),
				DataAccess.CreateInParam<string>("@BillNo", DbType.String,0, arParameter[1].ToString()),
                DataAccess.CreateInParam<string>("@SBillDate", DbType.String,20, arParameter[2].ToString()),
                DataAccess.CreateInParam<string>("@EBillDate", DbType.String,20, arParameter[3].ToString()),
                DataAccess.CreateInParam<string>("@SProjectDate", DbType.String,20, arParameter[4].ToString()),
                DataAccess.CreateInParam<string>("@EProjectDate", DbType.String,20, arParameter[5].ToString()),
                DataAccess.CreateInParam<string>("@StockID", DbType.String,0, arParameter[6].ToString()),
                DataAccess.CreateInParam<string>("@Status", DbType.String,0, arParameter[7].ToString()),
                DataAccess.CreateInParam<string>("@BillStatus", DbType.String,0, arParameter[8].ToString()),
                DataAccess.CreateInParam<string>("@FormLang", DbType.String,10, sysLang),
                DataAccess.CreateInParam<string>("@InStockID", DbType.String,0, arParameter[10].ToString()),
                DataAccess.CreateInParam<string>("@VendCustID", DbType.String,0, arParameter[9].ToString()),
                DataAccess.CreateInParam<string>("@SourceBillNo", DbType.String,0, arParameter[11].ToString())
            };

            try
            {
                ds = DataAccess.RunProc(connString, parameters, "spWMS_GetPickTaskOutBox");
            }
            catch
            {
                return null;
            }
            return ds;
        }
        /// <summary>
        /// Narrower lookup through spWMS_GetPickTaskOutBox2 using only company, bill, stock and
        /// source bill at indexes 0 to 3; like the first version it returns null on any failure.
        /// </summary>
        private DataSet OutBoxConfrim_GetPickTaskOutBox2(string connString, string sysLang, string[] arParameter)
        {
            DataSet ds = null;
            IDbDataParameter[] parameters ={		
				DataAccess.CreateInParam<string>("@CompanyID", DbType.String,10, arParameter[0].ToString()),
				DataAccess.CreateInParam<string>("@BillNo", DbType.String,0, arParameter[1].ToString()),
                DataAccess.CreateInParam<string>("@StockID", DbType.String,0, arParameter[2].ToString()),
                DataAccess.CreateInParam<string>("@SourceBillNo", DbType.String,0, arParameter[3].ToString())
            };

            try
            {
                ds = DataAccess.RunProc(connString, parameters, "spWMS_GetPickTaskOutBox2");
            }
            catch
            {
                return null;
            }
            return ds;
        }

        /// <summary>
        /// 获取拆箱明细数据
        /// </summary>
        public static DataSet OutBoxConfrim_GetDetail4Split(string connString, string sysLang, DataSet dsParameter)
        {
            // {0} receives a SELECT ... UNION ALL chain that fills #BoxInfo. The first result set
            // echoes the box rows, and the second lists type '3' detail rows for each box whose
            // wave bill and source bill match the requested row.
            string sql = @"
CREATE TABLE #BoxInfo(
  CompanyID VARCHAR(99), StockID VARCHAR(99), BillNo VARCHAR(99), SourceBillNo VARCHAR(99), SourceBillTypeID VARCHAR(99),
  BoxCode VARCHAR(99), Operator VARCHAR(99), PersonnelID VARCHAR(99))

INSERT INTO #BoxInfo(CompanyID, StockID, BillNo, SourceBillNo, SourceBillTypeID, BoxCode, Operator, PersonnelID)
{0}

--输出箱信息
SELECT * FROM #BoxInfo

--输出箱明细
SELECT a.StockID, b.BoxCode, c.SourceBillNo, c.SourceBillTypeID,  c.MaterialID, c.SizeID, c.Qty
FROM   #BoxInfo a
       INNER JOIN Wms_MaterialBoxMaster b
         ON a.CompanyID = b.CompanyID
         AND a.StockID = b.StockID
         AND a.BoxCode = b.BoxCode
       INNER JOIN Wms_MaterialBoxDetail c
         ON b.CompanyID = c.CompanyID
         AND b.BoxID = c.BoxID
         ANd a.BillNo = c.WaveBillNo
         and a.SourceBillNo = c.SourceBillNo
         and a.SourceBillTypeID = c.SourceBillTypeID
         and c.BoxType = '3'
";

            StringBuilder sqlUnion = new StringBuilder();
            // One SELECT of eight literal columns per input row; the column order must follow the
            // INSERT column list in the SQL above.
            string sqlPsUnion = @"Select '{0}' CompanyID,'{1}' StockID,'{2}' BillNo,'{3}' SourceBillNo,'{4}' SourceBillTypeID,'{5}' BoxCode,'{6}' Operator,'{7}' PersonnelID";

            int unionIndex = 0;
            foreach (DataRow dr in dsParameter.Tables[0].Rows)
            {
                // The separator goes in front of every row except the first, so n rows turn into n
                // SELECTs joined by n-1 UNION ALLs.
                if (unionIndex != 0) { sqlUnion.Append(" Union All "); }
                sqlUnion.AppendFormat(sqlPsUnion,
                    AlraTia_Base.SF(dr["CompanyID"].ToString()), AlraTia_Base.SF(dr["StockID"].ToString()),
                    AlraTia_Base.SF(dr["BillNo"].ToString()), AlraTia_Base.SF(dr["SourceBillNo"].ToString()),
                    AlraTia_Base.SF(dr["SourceBillTypeID"].ToString()), AlraTia_Base.SF(dr["BoxCode"].ToString()),
                    AlraTia_Base.SF(dr["Operator"].ToString()), AlraTia_Base.SF(dr["PersonnelID"].ToString()));

                unionIndex++;
            }

            // The returned DataSet's first two tables are in the shape
            // OutBoxConfrim_Confirm_Second expects for its box table and its detail table.
            return DataAccess.ExecDataSetQuery(connString, string.Format(sql, sqlUnion.ToString()));

        }
        #endregion

        /// <summary>
        /// 出箱确认(拆箱)
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        public static DataSet OutBoxConfrim_Confirm_Second(string connString, string sysLang, DataSet dsParameter)
        {
            DataSet returnDS;

            //ds.Table[0]:Wms_MaterialBoxMaster数据(PBOX),拆分前箱条码，创建波次的箱(拆箱后要将该数据返回到主窗体，异常不影响拆箱成功）
            //ds.Table[1]:Wms_MaterialBoxDetail数据(IBOX),拆分前箱明细，按单据类型明来的箱(确定拆分数据)

            System.Data.DataTable dtAllResult = DataAccess.ExecDataTableQuery(connString, @"SELECT '' ErrorCode, '' ErrorMsg, '' SourceBillNo, '' SourceBillTypeID, '' BoxCode,'' NewSourceBillNo, '' NewSourceBillType, '' OutBillNo, '' OutBillType, '' SplitTime WHERE 1 = 2");
            // dtAllResult gets its ten string columns from a query whose WHERE 1 = 2 returns no
            // rows, and every later result row is added to it in this order. A Rows.Add with only
            // two values leaves the other eight columns empty.
            returnDS = new DataSet();
            returnDS.Tables.Add(dtAllResult);

            // Both a box table and a detail table are required; with fewer than two tables the
            // method returns a single "-31" row and touches nothing.
            if (dsParameter == null || dsParameter.Tables.Count<2)
            {
                dtAllResult.Rows.Add("-31", "参数错误");
                return returnDS;
            }

            //生成写入前先删除临时表
            string sqlPsTemp = @"IF OBJECT_ID('tempdb..#MatSizeQty') IS NOT NULL   DROP TABLE #MatSizeQty ; CREATE TABLE #MatSizeQty(MaterialID VARCHAR(60), SizeID VARCHAR(60), Qty NUMERIC(24, 6)) ";

            // Material and size are written into the text, but the quantity is bound as @Qty, so
            // each insert needs its own parameter object, kept in the same position in a parallel
            // list.
            string sqlPsInsert = @"INSERT INTO #MatSizeQty(MaterialID, SizeID, Qty) VALUES ('{0}', '{1}', @Qty)";

            // Filter expression for DataTable.Select; the four values identify which detail rows
            // belong to a given box row.
            string sqlFilterSource = @" StockID = '{0}' And SourceBillNo = '{1}' And SourceBillTypeID = '{2}' And BoxCode = '{3}' ";
            System.Data.DataTable dtBoxInfo = dsParameter.Tables[0];
            System.Data.DataTable dtDetailInfo = dsParameter.Tables[1];

            ///////////////写入出箱日志(开始)///////////////
            DateTime dt1 = DateTime.Now;
            // The 17-digit timestamp down to milliseconds ties the log master rows, the log detail
            // rows and the final result row of this call together.
            string strLogFlag = dt1.ToString("yyyyMMddHHmmssfff", DateTimeFormatInfo.InvariantInfo);
            try
            {
                //写日志头档
                string sqlLogBoxMaster = "Insert into WMS_BoxSplitLogMaster(LogFlag, CompanyID, StockID, OperatorID, PersonnelID, SourceBillNo, SourceBillTypeID, BoxCode)" +
                                         "Values('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}')";
                //写日志明细档
                string sqlLogBoxDetail = @"INSERT INTO WMS_BoxSplitLogDetail(LogFlag, StockID, SourceBillNo, SourceBillTypeID, BoxCode, MaterialID, SizeID, Qty)
                                                VALUES ('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}')";

                // Logging has its own transaction and connection, separate from the split work
                // below, so rolling back the log never undoes a split and the other way round.
                IDbConnection conn = DBACCESS.DataAccess.GetConn(connString);
                IDbTransaction trans = DBACCESS.DataAccess.OpenTrans(conn);
                try
                {
                    //BoxMaster
                    foreach (DataRow dr in dtBoxInfo.Rows)
                    {
                        string StockID = dr["StockID"].ToString();
                        string Operator = dr["Operator"].ToString();
                        string PersonnelID = dr["PersonnelID"].ToString();
                        string SourceBillNo = dr["SourceBillNo"].ToString();
                        string SourceBillTypeID = dr["SourceBillTypeID"].ToString();
                        string BoxCode = dr["BoxCode"].ToString();
                        string CompanyID = dr["CompanyID"].ToString();
                        DBACCESS.DataAccess.TranExecuteNonQuery(trans, string.Format(sqlLogBoxMaster, strLogFlag, AlraTia_Base.SF(CompanyID), AlraTia_Base.SF(StockID), AlraTia_Base.SF(Operator), AlraTia_Base.SF(PersonnelID), AlraTia_Base.SF(SourceBillNo), AlraTia_Base.SF(SourceBillTypeID), AlraTia_Base.SF(BoxCode)));
                    }

                    //BoxDetail
                    foreach (DataRow dr in dtDetailInfo.Rows)
                    {
                        string StockID = dr["StockID"].ToString();
                        string SourceBillNo = dr["SourceBillNo"].ToString();
                        string SourceBillTypeID = dr["SourceBillTypeID"].ToString();
                        string BoxCode = dr["BoxCode"].ToString();
                        string MaterialID = dr["MaterialID"].ToString();
                        string SizeID = dr["SizeID"].ToString();
                        string Qty = dr["Qty"].ToString();

                        DBACCESS.DataAccess.TranExecuteNonQuery(trans, string.Format(sqlLogBoxDetail, strLogFlag, AlraTia_Base.SF(StockID), AlraTia_Base.SF(SourceBillNo), AlraTia_Base.SF(SourceBillTypeID), AlraTia_Base.SF(BoxCode), AlraTia_Base.SF(MaterialID), AlraTia_Base.SF(SizeID), AlraTia_Base.SF(Qty)));
                    }

                    trans.Commit();
                }
                catch
                {
                    // A failed log write rolls back every log row of this call and is then
                    // swallowed, so the split goes ahead without a log.
                    trans.Rollback();//不写入日志头
                }
                finally
                {
                    DataAccess.Close(conn);
                }
            }
            catch
            {
            }
            ///////////////写入出箱日志(结束)///////////////

            #region 循环指定箱
            foreach (DataRow drBox in dtBoxInfo.Rows)
            {
                // Each box is handled on its own, so one box can commit while another rolls back,
                // and each box adds at most one result row from the procedure plus an optional
                // audit row.
                string CompanyID = drBox["CompanyID"].ToString();
                string StockID = drBox["StockID"].ToString();
                string OperatorID = drBox["Operator"].ToString();
                string PersonnelID = drBox["PersonnelID"].ToString();
                string SourceBillNo = drBox["SourceBillNo"].ToString();
                string SourceBillType = drBox["SourceBillTypeID"].ToString();
                string BoxCode = drBox["BoxCode"].ToString();

                //按箱条码过滤箱明细
                DataRow[] drsBoxDetail = dtDetailInfo.Select(string.Format(sqlFilterSource, AlraTia_Base.SF(StockID), AlraTia_Base.SF(SourceBillNo), AlraTia_Base.SF(SourceBillType), AlraTia_Base.SF(BoxCode)));

                //组织待校验数据
                IList<string> sqlArray = new List<string>();
                // qtyParams[i] belongs to sqlArray[i]; both lists are filled in one loop so their
                // indexes stay aligned.
                IList<IDbDataParameter> qtyParams = new List<IDbDataParameter>();

                foreach (DataRow drItem in drsBoxDetail)
                {
                    string MaterialID = drItem["MaterialID"].ToString();
                    string SizeID = drItem["SizeID"].ToString();
                    string Qty = drItem["Qty"].ToString();

                    sqlArray.Add(string.Format(sqlPsInsert, AlraTia_Base.SF(MaterialID), AlraTia_Base.SF(SizeID)));
                    qtyParams.Add(GetDBParamString("@Qty", 99, Qty));
                }

                //判断是否已调用存储过程
                bool BCallPro = false;
                //为每箱创建单独事务
                IDbConnection conn = DataAccess.GetConn(connString);
                // A new connection and transaction for each box keeps each box's #MatSizeQty and
                // its changes separate from every other box.
                IDbTransaction trans = DataAccess.OpenTrans(conn);
                try
                {
                    // @RetVal is declared as an in/out parameter starting at -1; the value is
                    // fetched into retVals, but success is judged from the result table alone.
                    IDbDataParameter[] parameters ={
				                 GetDBParamString("@CompanyID",99,CompanyID),//工厂代码
				                 GetDBParamString("@OperatorID",99,OperatorID),//操作员
                                 GetDBParamString("@PersonnelID",99,PersonnelID),//PDA编码
				                 GetDBParamString("@SourceBillNo",99,SourceBillNo),//原单据编码(参数处理，可根据波次信息直取值，以防止多波次给值出错)
				                 GetDBParamString("@SourceBillType",99,SourceBillType),//原单据类型(参数处理，可根据波次信息直取值，以防止多波次给值出错)
                                 GetDBParamString("@BoxCode",99,BoxCode),//箱条码
                                 DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1)
	                          };
                    string[] outParam = new string[] { "@RetVal" };
                    object[] retVals = null;

                    // Drops and recreates #MatSizeQty inside the transaction, so the procedure
                    // only sees this box's material, size and quantity rows.
                    DataAccess.TranExecuteNonQuery(trans, sqlPsTemp);
                    for (int i = 0; i < sqlArray.Count; i++)
                    {
                        DataAccess.TranExecuteNonQuery(trans, sqlArray[i], new IDbDataParameter[] { qtyParams[i] });
                    }
                    // The procedure runs in the same session as the temp table, after all of this
                    // box's detail rows have been inserted.
                    DataSet tempDS = DataAccess.TranRunProc("spWMS_CreateOutBillData2", parameters, trans, outParam, ref retVals);
                    // A missing result table or an empty first table counts as failure "-32", and
                    // the transaction is rolled back.
                    if (tempDS.Tables.Count > 0 && tempDS.Tables[0].Rows.Count > 0)
                    {
                        DataRow drResult = tempDS.Tables[0].Rows[0];
                        // The first result row is copied by position, so the procedure's first
                        // table must have columns that line up with dtAllResult's ten columns.
                        dtAllResult.Rows.Add(drResult.ItemArray);

                        string strErrorCode = drResult["ErrorCode"].ToString();
                        // Only ErrorCode "1" commits. Any other code has already been recorded in
                        // dtAllResult and is rolled back below.
                        if (strErrorCode == "1")
                        {
                            //拆箱成功要保存箱的关联信息
                            string OutBillNoHead = drResult["OutBillNo"].ToString();
                            string OutBillTypeHead = drResult["OutBillType"].ToString();
                            // BCallPro is set right after the commit, so an exception thrown
                            // during the audit that follows does not try to roll back a committed
                            // transaction.
                            trans.Commit();
                            BCallPro = true;
                            //根据配置内容进行单据审核
                            //strMsg会返回审核过程中的错误内容，会带入到最终调用方，所以不做异常处理
                            if ("1" == GetSysPara(connString, CompanyID, "WM0007"))
                            {
                                // Auto-audit runs only when system parameter WM0007 is "1", and it
                                // uses the out bill number and type the procedure returned. A
                                // non-empty message is added as an extra "-1" row after the box's
                                // own result row.
                                string strAuditMsg = AuditBillAuto(connString, sysLang, CompanyID, OutBillNoHead, OutBillTypeHead, OperatorID);
                                if (!string.IsNullOrEmpty(strAuditMsg))
                                {
                                    dtAllResult.Rows.Add("-1", strAuditMsg);
                                }
                            }
                        }
                        else
                        {
                            BCallPro = true;
                            trans.Rollback();
                        }
                    }
                    else
                    {
                        // BCallPro is set before the rollback, so if the rollback itself throws,
                        // the catch does not roll back a second time.
                        dtAllResult.Rows.Add("-32", "未知错误001");
                        BCallPro = true;
                        trans.Rollback();
                    }
                }
                catch (Exception ex)
                {
                    //写完trans.Commit()后出现异常，如果执行rollback会产生异常
                    if (!BCallPro)
                    {
                        // Reached only for an exception before any commit or rollback, such as a
                        // failed temp-table insert. The box is recorded as "-33" and rolled back;
                        // exceptions raised after that point are swallowed without adding a row.
                        dtAllResult.Rows.Add("-33", "未知错误002: " + ex.Message);
                        trans.Rollback();
                    }
                }
                finally
                {
                    // Closed for every box whatever the outcome, before the next box opens its own
                    // connection.
                    DBACCESS.DataAccess.Close(conn);
                }
            }
            #endregion

            ///////////////写入出箱日志结果(开始)///////////////
            try
            {
                // Writes one result row per call, linked to the log rows by strLogFlag.
                string sqlFlagLogResult = @"
INSERT INTO Wms_BoxSplitLogResult(LogFlag, ErrorCode, ErrorMsg)
  SELECT '{0}' LogFlag, '{1}' ErrorCode, '{2}' ErrorMsg
";
                // Only the first result row is logged, which is the first box's outcome. When no
                // box produced a row, Rows[0] throws, and the empty catch skips the result log.
                DataRow drTemp = dtAllResult.Rows[0];
                string strErrorCode = drTemp["ErrorCode"].ToString();
                string strErrorMsg = drTemp["ErrorMsg"].ToString();

                // Failure here is also swallowed, so the caller always receives returnDS with
                // every per-box row no matter what happens to the log.
                DataAccess.ExecuteNonQuery(connString, string.Format(sqlFlagLogResult, AlraTia_Base.SF(strLogFlag), AlraTia_Base.SF(strErrorCode), AlraTia_Base.SF(strErrorMsg)));
            }
            catch
            {
            }
            ///////////////写入出箱日志(结束)///////////////

            return returnDS;
        }

        /// <summary>
        /// 进行出箱第三步确认(更新Wms_MaterialOutTranBoxDetail)
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="arParameter"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        public static DataSet OutBoxConfrim_Confirm_Third(string connString, string sysLang, string[] arParameter, DataSet dsParameter)
        {
            // The company comes from arParameter[0], while every other value comes from the rows
            // of dsParameter.Tables[0], normally the result table returned by
            // OutBoxConfrim_Confirm_Second.
            string CompanyID = arParameter[0];

            // Placeholders {0} to {4} set the split results, and {6} to {8} pick the row by source
            // bill, type and box code. The company is matched through the @CompanyID parameter,
            // not through the text.
            string sqlUpdate = @"
UPDATE a
SET    NewSourceBillNo = '{0}', NewSourceBillType = '{1}', OutBillNo = '{2}', OutBillType = '{3}', SplitTime = '{4}'
FROM   Wms_MaterialOutTranBoxDetail a
WHERE  a.CompanyID = @CompanyID
AND    a.SourceBillNo = '{6}'
AND    a.SourceBillTypeID = '{7}'
AND    a.BoxCode = '{8}'
";

            // All statements are built before the connection opens, so a row that is missing a
            // column throws before anything is written.
            IList<string> sqlArray = new List<string>();
            foreach (DataRow dr in dsParameter.Tables[0].Rows)
            {
                string NewSourceBillNo = dr["NewSourceBillNo"].ToString();
                string NewSourceBillType = dr["NewSourceBillType"].ToString();
                string OutBillNo = dr["OutBillNo"].ToString();
                string OutBillType = dr["OutBillType"].ToString();
                string SplitTime = dr["SplitTime"].ToString();
                string SourceBillNo = dr["SourceBillNo"].ToString();
                string SourceBillTypeID = dr["SourceBillTypeID"].ToString();
                string BoxCode = dr["BoxCode"].ToString();

                sqlArray.Add(string.Format(sqlUpdate, AlraTia_Base.SF(NewSourceBillNo), AlraTia_Base.SF(NewSourceBillType), AlraTia_Base.SF(OutBillNo), AlraTia_Base.SF(OutBillType), AlraTia_Base.SF(SplitTime), CompanyID, AlraTia_Base.SF(SourceBillNo), AlraTia_Base.SF(SourceBillTypeID), AlraTia_Base.SF(BoxCode)));
            }

            // Every row's update runs in one transaction, so either all boxes get their new source
            // and out-bill links or none do.
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction trans = DataAccess.OpenTrans(conn);
            try
            {
                foreach (string sqlItem in sqlArray)
                {
                    DataAccess.TranExecuteNonQuery(trans, sqlItem, new IDbDataParameter[] { GetDBParamString("@CompanyID", 50, CompanyID) });
                }
                trans.Commit();
                // Success is shown by a null return, not by a result table; callers must treat
                // null as success.
                return null;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                // The caught message is turned into a one-row '-1' ErrorCode/ErrorMsg table
                // through a second query on a new connection after the rollback.
                DataTable dt = DataAccess.ExecDataTableQuery(connString, @"SELECT '-1' ErrorCode, '" + AlraTia_Base.SF(ex.Message) + @"' ErrorMsg");
                DataSet ds = new DataSet();
                ds.Tables.Add(dt);
                return ds;
            }
            finally
            {
                DataAccess.Close(conn);
            }
        }

        /// <summary>
        /// 取消原业务单据(选出箱时所选的单据)
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="dsSourceBillNo"></param>
        /// <returns></returns>
        public static DataSet OutBoxConfrim_CancelSourceBill(string connString, string sysLang, DataSet dsSourceBillNo)
        {
            // Each row sets BillStatus 6 with a new ModifyDTM on both the move request and the
            // other-out request tables. A bill normally exists in only one of them, so the other
            // UPDATE matches no rows.
            string sqlPs = @"UPDATE SD_Inv_MoveReqMaster SET BillStatus = 6, ModifyDTM = getdate( ) WHERE CompanyID = '{0}' AND BillNo = '{1}' AND BillTypeID = '{2}'; 
                           UPDATE SD_Inv_QTOutReqMaster SET BillStatus = 6, ModifyDTM = getdate( ) WHERE CompanyID = '{0}' AND BillNo = '{1}' AND BillTypeID = '{2}'";
            try
            {
                // Each row runs its own ExecuteNonQuery without a shared transaction, so rows
                // processed before a failure stay updated.
                DataTable dtSource = dsSourceBillNo.Tables[0];
                foreach (DataRow dr in dtSource.Rows)
                {
                    string CompanyID = dr["CompanyID"].ToString();
                    string SourceBillNo = dr["SourceBillNo"].ToString();
                    string SourceBillTypeID = dr["SourceBillTypeID"].ToString();
                    DataAccess.ExecuteNonQuery(connString, string.Format(sqlPs, AlraTia_Base.SF(CompanyID), AlraTia_Base.SF(SourceBillNo), AlraTia_Base.SF(SourceBillTypeID)));
                }
            }
            catch (Exception ex)
            {
                // The error message is returned as a '-1' row; on success a '1' row with an empty
                // message is returned, so callers always get a one-row table to inspect.
                return DataAccess.ExecDataSetQuery(connString, @"SELECT '-1' ErrorCode, '" + AlraTia_Base.SF(ex.Message) + @"' ErrorMsg");
            }
            return DataAccess.ExecDataSetQuery(connString, @"SELECT '1' ErrorCode, '' ErrorMsg");
        }

        /// <summary>
        /// 完成原波次单(选出箱时所选的单据)
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="dsSourceBillNo"></param>
        /// <returns></returns>
        public static DataSet OutBoxConfrim_FinishSourceBill(string connString, string sysLang, DataSet dsSourceBillNo)
        {
            // Marks OutStatus 2 on the pick and out detail rows for the source bill, then sets
            // BillStatus 6 on the matching move request. All three statements go as one batch per
            // row.
            string sqlPs = @"
UPDATE Wms_PickTaskPickDetail SET OutStatus = 2 WHERE CompanyID = '{0}' AND SourceBillNo = '{1}' AND SourceBillTypeID = '{2}'
UPDATE Wms_PickTaskOutDetail SET OutStatus = 2 WHERE CompanyID = '{0}' AND SourceBillNo = '{1}' AND SourceBillTypeID = '{2}'

UPDATE SD_Inv_MoveReqMaster SET BillStatus = 6 WHERE CompanyID = '{0}' AND BillNo = '{1}' AND BillTypeID = '{2}'
";
            try
            {
                DataTable dtSource = dsSourceBillNo.Tables[0];
                foreach (DataRow dr in dtSource.Rows)
                {
                    string CompanyID = dr["CompanyID"].ToString();
                    string SourceBillNo = dr["SourceBillNo"].ToString();
                    string SourceBillTypeID = dr["SourceBillTypeID"].ToString();
                    // As in the cancel method, each row is its own call with no shared
                    // transaction, and the loop stops at the first failure.
                    DataAccess.ExecuteNonQuery(connString, string.Format(sqlPs, AlraTia_Base.SF(CompanyID), AlraTia_Base.SF(SourceBillNo), AlraTia_Base.SF(SourceBillTypeID)));
                }
            }
            catch (Exception ex)
            {
                // Same result shape as the cancel method: a '-1' row with the message on failure,
                // a '1' row when every row succeeds.
                return DataAccess.ExecDataSetQuery(connString, @"SELECT '-1' ErrorCode, '" + AlraTia_Base.SF(ex.Message) + @"' ErrorMsg");
            }
            return DataAccess.ExecDataSetQuery(connString, @"SELECT '1' ErrorCode, '' ErrorMsg");
        }
        #endregion
    }
}
