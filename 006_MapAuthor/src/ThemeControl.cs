using System.Windows.Forms;
using QuasaVia;

namespace MapAuthor
{
    /// <summary>
    /// One line showing the name of a theme row (a layer's or label's style, a map's background).
    /// </summary>
    public class ThemeControl : UserControl
    {
        private TextBox txtTheme;
        private int themeID = 0;

        public ThemeControl()
        {
            txtTheme = new TextBox();
            txtTheme.Name = "txtTheme";
            txtTheme.ReadOnly = true;
            txtTheme.Dock = DockStyle.Fill;
            this.Controls.Add(txtTheme);
        }

        public void Populate(Form parent, DBConnection conn, int theme, string approot, bool labeltheme, bool allowedit)
        {
            themeID = theme;
            txtTheme.Text = new ThemeModel(conn).AsString(theme, "theme_name");
        }

        public int SelectedThemeID
        {
            get { return themeID; }
        }
    }
}
