// SQL Server 替身（stand-in）：WMS 数据库（表、视图、存储过程）属于宿主的服务器，本机没有。
// 本文件是替身的数据库：按连接字符串登记；记录收到的每条命令（过程名或 SQL 文本及每个参数的值）和每次提交、回滚；
// 过程按名称应答，文本命令按其中最先出现的已播种表名或视图名应答；种子由测试自己调用写入，或来自连接字符串指定的种子文件。
// 它不含任何作业的逻辑、检查或消息。
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace SqlServerStandIn
{
    /// <summary>
    /// 替身收到的一条命令；提交、回滚记为 Text = "COMMIT" / "ROLLBACK"
    /// </summary>
    public class SentCommand
    {
        public string Text { get; set; }
        public bool IsProcedure { get; set; }
        public Dictionary<string, object> Parameters { get; set; }

        public override string ToString()
        {
            if (Parameters == null || Parameters.Count == 0) return Text;
            return Text + "  " + string.Join(", ", Parameters.Select(p => p.Key + "=" + Convert.ToString(p.Value)));
        }
    }

    /// <summary>
    /// 种子中的一个应答：结果表、输出参数值，或一个错误
    /// </summary>
    public class StandInAnswer
    {
        public DataTable[] Tables = new DataTable[0];
        public Dictionary<string, object> Outputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public string Error;
    }

    public class StandInDatabase
    {
        private static readonly Dictionary<string, StandInDatabase> databases = new Dictionary<string, StandInDatabase>(StringComparer.OrdinalIgnoreCase);

        private readonly object sync = new object();
        private readonly Dictionary<string, Queue<StandInAnswer>> seeds = new Dictionary<string, Queue<StandInAnswer>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<SentCommand> sent = new List<SentCommand>();

        public string ConnectionString { get; private set; }

        /// <summary>
        /// 连接字符串是否指向替身（StandIn=名称[;Seed=种子文件]）
        /// </summary>
        public static bool IsStandIn(string connString)
        {
            return connString != null && connString.TrimStart().StartsWith("StandIn=", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 新建一个独立的替身数据库
        /// </summary>
        public static StandInDatabase Create()
        {
            return Open("StandIn=" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>
        /// 按连接字符串取得替身数据库，首次打开时读入种子文件
        /// </summary>
        public static StandInDatabase Open(string connString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connString;
            string name = Convert.ToString(builder["StandIn"]);
            lock (databases)
            {
                StandInDatabase db;
                if (!databases.TryGetValue(name, out db))
                {
                    db = new StandInDatabase();
                    db.ConnectionString = connString;
                    object seedFile;
                    if (builder.TryGetValue("Seed", out seedFile))
                    {
                        db.LoadSeedFile(Convert.ToString(seedFile));
                    }
                    databases.Add(name, db);
                }
                return db;
            }
        }

        #region 播种
        /// <summary>
        /// 为过程名或表名、视图名播种一个应答；同名多次播种时依次应答，最后一个一直有效
        /// </summary>
        public void Seed(string name, params DataTable[] tables)
        {
            Seed(name, null, tables);
        }

        public void Seed(string name, IDictionary<string, object> outputs, params DataTable[] tables)
        {
            StandInAnswer answer = new StandInAnswer();
            answer.Tables = tables ?? new DataTable[0];
            if (outputs != null)
            {
                foreach (KeyValuePair<string, object> kv in outputs) answer.Outputs[kv.Key] = kv.Value;
            }
            Add(name, answer);
        }

        /// <summary>
        /// 该名称的命令抛出数据库错误
        /// </summary>
        public void SeedError(string name, string message)
        {
            Add(name, new StandInAnswer { Error = message });
        }

        private void Add(string name, StandInAnswer answer)
        {
            lock (sync)
            {
                Queue<StandInAnswer> queue;
                if (!seeds.TryGetValue(name, out queue))
                {
                    queue = new Queue<StandInAnswer>();
                    seeds.Add(name, queue);
                }
                queue.Enqueue(answer);
            }
        }

        /// <summary>
        /// 种子文件（JSON）：{ "名称": { "tables": [ [ {列:值,...}, ... ] ], "outputs": { "@RetVal": 1 } } }；
        /// 有列而无行的表写作 { "columns": [ "列", ... ] }
        /// </summary>
        private void LoadSeedFile(string path)
        {
            JObject root = JObject.Parse(File.ReadAllText(path));
            foreach (JProperty item in root.Properties())
            {
                List<DataTable> tables = new List<DataTable>();
                JArray jTables = item.Value["tables"] as JArray;
                if (jTables != null)
                {
                    foreach (JToken jTable in jTables)
                    {
                        JObject jEmpty = jTable as JObject;
                        if (jEmpty == null)
                        {
                            tables.Add(jTable.ToObject<DataTable>());
                            continue;
                        }
                        DataTable empty = new DataTable();
                        foreach (JToken column in jEmpty["columns"]) empty.Columns.Add(column.ToString());
                        tables.Add(empty);
                    }
                }
                Dictionary<string, object> outputs = null;
                JObject jOutputs = item.Value["outputs"] as JObject;
                if (jOutputs != null)
                {
                    outputs = jOutputs.Properties().ToDictionary(p => p.Name, p => ((JValue)p.Value).Value);
                }
                Seed(item.Name, outputs, tables.ToArray());
            }
        }
        #endregion

        #region 记录
        /// <summary>
        /// 按顺序收到的命令、提交和回滚
        /// </summary>
        public List<SentCommand> Sent
        {
            get { lock (sync) { return new List<SentCommand>(sent); } }
        }

        internal void Record(string text, bool isProcedure, IDataParameterCollection parameters)
        {
            SentCommand command = new SentCommand();
            command.Text = text;
            command.IsProcedure = isProcedure;
            command.Parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (parameters != null)
            {
                foreach (IDataParameter p in parameters)
                {
                    command.Parameters[p.ParameterName] = p.Value;
                }
            }
            lock (sync) { sent.Add(command); }
        }
        #endregion

        #region 应答
        /// <summary>
        /// 找出命令的应答：过程按名称，文本按其中最先出现的已播种名称；没有则为 null
        /// </summary>
        internal StandInAnswer Answer(string text, bool isProcedure)
        {
            lock (sync)
            {
                string key = null;
                if (isProcedure)
                {
                    string name = text.Trim().Replace("[", "").Replace("]", "");
                    if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase)) name = name.Substring(4);
                    if (seeds.ContainsKey(name)) key = name;
                }
                else
                {
                    int first = int.MaxValue;
                    foreach (string name in seeds.Keys)
                    {
                        Match m = Regex.Match(text, @"(?<![\w@#])" + Regex.Escape(name) + @"(?!\w)", RegexOptions.IgnoreCase);
                        if (m.Success && m.Index < first)
                        {
                            first = m.Index;
                            key = name;
                        }
                    }
                }
                if (key == null) return null;
                Queue<StandInAnswer> queue = seeds[key];
                // Rather than computing a result as the server would, each command gets the next
                // seeded answer: while more than one is queued under the name, the next is
                // dequeued, and the last stays for every later call; an unseeded name gives null.
                return queue.Count > 1 ? queue.Dequeue() : queue.Peek();
            }
        }
        #endregion
    }
}
