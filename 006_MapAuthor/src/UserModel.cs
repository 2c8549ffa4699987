using QuasaVia;

namespace MapAuthor
{
    // model for the users (table sys_user)
    public class UserModel : AbstractModel
    {
        public UserModel(DBConnection conn)
            : base(conn, 7)
        {
        }
    }
}
