/*
 * Holds the DataTable from one select on a given table through a DBConnection. The result is
 * loaded by a constructor or by openID and openParent, each of which replaces the previous result.
 * The As accessors read a cell by row and column name and turn every problem, from a failed query
 * to a missing column, into "" or 0. Close disposes the current result.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;

namespace QuasaVia
{
	/// <summary>
	/// Summary description for DBTable.
	/// </summary>
	public class DBTable
	{
		DataTable dataTable = null;
		DBConnection dbConn;
		string tableName = "";

		/// <summary>
		/// Runs no query; openID or openParent must be called before the accessors return data.
		/// </summary>
		public DBTable(DBConnection conn, string tablename)
		{
			dbConn = conn;
			tableName = tablename;
		}

		public DBTable(DBConnection conn, string tablename, int id)
		{
			dbConn = conn;
			tableName = tablename;
			// Looks the row up by the column named after the table: table "item" and id 7 select
			// where item_id=7.
			openID(id);
		}

		public DBTable(DBConnection conn, string tablename, string parent, int parentid)
		{
			dbConn = conn;
			tableName = tablename;
			StringBuilder sb = new StringBuilder("select * from ");
			sb.Append(tablename);
			sb.Append(" where " );
			sb.Append(parent);
			sb.Append("=");
			sb.Append(parentid);
			// openQuery returns null on failure, in which case the accessors yield their defaults.
			dataTable = dbConn.openQuery( sb) ;
		}

		/// <summary>
		/// Replaces each single quote with a backtick, so it's becomes it`s. A null s throws.
		/// </summary>
		public static string cleanString(string s)
		{
			StringBuilder sb = new StringBuilder();

			for (int i=0; i<s.Length; i++)
			{
				if (s[i] != '\'')
				{
					sb.Append(s[i]);
				}
				else sb.Append("`");
			}
			return sb.ToString();
		}

		public DBTable(DBConnection conn, string tablename, string parent, string parentid)
		{
			dbConn = conn;
			tableName = tablename;
			StringBuilder sb = new StringBuilder("select * from ");
			sb.Append(tablename);
			sb.Append(" where " );
			sb.Append(parent);
			sb.Append("='");
			// Quotes in parentid are doubled so the value stays inside the SQL string literal.
			sb.Append(parentid == null ? parentid : parentid.Replace("'", "''"));
			sb.Append("'");
			dataTable = dbConn.openQuery( sb) ;
		}

		public DataTable Table
		{
			get {return dataTable; }
		}

		public void openID(int id)
		{
			StringBuilder sb = new StringBuilder("select * from ");
			sb.Append(tableName);
			sb.Append(" where " );
			sb.Append(tableName);
			sb.Append("_id=");
			sb.Append(id);
			dataTable = dbConn.openQuery( sb) ;
		}

		/// <summary>
		/// Throws if the last query failed and left dataTable null.
		/// </summary>
		public void Close()
		{
			dataTable.Dispose();
		}


		public void openParent(string parentfield, int parentid)
		{
			StringBuilder sb = new StringBuilder("select * from ");
			sb.Append(tableName);
			sb.Append(" where " );
			sb.Append(parentfield);
			sb.Append("=");
			sb.Append(parentid);
			dataTable = dbConn.openQuery( sb) ;
		}


		private bool doesFieldExist(string field)
		{ 
			if (dataTable.Columns.Contains(field))
				return true;
			return false;
		}

		/// <summary>
		/// A row at or past Rows.Count, a column not in the result, or a null dataTable throws into
		/// the catch, and each returns ""; DBNull converts to "".
		/// </summary>
		public string AsString(int row, string field)
		{
			try
			{
				if (row >= dataTable.Rows.Count)
				{
					throw new Exception("Specified row > Rowcount");
				}
				if (!doesFieldExist(field))
				{
					throw new Exception("Column: " + field + 
						" doesn't exist.");
				}
				if (dataTable.Rows[row][field] == null)
					return "";
				return Convert.ToString(dataTable.Rows[row][field]);
			}
			catch(Exception ) 
			{
				return "";
			}
		}
		public string AsString(string field)
		{return AsString(0, field);}
		/// <summary>
		/// Same checks as AsString; DBNull and unconvertible values also end in the catch and
		/// return 0.
		/// </summary>
		public double AsDouble(int row, string field)
		{
			try
			{
				if (row >= dataTable.Rows.Count)
				{
					throw new Exception("Specified row > Rowcount");
				}
				if (!doesFieldExist(field))
				{
					throw new Exception("Column: " + field + 
						" doesn't exist.");
				}
				if (dataTable.Rows[row][field] == null)
					return 0;
				return Convert.ToDouble(dataTable.Rows[row][field]);
			}
			catch(Exception ) 
			{
				return 0;
			}
		}
		public double AsDouble(string field)
		{return AsDouble(0, field);}
		public int AsInt(int row, string field)
		{
			try
			{
				if (row >= dataTable.Rows.Count)
				{
					throw new Exception("Specified row > Rowcount");
				}
				if (!doesFieldExist(field))
				{
					throw new Exception("Column: " + field + 
						" doesn't exist.");
				}
				if (dataTable.Rows[row][field] == null)
					return 0;

				return Convert.ToInt32(dataTable.Rows[row][field]);
			}
			catch(Exception ) 
			{
				return 0;
			}
		}
		public int AsInt(string field)
		{return AsInt(0, field);}
		/// <summary>
		/// Any non-zero integer is true; a missing, null or unconvertible value reads as 0 and so
		/// gives false.
		/// </summary>
		public bool AsBool(int row, string field)
		{return AsInt(row, field)==0?false:true;}
		public bool AsBool(string field)
		{return AsBool(0, field);}
	}
}
