using QuasaVia;

namespace MapAuthor
{
    // model for the code lists (table dimension)
    public class DimensionModel : AbstractModel
    {
        public DimensionModel(DBConnection conn)
            : base(conn, 3)
        {
        }
    }
}
