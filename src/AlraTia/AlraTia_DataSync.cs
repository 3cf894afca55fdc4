/*
 * Replaces rows of a caller-named table in one transaction: a delete with a caller-supplied
 * condition, followed by statements built from a DataTable. The five-argument ExecEspecialOperate2
 * reaches this under the "DeleteAndInsertTable" tag, and other tags fall back to the base class.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DBACCESS;
using AlraTia;

namespace AlraTia
{
    /// <summary>
    /// 数据同步
    /// </summary>
    class AlraTia_DataSync : Lgc_Bill_SubBase
    {
        #region 相关虚方法

        /// <summary>
        /// ExecEspecialOperate
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, DataSet dsParameter)
        {
            switch (optionType)
            {
                case "XXX":
                    break;
                default:
                    return string.Empty;
            }
            return null;
        }

        
        #endregion

        
        #region new method for wcf

        public override string ExecEspecialOperate(string connString, string sysLang, string optionType, string[] arParameter)
        {
            switch (optionType)
            {
                default:
                    break;
            }
            return "";
        }

        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter)
        {
            switch (optionType)
            {
                case "XXX":
                    break;
                default:
                    return base.ExecEspecialOperate2(connString, sysLang, optionType, arParameter);
            }
            return null;
        }

        /// <summary>
        /// ExecEspecialOperate2
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="optionType"></param>
        /// <param name="arParameter"></param>
        /// <param name="dsParameter"></param>
        /// <returns></returns>
        public override DataSet ExecEspecialOperate2(string connString, string sysLang, string optionType, string[] arParameter, DataSet dsParameter)
        {
            switch (optionType)
            {
                case "DeleteAndInsertTable"://批量删除和更新一张表
                    return DeleteAndInsertTable(connString, sysLang, arParameter, dsParameter);
                default:
                    break;
            }
            // Other tags go to the base four-argument overload, so dsParameter is dropped for
            // them.
            return base.ExecEspecialOperate2(connString, sysLang, optionType, arParameter);
        }

        /// <summary>
        /// 批量删除和更新一张表
        /// </summary>
        /// <param name="connString"></param>
        /// <param name="sysLang"></param>
        /// <param name="arParameter">表, 删除语句</param>
        /// <param name="dsParameter">表名, 数据</param>
        /// <returns></returns>
        public static DataSet DeleteAndInsertTable(string connString, string sysLang, string[] arParameter, DataSet dsParameter)
        {
            // Bracket-quotes the name and doubles any closing bracket inside it; for example, a]b
            // becomes [a]]b].
            string tableName = "[" + arParameter[0].Replace("]", "]]") + "]";
            // Appended verbatim after the table name, so it must be empty or a complete Where
            // clause. An empty value deletes every row of the table.
            string DelWhere = arParameter[1];
            string DelScrip = " Delete From " + tableName + " " + DelWhere;

            // The statements are built from the first table of dsParameter and the quoted table
            // name before the connection opens.
            List<string> lstSQL = AlraTia_Base.GetAllRowSaveSql(tableName, dsParameter.Tables[0]);
            IDbConnection conn = DataAccess.GetConn(connString);
            IDbTransaction tran = DataAccess.OpenTrans(conn);
            try
            {
                // The delete and all built statements share one transaction, so a failure in any
                // statement also rolls back the delete.
                int iRes = DataAccess.TranExecuteNonQuery(tran, DelScrip);
                iRes += DataAccess.TranExecuteNonQuery(tran, lstSQL);
                tran.Commit();
                // Success returns code "1" with the two returned counts summed as text. Failure
                // returns "-1" with the exception message instead of throwing.
                return AlraTia_Base.ReturnErrorCodeAndMessage("1", iRes + "");
            }
            catch (Exception err)
            {
                tran.Rollback();
                return AlraTia_Base.ReturnErrorCodeAndMessage("-1", err.Message);
            }
            finally
            {
                DataAccess.Close(conn);
            }
        }
        #endregion
    }
}
