/*
 * Deletes pick data for a virtual pick by staging the pick lines in a session temp table and
 * calling spWMS_DeleteMaterialPickDataByVirtual on the same transaction. The proc can read
 * #PickDetail because the table was created on that connection.
 */
using System;
using System.Data;
using System.Collections.Generic;
using DBACCESS;

namespace AlraTia
{
  //---------------------------------------------------------//
  //    AlraTia_ScanPublic 自定义函数                       //
  //---------------------------------------------------------//
  public partial class AlraTia_ScanPublic : AlraTia_Base
  {

    #region 特殊公用函数

    private static DataSet WMS_DeleteMaterialPickDataByVirtual(string connString, string[] arParameter, DataSet dsParameter)
    {
      DataSet rstDS = new DataSet();
      IDbConnection Conn = DataAccess.GetConn(connString);
      IDbTransaction Trans = DataAccess.OpenTrans(Conn);

      String sql = "CREATE TABLE #PickDetail(PickStorerID VARCHAR(20), MaterialID VARCHAR(20), SizeID VARCHAR(20), Qty NUMERIC(24,6))";
      // The first table of dsParameter must use the column names of #PickDetail, because
      // CreateInsertSql names the columns after the DataTable's own columns.
      List<String> aList = AlraTia_Base.GetAllRowSaveSql("#PickDetail", dsParameter.Tables[0]);

      string[] outParamName = { "@RetVal" };
      string[] outParamValue;
      try
      {
        DataAccess.TranExecuteNonQuery(Trans, sql);
        DataAccess.TranExecuteNonQuery(Trans, aList);
        IDbDataParameter[] Parameter = new IDbDataParameter[6];
        // arParameter must hold at least five entries, in this order: company, stock, operator,
        // personnel and bill number.
        Parameter[0] = DataAccess.CreateInParam<String>("@CompanyID", DbType.String, 10, arParameter[0]);
        Parameter[1] = DataAccess.CreateInParam<String>("@StockID", DbType.String, 20, arParameter[1]);
        Parameter[2] = DataAccess.CreateInParam<String>("@Operator", DbType.String, 20, arParameter[2]);
        Parameter[3] = DataAccess.CreateInParam<String>("@PersonnelID", DbType.String, 20, arParameter[3]);
        Parameter[4] = DataAccess.CreateInParam<String>("@BillNo", DbType.String, 100, arParameter[4]);
        Parameter[5] = DataAccess.CreateInOutParam<Int32>("@RetVal", DbType.Int32, 1, -1);
        rstDS = DataAccess.TranRunProc("spWMS_DeleteMaterialPickDataByVirtual", Parameter, Trans, outParamName, out outParamValue);
        // A commit needs both an empty result set and @RetVal returned as the text "1". Any rows
        // returned lead to a rollback, and those rows are handed back to the caller.
        if (isNull(rstDS) && outParamValue[0] == "1")
        {
          Trans.Commit();
        }
        else
        {
          Trans.Rollback();
        }
      }
      catch (Exception ex)
      {
        Trans.Rollback();
        // After an exception the caller gets a message DataSet instead of the proc's result. The
        // finally block still closes the connection.
        return AlraTiaPublic.ReturnDataSetOneMsg(ex.Message);
      }
      finally
      {
        DataAccess.Close(Conn);
      }
      return rstDS;
    }

    #endregion
  }
}
