/*
 * Saves a bill and then updates stock, all inside one database transaction. The save SQL comes
 * from objMakeSql. The procedure spWMS_UpdateStoreInfo then runs once, keyed by the CompanyID,
 * LogID and BillTypeID of the first changed row. The transaction is committed only if the
 * procedure returns no result rows and @RetVal is not "-1". Otherwise it is rolled back, and the
 * caller gets a DataSet describing the error. A null return means the save was committed.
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
    /// 类名：AlraTia_MaterialPick
    /// 类功能描述：发料领料出多W类功能共用方法
    /// </summary>
    public class AlraTia_MaterialPick : Lgc_Bill_SubBase
    {
        public AlraTia_MaterialPick() // 构造方法
        {
        }

        /// <summary>
        /// 带返回错误信息的保存方法
        /// </summary>
        /// <param name="connString">数据库连接字串</param>
        /// <param name="sysLang">显示语言</param>
        /// <param name="fieldDataSet">原始数据集</param>
        /// <param name="changeDataSet">数据集</param>
        /// <returns>返回的保存出错信息</returns>
        public override DataSet SaveBill2(string connString, string sysLang, DataSet fieldDataSet, DataSet changeDataSet)
        {
            #region 属性定义


            // These three reads happen before any connection is opened. An empty first table
            // throws here, the exception goes straight to the caller, and there is nothing to roll
            // back.
            string companyId = changeDataSet.Tables[0].Rows[0]["CompanyID"].ToString();
            string logId = changeDataSet.Tables[0].Rows[0]["LogID"].ToString();
            string taskTypeId = changeDataSet.Tables[0].Rows[0]["BillTypeID"].ToString();

            bool isErr = false;

            DataTable dtRe = new DataTable();
            DataSet dsRe = new DataSet();
            bool isOk = true;

            IList<string> retList = new List<string>();
            IList<string> tmpList2 = new List<string>();

            // dtRe stays attached to this first DataSet. The catch block relies on that: it can
            // reach this set again through dtRe.DataSet even after dsRe has been reassigned.
            dsRe.Tables.Add(dtRe);

            //获取SQL
            IList<string> sqlList = objMakeSql.CreateSaveSql(fieldDataSet, changeDataSet);
            //获取存储过程参数
            IDbDataParameter[] parms = AlraTiaPublic.CreateSPWMSUpdateStoreParam(companyId, logId, taskTypeId, "", 0, "", sysLang);

            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);
            #endregion
            try
            {
                string[] outName = { "@RetVal" };
                string[] outValues;
                //执行SQL
                DataAccess.TranExecuteNonQuery(tran, sqlList);

                //执行存储过程，获得返回值
                dsRe = DataAccess.TranRunProc("spWMS_UpdateStoreInfo", parms, tran, outName, out outValues);

                //如果返回值不为NULL且包含行
                if (dsRe.Tables.Count > 0 && dsRe.Tables[0].Rows.Count > 0)
                {
                    // Any row in the procedure's first result table counts as an error. That
                    // result set is handed back to the caller unchanged, after the rollback.
                    isErr = true;
                    tran.Rollback();
                    return dsRe;
                }

                //返回值为-1也为出错
                if (outValues[0].ToString() == "-1")
                {
                    // When @RetVal is "-1", the procedure's output is replaced by one table named
                    // dtCheck. It has one unnamed column and one row holding the text that
                    // LgcGetRes.GetInfo returns for key ckSaveError.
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

                //保存
                tran.Commit();
            }
            catch (Exception err)
            {
                // By this point dsRe may point at the procedure's result. dtRe.DataSet gives back
                // the DataSet built at the start, so the error row below goes into a set the
                // caller can read.
                dsRe = dtRe.DataSet;
                dsRe.Clear();
                dtRe.Columns.Clear();
                dtRe.Columns.Add();
                if (isErr)
                {
                    // isErr is set only on the two error paths, just before their Rollback. So
                    // this branch runs only when something on one of those paths throws.
                    dtRe.Rows.Add(new object[] { LgcGetRes.GetInfo("ckSaveBill2ResultDataSet") });
                    tran.Rollback();
                    return dsRe;
                }
                else
                {
                    tran.Rollback();
                    dtRe.Rows.Add(new object[] { err.Message });
                    return dsRe;
                }
            }
            finally
            {
                DataAccess.Close(conn);
            }

            // Reached only after Commit. Null tells the caller the save succeeded.
            return null;
        }
    }
}
