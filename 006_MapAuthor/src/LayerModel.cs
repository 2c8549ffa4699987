using System;
using System.IO;
using QuasaVia;
using valneza;

namespace MapAuthor
{
    // model for the layers of a map (table layer)
    public class LayerModel : AbstractModel
    {
        public LayerModel(DBConnection conn)
            : base(conn, 2)
        {
        }

        /// <summary>
        /// "" when the shapefile's companion files are there, else the name of the first missing
        /// one; a missing .sdx index is rebuilt when the shapefile is opened.
        /// </summary>
        public string checkValidShape(string shp)
        {
            foreach (string ext in new string[] { "shx", "dbf" })
            {
                string file = shp.Substring(0, shp.Length - 3) + ext;
                if (!File.Exists(file))
                    return Path.GetFileName(file);
            }
            return "";
        }

        /// <summary>
        /// Inserts a visible shapefile layer (2001) on top of the map's layers, with its own copies
        /// of a default style and of the label style, and leaves it loaded for updating.
        /// </summary>
        public int appendShapeLayer(int map, string shp)
        {
            string name = Path.GetFileName(shp);
            Theme theme = new Theme();
            EditingState = eEditStates.esUpdate;
            metaTable.Append(dbConnection);
            metaTable.Fields.FieldByName("map_view_id").AsInteger = map;
            metaTable.Fields.FieldByName("layer_type_id").AsInteger = 2001;
            metaTable.Fields.FieldByName("layer_visible").AsInteger = 1;
            metaTable.Fields.FieldByName("layer_dispord").AsInteger = new MapModel(dbConnection, map).LayerCount + 1;
            metaTable.Fields.FieldByName("layer_name").AsString = name;
            metaTable.Fields.FieldByName("layer_shapefile").AsString = shp;
            metaTable.Fields.FieldByName("layer_labelfield").AsString = "";
            metaTable.Fields.FieldByName("rep_type_id").AsInteger = 4001;
            metaTable.Fields.FieldByName("default_theme_id").AsInteger = theme.CloneDB(dbConnection, new ThemeModel(dbConnection).getRandomTheme(), name);
            metaTable.Fields.FieldByName("label_theme_id").AsInteger = theme.CloneDB(dbConnection, 1000006, name + " labels");
            dbConnection.execSQL(metaTable.getInsertCommand());
            return metaTable.ID;
        }

        /// <summary>
        /// The map's user-graphics layer (2002), which holds the features drawn on it.
        /// </summary>
        public int appendGoogleLayerForNewMap(int map)
        {
            metaTable.Append(dbConnection);
            metaTable.Fields.FieldByName("map_view_id").AsInteger = map;
            metaTable.Fields.FieldByName("layer_type_id").AsInteger = 2002;
            metaTable.Fields.FieldByName("layer_visible").AsInteger = 1;
            metaTable.Fields.FieldByName("layer_name").AsString = "User graphics";
            metaTable.Fields.FieldByName("layer_shapefile").AsString = "";
            dbConnection.execSQL(metaTable.getInsertCommand());
            return metaTable.ID;
        }

        /// <summary>
        /// The layer's attribute file: its external data's DBF, or the shapefile's own.
        /// </summary>
        public string getDBF()
        {
            string dbf = new ExternalDataModel(dbConnection).AsString(AsInt("ext_data_id"), "ext_data_dbffile");
            if (dbf.Length == 0)
                dbf = AsString("layer_shapefile").Substring(0, AsString("layer_shapefile").Length - 3) + "dbf";
            return dbf;
        }

        public GSRectangle getLayerRectangle()
        {
            ShapeVectorSource vs = new ShapeVectorSource();
            vs.OpenFile(AsString("layer_shapefile"));
            GSRectangle r = vs.BoundingBox;
            vs.Close();
            return r;
        }

        /// <summary>
        /// 8001 (latitude and longitude) when the shapefile lies within -180..180, -90..90,
        /// otherwise 8002 (projected X and Y).
        /// </summary>
        public int getCoordinateType()
        {
            GSRectangle r = getLayerRectangle();
            if (r.X1 >= -180 && r.X2 <= 180 && r.Y1 >= -90 && r.Y2 <= 90)
                return 8001;
            return 8002;
        }
    }
}
