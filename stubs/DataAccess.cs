// 厂商数据访问库 DBACCESS 的替代实现（原库无法取得）：只含本模块调用的成员，按调用处写成。
// 真实的 ADO.NET 工作：SQL Server 连接字符串交给 System.Data.SqlClient，替身的连接字符串（StandIn=...）交给 SqlServerStandIn。
// 输出参数的值以字符串返回，顺序与所要的参数名一致。
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using SqlServerStandIn;

namespace DBACCESS
{
    public static class DataAccess
    {
        #region 连接与事务
        public static IDbConnection GetConn(string connString)
        {
            IDbConnection conn;
            if (StandInDatabase.IsStandIn(connString))
            {
                conn = new StandInConnection(connString);
            }
            else
            {
                conn = new SqlConnection(connString);
            }
            conn.Open();
            return conn;
        }

        public static IDbTransaction OpenTrans(IDbConnection conn)
        {
            if (conn.State != ConnectionState.Open) conn.Open();
            return conn.BeginTransaction();
        }

        public static void Close(IDbConnection conn)
        {
            if (conn != null && conn.State != ConnectionState.Closed) conn.Close();
        }
        #endregion

        #region 参数
        public static IDbDataParameter CreateInParam<T>(string paramName, DbType dbType, int size, T value)
        {
            return CreateParam(paramName, dbType, size, value, ParameterDirection.Input);
        }

        public static IDbDataParameter CreateInOutParam<T>(string paramName, DbType dbType, int size, T value)
        {
            return CreateParam(paramName, dbType, size, value, ParameterDirection.InputOutput);
        }

        public static IDbDataParameter CreateOutParam<T>(string paramName, DbType dbType, int size)
        {
            return CreateParam(paramName, dbType, size, DBNull.Value, ParameterDirection.Output);
        }

        private static IDbDataParameter CreateParam(string paramName, DbType dbType, int size, object value, ParameterDirection direction)
        {
            SqlParameter param = new SqlParameter();
            param.ParameterName = paramName;
            param.DbType = dbType;
            if (size > 0) param.Size = size;
            param.Direction = direction;
            param.Value = value ?? (object)DBNull.Value;
            return param;
        }
        #endregion

