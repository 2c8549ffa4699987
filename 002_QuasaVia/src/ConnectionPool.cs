/*
 * Hands out DBConnection objects from two static pools, one for the main database file and one for
 * the app database file. Each pool is keyed by insertion index 0, 1, 2 and so on, so the loops can
 * index by position. The first call to either getConnection or getAppConnection runs
 * createConnections, which seeds each pool with one unopened connection. A caller gets a
 * connection tagged with its session id in InUse and gives it back through returnConnection, which
 * clears the tag and closes it. setErrors lets DBConnection.execSQL flag every main-pool
 * connection for a reopen after a failed statement.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;

namespace QuasaVia
{
	/// <summary>
	/// Summary description for ConnectionPool.
	/// </summary>
	public class ConnectionPool
	{
		/// <summary>
		/// Each key equals Count at the moment of insertion, which keeps keys contiguous from 0 so
		/// that connDict[i] loops reach every entry; appConnDict follows the same rule.
		/// </summary>
		private static Dictionary<int, DBConnection> connDict = new Dictionary<int, DBConnection>();
		private static Dictionary<int, DBConnection> appConnDict = new Dictionary<int, DBConnection>();

		/// <summary>
		/// Shared by both pools: whichever getter runs first initializes both dictionaries.
		/// </summary>
		static bool IniFlag = false;
		/// <summary>
		/// Counts returnConnection calls plus idle-reuse hand-outs; createConnections resets it.
		/// </summary>
		static int returnedCount = 0;

		public static int ConnectionCount
		{
			get {return connDict.Count; }
		}

		/// <summary>
		/// Sets ErrorFlag on each main-pool connection so its next DBConnection.getConnection
		/// closes and reopens it; app-pool connections are not touched.
		/// </summary>
		public static	void setErrors()
		{
			for (int i=0; i< connDict.Count; i++)
			{
				connDict[i].ErrorFlag = 1;
			}
		}

		/// <summary>
		/// Synchronized on a static method locks on the type, so this method, getAppConnection and
		/// returnConnection never run at the same time.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static DBConnection getConnection(int sessid, string webconfig)
		{
			try
			{
				if (!IniFlag)
				{
					createConnections(webconfig)  ;
					IniFlag = true;
				}

				// The first branch takes an open connection idle for over 40 minutes that answers
				// the probe query, whatever its InUse tag (LastAccessed 10:00 and now 10:41
				// qualifies); the second takes a free one (InUse 0) once Connect and the probe
				// succeed.
				for (int i=0; i<connDict.Count; i++)
				{
					// reuse connection if idle for more than 40 minutes
					if ((connDict[i] != null)  && 
						(((connDict[i].LastAccessed.AddMinutes (40) < DateTime.Now )  &&
						(connDict[i].ConnState == ConnectionState.Open) )  &&
						connDict[i].checkConn("select * from id_control")))
					{
						returnedCount++;
						connDict[i].InUse = sessid;
						return connDict[i];
					}
					// but available anyway, just make sure it is really available
					else if (
						(connDict[i] != null)  && 
						  (connDict[i].InUse == 0) &&
						  connDict[i].Connect()	&&
						  connDict[i].checkConn("select * from id_control"))
					{
						connDict[i].InUse = sessid;
						return connDict[i];
					} 
				}

				// No pooled connection qualified, so a new one is appended at key Count and
				// returned even if Connect reported failure.
				DBConnection conn = new DBConnection( getOleDb(), webconfig );
				conn.Connect();
				conn.InUse = sessid;
				connDict.Add(connDict.Count, conn);
				return connDict[connDict.Count-1];
			
			}
			catch(Exception ) 
			{			 
				// Any exception while scanning also ends in a fresh connection; an exception
				// thrown here reaches the caller.
				DBConnection conn = new DBConnection( getOleDb(), webconfig );
				conn.Connect();
				conn.InUse = sessid;
				connDict.Add(connDict.Count, conn);
				return connDict[connDict.Count-1];			
			}
		}



		/// <summary>
		/// Same selection as getConnection, run over appConnDict with the app database connection
		/// string.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static DBConnection getAppConnection(int sessid, string webconfig)
		{
			try
			{
 				if (!IniFlag)
				{
					createConnections(webconfig) ;
					IniFlag = true;
				}

				for (int i=0; i<appConnDict.Count; i++)
				{
					// reuse connection if idle for more than 40 minutes
					if ((appConnDict[i] != null)  && 
						(((appConnDict[i].LastAccessed.AddMinutes (40) < DateTime.Now )  &&
						(appConnDict[i].ConnState == ConnectionState.Open) )  &&
						appConnDict[i].checkConn("select * from id_control")))
					{
						returnedCount++;
						appConnDict[i].InUse = sessid;
						return appConnDict[i];
					}
					// but available anyway, just make sure it is really available
					else if (
						(appConnDict[i] != null)  && 
						(appConnDict[i].InUse == 0) &&
						appConnDict[i].Connect()	&&
						appConnDict[i].checkConn("select * from id_control"))
					{
						appConnDict[i].InUse = sessid;
						return appConnDict[i];
					} 
				}

				DBConnection conn = new DBConnection( getAppOleDb(), webconfig );
				conn.Connect();
				conn.InUse = sessid;
				appConnDict.Add(appConnDict.Count, conn);
				return appConnDict[appConnDict.Count-1];
			}
			catch(Exception ) 
			{			 
				DBConnection conn = new DBConnection( getAppOleDb(), webconfig );
				conn.Connect();
				conn.InUse = sessid;
				appConnDict.Add(appConnDict.Count, conn);
				return appConnDict[appConnDict.Count-1];			
			}
		}
		 
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void returnConnection(DBConnection conn)
		{
			// Clearing InUse makes the connection a candidate for the free-connection branch of
			// the getters.
			conn.InUse = 0;
			conn.Disconnect();
			returnedCount++;
		}

		public static int ReturnedCount
		{
			get { return returnedCount; }
		}

		/// <summary>
		/// Read each time a connection string is built, so a change affects only connections
		/// created afterwards.
		/// </summary>
		static public string dbRoot = "c:\\projects\\aris\\db\\";
 
		static string webConfigFile = "";


		/// <summary>
		/// Builds an OLE DB string for the main .mdb file under dbRoot; Share Deny None lets other
		/// processes open the same file at the same time.
		/// </summary>
		public static string getOleDb()
		{
			StringBuilder sb = 
				new StringBuilder("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"");
			sb.Append(dbRoot);
			sb.Append("aris.mdb\" ;Mode=Share Deny None;") ;

			return sb.ToString();
		}
		public static string getAppOleDb()
		{
			StringBuilder sb = 
				new StringBuilder("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"");
			sb.Append(dbRoot);
			sb.Append("arisapp.mdb\";Mode=Share Deny None;") ;
   			return sb.ToString();
		}

		/// <summary>
		/// Replaces both dictionaries, so connections held before are dropped from the pool. The
		/// seeded entries are not opened here; the getters call Connect on them.
		/// </summary>
		public static  void createConnections(string webconfig )
		{
			connDict = new Dictionary<int, DBConnection>() ;
			appConnDict = new Dictionary<int, DBConnection>() ;
			connDict.Add(0, new DBConnection( getOleDb() , webconfig  ));
			appConnDict.Add(0, new DBConnection( getAppOleDb() , webconfig  ));
			returnedCount = 0;
		}

		public ConnectionPool()
		{ 
		}

	}
}
