/*
 * Handles the custom operations of one bill module, chosen by an option string. Each
 * ExecEspecialOperate overload trims the option, matches it against fixed names and hands the call
 * to a method; it returns an empty string or null for names it does not know. The methods take
 * their values by position from arParameter and run them through DataAccess. Several run their
 * steps inside one transaction on one connection, so earlier statements and temp tables are
 * visible to the stored procedure called after them. GetPur_BillTable, CalcPutShelf and SqlText
 * are static, so they can be called without an instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DBACCESS;
using System.Runtime.InteropServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace AlraTia
{
    public class AlraTia_ProjectFirst : Lgc_Bill_SubBase
    {
        public AlraTia_ProjectFirst()
        { }
        #region 特殊操作
        /// <summary>
        /// Option names are matched exactly after trimming, so case matters. An unknown name yields
        /// an empty string, which a caller cannot tell apart from a method that returned empty.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            if (optionType.Trim() == "GetBillNo") { return GetBillNo(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "PostBillData") { return PostBillData(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "SyncBillWmsStatus") { return SyncBillWmsStatus(connString, sysLang, optionType, arParameter); }
            return string.Empty;
        }
        /// <summary>
        /// Unknown option names return null rather than an empty DataSet, so callers must check for
        /// null before reading Tables.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            if (optionType.Trim() == "GetPur_BillTable") { return GetPur_BillTable(connString, arParameter); }
            else if (optionType.Trim() == "GetPur_BillTable_Inv") { return GetPur_BillTable_Inv(connString, arParameter); }
            else if (optionType.Trim() == "GetPurUsedBill") { return GetPurUsedBill(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "GetPurBillSize") { return GetPurBillSize(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "GetStorerInfo") { return GetStorerInfo(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "CheckStorerTypeKind") { return CheckStorerTypeKind(connString, sysLang, optionType, arParameter); }
            else if (optionType.Trim() == "GetPersonTaskInfo") { return GetPersonTaskInfo(connString, sysLang, optionType, arParameter); }
           
            return null;
        }
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            // Both names reach the same method, which reads optionType again to choose between the
            // two stored procedures.
            if (optionType.Trim() == "Calc_PutShelf") { return CalcPutShelf(connString, sysLang, optionType, arParameter, dsParameter); }
            else if (optionType.Trim() == "Calc_PutShelf_Lin") { return CalcPutShelf(connString, sysLang, optionType, arParameter, dsParameter); }
            return null;
        }

        #endregion

        #region 客户特殊需求方法

        #region 采购收货、生产入库单关闭按钮操作
        /// <summary>
        /// 采购收货、调拨单、生产入库单关闭按钮操作
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public static DataSet GetPur_BillTable(string connString, string[] arParameter)
        {
           
            // {0} and {1} come from SPF. {2} is the IN list that SqlInParams builds from
            // arParameter[2]. {3} is arParameter[3], pasted in as text right after the IN clause,
            // so it must be empty or a whole condition starting with AND. Only bills with
            // BillStatus 4 are returned, and only when WmsStatus, with null read as '0', sorts at
            // or below '1' as text.
            string sql = @"
SELECT   *
FROM     vwWMS_InBill A
WHERE    A.CompanyID = {0}
AND      A.StockID = {1}
AND      A.BillTypeID IN ({2}) {3}
AND      A.BillStatus = 4
AND      Isnull(A.WmsStatus, '0') <= '1'
ORDER BY BillTypeID, BillNo, VendCustID, OutStockID
";
            // The list is handed to SqlInParams while the text is built and is then sent with the
            // same query, so it has to exist before string.Format runs.
            List<IDbDataParameter> parms = new List<IDbDataParameter>();
            string sqlStr = string.Format(sql, SPF(arParameter[0]), SPF(arParameter[1]), SqlInParams(arParameter[2], "BillTypeID", parms), arParameter[3]);

            return DataAccess.ExecDataSetQuery(connString, sqlStr, parms.ToArray());
        }

        /// <summary>
        /// 生产入库单新增关闭按钮操作
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="arParameter"></param>
        /// <returns></returns>
        public static DataSet GetPur_BillTable_Inv(string connString, string[] arParameter)
        {
            
            // Uses the same filter and order as GetPur_BillTable but reads from vwInv_InBill.
            // arParameter has the same four positions with the same meanings.
            string sql = @"
SELECT   *
FROM     vwInv_InBill A
WHERE    A.CompanyID = {0}
AND      A.StockID = {1}
AND      A.BillTypeID IN ({2}) {3}
AND      A.BillStatus = 4
AND      Isnull(A.WmsStatus, '0') <= '1'
ORDER BY BillTypeID, BillNo, VendCustID, OutStockID
";
            List<IDbDataParameter> parms = new List<IDbDataParameter>();
            string sqlStr = string.Format(sql, SPF(arParameter[0]), SPF(arParameter[1]), SqlInParams(arParameter[2], "BillTypeID", parms), arParameter[3]);

            return DataAccess.ExecDataSetQuery(connString, sqlStr, parms.ToArray());
        }

        #endregion

        #region 采购收货子界面使用界面

        /// <summary>
        /// Returns distinct source bill numbers from Wms_PickTaskContainBillList for company
        /// arParameter[0] and the type IDs in arParameter[1]. It keeps only rows whose Direction
        /// and SyncStatus are null or zero. Any option other than GetPurUsedBill gives an empty
        /// DataSet with no tables.
        /// </summary>
        private DataSet GetPurUsedBill(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = new DataSet();
            string sqlStr = string.Empty;

            if (optionType.Trim() == "GetPurUsedBill")
            {
                sqlStr = @" Select Distinct SourceBillNo From Wms_PickTaskContainBillList As A Where A.CompanyID = '{0}' And A.SourceBillTypeID In ({1}) And Isnull(Direction, 0) = 0 And Isnull(A.SyncStatus, '0') = '0'  ";

                List<IDbDataParameter> parms = new List<IDbDataParameter>();
                DataTable dt = DataAccess.ExecDataTableQuery(connString, string.Format(sqlStr, SqlText(arParameter[0]), SqlInParams(arParameter[1], "SourceBillTypeID", parms)), parms.ToArray());
                // A DataTable can belong to only one DataSet at a time, and
                // DataTableCollection.Add throws if the table already has an owner. So the table
                // is detached from the set the query put it in before being added here.
                if (dt.DataSet != null)
                {
                    dt.DataSet.Tables.Remove(dt);
                }
                ds.Tables.Add(dt);
            }

            return ds;
        }

        /// <summary>
        /// Runs the SQL batch in arParameter[2], then spWms_Inv_GetRecTaskDetail with company
        /// arParameter[0] and GUID arParameter[1], in one transaction. The procedure therefore sees
        /// what the batch wrote, and both are committed together. The connection comes from this
        /// object's ConnString property, not from the connString argument, so that property must be
        /// set first.
        /// </summary>
        private DataSet GetPurBillSize(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet dtParameter = null;
            //调用存储过程    
            using (IDbConnection conn = DataAccess.GetConn(this.ConnString))
            {
                IDbTransaction tr = DataAccess.OpenTrans(conn);
                int num = 0;
                try
                {
                    num = DataAccess.TranExecuteNonQuery(tr, arParameter[2]);
                    IDbDataParameter[] @params ={DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 50, arParameter[0]),
											    DataAccess.CreateInParam<string>("@GuidID", DbType.String, 50, arParameter[1])
                                              };
                    dtParameter = DataAccess.TranRunProc("spWms_Inv_GetRecTaskDetail", @params, tr);

                    tr.Commit();
                }
                catch (Exception ex)
                {
                    // A failure rolls back both the batch and the procedure call before the
                    // exception goes back to the caller.
                    tr.Rollback();
                    throw ex;
                }
                finally
                {
                    DataAccess.Close(conn);
                }
            }

            return dtParameter;
        }

        #endregion

        #region 基础数据（发货+商家信息+物料库存信息）

        /// <summary>
        /// Passes the call through to AlraTiaPublic; it returns null when optionType is not
        /// GetStorerInfo, which cannot happen when reached through ExecEspecialOperate2.
        /// </summary>
        private DataSet GetStorerInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string sqlStr = string.Empty;

            if (optionType.Trim() == "GetStorerInfo")
            {
                ds = AlraTiaPublic.GetStorerInfo(connString, sysLang, arParameter);
            }

            return ds;
        }

        private DataSet CheckStorerTypeKind(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string sqlStr = string.Empty;

            if (optionType.Trim() == "CheckStorerTypeKind")
            {
                ds = AlraTiaPublic.CheckStorerTypeKind(connString, sysLang, arParameter);
            }

            return ds;
        }



        #endregion 

        #region 生成上架任务：可上架数量-重新分配任务时要用到

        /// <summary>
        /// 产生上架任务
        /// </summary>
        public static DataSet CalcPutShelf(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            // Loads the material, size and quantity rows of dsParameter.Tables[0] into a temp
            // table. It then calls one of two put-away stored procedures with company
            // arParameter[0], stock arParameter[1], the sub-area list arParameter[2] and extent
            // code arParameter[3], and returns what that procedure returns.
            DataSet dtParameter = null;
            //物料所分配的数量           
            DataTable dtMatSizeQty= dsParameter.Tables[0];
            // A # table lives only for the connection's session. It is created on the same
            // connection and transaction that later run the inserts and the procedure, which reads
            // it by name.
            string sqlDeclare = "CREATE TABLE #MatSizeQty(MaterialID VARCHAR( 20 ), SizeID VARCHAR( 20 ), Qty numeric(24, 6))";
            string sql = "insert into #MatSizeQty(MaterialID,SizeID,Qty) values (@MaterialID,@SizeID,@Qty) ";

            List<IDbDataParameter[]> List_parmInsert = new List<IDbDataParameter[]>();
            int i = 1;
            // Each row needs MaterialID, SizeID and Qty columns. Values are sent as strings, with
            // null or DBNull becoming an empty string through the + "" concatenation. The server
            // converts Qty to numeric(24,6) on insert, so a quantity of 12.5 travels as the text
            // "12.5".
            foreach (DataRow row in dtMatSizeQty.Rows)
            {
                IDbDataParameter[] p_Insert = 
                                               {DataAccess.CreateInParam<string>("@MaterialID", DbType.String, 50, row["MaterialID"] + ""),
							                    DataAccess.CreateInParam<string>("@SizeID", DbType.String, 50, row["SizeID"] + ""),
						                        DataAccess.CreateInParam<string>("@Qty", DbType.String, 50, row["Qty"] + "")
                                               };
                List_parmInsert.Add(p_Insert);
                i = i + 1;
            }
            IDbDataParameter[] p2 = 
                                               {DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 50, arParameter[0]),
							                    DataAccess.CreateInParam<string>("@StockID", DbType.String, 50, arParameter[1]),
						                        DataAccess.CreateInParam<string>("@SubAreaIDS", DbType.String, 0, arParameter[2]),
                                                DataAccess.CreateInParam<string>("@ExtentCode", DbType.String, 0, arParameter[3])
                                               };

            //调用存储过程    
            using (IDbConnection conn = DataAccess.GetConn(connString))
            {
                IDbTransaction tr = DataAccess.OpenTrans(conn);
                int num = 0;
                try
                {

                    // Order matters: the table must exist before the inserts, and all rows must be
                    // inserted before the procedure reads them.
                    num = DataAccess.TranExecuteNonQuery(tr, sqlDeclare);
                    foreach (IDbDataParameter[] parmUpdate in List_parmInsert)
                    {
                        num = num + DataAccess.TranExecuteNonQuery(tr, sql, parmUpdate);
                    }

                    // Only the exact name Calc_PutShelf picks the first procedure; any other
                    // option, including Calc_PutShelf_Lin, runs spWms_Project_Calc_PutShelf_Lin.
                    if (optionType.Trim() == "Calc_PutShelf")
                    {
                        dtParameter = DataAccess.TranRunProc("spWms_Project_Calc_PutShelf", p2, tr);
                    }
                    else
                    {
                        dtParameter = DataAccess.TranRunProc("spWms_Project_Calc_PutShelf_Lin", p2, tr);
                    }
                }
                catch (Exception ex)
                {
                    tr.Rollback();
                    throw ex;
                }
                finally
                {
                    DataAccess.Close(conn);
                }
            }

            return dtParameter;
        }

        /// <summary>
        /// Wraps a message in a DataSet with one table, one column named msg and one row, for
        /// callers that expect a DataSet reply.
        /// </summary>
        public static DataSet CreateDataSetWithString(string msg)
        {
            //返回信息
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            dt.Columns.Add("msg");
            DataRow row = dt.NewRow();
            row[0] = msg;
            dt.Rows.Add(row);
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted T-SQL literal, and turns
        /// null into an empty string; for example, a'b becomes a''b.
        /// </summary>
        internal static string SqlText(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }
        #endregion

        #region  扫描作业人员作业任务信息
        private DataSet GetPersonTaskInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string sqlStr = string.Empty;

            if (optionType.Trim() == "GetPersonTaskInfo")
            {
                ds = AlraTiaPublic.GetPersonTaskInfo(connString, sysLang, arParameter);
            }
            return ds;
        }
        #endregion 

        #endregion

        #region 单据编号规则及保存单据

        /// <summary>
        /// Builds the next pick-task bill number in three parts. First the prefix arParameter[1] +
        /// arParameter[2], then the configured BoCiBillNo value, then a three-digit sequence. The
        /// sequence is one above the last three characters of the highest BillNo that starts with
        /// the prefix for company arParameter[0].
        /// </summary>
        private string GetBillNo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // 获取单据编号规则及保存单据
            string sql = string.Empty;
            string billNo = string.Empty;
            if (optionType.Trim() == "GetBillNo")
            {
                string billNoPrefix = arParameter[1] + arParameter[2];

                string[] args = { SqlText(billNoPrefix), SqlText(arParameter[0]), SqlText(billNoPrefix) };

                sql = "Select Isnull(Max(BillNo),'{0}000') From Wms_PickTaskMaster Where CompanyID = '{1}' And BillNo Like '{2}%'";
                billNo = DataAccess.ExecuteScalar<string>(connString, string.Format(sql, args));

                int n = 0;
                // Example: prefix PK01, config value B and highest number PK01B007 give n = 7 and
                // the result PK01B008. With no match, Isnull yields PK01000, so n = 0 and the
                // result is PK01B001. A non-numeric tail leaves n at 0, and after 999 the sequence
                // grows to four digits.
                int.TryParse(billNo.Substring(billNo.Length - 3, 3), out n);
                billNo = billNoPrefix + DataAccess.ExecuteScalar<string>(connString, "SELECT TOP 1 ISNULL(CValue,'') FROM dbo.SDI_Config WHERE SysTpye='BillNo' AND CKey='BoCiBillNo'") + (n + 1).ToString("000");
            }

            return billNo;
        }
        /// <summary>
        /// Runs every element of arParameter as one SQL statement inside a single transaction and
        /// returns "0" when all succeed. On any failure the whole batch is rolled back, and the
        /// exception message is returned instead of thrown.
        /// </summary>
        private string PostBillData(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // 获取单据编号规则及保存单据
            string str = "0";
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);
            try
            {
                if (optionType.Trim() == "PostBillData")
                {
                    DataAccess.TranExecuteNonQuery(tran, arParameter.ToList());
                    tran.Commit();
                }
            }
            catch (Exception ex)
            {
                tran.Rollback();
                str = ex.Message;
            }
            finally
            {
                DataAccess.Close(conn);
            }
            return str;
        }
        #endregion

        #region 同步单据三次接单状态
        /// <summary>
        /// Returns the result of AlraTiaPublic.SyncBillWmsStatus, or "-1" when the option name does
        /// not match.
        /// </summary>
        private string SyncBillWmsStatus(string connString, string sysLang, string optionType, string[] arParameter)
        {
            if (optionType.Trim() == "SyncBillWmsStatus")
            {
                return AlraTiaPublic.SyncBillWmsStatus(connString, sysLang, arParameter);
            }
            else { return "-1"; }
        }
        #endregion

    }

}
