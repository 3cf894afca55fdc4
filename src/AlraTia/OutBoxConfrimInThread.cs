/*
 * Carries out the second and third steps of box-out confirmation on a background thread after the
 * first step commits. The instance holds the values given to its constructor. Its entry method
 * reads the new bill's boxes and box contents, has AlraTia_ScanPublic split and then confirm them,
 * and then runs a retry pass over up to 50 box-out details for the same company and stock whose
 * NewSourceBillNo is still empty. Both passes return error DataSets that the entry method
 * discards. The other static helpers build SQL text with quotes doubled and run it through
 * DataAccess.
 */
using System;
using System.Linq;
using System.Data;
using DBACCESS;
using LgcPUB;

/*
 * 挂起线程
 * 完成出库确认出库单据部分
 */

namespace AlraTia
{
    public class OutBoxConfrimInThread
    {
        /// <summary>
        /// Set only by the six-argument constructor; the parameterless one leaves them null for the
        /// entry method.
        /// </summary>
        private string CompanyID;
        private string StockID;
        private string Operator;
        private string PersonnelID;
        private string BoxOutBillNo;
        private string connString;

        //无参构造器
        public OutBoxConfrimInThread() { }

        //构造器
        public OutBoxConfrimInThread(string CompanyID, string StockID, string Operator, string PersonnelID, string BoxOutBillNo, string connString)
        {
            this.CompanyID = CompanyID;
            this.StockID = StockID;
            this.Operator = Operator;
            this.PersonnelID = PersonnelID;
            this.BoxOutBillNo = BoxOutBillNo;
            this.connString = connString;
        }

        //线程入口，使用构造器传入的字段
        public void OutBoxConfrim_Confirm_Second_Third()
        {
            // This bill is processed first, then the retry pass.
            DataSet dsParam4Split = GetParam4Split(CompanyID, StockID, Operator, PersonnelID, BoxOutBillNo, connString);
            OutBoxConfrim_Confirm_Second_Third_Do(dsParam4Split, CompanyID, BoxOutBillNo, connString);

            // Runs whatever the first pass returned, and can pick up this bill's rows again if
            // they still lack a NewSourceBillNo.
            OutBoxConfrim_FinishFailed(CompanyID, StockID, connString);
        }
        #region 父类部分
        //获取信息用于出库，出库单号
        private static DataSet GetParam4Split(string CompanyID, string StockID, string Operator, string PersonnelID, string BoxOutBIllNo, string connString)
        {
            // Returns two result sets. Table 0 has one row per box detail of the bill, with
            // WaveBillNo aliased as BillNo and the literal stock, operator and personnel. Table 1
            // has item quantities per box, joined to box master and detail on source bill and
            // BoxType '3'. Placeholders 0 to 4 are company, stock, operator, personnel and bill
            // number.
            string sql = @"
SELECT a.CompanyID, '{1}' StockID, WaveBillNo BillNo, a.SourceBillNo, a.SourceBillTypeID SourceBillTypeID, a.BoxCode, '{2}' Operator,
       '{3}' PersonnelID
FROM   Wms_MaterialOutTranBoxDetail a
WHERE  a.CompanyID = '{0}'
AND    a.BillNo = '{4}';

WITH BoxInfo
     AS (SELECT a.CompanyID, '{1}' StockID, a.BoxID, a.SourceBillNo, a.SourceBillTypeID
         FROM   Wms_MaterialOutTranBoxDetail a
         WHERE  a.CompanyID = '{0}'
         AND    a.BillNo = '{4}')
SELECT a.StockID, b.BoxCode, c.SourceBillNo, c.SourceBillTypeID, c.MaterialID, c.SizeID, c.Qty
FROM   BoxInfo a
       INNER JOIN Wms_MaterialBoxMaster b
         ON a.CompanyID = b.CompanyID
         AND a.StockID = b.StockID
         AND a.BoxID = b.BoxID
       INNER JOIN Wms_MaterialBoxDetail c
         ON b.CompanyID = c.CompanyID
         AND b.BoxID = c.BoxID
         AND BoxType = '3'
         AND a.SourceBillNo = c.SourceBillNo
         AND a.SourceBillTypeID = c.SourceBillTypeID
";
            //传入参数
            return DataAccess.ExecDataSetQuery(connString, string.Format(sql, SqlEscape(CompanyID), SqlEscape(StockID), SqlEscape(Operator), SqlEscape(PersonnelID), SqlEscape(BoxOutBIllNo)));
        }

