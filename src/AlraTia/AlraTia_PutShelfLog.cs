/*
 * Saves a put-shelf log bill and updates location and shelf stock in the same transaction. The
 * change SQL generated from the two DataSets runs first. Then spWMS_UpdateStoreInfo runs with the
 * company, log and bill type taken from the first changed row. Rows returned by the procedure, or
 * a @RetVal of -1, roll the whole save back and are returned as error information. A clean run
 * commits and returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using LgcPUB;
using DBACCESS;
namespace AlraTia
{
    /// <summary>
    /// 更新库位货架信息日记
    /// </summary>
    public class AlraTia_PutShelfLog : Lgc_Bill_SubBase
    {
        public AlraTia_PutShelfLog()
            : base()
        {
        }
        /// <summary>
        ///   保存修改过的数据。数据多表保存。返回Dataset。如果是Dataset.top=0，则保存成功。
        /// </summary>
        /// <param name="fieldDataSet">原始数据</param>
        /// <param name="changeDataSet">改后数据</param>
        /// <param name="connString">连接字符串</param>
        /// <param name="sysLang">系统语言</param>
        /// <returns>成功，返回空Dataset;失败，返回错误信息表</returns>
        public override DataSet SaveBill2(string connString, string sysLang, DataSet fieldDataSet, DataSet changeDataSet)
        {
            // The first row of the first changed table must exist and carry CompanyID, LogID and
            // BillTypeID; otherwise indexing throws before any transaction starts.
            string companyID = changeDataSet.Tables[0].Rows[0]["CompanyID"].ToString();
            string logID = changeDataSet.Tables[0].Rows[0]["LogID"].ToString();
            string billTypeID = changeDataSet.Tables[0].Rows[0]["BillTypeID"].ToString();
            bool checkTable = false;
            DataTable checkTableCErrInfo = new DataTable();
            DataSet dsReturn = new DataSet();
            bool blSaveResult = true;
            IList<string> sProductRecordsList = new List<string>();
            IList<string> sChangeRecordsList = new List<string>();
            dsReturn.Tables.Add(checkTableCErrInfo);

            //保存主表
            IList<string> list = LgcBase.objMakeSql.CreateSaveSql(fieldDataSet, changeDataSet);
            
            //贴附存储过程
            IDbDataParameter[] pars = AlraTiaPublic.CreateSPWMSUpdateStoreParam(companyID, logID, billTypeID, "", 0, "", sysLang);
            //保存单据
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);
            System.String[] retParNames = { "@RetVal" };     //存储过程返回值列表
            System.String[] retParValues = null;     //存储过程返回值列表
            try
            {
                DataAccess.TranExecuteNonQuery(tran, list);
                //执行叠加库位货架量的存储过程
                dsReturn = DataAccess.TranRunProc("spWMS_UpdateStoreInfo", pars, tran, retParNames, out retParValues);

                // Rows coming back from the procedure are treated as validation errors: the save
                // and the stock update are rolled back, and those rows are returned unchanged.
                if (dsReturn.Tables.Count > 0 && dsReturn.Tables[0].Rows.Count > 0)
                {
                    checkTable = true;
                    tran.Rollback();
                    return dsReturn;
                }

                // A @RetVal of -1 replaces the result with a one-column table named dtCheck
                // holding the ckSaveError message. After Tables.Clear the count is always 0, so
                // dtCheck is always added.
                if (retParValues[0].ToString() == "-1")
                {
                    DataTable dtCheck = new DataTable();
                    dtCheck.TableName = "dtCheck";
                    dsReturn.Tables.Clear();
                    if (dsReturn.Tables.Count == 0)
                    {
                        dsReturn.Tables.Add(dtCheck);
                    }
                    dsReturn.Clear();
                    dtCheck.Columns.Clear();
                    dtCheck.Columns.Add();
                    dtCheck.Rows.Add(new object[] { LgcGetRes.GetInfo("ckSaveError") });//保存失败！
                    checkTable = true;
                    tran.Rollback();
                    return dsReturn;
                }

                tran.Commit();
            }
            catch (Exception ex)
            {
                // checkTableCErrInfo still belongs to the DataSet created at the start, so the
                // error is reported in that set, in one unnamed column, not in the set the
                // procedure returned.
                dsReturn = checkTableCErrInfo.DataSet;
                dsReturn.Clear();
                checkTableCErrInfo.Columns.Clear();
                checkTableCErrInfo.Columns.Add();
                // checkTable is true only when the exception comes after a rejection branch has
                // set it, such as from that branch's rollback. In that case a fixed message is
                // returned instead of the exception text.
                if (checkTable == true)
                {
                    //验证表
                    checkTableCErrInfo.Rows.Add(new object[] { LgcGetRes.GetInfo("ckSaveBill2ResultDataSet") });//保存失败1！请联系管理员。保存信息存储过程：SaveBill2ResultDataSet
                    tran.Rollback();
                    return dsReturn;
                }
                else
                {
                    //其他错误
                    tran.Rollback();
                    checkTableCErrInfo.Rows.Add(new object[] { ex.Message });
                    return dsReturn;
                }
            }
            finally
            {
                DataAccess.Close(conn);
            }
            // This line is reached only after a commit, so a successful save returns null rather
            // than an empty DataSet.
            return null;
        }
    }
}
