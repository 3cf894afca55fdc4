/*
 * Shared static helpers for the warehouse logic: builders of stored-procedure parameter arrays,
 * queries that splice values from a string array into SQL text, an error logger writing to
 * Wms_Log, small conversion helpers and a JSON POST client. The query methods pass their
 * positional arguments through QuoteArgs, which doubles single quotes in chosen slots before
 * string.Format places them inside quoted SQL literals, and QuoteList does the same for a
 * comma-separated list. Each method takes a connection string rather than a shared connection;
 * SyncBillWmsStatus alone opens its own transaction, commits or rolls it back, and closes the
 * connection.
 */
using System;
using System.Data;
using System.Text;
using DBACCESS;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using System.Net.Sockets;
using LgcPUB;

namespace AlraTia
{
    public class AlraTiaPublic : LgcBase
    {
        public static IDbDataParameter[] CreateSPWMSUpdateStoreParam(string companyID, string billNo, string billTypeID, string userID, int opState, string extendValue, string sysLang)
        {
            IDbDataParameter[] results = new IDbDataParameter[9];
            results[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 20, companyID);
            results[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 40, billNo);
            results[2] = DataAccess.CreateInParam<string>("@BillTypeID", DbType.String, 20, billTypeID);
            results[3] = DataAccess.CreateInParam<string>("@UserID", DbType.String, 20, userID);
            results[4] = DataAccess.CreateInParam<int>("@OpState", DbType.Int32, 1, opState);
            results[5] = DataAccess.CreateInParam<string>("@ExtendValue", DbType.String, 10, extendValue);
            results[6] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
            results[7] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
            results[8] = DataAccess.CreateInOutParam<int>("@ExtendReturn", DbType.Int32, 1, -1);
            return results;
        }
        /// <summary>
        /// Three inputs only, with no return slots, for the store-check procedure call.
        /// </summary>
        public static IDbDataParameter[] CreateSPWMSUpdateStoreCheckParam(string companyID, string billNo, string sysLang)
        {
            IDbDataParameter[] results = new IDbDataParameter[3];
            results[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 20, companyID);
            results[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 40, billNo);
            results[2] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
            return results;
        }
        public static IDbDataParameter[] CreateSPWMSCheckBillParam(string companyID, string billNo, string billTypeID, string userID, int opState, string extendValue, string sysLang)
        {
            IDbDataParameter[] results = new IDbDataParameter[9];
            results[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 20, companyID);
            results[1] = DataAccess.CreateInParam<string>("@BillNo", DbType.String, 40, billNo);
            results[2] = DataAccess.CreateInParam<string>("@BillTypeID", DbType.String, 20, billTypeID);
            results[3] = DataAccess.CreateInParam<string>("@UserID", DbType.String, 20, userID);
            results[4] = DataAccess.CreateInParam<int>("@OpState", DbType.Int32, 1, opState);
            results[5] = DataAccess.CreateInParam<string>("@ExtendValue", DbType.String, 10, extendValue);
            results[6] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 10, sysLang);
            results[7] = DataAccess.CreateInOutParam<int>("@RetVal", DbType.Int32, 1, -1);
            results[8] = DataAccess.CreateInOutParam<int>("@ExtendReturn", DbType.Int32, 1, -1);
            return results;
        }

        /// <summary>
        /// Runs spWms_Inv_SyncBillWmsStatus inside a transaction and returns "0" on success or the
        /// exception message on failure; the connection is closed either way. arParameter needs at
        /// least three entries, in this order: company, form language and the bill list script.
        /// </summary>
        public static string SyncBillWmsStatus(string connString, string sysLang, string[] arParameter)
        {
            string sDBAccessMsg = "0";
            DataSet ds = new DataSet();
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction trans = DataAccess.OpenTrans(conn);
            try
            {
                IDbDataParameter[] paramterlist = new IDbDataParameter[3];
                paramterlist[0] = DataAccess.CreateInParam<string>("@CompanyID", DbType.String, 0, arParameter[0]); ;
                paramterlist[1] = DataAccess.CreateInParam<string>("@FormLang", DbType.String, 0, arParameter[1]);
                paramterlist[2] = DataAccess.CreateInParam<string>("@BillListScript", DbType.String, 0, arParameter[2]);
                DataAccess.TranRunProc("spWms_Inv_SyncBillWmsStatus", trans, paramterlist);
                trans.Commit();
            }
            catch (Exception ex)
            {
                // Rolling back undoes whatever the procedure wrote before failing; the message
                // then becomes the return value instead of "0".
                trans.Rollback();
                sDBAccessMsg = ex.Message;
            }
            finally
            {
                DataAccess.Close(conn);
            }
            return sDBAccessMsg;
        }

