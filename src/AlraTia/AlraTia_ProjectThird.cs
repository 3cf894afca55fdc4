/*
 * Extra operations for the outbound pick-task screens, all dispatched by the string optionType.
 * The string-returning ExecEspecialOperate routes to wave-number generation, batch SQL execution
 * in one transaction, and a WMS status sync. The two ExecEspecialOperate2 overloads route to
 * queries that return DataSets. Those queries cover outbound bills still free for picking,
 * per-size pick totals, owner inventory, operator tasks and pick-detail calculation. Each private
 * helper checks optionType again and returns its empty value if it does not match. This means the
 * public dispatchers are the intended entry points.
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
    /// 类名：AlraTia_ProjectThird
    /// 类功能描述：出多W类功能共用方法
    ///     
    /// 这个组件为领料出库、发料出库、出库通知、容器绑定出库提供特制的功能。
    /// </summary>
    public class AlraTia_ProjectThird : Lgc_Bill_SubBase
    {
        public AlraTia_ProjectThird() // 构造方法
        {
        }

        #region 特殊操作处理
        /// <summary>
        /// 执行特殊操作，在无返回值时使用
        /// </summary>
        /// <param name="connString">数据库连接字串</param>
        /// <param name="sysLang">显示语言</param>
        /// <param name="optionType">特殊操作类型</param>
        /// <param name="arParameter">要传递的参数</param>
        /// <returns>实际为0，表示操作完毕，其它表示出错信息</returns>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // Matching is done on the trimmed optionType and is case-sensitive. An unknown
            // operation returns an empty string, not "0" and not an error text.
            if (optionType.Trim() == "GetBillNo")
            {
                return GetBillNo(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "PostBillData")
            {
                return PostBillData(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "SyncBillWmsStatus")
            {
                return SyncBillWmsStatus(connString, sysLang, optionType, arParameter);
            }

            return string.Empty;
        }


        /// <summary>
        /// This DataSet-parameter overload adds no operations of its own and passes everything to
        /// the base class.
        /// </summary>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            return base.ExecEspecialOperate(connString, sysLang, optionType, dsParameter);
        }


        /// <summary>
        /// 执行特殊操作，在有一个返回值时使用
        /// </summary>
        /// <param name="connString">数据库连接字串</param>
        /// <param name="sysLang">显示语言</param>
        /// <param name="optionType">特殊操作类型</param>
        /// <param name="arParameter">要传递的参数</param>
        /// <returns>返回特殊操作的返回值</returns>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // In this overload an unknown optionType returns null.
            if (optionType.Trim() == "GetOut_BillTable")
            {
                return GetOut_BillTable(connString, arParameter);
            }
            else if (optionType.Trim() == "GetOutBillSize")
            {
                return GetOutBillSize(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetStorerMatInvInfo")
            {
                return GetStorerMatInvInfo(connString, sysLang, optionType, arParameter);
            }
            else if (optionType.Trim() == "GetPersonTaskInfo")
            {
                return GetPersonTaskInfo(connString, sysLang, optionType, arParameter);
            }

            return null;
        }


        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {

            // In the overload that takes both an array and a DataSet, an unknown optionType
            // returns an empty DataSet, not null.
            if (optionType.Trim() == "ProjectCalcPickDetail")
            {
                return ProjectCalcPickDetail(connString, sysLang, arParameter, dsParameter);
            }

            DataSet ds = new DataSet();
            return ds;
        }


        /// <summary>
        /// 取得可出库的出库单
        /// </summary>
        /// <param name="connString">数据库连接字串</param>
        /// <param name="arParameter">查询条件参数数据集</param>
        /// <returns>不为空：成功；空：失败</returns>
        public static DataSet GetOut_BillTable(string connString, string[] arParameter)
        {
            #region 定义变量
            // The LEFT JOIN together with "b.CompanyID is null" keeps only outbound bills that
            // have no row yet in Wms_PickTaskContainBillList. It also requires BillStatus = 4, the
            // same value SetBillStatus treats as audited. WmsStatus is compared as text, with NULL
            // counted as '0'.
            string sql =
            @"
SELECT   *
FROM     vwWMS_OutBill a
         LEFT JOIN Wms_PickTaskContainBillList b
           ON b.CompanyID = a.CompanyID
           AND b.SourceBillNo = a.BillNo
           AND b.SourceBillTypeID = a.BillTypeID
WHERE    a.CompanyID = {0}
AND      a.StockID = {1}
AND      a.BillTypeID IN ({2}) {3}
AND      a.BillStatus = 4
AND      Isnull(a.WmsStatus, '0') <= '1'
AND      b.CompanyID is null
ORDER BY a.BillNo
";

            List<IDbDataParameter> parms = new List<IDbDataParameter>();
            // arParameter holds, in order: company, stock, a comma-separated list of bill types,
            // and an extra condition. Company and stock become quoted literals through SPF. The
            // type list becomes bound parameters: "'A','B'" gives "@BillTypeID0,@BillTypeID1".
            // arParameter[3] is inserted verbatim after the IN list. It must therefore be empty or
            // a complete fragment starting with AND.
            string sqlConverted = string.Format(sql, SPF(arParameter[0]), SPF(arParameter[1]), SqlInParams(arParameter[2], "BillTypeID", parms), arParameter[3]);

            #endregion
            //返回结果
            return DataAccess.ExecDataSetQuery(connString, sqlConverted, parms.ToArray());
        }

        /// <summary>
        /// 提供获取拣货规格汇总信息的方法
        /// </summary>
        /// <param name="connString">数据库连接字符串</param>
        /// <param name="sysLang">系统语言</param>
        /// <param name="optionType">传的特殊参数</param>
        /// <param name="arParameter">拣货规格的关键信息参数</param>
        /// <returns></returns>
        private DataSet GetOutBillSize(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet sizeSet = null;// 用来返回信息的集合
            string sql = string.Empty;// 用来组织SQL语句的
            #region 获取该次拣货所有规格的数量
            // If optionType does not match, no query runs and null is returned.
            if (optionType.Trim() == "GetOutBillSize")
            {
                // Expects at least seven entries in arParameter: the company followed by six bill
                // lists or scripts, in the order shown. @RetMatCollect is always passed as 1.
                IDbDataParameter[] parmSize = new IDbDataParameter[8];
                parmSize[0] = DataAccess.CreateInParam<string>("@CompanyID", System.Data.DbType.String, 0, arParameter[0]);
                parmSize[1] = DataAccess.CreateInParam<int>("@RetMatCollect", System.Data.DbType.Int32, 0, 1);
                parmSize[2] = DataAccess.CreateInParam<string>("@ShipBillList", System.Data.DbType.String, 0, arParameter[1]);
                parmSize[3] = DataAccess.CreateInParam<string>("@MovBillList", System.Data.DbType.String, 0, arParameter[2]);
                parmSize[4] = DataAccess.CreateInParam<string>("@PurRejectBillList", System.Data.DbType.String, 0, arParameter[3]);
                parmSize[5] = DataAccess.CreateInParam<string>("@PriorityScript", System.Data.DbType.String, 0, arParameter[4]);
                parmSize[6] = DataAccess.CreateInParam<string>("@QtckBillList", System.Data.DbType.String, 0, arParameter[5]);
                parmSize[7] = DataAccess.CreateInParam<string>("@TransRejectNotice", System.Data.DbType.String, 0, arParameter[6]);
                IDbConnection conn = DataAccess.GetConn(connString);
                // 执行存储过程获取信息
                sizeSet = DataAccess.RunProc(conn, parmSize, "spWms_Inv_GetTaskOutDetail", true);
            }
            #endregion
            return sizeSet;

        }

        private DataSet GetStorerMatInvInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string sql = string.Empty;

            if (optionType.Trim() == "GetStorerMatInvInfo")
            {
                // arParameter[0] to arParameter[4] map in order to company, stock, material
                // condition, the one-character MatConIsMat flag and extent codes. The declared
                // sizes are 20, 20, 0, 1 and 10.
                sql = @" Exec spWms_Inv_GetMaterialStorerInv @CompanyID, @StockID, @MaterialCon, @MatConIsMat, @ExtentCodes ";
                IDbDataParameter[] parms = { DataAccess.CreateInParam("@CompanyID", DbType.String, 20, arParameter[0]), DataAccess.CreateInParam("@StockID", DbType.String, 20, arParameter[1]),
                                             DataAccess.CreateInParam("@MaterialCon", DbType.String, 0, arParameter[2]), DataAccess.CreateInParam("@MatConIsMat", DbType.String, 1, arParameter[3]),
                                             DataAccess.CreateInParam("@ExtentCodes", DbType.String, 10, arParameter[4]) };
                ds = DataAccess.ExecDataSetQuery(connString, sql, parms);

            }
            return ds;
        }

        /// <summary>
        /// 计算拣货明细
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="arParameter"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        public static DataSet ProjectCalcPickDetail(string connString, string sysLang, string[] arParameter, DataSet dsParameter)
        {
            // arParameter needs at least four entries: company, stock, extent code list and
            // sub-area list. The bills to process come in dsParameter.Tables[0], not in the array.
            string companyId = arParameter[0];
            string stockId = arParameter[1];
            string extentCodeList = arParameter[2];
            string subAreaIDList = arParameter[3];

            // #BillList is a SQL Server local temporary table. It exists only for the session that
            // created it. For that reason the create, the inserts and the procedure call below all
            // go through the same conn.
            string billList = @"Create Table #BillList (BillNo varchar(40),BillTypeID varchar(20),SowingStorerID varchar(20))";

            // One insert statement is built for each row of dsParameter.Tables[0], targeting
            // #BillList.
            List<string> billListSql = AlraTia_Base.GetAllRowSaveSql("#BillList", dsParameter.Tables[0]);

            IDbConnection conn = DataAccess.GetConn(connString);
            try
            {
                DataAccess.ExecuteNonQuery(conn, billList, false);
                DataAccess.ExecuteNonQuery(conn, billListSql, false);

                IDbDataParameter[] parms = new IDbDataParameter[]{
                        AlraTia_Base.GetDBParamString("@CompanyID", 50, companyId)
                        ,AlraTia_Base.GetDBParamString("@StockID", 50, stockId)
                        ,AlraTia_Base.GetDBParamString("@ExtentCodeList", 50, extentCodeList)
                        ,AlraTia_Base.GetDBParamString("@SubAreaIDList", 50, subAreaIDList)
                        };


                // The procedure's result is returned as is. The finally block then closes conn,
                // which ends the session and drops #BillList.
                return DataAccess.RunProc(conn, parms, "spWMS_ProjectCalcPickDetail", false);
            }
            catch (Exception e)
            {
                // A failure is written to the error log under the procedure's name. It is then
                // returned as a DataSet carrying code "-1" and the exception message, so callers
                // get a DataSet rather than an exception.
                AlraTiaPublic.SaveErrorLog(connString, companyId, stockId, "spWMS_ProjectCalcPickDetail", "", e.Message);
                return AlraTia_Base.ReturnErrorCodeAndMessage("-1", e.Message);
            }
            finally
            {
                DataAccess.Close(conn);
            }
        }

        /// <summary>
        /// 获取作业员可处理的单据信息（预检阶段使用）
        /// </summary>
        /// <param name="connString">数据库连接字串</param>
        /// <param name="sysLang">显示语言</param>
        /// <param name="optionType">特殊操作类型</param>
        /// <param name="arParameter">要传递的参数</param>
        /// <returns></returns>
        private DataSet GetPersonTaskInfo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            DataSet ds = null;
            string sql = string.Empty;

            if (optionType.Trim() == "GetPersonTaskInfo")
            {
                // All the work is done by AlraTiaPublic.GetPersonTaskInfo. This method only
                // filters on optionType.
                ds = AlraTiaPublic.GetPersonTaskInfo(connString, sysLang, arParameter);
            }
            return ds;
        }

        #endregion

        #region 获取波次号
        /// <summary>
        /// 获取波次号
        /// </summary>
        /// <param name="connString">数据库连接字串</param>
        /// <param name="sysLang">显示语言</param>
        /// <param name="arParameter">变长参数列表</param>
        /// <returns></returns>
        private string GetBillNo(string connString, string sysLang, string optionType, string[] arParameter)
        {
            string sql = string.Empty;
            string value = string.Empty;

            if (optionType.Trim() == "GetBillNo")
            {
                // The prefix is arParameter[1] followed by arParameter[2]. SF only doubles quotes,
                // because the SQL text already wraps {1} and {2} in quotes. The query finds the
                // largest BillNo of the company that starts with the prefix. If there is none, it
                // yields the prefix followed by "000".
                string bNo = arParameter[1] + arParameter[2];
                string[] strArr = { SF(bNo), SF(arParameter[0]), SF(bNo) };

                sql =
      @"Select Isnull(Max(BillNo),'{0}000') From Wms_PickTaskMaster Where CompanyID = '{1}' And BillNo Like '{2}%'";

                value = DataAccess.ExecuteScalar<string>(connString, string.Format(sql, strArr));
                int tmpBillNo = 0;
                // The last three characters are read as the running number. "…041" gives 41. If
                // they are not digits, TryParse leaves 0, so the next number becomes 001.
                int.TryParse(value.Substring(value.Length - 3, 3), out tmpBillNo);

                // The new number is the prefix, then the BoCiBillNo value from SDI_Config, then
                // the running number plus one padded to three digits. For example 41 becomes
                // "042". After 999 the format "000" produces four digits: "1000".
                value = bNo + DataAccess.ExecuteScalar<string>(connString, "SELECT TOP 1 ISNULL(CValue,'') FROM dbo.SDI_Config WHERE SysTpye='BillNo' AND CKey='BoCiBillNo'") + (tmpBillNo + 1).ToString("000");
            }

            return value;
        }
        #endregion

        #region 生成拣货组
        /// <summary>
        /// 生成拣货组
        /// </summary>
        /// <param name="connString">数据库连接字串</param>
        /// <param name="sysLang">显示语言</param>
        /// <param name="arParameter">变长参数列表</param>
        /// <returns>"0"表示操作正常完成；其它表示出错信息</returns>
        private string PostBillData(string connString, string sysLang, string optionType, string[] arParameter)
        {
            // "0" means every statement was committed. Any other value is an exception message.
            string value = "0";
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);
            try
            {
                if (optionType.Trim() == "PostBillData")
                {
                    // Each entry of arParameter is a SQL statement, and they all run in one
                    // transaction. If one fails, the earlier ones are rolled back too and the
                    // exception message is returned.
                    DataAccess.TranExecuteNonQuery(tran, arParameter.ToList());
                    tran.Commit();
                }
            }
            catch (Exception e)
            {
                tran.Rollback();
                value = e.Message;
            }
            finally
            {
                DataAccess.Close(conn);
            }

            return value;
        }

        private string SyncBillWmsStatus(string connString, string sysLang, string optionType, string[] arParameter)
        {
            if (optionType.Trim() == "SyncBillWmsStatus")
            {
                // Delegates to AlraTiaPublic. "-1" is returned only when optionType does not
                // match.
                return AlraTiaPublic.SyncBillWmsStatus(connString, sysLang, arParameter);
            }
            return "-1";
        }


        #endregion
    }
}
