/*
 * Saves a change set and then updates stock figures through spWMS_UpdateStoreInfo inside one
 * transaction. SaveBill2 takes company, log ID and bill type from the first row of the change set.
 * It runs the generated save statements, then the procedure. Procedure rows or a @RetVal of "-1"
 * cause a rollback, and the message is returned as the result. A clean run commits and returns
 * null. Exceptions are rolled back and turned into a one-column message table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LgcPUB;
using DBACCESS;
using System.Collections;

namespace AlraTia
{
    public class AlraTia_MaterialStorerMvCn : Lgc_Bill_SubBase
    {
        public AlraTia_MaterialStorerMvCn() : base()
        {
        }
        public override DataSet SaveBill2(string connString, string sysLang, DataSet fieldDataSet, DataSet changeDataSet)
        {
            // The first table of changeDataSet needs a row with CompanyID, LogID and BillTypeID;
            // unlike a status-checked save, no row value stops the save here.
            string CompanyID = changeDataSet.Tables[0].Rows[0]["CompanyID"].ToString();
            string LogID = changeDataSet.Tables[0].Rows[0]["LogID"].ToString();
            string BillTypeID = changeDataSet.Tables[0].Rows[0]["BillTypeID"].ToString();
            bool result = false;
            // dt stays attached to this first DataSet, which the catch block recovers through
            // dt.DataSet after ds is reassigned.
            DataTable dt = new DataTable();
            DataSet ds = new DataSet();
            bool isMustQtyAll = true;
            IList<string> selectFields = new List<string>();
            IList<string> selectFields2 = new List<string>();            
            ds.Tables.Add(dt);

            //汇总子类处理后形成的sql语句集
            IList<string> ls = LgcBase.objMakeSql.CreateSaveSql(fieldDataSet, changeDataSet);
            //【校验单据】
            IDbDataParameter[] arPara = AlraTiaPublic.CreateSPWMSUpdateStoreParam(CompanyID, LogID, BillTypeID, "", 0, "", sysLang);

            IDbConnection conntran = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conntran);
            string[] strretID = { "@RetVal" };
            string[] arResultE = null;
            try
            {
                //在同一事务中执行多个SQL语句
                DataAccess.TranExecuteNonQuery(tran, ls);
                // The procedure runs after the save statements in the same transaction, so it
                // works on the just-written rows before anything is committed.
                ds = DataAccess.TranRunProc("spWMS_UpdateStoreInfo", arPara, tran, strretID, out arResultE);
                //如果存储过程执行后返回的结果表行数大于0，说明验证失败，则返回
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    result = true;
                    tran.Rollback();
                    return ds;
                }
                // The output @RetVal is read as text; "-1" rejects the save even when no result
                // rows came back.
                if (arResultE[0].ToString() == "-1")
                {
                    DataTable dtCheck = new DataTable();
                    dtCheck.TableName = "dtCheck";
                    // The table count is always 0 after Clear, so the returned DataSet holds just
                    // dtCheck with the ckSaveError text.
                    ds.Tables.Clear();
                    if (ds.Tables.Count == 0)
                    {
                        ds.Tables.Add(dtCheck);
                    }
                    ds.Clear();
                    dtCheck.Columns.Clear();
                    dtCheck.Columns.Add();
                    dtCheck.Rows.Add(new object[] { LgcGetRes.GetInfo("ckSaveError") });
                    result = true;
                    tran.Rollback();
                    return ds;
                }
                tran.Commit();
            }
            catch (Exception e)
            {
                ds = dt.DataSet;
                ds.Clear();
                dt.Columns.Clear();
                dt.Columns.Add();
                // result is true only when a rollback-and-return step in try threw; the caller
                // then gets the generic ckSaveBill2ResultDataSet text instead of the exception
                // message.
                if (result)
                {
                    //调用原提示信息提示（只提示一个错误，不提示具体错误单号）
                    dt.Rows.Add(new object[] { LgcGetRes.GetInfo("ckSaveBill2ResultDataSet") });
                    tran.Rollback();
                    return ds;
                }
                else
                {
                    tran.Rollback();
                    dt.Rows.Add(new object[] { e.Message });
                    return ds;
                }
            }
            finally
            {
                //关闭Connection对象
                DataAccess.Close(conntran);
            }
            // Only reached after a successful commit; null here means the save went through.
            return null;
        }
    }
}
