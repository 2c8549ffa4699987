/*
 * Copies a shapefile's binary parts into a database table over ODBC and back out to disk.
 * LoadShapefile checks that the file opens, recreates the table with three binary columns, and
 * inserts one row holding the shp, shx and sdx bytes. ExtractShapefile reads the first row and
 * writes the shp and shx columns to files. Every method reuses the same connection and adapter
 * fields and replaces them on each call. LoadDBF and ExtractDBF return true without touching the
 * database.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Text;
using System.IO;
using GarsaLix;

namespace valneza
{
  public class ShapeLoader
  {
    private OdbcConnection odbcConn;
    private OdbcDataAdapter odbcAdapter;

    public ShapeLoader()
    {}

    /// <summary>
    /// Quoting through the builder with the connection uses the driver's own quote characters, so
    /// odbcConn must already be open.
    /// </summary>
    private string quoteTable(string table) {
      return new OdbcCommandBuilder().QuoteIdentifier(table, odbcConn);
    }

    /// <summary>
    /// Any failure, such as the table not existing yet, is ignored, which lets LoadShapefile drop
    /// the table without checking first.
    /// </summary>
    private void dropTable(string table) {
      try {
        odbcAdapter = new OdbcDataAdapter();
        StringBuilder sbSQL = new StringBuilder("drop table ");
        sbSQL.Append(quoteTable(table));
        odbcAdapter.UpdateCommand = new OdbcCommand(sbSQL.ToString(),odbcConn);
        odbcAdapter.UpdateCommand.ExecuteNonQuery();
      }
      catch (Exception) {}
    }

    /// <summary>
    /// Errors are logged and reported as false. The callers here ignore the result, so a failed
    /// open shows up later as an exception from the first command that uses the connection.
    /// </summary>
    private bool openConn(string conn) {
      try {
        odbcConn = new OdbcConnection(conn);
        odbcConn.Open();
        return true;
      } catch (Exception e) {
        GARLERALogger.LogError("ShapeLoader.openConn", e, conn);
        return false;
      }
    }

    public bool LoadShapefile(string shp, string conn, string table) {
      try {
        ShapeVectorSource s = new ShapeVectorSource();
        // Opening and closing the shapefile checks that it is readable before anything is dropped;
        // an unreadable file throws here and leaves any existing table intact.
        s.OpenFile(shp);
        s.Close();

        // Now create our table - if it already exists, delete it first
        openConn(conn); dropTable(table);
        odbcAdapter = new OdbcDataAdapter();
        StringBuilder sbSQL = new StringBuilder("create table ");
        sbSQL.Append(quoteTable(table));
        sbSQL.Append("(shp oleobject, shx oleobject, sdx oleobject)");
        odbcAdapter.UpdateCommand = new OdbcCommand(sbSQL.ToString(),odbcConn);
        odbcAdapter.UpdateCommand.ExecuteNonQuery();
        odbcConn.Close();

        odbcConn.Open();
        odbcAdapter = new OdbcDataAdapter();
        // AddWithKey loads the key information that the command builder needs in order to generate
        // the insert for the new row.
        odbcAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
        sbSQL = new StringBuilder("select * from ");
        sbSQL.Append(quoteTable(table));
        DataSet ds = new DataSet();

        odbcAdapter.SelectCommand = new OdbcCommand(sbSQL.ToString(), odbcConn);
        OdbcCommandBuilder odbcBuilder = new OdbcCommandBuilder(odbcAdapter);
        odbcAdapter.Fill(ds, "table");
        DataTable dt = ds.Tables["table"];

        DataRow row = dt.NewRow();
        dt.Rows.Add(row);
        // load the shp file
        loadFileToField(shp, row, "shp");
        // Load the index file shx
        string fn = shp.Substring(0,shp.Length-1) + "x";
        loadFileToField(fn, row, "shx");
        // Load the index file sdx
        fn = shp.Substring(0,shp.Length-2) + "dx";
        loadFileToField(fn, row, "sdx");

        // The single added row is sent as an INSERT that the command builder generates.
        odbcAdapter.Update(dt);
        odbcConn.Close();

        return true;
      } 
      catch (Exception e) {
        GARLERALogger.LogError("ShapeLoader.LoadShapefile", e, shp);
        return false;
      }
    }

    /// <summary>
    /// Reads the whole file into a byte array sized from its length and stores it in the named
    /// column. Failures are logged and return false without changing the row.
    /// </summary>
    private bool loadFileToField(string filename, DataRow row, string field) {
      try {
        FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        byte[] b = new byte[fs.Length];
        fs.Read(b, 0, (int)fs.Length);
        row[field] = b;
        fs.Close();
        return true;
      }
      catch (Exception e) {
        GARLERALogger.LogError("ShapeLoader.loadFileToField", e, filename);
        return false;
      }
    }

    public bool ExtractShapefile(string conn, string table, string shp) {
      try {
        openConn(conn);
        odbcAdapter = new OdbcDataAdapter();
        StringBuilder sbSQL = new StringBuilder("select * from ");
        sbSQL.Append(quoteTable(table));
        DataSet ds = new DataSet();

        odbcAdapter.SelectCommand = new OdbcCommand(sbSQL.ToString(), odbcConn);
        OdbcCommandBuilder odbcBuilder = new OdbcCommandBuilder(odbcAdapter);
        odbcAdapter.Fill(ds, "table");
        DataTable dt = ds.Tables["table"];

        // Extract the shp file
        FileStream fs = new FileStream(shp, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        BinaryWriter bw = new BinaryWriter(fs);
        // Only the first row is used, and a table with no rows throws, which is logged and returns
        // false. The bytes are copied one at a time from a reader over the stored array.
        BinaryReader br = new BinaryReader(new MemoryStream((byte[])dt.Rows[0]["shp"]));
        for (int i = 0; i < br.BaseStream.Length; i++) {
          bw.Write(br.ReadByte());
        }
        fs.Close();

        // Extract the shx file
        string fn = shp.Substring(0,shp.Length-1) + "x";
        fs = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
        bw = new BinaryWriter(fs);
        br = new BinaryReader(new MemoryStream((byte[])dt.Rows[0]["shx"]));
        for (int i = 0; i < br.BaseStream.Length; i++) {
          bw.Write(br.ReadByte());
        }
        fs.Close();
        odbcConn.Close();
        return true;
      } catch (Exception e) {
        GARLERALogger.LogError("ShapeLoader.ExtractShapefile", e, shp);
        return false;
      }
    }

    public bool LoadDBF(string dbf, string conn, string table) {
      try {
        return true;
      } catch (Exception e) {
        GARLERALogger.LogError("ShapeLoader.LoadDBF", e, dbf);
        return false;
      }
    }

    public bool ExtractDBF(string dbf, string conn, string table) {
      try {

        return true;
      } catch (Exception e) {
        GARLERALogger.LogError("ShapeLoader.ExtractDBF", e, dbf);
        return false;
      }
    }

  }

  /// <summary>
  /// Pairs a node number with a deleted flag; the one-argument constructor sets the node and leaves
  /// Deleted false.
  /// </summary>
  internal class NetworkSettled
  {
    public int Node = 0;
    public bool Deleted = false;
    public NetworkSettled(){}
    public NetworkSettled(int n){Node = n;}
  }
	
}
