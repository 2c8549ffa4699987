/*
 * Reads an OleDb attribute table into an in-memory DataTable and returns field values for a
 * current record index. Open loads every row, sorted by idfeature, into a DataSet and rebuilds the
 * field definitions from its columns. It also takes the schema from a separate key-info reader and
 * then closes the connection, so later reads work only on the cached rows, positioned by
 * gotoRecord. The write members return false or do nothing. createIndex sends its statement
 * through actionQuery, which opens a fresh connection for that one call.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Text;

namespace valneza
{
	/// <summary>
	/// Summary description for AccessAttrTable.
	/// </summary>
	public class AccessAttrTable : AbstractAttrTable
	{
		/// <summary>
		/// Open and actionQuery both reassign this connection, and each closes it before returning,
		/// so it is not held open between calls.
		/// </summary>
		OleDbConnection OleDbConn;
		OleDbDataAdapter OleDbAdapter;
		DataSet dataSet;
		System.Data.DataTable dataTable;
		OleDbDataReader dataReader;

		public AccessAttrTable()
		{
		}

		public override bool Open(string connection, string table)
		{
			try
			{
				// If openStatus says this connection and table are already open, loading is
				// skipped and true is still returned.
				if (!openStatus(connection, table))
				{
					tableType = AbstractGSBase.GSTableTypes.ttMDB;
					this.TableName=table;
					this.ConnectionString=connection;
					OleDbConn = new OleDbConnection(connection);
					OleDbConn.Open();
					OleDbAdapter = new OleDbDataAdapter();
					// Rows are sorted by idfeature, so the record number given to gotoRecord
					// counts positions in that order.
					OleDbAdapter.SelectCommand = new OleDbCommand("select * from " + table + " order by idfeature", OleDbConn);
					OleDbAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
					dataSet = new DataSet();
					// The fill target is named "tbl" plus GSConfig.nextID(), and the rows are read
					// back as Tables[0], the DataSet's only table.
					StringBuilder s = new StringBuilder("tbl");
					s.Append(GSConfig.nextID());
					OleDbAdapter.Fill(dataSet, s.ToString());
					dataTable = dataSet.Tables[0];
					// The field definitions are rebuilt from scratch on every load, one per column
					// in column order; a column whose Fields call fails adds null.
					fieldDefs.Clear();
					for (int i = 0; i < dataTable.Columns.Count; i++)
					{
						fieldDefs.Add(Fields(i));
					}

					OleDbCommand oleDbCommand = new OleDbCommand();
					oleDbCommand.Connection  = OleDbConn;   
					oleDbCommand.CommandText="select * from " + table;

					// The schema comes from a second reader opened with KeyInfo, so SchemaTable
					// includes key details; the reader is used only for GetSchemaTable.
					dataReader = oleDbCommand.ExecuteReader(CommandBehavior.KeyInfo);
					this.SchemaTable = dataReader.GetSchemaTable();
					OleDbConn.Close();
					isOpen = true;
				}
				return true;
			}
			catch(Exception e)
			{
				GarsaLix.GARLERALogger.LogError("OleDbAttrTable.Open", e, connection + " " + table);
				// This close is guarded because the failure can happen before a connection object
				// exists.
				if (OleDbConn != null)
					OleDbConn.Close();
				isOpen = false;
				return false;
			}
		}

		public override void Close()
		{
			isOpen=false;
		}

		public override bool Create(string connection, string table)
		{
			return false;
		}

		/// <summary>
		/// Out-of-range indexes throw from here, unlike the string overload; a DBNull value comes
		/// back as an empty string from Convert.ToString.
		/// </summary>
		public override string getFieldValue(int field)
		{
			return Convert.ToString(dataTable.Rows[this.currentRecord][field]);
		}

		public override string getFieldValue(string field)
		{
			try
			{
				return Convert.ToString(dataTable.Rows[this.currentRecord][field]);
			}
			catch(Exception e)
			{
				GarsaLix.GARLERALogger.LogError("OleDbAttrTable.getFieldValue", e, field);
				return "";
			}
		}

		/// <summary>
		/// Every field is described as type 'C', whatever the column's real type, and gets size 15
		/// when the new field reports size 0.
		/// </summary>
		public override AttributeField Fields(int index)
		{
			try
			{
				AttributeField field = new AttributeField();
				field.FieldType = 'C';

				if (field.FieldSize == 0)
				{
					field.FieldSize = 15;
				}
				field.FieldName = this.dataTable.Columns[index].ColumnName;


				field.FieldLabel = getFieldLabel(field.FieldName);

				return field;
			}
			catch(Exception e)
			{
				GarsaLix.GARLERALogger.LogError("OleDbAttrTable.Fields", e, "");
				return null;
			}
		}

		public override void AddField(AttributeField field)
		{
			//do nothing
		}

		public override bool Append()
		{
			return false;
		}

		/// <summary>
		/// The index is stored unchecked; an out-of-range value only fails when a field is read.
		/// </summary>
		public override bool gotoRecord(int rn)
		{
			currentRecord = rn;
			return true;
		}

		public override bool Post()
		{
			return false;
		}

		public override int RecordCount()
		{
			if (!openStatus(ConnectionString, TableName))
				Open();
			return dataTable.Rows.Count;
		}

		public override bool setFieldValue(string field, string value)
		{
			return false;
		}

		/// <summary>
		/// An empty fieldname does nothing and still returns true; "roadid" with "ix1" builds
		/// "create index ix1 on &lt;table&gt;(roadid)".
		/// </summary>
		public override bool createIndex(string fieldname, string indexname)
		{
			try
			{
				if (fieldname.Length > 0)
				{
				
					StringBuilder myCmd = new StringBuilder("create index ");
					myCmd.Append(indexname);
					myCmd.Append(" on ");
					myCmd.Append(this.TableName);
					myCmd.Append("(");
					myCmd.Append(fieldname);
					myCmd.Append(")");
				
					// Because showerror is false, a failing statement is not logged, and
					// createIndex returns true even when actionQuery returns false.
					actionQuery(this.ConnectionString, myCmd.ToString(), false);
				}
				return true;
			}
			catch(Exception e)
			{
				GarsaLix.GARLERALogger.LogError("AccessAttrTable.createIndex", e, fieldname + " " + indexname);
				return false;
			}
		}
	
		/// <summary>
		/// Opens a new connection from conn, runs sql as a non-query through the adapter's
		/// UpdateCommand, and closes it; any exception gives false and is logged only when
		/// showerror is set.
		/// </summary>
		public bool actionQuery(string conn, string sql, bool showerror)
		{
			try
			{
				this.OleDbConn = new OleDbConnection(conn);
				OleDbConn.Open();
				this.OleDbAdapter = new OleDbDataAdapter();			
				this.OleDbAdapter.UpdateCommand = new OleDbCommand(sql, OleDbConn);
				OleDbAdapter.UpdateCommand.ExecuteNonQuery();
				OleDbConn.Close();
				return true;
			}
			catch(Exception e)
			{
				if (OleDbConn != null)
					OleDbConn.Close();
				if (showerror)
				{
					GarsaLix.GARLERALogger.LogError("AccessAttrTable.actionQuery", e, sql);
				}
				return false;
			}
		}
	}
}
