/*
 * Drives the map control end to end inside real forms. It covers opening a shapefile map from the
 * test database, reading painted pixels, zooming and panning through simulated mouse input,
 * picking and measuring, drawing a polygon, and cycling animated themes. It also covers writing
 * and publishing a Google Maps page and script, geocoding into a new shapefile, and the find
 * dialog. Most tests wrap the work in TestSupport.CloseModals and require an empty result, that
 * is, no dialog text. Position checks rest on the 10-pixels-per-unit layout from OpenSquares,
 * where pixel y grows downward and map y grows upward.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using gsControl;
using QuasaVia;
using valneza;
using Xunit;

namespace MapAuthor.Tests
{
    // The map control in a form under Xvfb, driven through its own mouse handlers.
    public class GsControlTests
    {
        /// <summary>
        /// Exposes the protected mouse handlers so a test can feed left-button presses, drags and
        /// releases, and right-button presses, at pixel positions.
        /// </summary>
        class TestMapControl : zentaZaControl
        {
            /// <summary>
            /// A click is a press followed by a release at the same point, with no move in between.
            /// </summary>
            public void Click(int x, int y) { Press(x, y); Release(x, y); }
            public void Press(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
            public void Drag(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
            public void Release(int x, int y) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
            /// <summary>
            /// Only a mouse-down is sent for the right button.
            /// </summary>
            public void RightClick(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Right, 1, x, y, 0)); }
        }

        // A 300 x 100 control showing the squares map: 10 pixels a map unit.
        static TestMapControl OpenSquares(DBConnection conn, Form form)
        {
            // Order matters here. The control is sized and shown on a form before createObjects,
            // and createObjects runs before openFromDB loads the map id that AddShapeMap returns
            // for the copied shapefile with theme 1000002.
            TestMapControl map = new TestMapControl();
            map.Size = new Size(300, 100);
            form.ClientSize = map.Size;
            form.Controls.Add(map);
            form.Show();
            map.TempFolder = TestSupport.NewFolder();
            map.createObjects();
            map.openFromDB(conn, TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("squares"), 1000002), 1);
            return map;
        }

        static double[] View(zentaZaControl map)
        {
            // Returns the view as X1, Y1, X2, Y2 in map units so a whole view compares as one
            // array.
            GSRectangle r = map.Map.Layout.Transformer.CurrentView;
            return new[] { r.X1, r.Y1, r.X2, r.Y2 };
        }

        [Fact]
        public void ShapefileMapIsOpenedDrawnAndSaved()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            using (Form form = new Form())
            {
                string png = TestSupport.NewFolder() + "map.png";
                Assert.Equal("", TestSupport.CloseModals(() =>
                {
                    zentaZaControl map = OpenSquares(conn, form);
                    Assert.True(map.IsMapOpen);
                    // The pixel at (50,50) must carry the same value that DBTable reads from theme
                    // 1000002's theme_fillcolour in the QuasaVia tests, while x=150 lies on white
                    // ground between the shapes.
                    Assert.Equal(Color.FromArgb(-2354116).ToArgb(), map.Map.Bitmaps.PaintBitmap.GetPixel(50, 50).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), map.Map.Bitmaps.PaintBitmap.GetPixel(150, 50).ToArgb());
                    map.saveAsPNG(png);
                }));
                // The saved PNG is checked at x=250, a point not sampled on screen.
                using (Bitmap b = new Bitmap(png))
                    Assert.Equal(Color.FromArgb(-2354116).ToArgb(), b.GetPixel(250, 50).ToArgb());
            }
        }

        [Fact]
        public void MouseAndCommandsZoomAndPan()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            using (Form form = new Form())
            {
                Assert.Equal("", TestSupport.CloseModals(() =>
                {
                    TestMapControl map = OpenSquares(conn, form);
                    // The dragged box from pixels (100,20) to (200,80) becomes map x 10..20.
                    // Because y is flipped over the 100-pixel height, it becomes map y 8..2,
                    // giving the view 10,2,20,8.
                    map.ZoomIn();
                    map.Press(100, 20);
                    map.Drag(200, 80);
                    map.Release(200, 80);
                    Assert.Equal(new[] { 10.0, 2, 20, 8 }, View(map));
                    // Zooming out doubles width and height about the centre (15,5), so 10 wide
                    // becomes 20 and 6 high becomes 12.
                    map.ZoomOut();
                    Assert.Equal(new[] { 5.0, -1, 25, 11 }, View(map));
                    // ZoomPrevious restores the view from before the last zoom, and ZoomAll
                    // returns to the full 30 by 10 extent.
                    map.ZoomPrevious();
                    Assert.Equal(new[] { 10.0, 2, 20, 8 }, View(map));
                    map.ZoomAll();
                    Assert.Equal(new[] { 0.0, 0, 30, 10 }, View(map));
                    // Dragging from x=150 to x=100 moves the content 50 pixels left, so the view
                    // shifts 5 units right, to 5..35.
                    map.Pan();
                    map.Press(150, 50);
                    map.Release(100, 50);
                    Assert.Equal(new[] { 5.0, 0, 35, 10 }, View(map));
                    // The layer-0 feature whose NAME is alpha is found, and the view then frames
                    // it.
                    Assert.True(map.zoomToFeature(0, "NAME", "alpha"));
                    Assert.Equal(new[] { -1.0, -1, 11, 11 }, View(map));
                }));
            }
        }

        [Fact]
        public void ClickIndicatesFeaturesAndMeasures()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            using (Form form = new Form())
            {
                // Declared outside CloseModals so the events can be checked after the wrapper
                // returns.
                gsEventArgs indicated = null, measured = null;
                Assert.Equal("", TestSupport.CloseModals(() =>
                {
                    TestMapControl map = OpenSquares(conn, form);
                    map.FeatureIndicatedEvent += (s, e) => indicated = e;
                    map.LengthIndicatedEvent += (s, e) => measured = e;
                    map.IndicateFeature();
                    // x=150 lands between the shapes, so no FeatureIndicatedEvent fires.
                    map.Click(150, 50);
                    Assert.Null(indicated);
                    map.Click(50, 50);
                    // After switching to length measuring, one click raises LengthIndicatedEvent.
                    map.measureLength();
                    map.Click(60, 40);
                }));
                // the first feature (index 0) counts as found
                Assert.Equal(new[] { 0 }, indicated.LayerList.ToArray());
                Assert.Equal(new[] { 0 }, indicated.IDList.ToArray());
                // The measured event reports layer 0, feature 0 and the click point 60,40.
                Assert.Equal(new double[] { 0, 0, 60, 40 }, new double[] { measured.Layer, measured.Feature, measured.X, measured.Y });
            }
        }

        [Fact]
        public void RightClickFinishesTheDrawnFeatureWithItsVertices()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            using (Form form = new Form())
            {
                gsEventArgs created = null;
                // With no CloseModals wrapper here, any dialog raised while drawing would block
                // the test.
                TestMapControl map = OpenSquares(conn, form);
                map.FeatureCreatedEvent += (s, e) => created = e;
                map.startDrawFeature((int)AbstractGSBase.GSUserFeatureTypes.UFTPolygon);
                // The three clicks at pixels (10,90), (20,20) and (80,90) become map vertices
                // (1,1), (2,8) and (8,1).
                map.Click(10, 90);
                map.Click(20, 20);
                map.Click(80, 90);
                // The right-click ends the polygon and raises FeatureCreatedEvent with the
                // vertices placed so far.
                map.RightClick(80, 90);
                Assert.Equal(5005, created.FeatureType);
                Assert.Equal(new[] { 1.0, 1, 2, 8, 8, 1 }, new[] { created.Points[0].X, created.Points[0].Y, created.Points[1].X, created.Points[1].Y, created.Points[2].X, created.Points[2].Y });
                // Finishing by right-click must not leave a FormCoordList open.
                foreach (Form f in Application.OpenForms)
                    Assert.False(f is FormCoordList);
            }
        }

        [Fact]
        public void AnimatedThemesCycleThroughTheClassFields()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            using (Form form = new Form())
            {
                TestMapControl map = OpenSquares(conn, form);
                // classes on NAME (alpha green, beta blue) and on VALUE (5 blue, 15 green)
                int layer = conn.readInt(conn.openQuery("select * from layer"), 0, "layer_id");
                // The class rows attach to the first layer's id. NAME classes match text with
                // display order 0 and 1, and VALUE classes match ranges 0..10 and 10..20 with
                // display order 2 and 3.
                foreach (string row in new[] { "1, 1000003, 0, 0, 'NAME', 0, 2, 'alpha'", "2, 1000004, 0, 0, 'NAME', 1, 2, 'beta'",
                    "3, 1000004, 0, 10, 'VALUE', 2, 1, ''", "4, 1000003, 10, 20, 'VALUE', 3, 1, ''" })
                    conn.execSQL("insert into rep_field(rep_field_id, theme_id, rep_field_minval, rep_field_maxval, rep_field_field, rep_field_dispord, rep_field_themetype, rep_field_textvalue, layer_id) values("
                        + row + ", " + layer + ")");
                // Reopening the map makes the control load the class rows just inserted.
                map.openFromDB(conn, conn.readInt(conn.openQuery("select * from map_view"), 0, "map_view_id"), 1);
                int green = -7278960, blue = -12156236;
                // The private timer handler is fetched by reflection so each step runs without
                // waiting on a timer.
                System.Reflection.MethodInfo tick = typeof(zentaZaControl).GetMethod("themeTimer_Tick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // The expected colours at the left and right square go NAME, then VALUE, then NAME
                // again, so the classes cycle with wrap-around.
                foreach (int[] colours in new[] { new[] { green, blue }, new[] { blue, green }, new[] { green, blue } })
                {
                    Assert.Equal(colours, new[] { map.Map.Bitmaps.PaintBitmap.GetPixel(50, 50).ToArgb(), map.Map.Bitmaps.PaintBitmap.GetPixel(250, 50).ToArgb() });
                    tick.Invoke(map, new object[] { null, System.EventArgs.Empty });
                }
                // The three ticks go NAME to VALUE, VALUE to NAME, and NAME to VALUE, so the VALUE
                // classes are described at the end.
                Assert.Equal("VALUE", map.Map.ViewDescription);
            }
        }

        [Fact]
        public void GoogleMapPageAndScriptAreWrittenAndPublished()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int mapId = conn.NextID();
            // The map centre is stored as x 25.5, y -30.25 at zoom 6. The script writes it
            // latitude first, as LatLng(-30.25,25.5).
            conn.execSQL("insert into map_view(map_view_id, map_view_name, view_type_id, sys_user_id, coord_type_id, back_theme_id, map_view_xc, map_view_yc, map_view_zoom) values("
                + mapId + ", 'Towns', 1001, 1, 8001, 1000001, 25.5, -30.25, 6)");
            int layerId = conn.NextID();
            string towns = TestSupport.CopyShapefile("towns");
            // The new layer's id names the drawLayer function in the script.
            conn.execSQL("insert into layer(layer_id, map_view_id, layer_type_id, layer_visible, layer_dispord, layer_name, layer_shapefile, default_theme_id) values("
                + layerId + ", " + mapId + ", 2001, 1, 1, 'Towns', '" + towns + "', 1000003)");
            string publish = TestSupport.NewFolder() + "towns.html";
            using (Form form = new Form())
            {
                zentaZaControl map = new zentaZaControl();
                form.Controls.Add(map);
                form.Show();
                map.TempFolder = TestSupport.NewFolder();
                Assert.Equal("", TestSupport.CloseModals(() =>
                {
                    map.createObjects();
                    map.openFromDB(conn, mapId, 1);
                    // Publishing writes the page and script to the given html path, besides the
                    // working gm.html and gm.js in TempFolder.
                    map.publishGoogleMap(conn, publish, mapId, 1);
                }));
                string js = File.ReadAllText(map.TempFolder + "gm.js");
                Assert.Contains("new google.maps.LatLng(-30.25,25.5)", js);
                Assert.Contains("zoom: 6", js);
                Assert.Contains("function drawLayer" + layerId + "(mp)", js);
                // This is a point from the towns shapefile, again written latitude first.
                Assert.Contains("new google.maps.LatLng(-33.92,18.42)", js);
                string html = File.ReadAllText(map.TempFolder + "gm.html");
                Assert.Contains("src=\"gm.js\"", html);
                Assert.Contains("mapscripts.js\"></script>", html);
                Assert.Contains("type=\"text/javascript\" src=\"http://maps.google.com", html);
                // a view saved since the map was opened (as the page's setView does) is kept by a redraw;
                // under a decimal-comma locale the page still writes, and reads back, dot decimals
                conn.execSQL("update map_view set map_view_zoom=9 where map_view_id=" + mapId);
                // Only the stored zoom changes, so the later redraw must read it back from the
                // database.
                gsEventArgs found = null, geocoded = null;
                map.GeocodedEvent += (s, e) => found = e;
                // The producer that the control gave the WebBrowser as its scripting object, whose
                // methods the page calls.
                GoogleMapProducer page = (GoogleMapProducer)((WebBrowser)map.Controls["webBrowser1"]).ObjectForScripting;
                page.GeocodedEvent += (s, e) => geocoded = e;
                TestSupport.InCulture("de-DE", () =>
                {
                    map.Redraw();
                    js = File.ReadAllText(map.TempFolder + "gm.js");
                    Assert.Contains("zoom: 9", js);
                    Assert.Contains("new google.maps.LatLng(-30.25,25.5)", js);
                    Assert.Contains("new google.maps.LatLng(-33.92,18.42)", js);
                    // an address found with no geocoding shapefile open is only reported
                    Assert.Equal("", TestSupport.CloseModals(() => page.setGeocoded("Home", "1 Main Rd", "-33.9", "18.4")));
                    Assert.NotNull(found);
                    // Geocoded X is the longitude and Y the latitude, read with dot decimals even
                    // though the culture uses commas.
                    Assert.Equal(new[] { 18.4, -33.9 }, new[] { geocoded.GeocodedX, geocoded.GeocodedY });
                    // setView passes map type, centre latitude and longitude, zoom, then two
                    // corners as latitude,longitude pairs. The view takes x from the longitudes
                    // and y from the latitudes: 18.5,-34.5,19.5,-33.5.
                    Assert.Equal("", TestSupport.CloseModals(() => page.setView("roadmap", "-33.9", "18.4", "9", "-34.5", "18.5", "-33.5", "19.5")));
                    Assert.Equal(new[] { 18.5, -34.5, 19.5, -33.5 }, View(map));
                });
                // a feature that cannot be read ends its layer's function, which the page still calls
                using (FileStream shp = new FileStream(towns, FileMode.Open)) shp.SetLength(100);
                // Cutting the shapefile to 100 bytes makes its features unreadable. The failed
                // read shows a dialog, so here CloseModals must return text.
                Assert.NotEqual("", TestSupport.CloseModals(() => map.Redraw()));
                js = File.ReadAllText(map.TempFolder + "gm.js");
                Assert.Contains("drawLayer" + layerId + "(mp);", js);
                // Split gives one more piece than separators, so equal piece counts mean equal
                // counts of '{' and '}'. Every block, including the cut-short layer function, is
                // closed.
                Assert.Equal(js.Split('{').Length, js.Split('}').Length);
                map.showGoogleFind(form);
                bool shown = false;
                foreach (Form f in Application.OpenForms)
                    shown |= f is FormGoogleFind && f.Visible;
                Assert.True(shown);
            }
            // The published script takes the html file's name with .js, and the published page
            // refers to it as towns.js.
            Assert.Contains("function drawLayer" + layerId + "(mp)", File.ReadAllText(publish.Replace(".html", ".js")));
            Assert.Contains("src=\"towns.js\"", File.ReadAllText(publish));
        }

        [Fact]
        public void GeocodedAddressesAreWrittenToTheShapefile()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            // The shapefile does not exist yet; geocoding creates it.
            string shp = TestSupport.NewFolder() + "places.shp";
            using (Form form = new Form())
            {
                zentaZaControl map = new zentaZaControl();
                form.Controls.Add(map);
                form.Show();
                map.TempFolder = TestSupport.NewFolder();
                map.createObjects();
                // The order is createObjects, openForGeocoding, the setGeocoded calls, then
                // completeGeocoding, which writes the file.
                map.openForGeocoding(shp, conn);
                // the page hands each result to the producer it was given as window.external
                GoogleMapProducer page = (GoogleMapProducer)((WebBrowser)map.Controls["webBrowser1"]).ObjectForScripting;
                page.setGeocoded("Home", "1 Main Rd", "-33.9", "18.4");
                page.setGeocoded("Work", "2 Long St", "-33.8", "18.5");
                map.completeGeocoding();
            }
            ShapeVectorSource points = new ShapeVectorSource();
            Assert.True(points.OpenFile(shp));
            Assert.Equal(2, points.TotalFeatureCount);
            // The point's X holds the longitude passed to setGeocoded.
            Assert.Equal(18.4, points.getFeature(0, true).Geometries.Items(0).X(0), 6);
            DBFAttrTable rows = new DBFAttrTable();
            Assert.True(rows.Open("", shp.Replace(".shp", ".dbf")));
            Assert.Equal(2, rows.RecordCount());
            rows.gotoRecord(0);
            // DBF character fields come back padded, hence Trim.
            Assert.Equal("Home", rows.getFieldValue("DESCRIP").Trim());
            // The Y attribute stores the latitude.
            Assert.Equal(-33.9, double.Parse(rows.getFieldValue("Y")), 6);
        }

        [Fact]
        public void FindWorksOnTheLayersShownInTheLegend()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map = TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("roads"), 1000002);
            // A Towns layer at display order 0 is added beside the layer that AddShapeMap creates.
            conn.execSQL("insert into layer(layer_id, map_view_id, layer_type_id, layer_visible, layer_dispord, layer_name, layer_shapefile, default_theme_id) values("
                + conn.NextID() + ", " + map + ", 2001, 1, 0, 'Towns', '" + TestSupport.CopyShapefile("towns") + "', 1000003)");
            using (Form form = new Form())
            {
                TestMapControl control = new TestMapControl();
                control.Size = new Size(300, 100);
                form.Controls.Add(control);
                form.Show();
                control.TempFolder = TestSupport.NewFolder();
                control.createObjects();
                control.openFromDB(conn, map, 1);
                // Layer 0 is taken out of the legend before the find form opens.
                control.Map.Layers.Items(0).ShowInLegend = false;
                control.showFindFeatureForm(form);
                FormFind find = null;
                foreach (Form f in Application.OpenForms)
                    if (f is FormFind && f.Visible) find = (FormFind)f;
                // The layer box then opens on Squares.
                Assert.Equal("Squares", TestSupport.Find<ComboBox>(find, "cbLayer").Text);
                TestSupport.Find<TextBox>(find, "txtValue").Text = "bc";
                // findValue is private, so it is invoked directly to search for "bc" without
                // pressing a button.
                typeof(FormFind).GetMethod("findValue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(find, null);
                // Zooming to a vertical segment keeps x at 10 on both sides while only y gets
                // padding.
                TestSupport.Find<Button>(find, "btnZoomToFeature").PerformClick();
                // road bc runs from (10,0) to (10,10): padded by a quarter of its height above and below
                Assert.Equal(new[] { 10.0, -2.5, 10, 12.5 }, View(control));
                find.Close();
            }
        }
    }
}
