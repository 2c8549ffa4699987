using System;
using QuasaVia;

namespace MapAuthor
{
    /// <summary>
    /// The session that the dialogs share: the open database, the application folder (ending in
    /// a separator, the folder MapAuthLoader starts MapAuthor.exe from), the logged-in user and
    /// the map being worked on.
    /// </summary>
    public class MAuthController
    {
        private DBConnection dbConnection;
        private string appPath;
        private UserModel user;
        public int CurrentMapID = 0;

        public MAuthController(DBConnection conn, string apppath)
        {
            dbConnection = conn;
            appPath = apppath;
            user = new UserModel(conn);
            user.Metatable.Retrieve(conn.readInt(conn.openQuery("select * from sys_user order by sys_user_id"), 0, "sys_user_id"), conn);
        }

        public DBConnection Connection
        {
            get { return dbConnection; }
        }

        public string ApplicationPath
        {
            get { return appPath; }
        }

        public UserModel LoggedInUser
        {
            get { return user; }
        }
    }
}
