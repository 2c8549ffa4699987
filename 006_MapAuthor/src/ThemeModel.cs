using System;
using System.Data;
using QuasaVia;

namespace MapAuthor
{
    // model for the drawing styles (table theme)
    public class ThemeModel : AbstractModel
    {
        private static Random random = new Random();

        public ThemeModel(DBConnection conn)
            : base(conn, 5)
        {
        }

        /// <summary>
        /// One of the styles that new layers and classes start from (theme_type_id 9001), or 0
        /// when there is none.
        /// </summary>
        public int getRandomTheme()
        {
            DataTable t = dbConnection.openQuery("select theme_id from theme where theme_type_id=9001");
            int id = t.Rows.Count == 0 ? 0 : Convert.ToInt32(t.Rows[random.Next(t.Rows.Count)][0]);
            t.Dispose();
            return id;
        }
    }
}