        #region 命令
        private static IDbCommand CreateCommand(IDbConnection conn, IDbTransaction tran, string text, CommandType type, IDbDataParameter[] parms)
        {
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = text;
            cmd.CommandType = type;
            cmd.CommandTimeout = 0;
            cmd.Transaction = tran;
            if (parms != null)
            {
                foreach (IDbDataParameter p in parms)
                {
                    if (p != null) cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }

        /// <summary>
        /// 读出所有结果集，表名同 SqlDataAdapter：Table、Table1、...
        /// </summary>
        private static DataSet Fill(IDbCommand cmd)
        {
            DataSet ds = new DataSet();
            using (IDataReader rdr = cmd.ExecuteReader())
            {
                while (!rdr.IsClosed)
                {
                    if (rdr.FieldCount > 0)
                    {
                        DataTable dt = new DataTable(ds.Tables.Count == 0 ? "Table" : "Table" + ds.Tables.Count);
                        dt.Load(rdr);
                        ds.Tables.Add(dt);
                    }
                    else if (!rdr.NextResult())
                    {
                        break;
                    }
                }
            }
            cmd.Parameters.Clear();
            return ds;
        }

        private static string[] OutValues(IDbDataParameter[] parms, string[] outNames)
        {
            string[] values = new string[outNames == null ? 0 : outNames.Length];
            for (int i = 0; i < values.Length; i++)
            {
                foreach (IDbDataParameter p in parms)
                {
                    if (p != null && string.Equals(p.ParameterName, outNames[i], StringComparison.OrdinalIgnoreCase))
                    {
                        values[i] = Convert.ToString(p.Value);
                    }
                }
            }
            return values;
        }

        private static T ToValue<T>(object value)
        {
            if (value == null || value == DBNull.Value) return default(T);
            if (value is T) return (T)value;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        private static DataSet Query(string connString, string sql, CommandType type, IDbDataParameter[] parms)
        {
            IDbConnection conn = GetConn(connString);
            try
            {
                return Fill(CreateCommand(conn, null, sql, type, parms));
            }
            finally
            {
                Close(conn);
            }
        }

        /// <summary>
        /// 第一张表，不属于任何 DataSet（同 SqlDataAdapter.Fill(DataTable)），调用方可把它加入自己的 DataSet
        /// </summary>
        private static DataTable FirstTable(DataSet ds)
        {
            if (ds.Tables.Count == 0) return new DataTable();
            DataTable table = ds.Tables[0];
            ds.Tables.Remove(table);
            return table;
        }
        #endregion

        #region 非查询
        public static int ExecuteNonQuery(string connString, string sql)
        {
            return ExecuteNonQuery(connString, sql, null);
        }

        public static int ExecuteNonQuery(string connString, string sql, IDbDataParameter[] parms)
        {
            IDbConnection conn = GetConn(connString);
            try
            {
                IDbCommand cmd = CreateCommand(conn, null, sql, CommandType.Text, parms);
                int rows = cmd.ExecuteNonQuery();
                cmd.Parameters.Clear();
                return rows;
            }
            finally
            {
                Close(conn);
            }
        }

        /// <summary>
        /// 在一个事务中执行一组语句
        /// </summary>
        public static int ExecuteNonQuery(string connString, IList<string> sqlList)
        {
            IDbConnection conn = GetConn(connString);
            IDbTransaction tran = OpenTrans(conn);
            try
            {
                int rows = TranExecuteNonQuery(tran, sqlList);
                tran.Commit();
                return rows;
            }
            catch
            {
                tran.Rollback();
                throw;
            }
            finally
            {
                Close(conn);
            }
        }

        public static int ExecuteNonQuery(IDbConnection conn, string sql, bool closeConn)
        {
            return ExecuteNonQuery(conn, new List<string> { sql }, closeConn);
        }

        public static int ExecuteNonQuery(IDbConnection conn, IList<string> sqlList, bool closeConn)
        {
            try
            {
                int rows = 0;
                foreach (string sql in sqlList)
                {
                    rows += CreateCommand(conn, null, sql, CommandType.Text, null).ExecuteNonQuery();
                }
                return rows;
            }
            finally
            {
                if (closeConn) Close(conn);
            }
        }

        public static int TranExecuteNonQuery(IDbTransaction tran, string sql)
        {
            return TranExecuteNonQuery(tran, sql, null);
        }

        public static int TranExecuteNonQuery(IDbTransaction tran, string sql, IDbDataParameter[] parms)
        {
            IDbCommand cmd = CreateCommand(tran.Connection, tran, sql, CommandType.Text, parms);
            int rows = cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
            return rows;
        }

        public static int TranExecuteNonQuery(IDbTransaction tran, IList<string> sqlList)
        {
            int rows = 0;
            foreach (string sql in sqlList)
            {
                rows += TranExecuteNonQuery(tran, sql, null);
            }
            return rows;
        }
        #endregion

        #region 查询
        public static DataSet ExecDataSetQuery(string connString, string sql)
        {
            return Query(connString, sql, CommandType.Text, null);
        }

        public static DataSet ExecDataSetQuery(string connString, string sql, IDbDataParameter[] parms)
        {
            return Query(connString, sql, CommandType.Text, parms);
        }

        public static DataSet ExecDataSetQuery(IDbConnection conn, string sql, bool closeConn)
        {
            try
            {
                return Fill(CreateCommand(conn, null, sql, CommandType.Text, null));
            }
            finally
            {
                if (closeConn) Close(conn);
            }
        }

        public static DataTable ExecDataTableQuery(string connString, string sql)
        {
            return FirstTable(ExecDataSetQuery(connString, sql));
        }

        public static DataTable ExecDataTableQuery(string connString, string sql, IDbDataParameter[] parms)
        {
            return FirstTable(ExecDataSetQuery(connString, sql, parms));
        }

        public static DataSet TranExecDataSetQuery(IDbTransaction tran, string sql)
        {
            return TranExecDataSetQuery(tran, sql, null);
        }

        public static DataSet TranExecDataSetQuery(IDbTransaction tran, string sql, IDbDataParameter[] parms)
        {
            return Fill(CreateCommand(tran.Connection, tran, sql, CommandType.Text, parms));
        }

        public static DataTable TranExecDataTableQuery(IDbTransaction tran, string sql)
        {
            return FirstTable(TranExecDataSetQuery(tran, sql));
        }

        public static DataTable TranExecDataTableQuery(IDbTransaction tran, string sql, IDbDataParameter[] parms)
        {
            return FirstTable(TranExecDataSetQuery(tran, sql, parms));
        }

        public static T ExecuteScalar<T>(string connString, string sql)
        {
            return ExecuteScalar<T>(connString, sql, null);
        }

        public static T ExecuteScalar<T>(string connString, string sql, IDbDataParameter[] parms)
        {
            IDbConnection conn = GetConn(connString);
            try
            {
                IDbCommand cmd = CreateCommand(conn, null, sql, CommandType.Text, parms);
                object value = cmd.ExecuteScalar();
                cmd.Parameters.Clear();
                return ToValue<T>(value);
            }
            finally
            {
                Close(conn);
            }
        }

        public static T TranExecuteScalar<T>(IDbTransaction tran, string sql)
        {
            return ToValue<T>(CreateCommand(tran.Connection, tran, sql, CommandType.Text, null).ExecuteScalar());
        }
        #endregion

        #region 存储过程
        public static DataSet RunProc(string connString, IDbDataParameter[] parms, string procName)
        {
            return Query(connString, procName, CommandType.StoredProcedure, parms);
        }

        public static DataSet RunProc(IDbConnection conn, IDbDataParameter[] parms, string procName, bool closeConn)
        {
            try
            {
                return Fill(CreateCommand(conn, null, procName, CommandType.StoredProcedure, parms));
            }
            finally
            {
                if (closeConn) Close(conn);
            }
        }

        /// <summary>
        /// 执行过程，返回读取器（调用方读完后关闭连接）
        /// </summary>
        public static void RunProc(IDbConnection conn, string procName, IDbDataParameter[] parms, ref IDataReader rdr)
        {
            rdr = CreateCommand(conn, null, procName, CommandType.StoredProcedure, parms).ExecuteReader();
        }

        public static DataSet RunProc(IDbConnection conn, string procName, IDbDataParameter[] parms, string[] outNames, out string[] outValues, bool closeConn)
        {
            try
            {
                DataSet ds = RunProc(conn, parms, procName, false);
                outValues = OutValues(parms, outNames);
                return ds;
            }
            finally
            {
                if (closeConn) Close(conn);
            }
        }

        public static DataSet RunProc<T>(IDbConnection conn, string procName, IDbDataParameter[] parms, string[] outNames, ref T[] outValues, bool closeConn)
        {
            string[] values;
            DataSet ds = RunProc(conn, procName, parms, outNames, out values, closeConn);
            outValues = Array.ConvertAll(values, v => (T)(object)v);
            return ds;
        }

        public static DataSet TranRunProc(string procName, IDbDataParameter[] parms, IDbTransaction tran)
        {
            return Fill(CreateCommand(tran.Connection, tran, procName, CommandType.StoredProcedure, parms));
        }

        public static DataSet TranRunProc(string procName, IDbTransaction tran, IDbDataParameter[] parms)
        {
            return TranRunProc(procName, parms, tran);
        }

        public static DataSet TranRunProc(string procName, IDbDataParameter[] parms, IDbTransaction tran, string[] outNames, out string[] outValues)
        {
            DataSet ds = TranRunProc(procName, parms, tran);
            outValues = OutValues(parms, outNames);
            return ds;
        }

        public static DataSet TranRunProc<T>(string procName, IDbDataParameter[] parms, IDbTransaction tran, string[] outNames, ref T[] outValues)
        {
            string[] values;
            DataSet ds = TranRunProc(procName, parms, tran, outNames, out values);
            outValues = Array.ConvertAll(values, v => (T)(object)v);
            return ds;
        }

        /// <summary>
        /// 执行过程，返回一个输出参数的值
        /// </summary>
        public static string TranRunProc(string procName, IDbTransaction tran, IDbDataParameter[] parms, string outName)
        {
            string[] values;
            TranRunProc(procName, parms, tran, new string[] { outName }, out values);
            return values[0];
        }
        #endregion
    }
}
