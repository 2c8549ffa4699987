/*
 * Describes a database table as a set of MetaFields and generates SQL from their values. The table
 * name is given directly or read from a meta_table metadata row. buildFields then takes the
 * columns of a query for key 0. Append fills in type defaults and puts a fresh id in the first
 * field. Retrieve copies a stored row into the fields. getInsertCommand and getUpdateCommand turn
 * the current values into statements, and the update is keyed on ID.
 */
using System;
using System.Data;

namespace QuasaVia
{
	/// <summary>
	/// New version of the Meta Table...
	/// </summary>
	public class MetaTable
	{
		#region Public Vars
		public string TableName="";
		public string IDField="";
		public int MetaTableID=0;
		/// <summary>
		/// Set by Append, by Retrieve and through ID, and used as the key in getUpdateCommand's
		/// where clause.
		/// </summary>
		private int recordID=0;
		public string Caption="";
		public string Title ="";
		public string Description="";
		public string SearchQuery="";
		public int HelpTopicID=0;
		public int MaxFree=int.MaxValue;
		private MetaFieldCollection metaFields = new MetaFieldCollection();
		#endregion

		#region constructor
		public MetaTable(string tablename,DBConnection conn)
		{
			TableName = tablename;
			buildFields(conn);
		}
		#endregion
		#region new version (using meta_table metadata)
		public MetaTable(int id,DBConnection conn)
		{
			// Initialize from metadata...
			System.Text.StringBuilder SB = new System.Text.StringBuilder("select * from ");
			SB.Append(conn.getSchemaTable("meta_table"));
			SB.Append(" where meta_table_id=");
			SB.Append(id);
			
			DataTable DT = conn.openQuery(SB);
			if(DT.Rows.Count>0)
			{
				MetaTableID=id;
				// Populate from metadata table
				TableName=Convert.ToString(DT.Rows[0]["meta_table_table"]);
				Title=Convert.ToString(DT.Rows[0]["meta_table_title"]);
				Caption=Convert.ToString(DT.Rows[0]["meta_table_caption"]);
				Description=Convert.ToString(DT.Rows[0]["meta_table_descr"]);
				IDField=Convert.ToString(DT.Rows[0]["meta_table_idfield"]);
				HelpTopicID=Convert.ToInt32(DT.Rows[0]["help_topic_id"]);
				MaxFree=Convert.ToInt32(DT.Rows[0]["meta_table_maxfree"]);
				buildFields(conn);
			}
			else
			{
				// If no meta_table row has this id, construction fails with this exception.
				throw new Exception("Metatable not found");
			}
			DT.Dispose();
		}
		#endregion
		#region int ID property
		public int ID
		{
			get 
			{
				return recordID;
			}
			set
			{
				recordID=value;				
			}
		}
		#endregion
		#region Retrieve()
		public bool Retrieve(int id,DBConnection conn)
		{
			// ID is set before the query, so it keeps the value of id even when no row is found or
			// the query fails.
			ID=id;
			try
			{
				System.Text.StringBuilder SB = new System.Text.StringBuilder("select * from ");
				SB.Append(conn.getSchemaTable(this.TableName));
				SB.Append(" where ");
				SB.Append(this.TableName);
				SB.Append("_id=");
				SB.Append(id);
				
				DataTable DT = conn.openQuery(SB);
				if(DT.Rows.Count>0)
				{
					for(int i=0;i<metaFields.Count;i++)
					{
						// Every field needs a column of the same name in the row. A missing column
						// throws, and the catch logs the error and returns false, possibly after
						// earlier fields were already overwritten.
						metaFields.Fields(i).AsString=Convert.ToString(DT.Rows[0][metaFields.Fields(i).FieldName]);
					}
					DT.Dispose();
					return true;
				}
				else
				{
					DT.Dispose();
					return false;
				}
			}
			catch(Exception e)
			{
				GarsaLix.GARLERALogger.LogError("MetaTable.Retrieve",e,"");
				return false;
			}
		}
		#endregion
		#region buildFields()
		private void buildFields(DBConnection conn)
		{
			try
			{
				System.Text.StringBuilder SB = new System.Text.StringBuilder("select * from ");
				SB.Append(conn.getSchemaTable(TableName));
				SB.Append(" WHERE ");
				SB.Append(TableName);
				// Only the columns of this result are used, and no row values are read.
				SB.Append("_id=0");
				// Clearing first lets a rebuild add the same names again without tripping Add's
				// duplicate-key check.
				metaFields.Clear();
				DataTable[] DT = conn.OpenSchema(SB.ToString());
				for(int i=0;i<DT[0].Columns.Count;i++)
				{
					populateColumn(DT[0].Columns[i]);
				}
				DT[0].Dispose();
			}
			catch(Exception e)
			{
				// Errors are logged and not rethrown, so the constructors finish with an empty or
				// partial field set.
				GarsaLix.GARLERALogger.LogError("MetaTable.buildFields",e,TableName);
			}
		}
		#endregion