        private static DataSet OutBoxConfrim_Confirm_Second_Third_Do(DataSet dsParam4Split, string CompanyID, string LoggerFlag, string connString)
        {
            DataSet ds_Err = new DataSet();
            DataTable dt_Err = new DataTable();
            ds_Err.Tables.Add(dt_Err);
            dt_Err.Columns.Clear();
            dt_Err.Columns.Add();

            DataSet dsSplit = null;

            //出库拆分逻辑
            dsSplit = AlraTia_ScanPublic.OutBoxConfrim_Confirm_Second(connString, "CN", dsParam4Split);
            //dsSplit 已经出库了吗？
            if (isNull(dsSplit))
            {
                dt_Err.Rows.Add(new string[] { "已经出库确认,但产生出库单据失败,请再次产生出库单据!" });
                return ds_Err;
            }
            //验证是否可以出库
            dsSplit.Tables[0].DefaultView.RowFilter = " ErrorCode = '1' ";
            DataTable Split = dsSplit.Tables[0].DefaultView.ToTable();
            if (isNull(Split))
            {
                dt_Err.Rows.Add(new string[] { "已经出库确认,但产生出库单据失败,请再次产生出库单据!" });
                return ds_Err;
            }
            DataSet dsBoxOutSplit = new DataSet();
            // ToTable builds a new table that belongs to no DataSet, which lets it be added here.
            dsBoxOutSplit.Tables.Add(Split);
            //更新返回真正出库
            try
            {
                DataSet dsReturnInfo = AlraTia_ScanPublic.OutBoxConfrim_Confirm_Third(connString, "CN", new string[] { CompanyID }, dsBoxOutSplit);
                if (isNull(dsReturnInfo))
                {
                    return null;
                }
                DataRow dr = dsReturnInfo.Tables[0].Rows[0];
                // ErrorCode "1" returns null for success. Any other code yields two rows: the
                // procedure's ErrorMsg, then the generic retry message.
                if (dr["ErrorCode"].ToString() == "1")
                {
                    return null;
                }
                else
                {
                    string m = dr["ErrorMsg"].ToString();
                    dt_Err.Rows.Add(new string[] { m });
                }

                dt_Err.Rows.Add(new string[] { "已经出库确认,但产生出库单据失败,请再次产生出库单据!" });
                return ds_Err;
            }
            catch (Exception ex)
            {
                dt_Err.Rows.Add(new string[] { ex.Message });
                dt_Err.Rows.Add(new string[] { "已经出库确认,但产生出库单据失败,请再次产生出库单据!" });
                return ds_Err;
            }
        }
        #endregion
        //再次，出库单据更新失败处理
        public static DataSet OutBoxConfrim_FinishFailed(string CompanyID, string StockID, string ConnString)
        {
            // The temp table is dropped first so the query can run again on the same connection.
            // It keeps up to 50 detail rows whose NewSourceBillNo is null or empty. The second
            // select joins box contents by BoxCode, WaveBillNo and source bill.
            string sql = @"
                        --临时表
IF OBJECT_ID('tempdb..#BoxInfo') IS NOT NULL
  DROP TABLE #BoxInfo

SELECT Top 50 a.CompanyID, a.StockID, b.WaveBillNo, a.Operator, a.PersonnelID, b.BoxCode, b.SourceBillNo, b.SourceBillTypeID
INTO   #BoxInfo
FROM   Wms_MaterialOutTranBoxMaster a
       INNER JOIN Wms_MaterialOutTranBoxDetail b
         ON a.CompanyID = b.CompanyID
         AND a.BillNo = b.BillNo
WHERE  a.CompanyID = '{0}'
AND    a.StockID = '{1}'
AND    isnull(b.NewSourceBillNo, '') = ''

--BoxInfo
SELECT * FROM #BoxInfo

--BoxDetail
SELECT a.StockID, b.BoxCode, c.SourceBillNo, c.SourceBillTypeID, c.MaterialID, c.SizeID, c.Qty
FROM   #BoxInfo a
       INNER JOIN Wms_MaterialBoxMaster b
         ON a.CompanyID = b.CompanyID
         AND a.StockID = b.StockID
         AND a.BoxCode = b.BoxCode
       INNER JOIN Wms_MaterialBoxDetail c
         ON b.CompanyID = c.CompanyID
         AND b.BoxID = c.BoxID
         AND a.WaveBillNo = c.WaveBillNo
         AND a.SourceBillNo = c.SourceBillNo
         AND a.SourceBillTypeID = c.SourceBillTypeID
         AND c.BoxType = '3'
";
            // No pending details means nothing to retry, and null is returned.
            DataSet ds_Err = DataAccess.ExecDataSetQuery(ConnString, string.Format(sql, SqlEscape(CompanyID), SqlEscape(StockID)));
            if (isNull(ds_Err)) return null;
            
            String LoggerFlag = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            return OutBoxConfrim_Confirm_Second_Third_Do(ds_Err, CompanyID, LoggerFlag, ConnString);

        }

