// SQL Server 替身（stand-in）：ADO.NET 连接、命令、事务。本机没有 SQL Server，DataAccess 把替身的连接字符串交给这里。
// 命令记录到 StandInDatabase，并以其种子应答：结果表、输出参数值，非查询的受影响行数为应答第一张表的行数；没有种子则无行、0 行、输出参数保持原值。
using System;
using System.Collections;
using System.Data;
using System.Linq;

namespace SqlServerStandIn
{
    public class StandInConnection : IDbConnection
    {
        private ConnectionState state = ConnectionState.Closed;

        public StandInConnection(string connString)
        {
            ConnectionString = connString;
            Database = StandInDatabase.Open(connString);
        }

        public StandInDatabase Database { get; private set; }
        public string ConnectionString { get; set; }
        /// <summary>
        /// Always 0 here, whereas SqlConnection reports the connection string's timeout, which is
        /// 15 seconds by default.
        /// </summary>
        public int ConnectionTimeout { get { return 0; } }
        string IDbConnection.Database { get { return "StandIn"; } }
        public ConnectionState State { get { return state; } }

        public IDbTransaction BeginTransaction() { return BeginTransaction(IsolationLevel.ReadCommitted); }
        /// <summary>
        /// Unlike SqlConnection, this works on a closed connection, and commands never check their
        /// Transaction, whereas SqlCommand throws if a pending local transaction is not assigned to
        /// it.
        /// </summary>
        public IDbTransaction BeginTransaction(IsolationLevel il) { return new StandInTransaction(this, il); }
        public void ChangeDatabase(string databaseName) { }
        /// <summary>
        /// Only flips the state and contacts no server; ChangeDatabase above likewise does nothing
        /// instead of switching database.
        /// </summary>
        public void Open() { state = ConnectionState.Open; }
        public void Close() { state = ConnectionState.Closed; }
        public IDbCommand CreateCommand() { return new StandInCommand { Connection = this }; }
        public void Dispose() { Close(); }
    }

    public class StandInTransaction : IDbTransaction
    {
        private readonly StandInConnection connection;
        private bool completed;

        public StandInTransaction(StandInConnection connection, IsolationLevel il)
        {
            this.connection = connection;
            IsolationLevel = il;
        }

        public IDbConnection Connection { get { return completed ? null : connection; } }
        public IsolationLevel IsolationLevel { get; private set; }

        public void Commit() { Complete("COMMIT"); }
        public void Rollback() { Complete("ROLLBACK"); }

        private void Complete(string text)
        {
            if (completed) throw new InvalidOperationException("This SqlTransaction has completed; it is no longer usable.");
            completed = true;
            connection.Database.Record(text, false, null);
        }

        public void Dispose()
        {
            if (!completed && connection.State == ConnectionState.Open) Rollback();
        }
    }

    public class StandInParameters : ArrayList, IDataParameterCollection
    {
        public object this[string parameterName]
        {
            get { return this[IndexOf(parameterName)]; }
            set { this[IndexOf(parameterName)] = value; }
        }

        public bool Contains(string parameterName) { return IndexOf(parameterName) >= 0; }

        public int IndexOf(string parameterName)
        {
            for (int i = 0; i < Count; i++)
            {
                if (string.Equals(((IDataParameter)this[i]).ParameterName, parameterName, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        public void RemoveAt(string parameterName) { RemoveAt(IndexOf(parameterName)); }
    }

    public class StandInCommand : IDbCommand
    {
        private readonly StandInParameters parameters = new StandInParameters();

        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public CommandType CommandType { get; set; }
        public IDbConnection Connection { get; set; }
        public IDataParameterCollection Parameters { get { return parameters; } }
        public IDbTransaction Transaction { get; set; }
        public UpdateRowSource UpdatedRowSource { get; set; }

        public void Cancel() { }
        public IDbDataParameter CreateParameter() { return new System.Data.SqlClient.SqlParameter(); }
        public void Prepare() { }
        public void Dispose() { }

        /// <summary>
        /// 记录命令，取得应答，写回输出参数；应答为错误时抛出
        /// </summary>
        private StandInAnswer Run()
        {
            StandInConnection conn = Connection as StandInConnection;
            if (conn == null || conn.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("ExecuteReader requires an open and available Connection. The connection's current state is closed.");
            }
            bool isProcedure = CommandType == CommandType.StoredProcedure;
            conn.Database.Record(CommandText, isProcedure, parameters);
            StandInAnswer answer = conn.Database.Answer(CommandText, isProcedure);
            if (answer == null) return new StandInAnswer();
            if (answer.Error != null) throw new DataException(answer.Error);
            foreach (IDataParameter p in parameters)
            {
                object value;
                if (p.Direction != ParameterDirection.Input && answer.Outputs.TryGetValue(p.ParameterName, out value))
                {
                    p.Value = value;
                }
            }
            return answer;
        }

        public int ExecuteNonQuery()
        {
            StandInAnswer answer = Run();
            return answer.Tables.Length > 0 ? answer.Tables[0].Rows.Count : 0;
        }

        public IDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }

        /// <summary>
        /// behavior is ignored, so CommandBehavior.CloseConnection does not close the connection
        /// when the reader closes, unlike a SqlCommand reader.
        /// </summary>
        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            StandInAnswer answer = Run();
            DataTable[] tables = answer.Tables.Select(t => t.Copy()).ToArray();
            if (tables.Length == 0) tables = new DataTable[] { new DataTable() };
            return new DataTableReader(tables);
        }

        public object ExecuteScalar()
        {
            StandInAnswer answer = Run();
            if (answer.Tables.Length == 0 || answer.Tables[0].Rows.Count == 0 || answer.Tables[0].Columns.Count == 0) return null;
            return answer.Tables[0].Rows[0][0];
        }
    }
}
