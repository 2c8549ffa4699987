using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using gsControl;
using MapAuthor;
using QuasaVia;
using valneza;
using Xunit;

namespace MapAuthor.Tests
{
    // The main window's menu jobs, with the dialogs answered the way a user would.
    public class MapAuthorTests
    {
        static FormMain Start(DBConnection conn)
        {
            string app = TestSupport.NewFolder();
            Directory.CreateDirectory(app + "temp");
            FormMain main = new FormMain(new MAuthController(conn, app));
            main.Show();
            Application.DoEvents();
            return main;
        }

        static void Click(FormMain main, string item)
        {
            foreach (ToolStripMenuItem menu in main.MainMenuStrip.Items)
                foreach (ToolStripItem mi in menu.DropDownItems)
                    if (mi.Name == item) mi.PerformClick();
        }

        // Opens file in a file dialog, picks choice in a lookup, and accepts anything else.
        static void Answer(Form f, string file, string choice)
        {
            if (f.Text == "Open")
            {
                foreach (Control c in f.Controls)
                    if (c.GetType() == typeof(ComboBox) && c.Text == "") c.Text = file;
                foreach (Control c in f.Controls)
                    if (c is Button && c.Text == "Open") { ((Button)c).PerformClick(); return; }
            }
            if (f is FormLookup)
            {
                ComboBox cb = TestSupport.Find<ComboBox>(f, "comboBox1");
                cb.SelectedIndex = cb.Items.IndexOf(choice);
                TestSupport.Find<Button>(f, "btnOK").PerformClick();
                return;
            }
            f.DialogResult = DialogResult.OK;
        }

        static Color PixelAt(FormMain main, double x, double y)
        {
            GSPoint p = new GSPoint(x, y);
            main.MapControl.Map.Layout.Transformer.CoordinateToDevice(ref p);
            return main.MapControl.Map.Bitmaps.PaintBitmap.GetPixel(p.iX, p.iY);
        }

        static int LayerOf(DBConnection conn, int map)
        {
            return conn.readInt(conn.openQuery("select * from layer where map_view_id=" + map), 0, "layer_id");
        }

        [Fact]
        public void ShapefileMapIsMadeWithItsFirstLayer()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            string shp = TestSupport.CopyShapefile("squares");
            using (FormMain main = Start(conn))
            {
                string titles = TestSupport.DriveModals(() => Click(main, "miNewShape"), f => Answer(f, shp, "Single theme"));
                Assert.StartsWith("New map\nOpen\nRepresentation\nLayer data\nNew shapefile\n", titles);
                DataTable map = conn.openQuery("select * from map_view where view_type_id=1002");
                int id = conn.readInt(map, 0, "map_view_id");
                Assert.StartsWith("New map: squares", conn.readStr(map, 0, "map_view_name"));
                Assert.Equal(30, conn.readDbl(map, 0, "map_view_x2"));
                DataTable layer = conn.openQuery("select * from layer where map_view_id=" + id);
                Assert.Equal(1, layer.Rows.Count);
                Assert.Equal(shp, conn.readStr(layer, 0, "layer_shapefile"));
                Assert.Equal(4001, conn.readInt(layer, 0, "rep_type_id"));
                Assert.True(conn.readInt(layer, 0, "ext_data_id") > 0);
                DataTable view = conn.openQuery("select * from user_view where map_view_id=" + id);
                Assert.Equal(1, view.Rows.Count);
                Assert.Equal(30, conn.readDbl(view, 0, "user_view_x2"));
                DataTable fields = conn.openQuery("select * from field_def where field_def_isinfo=1 and layer_id=" + conn.readInt(layer, 0, "layer_id"));
                Assert.Equal(2, fields.Rows.Count);
                // the new map is open, drawn in the layer's own style
                Assert.Equal(1, main.MapControl.Map.Layers.Count);
                Assert.NotEqual(Color.White.ToArgb(), PixelAt(main, 5, 5).ToArgb());
                Assert.Equal(Color.White.ToArgb(), PixelAt(main, 15, 5).ToArgb());
            }
        }

