using System;
using System.Data;
using valneza;
using GarsaLix;
using QuasaVia;
using System.Text;
namespace MapAuthor
{	
	// model for maps
	public class MapModel : AbstractModel
	{
		// construction functions
		public MapModel(DBConnection conn):base(conn,1)
		{
		}
		public MapModel(DBConnection conn,int id):base(conn,1)
		{
			metaTable.Retrieve(id,conn);
		}

		// functions

		// function to set any extra layer (google imagery or tilers) visibility
		public void setExtraLayersVisible(int vis)
		{
			try
			{
				StringBuilder s = new StringBuilder("select * from layer where map_view_id=");
				s.Append(metaTable.ID);
				s.Append(" and (layer_type_id=2002 or layer_type_id=2001) ");
				DataTable dt = dbConnection.openQuery(s);
				// Each matching layer is updated with its own statement; zero matches change
				// nothing.
				for (int i = 0;i < dt.Rows.Count;i++)
				{
					s = new StringBuilder("update layer set layer_visible=");
					s.Append(vis);
					s.Append(" where layer_id=");
					s.Append(dt.Rows[i]["layer_id"]);
					dbConnection.execSQL(s);
				}
				dt.Dispose();
			}
			catch( Exception e )
			{
				// Errors are logged and swallowed, so some layers may already be updated.
				GARLERALogger.LogError("MapModel.setLayersVisible",e,"");
			}
		}

		// function to fetch the layer id of the user layer
		public int getUserLayerID()
		{
			try
			{
				StringBuilder s = new StringBuilder("select * from layer where layer_type_id=2002 and map_view_id=");
				s.Append(metaTable.ID);
				int ret = 0;
				DataTable dt = dbConnection.openQuery(s);
				if (dt.Rows.Count > 0)
					ret = Convert.ToInt32(dt.Rows[0]["layer_id"]);
				dt.Dispose();
				return ret;
			}
			catch( Exception e )
			{
				GARLERALogger.LogError("MapModel.getUserLayerID",e,"");
				return 0;
			}
		}

		// function to get the layer count for this map
		public int LayerCount
		{
			get
			{
				StringBuilder s = new StringBuilder("select count(*) from layer where map_view_id=");
				s.Append(metaTable.ID);
				DataTable dt = dbConnection.openQuery(s);
				// No try block here, so a query failure reaches the caller instead of being
				// logged.
				int ret = Convert.ToInt32(dt.Rows[0][0]);
				dt.Dispose();
				return ret;
			}
		}

		// Function to get the google layer id for a given map.
		// there should rightfully be only one per map, but this is an edge case scenario. 
		// use only in developer tool
		public int getGoogleLayerID(int mapid)
		{
			try
			{
				// Reloads this model's record from mapid, so later reads of metaTable refer to
				// that map rather than the one loaded before.
				metaTable.Retrieve(mapid,dbConnection);
				StringBuilder s = new StringBuilder("select * from layer where layer_type_id=2002 and map_view_id=");
				s.Append(mapid);
				DataTable dt = dbConnection.openQuery(s);
				if (dt.Rows.Count > 0)
				{
					int val = Convert.ToInt32(dt.Rows[0]["layer_id"]);
					dt.Dispose();
					return val;
				}
				dt.Dispose();
				return 0;
			}
			catch( Exception e )
			{
				GARLERALogger.LogError("MapModel.getGoogleLayerID",e,"");
				return 0;
			}
		}

		// function to set the map rectangle, currently just for internal use onlt
		public void setRectangle(GSRectangle r)
		{
			// Only sets the fields in memory; nothing is written to the database here.
			metaTable.Fields.FieldByName("map_view_x1").AsDouble = r.X1;
			metaTable.Fields.FieldByName("map_view_y1").AsDouble = r.Y1;
			metaTable.Fields.FieldByName("map_view_x2").AsDouble = r.X2;
			metaTable.Fields.FieldByName("map_view_y2").AsDouble = r.Y2;
		}

		// function to append a map to the database
		public int appendMap(int maptype, int user,bool post)
		{
			try
			{
				EditingState = eEditStates.esInsert;
				metaTable.Append(dbConnection);
				if (maptype == 1001)
					metaTable.Fields.FieldByName("map_view_name").AsString = "New Google Maps-based map";
				else
				{
					metaTable.Fields.FieldByName("map_view_name").AsString = "New shapefile-based map";
					// Only maptype 1001 leaves the model in the insert state; every other type is
					// switched to the update state after the record is appended.
					EditingState = eEditStates.esUpdate;
				}
				metaTable.Fields.FieldByName("view_type_id").AsInteger = maptype;
				metaTable.Fields.FieldByName("sys_user_id").AsInteger = user;
				metaTable.Fields.FieldByName("coord_type_id").AsInteger = 8001;
				metaTable.Fields.FieldByName("back_theme_id").AsInteger = 1000001;
				metaTable.Fields.FieldByName("country_id").AsInteger = 6185;
				metaTable.Fields.FieldByName("map_view_yc").AsInteger = 55;
				metaTable.Fields.FieldByName("map_view_zoom").AsInteger = 5;
				// When post is false the new record is only prepared in memory and the returned ID
				// is whatever metaTable holds before any insert.
				if (post)
					dbConnection.execSQL(metaTable.getInsertCommand());
				return metaTable.ID;
			}
			catch( Exception e )
			{
				GARLERALogger.LogError("MapModel.appendMap",e,"");
				// Returns -1 on failure, unlike the lookups, which return 0.
				return -1;
			}
		}
	}
}
