/*
 * Tests the wider drawing and session features on small bitmaps whose pixels are checked at worked
 * positions. The features are themes, saved views, labels, trackers, charts, legends, scale bars,
 * sessions, mouse tools, image layers, downloads, grid lines, SVG colours and configuration. Most
 * tests build either the squares map from the test database through SquaresMap or a bare
 * transformer through Device. They read results back through the small helpers Box, Ink, Count and
 * Fill. Some tests set static settings such as GSConfig.mapOutputPath and the error log file name,
 * which stay set for the tests that run after them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using QuasaVia;
using valneza;
using Xunit;

namespace MapAuthor.Tests
{
    public class ValnezaViewTests
    {
        static readonly Color Red = Color.FromArgb(-2354116);

        // The squares map (red) on a 300 x 100 device: 10 pixels a unit, device (10x, 100-10y).
        static MapView SquaresMap(DBConnection conn, out int map)
        {
            map = TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("squares"), 1000002);
            MapView view = new MapView();
            view.setupDeviceDims(300, 100, 0, 0, 0);
            Assert.True(view.loadFromDB(conn, 1, map, false));
            return view;
        }

        // A transformer showing 0..w by 0..h, one pixel a unit.
        static CoordinateTransformer Device(int w, int h)
        {
            CoordinateTransformer ct = new CoordinateTransformer { DeviceWidth = w, DeviceHeight = h };
            ct.CurrentView.Assign(new GSRectangle(0, 0, w, h));
            // The global rectangle equals the view, so ZoomAll has nowhere wider to go.
            ct.GlobalRect.Assign(ct.CurrentView);
            return ct;
        }

        static double[] Box(GSRectangle r)
        {
            return new[] { r.X1, r.Y1, r.X2, r.Y2 };
        }

        /// <summary>
        /// A new Bitmap starts fully transparent, so any pixel with alpha above zero in columns
        /// x1..x2 (inclusive) over every row means something was drawn there.
        /// </summary>
        static bool Ink(Bitmap b, int x1, int x2)
        {
            for (int x = x1; x <= x2; x++)
                for (int y = 0; y < b.Height; y++)
                    if (b.GetPixel(x, y).A > 0) return true;
            return false;
        }

        static int Count(Bitmap b, Func<Color, bool> match)
        {
            int n = 0;
            for (int x = 0; x < b.Width; x++)
                for (int y = 0; y < b.Height; y++)
                    if (match(b.GetPixel(x, y))) n++;
            return n;
        }

        /// <summary>
        /// The cast throws InvalidCastException unless the theme's brush is a SolidBrush.
        /// </summary>
        static int Fill(Theme t)
        {
            return ((SolidBrush)t.ThemeBrush).Color.ToArgb();
        }

        [Fact]
        public void ThemesAreReadClonedAndChosenByValue()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            Theme red = new Theme();
            red.loadFromDB(conn, 1000002);
            Assert.Equal(Red.ToArgb(), Fill(red));
            // CloneDB returns the id of a new theme row that keeps the fill and the line width of
            // 2 but takes the given name.
            int id = red.CloneDB(conn, 1000002, "Copy");
            Theme copy = new Theme();
            copy.loadFromDB(conn, id);
            Assert.Equal(Red.ToArgb(), Fill(copy));
            Assert.Equal(2, copy.LineWidth);
            Assert.Equal("Copy", conn.readStr(conn.openQuery("select * from theme where theme_id=" + id), 0, "theme_name"));

            // the classes of layer 7 come through the schema's view ml_theme; a reload replaces them
            conn.execSQL("insert into rep_field(rep_field_id, layer_id, theme_id, rep_field_label, rep_field_dispord) values(11, 7, 1000003, 'Low', 1)");
            conn.execSQL("insert into rep_field(rep_field_id, layer_id, theme_id, rep_field_label, rep_field_dispord) values(12, 7, 1000004, 'High', 2)");
            Themes themes = new Themes();
            themes.loadFromDB(conn, 7);
            // Loading twice still gives 2 classes, not 4, so a reload replaces the list instead of
            // adding to it.
            themes.loadFromDB(conn, 7);
            Assert.Equal(2, themes.ValueThemeCount);
            Assert.Equal("High", themes.ValueItems(1).ThemeLabel);
            Assert.Equal(Color.FromArgb(-12156236).ToArgb(), Fill(themes.ValueItems(1)));

            // feature 1 (VALUE 5) and feature 2 (VALUE 15) fall in different ranges
            DBFAttrTable table = new DBFAttrTable();
            table.Open("", Path.ChangeExtension(TestSupport.CopyShapefile("squares"), ".dbf"));
            Themes ranges = new Themes();
            ranges.addValueTheme(new Theme { ThemeField = "VALUE", ThemeMin = 0, ThemeMax = 10 });
            ranges.addValueTheme(new Theme { ThemeField = "VALUE", ThemeMin = 10, ThemeMax = 20 });
            // Assert.Same checks that getTheme returns the class object held in the list for the
            // record's range, not a copy.
            Assert.Same(ranges.ValueItems(0), table.getTheme(1, ranges, 0));
            Assert.Same(ranges.ValueItems(1), table.getTheme(2, ranges, 0));
        }

        [Fact]
        public void SavedViewAndFieldDefinitionsAreReadBack()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map;
            MapView view = SquaresMap(conn, out map);
            // A last argument of 0 keeps the box exact, so 20..30 by 0..10 is what gets saved and
            // read back.
            view.Layout.Transformer.zoomBox(20, 0, 30, 10, 0);
            view.updateCurrentView(conn);
            MapView again = new MapView();
            Assert.True(again.loadFromDB(conn, 1, map, false));
            Assert.Equal(new[] { 20.0, 0, 30, 10 }, Box(again.Layout.Transformer.CurrentView));

            Layer layer = again.Layers.Items(0);
            AbstractAttrTable table = layer.AttributeTable;
            // Field definitions are first built for the layer's fields, then edited directly in
            // field_def before being reloaded.
            table.buildFieldDefsTable(conn, layer.DatabaseID);
            conn.execSQL("update field_def set field_def_label='Name', field_def_isinfo=0 where field_def_field='NAME'");
            table.loadFieldDefsFromDB(conn, layer.DatabaseID);
            table.loadTooltipsFromDB(conn, layer.DatabaseID);
            // Both fields stay label fields, but with field_def_isinfo set to 0 NAME leaves the
            // tooltips, so only VALUE remains.
            Assert.Equal(2, table.LabelFields.Count);
            Assert.Equal("Name", table.LabelFields.Items(0).FieldLabel);
            Assert.Equal(1, table.ToolFieldCount);
            Assert.Equal("VALUE", table.ToolFields.Items(0).FieldName);
        }

        [Fact]
        public void LabelsThatWouldOverlapAreLeftOut()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("squares"), 1000002);
            conn.execSQL("update layer set layer_haslabels=1");
            Layer layer = new Layer();
            Assert.True(layer.loadFromDB(conn, conn.readInt(conn.openQuery("select * from layer"), 0, "layer_id")));
            // one pixel a unit: "alpha" at x 140 and "beta" at x 160
            CoordinateTransformer ct = Device(300, 100);
            // With this view, device x equals coordinate x + 135, so the two squares' label points
            // sit at device 140 and 160.
            ct.CurrentView.Assign(new GSRectangle(-135, -45, 165, 55));
            Labels labels = new Labels();
            foreach (bool overlaps in new[] { true, false })
            {
                labels.AllowOverlaps = overlaps;
                using (Bitmap b = new Bitmap(300, 100))
                {
                    using (Graphics g = Graphics.FromImage(b))
                        Assert.True(layer.drawLabels(labels, g, ct));
                    // Ink in columns 125..135 shows that the first label is drawn in both passes.
                    Assert.True(Ink(b, 125, 135));
                    // Ink in columns 163..185 appears only when overlaps are allowed, so with
                    // AllowOverlaps false the second label is dropped.
                    Assert.Equal(overlaps, Ink(b, 163, 185));
                }
            }
        }

        [Fact]
        public void TrackersDrawTheirSymbolLabelAndTrail()
        {
            DateTime t = new DateTime(2020, 1, 1, 10, 0, 0);
            TrackingObject bus = new TrackingObject { trackerKey = "bus" };
            bus.TrackerTheme.ThemeBrush = Brushes.Lime;
            bus.addCoordinate(new GSPoint(10, 50) { cTime = t });
            bus.addCoordinate(new GSPoint(90, 50) { cTime = t.AddMinutes(10) });
            bus.addDataField(new AttributeField { FieldName = "Speed", FieldValue = "40" });
            // The time window of an hour either side of t takes in both positions, and ShowHistory
            // draws the trail between them.
            Trackers trackers = new Trackers { ShowHistory = true, StartTime = t.AddHours(-1), EndTime = t.AddHours(1) };
            trackers.AddTracker(bus);
            Assert.Same(bus, trackers.Items("bus"));
            using (Bitmap b = new Bitmap(100, 100))
            {
                using (Graphics g = Graphics.FromImage(b))
                    trackers.DrawTrackers(g, Device(100, 100));
                // The pixel halfway along the trail from x 10 to x 90 on row 50 is blue, the
                // trail's colour.
                Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(50, 50).ToArgb());
                // the symbol stands at the newest position, (90,50), not at the oldest
                Func<int, bool> limeNear = x0 =>
                {
                    // The search covers a 19 by 19 pixel square around (x0, 50).
                    for (int x = x0 - 9; x <= x0 + 9; x++)
                        for (int y = 41; y <= 59; y++)
                            if (b.GetPixel(x, y).ToArgb() == Color.Lime.ToArgb()) return true;
                    return false;
                };
                Assert.True(limeNear(90));
                Assert.False(limeNear(10));
                Assert.True(Count(b, c => c.A > 0 && c.R + c.G + c.B == 0) > 0);   // the black "Speed: 40"
            }
        }

        [Fact]
        public void PieAndBarChartsAreDrawnOnTheFeatures()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map;
            MapView view = SquaresMap(conn, out map);
            // Off the server, drawLayerCharts also draws the layers, which is why the red squares
            // appear on the screen bitmap as well.
            view.Bitmaps.IsServer = false;
            foreach (AbstractChart chart in new AbstractChart[] { new PieChart(), new BarChart() })
            {
                AttributeField f = new AttributeField { FieldName = "VALUE", Selected = true };
                f.Theme.ThemeBrush = Brushes.Blue;
                chart.Fields.Add(f);
                // A fixed-size chart, so its size does not depend on the zoom.
                chart.isScalable = false;
                view.Layers.Items(0).AttributeTable.Chart = chart;
                // Redraw runs before each chart is drawn, and each pass replaces the layer's chart
                // with the next kind.
                view.Redraw();
                using (Bitmap screen = new Bitmap(300, 100))
                {
                    using (Graphics g = Graphics.FromImage(screen))
                        view.drawLayerCharts(g);
                    // a 20-pixel chart on the centroid (50,50), and, as drawLayers does off the server, the map
                    Assert.Equal(Color.Blue.ToArgb(), screen.GetPixel(50, 55).ToArgb());
                    // Device (20,20) is coordinate (2,8), inside the first square.
                    Assert.Equal(Red.ToArgb(), screen.GetPixel(20, 20).ToArgb());
                }
            }
        }

        [Fact]
        public void LegendShowsTheValueClassesOfALayer()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map;
            MapView view = SquaresMap(conn, out map);
            Theme big = new Theme { ThemeLabel = "Big" };
            big.ThemeBrush = Brushes.Blue;
            // Adding a value class gives the layer a second legend row below its name.
            view.Layers.Items(0).Themes.addValueTheme(big);
            LegendImage legend = new LegendImage("", "");
            legend.setupSize(200, 120, 0);
            // Populate reads the layers from the view; Draw must then run before saveToFile, so
            // that the image has content.
            legend.Populate(view);
            legend.Draw();
            string png = TestSupport.NewFolder() + "legend.png";
            Assert.True(legend.saveToFile(png));
            // the layer's name on the row at y 50, the class swatch on the next row
            using (Bitmap b = new Bitmap(png))
                Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(63, 88).ToArgb());
            // painted again, the caption is still centred on the legend's width
            using (Bitmap b = new Bitmap(200, 120))
            {
                using (Graphics g = Graphics.FromImage(b))
                    legend.PaintControl(g);
                Func<int, int, bool> inkAt = (x1, x2) =>
                {
                    for (int x = x1; x <= x2; x++)
                        for (int y = 0; y < 25; y++)
                            if (b.GetPixel(x, y).A > 0) return true;
                    return false;
                };
                // Ink in columns 105..120 of the top 25 rows but none in 0..60 shows the caption
                // placed about the middle of the 200-pixel width.
                Assert.True(inkAt(105, 120));
                Assert.False(inkAt(0, 60));
            }
        }

        [Fact]
        public void ScaleBarStepsDownWhenFewerThanTwoWouldFit()
        {
            MapView view = new MapView();
            view.setupDeviceDims(500, 100, 0, 0, 0);
            // Plain XY coordinates, whose units the scale bar takes as metres.
            view.Layout.Transformer.Projection.CoordinateType = AbstractGSBase.GSCoordinateTypes.ctXY;
            view.Layout.Transformer.CurrentView.Assign(new GSRectangle(0, 0, 2500, 500));
            ScaleBar bar = new ScaleBar();
            bar.setupDimensions(300, 40);
            // 5 m a pixel: steps of 1000 m (200 pixels) would fit once, so the steps are 100 m (20 pixels)
            bar.View = view;
            bar.Draw();
            string jpeg = TestSupport.NewFolder() + "bar.jpeg";
            Assert.True(bar.saveToFile(jpeg));
            using (Bitmap b = new Bitmap(jpeg))
            {
                // JPEG is lossy, so the checks use ranges. Step 0 (x 0..20) is dark, step 1
                // (20..40) is light, and step 14 (280..300) is dark again because its index is
                // even.
                Assert.InRange(b.GetPixel(10, 5).R, 0, 60);
                Assert.InRange(b.GetPixel(30, 5).R, 200, 255);
                Assert.InRange(b.GetPixel(290, 5).R, 0, 60);
            }
        }

        [Fact]
        public void ViewSessionDrawsZoomsAndPans()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map = TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("squares"), 1000002);
            GSConfig.mapOutputPath = TestSupport.NewFolder();
            // The session keeps the base address that is prefixed to the image names it reports.
            ViewSession session = new ViewSession("http://maps.example/");
            session.ViewWidth = 300;
            session.ViewHeight = 100;
            Assert.True(session.Map.loadFromDB(conn, 1, map, false));
            string png = session.drawMap();
            // The image name is the session id plus a draw counter, here _1 for the first draw,
            // written under mapOutputPath.
            Assert.Equal(GSConfig.mapOutputPath + session.SessionID + "_1.png", png);
            Assert.Equal("http://maps.example/" + session.SessionID + "_1.png", session.LastImage);
            using (Bitmap b = new Bitmap(png))
                Assert.Equal(Red.ToArgb(), b.GetPixel(50, 50).ToArgb());
            // The same draw also writes a legend image and a scale bar image, whose paths are held
            // in LastLegendImage and LastScalebarImage.
            using (Bitmap b = new Bitmap(session.LastLegendImage))
                Assert.Equal(Red.ToArgb(), b.GetPixel(17, 57).ToArgb());
            // 30 m over 300 pixels: 10 m steps of 100 pixels, black and white
            using (Bitmap b = new Bitmap(session.LastScalebarImage))
            {
                Assert.InRange(b.GetPixel(50, 5).R, 0, 60);
                Assert.InRange(b.GetPixel(150, 5).R, 200, 255);
            }
            // the next draw releases the bitmaps of the last one
            Bitmap first = session.Map.Bitmaps.PaintBitmap;
            session.drawMap();
            // Reading Width from a disposed System.Drawing Bitmap throws ArgumentException, which
            // shows that the bitmap was released.
            Assert.Throws<ArgumentException>(() => first.Width);

            // Device (150,50) is coordinate (15,5), and the 30 by 10 view halves about it to
            // 7.5..22.5 by 2.5..7.5.
            session.zoomIn(150, 50);
            Assert.Equal(new[] { 7.5, 2.5, 22.5, 7.5 }, Box(session.Map.Layout.Transformer.CurrentView));
            session.Pan(5, 0);
            // ZoomPrevious undoes the pan and returns to the zoomed view.
            session.ZoomPrevious();
            Assert.Equal(new[] { 7.5, 2.5, 22.5, 7.5 }, Box(session.Map.Layout.Transformer.CurrentView));

            string xml = TestSupport.NewFolder() + "views.xml";
            File.WriteAllText(xml, "<?xml version=\"1.0\"?>\n<views scale=\"2.5\">\n<view name=\"Towns\" url=\"http://a/\"/>\n"
                + "<view name=\"Roads\" description=\"Main roads\" xml-file=\"roads.xml\" url=\"http://b/\"/>\n</views>\n");
            ViewList list = new ViewList();
            Assert.True(list.loadFromXML(xml));
            Assert.Equal(2, list.ViewCount);
            // Looking up "roads" finds the view named "Roads".
            Assert.Equal("roads.xml", list.Views("roads").ViewXMLFile);
            // a number in the XML reads the same where the decimal separator is a comma
            XMLUtilities xu = new XMLUtilities();
            Assert.True(xu.LoadXMLFile(xml));
            // The scale attribute is read as 2.5 even under a culture whose decimal separator is a
            // comma.
            TestSupport.InCulture("de-DE", () => Assert.Equal(2.5, xu.getNodeAttrDouble(xu.XmlDoc.DocumentElement, "scale")));
        }

        static MouseEventArgs Mouse(int x, int y)
        {
            // A single left click at the device point (x, y).
            return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
        }

        [Fact]
        public void MouseDrawsUserGraphicsAndZooms()
        {
            MapView view = new MapView();
            // A 100 by 100 device over 0..100, so device y is 100 minus coordinate y.
            view.setupDeviceDims(100, 100, 0, 0, 0);
            CoordinateTransformer ct = view.Layout.Transformer;
            ct.CurrentView.Assign(new GSRectangle(0, 0, 100, 100));
            using (Bitmap screen = new Bitmap(100, 100))
            using (Graphics g = Graphics.FromImage(screen))
            {
                // The handler draws its feedback through the device graphics set here, which is
                // the screen bitmap.
                view.Bitmaps.DeviceGraphics = g;
                MouseKeyHandler mouse = new MouseKeyHandler(view.Bitmaps, view, new UserControl());
                mouse.CommandState = MouseKeyHandler.eCommandState.csDrawRectangle;
                // The drag from (10,10) to (30,40) leaves a rectangle whose left edge runs down x
                // 10, through pixel (10,25).
                mouse.handleLeftDown(Mouse(10, 10), g);
                mouse.handleMouseMoved(Mouse(30, 40), g);
                mouse.handleLeftUp(Mouse(30, 40), g);
                // a circle of radius 20 about (60,40), device (60,60), centre pressed and edge released
                mouse.CommandState = MouseKeyHandler.eCommandState.csDrawCircle;
                mouse.handleLeftDown(Mouse(60, 60), g);
                mouse.handleMouseMoved(Mouse(80, 60), g);
                mouse.handleLeftUp(Mouse(80, 60), g);
                using (Bitmap b = new Bitmap(100, 100))
                {
                    using (Graphics gb = Graphics.FromImage(b))
                        mouse.UserGraphics.Draw(gb, ct);
                    Assert.Equal(Color.Red.ToArgb(), b.GetPixel(10, 25).ToArgb());
                    Assert.Equal(Color.Red.ToArgb(), b.GetPixel(80, 60).ToArgb());
                    Assert.Equal(Color.Red.ToArgb(), b.GetPixel(60, 40).ToArgb());
                    // The centre is transparent, so the circle is drawn as an outline only.
                    Assert.Equal(0, b.GetPixel(60, 60).A);
                }

                // ZoomIn switches the handler into box-zoom mode for the next drag.
                mouse.ZoomIn();
                mouse.handleLeftDown(Mouse(20, 20), g);
                mouse.handleMouseMoved(Mouse(60, 60), g);
                // While the button is held, a black box is drawn on the screen; (20,40) is on its
                // left edge.
                Assert.Equal(Color.Black.ToArgb(), screen.GetPixel(20, 40).ToArgb());
                mouse.handleLeftUp(Mouse(60, 60), g);
                // The device box (20,20)..(60,60) becomes x 20..60 and y 100-60..100-20, that is
                // 40..80.
                Assert.Equal(new[] { 20.0, 40, 60, 80 }, Box(ct.CurrentView));
            }
        }

        [Fact]
        public void ImageLayerIsPlacedByItsTwoReferencePoints()
        {
            string file = TestSupport.NewFolder() + "image.png";
            using (Bitmap img = new Bitmap(10, 10))
            {
                using (Graphics g = Graphics.FromImage(img))
                {
                    g.Clear(Color.Blue);
                    // The image's left half is blue and its right half lime.
                    g.FillRectangle(Brushes.Lime, 5, 0, 5, 10);
                }
                img.Save(file, ImageFormat.Png);
            }
            // pixel (2,8) is at (20,20) and pixel (8,2) at (80,80), so the image covers 0..100 both ways
            LayerImage layer = new LayerImage { ImageFile = file };
            // iX and iY are pixel positions in the image, while X and Y are the map coordinates
            // they stand at.
            layer.ImagePoint1 = new GSPoint(20, 20) { iX = 2, iY = 8 };
            layer.ImagePoint2 = new GSPoint(80, 80) { iX = 8, iY = 2 };
            using (Bitmap b = new Bitmap(200, 100))
            {
                using (Graphics g = Graphics.FromImage(b))
                    Assert.True(layer.Draw(g, Device(200, 100)));
                Assert.Equal(Color.Blue.ToArgb(), b.GetPixel(25, 50).ToArgb());
                // On Device(200,100) the image fills x 0..100, so 25 falls in its blue half and 75
                // in its lime half, while 150 is outside it.
                Assert.Equal(Color.Lime.ToArgb(), b.GetPixel(75, 50).ToArgb());
                Assert.Equal(0, b.GetPixel(150, 50).A);
            }
            // the image's corners give a map's extent
            MapView view = new MapView();
            Layer image = new Layer { LayerType = AbstractGSBase.GSLayerTypes.ltImage };
            image.Image.ImagePoint1 = new GSPoint(20, 30);
            image.Image.ImagePoint2 = new GSPoint(80, 90);
            view.Layers.Add(image);
            // For an image layer, calcBoundingBox takes the extent from the two reference points.
            Assert.Equal(new[] { 20.0, 30, 80, 90 }, Box(view.calcBoundingBox()));
        }

        [Fact]
        public void DownloadsFromALoopbackServer()
        {
            // Port 0 lets the system choose a free port, which is then read back for the URL.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port + "/";
            byte[] image = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 255 };
            byte[] payload = new byte[1500];
            for (int i = 0; i < payload.Length; i++) payload[i] = (byte)(i % 251);
            byte[] product = new byte[4 + payload.Length];
            // The prefix is the total of 4 + 1500 = 1504 bytes, written by BitConverter in the
            // machine's byte order.
            BitConverter.GetBytes(product.Length).CopyTo(product, 0);   // the length counts itself
            payload.CopyTo(product, 4);
            // a keep-alive HTTP server: the WMS path and POSTs get the image, the other paths the product
            Thread serve = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = server.AcceptTcpClient();
                        // Each connection gets its own background thread, so a connection that is
                        // kept open does not block later ones.
                        new Thread(() =>
                        {
                            try
                            {
                                Stream o = client.GetStream();
                                StreamReader r = new StreamReader(o);
                                for (string line; (line = r.ReadLine()) != null; )
                                {
                                    string[] request = line.Split(' ');
                                    // The request headers are skipped up to the blank line that
                                    // ends them.
                                    while (r.ReadLine().Length > 0) { }
                                    byte[] body = request[0] == "POST" || request[1].StartsWith("/wms") ? image : product;
                                    byte[] head = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\n\r\n");
                                    if (request[1].EndsWith("/cut"))   // sent in one chunk
                                        head = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nTransfer-Encoding: chunked\r\n\r\n" + body.Length.ToString("x") + "\r\n");
                                    o.Write(head, 0, head.Length);
                                    bool cut = request[1] == "/short" || request[1].EndsWith("/cut");   // the connection drops halfway through the body
                                    o.Write(body, 0, cut ? body.Length / 2 : body.Length);
                                    if (cut) { client.Close(); break; }
                                }
                            }
                            catch (Exception) { }
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            });
            serve.IsBackground = true;
            serve.Start();
            try
            {
                string dir = TestSupport.NewFolder();
                URLDownloader d = new URLDownloader();
                Assert.True(d.downloadWMSURL(url + "wms?layers=towns", dir + "map.png", "", "", ""));
                Assert.Equal(image, File.ReadAllBytes(dir + "map.png"));
                Assert.True(d.downloadURL(url + "product", dir + "map.jpeg"));
                // The saved file holds only the payload, so the 4-byte length prefix is checked
                // and then stripped.
                Assert.Equal(payload, File.ReadAllBytes(dir + "map.jpeg"));
                // each response is closed, so a host's later requests get a connection
                bool done = false;
                Thread more = new Thread(() =>
                {
                    // The requests run on another thread, so that a hang shows up as a 20-second
                    // Join timeout instead of a blocked test.
                    done = d.downloadURL(url + "product", dir + "again.jpeg");
                    for (int i = 0; i < 3; i++)
                        done &= d.postURL(url + "post", dir + "post.png");
                });
                more.IsBackground = true;
                more.Start();
                Assert.True(more.Join(20000) && done);
                Assert.Equal(image, File.ReadAllBytes(dir + "post.png"));
                // a product cut short of its length is a failed download
                GarsaLix.GARLERALogger.ErrorLogFileName = dir + "error.log";
                done = true;
                // The string returned by CloseModals has one "Exception" line for each failing
                // call.
                Assert.Equal("Exception\n", TestSupport.CloseModals(() => done = d.downloadURL(url + "short", dir + "short.jpeg")));
                Assert.False(done);
                // so is an image or POST response whose connection drops partway
                Assert.Equal("Exception\nException\n", TestSupport.CloseModals(() => done = d.downloadWMSURL(url + "wms/cut", dir + "cut.png", "", "", "") | d.postURL(url + "cut", dir + "cut.png")));
                Assert.False(done);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void GridLinesAreBlendedOverTheMap()
        {
            MapView view = new MapView();
            view.setupDeviceDims(100, 100, 0, 0, 0);
            view.Layout.Transformer.CurrentView.Assign(new GSRectangle(0, 0, 100, 100));
            view.Layout.Transformer.GlobalRect.Assign(new GSRectangle(0, 0, 100, 100));
            // The paint bitmap starts white, so the grid colours can be checked as blends over
            // white.
            view.Bitmaps.clearPaintBitmap();
            // major lines every 50 in red, minor ones every 25 in blue, at half strength over white
            view.drawGridLines(50, 25, 50, 25, "Arial", 8, "{0}", 0xFF0000, 1, 0x0000FF, 1, 0.5);
            Bitmap b = view.Bitmaps.PaintBitmap;
            Assert.Equal(Color.FromArgb(127, 127, 255).ToArgb(), b.GetPixel(25, 40).ToArgb());
            Assert.Equal(Color.FromArgb(255, 127, 127).ToArgb(), b.GetPixel(50, 40).ToArgb());
            Assert.Equal(Color.White.ToArgb(), b.GetPixel(40, 40).ToArgb());
            // a map frame from 10% to 90% each way
            view.Layout.MapFrame.setupFrame(10, 10, 90, 90);
            // setupDeviceDims is called again so the frame's percentages are turned into device
            // pixels: 10% and 90% of 100 give a rectangle starting at 10 that is 80 wide.
            view.setupDeviceDims(100, 100, 0, 0, 0);
            Assert.Equal(new Rectangle(10, 10, 80, 80), view.Layout.MapFrame.DeviceRectangle);
        }

        [Fact]
        public void SVGColoursByNameOrRgb()
        {
            // The colour table is filled before any lookup.
            gsGlobals.populateSVGColours();
            Assert.Equal(Color.FromArgb(138, 43, 226).ToArgb(), gsGlobals.SVGColours("BlueViolet").ToArgb());
            Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), gsGlobals.SVGColours("rgb(10, 20, 30)").ToArgb());
            // An unknown name gives white.
            Assert.Equal(Color.White.ToArgb(), gsGlobals.SVGColours("nocolour").ToArgb());
        }

        [Fact]
        public void ConfigRoundTripsAndErrorsGoToTheLog()
        {
            string dir = TestSupport.NewFolder();
            string cfg = dir + "config.xml";
            string xml = "<config>";
            // Every path setting points at the test folder, so the checks can compare against dir.
            foreach (string n in new[] { "mapoutputpath", "viewlistfile", "mapserverurl", "mapurl", "localmappath",
                "renrilio-odbc", "local-access", "dv-connection", "dv-dataconnection", "dv-shapepath" })
                xml += "<" + n + " value=\"" + dir + "\"/>";
            File.WriteAllText(cfg, xml + "<logerrorstofile value=\"1\"/><errorlogfile value=\"" + dir + "err.log\"/></config>");
            // LoadConfig extracts valneza's template database to the temp folder when it is not there
            string mdb = Path.GetTempPath() + "mgctemp.mdb";
            // The database is deleted first, so LoadConfig has to extract it again.
            File.Delete(mdb);
            try
            {
                Assert.True(GSConfig.LoadConfig(cfg));
                using (System.Data.OleDb.OleDbConnection c = new System.Data.OleDb.OleDbConnection(TestSupport.JetString(mdb)))
                    c.Open();
                Assert.Equal(dir + "err.log", GSConfig.errorLogFile);
                Assert.True(GSConfig.saveConfig());
                GSConfig.viewListFile = "";
                // The no-argument LoadConfig reads back the settings that saveConfig wrote,
                // restoring viewListFile.
                Assert.True(GSConfig.LoadConfig());
                Assert.Equal(dir, GSConfig.viewListFile);
            }
            finally
            {
                File.Delete(mdb);
                // The temporary database and the GSConfig.xml in the temp folder are removed even
                // when an assertion fails.
                File.Delete(Path.GetTempPath() + "GSConfig.xml");
            }
            int id = GSConfig.nextID();
            // nextID hands out increasing ids one apart.
            Assert.Equal(id + 1, GSConfig.nextID());
            AbstractGSBase.handleError("Test.call", new Exception("boom"), "extra");
            Assert.StartsWith(DateTime.Now.ToString("yyyy/MM/dd HH"), File.ReadAllText(dir + "err.log"));
            // A log line starts with the time in yyyy/MM/dd HH form and ends with the method, the
            // message and the extra text, each separated by a semicolon.
            Assert.EndsWith(";Test.call;boom;extra\n", File.ReadAllText(dir + "err.log"));
        }
    }
}
