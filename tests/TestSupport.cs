using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using QuasaVia;

// The tests share static state (the logger's file, the connection pool, open forms): run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace MapAuthor.Tests
{
    // Temporary folders, databases made from the shipped schema file, and the closing of modal boxes.
    static class TestSupport
    {
        // Runs action with the thread's culture set to name, then puts the old one back.
        public static void InCulture(string name, Action action)
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(name);
            try { action(); }
            finally { System.Threading.Thread.CurrentThread.CurrentCulture = culture; }
        }

        public static string RepoRoot
        {
            get
            {
                string d = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(d, "MapAuthor.sln")))
                    d = Path.GetDirectoryName(d.TrimEnd(Path.DirectorySeparatorChar));
                return d;
            }
        }

        public static string NewFolder()
        {
            string d = Path.Combine(Path.GetTempPath(), "mat" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(d);
            return d;
        }

        // A database file made by sqlite3 from 006_MapAuthor/db/mapauthor.sql.
        public static string CreateDatabase(string file)
        {
            ProcessStartInfo psi = new ProcessStartInfo("sqlite3", "\"" + file + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Write(File.ReadAllText(Path.Combine(RepoRoot, "006_MapAuthor", "db", "mapauthor.sql")));
                p.StandardInput.Close();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception("sqlite3 failed on " + file);
            }
            return file;
        }

        // A copy of tests/data/<name>.shp, .shx and .dbf in a new folder; returns the .shp path.
        public static string CopyShapefile(string name)
        {
            string dir = NewFolder();
            foreach (string ext in new[] { ".shp", ".shx", ".dbf" })
                File.Copy(Path.Combine(RepoRoot, "tests", "data", name + ext), dir + name + ext);
            return dir + name + ".shp";
        }

        // A shapefile map (view type 1002) of user 1 with one visible layer on shp; returns the map id.
        public static int AddShapeMap(DBConnection conn, string shp, int theme)
        {
            int map = conn.NextID();
            conn.execSQL("insert into map_view(map_view_id, map_view_name, view_type_id, sys_user_id, coord_type_id, back_theme_id) values("
                + map + ", 'Test map', 1002, 1, 8002, 1000001)");
            conn.execSQL("insert into layer(layer_id, map_view_id, layer_type_id, layer_visible, layer_dispord, layer_name, layer_shapefile, default_theme_id, layer_haslabels, layer_labelfield) values("
                + conn.NextID() + ", " + map + ", 2001, 1, 1, 'Squares', '" + shp + "', " + theme + ", 0, 'NAME')");
            return map;
        }

        public static string JetString(string file)
        {
            return "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"" + file + "\";Mode=Share Deny None;";
        }

        public static DBConnection OpenDatabase()
        {
            DBConnection conn = new DBConnection(JetString(CreateDatabase(NewFolder() + "mapauthor.mdb")), "");
            conn.Connect();
            return conn;
        }

        // Runs action while a timer answers every modal window it opens; returns their titles, one a line.
        public static string CloseModals(Action action, DialogResult answer = DialogResult.Cancel)
        {
            return DriveModals(action, f => f.DialogResult = answer);
        }

        // Runs action while a timer hands the innermost modal window to answer, which must close it.
        public static string DriveModals(Action action, Action<Form> answer)
        {
            string titles = "";
            List<Form> answered = new List<Form>();
            Timer t = new Timer();
            t.Interval = 200;
            t.Tick += delegate
            {
                Form modal = null;
                foreach (Form f in Application.OpenForms)
                    if (f.Modal) modal = f;
                if (modal == null || answered.Contains(modal)) return;
                answered.Add(modal);
                titles += modal.Text + "\n";
                // answered outside the tick, so a window that the answer opens is answered too
                modal.BeginInvoke((MethodInvoker)delegate { answer(modal); });
            };
            t.Start();
            try { action(); }
            finally { t.Stop(); t.Dispose(); }
            return titles;
        }

        // The control of form named name, wherever it is.
        public static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }
    }
}
