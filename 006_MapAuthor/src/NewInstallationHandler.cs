/*
 * Rewrites stored file paths on the first run after installation, so that they point into the
 * application's samples folder. The constructor calls checkNew, which reads the first column of
 * the first row of newinst; a 0, or any error, leads to updateNew. updateNew rewrites the
 * ext_data, layer and theme rows in that order and then sets newinst_flag to 1, so later runs skip
 * the work. Each update step catches and logs its own errors, so the flag is still set when a
 * single table fails. Separately, the static checkDBaseODBC registers a dBASE ODBC data source
 * through the ODBC installer API.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Data.Odbc;
using System.Data;
using System.Text;
using QuasaVia;

namespace MapAuthor
{
	public class NewInstallationHandler
	{
        DBConnection dbConnection;
        /// <summary>
        /// Binds to the ODBC installer's SQLConfigDataSource and marshals both strings as ANSI.
        /// </summary>
        [DllImport("ODBCCP32.dll")]
        //	SQLConfigDataSource(parentHandle, requestType, driverName, attributeString)

        private static extern bool SQLConfigDataSource(IntPtr parent, int request, 
            // According to the Microsoft's Win32 documentation, 
            [MarshalAs(UnmanagedType.LPStr)]			// the first character of "LPSTR" should be in lower case,
            String driver,									// but this will cause compile error. So the LPStr is used 
            [MarshalAs(UnmanagedType.LPStr)]			// instead.
            String attributes);
        /// <summary>
        /// Opens a dBASE connection on a fixed folder and fills a DataSet from one file; the data
        /// is discarded and every exception is swallowed, so the caller's result never depends on
        /// it.
        /// </summary>
        private static void testDBF()
        {
            try
            {
                using (OdbcConnection conn = new OdbcConnection("Driver={Microsoft dBASE Driver (*.dbf)};Dbq=c:\\projects\\mapauthor\\samples"))
                {
                    conn.Open();
                    OdbcDataAdapter odbcDA = new OdbcDataAdapter();
                    OdbcCommand odbcCmd = new OdbcCommand("select * from co99_d00.dbf", conn);
                    odbcDA.SelectCommand = odbcCmd;
                    DataSet dataSet = new DataSet();//ds is an empty DataSet
                    odbcDA.Fill(dataSet);//Either you specify the table name or it will take default named as TABLE
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Returns 1 when the data source was registered, 0 when registration reported failure, and
        /// -1 when an exception was thrown.
        /// </summary>
        public static int checkDBaseODBC()
        {
            try
            {
                // Request 1 is ODBC_ADD_DSN; the attribute string is keyword=value pairs, each
                // ended by a NUL.
                bool b = SQLConfigDataSource(IntPtr.Zero, 1, "Microsoft dBase Driver (*.dbf)\0", "DSN=mautdbf\0Uid=Admin\0pwd=\0");

                testDBF();
                if (b)
                    return 1;
                else
                    return 0;
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("NewInstallationHandler.checkDBaseODBC", ex, "");
                return -1;
            }
        }
		public NewInstallationHandler(DBConnection conn, string apppath)
		{
            this.appPath = apppath;
			this.dbConnection = conn;
			// All the path rewriting happens inside the constructor, so building this object has
			// database side effects.
			if (this.checkNew()==false)
				this.updateNew();
		}
		
		private void updateNew()
		{
			try
			{
				this.updateExt();
				this.updateLayers();
				this.updateThemes();
				// Runs only after all three steps, and each of them swallows its own errors, so
				// the flag is set even when some rows were not rewritten.
				this.dbConnection.execSQL("update newinst set newinst_flag=1");
			}
			catch (Exception ex)
			{
                GarsaLix.GARLERALogger.LogError("NewInstallationHandler.checkNew",ex, "");
			}
		}
        /// <summary>
        /// Concatenated directly before "samples\", so it must already end with a path separator.
        /// </summary>
        private string appPath="";
        /// <summary>
        /// Only values that contain a backslash are rewritten; bare file names and empty or DBNull
        /// values (which become "") are left alone. For example, "D:\data\roads.shp" with appPath
        /// "C:\MapAuthor\" becomes "C:\MapAuthor\samples\roads.shp".
        /// </summary>
        private void updateFile(DataTable t, int row, string table, string field)
        {
            try
            {
                string file = Convert.ToString(t.Rows[row][field]);

                if (file!=null && file.Length > 0 && file.IndexOf("\\")>=0) 
                {
                    string fn = Path.GetFileName(file);
                    StringBuilder q = new StringBuilder("update ");
                    q.Append(table);
                    q.Append(" set ");
                    q.Append(field);
                    q.Append("='");
                    // Single quotes are doubled so that the path can sit inside a SQL string
                    // literal.
                    q.Append((appPath ?? "").Replace("'", "''"));
                    q.Append("samples\\");
                    q.Append(fn.Replace("'", "''"));
                    q.Append("' where ");
                    q.Append(table);
                    // The key column is assumed to be the table name plus "_id", and its value is
                    // taken from column 0 of the row.
                    q.Append("_id=");
                    q.Append(t.Rows[row][0]);
                    this.dbConnection.execSQL(q.ToString());
                }
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("NewInstallationHandler.updateFile", ex, "");
            }
        }
        private void updateExt()
        {
            try
            {
                DataTable t = dbConnection.openQuery("select * from ext_data");
                for (int i = 0; i < t.Rows.Count; i++)
                {
                    // Both file columns of each ext_data row are checked on their own, so one can
                    // be rewritten while the other is left unchanged.
                    updateFile(t, i, "ext_data", "ext_data_file");
                    updateFile(t, i, "ext_data", "ext_data_dbffile");
                }
                t.Dispose();
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("NewInstallationHandler.updateExt", ex, "");
            }
        }
        private void updateThemes()
        {
            try
            {
                DataTable t = dbConnection.openQuery("select * from theme");
                for (int i = 0; i < t.Rows.Count; i++)
                {
                    updateFile(t, i, "theme", "theme_symbolfile");
                }
                t.Dispose();
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("NewInstallationHandler.updateTheme", ex, "");
            }
        }
        private void updateLayers()
        {
            try
            {
                DataTable t = dbConnection.openQuery("select * from layer");
                for (int i = 0; i < t.Rows.Count; i++)
                {
                    updateFile(t, i, "layer", "layer_shapefile");
                }
                t.Dispose();
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("NewInstallationHandler.updateLayers", ex, "");
            }
        }
        private bool checkNew()
        {
            try
            {
                DataTable t = dbConnection.openQuery("select * from newinst");
                // Only the first column of the first row is checked; an empty table throws here,
                // and the catch below then returns false.
                if (Convert.ToInt32(t.Rows[0][0]) == 0)
                {
                    t.Dispose();
                    return false;
                }
                else
                {
                    t.Dispose();
                    return true;
                }
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("NewInstallationHandler.checkNew", ex, "");
                return false;
            }
        }
	}
}
