/*
 * Handles box-based outbound transfer of materials. SaveBill2 follows the same
 * save-then-stock-update steps as the load-car bill but passes the row's Operator to the stock
 * procedure. The two ExecEspecialOperate2 overloads send the option "WMS_BoxTran", matched
 * case-insensitively, either to a box lookup procedure or to the save path. The save path runs
 * OutBoxConfrim_Confirm_First, which writes an OB-numbered box-out master and detail and takes
 * stock off storage locations per box in one transaction. On success it starts an
 * OutBoxConfrimInThread for the new bill number and returns at once, so splitting and confirmation
 * finish after the caller has its answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Threading;

using LgcPUB;
using DBACCESS;

namespace AlraTia
{
    /// <summary>
    /// 货号分播汇总
    /// </summary>
    public class AlraTia_MaterialOutTran : Lgc_Bill_SubBase
    {
        #region 父类重写
        public AlraTia_MaterialOutTran()
        {
        }

        /// <summary>
        /// 保存单据
        /// </summary>
        public override DataSet SaveBill2(String connString, String sysLang, DataSet fieldDataSet, DataSet changeDataSet)
        {
            //以下的数据请开发人员取值与拼写：
            string CompanyID = changeDataSet.Tables[0].Rows[0]["CompanyID"].ToString();
            // All four header values come from row 0 of the first change table; a missing column,
            // Operator included, throws before the connection opens.
            string LogID = changeDataSet.Tables[0].Rows[0]["LogID"].ToString();
            string BillTypeID = changeDataSet.Tables[0].Rows[0]["BillTypeID"].ToString();
            string Operator = changeDataSet.Tables[0].Rows[0]["Operator"].ToString();

            //错误判断
            bool ErrCek = false;
            // Kept attached to ds_Err so the catch block can reach the original DataSet through
            // dt_Err.DataSet after ds_Err is reassigned.
            DataTable dt_Err = new DataTable();
            DataSet ds_Err = new DataSet();
           
            //第一种方式:用事务的方式来保存，可通用于各种逻辑库(如LgcPrice等)中

            bool FirstSave = true;
            IList<string> sqlsStr = new List<string>();
            IList<string> batSql = new List<string>();

            ds_Err.Tables.Add(dt_Err);
            // The save statements run first in the shared transaction, so the stock procedure sees
            // this bill as written and a rollback undoes both.
            IList<string> sqlsInfo = LgcBase.objMakeSql.CreateSaveSql(fieldDataSet, changeDataSet);

            // Unlike the load-car save, the bill's Operator is passed through to the stock
            // procedure.
            IDbDataParameter[] ParStockInfo = AlraTiaPublic.CreateSPWMSUpdateStoreParam(CompanyID, LogID, BillTypeID, Operator, 0, "", sysLang);

            // 获得数据库连接
            IDbConnection conn = DataAccess.GetConn(connString);
            // 打开事务
            IDbTransaction trans = DataAccess.OpenTrans(conn);
            String[] RetParaNames = new String[] { "@RetVal" } ;

            string[] OutValue = null;
            try
            {
                // 执行SQL语句
                DataAccess.TranExecuteNonQuery(trans, sqlsInfo);

                // 确认更新即时库存信息
                ds_Err = DataAccess.TranRunProc("spWMS_UpdateStoreInfo", ParStockInfo, trans, RetParaNames, out OutValue);
                // Error rows from the procedure are returned as they came, after rollback.
                if ((ds_Err.Tables.Count > 0) && (ds_Err.Tables[0].Rows.Count > 0))
                {
                    ErrCek = true;
                    trans.Rollback();
                    return ds_Err;
                }
                else
                {
                    // No error rows but @RetVal "-1" is still a failure, reported as the localized
                    // ckSaveError text in a table named dtCheck.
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
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex) //捕获错误
            {
                ds_Err = dt_Err.DataSet;
                ds_Err.Clear();
                dt_Err.Columns.Clear();
                dt_Err.Columns.Add();
                // True only if an exception followed one of the error branches above; the fixed
                // ckSaveBill2ResultDataSet text is then reported instead of the exception message.
                if (ErrCek == true)
                {
                    dt_Err.Rows.Add(new string[] { LgcGetRes.GetInfo("ckSaveBill2ResultDataSet") });
                    trans.Rollback();

                    return ds_Err;
                }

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
        /// <summary>
        /// Read overload. An unmatched option returns an empty DataSet with no tables, not null.
        /// The match upper-cases both sides, so "wms_boxtran" also matches.
        /// </summary>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = new DataSet();
            StringBuilder sb_Err = new StringBuilder();

            //获取箱信息
            if (optionType.ToUpper() == "WMS_BoxTran".ToUpper())
            {
                // Returns the result of spWMS_GetBoxDetial4BoxOutTran as produced, so the box
                // detail the client shows is whatever that procedure selects.
                ds = ExecWMS_BoxTran(connString, optionType, sysLang, arParameter); 
                return ds;
            }

          
            return ds;
        }

        //保存
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter, System.Data.DataSet dsParameter)
        {
            // Save overload; an unmatched option again yields an empty DataSet with no tables.
            DataSet ds = new DataSet();
            StringBuilder sb_Err = new StringBuilder();

            //箱出库
            if (optionType.ToUpper() == "WMS_BoxTran".ToUpper())
            {
                ds = ExecWMS_SaveBoxTran(connString, optionType, sysLang, arParameter, dsParameter);                
                return ds;
            }
            return ds;

        }

        /// <summary>
        /// arParameter positions 0 to 3 are company, stock, operator and personnel.
        /// OutBoxConfrim_Confirm_First also reads positions 4 to 8, so the array needs at least
        /// nine entries. dsParameter's first table lists the selected boxes by BoxID.
        /// </summary>
        private DataSet ExecWMS_SaveBoxTran(string connString, string optionType, string sysLang, string[] arParameter, DataSet dsParameter)
        {
            DataSet ds = new DataSet();
            string CompanyID = "";
            string StockID = "";
            string Operator = "";
            string PersonnelID = "";
          
            //前端传回参数
            CompanyID = arParameter[0];
            StockID = arParameter[1];
            Operator = arParameter[2];
            PersonnelID = arParameter[3];

            Thread backLoadThread;

            try
            {
                //扫描框扫描直接出库，预置箱出库 ,从扫描框扫描的预置箱出库  --不管从哪的出库前面的一致
                DataSet firstDs = OutBoxConfrim_Confirm_First(arParameter, dsParameter.Tables[0], connString);
                //第一步判断第一步返回数据
                if (firstDs == null || firstDs.Tables.Count <= 0 || IsNull(firstDs.Tables[0]))
                {
                    return firstDs;  //自行封装错误数据
                }
                else
                {
                    // Column 0 "1" means the first step committed, and column 1 then holds the new
                    // box-out bill number.
                    if (firstDs.Tables[0].Rows[0][0].ToString() == "1")
                    {
                        string BoxOutBillNo = firstDs.Tables[0].Rows[0][1].ToString();
                        // The background thread gets copies of the header values and the bill
                        // number. The caller receives firstDs before the second and third steps
                        // run, and the thread's outcome is not reported back here.
                        OutBoxConfrimInThread conf = new OutBoxConfrimInThread(CompanyID, StockID, Operator, PersonnelID, BoxOutBillNo, connString);
                        backLoadThread = new Thread(conf.OutBoxConfrim_Confirm_Second_Third);
                        backLoadThread.Start();
                        return firstDs;
                    }
                    else
                    {
                        return firstDs;
                    }
                }
            }
            catch (Exception ex) //捕获错误:
            {
                // Errors take the same two-column shape as the first step's rows, "-1" and a
                // message, so callers read one format whatever failed.
                DataTable dt = new DataTable();

                //给ds添加错误表
                ds.Tables.Add(dt);
                dt.Columns.Clear();
                dt.Columns.Add();
                dt.Columns.Add();
                dt.Rows.Add(new string[] { "-1", ex.Message });

                return ds;
            }

        }

        private DataSet ExecWMS_BoxTran(string connString, string optionType, string sysLang, string[] arParameter)
        {
            //返回数据集
            DataSet ds = null;
            try
            {
                //传入SQL参数
                IDbDataParameter[] CreateParams = CreateBoxTranParam(optionType, arParameter, sysLang);
                ds = DataAccess.RunProc(connString, CreateParams, "spWMS_GetBoxDetial4BoxOutTran");
            }
            catch (Exception ex) //捕获错误:
            {
                // Rethrows with the original stack, so lookup failures reach the caller of
                // ExecEspecialOperate2 rather than coming back as data.
                throw;
            }

            return ds;
        }

        /// <summary>
        /// Positions 0 to 3 are company, stock, box code and out type. The last must parse as an
        /// Int32: "2" becomes 2, and "A" throws FormatException.
        /// </summary>
        private IDbDataParameter[] CreateBoxTranParam(string optionType, string[] arParameter, string sysLang)
        {
            IDbDataParameter[] CreateParams = null;
            //添加参数 -- 参考使用
            CreateParams = new IDbDataParameter[4]; //根据传入参数创建
            CreateParams[0] = DataAccess.CreateInParam<String>("@CompanyID", DbType.String, 10, arParameter[0].ToString());
            CreateParams[1] = DataAccess.CreateInParam<String>("@StockID", DbType.String, 20, arParameter[1].ToString());
            CreateParams[2] = DataAccess.CreateInParam<String>("@BoxCode", DbType.String, 20, arParameter[2].ToString());
            CreateParams[3] = DataAccess.CreateInParam<int>("@OutType", DbType.Int32, 20, Convert.ToInt32(arParameter[3].ToString()));
         
            return CreateParams;
        }

        /// <summary>
        /// master positions: 0 company, 1 stock, 2 operator, 3 personnel, 4 receipter, 5 to 7 the
        /// object fields, 8 express ID. The result is one table of two columns: "1" and the bill
        /// number on success, "-1" and a message otherwise.
        /// </summary>
        public DataSet OutBoxConfrim_Confirm_First(string[] master, DataTable dtdetail, string connString)
        {
            DataSet ds_Err = new DataSet();
            DataTable dt_Err = new DataTable();
            ds_Err.Tables.Add(dt_Err);
            dt_Err.Columns.Clear();
            dt_Err.Columns.Add();

            dt_Err.Columns.Add();

            // 判断箱是否已经出库了
            StringBuilder BoxIDSB = new StringBuilder();
            // Builds a quoted comma list for the IN clause, with single quotes doubled; boxes A1
            // and B'2 give 'A1','B''2'.
            foreach (DataRow Rwo in dtdetail.Rows)
            {
                string BoxID = Rwo["BoxID"].ToString();
                BoxIDSB.Append("'" + SqlEscape(BoxID) + "',");
            }

            // Runs on its own connection before any transaction. Any match means at least one
            // selected box already sits on a box-out detail row.
            DataTable dtOutBox = DataAccess.ExecDataTableQuery(connString, "Select BoxCode From Wms_MaterialOutTranBoxDetail Where BoxID in (" + BoxIDSB.ToString().TrimEnd(',') + ")");

            if (IsNull(dtOutBox))
            {
                string InsertHeadSql;
                string detailSql;

                string CompanyID;
                string StockID;
                string Operator;
                string BillNo;

                IDbDataParameter[] CreateParams;
                List<IDbDataParameter[]> CreateParamsList;

                InsertHeadSql = "Insert Into Wms_MaterialOutTranBoxMaster (CompanyID, BillNo, BillDate, StockID, Operator, PersonnelID, Receipter, ObjectValue, ObjectCode, ExchangeObject, ModifyDTM, ExpressID) ";
                InsertHeadSql += " Values(@CompanyID,@BillNo,@BillDate,@StockID,@Operator,@PersonnelID,@Receipter,@ObjectValue,@ObjectCode,@ExchangeObject,@ModifyDTM, @ExpressID) ";

                // Each box's detail rows are copied from vwWMS_BoxInfo with BoxType '3'. A box
                // with no such row inserts nothing and raises no error.
                detailSql = "\r\n                                INSERT INTO Wms_MaterialOutTranBoxDetail(CompanyID, BillNo, BoxID, BoxCode, SourceBillNo, SourceBillTypeID, WaveBillNo, ModifyDTM)\r\n                                  SELECT CompanyID, @BillNo, BoxID, BoxCode, SourceBillNo, SourceBillTypeID, WaveBillNo, getdate() ModifyDTM\r\n                                  FROM   vwWMS_BoxInfo\r\n                                  WHERE  CompanyID = @CompanyID\r\n                                  AND    BoxID = @BoxID\r\n                                  AND    BoxType = '3'";

                CompanyID = master[0]; //当前登陆公司
                StockID = master[1];

                Operator = master[2];
                // The bill number is drawn before the transaction opens, with prefix "OB" and 3
                // digits.
                BillNo = GetNewBillNo("Wms_MaterialOutTranBoxMaster", "BillNo", "OB", Operator, 3, connString);

                // All values travel as strings, including BillDate and ModifyDTM formatted as
                // yyyy-MM-dd HH:mm:ss from two separate DateTime.Now reads.
                CreateParams = new IDbDataParameter[] {
											GetDBParamString("@CompanyID", 50, CompanyID),
											GetDBParamString("@BillNo", 50, BillNo),
											GetDBParamString("@BillDate", 50, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
											GetDBParamString("@StockID", 50, StockID),
											GetDBParamString("@Operator", 50, master[2]),
											GetDBParamString("@PersonnelID", 50, master[3]),
											GetDBParamString("@Receipter", 50, master[4]),
											GetDBParamString("@ObjectValue", 50, master[5]),
											GetDBParamString("@ObjectCode", 50, master[6]),
											GetDBParamString("@ExchangeObject", 50, master[7]),
											GetDBParamString("@ModifyDTM", 50, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
											GetDBParamString("@ExpressID", 50, master[8])
							};

                //具体更新明细
                CreateParamsList = new List<IDbDataParameter[]>();

                //----> 遍历已选箱(一个一个箱进行出库)

                foreach (DataRow row in dtdetail.Rows)
                {
                    String BoxID = row["BoxID"].ToString();

                    IDbDataParameter[] detailParam = new IDbDataParameter[] {
																GetDBParamString("@CompanyID", 50, CompanyID),
																GetDBParamString("@BillNo", 50, BillNo),
																GetDBParamString("@BoxID", 50, BoxID)
													};
                    // One parameter set per box, run after the master insert so the details share
                    // its BillNo.
                    CreateParamsList.Add(detailParam);
                }


                //<------遍历已选箱

                using (IDbConnection conn = DataAccess.GetConn(ConnString))
                {
                    IDbTransaction trans = DataAccess.OpenTrans(conn);

                    int cmdResult = 0;

                    try
                    {
                        cmdResult = DataAccess.TranExecuteNonQuery(trans, InsertHeadSql, CreateParams);

                        foreach (IDbDataParameter[] param in CreateParamsList)
                        {
                            cmdResult += DataAccess.TranExecuteNonQuery(trans, detailSql, param);
                        }

                        //----> 遍历已选箱(一个一个箱进行出库)

                        foreach (DataRow row in dtdetail.Rows)
                        {
                            String BoxID = row["BoxID"].ToString();

                            //更新储位库存
                            IDbDataParameter[] parameters = new IDbDataParameter[] {
                                                GetDBParamString("@CompanyID", 50, CompanyID),
                                                GetDBParamString("@StockID", 50, StockID),
                                                GetDBParamString("@BoxID", 50, BoxID)
                            };
                            // Stock is taken off per box only after the master and all details are
                            // inserted, all in the same transaction.
                            DataSet dsStorer = DataAccess.TranRunProc("spWMS_UpdateStorerInfo4BoxOut", parameters, trans);
                            // An empty result counts as failure, since no status row came back.
                            if (IsNull(dsStorer))
                            {
                                trans.Rollback();
                                ds_Err.Clear();
                                dt_Err.Rows.Add(new string[] { "-1", "更新储位库存失败" });
                                return ds_Err;
                            }

                            DataTable dt = dsStorer.Tables[0];
                            DataRow dr = dt.Rows[0];
                            // A result with an ErrorCode column is a status row: "1" moves on to
                            // the next box, and any other value rolls back with its ErrorMsg.
                            if (dt.Columns.Contains("ErrorCode"))
                            {
                                string ErrorCode = dr["ErrorCode"].ToString();
                                if ("1" == ErrorCode)
                                {
                                    // This continue is the only way a box passes, so the commit
                                    // below is reached only when every box returns ErrorCode "1".
                                    continue;
                                }
                                string msg = dr["ErrorMsg"].ToString();
                                trans.Rollback();
                                ds_Err.Clear();
                                dt_Err.Rows.Add(new string[] { "-1", msg });
                                return ds_Err;
                            }

                            // A row without ErrorCode is a shortage report naming material, size
                            // and the quantity on the outbound QC location. For example
                            // "12.000000" is shown as "12", and an empty value as "0".
                            string StorerQty = dr["StorerQty"].ToString();
                            if (!string.IsNullOrEmpty(StorerQty))
                            {
                                StorerQty = Convert.ToDecimal(StorerQty).ToString("#0");

                            }
                            else
                            {
                                StorerQty = "0";
                            }

                            string ErrInfo = string.Format("货号[{0}]尺码[{1}]在出库QC储位上库存不足，库存数量:{2}!", dr["MaterialCode"].ToString(), dr["SizeName"].ToString(), StorerQty);
                            trans.Rollback();
                            ds_Err.Clear();
                            dt_Err.Rows.Add(new string[] { "-1", ErrInfo });
                            return ds_Err;

                        }

                        //<------遍历已选箱

                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        // Any exception, from the inserts or the stock procedure, rolls back the
                        // whole bill, so no box is left half moved out.
                        trans.Rollback();
                        cmdResult = 0;
                        ds_Err.Clear();
                        dt_Err.Rows.Add(new string[] { "-1", ex.Message });
                        return ds_Err;
                    }
                    finally
                    {
                        DataAccess.Close(conn);
                    }
                }

                //清空dt_error
                ds_Err.Clear();
                // Success row: "1" and the bill number, read by ExecWMS_SaveBoxTran as columns 0
                // and 1.
                dt_Err.Rows.Add(new string[] { "1", BillNo });
                return ds_Err;
            }
            else
            {
                //已经出库了
                StringBuilder cannot = new StringBuilder();
                // Lists every box code already moved out, quoted and comma-separated, for example
                // 'BX01','BX02',.
                foreach (DataRow RowSB in dtOutBox.Rows)
                {
                    string OutBoxCode = RowSB["BoxCode"].ToString();
                    cannot.Append("'" + OutBoxCode + "',");
                }
                ds_Err.Clear();
                dt_Err.Rows.Add(new string[] { "-1", "以下箱号已经按箱出库,请不要提交:\n" + cannot.ToString() });
                return ds_Err;

            }


        }

        #region 同样方法
        public static string GetNewBillNo(string tableName, string billNoField, string billNoPre, string userID, int digits, string connString)
        {
            //获得UserCode
            string sql = "select UserCode from Sys_User where UserID = '" + SqlEscape(userID) + "'";
            string userCode = DataAccess.ExecuteScalar<string>(connString, string.Format(sql, userID));

            //由于动态参数的过程不太好入参，改用int参数
            string sqlBillNo = @"Declare @BillNo varchar (40) 
                          Exec spSys_GetBillNo '{0}','{1}','{2}','{3}', {4} , @BillNo Output
                          Select @BillNo";

            return DataAccess.ExecuteScalar<string>(connString, string.Format(sqlBillNo, SqlEscape(tableName), SqlEscape(billNoField), SqlEscape(billNoPre), SqlEscape(userCode), digits));
        }

        /// <summary>
        /// The size is applied only when the value is shorter than it; otherwise 0 is passed. With
        /// size 50, a 12-character value gets 50 and a 60-character value gets 0. When size is
        /// positive, a null value throws on Length.
        /// </summary>
        public static IDbDataParameter GetDBParamString(String paramName, int size, String value)
        {
            int paramSize = 0;
            if (size > 0 && value.Length < size)
            {
                paramSize = size;
            }
            return DataAccess.CreateInParam<String>(paramName, DbType.String, paramSize, value);
        }

        //转义SQL字符串中的单引号
        private static string SqlEscape(string value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal: O'Neil
            // becomes O''Neil, and null stays null.
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion


        #endregion
    }

}
