/*
 * Saves a load-and-transfer bill and submits scanned load details to the database. SaveBill2 runs
 * the framework-built save statements and then spWMS_UpdateStoreInfo in one transaction. It
 * commits only when the procedure returns no error rows and its @RetVal is not "-1", returning
 * null on success and an error DataSet otherwise. ExecEspecialOperate sends the option
 * "spWMS_LoadCarTranSubmit" to a static method. That method copies the scanned box rows into a
 * session temp table and calls the stored procedure of the same name on the same transaction,
 * returning its @RetVal as a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using LgcPUB;
using DBACCESS;

namespace AlraTia
{
    /// <summary>
    /// 查货扫描汇总
    /// </summary>
    public class AlraTia_LoadCarTran : Lgc_Bill_SubBase
    {
        #region 父类重写
        public AlraTia_LoadCarTran()
        {
        }
        /// <summary>
        /// 保存单据
        /// </summary>
        public override DataSet SaveBill2(String connString, String sysLang, DataSet fieldDataSet, DataSet changeDataSet)
        {
            //以下的数据请开发人员取值与拼写：
            string CompanyID = changeDataSet.Tables[0].Rows[0]["CompanyID"].ToString();
            // Header values come from the first row of the first change table, so an empty change
            // set or a missing column throws here, before any connection is opened.
            string LogID = changeDataSet.Tables[0].Rows[0]["LogID"].ToString();
            string BillTypeID = changeDataSet.Tables[0].Rows[0]["BillTypeID"].ToString();

            //错误判断
            bool ErrCek = false;
            // dt_Err is attached to ds_Err below so the catch block can get this original DataSet
            // back through dt_Err.DataSet, even after ds_Err has been replaced by the procedure's
            // result.
            DataTable dt_Err = new DataTable();
            DataSet ds_Err = new DataSet();
           
            //第一种方式:用事务的方式来保存，可通用于各种逻辑库(如LgcPrice等)中

            bool FirstSave = true;
            IList<string> sqlsStr = new List<string>();
            IList<string> batSql = new List<string>();

            ds_Err.Tables.Add(dt_Err);
            // These statements run first, inside the same transaction as the stock procedure, so
            // the procedure works on the bill as just written and a rollback undoes both.
            IList<string> sqlsInfo = LgcBase.objMakeSql.CreateSaveSql(fieldDataSet, changeDataSet);

            // The operator argument is passed empty here, while the material-out bill passes the
            // row's Operator.
            IDbDataParameter[] ParStockInfo = AlraTiaPublic.CreateSPWMSUpdateStoreParam(CompanyID, LogID, BillTypeID, "", 0, "", sysLang);

            // 获得数据库连接
            IDbConnection conn = DataAccess.GetConn(connString);
            // 打开事务
            IDbTransaction trans = DataAccess.OpenTrans(conn);
            // Names the output parameter whose value TranRunProc hands back in OutValue, so
            // OutValue[0] below holds @RetVal.
            String[] RetParaNames = new String[] { "@RetVal" } ;

            string[] OutValue = null;
            try
            {
                // 执行SQL语句
                DataAccess.TranExecuteNonQuery(trans, sqlsInfo);

                // 确认更新即时库存信息
                ds_Err = DataAccess.TranRunProc("spWMS_UpdateStoreInfo", ParStockInfo, trans, RetParaNames, out OutValue);
                // Any row in the procedure's first result table counts as an error report: the
                // transaction is rolled back and that result set goes back to the caller
                // unchanged.
                if ((ds_Err.Tables.Count > 0) && (ds_Err.Tables[0].Rows.Count > 0))
                {
                    ErrCek = true;
                    trans.Rollback();
                    return ds_Err;
                }
                else
                {
                    // With no error rows, an @RetVal of "-1" still marks failure, and the result
                    // set is rebuilt as one table holding the localized ckSaveError message.
                    if (OutValue[0].ToString() == "-1")
                    {
                        DataTable dtCheck = new DataTable();
                        dtCheck.TableName = "dtCheck";
                        ds_Err.Tables.Clear(); //不然会出现“在一个数据集内已可以有一个 DataTable 为‘dt_Err’。那是因为有TABLE和这个dt_Err名重复
                        if (ds_Err.Tables.Count == 0)
                        {
                            ds_Err.Tables.Add(dtCheck);
                        }

                        ds_Err.Clear();
                        dtCheck.Columns.Clear();
                        dtCheck.Columns.Add();
                        dtCheck.Rows.Add(new string[] { LgcGetRes.GetInfo("ckSaveError") });
                        ErrCek = true;
                        trans.Rollback();
                        return ds_Err;
                    }
                    else
                    {
                        // This commit is the only way through the try without returning, so
                        // reaching the final return null means both the save and the stock update
                        // are stored.
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex) //捕获错误
            {
                // Switches back to the original DataSet and clears it, so the caller gets one
                // untyped column with a single message row.
                ds_Err = dt_Err.DataSet;
                ds_Err.Clear();
                dt_Err.Columns.Clear();
                dt_Err.Columns.Add();
                // ErrCek is set only just before the two rollbacks in the try, so it is true here
                // only when an exception came after an error branch was chosen; the generic
                // ckSaveBill2ResultDataSet message then replaces ex.Message.
                if (ErrCek == true)
                {
                    dt_Err.Rows.Add(new string[] { LgcGetRes.GetInfo("ckSaveBill2ResultDataSet") });
                    trans.Rollback();

                    return ds_Err;
                }

                // For every other exception, its message becomes the only error row.
                trans.Rollback();
                dt_Err.Rows.Add(new string[] { ex.Message });
                return ds_Err;
            }
            finally
            {
                // 关闭库连接
                DataAccess.Close(conn);
            }


            //已成功写入

            return null; //代表成功
        }
        #endregion

        #region 扫描部分重载父类方法
        //保存
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType,DataSet dsParameter)
        {
            // Returned for any option the switch does not match. The match is on the trimmed text
            // and is case-sensitive, so " spWMS_LoadCarTranSubmit " matches while
            // "spwms_loadcartransubmit" falls to default.
            string RetVal = "OptionType is null!";
            switch (optionType.Trim())
            {
                case "spWMS_LoadCarTranSubmit":
                    RetVal = spWMS_LoadCarTranSubmit(connString,dsParameter);
                    break;
                default:
                    break;
            }
            return RetVal;
        }
        #endregion

        #region 保存查货汇总单,并出库
        /// <summary>
        /// Table 0 row 0 must hold CompanyID, StockID, PersonnelID and Operator in column positions
        /// 0 to 3. Table 1 holds one row per scanned box, with the named columns read below. The
        /// method returns "1" after commit, any other procedure value after rollback, or the
        /// exception message.
        /// </summary>
        public static String spWMS_LoadCarTranSubmit(string connString, DataSet dsParameter)
        {
            // At least two tables are required, but Rows[0] below is read outside the try, so an
            // empty first table throws to the caller instead of returning a message.
            if (dsParameter == null || dsParameter.Tables == null || dsParameter.Tables.Count <= 1)
            {
                return "参数为空";
            }
            DataTable dtP = dsParameter.Tables[0];
            DataRow drP = dtP.Rows[0];

            // string.Format("{0}", ...) renders DBNull and null as an empty string instead of
            // throwing.
            string CompanyID = string.Format("{0}", drP[0]);
            string StockID = string.Format("{0}", drP[1]);
            string PersonnelID = string.Format("{0}", drP[2]);
            string Operator = string.Format("{0}", drP[3]);

            DataTable dtDetail = dsParameter.Tables[1];

            // The temp table belongs to this connection's session. The procedure called at the end
            // runs on the same connection and transaction, so it can read the rows inserted here.
            string sqlCreateTMP = @"CREATE TABLE #tmp_TCTdetail(
  LogID VARCHAR(20), BatchNo VARCHAR(20), Seq INT,
  BoxID VARCHAR(20), BoxCode VARCHAR(20), WaveBillNo VARCHAR(40),
  SourceBillNo VARCHAR(40), SourceBillTypeID VARCHAR(20), Qty NUMERIC(24, 6),
  Driver VARCHAR(250), CarCode VARCHAR(250), TransPers VARCHAR(250)); ";

            // LogID and BatchNo are inserted as empty strings and Seq as NULL; only the box-level
            // columns come from the detail rows.
            string sqlInsert = @"INSERT INTO #tmp_TCTdetail ( LogID , BatchNo , Seq , BoxID , BoxCode , WaveBillNo , SourceBillNo , SourceBillTypeID , Qty , Driver , CarCode , TransPers )
VALUES      ('', '', NULL, @BoxID, @BoxCode, @WaveBillNo, @SourceBillNo, @SourceBillTypeID, @Qty, @Driver, @CarCode, @TransPers); ";

            string RetVal = "-1";
            // 获得数据库连接
            IDbConnection conn = DataAccess.GetConn(connString);
            // 打开事务
            IDbTransaction trans = DataAccess.OpenTrans(conn);

            try
            {
                DataAccess.TranExecuteNonQuery(trans, sqlCreateTMP);
                // One insert per detail row. With no detail rows the temp table stays empty and
                // the procedure still runs.
                foreach (DataRow drDetail in dtDetail.Rows)
                {

                    // Every value, Qty included, is sent as a string of size 100. Qty is converted
                    // to NUMERIC(24, 6) by the insert, so a non-numeric Qty fails there and the
                    // catch rolls everything back.
                    IDbDataParameter[] DetailCreateParams = new IDbDataParameter[] 
                        { 
                            DataAccess.CreateInParam<String>("@BoxID", DbType.String,100, string.Format("{0}", drDetail["BoxID"])),
                            DataAccess.CreateInParam<String>("@BoxCode", DbType.String,100,string.Format("{0}", drDetail["BoxCode"])),
                            DataAccess.CreateInParam<String>("@WaveBillNo", DbType.String,100,string.Format("{0}", drDetail["WaveBillNo"])),
                            DataAccess.CreateInParam<String>("@SourceBillNo", DbType.String,100,string.Format("{0}", drDetail["SourceBillNo"])),
                            DataAccess.CreateInParam<String>("@SourceBillTypeID", DbType.String,100,string.Format("{0}", drDetail["SourceBillTypeID"])),
                            DataAccess.CreateInParam<String>("@Qty", DbType.String,100,string.Format("{0}", drDetail["Qty"])),
                            DataAccess.CreateInParam<String>("@Driver", DbType.String,100,string.Format("{0}",drDetail["Driver"])),
                            DataAccess.CreateInParam<String>("@CarCode", DbType.String,100,string.Format("{0}", drDetail["CarCode"])),
                            DataAccess.CreateInParam<String>("@TransPers", DbType.String,100,string.Format("{0}", drDetail["TransPers"]))
                        };
                    DataAccess.TranExecuteNonQuery(trans, sqlInsert, DetailCreateParams);
                }

                //4.添加参数 -- 参考使用
                IDbDataParameter[] CreateParams = new IDbDataParameter[] 
                { 
                    DataAccess.CreateInParam<String>("@CompanyID", DbType.String,100,CompanyID),
                    DataAccess.CreateInParam<String>("@StockID", DbType.String,100,StockID),
                    DataAccess.CreateInParam<String>("@PersonnelID", DbType.String,100,PersonnelID),
                    DataAccess.CreateInParam<String>("@Operator", DbType.String,100,Operator),
                    DataAccess.CreateOutParam<Int32>("@RetVal", DbType.Int32,10)
                };
                // This overload returns @RetVal's value as a string. Only "1" commits; for example
                // a returned 0 gives "0" to the caller with nothing kept, neither the temp rows
                // nor the procedure's changes.
                RetVal = DataAccess.TranRunProc("spWMS_LoadCarTranSubmit",trans, CreateParams, "@RetVal");
                if ("1" == RetVal)
                {
                    trans.Commit();
                }
                else
                {
                    trans.Rollback();
                }
            }
            catch (Exception ex) //捕获错误:
            {
                trans.Rollback();
                return ex.Message;
            }
            finally
            {
                conn.Close();
            }
            return RetVal;
        }
        #endregion
    }

}
