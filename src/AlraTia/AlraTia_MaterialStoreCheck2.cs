/*
 * Saves a stock-count bill and records per-person progress on its wave's count task, all in one
 * transaction. It first runs the save statements generated from the field and change sets. It then
 * reads the wave's check type from the pick-task master. Finally it adds each changed row's
 * quantity to that person's task record. Success returns null; any exception rolls back and
 * returns a one-column data set holding a message. The connection is closed on both paths.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using LgcPUB;
using DBACCESS;
using LanguageResource;

namespace AlraTia
{
    /// <summary>
    /// 盘点INSERT
    /// </summary>
    public class AlraTia_MaterialStoreCheck2:Lgc_Bill_SubBase
    {
        public AlraTia_MaterialStoreCheck2()
		{
		}

         public override DataSet SaveBill2(string connString, string sysLang, DataSet fieldDataSet, DataSet changeDataSet)
        {
            string _sCompanyID = string.Empty;
            string _sMaterialID_oldValue = string.Empty;
            string _sBillTypeID = string.Empty;
            string _sWaveBillNo = string.Empty;
            string _sCheckType = string.Empty;
            bool bHadInserPrice = false;   
            DataTable __cErrDataTable = new DataTable();
            DataSet __cErrDataSet = new DataSet();
            IList<string> _sArrListDelete = new List<string>();
            __cErrDataSet.Tables.Add(__cErrDataTable);
            //组织保存数据的sql
            IList<string> _cArrListSql = LgcBase.objMakeSql.CreateSaveSql(fieldDataSet, changeDataSet);
            IDbConnection _cDBConn = DataAccess.GetConn(connString);
            IDbTransaction _cDBTransaction = DataAccess.OpenTrans(_cDBConn);
            try
            {
                // The generated save statements run first and inside the same transaction, so a
                // later failure also undoes the saved bill rows.
                DataAccess.TranExecuteNonQuery(_cDBTransaction, _cArrListSql);

                // Only the first changed row supplies company, bill type and wave number; the loop
                // below reuses them for every row.
                _sCompanyID = changeDataSet.Tables[0].Rows[0]["CompanyID"].ToString();
                _sBillTypeID = changeDataSet.Tables[0].Rows[0]["BillTypeID"].ToString();
                _sWaveBillNo = changeDataSet.Tables[0].Rows[0]["WaveBillNo"].ToString();
                DataTable m_PickM = DataAccess.TranExecDataTableQuery(_cDBTransaction, "Select CheckType From Wms_PickTaskMaster Where CompanyID='" + _sCompanyID.Replace("'", "''") + "' And BillNo='" + _sWaveBillNo.Replace("'", "''") + "'");
                // If no master row matches the wave number, Rows[0] throws and the catch rolls
                // back everything, including the bill save.
                _sCheckType = m_PickM.Rows[0][0].ToString().Trim();

                //更改进度时间及数量
                for (int i = 0; i < changeDataSet.Tables[0].Rows.Count; i++)
                {
                    // Qty is parsed and re-printed with the invariant culture, so "12.50" always
                    // reaches SQL as 12.50 whatever the server locale. InQty accumulates across
                    // saves, and BegDate is set only while still null, so the first save fixes the
                    // start time.
                    DataAccess.TranExecuteNonQuery(_cDBTransaction, "Update Wms_PickTaskPerson Set InQty=Isnull(InQty,0)+" + Convert.ToDecimal(changeDataSet.Tables[0].Rows[i]["Qty"].ToString().Trim(), CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + ",BegDate=Isnull(BegDate,Getdate()),TaskStatus='1'  Where CompanyID='" + _sCompanyID.Replace("'", "''") + "' And BillNo='" + _sWaveBillNo.Replace("'", "''") + "' And PersonnelID='" + changeDataSet.Tables[0].Rows[i]["PersonnelID"].ToString().Trim().Replace("'", "''") + "' And TaskType='11'");
                }
                _cDBTransaction.Commit();
                
            }
            catch (Exception ex)
            {
                // The error set is reset to a single unnamed column, so the caller always receives
                // one message cell.
                __cErrDataSet.Clear();
                __cErrDataTable.Columns.Clear();
                __cErrDataTable.Columns.Add();
                if (bHadInserPrice == true)
                {
                    __cErrDataTable.Rows.Add(LgcGetRes.GetInfo("ckSaveBill2ResultDataSet"));
                    _cDBTransaction.Rollback();
                    return __cErrDataSet;
                }
                _cDBTransaction.Rollback();

                __cErrDataTable.Rows.Add(ex.Message);
                return __cErrDataSet;
            }
            finally
            {
                DataAccess.Close(_cDBConn);
            }
            // Reached only after a successful commit; null is the success signal.
            return null;
        }
    }
}
