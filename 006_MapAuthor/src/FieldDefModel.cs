using QuasaVia;
using valneza;

namespace MapAuthor
{
    // model for the fields of a layer (table field_def)
    public class FieldDefModel : AbstractModel
    {
        public FieldDefModel(DBConnection conn)
            : base(conn, 4)
        {
        }

        /// <summary>
        /// One field_def row per field of the layer's DBF, through valneza's own builder.
        /// </summary>
        public void appendFieldsForLayer(int layer)
        {
            LayerModel layerModel = new LayerModel(dbConnection);
            layerModel.Metatable.Retrieve(layer, dbConnection);
            DBFAttrTable dbf = new DBFAttrTable();
            if (dbf.Open("", layerModel.getDBF()))
            {
                dbf.buildFieldDefsTable(dbConnection, layer);
                dbf.Close();
            }
        }
    }
}
