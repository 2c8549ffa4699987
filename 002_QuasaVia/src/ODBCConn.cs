/*
 * Reads a dBASE file through the ODBC dBASE driver into a DataTable and keeps the last successful
 * result in Table.
 */
using System;
using GarsaLix;
using System.Data;
using System.Data.Odbc;
using System.Text;
using System.IO;

namespace QuasaVia
{
	/// <summary>
	/// Summary description for ODBCConn.
	/// </summary>
	public class ODBCConn
	{
		OdbcConnection odbcConn;
		DataTable dataTable = null;

		public DataTable Table
		{
			get {return dataTable; }
		}

		public ODBCConn()
		{
		}
	
		/// <summary>
		/// The connection points at the file's folder, so sql must name the table itself. On
		/// success err is "" and the connection is closed after filling. On failure err carries the
		/// exception message, the connection is closed, the error is logged, null is returned, and
		/// Table keeps its previous value.
		/// </summary>
		public DataTable openDBF(string dbffile, string sql, ref string err)
		{
			try
			{
 
				StringBuilder sb = new StringBuilder("Driver={Microsoft dBASE Driver (*.dbf)};Dbq=");
				sb.Append(Path.GetDirectoryName(dbffile));


				odbcConn = new OdbcConnection(sb.ToString());
				odbcConn.Open( );


				OdbcDataAdapter odbcDataAdapter = new OdbcDataAdapter();

				OdbcCommand odbcCommand = new OdbcCommand(sql, odbcConn);

				odbcDataAdapter.SelectCommand = odbcCommand;
				// Fills the dataset.
				DataSet dataSet = new DataSet();

				odbcDataAdapter.Fill(dataSet);
				odbcConn.Close();
				err = "";
				dataTable = dataSet.Tables[0];
				return dataTable;
			}
			catch(Exception e)
			{
				err = e.Message;
				if (odbcConn != null)
					odbcConn.Close();
				GARLERALogger.LogError("ODBCConn.openDBF", e,"");
				return null;
			}
		}
	}
}
