/*
 * Runs named read and write operations against exhibition ordering tables: it reads current
 * ordering info through a stored procedure, cancelled style-colours and materials, and order bills
 * for one exhibition batch, and it writes cancel flags, order bills and notification remarks back.
 * Each query returns a multi-table DataSet whose table order and columns match what the matching
 * upload method reads from its dsParameter. Each upload opens its own connection and transaction
 * and commits only after every row has been written. On any exception it rolls back and returns
 * the exception text; otherwise it returns the summed results as a decimal string. Static helpers
 * build string-typed parameters and test DataSets and tables for emptiness.
 */
using System;
using System.Data;
using DBACCESS;

namespace AlraTia
{
    /// <summary>
    /// Keeps no fields, so every call gets what it needs from its arguments and the uploads open
    /// their own connection from connString.
    /// </summary>
    class ZenvivelOMS_DataSync : Lgc_Bill_SubBase
    {
        public ZenvivelOMS_DataSync()
        {
        }

        /// <summary>
        /// Handles the two upload options that take a DataSet; option names are exact,
        /// case-sensitive matches, and any other option returns an empty string without touching
        /// the database.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            switch (optionType)
            {
                case "UploadCancelInfo":
                    return UploadCancelInfo(connString, dsParameter);
                case "UploadOrderingBill":
                    return UploadOrderingBill(connString, dsParameter);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only UpdateCancelInfo2Upload is handled here, and only arParameter[0] is read; a null or
        /// empty array throws before any database work.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            switch (optionType)
            {
                case "UpdateCancelInfo2Upload":
                    return UpdateCancelInfo2Upload(connString, arParameter[0]);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Unlike the two overloads above, unknown options are passed to the base class instead of
        /// returning an empty string. Argument order is positional: QueryCancelInfo takes [0]
        /// company and [1] exhibition, and QueryOrderingBill also takes [2] as the batch, which is
        /// matched against ExhibitionSequence.
        /// </summary>
        public override System.Data.DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            switch (optionType)
            {
                case "GetCurrentOrderMeetingInfo":
                    return GetCurrentOrderingInfo(connString, arParameter[0]);
                case "QueryCancelInfo":
                    return QueryCancelInfo(connString, arParameter[0], arParameter[1]);
                case "QueryOrderingBill":
                    return QueryOrderingBill(connString, arParameter[0], arParameter[1], arParameter[2]);
                default:
                    return base.ExecEspecialOperate2(connString, sysLang, optionType, arParameter);
            }
        }

        /// <summary>
        /// Only the company ID is sent; the tables in the returned DataSet are whatever the stored
        /// procedure selects.
        /// </summary>
        private DataSet GetCurrentOrderingInfo(string connString, string CompanyID)
        {
            IDbDataParameter[] parameters = new IDbDataParameter[] {
                GetDBParamString("@CompanyID", 100, CompanyID),
            };
            return DataAccess.RunProc(connString, parameters, "spOMS_Bas_GetCurrentOrderingInfo");
        }

        /// <summary>
        /// Two SELECTs in one batch give Tables[0] with style-colour rows and Tables[1] with
        /// material rows, only those with IsCancel = 1. This is the same order and column set that
        /// UploadCancelInfo reads.
        /// </summary>
        private DataSet QueryCancelInfo(string connString, string CompanyID, string ExhibitionID)
        {
            string strSql = @"
SELECT CompanyID, ExhibitionID, StyleID, ColorID
FROM   SD_Web_Exhibition_StylesColor
WHERE  CompanyID = @CompanyID AND ExhibitionID = @ExhibitionID AND IsCancel = 1

SELECT CompanyID, ExhibitionID, MaterialID
FROM   SD_Web_Exhibition_Material
WHERE  CompanyID = @CompanyID AND ExhibitionID = @ExhibitionID AND IsCancel = 1
";
            IDbDataParameter[] parameters = new IDbDataParameter[] {
                GetDBParamString("@CompanyID", 100, CompanyID),
                GetDBParamString("@ExhibitionID", 100, ExhibitionID),
            };
            return DataAccess.ExecDataSetQuery(connString, strSql, parameters);
        }

        /// <summary>
        /// Returns three tables in the order UploadOrderingBill reads them: masters, details and
        /// sizes. Details join masters on CompanyID and BillNo, and sizes also join details on
        /// Sequence, so all three tables are filtered by the master's company, exhibition and
        /// ExhibitionSequence.
        /// </summary>
        private DataSet QueryOrderingBill(string connString, string CompanyID, string ExhibitionID, string BatchID)
        {
            string strSql = @"
SELECT a.*
FROM   SD_Web_OrderMaster a
WHERE  a.CompanyID = @CompanyID AND a.ExhibitionID = @ExhibitionID AND a.ExhibitionSequence = @BatchID

SELECT b.*
FROM   SD_Web_OrderDetail b INNER JOIN SD_Web_OrderMaster a ON a.CompanyID = b.CompanyID AND a.BillNo = b.BillNo
WHERE  a.CompanyID = @CompanyID AND a.ExhibitionID = @ExhibitionID AND a.ExhibitionSequence = @BatchID

SELECT c.*
FROM   SD_Web_OrderSize c
	 INNER JOIN SD_Web_OrderDetail b ON b.CompanyID = c.CompanyID AND b.BillNo = c.BillNo AND c.Sequence = b.Sequence
	 INNER JOIN SD_Web_OrderMaster a ON a.CompanyID = b.CompanyID AND a.BillNo = b.BillNo
WHERE  a.CompanyID = @CompanyID AND a.ExhibitionID = @ExhibitionID AND a.ExhibitionSequence = @BatchID
";
            // Sizes here are 50, not 100, so under GetDBParamString's rule a value of 50 or more
            // characters gets length 0 instead of 50.
            IDbDataParameter[] parameters = new IDbDataParameter[] {
                GetDBParamString("@CompanyID", 50, CompanyID),
                GetDBParamString("@ExhibitionID", 50, ExhibitionID),
                GetDBParamString("@BatchID", 50, BatchID),
            };
            return DataAccess.ExecDataSetQuery(connString, strSql, parameters);
        }

        /// <summary>
        /// Writes 'cancel_upload' into Remark of the matching notification row and returns
        /// ExecuteNonQuery's result as a decimal string.
        /// </summary>
        private string UpdateCancelInfo2Upload(string connString, string NotifyID)
        {
            int iRet = 0;
            string strSql0 = "update SD_Web_OrderingMeeting_Notify set Remark = 'cancel_upload' where NotifyID = @NotifyID";
            IDbDataParameter[] parameters0 = new IDbDataParameter[] {
                GetDBParamString("@NotifyID", 100, NotifyID),
            };
            iRet += DataAccess.ExecuteNonQuery(connString, strSql0, parameters0);
            return "" + iRet;
        }

        /// <summary>
        /// Sets IsCancel = 1 for each style-colour row in Tables[0] and each material row in
        /// Tables[1]; it never clears the flag. Company and exhibition come from each row, unlike
        /// UploadOrderingBill, which takes them from the first master row. A DataSet with fewer
        /// than two tables throws here, before the try block.
        /// </summary>
        private string UploadCancelInfo(string connString, DataSet dsParameter)
        {
            DataTable dtStyleColor = dsParameter.Tables[0]; //取得取消的Style
            DataTable dtMaterial = dsParameter.Tables[1]; //取得取消的Material
            string strSql1 = @"
UPDATE SD_Web_Exhibition_StylesColor
SET    IsCancel = 1
WHERE  CompanyID = @CompanyID AND ExhibitionID = @ExhibitionID AND StyleID = @StyleID AND ColorID = @ColorID
";
            string strSql2 = @"
UPDATE SD_Web_Exhibition_Material
SET    IsCancel = 1
WHERE  CompanyID = @CompanyID AND ExhibitionID = @ExhibitionID AND MaterialID = @MaterialID
";
            int iRet = 0;
            using (IDbConnection conn = DataAccess.GetConn(connString))
            {
                // Every update below goes through idbTran, so one failing row undoes all earlier
                // ones in this call.
                IDbTransaction idbTran = DataAccess.OpenTrans(conn);
                try
                {
                    foreach (DataRow drStyleColor in dtStyleColor.Rows)
                    {
                        string COMPANYID = "" + drStyleColor["CompanyID"];
                        string EXHIBITIONID = "" + drStyleColor["ExhibitionID"];
                        string STYLEID = "" + drStyleColor["StyleID"];
                        string COLORID = "" + drStyleColor["ColorID"];
                        IDbDataParameter[] parameters1 = new IDbDataParameter[] {
                            GetDBParamString("@CompanyID", 100, COMPANYID),
                            GetDBParamString("@ExhibitionID", 100, EXHIBITIONID),
                            GetDBParamString("@StyleID", 100, STYLEID),
                            GetDBParamString("@ColorID", 100, COLORID),
                        };
                        iRet += DataAccess.TranExecuteNonQuery(idbTran, strSql1, parameters1);
                    }
                    foreach (DataRow drMaterial in dtMaterial.Rows)
                    {
                        string COMPANYID = "" + drMaterial["CompanyID"];
                        string EXHIBITIONID = "" + drMaterial["ExhibitionID"];
                        string MATERIALID = "" + drMaterial["MaterialID"];
                        IDbDataParameter[] parameters2 = new IDbDataParameter[] {
                            GetDBParamString("@CompanyID", 100, COMPANYID),
                            GetDBParamString("@ExhibitionID", 100, EXHIBITIONID),
                            GetDBParamString("@MaterialID", 100, MATERIALID),
                        };
                        iRet += DataAccess.TranExecuteNonQuery(idbTran, strSql2, parameters2);
                    }
                    // Commit happens only after both loops; if both tables are empty it still
                    // commits and the method returns "0".
                    idbTran.Commit();
                }
                catch (Exception ex)
                {
                    // The caller receives the exception text instead of a number, so a result that
                    // does not parse as an integer means nothing was kept.
                    idbTran.Rollback();
                    return ex.Message;
                }
                finally
                {
                    // Runs on success, on failure and on the early return, so the connection is
                    // closed on every path.
                    DataAccess.Close(conn);
                }
            }
            return "" + iRet;
        }

        /// <summary>
        /// Replaces whole bills. For each master row, its stored sizes, details and master are
        /// deleted, then the master is reinserted, then all detail rows and all size rows are
        /// inserted. Everything runs in one transaction, after a check that the exhibition has not
        /// yet been confirmed.
        /// </summary>
        private string UploadOrderingBill(string connString, DataSet dsParameter)
        {
            DataTable dtMaster = dsParameter.Tables[0]; //取得Master
            DataTable dtDetail = dsParameter.Tables[1]; //取得Detail
            DataTable dtSize = dsParameter.Tables[2]; //取得Size
            // Any row with SecondSummary = 1 for this company and exhibition counts as confirmed
            // and blocks the upload.
            string sqlHasConfirm = "SELECT ExhibitionID FROM SD_Web_OrderingMeeting WHERE CompanyID = @CompanyID AND ExhibitionID = @ExhibitionID AND SecondSummary = 1";
            // Deletes child rows before the parent for one bill: sizes, then details, then the
            // master.
            string strSqlDelete = @"
DELETE FROM   SD_Web_OrderSize 
WHERE  CompanyID = @CompanyID AND BillNo = @BillNo

DELETE FROM   SD_Web_OrderDetail 
WHERE  CompanyID = @CompanyID AND BillNo = @BillNo

DELETE FROM   SD_Web_OrderMaster 
WHERE  CompanyID = @CompanyID AND BillNo = @BillNo
";
            string strSqlInsert1 = @"
INSERT INTO SD_Web_OrderMaster(CompanyID, BillNo, BillDate, VendCustID, OperationAreaID, BillTypeID, ManualBillNo,
                SettleTypeID, CurrencyOperator, Operator, SourceType, BillStatus, Remark, ModifyDTM, ExhibitionID, ExhibitionSequence)
    VALUES      (@CompanyID, @BillNo, @BillDate, @VendCustID, @OperationAreaID, @BillTypeID, @ManualBillNo, 
                @SettleTypeID, @CurrencyOperator, @Operator, @SourceType, @BillStatus, @Remark, @ModifyDTM, @ExhibitionID, @ExhibitionSequence)
";
            string strSqlInsert2 = @"
INSERT INTO SD_Web_OrderDetail(CompanyID, BillNo, Sequence, MaterialID, Price, RetailPrice, Qty, BalaPrice, Discount, Discount2, PayAmount, Remark, ShipDate, ExhibitionID, RetailAmount, StyleID, ColorID, IsCancel)
Values (@CompanyID, @BillNo, @Sequence, @MaterialID, @Price, @RetailPrice, @Qty, @BalaPrice, @Discount, @Discount2, @PayAmount, @Remark, @ShipDate, @ExhibitionID, @RetailAmount, @StyleID, @ColorID, @IsCancel) 
";
            string strSqlInsert3 = @"INSERT INTO SD_Web_OrderSize(CompanyID, BillNo, Sequence, SizeID, Qty) Values (@CompanyID, @BillNo, @Sequence, @SizeID, @Qty) ";
            int iRet = 0;
            using (IDbConnection conn = DataAccess.GetConn(connString))
            {
                IDbTransaction idbTran = DataAccess.OpenTrans(conn);
                try
                {
                    // The first master row supplies CompanyID and ExhibitionID for the whole
                    // upload, and every master, detail and size row is written with these two
                    // values instead of its own. An empty master table makes Rows[0] throw, which
                    // is caught, rolled back and returned as the exception message.
                    DataRow drFirst = dtMaster.Rows[0];
                    string COMPANYID = "" + drFirst["CompanyID"];
                    string EXHIBITIONID = "" + drFirst["ExhibitionID"];
                    IDbDataParameter[] parameters0 = new IDbDataParameter[] {
                        GetDBParamString("@CompanyID", 100, COMPANYID),
                        GetDBParamString("@ExhibitionID", 100, EXHIBITIONID),
                    };
                    DataSet dsQuery = DataAccess.TranExecDataSetQuery(idbTran, sqlHasConfirm, parameters0);
                    // isNull(DataSet) is false only when Tables[0] has rows, so one matching row
                    // returns "-101" before any delete or insert, with no commit; finally still
                    // closes the connection.
                    if (!isNull(dsQuery)) //已经确认过了，
                    {
                        return "-101"; 
                    }
                    foreach (DataRow drMaster in dtMaster.Rows)
                    {
                        string BILLNO = "" + drMaster["BillNo"];
                        IDbDataParameter[] parametersDel = new IDbDataParameter[] {
                            GetDBParamString("@CompanyID", 100, COMPANYID),
                            GetDBParamString("@BillNo", 100, BILLNO),
                        };
                        // Delete results are added to iRet too, so the returned number is not a
                        // count of inserted rows alone.
                        iRet += DataAccess.TranExecuteNonQuery(idbTran, strSqlDelete, parametersDel);
                        // Field values become strings through "" + value, and DBNull turns into
                        // "", so GetDBParamString passes an empty string rather than DBNull for
                        // these columns.
                        string BILLDATE = "" + drMaster["BillDate"];
                        string VENDCUSTID = "" + drMaster["VendCustID"];
                        string OPERATIONAREAID = "" + drMaster["OperationAreaID"];
                        string BILLTYPEID = "" + drMaster["BillTypeID"];
                        string MANUALBILLNO = "" + drMaster["ManualBillNo"];
                        string SETTLETYPEID = "" + drMaster["SettleTypeID"];
                        string CURRENCYOPERATOR = "" + drMaster["CurrencyOperator"];
                        string OPERATOR = "" + drMaster["Operator"];
                        string SOURCETYPE = "" + drMaster["SourceType"];
                        string BILLSTATUS = "" + drMaster["BillStatus"];
                        string REMARK = "" + drMaster["Remark"];
                        string MODIFYDTM = "" + drMaster["ModifyDTM"];
                        string EXHIBITIONSEQUENCE = "" + drMaster["ExhibitionSequence"];
                        IDbDataParameter[] parameters1 = new IDbDataParameter[] {
                            GetDBParamString("@CompanyID", 100, COMPANYID),
                            GetDBParamString("@BillNo", 100, BILLNO),
                            GetDBParamString("@BillDate", 100, BILLDATE),
                            GetDBParamString("@VendCustID", 100, VENDCUSTID),
                            GetDBParamString("@OperationAreaID", 100, OPERATIONAREAID),
                            GetDBParamString("@BillTypeID", 100, BILLTYPEID),
                            GetDBParamString("@ManualBillNo", 100, MANUALBILLNO),
                            GetDBParamString("@SettleTypeID", 100, SETTLETYPEID),
                            GetDBParamString("@CurrencyOperator", 100, CURRENCYOPERATOR),
                            GetDBParamString("@Operator", 100, OPERATOR),
                            GetDBParamString("@SourceType", 100, SOURCETYPE),
                            GetDBParamString("@BillStatus", 100, BILLSTATUS),
                            GetDBParamString("@Remark", 100, REMARK),
                            GetDBParamString("@ModifyDTM", 100, MODIFYDTM),
                            GetDBParamString("@ExhibitionID", 100, EXHIBITIONID),
                            GetDBParamString("@ExhibitionSequence", 100, EXHIBITIONSEQUENCE),
                        };
                        iRet += DataAccess.TranExecuteNonQuery(idbTran, strSqlInsert1, parameters1);
                    }
                    // Details are inserted only after all masters exist. A detail whose BillNo has
                    // no row in the master table gets no preceding delete, so its insert can meet
                    // rows already stored for that bill.
                    foreach (DataRow drDetail in dtDetail.Rows)
                    {
                        string BILLNO = "" + drDetail["BillNo"];
                        string STYLEID = "" + drDetail["StyleID"];
                        string MATERIALID = "" + drDetail["MaterialID"];
                        string COLORID = "" + drDetail["ColorID"];
                        string SEQUENCE = "" + drDetail["Sequence"];
                        string QTY = "" + drDetail["Qty"];
                        string PAYAMOUNT = "" + drDetail["PayAmount"];
                        string PRICE = "" + drDetail["Price"];
                        string RETAILPRICE = "" + drDetail["RetailPrice"];
                        string BALAPRICE = "" + drDetail["BalaPrice"];
                        string DISCOUNT = "" + drDetail["Discount"];
                        string DISCOUNT2 = "" + drDetail["Discount2"];
                        string REMARK = "" + drDetail["Remark"];
                        string SHIPDATE = "" + drDetail["ShipDate"];
                        string RETAILAMOUNT = "" + drDetail["RetailAmount"];
                        // IsCancel is bound with the string helper, so an empty field goes to the
                        // database as "" rather than DBNull.
                        string ISCANCEL = "" + drDetail["IsCancel"];
                        IDbDataParameter[] parameters2 = new IDbDataParameter[] {
                            GetDBParamString("@CompanyID", 100, COMPANYID),
                            GetDBParamString("@BillNo", 100, BILLNO),
                            GetDBParamString("@Sequence", 100, SEQUENCE),
                            GetDBParamString("@MaterialID", 100, MATERIALID),
                            GetDBParamNumeric("@Price", 100, PRICE),
                            GetDBParamNumeric("@RetailPrice", 100, RETAILPRICE),
                            GetDBParamNumeric("@Qty", 100, QTY),
                            GetDBParamNumeric("@BalaPrice", 100, BALAPRICE),
                            GetDBParamNumeric("@Discount", 100, DISCOUNT),
                            GetDBParamNumeric("@Discount2", 100, DISCOUNT2),
                            GetDBParamNumeric("@PayAmount", 100, PAYAMOUNT),
                            GetDBParamString("@Remark", 100, REMARK),
                            GetDBParamString("@ShipDate", 100, SHIPDATE),
                            GetDBParamString("@ExhibitionID", 100, EXHIBITIONID),
                            GetDBParamNumeric("@RetailAmount", 100, RETAILAMOUNT),
                            GetDBParamString("@StyleID", 100, STYLEID),
                            GetDBParamString("@ColorID", 100, COLORID),
                            GetDBParamString("@IsCancel", 100, ISCANCEL),
                        };
                        iRet += DataAccess.TranExecuteNonQuery(idbTran, strSqlInsert2, parameters2);
                    }
                    // Size rows link to their detail through BillNo and Sequence, the same keys
                    // QueryOrderingBill joins on.
                    foreach (DataRow drSize in dtSize.Rows)
                    {
                        string BILLNO = "" + drSize["BillNo"];
                        string SEQUENCE = "" + drSize["Sequence"];
                        string SIZEID = "" + drSize["SizeID"];
                        string QTY = "" + drSize["Qty"];
                        IDbDataParameter[] parameters3 = new IDbDataParameter[] {
                            GetDBParamString("@CompanyID", 100, COMPANYID),
                            GetDBParamString("@BillNo", 100, BILLNO),
                            GetDBParamString("@Sequence", 100, SEQUENCE),
                            GetDBParamString("@SizeID", 100, SIZEID),
                            GetDBParamNumeric("@Qty", 100, QTY),
                        };
                        iRet += DataAccess.TranExecuteNonQuery(idbTran, strSqlInsert3, parameters3);
                    }
                    // Reached only after all three loops succeed; until here, none of the deletes
                    // or inserts are kept.
                    idbTran.Commit();
                }
                catch (Exception ex)
                {
                    idbTran.Rollback();
                    return ex.Message;
                }
                finally
                {
                    DataAccess.Close(conn);
                }
            }
            return "" + iRet;
        }

        #region Function

        /// <summary>
        /// Null becomes DBNull with length 0. Otherwise the length is size only when the value is
        /// shorter than it, and 0 otherwise. Example with size 100: "ABC" gets 100, and a
        /// 100-character value gets 0. An empty string is not null, so it is passed as "".
        /// </summary>
        public static IDbDataParameter GetDBParamString(string paramName, int size, string value)
        {
            if (value == null)
            {
                return DataAccess.CreateInParam<object>(paramName, DbType.String, 0, DBNull.Value);
            }
            else
            {
                int setLength = 0;
                if (size > 0 && value.Length < size)
                {
                    setLength = size;
                }
                return DataAccess.CreateInParam(paramName, DbType.String, setLength, value);
            }
        }

        /// <summary>
        /// Null, empty or whitespace-only input becomes DBNull. Other values use the same length
        /// rule as GetDBParamString and are still bound as DbType.String, so turning text like
        /// "12.5" into a number is left to the database.
        /// </summary>
        public static IDbDataParameter GetDBParamNumeric(string paramName, int size, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return DataAccess.CreateInParam<object>(paramName, DbType.String, 0, DBNull.Value);
            }
            else
            {
                int setLength = 0;
                if (size > 0 && value.Length < size)
                {
                    setLength = size;
                }
                return DataAccess.CreateInParam(paramName, DbType.String, setLength, value);
            }
        }

        /// <summary>
        /// True for null, empty, or whitespace-only text such as "  ".
        /// </summary>
        public static bool isNull(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the table is null or has zero rows.
        /// </summary>
        public static bool isNull(DataTable dt)
        {
            if (null == dt || !(dt.Rows.Count > 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only Tables[0] is inspected: a DataSet whose first table is empty counts as null even if
        /// later tables have rows.
        /// </summary>
        public static bool isNull(DataSet ds)
        {
            if (null == ds || null == ds.Tables || !(ds.Tables.Count > 0) || isNull(ds.Tables[0]))
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
