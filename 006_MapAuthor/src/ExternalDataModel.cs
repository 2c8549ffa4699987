/*
 * A model over the external-data metadata table, passing 12 to the base model. appendForShapeLayer
 * inserts one row that records a data type, a data file and the DBF beside a shapefile. It returns
 * the new row's ID, or 0 after logging any failure.
 */
using System;
using QuasaVia;
using GarsaLix;
using System.Windows.Forms;

namespace MapAuthor
{
    public class ExternalDataModel:AbstractModel
    {
        public ExternalDataModel(DBConnection conn)
            : base(conn, 12)
        {
        }

        public int appendForShapeLayer(string shp, int datatype, string file)
        {
            try
            {
                // Append must come before the field assignments so they land on the new row. The
                // insert command is executed before ID is read.
                metaTable.Append(dbConnection);
                metaTable.Fields.FieldByName("data_type_id").AsInteger = datatype;
                metaTable.Fields.FieldByName("ext_data_file").AsString = file;
                // The last three characters of the path are replaced, so "roads.shp" becomes
                // "roads." plus "dbf", giving "roads.dbf".
                metaTable.Fields.FieldByName("ext_data_dbffile").AsString = shp.Substring(0, shp.Length - 3) + "dbf";
                dbConnection.execSQL(metaTable.getInsertCommand());
                return metaTable.ID;
            }
            catch (Exception exc)
            {
                GARLERALogger.LogError("ExternalDataMode.appendForLayer", exc);
                return 0;
            }
        }
    }
}