        /// <summary>
        /// Returns a one-table, one-value DataSet naming storers of company {0} and stock {1} with
        /// StorerKind '2' whose storer type lacks a Wms_Bas_StorerTypeSub row for a model in list
        /// {2}. Each hit appears as StorerCode--StorerTypeName--ModelName; and an empty string
        /// means none was found.
        /// </summary>
        public static DataSet CheckStorerTypeKind(string connString, string sysLang, string[] arParameter)
        {
            DataSet ds = null;
            string SQLStr = string.Empty;
            // With ExtentCode '0' a storer is checked against its own ModelID, and one with no
            // ModelID also passes this branch; with ExtentCode '1' it is crossed with every model
            // in SD_Mat_Model, so each unmapped model yields its own entry.
            SQLStr = @" Declare @Message Nvarchar(Max) Set @Message = ''
;With [Result](CompanyID, StorerCode, StorerTypeID, StorerTypeName, ModelID, ModelName)
As (
	Select A.CompanyID, A.StorerCode, A.StorerTypeID, B.StorerTypeName, A.ModelID, Isnull(D.ModelName, '') As ModelName
	From Wms_Bas_Storer As A
	Inner Join Wms_Bas_StorerType As B On A.CompanyID = B.CompanyID And A.StorerTypeID = B.StorerTypeID
	Left Join SD_Mat_Model As D On A.ModelID = D.ModelID
	Where A.CompanyID = '{0}' And A.StockID = '{1}' And A.StorerKind = '2' And A.ExtentCode = '0'
	And (Not Exists(Select Top 1 1 From Wms_Bas_StorerTypeSub As C Where C.CompanyID = A.CompanyID And C.StorerTypeID = A.StorerTypeID And C.ModelID = A.ModelID)
	Or Isnull(A.ModelID, '') = '')
	Union All
	Select A.CompanyID, A.StorerCode, A.StorerTypeID, B.StorerTypeName, D.ModelID, Isnull(D.ModelName, '') As ModelName
	From Wms_Bas_Storer As A
	Inner Join Wms_Bas_StorerType As B On A.CompanyID = B.CompanyID And A.StorerTypeID = B.StorerTypeID
	Cross Join SD_Mat_Model As D 
	Where A.CompanyID = '{0}' And A.StockID = '{1}' And A.StorerKind = '2' And A.ExtentCode = '1'
	And Not Exists(Select Top 1 1 From Wms_Bas_StorerTypeSub As C Where C.CompanyID = B.CompanyID And C.StorerTypeID = B.StorerTypeID And C.ModelID = D.ModelID)
) 
Select @Message = @Message + A.StorerCode + '--' + A.StorerTypeName + '--' + A.ModelName + ';' 
From [Result] As A Where ModelID In ({2})
Select @Message ";
            // Company and stock are quote-doubled as single literals; slot 2 is then replaced with
            // separately quoted items, e.g. "M1, 'M2'" becomes 'M1','M2', ready for the In (...)
            // clause.
            object[] args = QuoteArgs(arParameter, 0, 1);
            if (args != null && args.Length > 2 && arParameter[2] != null)
            {
                args[2] = QuoteList(arParameter[2]);
            }
            ds = DataAccess.ExecDataSetQuery(connString, string.Format(SQLStr, args));
            return ds;
        }
        /// <summary>
        /// The batch runs spWms_Inv_GetStorerInfo and then a Select of the model, storer type and
        /// MaxCount pairs for the stock's storers, so the DataSet holds the procedure's result
        /// tables followed by that one. All four arguments are quote-doubled; {2} and {3} go in as
        /// single strings, not split lists.
        /// </summary>
        public static DataSet GetStorerInfo(string connString, string sysLang, string[] arParameter)
        {
            DataSet ds = null;
            string SQLStr = string.Empty;
            SQLStr = @" Declare @CompanyID Varchar(20), @StockID Varchar(20), @ModelIDS nvarchar(Max), @SubAreaIDS nvarchar(Max) 
Select @CompanyID = '{0}', @StockID = '{1}', @ModelIDS = '{2}', @SubAreaIDS = '{3}'  
Exec spWms_Inv_GetStorerInfo @CompanyID, @StockID, @ModelIDS, @SubAreaIDS
Select B.ModelID, A.StorerTypeID, B.MaxCount From Wms_Bas_Storer As A
Inner Join Wms_Bas_StorerTypeSub As B On A.CompanyID = B.CompanyID And A.StorerTypeID = B.StorerTypeID
Where A.CompanyID = @CompanyID And A.StockID = @StockID 
Group By B.ModelID, A.StorerTypeID, B.MaxCount ";
            ds = DataAccess.ExecDataSetQuery(connString, string.Format(SQLStr, QuoteArgs(arParameter, 0, 1, 2, 3)));
            return ds;
        }
        /// <summary>
        /// Passes five quote-doubled values to spWms_Inv_GetStockPersonTaskInfo; the task type
        /// arrives as a quoted literal and SQL Server converts it when assigning the Int variable,
        /// so a non-numeric value fails at execution.
        /// </summary>
        public static DataSet GetPersonTaskInfo(string connString, string sysLang, string[] arParameter)
        {
            DataSet ds = null;
            string SQLStr = string.Empty;
            SQLStr = @"Declare @CompanyID Varchar(20), @StockIDS nvarchar(Max), @StartDate Varchar(10), @EndDate  Varchar(10), @TaskType Int
Select @CompanyID = '{0}', @StockIDS = '{1}', @StartDate = '{2}', @EndDate = '{3}', @TaskType = '{4}'
Exec spWms_Inv_GetStockPersonTaskInfo @CompanyID, @StockIDS, @StartDate, @EndDate, @TaskType";
            ds = DataAccess.ExecDataSetQuery(connString, string.Format(SQLStr, QuoteArgs(arParameter, 0, 1, 2, 3, 4)));
            return ds;
        }

