using System;
using System.Windows.Forms;
using QuasaVia;
using valneza;

namespace MapAuthor
{
    /// <summary>
    /// One line showing the name of a theme row (a layer's or label's style, a map's background),
    /// with a button that edits the row through gsControl's FormTheme. A shared style (one not made
    /// by Theme.CloneDB) is copied first, and the copy becomes the selected theme.
    /// </summary>
    public class ThemeControl : UserControl
    {
        private TextBox txtTheme;
        private Button btnEdit;
        private DBConnection dbConnection;
        private int themeID = 0;

        public ThemeControl()
        {
            txtTheme = new TextBox();
            txtTheme.Name = "txtTheme";
            txtTheme.ReadOnly = true;
            txtTheme.Dock = DockStyle.Fill;
            btnEdit = new Button();
            btnEdit.Name = "btnEdit";
            btnEdit.Text = "...";
            btnEdit.Width = 30;
            btnEdit.Dock = DockStyle.Right;
            btnEdit.Click += new EventHandler(this.btnEdit_Click);
            this.Controls.Add(txtTheme);
            this.Controls.Add(btnEdit);
        }

        public void Populate(Form parent, DBConnection conn, int theme, string approot, bool labeltheme, bool allowedit)
        {
            dbConnection = conn;
            themeID = theme;
            btnEdit.Visible = allowedit;
            txtTheme.Text = new ThemeModel(conn).AsString(theme, "theme_name");
        }

        public int SelectedThemeID
        {
            get { return themeID; }
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            Theme theme = new Theme();
            theme.loadFromDB(dbConnection, themeID);
            gsControl.FormTheme formTheme = new gsControl.FormTheme();
            formTheme.showTheme(theme);
            if (formTheme.DialogResult == DialogResult.OK)
            {
                ThemeModel themeModel = new ThemeModel(dbConnection);
                if (themeModel.AsInt(themeID, "theme_type_id") != 9003)
                    themeID = theme.CloneDB(dbConnection, themeID, txtTheme.Text);
                themeModel.saveTheme(themeID, theme);
            }
        }
    }
}
