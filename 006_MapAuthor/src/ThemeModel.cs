using System;
using System.Data;
using System.Drawing;
using QuasaVia;
using valneza;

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
        /// Writes back what FormTheme edits: the line colour and width, the fill and the symbol size.
        /// </summary>
        public void saveTheme(int id, Theme theme)
        {
            SolidBrush fill = theme.ThemeBrush as SolidBrush;
            bool filled = fill != null && fill.Color.A > 0;
            dbConnection.StartCommand("update theme set theme_linecolour=?, theme_linewidth=?, theme_fillstyle=?, theme_fillcolour=?, theme_symbolsize=? where theme_id=?");
            dbConnection.AddParameter("linecolour", theme.ThemePen.Color.ToArgb());
            dbConnection.AddParameter("linewidth", theme.LineWidth);
            dbConnection.AddParameter("fillstyle", filled ? 0 : 1);
            dbConnection.AddParameter("fillcolour", filled ? fill.Color.ToArgb() : 0);
            dbConnection.AddParameter("symbolsize", theme.SymbolSize);
            dbConnection.AddParameter("id", id);
            dbConnection.CommitCommand("theme", "ThemeModel.saveTheme", 5);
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