        /// <summary>
        /// Splits on commas, trims each item and strips one enclosing pair of single quotes,
        /// un-doubling quotes inside it, then re-escapes and re-wraps every item, so quoted and
        /// bare items come out alike. An empty input yields ''.
        /// </summary>
        private static string QuoteList(string list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string item in list.Split(','))
            {
                string value = item.Trim();
                if (value.Length >= 2 && value.StartsWith("'") && value.EndsWith("'"))
                {
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                }
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.Append("'").Append(value.Replace("'", "''")).Append("'");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Copies arParameter into an object array for string.Format and doubles single quotes only
        /// in the listed slots, e.g. O'Brien becomes O''Brien. Indexes past the end and null
        /// entries are skipped and keep their copied value; a null array returns null.
        /// </summary>
        private static object[] QuoteArgs(string[] arParameter, params int[] quotedIndexes)
        {
            if (arParameter == null)
            {
                return null;
            }
            object[] args = new object[arParameter.Length];
            Array.Copy(arParameter, args, arParameter.Length);
            foreach (int index in quotedIndexes)
            {
                if (index < arParameter.Length && arParameter[index] != null)
                {
                    args[index] = arParameter[index].Replace("'", "''");
                }
            }
            return args;
        }

        /// <summary>
        /// Logs ex.ToString(), which includes the exception type and stack trace, not just the
        /// message.
        /// </summary>
        public static void SaveErrorLog(string connString, string CompanyID, string StockID, string LogFlag, string ErrorCode, Exception ex)
        {
            SaveErrorLog(connString, CompanyID, StockID, LogFlag, ErrorCode, ex.ToString());
        }
        /// <summary>
        /// Writes one Wms_Log row stamped with the server's getdate(). Nulls become empty strings,
        /// then ErrorCode is cut to 198 characters once it reaches 200 and ErrorMsg to 998 once it
        /// reaches 999; a 199-character code is kept whole.
        /// </summary>
        public static void SaveErrorLog(string connString, string CompanyID, string StockID, string LogFlag, string ErrorCode, string ErrorMsg)
        {
            string SQLStr = @" INSERT INTO Wms_Log(CompanyID, StockID, LogFlag, ErrorCode, ErrorMsg, ModifyDTM) VALUES ('{0}', '{1}', '{2}', '{3}', '{4}', getdate()) ";
            if (ErrorCode == null)
            {
                ErrorCode = "";
            }
            if (ErrorCode.Length >= 200)
            {
                ErrorCode = ErrorCode.Substring(0, 198);
            }
            if (ErrorMsg == null)
            {
                ErrorMsg = "";
            }
            if (ErrorMsg.Length >= 999)
            {
                ErrorMsg = ErrorMsg.Substring(0, 998);
            }
            // Company and stock are only quote-doubled and stay null when null, which
            // string.Format renders as nothing inside the quotes; the other three values go
            // through AlraTia_Base.SF.
            string companyValue = CompanyID == null ? null : CompanyID.Replace("'", "''");
            string stockValue = StockID == null ? null : StockID.Replace("'", "''");
            DataAccess.ExecuteNonQuery(connString, string.Format(SQLStr, companyValue, stockValue, AlraTia_Base.SF(LogFlag), AlraTia_Base.SF(ErrorCode), AlraTia_Base.SF(ErrorMsg)));
        }
        /// <summary>
        /// Wraps a message as one table with a single ErrorMsg column and one row, so a message can
        /// be returned wherever a DataSet is expected.
        /// </summary>
        public static DataSet ReturnDataSetOneMsg(string msg)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            dt.Columns.Add("ErrorMsg");
            DataRow dr = dt.NewRow();
            dr["ErrorMsg"] = msg;
            dt.Rows.Add(dr);
            ds.Tables.Add(dt);
            return ds;
        }

