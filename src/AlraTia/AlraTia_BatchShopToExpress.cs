/*
 * Serves a screen that pairs express carriers with customers and stocks for one company.
 * ExecEspecialOperate2 picks an operation by a case-insensitive option name. GetMasterAndDetail
 * reads three lookup tables in one batch. SaveData passes a caller-built SQL text, with company
 * and operator, to the stored procedure spWMS_SaveBatchShopToExpressInfo. A failure in that
 * procedure call comes back as a one-row error table, not as an exception. The DataSet-parameter
 * ExecEspecialOperate has no working case and only returns a fixed text.
 */
using System;
using System.Data;
using DBACCESS;
using LgcPUB;
using System.Text;

namespace AlraTia
{
    public class AlraTia_BatchShopToExpress : Lgc_Bill_SubBase
    {
        public AlraTia_BatchShopToExpress()
            : base()
        {

        }
        public override String ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            // This text is returned for every option type, because the only case is the empty
            // string and it does nothing; a null optionType throws on Trim.
            String bResult = "OptionType is null!";

            switch (optionType.Trim().ToString())
            {
                case "":
                    break;
            }
            return bResult;
        }
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {

            DataSet ds = new DataSet();

            System.Text.StringBuilder sbSql = new System.Text.StringBuilder();
            // Both sides are upper-cased, so "savedata" also matches; an unmatched option returns
            // the empty DataSet created above.
            if (optionType.ToUpper() == "GetMasterAndDetail".ToUpper())
            {
                // arParameter[0] is the company ID; an array that is too short throws
                // IndexOutOfRangeException before any query runs.
                ds = GetMasterAndDetail(connString, arParameter[0]);
            }
            else if (optionType.ToUpper() == "SaveData".ToUpper())
            {
                // arParameter must hold, in order, the company ID, the user ID and the SQL text
                // that the procedure receives as @BillSql.
                ds = SaveData(connString, arParameter[0], arParameter[1], arParameter[2]);
            }
            return ds;
        }
        /// <summary>
        /// 获取快递公司和客户以及仓库
        /// </summary>
        /// <param name="connString">连接信息</param>
        /// <param name="CompanyID">公司代码</param>
        /// <returns></returns>
        public DataSet GetMasterAndDetail(string connString, string CompanyID)
        {
            // Callers read the results by index. Table 0 holds vendors whose VendProperty contains
            // 4. Table 1 holds customers from consignee links of type 0. Table 2 holds stocks from
            // links of type 1, joined on company as well.
            string sql = @"
    --1,获取快递快递公司
    SELECT DISTINCT a.VendCustID ExpressID, a.VendCustCode ExpressCode, a.ShortName ExpressName
    FROM  vwSD_VendorManerage a
    WHERE  a.CompanyID = @CompanyID
    AND    a.VendProperty LIKE '%4%' 
    And    a.AllowUsed = 1

    --2,获取有快递公司的客户
    SELECT DISTINCT a.ExpressID, c.VendCustID, c.VendCustCode, c.ShortName VendCustName
    FROM   Wms_Bas_ConsigneeOfExpress a INNER JOIN Bas_InterCompany c ON a.ConsigneeID = c.VendCustID
    WHERE  a.CompanyID = @CompanyID
    AND    a.ConsigneeType = 0

    --3,获取有快递公司的仓库
    SELECT DISTINCT a.ExpressID, c.StockID, c.StockCode, c.StockName
    FROM   Wms_Bas_ConsigneeOfExpress a
           INNER JOIN Bas_Stock c
             ON a.ConsigneeID = c.StockID
             AND a.CompanyID = c.CompanyID
    WHERE  a.CompanyID = @CompanyID
    AND    a.ConsigneeType = 1
";
            IDbDataParameter[] arPara = new IDbDataParameter[] { 
                GetDBParamString("@CompanyID", 50, CompanyID) };
            DataSet resultDataSet = DataAccess.ExecDataSetQuery(connString, sql, arPara);
            return resultDataSet;
        }
        public DataSet SaveData(string connString, string CompanyID, string UserID, string sql)
        {

            // Each value goes through GetDBParamString with size 50, so a SQL text of 50
            // characters or more gets size 0 there.
            IDbDataParameter[] arPara = new IDbDataParameter[] { 
                GetDBParamString("@CompanyID", 50, CompanyID),
                GetDBParamString("@Operator",50, UserID),
                GetDBParamString("@BillSql",50, sql)
            };
            DataSet resultDataSet = null;
            try
            {
                // Only exceptions from this call are caught; a null or missing parameter throws
                // earlier, in GetDBParamString, and reaches the caller.
                resultDataSet = DataAccess.RunProc(connString, arPara, "spWMS_SaveBatchShopToExpressInfo");
            }
            catch (Exception e)
            {
                return CreateErrorDataSet(e);
            }
            return resultDataSet;
        }
        public static IDbDataParameter GetDBParamString(string paramName, int size, string value)
        {
            int num = 0;
            // A size is kept only when the value is strictly shorter. With size 50, a 10-character
            // value gets 50, but a 50- or 60-character value gets 0. A null value throws at
            // value.Length.
            if (size > 0 && value.Length < size)
            {
                num = size;
            }
            return DataAccess.CreateInParam<String>(paramName, DbType.String, num, value);
        }
        public static bool isNull(DataTable dt)
        {
            if (dt == null || dt.Rows.Count <= 0)
                return true;
            return false;
        }

        public static bool isNull(DataSet ds)
        {
            // Only the first table is checked, so a DataSet whose first table is empty counts as
            // null even if later tables have rows.
            if ((ds == null || ds.Tables.Count <= 0) || isNull(ds.Tables[0]))
                return true;
            return false;
        }
        /// <summary>
        /// Builds a one-table DataSet with text columns msg and code, holding the exception message
        /// and the code "-1".
        /// </summary>
        public DataSet CreateErrorDataSet(Exception e)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            DataColumn msg = new DataColumn("msg");
            DataColumn code = new DataColumn("code");
            dt.Columns.Add(msg);
            dt.Columns.Add(code);
            DataRow newRecord = dt.NewRow();
            newRecord[0] = e.Message;
            newRecord[1] = "-1";
            dt.Rows.Add(newRecord);
            ds.Tables.Add(dt);
            return ds;
        }
    }
}
