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
            // The app folder gets a temp subfolder before the controller is built on it.
            string app = TestSupport.NewFolder();
            Directory.CreateDirectory(app + "temp");
            FormMain main = new FormMain(new MAuthController(conn, app));
            main.Show();
            // This lets the shown form load and paint before the test starts clicking.
            Application.DoEvents();
            return main;
        }

        static void Click(FormMain main, string item)
        {
            // Only one level of drop-down items is searched. Every item with a matching Name is
            // clicked, and a name that is not found does nothing.
            foreach (ToolStripMenuItem menu in main.MainMenuStrip.Items)
                foreach (ToolStripItem mi in menu.DropDownItems)
                    if (mi.Name == item) mi.PerformClick();
        }

        // Opens file in a file dialog, picks choice in a lookup, and accepts anything else.
        static void Answer(Form f, string file, string choice)
        {
            if (f.Text == "Open")
            {
                // the file's folder first, so the answer holds whatever folder the dialog starts in
                foreach (string name in new[] { Path.GetDirectoryName(file), file })
                {
                    // The exact type is compared, so ComboBox subclasses are left alone. Only
                    // empty boxes are filled, so typed text is never overwritten.
                    foreach (Control c in f.Controls)
                        if (c.GetType() == typeof(ComboBox) && c.Text == "") c.Text = name;
                    foreach (Control c in f.Controls)
                        if (c is Button && c.Text == "Open") ((Button)c).PerformClick();
                }
                return;
            }
            if (f is FormLookup)
            {
                ComboBox cb = TestSupport.Find<ComboBox>(f, "comboBox1");
                // If choice is not in the list, IndexOf gives -1, which clears the selection.
                cb.SelectedIndex = cb.Items.IndexOf(choice);
                TestSupport.Find<Button>(f, "btnOK").PerformClick();
                return;
            }
            f.DialogResult = DialogResult.OK;
        }

        static Color PixelAt(FormMain main, double x, double y)
        {
            GSPoint p = new GSPoint(x, y);
            // p is converted in place to device pixels, which are then read from the painted
            // bitmap.
            main.MapControl.Map.Layout.Transformer.CoordinateToDevice(ref p);
            return main.MapControl.Map.Bitmaps.PaintBitmap.GetPixel(p.iX, p.iY);
        }

        static int LayerOf(DBConnection conn, int map)
        {
            // This reads the first layer row of the map.
            return conn.readInt(conn.openQuery("select * from layer where map_view_id=" + map), 0, "layer_id");
        }

        [Fact]
        public void ShapefileMapIsMadeWithItsFirstLayer()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            string shp = TestSupport.CopyShapefile("squares");
            using (FormMain main = Start(conn))
            {
                // cancelled at the file dialog: no map is left behind, and none is current
                TestSupport.DriveModals(() => Click(main, "miNewShape"), f => f.DialogResult = f.Text == "Open" ? DialogResult.Cancel : DialogResult.OK);
                // After a cancelled file dialog, no map_view row may remain.
                Assert.Equal(0, conn.openQuery("select * from map_view").Rows.Count);
                // With no current map, Properties shows no dialog, so no title is recorded.
                Assert.Equal("", TestSupport.DriveModals(() => Click(main, "miProperties"), f => f.DialogResult = DialogResult.Cancel));
                string titles = TestSupport.DriveModals(() => Click(main, "miNewShape"), f => Answer(f, shp, "Single theme"));
                // Each dialog's title is recorded in the order it appeared.
                Assert.StartsWith("New map\nOpen\nRepresentation\nLayer data\nNew shapefile\n", titles);
                DataTable map = conn.openQuery("select * from map_view where view_type_id=1002");
                int id = conn.readInt(map, 0, "map_view_id");
                Assert.StartsWith("New map: squares", conn.readStr(map, 0, "map_view_name"));
                // 30 is the right edge of the squares shapefile's extent.
                Assert.Equal(30, conn.readDbl(map, 0, "map_view_x2"));
                DataTable layer = conn.openQuery("select * from layer where map_view_id=" + id);
                Assert.Equal(1, layer.Rows.Count);
                Assert.Equal(shp, conn.readStr(layer, 0, "layer_shapefile"));
                // This is the type stored for the "Single theme" answer given above.
                Assert.Equal(4001, conn.readInt(layer, 0, "rep_type_id"));
                Assert.True(conn.readInt(layer, 0, "ext_data_id") > 0);
                DataTable view = conn.openQuery("select * from user_view where map_view_id=" + id);
                Assert.Equal(1, view.Rows.Count);
                Assert.Equal(30, conn.readDbl(view, 0, "user_view_x2"));
                DataTable fields = conn.openQuery("select * from field_def where field_def_isinfo=1 and layer_id=" + conn.readInt(layer, 0, "layer_id"));
                Assert.Equal(2, fields.Rows.Count);
                // The two info fields must be the only field_def ids in the table, so no
                // definitions were written twice.
                Assert.Equal(2, conn.openQuery("select distinct field_def_id from field_def where field_def_id is not null").Rows.Count);
                // the new map is open, drawn in the layer's own style
                Assert.Equal(1, main.MapControl.Map.Layers.Count);
                // The first point lies inside a square and the second in the gap between squares.
                Assert.NotEqual(Color.White.ToArgb(), PixelAt(main, 5, 5).ToArgb());
                Assert.Equal(Color.White.ToArgb(), PixelAt(main, 15, 5).ToArgb());
                // a shapefile map has no Google layer, though it has a layer
                Assert.Equal(0, new MapModel(conn).getGoogleLayerID(id));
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
                // Opening a Google map writes gm.js into the map control's temp folder.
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
                // The open map's layer is renamed as well, not only its row.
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
                    if (f is FormMap)
                    {
                        TestSupport.Find<TextBox>(f, "map_view_name").Text = "Renamed";
                        // the coordinate type sits in a group box
                        TestSupport.Find<ComboBox>(TestSupport.Find<LookupCombo>(f, "coord_type_id"), "comboBox1").SelectedIndex = 0;
                        // the background, shared by every new map, is edited as the map's own copy
                        TestSupport.Find<Button>(TestSupport.Find<ThemeControl>(f, "bgTheme"), "btnEdit").PerformClick();
                    }
                    else
                        TestSupport.Find<Button>(f, "btnFillColour").BackColor = Color.Yellow;
                    f.DialogResult = DialogResult.OK;
                });
                DataTable row = conn.openQuery("select * from map_view where map_view_id=" + map);
                Assert.Equal("Renamed", conn.readStr(row, 0, "map_view_name"));
                // Picking index 0 in the coordinate lookup stores 8001.
                Assert.Equal(8001, conn.readInt(row, 0, "coord_type_id"));
                Assert.Equal("MapAuthor - Renamed", main.Text);
                Assert.Equal(Color.Yellow.ToArgb(), new DBTable(conn, "theme", conn.readInt(row, 0, "back_theme_id")).AsInt("theme_fillcolour"));
                // Theme 1000001 must keep its fill, because the yellow went to the map's copy.
                Assert.Equal(-1, new DBTable(conn, "theme", 1000001).AsInt("theme_fillcolour"));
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
            // The folder of each stored path becomes the install folder plus "samples", joined
            // with a backslash: 'C:\data\roads.shp' with "/opt/ma/" gives
            // "/opt/ma/samples\roads.shp".
            Assert.Equal("/opt/ma/samples\\roads.shp", new DBTable(conn, "ext_data", 10).AsString("ext_data_file"));
            // The dbf name has no folder, so it is left unchanged.
            Assert.Equal("roads.dbf", new DBTable(conn, "ext_data", 10).AsString("ext_data_dbffile"));
            Assert.Equal("/opt/ma/samples\\roads.shp", new DBTable(conn, "layer", 11).AsString("layer_shapefile"));
            Assert.Equal("/opt/ma/samples\\pin.png", new DBTable(conn, "theme", 12).AsString("theme_symbolfile"));
            // newinst_flag = 1 marks the first run as done.
            Assert.Equal(1, conn.readInt(conn.openQuery("select * from newinst"), 0, "newinst_flag"));
            new NewInstallationHandler(conn, "/srv/other/");
            // A second handler with a different folder must change nothing.
            Assert.Equal("/opt/ma/samples\\roads.shp", new DBTable(conn, "layer", 11).AsString("layer_shapefile"));
        }

        [Fact]
        public void MapIsOpenedFromTheMenuAndDrawn()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map = TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("squares"), 1000002);
            using (FormMain main = Start(conn))
            {
                // No file dialog appears here; the map is picked by name from the lookup.
                TestSupport.DriveModals(() => Click(main, "miOpen"), f => Answer(f, null, "Test map"));
                Assert.Equal("MapAuthor - Test map", main.Text);
                Assert.Equal(Color.FromArgb(-2354116).ToArgb(), PixelAt(main, 25, 5).ToArgb());
            }
        }

        static int Fill(DBConnection conn, DataTable classes, int row)
        {
            return new DBTable(conn, "theme", conn.readInt(classes, row, "theme_id")).AsInt("theme_fillcolour");
        }

        [Fact]
        public void DistinctValueClassesAreDrawnInTheirColours()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map = TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("squares"), 1000002);
            // Every layer is switched to 4002, so Edit Layer opens the "Distinct values" dialog.
            conn.execSQL("update layer set rep_type_id=4002");
            using (FormMain main = Start(conn))
            {
                main.openMap(map);
                string titles = TestSupport.DriveModals(() => Click(main, "miEditLayer"), f => f.DialogResult = DialogResult.OK);
                Assert.Contains("Distinct values", titles);
                DataTable classes = conn.openQuery("select * from rep_field order by rep_field_textvalue");
                // The squares have two distinct values, so accepting the dialog makes one class
                // for each.
                Assert.Equal(2, classes.Rows.Count);
                Assert.StartsWith("alpha", conn.readStr(classes, 0, "rep_field_textvalue"));
                Assert.Equal(Fill(conn, classes, 0), PixelAt(main, 5, 5).ToArgb());
                Assert.Equal(Fill(conn, classes, 1), PixelAt(main, 25, 5).ToArgb());
            }
        }

        [Fact]
        public void NumericRangesOfEqualSizeAndEqualCount()
        {
            // three towns in two classes: the count's last class takes the one left over
            DBConnection conn = TestSupport.OpenDatabase();
            int map = TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("towns"), 1000003);
            // Both methods run on the same layer. The second run must still leave exactly two
            // classes, so each run replaces the earlier classes rather than adding to them.
            foreach (bool count in new[] { false, true })
            {
                TestSupport.DriveModals(() => FormNumericThemes.showThemes(null, LayerOf(conn, map), conn), f =>
                {
                    // Index 1 of the field list is POP, as checked below.
                    TestSupport.Find<ComboBox>(f, "comboBox1").SelectedIndex = 1;
                    TestSupport.Find<NumericUpDown>(f, "nudRanges").Value = 2;
                    TestSupport.Find<RadioButton>(f, count ? "rbEqualCount" : "rbEqualSize").Checked = true;
                    f.DialogResult = DialogResult.OK;
                });
                DataTable classes = conn.openQuery("select * from rep_field order by rep_field_dispord");
                Assert.Equal(2, classes.Rows.Count);
                Assert.Equal("POP", conn.readStr(classes, 0, "rep_field_field"));
                // The populations run from 3.7e6 to 5.6e6. Equal size splits at (3.7e6 + 5.6e6) /
                // 2 = 4.65e6. Equal count puts the lowest town alone, at 3.7e6 to 3.7e6, and the
                // other two in 4.6e6 to 5.6e6.
                Assert.Equal(count ? new[] { 3.7e6, 3.7e6, 4.6e6, 5.6e6 } : new[] { 3.7e6, 4.65e6, 4.65e6, 5.6e6 }, new[] {
                    conn.readDbl(classes, 0, "rep_field_minval"), conn.readDbl(classes, 0, "rep_field_maxval"),
                    conn.readDbl(classes, 1, "rep_field_minval"), conn.readDbl(classes, 1, "rep_field_maxval") });
            }
            using (FormMain main = Start(conn))
            {
                // The equal-count classes were written last, so they are the ones drawn.
                main.openMap(map);
                Click(main, "miZoomOut");
                // the towns' symbols are a pixel wide: Johannesburg is drawn as Cape Town, its class
                Color johannesburg = PixelAt(main, 28.05, -26.2);
                Assert.NotEqual(Color.White.ToArgb(), johannesburg.ToArgb());
                Assert.Equal(PixelAt(main, 18.42, -33.92), johannesburg);
            }
            // under a decimal comma three classes of equal size still get their fractional bounds
            TestSupport.InCulture("de-DE", () => TestSupport.DriveModals(() => FormNumericThemes.showThemes(null, LayerOf(conn, map), conn), f =>
            {
                if (f is FormNumericThemes)
                {
                    TestSupport.Find<ComboBox>(f, "comboBox1").SelectedIndex = 1;
                    TestSupport.Find<NumericUpDown>(f, "nudRanges").Value = 3;
                    TestSupport.Find<RadioButton>(f, "rbEqualSize").Checked = true;
                }
                f.DialogResult = DialogResult.OK;
            }));
            DataTable thirds = conn.openQuery("select * from rep_field order by rep_field_dispord");
            Assert.Equal(3, thirds.Rows.Count);
            // The first of three equal classes ends at 3.7e6 + 1.9e6 / 3, about 4.333e6, compared
            // to three decimal places.
            Assert.Equal(3.7e6 + 1.9e6 / 3, conn.readDbl(thirds, 0, "rep_field_maxval"), 3);
        }

        [Fact]
        public void NewLayerGetsItsExternalDataRow()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            MAuthController ctl = new MAuthController(conn, TestSupport.NewFolder());
            int id = -1;
            TestSupport.DriveModals(() => id = FormExtData.getNewExtData("/d/roads.shp", ctl, "/d/roads.csv"), f =>
            {
                // Picking index 1 stores data type 11002.
                TestSupport.Find<ComboBox>(f, "comboBox1").SelectedIndex = 1;
                f.DialogResult = DialogResult.OK;
            });
            DBTable row = new DBTable(conn, "ext_data", id);
            Assert.Equal(11002, row.AsInt("data_type_id"));
            // The third argument is stored as the data file.
            Assert.Equal("/d/roads.csv", row.AsString("ext_data_file"));
            // The dbf path is the shapefile path with its extension changed: "/d/roads.shp" gives
            // "/d/roads.dbf".
            Assert.Equal("/d/roads.dbf", row.AsString("ext_data_dbffile"));
            // This time the dialog is closed without OK, so the call returns 0 and adds no second
            // row.
            TestSupport.CloseModals(() => id = FormExtData.getNewExtData("/d/roads.shp", ctl, "/d/roads.csv"));
            Assert.Equal(0, id);
            Assert.Equal(1, conn.openQuery("select * from ext_data").Rows.Count);
        }

        [Fact]
        public void ThemeIsEditedThroughThemeControlAndFormTheme()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            using (Form host = new Form())
            {
                ThemeControl control = new ThemeControl();
                host.Controls.Add(control);
                host.Show();
                // the shared style Green is copied before it is edited; the copy is edited in place
                control.Populate(host, conn, 1000003, "", false, true);
                int copy = 0;
                foreach (int width in new[] { 3, 4 })
                {
                    TestSupport.DriveModals(() => TestSupport.Find<Button>(control, "btnEdit").PerformClick(), f =>
                    {
                        TestSupport.Find<NumericUpDown>(f, "nudLineWidth").Value = width;
                        TestSupport.Find<Button>(f, "btnFillColour").BackColor = Color.Blue;
                        f.DialogResult = DialogResult.OK;
                    });
                    // Editing the shared style Green must move the control to a new theme id.
                    Assert.NotEqual(1000003, control.SelectedThemeID);
                    // The second edit must reuse the copy made by the first edit, not make
                    // another.
                    Assert.True(copy == 0 || copy == control.SelectedThemeID);
                    copy = control.SelectedThemeID;
                }
                DBTable theme = new DBTable(conn, "theme", copy);
                Assert.Equal("Green", theme.AsString("theme_name"));
                Assert.Equal(4, theme.AsInt("theme_linewidth"));
                Assert.Equal(0, theme.AsInt("theme_fillstyle"));
                Assert.Equal(Color.Blue.ToArgb(), theme.AsInt("theme_fillcolour"));
            }
            // The original Green keeps its line width of 1.
            Assert.Equal(1, new DBTable(conn, "theme", 1000003).AsInt("theme_linewidth"));
        }

        [Fact]
        public void DrawnFeaturesAreKeptOnAGoogleMapAndWrittenIntoItsPage()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map = TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("squares"), 1000002);
            using (FormMain main = Start(conn))
            {
                // a shapefile map has no user layer: nothing is kept, and none is made
                main.openMap(map);
                // Draw Polygon opens the coordinate list as a form that does not block, which is
                // found below among the open forms.
                Click(main, "miDrawPolygon");
                FormCoordList list = null;
                foreach (Form f in Application.OpenForms)
                    if (f is FormCoordList) list = (FormCoordList)f;
                list.addCoordinate(1, 1);
                list.addCoordinate(2, 8);
                list.addCoordinate(8, 2);
                TestSupport.Find<Button>(list, "btnOK").PerformClick();
                Assert.Equal(0, conn.openQuery("select * from user_feat").Rows.Count);
                // The map still has its single layer, so no user layer was created.
                Assert.Equal(1, conn.openQuery("select * from layer where map_view_id=" + map).Rows.Count);

                // a Google map keeps them on its user layer; the page that previews them has no engine
                // here, so the features are handed over as the coordinate list's OK hands them
                TestSupport.DriveModals(() => Click(main, "miNewGoogle"), f => f.DialogResult = DialogResult.OK);
                int google = conn.readInt(conn.openQuery("select * from map_view where view_type_id=1001"), 0, "map_view_id");
                // Each array holds the feature type first, then x, y pairs. 5005 gets three
                // polygon points, and 5010 gets two opposite corners.
                foreach (double[] xy in new[] { new double[] { 5005, 1, 1, 2, 8, 8, 2 }, new double[] { 5010, 30, -20, 25, -25 } })
                {
                    gsEventArgs e = new gsEventArgs(xy[1], xy[2]) { FeatureType = (int)xy[0] };
                    for (int i = 1; i < xy.Length; i += 2)
                        e.Points.Add(new GSPoint(xy[i], xy[i + 1]));
                    main.MapControl.featureAccepted(e);
                }
                DataTable feature = conn.openQuery("select * from user_feat order by feature_type_id");
                Assert.Equal(5005, conn.readInt(feature, 0, "feature_type_id"));
                Assert.Equal(5010, conn.readInt(feature, 1, "feature_type_id"));
                int id = conn.readInt(feature, 0, "user_feat_id"), rect = conn.readInt(feature, 1, "user_feat_id");
                // The polygon keeps exactly its three points, with no repeated closing point.
                Assert.Equal(3, conn.openQuery("select * from user_coord where user_feat_id=" + id).Rows.Count);
                string page = TestSupport.NewFolder() + "page.html";
                main.MapControl.publishGoogleMap(conn, page, google, 1);
                // The script is written beside the page, with the same name and a .js extension.
                string js = File.ReadAllText(page.Replace(".html", ".js"));
                // Points are written as LatLng(y, x) in the order they were added, so (2,8) is
                // written as LatLng(8,2).
                Assert.Contains("var coords" + id + "=[new google.maps.LatLng(1,1),\nnew google.maps.LatLng(8,2),\nnew google.maps.LatLng(2,8)];", js);
                Assert.Contains("new google.maps.Polygon({paths: coords" + id, js);
                // The corners (30,-20) and (25,-25) become bounds from LatLng(-25,25), the lowest
                // y and x, to LatLng(-20,30), the highest.
                Assert.Contains("var rect" + rect + "=new google.maps.Rectangle({bounds: new google.maps.LatLngBounds(new google.maps.LatLng(-25,25), new google.maps.LatLng(-20,30))", js);
            }
        }

        [Fact]
        public void NewGoogleMapBecomesTheCurrentMap()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            MAuthController ctl = new MAuthController(conn, TestSupport.NewFolder());
            int id = 0;
            // The new map has to become current even without a main window.
            TestSupport.CloseModals(() => id = FormMap.appendMap(null, ctl, 1001), DialogResult.OK);
            Assert.True(id > 0);
            Assert.Equal(id, ctl.CurrentMapID);
        }

        [Fact]
        public void LayerForAGoogleMapMustBeInLatitudeAndLongitude()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            MAuthController ctl = new MAuthController(conn, TestSupport.NewFolder());
            TestSupport.CloseModals(() => ctl.CurrentMapID = FormMap.appendMap(null, ctl, 1001), DialogResult.OK);
            int result = 0;
            string titles = TestSupport.DriveModals(() => result = FormShapeLayer.addMapLayer(null, ctl),
                f => Answer(f, TestSupport.CopyShapefile("blocks"), "Single theme"));
            // The blocks shapefile is refused, so its layer is not made and the call returns -1.
            Assert.Equal("Open\nRepresentation\nIncorrect coordinate type\n", titles);
            Assert.Equal(-1, result);
            // The only remaining layer is the Google map's own user layer.
            Assert.Equal(1, conn.openQuery("select * from layer").Rows.Count);
        }
    }
}
