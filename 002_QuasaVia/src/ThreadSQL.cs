/*
 * Runs one SQL statement on its own background thread with a fresh OLE DB connection, and ExecSQL
 * returns to the caller immediately. No result is reported back, and failures are only logged,
 * with DBConnection.Version prefixed to the statement.
 */
using System;
using System.Data.OleDb;
using System.Threading;
using GarsaLix;

namespace QuasaVia
{
	/// <summary>
	/// Class for executing single SQL in a separate thread.
	/// </summary>
	public class ThreadSQL
	{
		#region Variables
		private string SQL="";
		/// <summary>
		/// Counts doExec runs in progress. It is raised on entry and lowered after the try, whether
		/// or not the statement failed.
		/// </summary>
		public static int ThreadSQLCount=0;
		#endregion
		public ThreadSQL(string sql)
		{
			SQL=sql;
		}
		public void ExecSQL()
		{
			Thread T = new Thread(new ThreadStart(this.doExec));
			T.IsBackground=true;
			T.Start();
		}
		#region doExec()
		private void doExec()
		{
			ThreadSQLCount++;
			try
			{
				OleDbConnection Conn = new OleDbConnection(ConnectionPool.getOleDb());
				Conn.Open();
				OleDbCommand Comm=new OleDbCommand(SQL,Conn);
				Comm.ExecuteNonQuery();
				Comm.Dispose();
				Conn.Close();
				Conn.Dispose();
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("ThreadSQL.doExec",e,DBConnection.Version+SQL);
			}
			ThreadSQLCount--;

		}
		#endregion
	}
}
