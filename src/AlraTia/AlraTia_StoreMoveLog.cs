/*
 * Saves a stock transfer log and then updates stock once for each changed row, all inside one
 * transaction. The save SQL runs first. Then spWMS_UpdateStoreInfo is called with the LogID of
 * each row in turn. The first error, either result rows or @RetVal "-1", rolls back everything,
 * including the rows already processed. A null return means all rows were committed.
 */
using System;
using System.Collections.Generic;
using System.Data;

using LgcPUB;
using DBACCESS;
using LanguageResource;

namespace AlraTia
{
    /// <summary>
    /// 类名：AlraTia_StoreMoveLog
    /// 类功能描述：库存转移日志
    /// </summary>
    public class AlraTia_StoreMoveLog : Lgc_Bill_SubBase
    {
        public AlraTia_StoreMoveLog() // 构造方法
        {
        }

        /// <summary>
        /// 带返回错误信息的保存方法
        /// </summary>
        /// <returns></returns>
        public override DataSet SaveBill2(string connString, string sysLang, DataSet fieldDataSet, DataSet changeDataSet)
        {
            #region 属性定义
            string companyId = string.Empty;
            string logId = string.Empty;
            string taskTypeId = string.Empty;

            bool isErr = false;

            DataTable dtReValue = new DataTable();
            DataSet dsRe = new DataSet();

            IList<string> retList = new List<string>();
            IList<string> tmpList2 = new List<string>();

            dsRe.Tables.Add(dtReValue);

            // The save SQL is built before a connection is opened. Any failure here reaches the
            // caller directly.
            IList<string> sqlList = objMakeSql.CreateSaveSql(fieldDataSet, changeDataSet);

            IDbDataParameter[] parms;
            IDbConnection conn = DataAccess.GetConn(connString);
            //获取当前要操作数据的数据库的连接
            IDbTransaction tran = DataAccess.OpenTrans(conn);
            //设置事务
            #endregion
            try
            {
                string[] outName = { "@RetVal" };
                string[] outValues;
                // The save statements run inside the transaction before the procedure calls. This
                // way a rollback on any later row also undoes the save.
                DataAccess.TranExecuteNonQuery(tran, sqlList);
                //执行相关的SQL，用于保存数据
                companyId = changeDataSet.Tables[0].Rows[0]["CompanyID"].ToString();

                // Company and bill type come from the first row only and are reused for every row.
                // If the table is empty, Rows[0] throws here, inside the try: the save is rolled
                // back and the exception message is returned.
                taskTypeId = changeDataSet.Tables[0].Rows[0]["BillTypeID"].ToString();
                //循环更新出入库请求
                for (int i = 0; i < changeDataSet.Tables[0].Rows.Count; i++)
                {
                    // Only LogID changes from row to row. With three rows, the procedure runs
                    // three times. If the second call fails, the first call and the save SQL are
                    // rolled back as well.
                    logId = changeDataSet.Tables[0].Rows[i]["LogID"].ToString();
                    //获取循环执行更新库存存储过程的参数
                    parms = AlraTiaPublic.CreateSPWMSUpdateStoreParam(companyId, logId, taskTypeId, "", 0, "", sysLang);
                    //执行更新库存存储过程，并获取返回值
                    dsRe = DataAccess.TranRunProc("spWMS_UpdateStoreInfo", parms, tran, outName, out outValues);
                    //如果返回值的表存在且有行，即为出错信息
                    if (dsRe.Tables.Count > 0 && dsRe.Tables[0].Rows.Count > 0)
                    {
                        isErr = true;
                        tran.Rollback();
                        return dsRe;
                    }

                    //返回值未-1时也为出错
                    if (outValues[0].ToString() == "-1")
                    {
                        DataTable dtCk = new DataTable();
                        dtCk.TableName = "dtCheck";
                        dsRe.Tables.Clear();
                        if (dsRe.Tables.Count == 0) dsRe.Tables.Add(dtCk);
                        dsRe.Clear();
                        dtCk.Columns.Clear();
                        dtCk.Columns.Add();
                        dtCk.Rows.Add(new object[] { LgcGetRes.GetInfo("ckSaveError") });
                        isErr = true;

                        tran.Rollback();
                        return dsRe;
                    }
                }

                tran.Commit();
            }
            catch (Exception err)
            {
                // dtReValue still belongs to the DataSet created at the start, even if dsRe was
                // replaced by a procedure result. This recovers that DataSet so the error row can
                // be written into it.
                dsRe = dtReValue.DataSet;
                dsRe.Clear();
                dtReValue.Columns.Clear();
                dtReValue.Columns.Add();
                if (isErr)
                {
                    dtReValue.Rows.Add(new object[] { LgcGetRes.GetInfo("ckSaveBill2ResultDataSet") });
                    tran.Rollback();
                    return dsRe;
                }
                else
                {
                    tran.Rollback();
                    dtReValue.Rows.Add(new object[] { err.Message });
                    return dsRe;
                }
            }
            finally
            {
                DataAccess.Close(conn);
            }
            // Reached only after Commit, and null signals success.
            return null;
        }
    }
}
