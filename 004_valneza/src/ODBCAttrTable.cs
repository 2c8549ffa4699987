/*
 * Attribute table over an ODBC source: Open copies every row into an in-memory DataTable and
 * closes the connection, and reads then index that table by currentRecord. Create, Append, Post
 * and setFieldValue return false and AddField does nothing; createIndex sends DDL through
 * actionQuery.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Text;
using GarsaLix;


namespace valneza
{
	public class ODBCAttrTable : AbstractAttrTable
	{
		private OdbcConnection odbcConn;
		private OdbcDataAdapter odbcAdapter;
		private DataSet dataSet;
		private DataTable dataTable;
		private OdbcDataReader dataReader;

		public ODBCAttrTable()
		{
		}

		public override bool Open(string connection, string table)
		{
			try
			{
				// Loading runs only when openStatus reports false for this connection and table;
				// otherwise Open returns true without reloading.
				if(!openStatus(connection, table))
				{
					tableType = AbstractGSBase.GSTableTypes.ttODBC;
					TableName = table;
					ConnectionString = connection;
					odbcConn = new OdbcConnection(connection);
					odbcConn.Open();
                    odbcAdapter = new OdbcDataAdapter();
					odbcAdapter.SelectCommand = new OdbcCommand("select * from " + table, odbcConn);
					dataSet = new DataSet();
					// Each fill gets a new table name from GSConfig.nextID, and only the first
					// table of the fresh DataSet is used.
					StringBuilder sb = new StringBuilder("tbl");
					sb.Append(GSConfig.nextID());
					odbcAdapter.Fill(dataSet, sb.ToString());
					dataTable = dataSet.Tables[0];
					// fieldDefs is rebuilt from the loaded columns through Fields, which reports
					// each as type 'C'.
					fieldDefs.Clear();
					for(int i = 0; i < dataTable.Columns.Count; i++)
					{
						fieldDefs.Add(Fields(i));
					}
					OdbcCommand dataCommand = new OdbcCommand();
					dataCommand.Connection = odbcConn;
					dataCommand.CommandText=("select * from " + table);
					dataReader = dataCommand.ExecuteReader(CommandBehavior.KeyInfo);
					SchemaTable = dataReader.GetSchemaTable();
					// From here on every read is served from dataTable, not the connection.
					odbcConn.Close();

					isOpen = true;
				}
				return true;
			}
			catch(System.Exception ex)
			{
				// Any failure logs the connection and table, closes the connection and leaves the
				// table marked closed.
				GARLERALogger.LogError("ODBCAttrTable.Open", ex, connection + " " + table);
				if(odbcConn != null)
					odbcConn.Close();
				isOpen = false;
				return false;
			}
		}

		public override bool createIndex(string fieldname, string indexname)
		{
			try
			{
				// An empty field name does nothing and still returns true; the statement runs with
				// showerror false and its result is not checked.
				if(fieldname.Length > 0)
				{
					StringBuilder sb = new StringBuilder("create index ");
					sb.Append(indexname);
					sb.Append(" on ");
					sb.Append(TableName);
					sb.Append("(");
					sb.Append(fieldname);
					sb.Append(")");
					actionQuery(ConnectionString, sb.ToString(), false);
				}
				return true;
			}
			catch(System.Exception ex) 
			{
				GARLERALogger.LogError("ODBCAttrTable.createIndex", ex, fieldname + " " + indexname);
				return false;
			}
		}

		public bool actionQuery(string conn, string sql, bool showerror)
		{
			try
			{
				// Opens its own connection, replacing the odbcConn and odbcAdapter fields, and
				// runs sql as a non-query before closing.
				odbcConn = new OdbcConnection(conn);
				odbcConn.Open();
				odbcAdapter = new OdbcDataAdapter();
				odbcAdapter.UpdateCommand = new OdbcCommand(sql, odbcConn);
				odbcAdapter.UpdateCommand.ExecuteNonQuery();
				odbcConn.Close();
				return true;
			}
			catch(System.Exception ex) 
			{
				if(odbcConn != null)
					odbcConn.Close();
				// Errors are logged only when showerror is set; false is returned either way.
				if(showerror)
				{
					GARLERALogger.LogError("ODBCAttrTable.actionQuery", ex, sql);
				}
				return false;
			}
		}

		public override void Close()
		{
			// Only the flag changes; dataTable keeps its rows.
			isOpen = false;
		}

		public override bool Create(string connection, string table)
		{
			return false;
		}

		public override string getFieldValue(string field)
		{
			try
			{
				// A bad field name or record number is logged and yields an empty string, while
				// the int overload lets such exceptions escape.
				return System.Convert.ToString(dataTable.Rows[currentRecord][field]);
			}
			catch(System.Exception ex)
			{
				GARLERALogger.LogError("ODBCAttrTable.getFieldValue", ex, field);
				return "";
			}
		}

		public override string getFieldValue(int field)
		{
			return System.Convert.ToString(dataTable.Rows[currentRecord][field]);
		}

		public override AttributeField Fields(int index)
		{
			try
			{
				AttributeField af = new AttributeField();
				af.FieldType = 'C';
				if(af.FieldSize == 0)
				{
					af.FieldSize = 15;
				}

				af.FieldName = dataTable.Columns[index].ColumnName;
				af.FieldLabel = getFieldLabel(af.FieldName);
				return af;
			}
			catch(System.Exception ex)
			{
				GARLERALogger.LogError("ODBCAttrTable.Fields", ex, "");
				return null;
			}
		}

		public override void AddField(AttributeField field)
		{
			return;
		}

		public override bool Append()
		{
			return false;
		}

		public override bool gotoRecord(int rn)
		{
			// Reopens through Open() when needed, then sets currentRecord without a range check
			// and returns true.
			if(!openStatus(ConnectionString, TableName))
			{
				Open();
			}
			currentRecord = rn;
			return true;
		}

		public override bool Post()
		{
			return false;
		}

		public override int RecordCount()
		{
			if(!openStatus(ConnectionString, TableName))
			{
				Open();
			}
			return dataTable.Rows.Count;
		}

		public override bool setFieldValue(string field, string value)
		{
			return false;
		}
	}
}
