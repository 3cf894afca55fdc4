/*
 * Supplies data for printing shipping labels from weighing records. ExecEspecialOperate2
 * dispatches case-insensitively. "GetLookupData" returns stock, wave-number and consignee lists
 * for a company, newest weighing date first. "GetWeightInfo" builds a four-table query over
 * weighing master and detail rows, filtered by a stock list, an optional wave list, one consignee
 * and a date range. List texts go through SqlInParams, whose output fills the IN (...) slots of
 * the query. The DataSet-parameter ExecEspecialOperate only returns a fixed text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DBACCESS;
using LgcPUB;
using System.Text;
namespace AlraTia
{
    public class AlraTia_PrintExpressSingle : Lgc_Bill_SubBase
    {
        public AlraTia_PrintExpressSingle()
            : base()
        {

        }
        public override String ExecEspecialOperate(string connString, string sysLang, string optionType, String[] arParameter, DataSet dsParameter)
        {

            String bResult = "OptionType is null!";

            // The "AddLogInfo" case does nothing, so every option returns "OptionType is null!".
            switch (optionType.Trim().ToString())
            {
                case "AddLogInfo":
                    break;


            }
            return bResult;
        }
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {

            DataSet ds = new DataSet();

            System.Text.StringBuilder sbSql = new System.Text.StringBuilder();
            // An empty option type lands in this empty branch, giving the same empty DataSet as an
            // unknown name.
            if (optionType.ToUpper() == "".ToUpper())
            {

            }
            else if (optionType.ToUpper() == "GetLookupData".ToUpper())
            {
                 ds = GetLookupData(connString,arParameter[0]);
                
            }
            else if (optionType.ToUpper() == "GetWeightInfo".ToUpper())
            {
                // arParameter needs seven entries in order: company, stock list, wave list,
                // consignee ID, consignee type, begin date, end date.
                ds = GetWeightInfo(connString, arParameter[0], arParameter[1], arParameter[2], arParameter[3], arParameter[4], arParameter[5], arParameter[6]);
            }

            return ds;
        }
        /// <summary>
        /// 获取一般查询默认值信息
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="CompanyID"></param>
        /// <returns></returns>
        public DataSet GetLookupData(string connString,string CompanyID)
        {
            // Three tables follow. Stocks with their latest weighing date. Wave bill numbers with
            // their latest date. Consignees, matched to vwWMS_ConsigneeInfo on company, ID and
            // type. Inner joins mean only stocks and consignees with at least one weighing record
            // appear.
            string sql = @"
SELECT   b.CompanyID, b.CompanyID, b.StockID, b.StockCode, b.StockName, a.BillDate
FROM     (SELECT   CompanyID, StockID, MAX(BillDate) BillDate
          FROM     Wms_MaterialWeightMaster
          GROUP BY CompanyID, StockID) a
         INNER JOIN Bas_Stock b
           ON a.CompanyID = b.CompanyID
           AND a.StockID = b.StockID
WHERE    b.CompanyID = @CompanyID
ORDER BY a.BillDate DESC

SELECT   CompanyID, WaveBillNo, MAX(BillDate) BillDate
FROM     Wms_MaterialWeightMaster
WHERE    CompanyID = @CompanyID
GROUP BY CompanyID, WaveBillNo
ORDER BY BillDate DESC

SELECT   b.CompanyID, b.ConsigneeID, b.ConsigneeName, b.ConsigneeType, a.BillDate
FROM     (SELECT   CompanyID, ConsigneeID, ConsigneeType, MAX(BillDate) BillDate
          FROM     Wms_MaterialWeightMaster
          GROUP BY CompanyID, ConsigneeID, ConsigneeType) a
         INNER JOIN vwWMS_ConsigneeInfo b
           ON a.CompanyID = b.CompanyID
           AND a.ConsigneeID = b.ConsigneeID
           AND a.ConsigneeType = b.ConsigneeType
WHERE    b.CompanyID = @CompanyID
ORDER BY a.BillDate DESC
";
            IDbDataParameter[] arPara = new IDbDataParameter[] { 
                GetDBParamString("@CompanyID", 50, CompanyID) };
            DataSet resultDataSet=DataAccess.ExecDataSetQuery(connString, sql, arPara);
            return resultDataSet;
        }

        /// <summary>
        /// 获取运单要打印的信息
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="CompanyID"></param>
        /// <param name="StockList"></param>
        /// <param name="WaveBillNoList"></param>
        /// <param name="ConsigneeID"></param>
        /// <param name="ConsigneeType"></param>
        /// <param name="DateBegin"></param>
        /// <param name="DateEnd"></param>
        /// <returns></returns>
        public static DataSet GetWeightInfo(string connString, string CompanyID, string StockList, string WaveBillNoList, string ConsigneeID, string ConsigneeType, string DateBegin, string DateEnd)
        {
            // Table 0 has one row per weighing bill: SeqCount counts its detail rows, and the sums
            // add their Weight and BoxCount. A bill with detail weights 1.5, 2 and 0.5 gives
            // SeqCount 3 and WeightSum 4.0. Selected, BoxCount and BoxWeight are fixed at 0, 0 and
            // 0.01. The carrier comes through left joins, so consignees without one still appear
            // with null ExpressID. Table 1 totals per consignee. Table 2 lists sender stocks (type
            // 1). Table 3 is the consignee row.
            string resulstStr = @"
SELECT a.*,h.StockName, e.CompanyName, e.ShortName AS CompanyShortName, c.ConsigneeCode,
       c.ConsigneeName, c.ConsigneeShortName, c.Address ConsigneeAddress, c.LinkMan ConsigneeLinkMan,
       g.VendCustID ExpressID, g.VendCustName ExpressName, c.TelPhone ConsigneeTelPhone, d.ConsigneeCode StockCode,
       d.ConsigneeName StockName, d.Address StockAddress, d.LinkMan StockLinkMan, d.TelPhone StockTel
FROM   (SELECT   CONVERT(BIT, 0) AS Selected, a.CompanyID, a.StockID, a.WaveBillNo, a.ConsigneeID,
                 a.ConsigneeType, a.BillNo, Count(1) AS SeqCount, Sum(b.Weight) AS WeightSum, Sum(b.BoxCount) AS BoxSum, 0 AS BoxCount, 0.01 AS BoxWeight
        FROM     Wms_MaterialWeightMaster a
                 INNER JOIN Wms_MaterialWeightDetail b
                   ON a.CompanyID = b.CompanyID
                   AND a.BillNo = b.BillNo
        WHERE    a.CompanyID = @CompanyID
        AND      a.StockID in ({1})
        {2}
        AND      a.ConsigneeID = @ConsigneeID
        AND      a.ConsigneeType = @ConsigneeType
        AND      a.BillDate >= @DateBegin
        AND      a.BillDate <= @DateEnd
        GROUP BY a.CompanyID, a.StockID, a.WaveBillNo, a.ConsigneeID, a.ConsigneeType, a.BillNo) a
       INNER JOIN Bas_Company e ON a.CompanyID = e.CompanyID
       INNER JOIN vwWMS_ConsigneeInfo d
         ON d.ConsigneeType = 1
         AND a.StockID = d.ConsigneeID
         AND a.CompanyID = d.CompanyID
       INNER JOIN vwWMS_ConsigneeInfo c
         ON a.ConsigneeType = c.ConsigneeType
         AND a.ConsigneeID = c.ConsigneeID
         AND a.CompanyID = c.CompanyID
       LEFT JOIN Wms_Bas_ConsigneeOfExpress f
         ON a.CompanyID = f.CompanyID
         AND c.ConsigneeID = f.ConsigneeID
         AND c.ConsigneeType = f.ConsigneeType
       LEFT JOIN Bas_InterCompany g ON f.ExpressID = g.VendCustID
 LEFT JOIN Bas_Stock h ON a.StockID = h.StockID
Order By h.StockName,a.WaveBillNo

--汇总
SELECT e.CompanyID, e.CompanyName, e.ShortName AS CompanyShortName, a.ConsigneeID, a.ConsigneeType, Sum(b.Weight) AS WeightSum, Sum(b.BoxCount) AS BoxSum
FROM     Wms_MaterialWeightMaster a
         INNER JOIN Wms_MaterialWeightDetail b
           ON a.CompanyID = b.CompanyID
           AND a.BillNo = b.BillNo
 INNER JOIN Bas_Company e ON a.CompanyID = e.CompanyID
WHERE    a.CompanyID = @CompanyID
AND      a.StockID in ({1})
{2}
AND      a.ConsigneeID = @ConsigneeID
AND      a.ConsigneeType = @ConsigneeType
AND      a.BillDate >= @DateBegin
AND      a.BillDate <= @DateEnd
GROUP BY e.CompanyID, e.CompanyName, e.ShortName, ConsigneeID, ConsigneeType

--寄件人
Select  c.ConsigneeID StockID,  c.ConsigneeCode StockCode, c.ConsigneeName StockName, c.Address StockAddress, c.LinkMan StockLinkMan, c.TelPhone StockTel
from vwWMS_ConsigneeInfo c
where c.CompanyID = @CompanyID AND c.ConsigneeID in ({1}) and c.ConsigneeType=1

--收件人
Select c.ConsigneeCode, c.ConsigneeName, c.ConsigneeShortName, c.Address ConsigneeAddress, c.LinkMan ConsigneeLinkMan,c.TelPhone ConsigneeTelPhone
from vwWMS_ConsigneeInfo c
where c.CompanyID = @CompanyID AND c.ConsigneeID = @ConsigneeID and ConsigneeType = @ConsigneeType
";
            List<IDbDataParameter> parms = new List<IDbDataParameter>();
            // A blank wave list turns {2} into an empty string, dropping the wave filter;
            // otherwise it becomes the whole AND clause. Its IN-list is built before the stock
            // one, sharing parms.
            if (!string.IsNullOrWhiteSpace(WaveBillNoList))
                WaveBillNoList = string.Format(" AND a.WaveBillNo in ({0}) ", SqlInParams(WaveBillNoList, "WaveBillNo", parms));
            else
                WaveBillNoList = "";
            // Only {1} and {2} occur in the text, so the other Format arguments are not inserted;
            // those values reach the query only as the named parameters below.
            string sql = string.Format(resulstStr, CompanyID, SqlInParams(StockList, "StockID", parms), WaveBillNoList, ConsigneeID, ConsigneeType, DateBegin, DateEnd);
            // Nulls become empty strings first because GetDBParamString reads value.Length and
            // would throw on null.
            IDbDataParameter[] arPara = new IDbDataParameter[] {
                GetDBParamString("@CompanyID", 50, CompanyID ?? ""),
                GetDBParamString("@ConsigneeID", 50, ConsigneeID ?? ""),
                GetDBParamString("@ConsigneeType", 50, ConsigneeType ?? ""),
                GetDBParamString("@DateBegin", 50, DateBegin ?? ""),
                GetDBParamString("@DateEnd", 50, DateEnd ?? "") };
            // The named parameters are appended after those from SqlInParams, and one array
            // carries all of them to the query.
            parms.AddRange(arPara);
            return DataAccess.ExecDataSetQuery(connString, sql, parms.ToArray());
        }
        public static IDbDataParameter GetDBParamString(string paramName, int size, string value)
        {
            int num = 0;
            // A value of 40 characters with size 50 keeps 50; one of 50 or more characters gets 0.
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
            // Empty or missing first table means true, whatever the other tables hold.
            if ((ds == null || ds.Tables.Count <= 0) || isNull(ds.Tables[0]))
                return true;
            return false;
        }

    }
}