		#region populateColumn()
		private void populateColumn(DataColumn column)
		{
			MetaField mField=new MetaField(column);
			metaFields.Add(mField);
		}
		#endregion

		#region Fields
		public MetaFieldCollection Fields 
		{
			get { return metaFields; }
		}
		#endregion

		#region Append()
		public int Append(DBConnection conn)
		{
			try
			{
				populateDefaultValues();
				recordID = conn.NextID();
				// The field at position 0 is taken to be the key column, and getUpdateCommand
				// skips the same position.
				metaFields.Fields(0).Value =Convert.ToString(recordID);
				return recordID;
			}
			catch(Exception e)
			{
				GarsaLix.GARLERALogger.LogError("MetaTable.Append",e,"");
				// -1 signals failure to the caller in place of an exception.
				return -1;
			}
			
		}
		#endregion

		#region getInsertCommand
		public string getInsertCommand()
		{
			System.Text.StringBuilder SQL = new System.Text.StringBuilder("insert into ");
			SQL.Append(TableName);
			SQL.Append("(");
			for(int i=0;i<metaFields.Count;i++)
			{
				if(i>0)
				{
					SQL.Append(",");
				}
				SQL.Append(metaFields.Fields(i).FieldName);
			}
			SQL.Append(") values(");
			for(int i=0;i<metaFields.Count;i++)
			{
				if(i>0)
				{
					SQL.Append(",");
				}
				// Strings and memos are quoted after two cleaning passes. AsString strips <, > and
				// double quotes, and cleanString maps apostrophes to backticks. For example,
				// O'Neil <x> becomes 'O`Neil x'.
				if(metaFields.Fields(i).DataType==MetaField.EDataTypes.dtString||metaFields.Fields(i).DataType==MetaField.EDataTypes.dtMemo)
				{
					SQL.Append("'");
					SQL.Append(cleanString(metaFields.Fields(i).AsString));
					SQL.Append("'");
				}
				else
				{
					SQL.Append(formatLiteral(metaFields.Fields(i)));
				}
			}
			SQL.Append(")");
			return SQL.ToString();
		}
		#endregion
		private string formatLiteral(MetaField field)
		{
			// Dates are handled before the empty-value fallback below. An empty or unparsable date
			// throws FormatException, and nothing in getInsertCommand or getUpdateCommand catches
			// it.
			if(field.DataType==MetaField.EDataTypes.dtDate)
			{
				// Dates are wrapped in # delimiters as invariant month/day/year text, the order Jet reads.
				return "#"+Convert.ToString(Convert.ToDateTime(field.AsString),System.Globalization.CultureInfo.InvariantCulture)+"#";
			}
			// The fallback is written back into the field, so the model itself keeps "0" after the
			// statement is built. For example, an empty integer field becomes the literal 0.
			if(field.AsString.Length==0)
			{
				field.AsString="0";
			}
			if(field.DataType==MetaField.EDataTypes.dtInteger)
			{
				// Parsing as Int64 accepts integers beyond the Int32 range, while text such as 2.5
				// throws.
				return Convert.ToString(Convert.ToInt64(field.AsString));
			}
			if(field.DataType==MetaField.EDataTypes.dtCurrency)
			{
				return Convert.ToString(Convert.ToDecimal(field.AsString),System.Globalization.CultureInfo.InvariantCulture);
			}
			// dtFloat and dtBlob end up here. The text is parsed as a double and written back in
			// invariant form, so 1.5 stays 1.5.
			return Convert.ToString(Convert.ToDouble(field.AsString),System.Globalization.CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Unlike MetaField.cleanString, this replaces only apostrophes and passes all other
		/// characters through.
		/// </summary>
		protected string cleanString(string s)
		{
			System.Text.StringBuilder SB = new System.Text.StringBuilder();
			for(int i=0;i<s.Length;i++)
			{
				if(s[i]!='\'')
				{
					SB.Append(s[i]);
				}
				else
				{
					SB.Append('`');
				}
			}
			return SB.ToString();
		}

		#region getUpdateCommand
		public string getUpdateCommand()
		{
			System.Text.StringBuilder SQL = new System.Text.StringBuilder("update ");
			SQL.Append(TableName);
			SQL.Append(" set ");
			int Count=0;
			// Starts at position 1, so the key column is never part of the set list.
			for(int i=1;i<metaFields.Count;i++)
			{
				// Fields with empty values are left out, so a field cleared in the model does not
				// clear the column. Defaults such as "0" are non-empty and are written.
				if(metaFields.Fields(i).Value!=null&&metaFields.Fields(i).Value.Length>0)
				{
					if(Count>0)
					{
						SQL.Append(",");
					}
					Count++;
					SQL.Append(metaFields.Fields(i).FieldName);
					SQL.Append("=");
					if(metaFields.Fields(i).DataType==MetaField.EDataTypes.dtString||metaFields.Fields(i).DataType==MetaField.EDataTypes.dtMemo)
					{
						SQL.Append("'");
						SQL.Append(cleanString(metaFields.Fields(i).AsString));
						SQL.Append("'");
					}
					else
					{
						SQL.Append(formatLiteral(metaFields.Fields(i)));
					}
				}
			}
            SQL.Append(" where ");
            SQL.Append(TableName);
            SQL.Append("_id=");
            // The key comes from ID, which the caller must set first, as doUpdate does.
            SQL.Append(ID);
			return SQL.ToString();
		}
		#endregion

		#region populateDefaultValues()
		/// <summary>
		/// Overwrites the value of every field according to its type: integers get "0", floats
		/// "0.0", currency "0.00", strings "[no value]" and dates the current time. Memo and blob
		/// fields keep their values.
		/// </summary>
		public bool populateDefaultValues()
		{
			try
			{
				for(int i=0;i<metaFields.Count;i++)
				{
					MetaField mfield = metaFields.Fields(i);
					MetaField.EDataTypes dtype = mfield.DataType;
					if(dtype==MetaField.EDataTypes.dtInteger)
					{
						mfield.Value="0";
					}
					if(dtype==MetaField.EDataTypes.dtFloat)
					{
						mfield.Value="0.0";
					}
					if(dtype==MetaField.EDataTypes.dtCurrency)
					{
						mfield.Value="0.00";
					}
					if(dtype==MetaField.EDataTypes.dtString)
					{
						mfield.Value="[no value]";
					}
					if(dtype==MetaField.EDataTypes.dtDate)
					{
						mfield.Value=Convert.ToString(System.DateTime.Now);
					}
					// This check runs after the type defaults, so a field named allow_delete, in
					// any letter case, ends up as "1".
					if(mfield.FieldName.ToLower().CompareTo("allow_delete")==0)
					{
						mfield.Value="1";
					}
				}
				return true;
			}
			catch(Exception e)
			{
				GarsaLix.GARLERALogger.LogError("MetaTable.populateDefaults",e,"");
				return false;
			}
		}
		#endregion
	}
}