        /// <summary>   
        /// 获得指定单据表和单据编号字段的新的完整单据编号   
        /// </summary>   
        /// <param name="tableName">数据表名</param>   
        /// <param name="billNoField">单据编号字段明</param>   
        /// <param name="billNoPre">单据编号前缀</param>   
        /// <param name="userID">userID或userCode</param>   
        /// <param name="digits">单据编码的位数</param>   
        /// <returns>单据编号字符串</returns>   
        public static string GetNewBillNo(string tableName, string billNoField, string billNoPre, string userID, int digits)
        {
            //获得UserCode     
            string sql = "select UserCode from Sys_User where UserID = '" + SqlEscape(userID) + "'";
            string userCode = DataAccess.ExecuteScalar<string>("ConnString", string.Format(sql, userID));

            string sqlBillNo = @"Declare @BillNo varchar (40) 
Exec spSys_GetBillNo '{0}','{1}','{2}','{3}', {4} , @BillNo Output
Select @BillNo";

            return DataAccess.ExecuteScalar<string>("ConnString", string.Format(sqlBillNo, SqlEscape(tableName), SqlEscape(billNoField), SqlEscape(billNoPre), SqlEscape(userCode), digits));
        }

        public static string GetMaxCodeByCompany(string companyID, string objID, int isUpdate, int digits)
        {
            // Runs SP_GETNEXTID with the given update flag and prefixes the result with the
            // company ID, left-padded to digits: company "C01", ID "7", digits 4 give "C010007".
            // An ID longer than digits is kept whole.
            string procSQL = @"declare @p5 int;";
            procSQL += " exec SP_GETNEXTID" + " @COMCODE='" + SqlEscape(companyID) + "',";
            procSQL += "@OBJID='" + SqlEscape(objID) + "', @ISUPDATE=" + isUpdate + ", @ID=@p5 output;";
            procSQL += " select @p5;";

            //执行SQL语句
            string strMacro = DataAccess.ExecuteScalar<string>("ConnString", procSQL.ToString());

            //4.返回字符串:
            return companyID + strMacro.PadLeft(digits, '0');
        }
        /// <summary>
        /// 获取下一个ID --数据库默认自动加1
        /// </summary>
        /// <returns></returns>
        public static string GetNextIDByCompany(string CompanyID, string objID)
        {
            // The update flag is fixed at 1 and the bare ID is returned without a prefix or
            // padding.
            string procSQL = @"declare @p5 int;";
            procSQL += " exec SP_GETNEXTID" + " @COMCODE='" + SqlEscape(CompanyID) + "',";
            procSQL += "@OBJID='" + SqlEscape(objID) + "', @ISUPDATE=1, @ID=@p5 output;";
            procSQL += " select @p5;";

            //执行SQL语句
            return DataAccess.ExecuteScalar<string>("ConnString", procSQL.ToString());
        }

        /// <summary>
        /// 取批量单号等
        /// </summary>
        public static int GetMaxNum(string CompanyID, string objID, int occupyCount)
        {
            // occupyCount is inserted as a bare integer; the two text values are quoted with
            // single quotes doubled.
            string sql = @"
DECLARE @MaxNum INT;
EXEC spCRM_GetMaxNum '{0}', '{1}', {2}, @MaxNum OUTPUT
SELECT @MaxNum
";
            return DataAccess.ExecuteScalar<int>("ConnString", string.Format(sql, SqlEscape(CompanyID), SqlEscape(objID), occupyCount));
        }

        /// <summary>
        /// 数据集为空或第一个表无数据
        /// </summary>
        public static bool isNull(DataSet ds)
        {
            // Looks only at the first table; later tables are ignored, even when they hold rows.
            if (ds == null || ds.Tables.Count <= 0 || isNull(ds.Tables[0]))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 数据表为空或无数据
        /// </summary>
        public static bool isNull(DataTable dt)
        {
            if (dt == null || dt.Rows.Count <= 0)
            {
                return true;
            }
            return false;
        }

        //转义SQL字符串中的单引号
        private static string SqlEscape(string value)
        {
            // Doubles single quotes, so a value such as O'Neil stays inside its quoted literal;
            // null stays null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
