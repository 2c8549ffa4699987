/*
 * Stores a user's saved view rectangle for a map, using metatable 6.
 */
using QuasaVia;
using valneza;

namespace MapAuthor
{
    public class UserViewModel : AbstractModel
    {

        public UserViewModel(DBConnection conn)
            : base(conn, 6)
        {
        }
        /// <summary>
        /// Append starts a new record in the metatable; the fields are then set by name and written
        /// with the metatable's insert command.
        /// </summary>
        public void insertNewView(int map, int user, GSRectangle r)
        {
            metaTable.Append(dbConnection);
            metaTable.Fields.FieldByName("map_view_id").AsInteger=map;
            metaTable.Fields.FieldByName("sys_user_id").AsInteger = user;
            metaTable.Fields.FieldByName("user_view_x1").AsDouble = r.X1;
            metaTable.Fields.FieldByName("user_view_y1").AsDouble = r.Y1;
            metaTable.Fields.FieldByName("user_view_x2").AsDouble = r.X2;
            metaTable.Fields.FieldByName("user_view_y2").AsDouble = r.Y2;
            dbConnection.execSQL(metaTable.getInsertCommand());
        }
    }
}
