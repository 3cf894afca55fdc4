/*
 * Saves a checked pick-task bill and books the saved quantities onto the matching personnel tasks,
 * all in one transaction. The generated save statements run first, then each changed row adds its
 * Qty to a Wms_PickTaskPerson record. Any failure rolls the whole batch back and returns the error
 * as a one-column table.
 */
using System;
using System.Data;
using System.Collections;
using DBACCESS;
using System.Collections.Generic;
using System.Globalization;
using LanguageResource;
using LgcPUB;

namespace AlraTia
{
    /// <summary>
    /// 单据表格卡片编辑逻辑类
    /// </summary>
    public class AlraTia_MaterialStoreCheck : Lgc_Bill_SubBase
    {
        public AlraTia_MaterialStoreCheck()
        {
        }
        /// <summary>
        /// Returns null on success. The bill number comes from the WaveBillNo column of the first
        /// changed row; if Wms_PickTaskMaster has no row for it, Rows[0] throws and control ends in
        /// the catch.
        /// </summary>
        public override DataSet SaveBill2(string connString, string sysLang, DataSet fieldDataSet, DataSet changeDataSet)
        {
            string CompanyID = string.Empty;
            string StockID = string.Empty;
            string BillTypeID = string.Empty;
            string BillNo = string.Empty;
            string BillDate = string.Empty;
            bool changeBillNo = false;
            DataTable retTable = new DataTable();
            DataSet retSet = new DataSet();
            IList<string> spInParam = new List<string>();

            retSet.Tables.Add(retTable);

            IList<string> sqlSaveStrList = objMakeSql.CreateSaveSql(fieldDataSet, changeDataSet);
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction trans = DataAccess.OpenTrans(conn);

            try
            {
                DataAccess.TranExecuteNonQuery(trans, sqlSaveStrList);
                CompanyID = changeDataSet.Tables[0].Rows[0]["CompanyID"].ToString();
                BillTypeID = changeDataSet.Tables[0].Rows[0]["BillTypeID"].ToString();
                BillNo = changeDataSet.Tables[0].Rows[0]["WaveBillNo"].ToString();
                string sPickTaskMaster_SQL = "Select CheckType From Wms_PickTaskMaster Where CompanyID='" + CompanyID.Replace("'", "''") + "' And BillNo='" + BillNo.Replace("'", "''") + "'";
                DataTable dtPickTaskMaster = DataAccess.TranExecDataTableQuery(trans, sPickTaskMaster_SQL);
                string strCheckType = dtPickTaskMaster.Rows[0][0].ToString().Trim();

                for (int i = 0; i < changeDataSet.Tables[0].Rows.Count; i++)
                {

                    // Targets only TaskType '11' rows for this row's person and source bill. InQty
                    // grows by Qty, with null treated as 0, BegDate keeps its first value, and
                    // TaskStatus becomes '1'. Qty is written with the invariant culture, so 2.5
                    // appears as 2.5 and not with a comma.
                    DataAccess.TranExecuteNonQuery(trans, "Update Wms_PickTaskPerson Set InQty=Isnull(InQty,0)+" + Convert.ToDecimal(changeDataSet.Tables[0].Rows[i]["Qty"]).ToString(CultureInfo.InvariantCulture) + ",BegDate=Isnull(BegDate,Getdate())," + "TaskStatus='1' " + " Where CompanyID='" + CompanyID.Replace("'", "''") + "' And BillNo='" + BillNo.Replace("'", "''") + "' And PersonnelID='" + changeDataSet.Tables[0].Rows[i]["PersonnelID"].ToString().Trim().Replace("'", "''") + "' And SourceBillNo='" + changeDataSet.Tables[0].Rows[i]["SourceBillNo"].ToString().Trim().Replace("'", "''") + "' And TaskType='11'");
                }

                trans.Commit();
            }
            catch (Exception ex)
            {
                // The result is rebuilt as one unnamed column holding a single message row.
                retSet.Clear();
                retTable.Columns.Clear();
                retTable.Columns.Add();
                if (changeBillNo)
                {
                    retTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    trans.Rollback();

                    return retSet;
                }
                else
                {
                    trans.Rollback();
                    retTable.Rows.Add(ex.Message);
                    return retSet;
                }
            }
            finally
            {
                DataAccess.Close(conn);
            }
            return null;
        }
    }

}