        /// <summary>
        /// Seventeen digits of local time down to the millisecond; calls within the same
        /// millisecond return the same string.
        /// </summary>
        public static string timeFormat4Unique()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmssfff");
        }
        /// <summary>
        /// Parses the trimmed text as a double with the current culture and floors it, so "3.7"
        /// gives "3" and "-2.5" gives "-3". Null input, empty or non-numeric text all land in the
        /// catch and give "0".
        /// </summary>
        public static string ToIntStr(object var)
        {
            try
            {
                string s = (var.ToString()).Trim();
                double d = Math.Floor(double.Parse(s));
                return d.ToString();
            }
            catch
            {
                return "0";
            }
        }
        /// <summary>
        /// Converts ToIntStr's result; a floored value outside the Int32 range, such as 1e20, which
        /// formats as "1E+20", fails Convert.ToInt32 and yields 0.
        /// </summary>
        public static int ToInt(object var)
        {
            try
            {
                return Convert.ToInt32(ToIntStr(var));
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// POSTs the UTF-8 bytes of JsonData and returns the status code as text plus the body.
        /// Timeout (30 s) covers getting the request stream and the response, and ReadWriteTimeout
        /// (10 s) covers each stream read or write.
        /// </summary>
        public static PostResult PostJson(string URL, string JsonData)
        {
            PostResult result = new PostResult();
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(URL);
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json;charset=utf-8";
                httpWebRequest.Timeout = 30000;
                httpWebRequest.ReadWriteTimeout = 10000;
                byte[] buf = System.Text.Encoding.UTF8.GetBytes(JsonData);
                Stream sendStream = httpWebRequest.GetRequestStream();
                sendStream.Write(buf, 0, buf.Length);
                sendStream.Close();
                HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();

                result.httpCode = Convert.ToInt32(response.StatusCode).ToString();
                result.message = InStream2String(response.GetResponseStream());
            }
            catch (WebException ex)
            {
                // Error statuses such as 404 or 500 arrive here with a Response, so their code and
                // body are still returned, the body behind a fixed prefix. Failures with no
                // response, such as a DNS error or a timeout, leave httpCode empty and carry only
                // the exception text. Exceptions other than WebException are not caught.
                if (ex.Response != null)
                {
                    Stream errorResponse = ex.Response.GetResponseStream();
                    string errorMsg = InStream2String(errorResponse);
                    result.httpCode = Convert.ToInt32(((HttpWebResponse)ex.Response).StatusCode).ToString();
                    result.message = "错误信息:" + errorMsg;
                }
                else
                {
                    result.httpCode = "";
                    result.message = ex.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the stream to its end and closes both the reader and the stream, so the caller
        /// cannot use the stream afterwards; decoding uses StreamReader's default of UTF-8.
        /// </summary>
        public static string InStream2String(Stream stream)
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(stream);
                return sr.ReadToEnd();
            }
            finally
            {
                if (sr != null) sr.Close();
                if (stream != null) stream.Close();
            }
        }

        /// <summary>
        /// Both fields start empty rather than null; httpCode stays empty when no HTTP response was
        /// received.
        /// </summary>
        public class PostResult
        {
            public string httpCode = "";
            public string message = "";
        }
    }
}
