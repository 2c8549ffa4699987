/*
 * Tests the squares map end to end and the coordinate transformer on its own. The first test loads
 * a map into a MapView and checks the extent kept for the user. It then redraws the map and
 * compares saved PNG pixels at points that the transformer maps to the device. The second test
 * drives a bare transformer through margins, round trips, zooms and pans. The third writes a layer
 * and a single point feature to KML and reads the text back.
 */
using System.Drawing;
using System.IO;
using QuasaVia;
using valneza;
using Xunit;

namespace MapAuthor.Tests
{
    public class ValnezaMapTests
    {
        static readonly Color Red = Color.FromArgb(-2354116);

        [Fact]
        public void MapLoadedFromDatabaseIsDrawnWhereTheTransformerPutsIt()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map = TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("squares"), 1000002);
            MapView view = new MapView();
            // A 300 by 100 device with no margins, so the squares extent of 30 by 10 units fills
            // it at 10 pixels a unit.
            view.setupDeviceDims(300, 100, 0, 0, 0);
            Assert.True(view.loadFromDB(conn, 1, map, false));
            Assert.Equal(1, view.Layers.Count);
            Assert.Equal("Squares", view.Layers.Items(0).LayerName);
            // no saved view: the layer's extent is used and kept for the user
            Assert.Equal(30, view.Layout.Transformer.CurrentView.X2);
            // The same extent is also stored in the user_view row keyed by this map's id.
            Assert.Equal(30, conn.readDbl(conn.openQuery("select * from user_view where map_view_id=" + map), 0, "user_view_x2"));

            using (Bitmap screen = new Bitmap(300, 100))
            using (Graphics g = Graphics.FromImage(screen))
                view.Redraw(g);
            string png = TestSupport.NewFolder() + "map.png";
            Assert.True(view.saveAsPNG(png));
            using (Bitmap b = new Bitmap(png))
            {
                // At 10 pixels a unit, (5,5) inside the first square goes to device (50,50), and
                // (15,5) in the gap goes to (150,50).
                GSPoint inside = new GSPoint(5, 5), between = new GSPoint(15, 5);
                view.Layout.Transformer.CoordinateToDevice(ref inside);
                view.Layout.Transformer.CoordinateToDevice(ref between);
                Assert.Equal(Red.ToArgb(), b.GetPixel(inside.iX, inside.iY).ToArgb());
                Assert.Equal(0, b.GetPixel(between.iX, between.iY).A);   // the white background is saved transparent
                Assert.Equal(Color.White.ToArgb(), view.Bitmaps.PaintBitmap.GetPixel(between.iX, between.iY).ToArgb());   // and stays on the map
            }
        }

        [Fact]
        public void TransformerRoundTripsAndZoomsAndPans()
        {
            CoordinateTransformer ct = new CoordinateTransformer();
            ct.DeviceWidth = 220;
            ct.DeviceHeight = 110;
            ct.LeftMargin = 20;
            ct.TopMargin = 5;
            ct.BottomMargin = 5;
            ct.CurrentView.Assign(new GSRectangle(0, 0, 100, 100));
            // The global rectangle is four times wider than the view, which is why
            // CurrentViewPercentage reads 25 and ZoomAll ends at 0..400.
            ct.GlobalRect.Assign(new GSRectangle(0, 0, 400, 100));
            // 1 pixel a unit, widened to the device's shape about the middle
            Assert.Equal(-50, ct.RealView.X1);
            // The drawing area is 220-20 = 200 by 110-5-5 = 100 pixels, so x 0 lands at 20 + (0 -
            // -50) = 70.
            Assert.Equal(5, ct.CoordinateToDevY(100));
            Assert.Equal(105, ct.CoordinateToDevY(0));
            Assert.Equal(70, ct.CoordinateToDevX(0));
            GSPoint p = new GSPoint(25, 75);
            ct.CoordinateToDevice(ref p);
            // With X and Y cleared, getting 25 and 75 back shows that DeviceToCoordinate works
            // from the point's device fields.
            p.X = 0; p.Y = 0;
            ct.DeviceToCoordinate(ref p);
            Assert.Equal(25, p.X, 6);
            Assert.Equal(75, p.Y, 6);
            Assert.Equal(25, ct.CurrentViewPercentage);

            // Equal corners act as a click: the 100-unit view halves to 50 about (10,10), giving
            // -15..35.
            ct.zoomIn(new GSPoint(10, 10), new GSPoint(10, 10));
            Assert.Equal(new[] { -15.0, -15, 35, 35 }, Box(ct.CurrentView));
            // ZoomOut doubles the width about the same centre: -40..60.
            ct.ZoomOut();
            Assert.Equal(new[] { -40.0, -40, 60, 60 }, Box(ct.CurrentView));
            ct.Pan(40, 40);
            Assert.Equal(new[] { 0.0, 0, 100, 100 }, Box(ct.CurrentView));
            // The box 10..30 comes back one unit wider on each side, 9..31, when the last argument
            // is 1.
            ct.zoomBox(30, 30, 10, 10, 1);
            Assert.Equal(new[] { 9.0, 9, 31, 31 }, Box(ct.CurrentView));
            ct.ZoomAll();
            Assert.Equal(new[] { 0.0, 0, 400, 100 }, Box(ct.CurrentView));
        }

        static double[] Box(GSRectangle r)
        {
            return new[] { r.X1, r.Y1, r.X2, r.Y2 };
        }

        [Fact]
        public void LayerIsWrittenToKML()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            int map = TestSupport.AddShapeMap(conn, TestSupport.CopyShapefile("squares"), 1000002);
            Layer layer = new Layer();
            layer.loadFromDB(conn, conn.readInt(conn.openQuery("select * from layer where map_view_id=" + map), 0, "layer_id"));
            string kml = TestSupport.NewFolder() + "squares.kml";
            Assert.True(layer.writeToKML(kml, new CoordinateTransformer()));
            string text = File.ReadAllText(kml);
            // Splitting on a tag and subtracting one counts its occurrences: one for each of the
            // two squares.
            Assert.Equal(2, text.Split(new[] { "<Placemark>" }, System.StringSplitOptions.None).Length - 1);
            Assert.Equal(2, text.Split(new[] { "<Polygon>" }, System.StringSplitOptions.None).Length - 1);
            // The style id is built from the theme id given to AddShapeMap.
            Assert.Contains("<Style id=\"theme1000002\">", text);
            // KML wants lon,lat and aabbggrr colours; a point has its coordinates too
            Assert.Contains("\n20,0\n", text);
            Assert.Contains("<color>ff3c14dc</color>", text);
            ShapeVectorSource towns = new ShapeVectorSource();
            towns.OpenFile(TestSupport.CopyShapefile("towns"));
            KMLProducer points = new KMLProducer();
            // written alike where the decimal separator is a comma
            TestSupport.InCulture("de-DE", () => points.writeFeature(towns.getFeature(0, true), new Theme()));
            Assert.Contains("<Point>\n<coordinates>\n18.42,-33.92\n</coordinates>\n</Point>", points.KMLString);
        }
    }
}
