/*
 * Wraps one OleDbConnection and gives callers query, statement and parameterized-command helpers
 * on top of it. The pool calls Connect before handing an instance out, which loads connString into
 * the initially empty OleDbConnection. After that, getConnection keeps the connection usable by
 * reopening it when it is closed, broken or flagged through ErrorFlag. openQuery and execSQL are
 * the main paths: both go through getConnection, and on failure they rebuild or drop the
 * connection, log, and return null or false. execSQL also asks ConnectionPool to flag every
 * main-pool connection. Parameterized writes follow StartCommand, then AddParameter calls, then
 * CommitCommand.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;
using GarsaLix;
using QuasaVia;

namespace QuasaVia
{
	/// <summary>
	/// Summary description for DBConnection.
	/// </summary>
	public class DBConnection
	{
		private string connString = "";
		/// <summary>
		/// Session id of the current holder, set by ConnectionPool; 0 means free.
		/// </summary>
		public int	InUse = 0;
		/// <summary>
		/// A value of 1 makes the next getConnection close, dispose and reopen the connection, then
		/// reset this to 0.
		/// </summary>
		public int	ErrorFlag = 0;
		/// <summary>
		/// Stamped by several helpers and read by getMinutesConnected.
		/// </summary>
		public DateTime connectDT = DateTime.Now;
		public string SchemaPrefix = "";
		/// <summary>
		/// Updated by execSQL and openQuery; ConnectionPool treats an open connection untouched for
		/// over 40 minutes as reusable.
		/// </summary>
		public DateTime LastAccessed = DateTime.Now;
		public static string Version = "2011-04-19-1 ";
		/// <summary>
		/// Created without a connection string; Connect supplies one when the connection is closed.
		/// </summary>
		private OleDbConnection oleDbConnection = new OleDbConnection();
		/// <summary>
		/// Built by StartCommand and filled by the AddParameter methods before CommitCommand runs
		/// it.
		/// </summary>
		private OleDbCommand updateCommand;
		string webConfigFile = ""; 

		public DBConnection(string connstring, string webconfig)
		{ 
			LastAccessed = DateTime.Now;
			connString = connstring;
			webConfigFile = webconfig;
		}


		/// <summary>
		/// Qualifies a table name with SchemaPrefix when one is set: prefix "s" and table "t" give
		/// "s.t", while an empty prefix gives "t".
		/// </summary>
		public string getSchemaTable(string table)
		{
			StringBuilder sb = new StringBuilder(SchemaPrefix);
			if (SchemaPrefix.Length > 0)
			{
				sb.Append(".");
			}
			sb.Append(table);
			return sb.ToString();
		}


		public ConnectionState ConnState
		{
			get
			{
				return oleDbConnection.State ;
			}

		}


		/// <summary>
		/// Probe used by ConnectionPool: true only when the connection is already open and sql runs
		/// to completion; any exception yields false.
		/// </summary>
		public bool checkConn(string sql)
		{
			try
			{
				if (oleDbConnection == null)
					return false;
				if (oleDbConnection.State != ConnectionState.Open)
					return false;
				if (oleDbConnection.State == ConnectionState.Closed)
				{
					oleDbConnection.Open();
				}
				OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter();
				OleDbCommand oleDbCommand = new
					OleDbCommand(sql, oleDbConnection);
				oleDbDataAdapter.SelectCommand =
					oleDbCommand;
				// Fills the dataset.
				DataSet dataSet = new
					DataSet();
				oleDbDataAdapter.Fill(dataSet);
				oleDbCommand.Dispose();
				oleDbDataAdapter.Dispose();
				return true;
			}
			catch(Exception )
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the live connection, rebuilding it when it is null, flagged by ErrorFlag, or in
		/// a state other than Open or Closed. On any failure it logs and returns null, which makes
		/// the caller's command fail inside the caller's own try.
		/// </summary>
		public OleDbConnection getConnection()
		{
			try
			{
				if (oleDbConnection == null)
				{
					oleDbConnection = new
						OleDbConnection(connString );
					oleDbConnection.Open();
				}
				if (ErrorFlag == 1)
				{
 
					// Close errors are ignored because the object is disposed and replaced right
					// after.
					try
					{ 
						oleDbConnection.Close();
					}
					catch (Exception ) {}
					oleDbConnection.Dispose();
					oleDbConnection=null;
					ErrorFlag = 0;
					oleDbConnection = new
						OleDbConnection(connString );
					oleDbConnection.Open();
				}

				if (oleDbConnection.State == ConnectionState.Open)
					return oleDbConnection;
				// A closed connection is reopened in place; other states, such as Broken, get a
				// new object.
				if(oleDbConnection.State == ConnectionState.Closed)
					oleDbConnection.Open();
				else
				{
					oleDbConnection.Dispose();
					oleDbConnection = new
						OleDbConnection(connString );
					oleDbConnection.Open(); 
				}
				return oleDbConnection;
			}
			catch (Exception e)
			{
				GarsaLix.GARLERALogger.LogError("DBConnection.getConnection", e,Version+connString);
				return null;
			}
		}

		public void addSchemaTable(StringBuilder sb, string table)
		{
			sb.Append(getSchemaTable(table));
		}

		/// <summary>
		/// If Close throws, including when the connection is null, a fresh OleDbConnection without
		/// a connection string takes its place, and Connect supplies the string again.
		/// </summary>
		public void Disconnect()
		{
			try{oleDbConnection.Close();}
			catch(Exception)
			{
				oleDbConnection = null;
				oleDbConnection = new OleDbConnection();
							}
		}

 	
		/// <summary>
		/// Uses TimeSpan.Minutes, the minutes part only: 75 minutes since connectDT gives 15.
		/// </summary>
		public int getMinutesConnected()
		{
			DateTime dt = DateTime.Now;
			TimeSpan ts = dt.Subtract( connectDT );
			return ts.Minutes;
		}

       /// <summary>
       /// Same repair steps as getConnection but without the ErrorFlag check, and it sets the
       /// connection string before reopening a closed connection; on failure it logs and returns
       /// false instead of throwing.
       /// </summary>
       public bool Connect()
		{
			try
			{ 
				if (oleDbConnection == null)
				{
					oleDbConnection = new
					OleDbConnection(connString );
					oleDbConnection.Open();
					return true;
				}
				if (oleDbConnection.State == ConnectionState.Open)
					return true;
				if(oleDbConnection.State == ConnectionState.Closed)
				{
					oleDbConnection.ConnectionString = connString;
					oleDbConnection.Open();
				}
				else
				{
					oleDbConnection.Dispose();
					oleDbConnection = new
						OleDbConnection(connString );
					oleDbConnection.Open(); 
				}

				return true;
			}
			catch (Exception e)
			{
				GarsaLix.GARLERALogger.LogError("DBConnection.Connect", e,Version+connString);
				return false;
			}
		}

		/// <summary>
		/// Runs sql to load the data, then FillSchema with SchemaType.Source returns the tables'
		/// schema as the data source reports it; returns null on failure.
		/// </summary>
		public DataTable[] OpenSchema(string sql)
		{
			try
			{
				Connect();
				connectDT = DateTime.Now;
				OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter();
				OleDbCommand oleDbCommand = new OleDbCommand(sql, this.getConnection() );
				oleDbDataAdapter.SelectCommand = oleDbCommand;
				// Fills the dataset.
				DataSet dataSet = new DataSet();
				oleDbDataAdapter.Fill(dataSet);

				DataTable[] schemaTable = oleDbDataAdapter.FillSchema(dataSet, SchemaType.Source );

				return schemaTable;
			}
			catch(Exception e)
			{ 
				GarsaLix.GARLERALogger.LogError("DBConnection.OpenSchema", e,Version+sql);
				return null;
			}


		} 

	 
		public bool execSQL(StringBuilder sb)
		{
			return execSQL(sb.ToString());
		} 

		/// <summary>
		/// Writes a row into mesg. The timestamp is wrapped in # as a Jet date literal, and quotes
		/// in both texts are doubled, so it's becomes it''s in the SQL. A null callfunc or mesg
		/// appends nothing, and the result of execSQL is not checked.
		/// </summary>
		public void createMessage(string callfunc, string mesg)
		{

				StringBuilder sb = new StringBuilder("insert into mesg(mesg_dt, mesg_callfunc, mesg_body) values('#");
				sb.Append(DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture));
				sb.Append("#', '");
				sb.Append(callfunc == null ? callfunc : callfunc.Replace("'", "''"));
				sb.Append("','");
				sb.Append(mesg == null ? mesg : mesg.Replace("'", "''"));
				sb.Append("')") ;
				this.execSQL( sb  );
  
		}
		public OleDbConnection Connection
		{ 
			get{ return oleDbConnection; }
		}

			/// <summary>
			/// Updates the last-write time of the file passed in as webconfig; errors such as a
			/// missing path are swallowed.
			/// </summary>
			private void touchConfig()
		{
			try
			{
				System.IO.File.SetLastWriteTimeUtc(webConfigFile, DateTime.Now);
			}
			catch(Exception ) {}
		}

		/// <summary>
		/// Returns true on success. On failure it touches the config file for the "updateable
		/// query" error, then closes and nulls the connection so the next getConnection builds a
		/// new one. It then logs and flags all main-pool connections through
		/// ConnectionPool.setErrors.
		/// </summary>
		public  bool execSQL(string sql)
		{
			LastAccessed = DateTime.Now;
			try
			{				
				OleDbConnection conn = this.getConnection();

				OleDbCommand sqlCommand = new OleDbCommand(
					sql,conn );
				sqlCommand.ExecuteNonQuery();
				sqlCommand.Dispose();
				return true;	
			}
			catch(Exception e)
			{
				if (e.Message.IndexOf ("Operation must use an updateable query") >=0)
				{
					this.touchConfig();
				}
				try
				{
					oleDbConnection.Close();
					oleDbConnection = null;
				}
				catch (Exception ) {}
				GarsaLix.GARLERALogger.LogError("DBConnection.execSQL", e,Version+sql);
				ConnectionPool.setErrors();
			}
			return false;
		} 
 
		/// <summary>
		/// Runs synchronously on the calling thread and discards the bool from execSQL.
		/// </summary>
		public void execThreadSQL(StringBuilder sql)
		{
			this.execSQL(sql);
		} 
		public void execThreadSQL(string sql)
		{
			this.execSQL(sql );
		}

		/// <summary>
		/// Returns the first table of the result. On failure it rebuilds and reopens the connection
		/// from connString, logs, and returns null.
		/// </summary>
		public DataTable openQuery(string sql)
		{
			LastAccessed = DateTime.Now;
			try
			{
				OleDbConnection conn = getConnection();
				OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter();

				OleDbCommand oleDbCommand = new OleDbCommand(sql, conn);
					
				oleDbDataAdapter.SelectCommand = oleDbCommand;
				// Fills the dataset.
				DataSet dataSet = new DataSet();

				oleDbDataAdapter.Fill(dataSet);
				oleDbCommand.Dispose();
				return dataSet.Tables[0];			 
			}
			catch(Exception e)
			{
				try
				{
					oleDbConnection.Close();
					oleDbConnection.Dispose();
					oleDbConnection=null;
					oleDbConnection = new
						OleDbConnection(connString );
					oleDbConnection.Open();
				}
				catch (Exception ) {}

				GARLERALogger.LogError("DBConnection.openQuery", e, Version+sql);
			}
			return null;
		}  
		 	
		   
		/// <summary>
		/// Compares case-insensitively by applying LCase to the column and ToLower to the value,
		/// with quotes doubled. Returns false when the query fails or finds nothing. A null value
		/// throws, since ToLower runs outside any try.
		/// </summary>
		public bool checkExists(string table, string field, string value)
		{
			StringBuilder sb = new StringBuilder("select * from ");
			sb.Append(table);
			sb.Append(" where LCase(");
			sb.Append(field);
			sb.Append(")='");
			sb.Append(value.ToLower().Replace("'", "''"));
			sb.Append("'");
			bool flag = false; 
			DataTable dt = openQuery(sb);
			if (dt == null)
				return flag;
			if (dt.Rows.Count > 0)
				flag = true;
			dt.Dispose();
			return flag;
		}


		/// <summary>
		/// Unlike the string overload, stamps connectDT before running.
		/// </summary>
		public DataTable openQuery(StringBuilder sb)
		{
			connectDT = DateTime.Now;
			return openQuery(sb.ToString() );
		} 
 
 
		/// <summary>
		/// Language 0 reads the afr caption and text columns, and any other value reads the eng
		/// ones. caption is cleared first, so it stays "" when no row is found or the query fails.
		/// </summary>
		public string getFragment(int id, int language, ref string caption)
		{	
			connectDT = DateTime.Now;

			StringBuilder sb = new StringBuilder
				("select * from doc_fragment where doc_fragment_id=");
			sb.Append (id);
			caption = "";

			DataTable dt = openQuery(sb); 
			if (dt != null && dt.Rows.Count > 0)
			{
				if (language == 0)
				{
					caption = Convert.ToString(dt.Rows[0]["doc_fragment_afrcaption" ]);
					return Convert.ToString(dt.Rows[0]["doc_fragment_afrtext"  ]);
				}
				else 
				{
					caption = Convert.ToString(dt.Rows[0]["doc_fragment_engcaption" ]);
					return Convert.ToString(dt.Rows[0]["doc_fragment_engtext"]);
				}
			}

			return "";			
		}  
	 	
 
		/// <summary>
		/// Static, so NextID calls on every DBConnection in the process take turns on the
		/// read-then-update of id_control.
		/// </summary>
		static object nextIDLock = new object();

		/// <summary>
		/// Reads next_id, adds 1, writes it back and returns it: a stored 41 gives 42. If any step
		/// fails, it logs, rebuilds the connection and returns a random number from 50,000,000 up
		/// to but not including 53,000,000.
		/// </summary>
		public int NextID( )
		{
			try
			{
				lock (nextIDLock)
				{
					DataTable dt = openQuery("select * from id_control");				
					int nextID = Convert.ToInt32(dt.Rows[0]["next_id"])+1;
					StringBuilder sb = new StringBuilder("update id_control set next_id=");
					sb.Append(nextID );
					if (!this.execSQL(sb ))
						throw new Exception("id_control not updated");
					dt.Dispose();
					return nextID;
				}
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("DBConnection.NextID", e, "");
				try
				{
					oleDbConnection.Dispose();
					oleDbConnection = new
						OleDbConnection(connString );
					oleDbConnection.Open();
				}
				catch (Exception ) {}

				Random r = new Random(DateTime.Now.Millisecond);
				return r.Next(3000000) + 50000000;
			}
 			
		}

		/// <summary>
		/// Ignores both arguments and returns "".
		/// </summary>
		public string getPhrase(string english, int language)
		{
			return "";
		}



		/// <summary>
		/// Starts a parameterized write. Call this first, then AddParameter or AddMemoParameter in
		/// the order of the placeholders in sql, since OLE DB binds parameters by position, then
		/// CommitCommand.
		/// </summary>
		public bool StartCommand(string sql)
		{
			try
			{
				Connect();
				connectDT = DateTime.Now;
				updateCommand = new OleDbCommand(sql, oleDbConnection);

				return true;	
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("AccessConnection.StartCommand", e, Version+sql);
				return false;	
			}
		}

		/// <summary>
		/// Only this overload restamps connectDT. Calling any AddParameter before StartCommand
		/// fails on the null command and returns false.
		/// </summary>
		public bool AddParameter(string param , double value)
		{
			try
			{
 				connectDT = DateTime.Now;
				updateCommand.Parameters.Add(param,         OleDbType.Double ).Value  = value ;

				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("AccessConnection.AddParameter", e, param);
				return false;	
			}
		}
		public bool AddParameter(string param , int value)
		{
			try
			{ 
				updateCommand.Parameters.Add(param,        OleDbType.BigInt ).Value  = value ;
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("AccessConnection.AddParameter", e, param);
				return false;	
			}
		}
		public bool AddMemoParameter(string param , string value)
		{
			try
			{ 
				updateCommand.Parameters.Add(param,         OleDbType.VarChar ).Value  = value ;
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("AccessConnection.AddParameter", e, param);
				return false;	
			}
		}
		public bool AddParameter(string param , string value)
		{
			try
			{ 
				updateCommand.Parameters.Add(param,        OleDbType.VarChar ).Value  = value ;
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("AccessConnection.AddParameter", e, param);
				return false;	
			}
		}

		public bool AddParameter(string param , DateTime value)
		{
			try
			{ 
				updateCommand.Parameters.Add(param,        OleDbType.Date ).Value  = value ;
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("AccessConnection.AddParameter", e, param);
				return false;	
			}
		}

		public bool AddParameter(int i,MetaField field)
		{
			try
			{
				StringBuilder sb = new StringBuilder("@");
				sb.Append (i);

				switch (field.DataType)
				{
					case MetaField.EDataTypes.dtString:				
						updateCommand.Parameters.Add(sb.ToString(),OleDbType.Char  ).Value  = field.AsString;
						break;
					case MetaField.EDataTypes.dtInteger:
						updateCommand.Parameters.Add(sb.ToString(),OleDbType.BigInt ).Value  = field.AsInteger;
						break;
					case MetaField.EDataTypes.dtMemo:
						updateCommand.Parameters.Add(sb.ToString(),OleDbType.VarChar  ).Value  = field.AsString;
						break;
					case MetaField.EDataTypes.dtFloat:
						updateCommand.Parameters.Add(sb.ToString(),OleDbType.Double ).Value  = field.AsDouble;
						break;
					case MetaField.EDataTypes.dtDate:
						updateCommand.Parameters.Add(sb.ToString(),OleDbType.Char 	 ).Value  = field.AsString;
						break;
				}
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("AccessConnection.AddParameter", e,"");
				return false;	
			}
		}
 
		/// <summary>
		/// Runs updateCommand inside a transaction on getConnection's connection and commits. On
		/// failure it rolls back if the transaction had begun, logs, and returns false.
		/// </summary>
		public bool CommitCommand(string table, string callfunc, int metaid)
		{
			OleDbTransaction otran = null;
			try
			{  
				connectDT = DateTime.Now;
				otran = this.getConnection().BeginTransaction();
				// OLE DB requires a command on a connection with a pending local transaction to
				// carry that transaction, so it is set before executing.
				updateCommand.Transaction = otran;
				updateCommand.ExecuteNonQuery();
				otran.Commit();
				return true;
			}
			catch(Exception e)
			{
 							

				if  (otran != null)
					otran.Rollback();
 
				GARLERALogger.LogError("AccessConnection.CommitCommand", e, Version);				
				return false;
			}
		}



		/// <summary>
		/// Index overloads look up the column name and defer to the name-based readers.
		/// </summary>
		public string readStr(DataTable tbl, int row, int field)
		{		
			return readStr(tbl, row, tbl.Columns[field].ColumnName);
		}
		public double readDbl(DataTable tbl, int row, int field)
		{
			if (tbl == null)
				return 0;

			return readDbl(tbl, row, tbl.Columns[field].ColumnName);
		}
		/// <summary>
		/// Returns 0 for a null or empty table, a bad row or column, or a value Convert cannot turn
		/// into a double, such as DBNull.
		/// </summary>
		public double readDbl(DataTable tbl, int row, string field)
		{
			try
			{
				if (tbl == null)
					return 0;
				if (tbl.Rows.Count <= 0)
					return 0;
				return Convert.ToDouble(tbl.Rows[row][field]);
			} 
			catch (Exception ) { return 0;}
		}
		/// <summary>
		/// Returns "" for a null or empty table or a bad row or column; DBNull converts to "".
		/// </summary>
		public string readStr(DataTable tbl, int row, string field)
		{
			try
			{
				if (tbl == null)
					return "";
				if (tbl.Rows.Count <= 0)
					return "";

				return Convert.ToString(tbl.Rows[row][field]);
			} 
			catch (Exception ) 
			{
				return "";
			}
		}

		public int readInt(DataTable tbl, int row, int field)
		{
			if (tbl == null)
				return 0;

			return readInt(tbl, row, tbl.Columns[field].ColumnName);
		}

		/// <summary>
		/// Checks the row against Rows.Count up front, so row 2 of a two-row table returns 0; other
		/// failures also give 0.
		/// </summary>
		public int readInt(DataTable tbl, int row, string field)
		{			
			try
			{
				if (tbl == null)
					return 0;
				if (tbl.Rows.Count <= row)
					return 0;
				return Convert.ToInt32(tbl.Rows[row][field]);
			} 
			catch (Exception ) { return 0;}
		}
	}
}
