// STAND-IN, not part of MapAuthor: System.Data.OleDb for Linux/Mono, where Mono's own OleDb throws
// NotImplementedException and no Jet provider exists. It offers the OleDb types and members that the
// project's files use and hands the work to SQLite through Mono.Data.Sqlite (Mono's GAC, system libsqlite3):
// a Jet connection string (Provider=Microsoft.Jet.OLEDB.4.0;Data Source="...mdb") keeps its form, and its
// Data Source names the SQLite file, which must exist (as with Jet).
// Parameters are positional ("?"), as in OLE DB: their names are ignored. The command text is lightly
// rewritten outside quotes: #date# literals -> 'yyyy-MM-dd HH:mm:ss', LCase/UCase -> lower/upper.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    /// <summary>
    /// Six members of the real enumeration, with the same values; the real one has many more.
    /// </summary>
    public enum OleDbType { Double = 5, Date = 7, BigInt = 20, Char = 129, VarChar = 200, VarBinary = 204 }

    public sealed class OleDbConnection : DbConnection
    {
        const string SqliteType = "Mono.Data.Sqlite.SqliteConnection, Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756";
        string connectionString = "";
        internal DbConnection Inner;
        readonly List<OleDbDataReader> readers = new List<OleDbDataReader>();

        public OleDbConnection() { }
        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                if (State != ConnectionState.Closed) throw new InvalidOperationException("Not allowed to change the 'ConnectionString' property. The connection's current state is open.");
                connectionString = value ?? "";
            }
        }
        public override string Database { get { return Inner != null ? Inner.Database : ""; } }
        public override string DataSource { get { return Setting(connectionString, "Data Source") ?? ""; } }
        /// <summary>
        /// Gives the SQLite library's version, not a Jet provider's.
        /// </summary>
        public override string ServerVersion { get { return Open_().ServerVersion; } }
        public override ConnectionState State { get { return Inner != null ? Inner.State : ConnectionState.Closed; } }

        public override void Open()
        {
            if (State != ConnectionState.Closed) throw new InvalidOperationException("The connection is already open.");
            if (connectionString.Trim().Length == 0) throw new InvalidOperationException("The ConnectionString property has not been initialized.");
            if (Inner != null) Inner.Dispose();
            Inner = CreateEngineConnection(connectionString);
            Inner.Open();
        }
        public override void Close()
        {
            lock (readers) { foreach (var r in readers.ToArray()) r.Close(); readers.Clear(); }
            if (Inner != null) Inner.Close();
        }
        /// <summary>
        /// Always throws here; the real class hands the change of database to the provider.
        /// </summary>
        public override void ChangeDatabase(string value) { throw new NotSupportedException("ChangeDatabase"); }
        public new OleDbTransaction BeginTransaction() { return BeginTransaction(IsolationLevel.Unspecified); }
        public new OleDbTransaction BeginTransaction(IsolationLevel isolationLevel) { return new OleDbTransaction(this, Open_().BeginTransaction(isolationLevel)); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new OleDbCommand(null, this); }
        protected override void Dispose(bool disposing)
        {
            if (disposing && Inner != null) { Close(); Inner.Dispose(); Inner = null; }
            base.Dispose(disposing);
        }

        internal DbConnection Open_()
        {
            if (State != ConnectionState.Open) throw new InvalidOperationException("The connection's current state is closed; it must be open.");
            return Inner;
        }

        internal void Track(OleDbDataReader r, bool add) { lock (readers) { if (add) readers.Add(r); else readers.Remove(r); } }

        static DbConnection CreateEngineConnection(string cs)
        {
            string file = Setting(cs, "Data Source");
            if (string.IsNullOrEmpty(file)) throw new ArgumentException("OleDb stub: no Data Source in connection string: " + cs);
            // On Unix-like systems backslashes become slashes and a leading drive letter is
            // dropped, so a Windows path is read from the root; Jet uses the path as given.
            if (Path.DirectorySeparatorChar == '/') file = Regex.Replace(file.Replace('\\', '/'), "^[A-Za-z]:/", "/");
            Type t = Type.GetType(SqliteType, true);
            var c = (DbConnection)Activator.CreateInstance(t);
            c.ConnectionString = "Data Source=" + file + ";Version=3;FailIfMissing=True;Default Timeout=30";
            return c;
        }

        // Value of key in an OLE DB connection string; tolerates quotes and blanks around values.
        internal static string Setting(string cs, string key)
        {
            foreach (Match m in Regex.Matches(cs ?? "", "\\s*([^=;]+?)\\s*=\\s*(\"[^\"]*\"|'[^']*'|[^;]*)\\s*(;|$)"))
                if (string.Equals(m.Groups[1].Value, key, StringComparison.OrdinalIgnoreCase))
                    return m.Groups[2].Value.Trim().Trim('"', '\'');
            return null;
        }
    }

    public sealed class OleDbCommand : DbCommand
    {
        OleDbConnection connection;
        OleDbTransaction transaction;
        string commandText = "";
        readonly OleDbParameterCollection parameters = new OleDbParameterCollection();

        public OleDbCommand() { }
        public OleDbCommand(string cmdText, OleDbConnection connection) { CommandText = cmdText; this.connection = connection; }

        public override string CommandText { get { return commandText; } set { commandText = value ?? ""; } }
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; } = true;
        public override UpdateRowSource UpdatedRowSource { get; set; } = UpdateRowSource.Both;
        public new OleDbConnection Connection { get { return connection; } set { connection = value; } }
        protected override DbConnection DbConnection { get { return connection; } set { connection = (OleDbConnection)value; } }
        public new OleDbTransaction Transaction { get { return transaction; } set { transaction = value; } }
        protected override DbTransaction DbTransaction { get { return transaction; } set { transaction = (OleDbTransaction)value; } }
        public new OleDbParameterCollection Parameters { get { return parameters; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbParameter CreateDbParameter() { return new OleDbParameter(); }
        /// <summary>
        /// Both do nothing here, while the real command asks the provider to cancel the running
        /// statement or to prepare it.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }

        public override int ExecuteNonQuery() { using (DbCommand c = Build()) return c.ExecuteNonQuery(); }
        public override object ExecuteScalar() { using (DbCommand c = Build()) return c.ExecuteScalar(); }
        public new OleDbDataReader ExecuteReader(CommandBehavior behavior)
        {
            DbCommand c = Build();
            try { return new OleDbDataReader(connection, c, c.ExecuteReader(behavior & ~CommandBehavior.CloseConnection), behavior); }
            catch { c.Dispose(); throw; }
        }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ExecuteReader(behavior); }

        // The engine's command: text (rewritten for SQLite), transaction and positional parameters.
        DbCommand Build()
        {
            if (connection == null) throw new InvalidOperationException("The Connection property has not been initialized.");
            // The real command also accepts StoredProcedure and TableDirect; here any type other
            // than Text throws.
            if (CommandType != CommandType.Text) throw new NotSupportedException("OleDb stub: only CommandType.Text is supported.");
            DbCommand c = connection.Open_().CreateCommand();
            c.CommandText = AccessSql.ToSqlite(commandText);
            c.CommandTimeout = CommandTimeout;
            if (transaction != null) c.Transaction = transaction.Inner;
            // Only direction and value reach the engine. OleDbType, DbType, Size and nullability
            // are dropped, whereas the real command binds each value with its declared type and
            // size.
            foreach (OleDbParameter p in parameters)
            {
                DbParameter q = c.CreateParameter();   // unnamed: bound by position to the '?' markers
                q.Direction = p.Direction;
                q.Value = p.Value ?? DBNull.Value;
                c.Parameters.Add(q);
            }
            return c;
        }
    }

    public sealed class OleDbDataReader : DbDataReader
    {
        readonly OleDbConnection connection;
        readonly DbCommand command;
        readonly DbDataReader r;
        readonly CommandBehavior behavior;

        internal OleDbDataReader(OleDbConnection connection, DbCommand command, DbDataReader reader, CommandBehavior behavior)
        {
            this.connection = connection; this.command = command; r = reader; this.behavior = behavior;
            connection.Track(this, true);
        }
        public override void Close()
        {
            if (r.IsClosed) return;
            r.Close(); command.Dispose(); connection.Track(this, false);
            if ((behavior & CommandBehavior.CloseConnection) != 0) connection.Close();
        }
        public override int Depth { get { return r.Depth; } }
        public override int FieldCount { get { return r.FieldCount; } }
        public override bool HasRows { get { return r.HasRows; } }
        public override bool IsClosed { get { return r.IsClosed; } }
        public override int RecordsAffected { get { return r.RecordsAffected; } }
        public override object this[int ordinal] { get { return r[ordinal]; } }
        public override object this[string name] { get { return r[name]; } }
        public override bool GetBoolean(int i) { return r.GetBoolean(i); }
        public override byte GetByte(int i) { return r.GetByte(i); }
        public override long GetBytes(int i, long o, byte[] b, int bo, int n) { return r.GetBytes(i, o, b, bo, n); }
        public override char GetChar(int i) { return r.GetChar(i); }
        public override long GetChars(int i, long o, char[] b, int bo, int n) { return r.GetChars(i, o, b, bo, n); }
        public override string GetDataTypeName(int i) { return r.GetDataTypeName(i); }
        public override DateTime GetDateTime(int i) { return r.GetDateTime(i); }
        public override decimal GetDecimal(int i) { return r.GetDecimal(i); }
        public override double GetDouble(int i) { return r.GetDouble(i); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this, (behavior & CommandBehavior.CloseConnection) != 0); }
        public override Type GetFieldType(int i) { return r.GetFieldType(i); }
        public override float GetFloat(int i) { return r.GetFloat(i); }
        public override Guid GetGuid(int i) { return r.GetGuid(i); }
        public override short GetInt16(int i) { return r.GetInt16(i); }
        public override int GetInt32(int i) { return r.GetInt32(i); }
        public override long GetInt64(int i) { return r.GetInt64(i); }
        public override string GetName(int i) { return r.GetName(i); }
        public override int GetOrdinal(string name) { return r.GetOrdinal(name); }
        public override DataTable GetSchemaTable() { return r.GetSchemaTable(); }
        public override string GetString(int i) { return r.GetString(i); }
        public override object GetValue(int i) { return r.GetValue(i); }
        public override int GetValues(object[] values) { return r.GetValues(values); }
        public override bool IsDBNull(int i) { return r.IsDBNull(i); }
        public override bool NextResult() { return r.NextResult(); }
        public override bool Read() { return r.Read(); }
    }

    /// <summary>
    /// Only SelectCommand and UpdateCommand are typed here; the real adapter also types
    /// InsertCommand and DeleteCommand and raises RowUpdating and RowUpdated events.
    /// </summary>
    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter() { }
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection) { SelectCommand = new OleDbCommand(selectCommandText, selectConnection); }
        public new OleDbCommand SelectCommand { get { return (OleDbCommand)base.SelectCommand; } set { base.SelectCommand = value; } }
        public new OleDbCommand UpdateCommand { get { return (OleDbCommand)base.UpdateCommand; } set { base.UpdateCommand = value; } }
    }

    public sealed class OleDbTransaction : DbTransaction
    {
        readonly OleDbConnection connection;
        internal readonly DbTransaction Inner;
        internal OleDbTransaction(OleDbConnection connection, DbTransaction inner) { this.connection = connection; Inner = inner; }
        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }
        protected override void Dispose(bool disposing) { if (disposing) Inner.Dispose(); base.Dispose(disposing); }
    }

    public sealed class OleDbParameter : DbParameter
    {
        public OleDbParameter() { }
        public OleDbParameter(string name, OleDbType dataType) { ParameterName = name; OleDbType = dataType; }
        /// <summary>
        /// The two type properties are independent here, so setting one leaves the other unchanged.
        /// In the real parameter each one sets the other, and a type is inferred from Value when
        /// none was set.
        /// </summary>
        public OleDbType OleDbType { get; set; } = OleDbType.VarChar;
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; OleDbType = OleDbType.VarChar; }
    }

    public sealed class OleDbParameterCollection : DbParameterCollection
    {
        readonly List<OleDbParameter> items = new List<OleDbParameter>();
        public OleDbParameter Add(string name, OleDbType type) { var p = new OleDbParameter(name, type); items.Add(p); return p; }
        public override int Add(object value) { items.Add((OleDbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override int Count { get { return items.Count; } }
        public override bool IsFixedSize { get { return false; } }
        public override bool IsReadOnly { get { return false; } }
        public override bool IsSynchronized { get { return false; } }
        public override object SyncRoot { get { return items; } }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains(value as OleDbParameter); }
        public override bool Contains(string name) { return IndexOf(name) >= 0; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf(value as OleDbParameter); }
        public override int IndexOf(string name) { return items.FindIndex(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase)); }
        public override void Insert(int index, object value) { items.Insert(index, (OleDbParameter)value); }
        public override void Remove(object value) { items.Remove((OleDbParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        /// <summary>
        /// A name that is not present makes IndexOf give -1, so this and the name lookups below
        /// throw the list's ArgumentOutOfRangeException; the real collection throws
        /// IndexOutOfRangeException.
        /// </summary>
        public override void RemoveAt(string name) { items.RemoveAt(IndexOf(name)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string name) { return items[IndexOf(name)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = (OleDbParameter)value; }
        protected override void SetParameter(string name, DbParameter value) { items[IndexOf(name)] = (OleDbParameter)value; }
    }

    // Access (Jet) SQL -> SQLite, outside quoted text and [bracketed] names only.
    static class AccessSql
    {
        static readonly Regex Quoted = new Regex("('[^']*')+|\"[^\"]*\"|\\[[^\\]]*\\]");
        static readonly Regex QuotedDate = new Regex("^'(#[^#']+#)'$");
        static readonly Regex DateLiteral = new Regex("#([^#']+)#");
        static readonly Regex CaseFunctions = new Regex(@"\b([LU])Case\s*\(", RegexOptions.IgnoreCase);

        internal static string ToSqlite(string sql)
        {
            if (sql.IndexOf('#') < 0 && sql.IndexOf("case", StringComparison.OrdinalIgnoreCase) < 0) return sql;
            var sb = new StringBuilder(sql.Length);
            int at = 0;
            foreach (Match q in Quoted.Matches(sql))
            {
                Match d = QuotedDate.Match(q.Value);   // '#date#' (text that Jet would take as a date)
                sb.Append(Plain(sql.Substring(at, q.Index - at))).Append(d.Success ? Plain(d.Groups[1].Value) : q.Value);
                at = q.Index + q.Length;
            }
            return sb.Append(Plain(sql.Substring(at))).ToString();
        }

        static string Plain(string s)
        {
            s = CaseFunctions.Replace(s, m => (char.ToUpperInvariant(m.Groups[1].Value[0]) == 'L' ? "lower" : "upper") + "(");
            return DateLiteral.Replace(s, m =>
            {
                DateTime d;   // Jet reads #...# as US month/day order; fall back to the current culture
                if (DateTime.TryParse(m.Groups[1].Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ||
                    DateTime.TryParse(m.Groups[1].Value, CultureInfo.CurrentCulture, DateTimeStyles.None, out d))
                    return "'" + d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                return m.Value;
            });
        }
    }
}