        [Fact]
        public void GoogleMapIsMadeWithItsUserLayer()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            using (FormMain main = Start(conn))
            {
                TestSupport.DriveModals(() => Click(main, "miNewGoogle"), f => f.DialogResult = DialogResult.OK);
                DataTable map = conn.openQuery("select * from map_view where view_type_id=1001");
                Assert.Equal("New Google Maps-based map", conn.readStr(map, 0, "map_view_name"));
                Assert.Equal(6185, conn.readInt(map, 0, "country_id"));
                DataTable layer = conn.openQuery("select * from layer where map_view_id=" + conn.readInt(map, 0, "map_view_id"));
                Assert.Equal(1, layer.Rows.Count);
                Assert.Equal(2002, conn.readInt(layer, 0, "layer_type_id"));
                Assert.True(File.Exists(main.MapControl.TempFolder + "gm.js"));
            }
        }

        [Fact]
        public void LayerPropertiesAreWrittenBack()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map = TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("squares"), 1000002);
            using (FormMain main = Start(conn))
            {
                main.openMap(map);
                TestSupport.DriveModals(() => Click(main, "miEditLayer"), f =>
                {
                    if (f is FormShapeLayer)
                    {
                        TestSupport.Find<TextBox>(f, "layer_name").Text = "Boxes";
                        TestSupport.Find<CheckBox>(f, "layer_haslabels").Checked = true;
                        TestSupport.Find<GSNumericText>(f, "layer_resolution").Text = "12.5";
                    }
                    f.DialogResult = DialogResult.OK;
                });
                DataTable layer = conn.openQuery("select * from layer where map_view_id=" + map);
                Assert.Equal("Boxes", conn.readStr(layer, 0, "layer_name"));
                Assert.Equal(1, conn.readInt(layer, 0, "layer_haslabels"));
                Assert.Equal(12.5, conn.readDbl(layer, 0, "layer_resolution"));
                Assert.Equal("Boxes", main.MapControl.Map.Layers.Items(0).LayerName);
            }
        }

        [Fact]
        public void MapPropertiesAreWrittenBack()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map = TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("squares"), 1000002);
            using (FormMain main = Start(conn))
            {
                main.openMap(map);
                TestSupport.DriveModals(() => Click(main, "miProperties"), f =>
                {
                    TestSupport.Find<TextBox>(f, "map_view_name").Text = "Renamed";
                    f.DialogResult = DialogResult.OK;
                });
                Assert.Equal("Renamed", conn.readStr(conn.openQuery("select * from map_view where map_view_id=" + map), 0, "map_view_name"));
                Assert.Equal("MapAuthor - Renamed", main.Text);
            }
        }

        [Fact]
        public void FirstRunRepointsSamplePathsOnlyOnce()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            conn.execSQL("insert into ext_data values (10, 11001, 'C:\\data\\roads.shp', 'roads.dbf')");
            conn.execSQL("insert into layer(layer_id, layer_shapefile) values (11, 'C:\\data\\roads.shp')");
            conn.execSQL("insert into theme(theme_id, theme_symbolfile) values (12, 'D:\\art\\pin.png')");
            new NewInstallationHandler(conn, "/opt/ma/");
            Assert.Equal("/opt/ma/samples\\roads.shp", new DBTable(conn, "ext_data", 10).AsString("ext_data_file"));
            Assert.Equal("roads.dbf", new DBTable(conn, "ext_data", 10).AsString("ext_data_dbffile"));
            Assert.Equal("/opt/ma/samples\\roads.shp", new DBTable(conn, "layer", 11).AsString("layer_shapefile"));
            Assert.Equal("/opt/ma/samples\\pin.png", new DBTable(conn, "theme", 12).AsString("theme_symbolfile"));
            Assert.Equal(1, conn.readInt(conn.openQuery("select * from newinst"), 0, "newinst_flag"));
            new NewInstallationHandler(conn, "/srv/other/");
            Assert.Equal("/opt/ma/samples\\roads.shp", new DBTable(conn, "layer", 11).AsString("layer_shapefile"));
        }

        [Fact]
        public void MapIsOpenedFromTheMenuAndDrawn()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map = TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("squares"), 1000002);
            using (FormMain main = Start(conn))
            {
                TestSupport.DriveModals(() => Click(main, "miOpen"), f => Answer(f, null, "Test map"));
                Assert.Equal("MapAuthor - Test map", main.Text);
                Assert.Equal(Color.FromArgb(-2354116).ToArgb(), PixelAt(main, 25, 5).ToArgb());
            }
        }
    }
}
