/*
 * Tests the valneza geometry classes in use: reading a shapefile through its spatial index;
 * writing, reopening and appending to one; measuring, relating, saving, drawing and buffering
 * single geometries; routing over the four-node network of roads.shp; interpolating house numbers
 * along streets; and projections. Geom builds a two-dimensional geometry of a given capacity from
 * x,y pairs, and several facts give it more room than points to show that only the added points
 * count. Square makes a closed five-point ring going up, right, down and left. Box flattens a
 * rectangle to x1, y1, x2, y2 for array comparison.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using valneza;
using Xunit;

namespace MapAuthor.Tests
{
    public class ValnezaGeometryTests
    {
        static Geometry Geom(int capacity, params double[] xy)
        {
            Geometry g = new Geometry(2, capacity);
            for (int i = 0; i < xy.Length; i += 2)
                g.AddCoordinate(new GSPoint(xy[i], xy[i + 1]));
            return g;
        }

        static Geometry Square(double x, double y, double side)
        {
            return Geom(5, x, y, x, y + side, x + side, y + side, x + side, y, x, y);
        }

        static double[] Box(GSRectangle r)
        {
            return new[] { r.X1, r.Y1, r.X2, r.Y2 };
        }

        [Fact]
        public void ShapefileIsReadThroughItsSpatialIndex()
        {
            string shp = TestSupport.CopyShapefile("squares");
            ShapeVectorSource vs = new ShapeVectorSource();
            Assert.True(vs.OpenFile(shp));
            // Opening creates a .sdx beside the file, though only .shp, .shx and .dbf were copied.
            Assert.True(File.Exists(Path.ChangeExtension(shp, ".sdx")));
            Assert.Equal(2, vs.TotalFeatureCount);
            // Type 5 is the shapefile polygon.
            Assert.Equal(5, vs.FeatureType());
            Assert.Equal(new[] { 0.0, 0, 30, 10 }, Box(vs.BoundingBox));
            // getFeature takes a 0-based index while FeatureID counts from 1: index 1 is feature
            // 2, the square from x=20 to x=30.
            Feature f = vs.getFeature(1, true);
            Assert.Equal(2, f.FeatureID);
            Assert.Equal(5, f.PointCount);
            Assert.Equal(new[] { 20.0, 0, 30, 10 }, Box(f.BoundingBox));
            // a part read without its feature's box still knows where it lies
            Geometry part = vs.getFeature(0, false).Geometries.Items(0);
            Assert.Equal(AbstractGSBase.GSRelationships.rlCovers, part.getRelationship(Square(2, 2, 2)));

            // The view 22..28 × 2..8 lies inside the second square only. The visible-feature walk
            // therefore yields feature 2 and then null.
            vs.setupView(new GSRectangle(22, 2, 28, 8));
            Assert.Equal(2, vs.getNextVisibleFeature().FeatureID);
            Assert.Null(vs.getNextVisibleFeature());
            Assert.Equal(1, vs.getClosestFeature(25, 5));
            Assert.Equal(0, vs.getClosestFeature(5, 5));
            // getClosestFeature returns a 0-based index. The point (15,5) lies in the gap, 5 units
            // from each square, and gets −1.
            Assert.Equal(-1, vs.getClosestFeature(15, 5));
            vs.Close();
        }

        [Fact]
        public void WrittenShapefileReadsBack()
        {
            string shp = TestSupport.NewFolder() + "lines.shp";
            ShapeVectorSource w = new ShapeVectorSource();
            Assert.True(w.Create(shp, 3, new FileStream(shp, FileMode.Create), new FileStream(Path.ChangeExtension(shp, ".shx"), FileMode.Create)));
            Feature one = new Feature(2), two = new Feature(2);
            one.Geometries.Add(Geom(3, 0, 0, 10, 0, 10, 10));
            two.Geometries.Add(Geom(2, -5, 20, 0, 20));
            two.Geometries.Add(Geom(2, 5, 15, 5, 5));
            Assert.True(w.appendFeature(one));
            Assert.True(w.appendFeature(two));
            w.Close();

            ShapeVectorSource r = new ShapeVectorSource();
            Assert.True(r.OpenFile(shp));
            Assert.Equal(2, r.TotalFeatureCount);
            Assert.Equal(3, r.FeatureType());
            Assert.Equal(new[] { -5.0, 0, 10, 20 }, Box(r.BoundingBox));
            // Y(2) is the third point, (10,10).
            Assert.Equal(10, r.getFeature(0, true).Y(2));
            // the closest point of a line read without its feature's box
            int at = 0;
            double px = 0, py = 0;
            // The point (5,1) is nearest the first segment, at the foot (5,0), distance 1.
            Assert.Equal(1, r.getFeature(0, false).Geometries.Items(0).minimumPerpendicular(5, 1, ref at, ref px, ref py), 9);
            Feature f = r.getFeature(1, true);
            Assert.Equal(2, f.Geometries.Count);
            // Point indexes run on across parts: (−5,20), (0,20), then (5,15), (5,5). So X(2) is
            // the second part's first x and Y(3) is its last y.
            Assert.Equal(new[] { -5.0, 0, 5, 5 }, new[] { f.X(0), f.X(1), f.X(2), f.Y(3) });
            Assert.Equal(new[] { -5.0, 5, 5, 20 }, Box(f.BoundingBox));
            r.Close();

            // opened read-write by its path, the file takes a third feature
            ShapeVectorSource rw = new ShapeVectorSource();
            Assert.True(rw.OpenReadWrite(shp));
            Feature three = new Feature(2);
            three.Geometries.Add(Geom(2, 0, 30, 10, 30));
            Assert.True(rw.appendFeature(three));
            rw.Close();
            // The same reader is opened again after Close, and sees the grown count and a box
            // extended to y=30.
            Assert.True(r.OpenFile(shp));
            Assert.Equal(3, r.TotalFeatureCount);
            Assert.Equal(new[] { -5.0, 0, 10, 30 }, Box(r.BoundingBox));
            Assert.Equal(30, r.getFeature(2, true).Y(1));
            r.Close();
        }

        [Fact]
        public void GeometryMeasuresRelatesAndBuffers()
        {
            Geometry sq = Square(0, 0, 10);
            Assert.Equal(100, sq.calcArea());   // positive for a clockwise ring, negative for an anticlockwise one
            // The same square traced anticlockwise gives the negated area.
            Assert.Equal(-100, Geom(5, 0, 0, 10, 0, 10, 10, 0, 10, 0, 0).calcArea());
            Assert.Equal(40, sq.calcLength());
            GSPoint c = sq.getCentroid();
            Assert.Equal(new[] { 5.0, 5 }, new[] { c.X, c.Y });
            Assert.True(sq.isWithin(2, 8));
            Assert.False(sq.isWithin(12, 8));
            Assert.False(sq.isWithin(20, 0));   // on the line of an edge, past its end
            // straight below a diamond's top corner
            Assert.True(Geom(5, 5, 0, 0, 5, 5, 10, 10, 5, 5, 0).isWithin(5, 2));
            Assert.Equal(AbstractGSBase.GSRelationships.rlCovers, sq.getRelationship(Square(2, 2, 2)));
            // Square(5,5,10) spans 5..15, half in and half out of 0..10. Square(20,0,5) shares no
            // point with it.
            Assert.Equal(AbstractGSBase.GSRelationships.rlOverlaps, sq.getRelationship(Square(5, 5, 10)));
            Assert.Equal(AbstractGSBase.GSRelationships.rlDisjoint, sq.getRelationship(Square(20, 0, 5)));
            // a two-value point copied into a default point goes into a three-dimension geometry
            GSPoint copy = new GSPoint();
            copy.Assign(new GSPoint(3, 4));
            Geometry g3 = new Geometry(3, 1);
            g3.AddCoordinate(copy);
            Assert.Equal(new[] { 3.0, 4, 0 }, new[] { g3.X(0), g3.Y(0), g3.Coordinates(0).Z });

            // saved after its area, a triangle with room for 10 points writes its count and 3 pairs
            Geometry tri = Geom(10, 0, 0, 0, 10, 10, 0);
            tri.calcArea();
            string saved = TestSupport.NewFolder() + "tri.bin";
            using (FileStream fs = new FileStream(saved, FileMode.Create))
                Assert.True(tri.saveToStream(fs));
            // The file holds 4 + 3·8 = 28 bytes. That is 8 bytes a pair, 4 per coordinate, and
            // nothing for the seven unused slots.
            Assert.Equal(4 + 3 * 8, new FileInfo(saved).Length);

            // a line with more points on screen than its Graphic holds is thinned and drawn
            CoordinateTransformer ct = new CoordinateTransformer { DeviceWidth = 100, DeviceHeight = 100 };
            // View and global rectangle both equal the 100 × 100 device, so world and device units
            // map one to one.
            ct.CurrentView.Assign(new GSRectangle(0, 0, 100, 100));
            ct.GlobalRect.Assign(ct.CurrentView);
            Func<Geometry, int, int> drawnPoints = (l, size) =>
            {
                l.geometryType = Geometry.eGeometryTypes.gtLine;
                Graphic graphic = new Graphic(size);
                // Drawing runs on a task with a 10 s limit, so a drawing that does not finish
                // fails the assert rather than stalling the run.
                using (Bitmap b = new Bitmap(100, 100))
                using (Graphics g = Graphics.FromImage(b))
                    Assert.True(Task.Run(() => l.Draw(g, new Theme(), ct, graphic, 100)).Wait(10000));
                return graphic.PointCount;
            };
            // Five points in view are drawn into a Graphic of size 2, which ends up holding 2.
            Assert.Equal(2, drawnPoints(Geom(5, 10, 10, 30, 50, 50, 10, 70, 50, 90, 10), 2));
            // ten points in view fill a Graphic of five just before one off the view
            Assert.Equal(4, drawnPoints(Geom(11, 10, 10, 20, 50, 30, 10, 40, 50, 50, 10, 60, 50, 70, 10, 80, 50, 90, 10, 95, 50, 200, 50), 5));

            // a sketched line: room for many points, four used
            Geometry line = Geom(65535, 0, 0, 10, 0, 20, 0, 30, 0);
            line.geometryType = Geometry.eGeometryTypes.gtLine;
            // CoordinateCount counts the four points added, not the capacity of 65535.
            Assert.Equal(4, line.CoordinateCount);
            Geometry buffer = line.createBuffer(1);
            // The outline has 11 points: the cap at (−1,0), the four points on y=1, the cap at
            // (31,0), the four points on y=−1, and the closing (−1,0).
            Assert.Equal(11, buffer.CoordinateCount);
            Assert.Equal(new[] { -1.0, -1, 31, 1 }, Box(buffer.BoundingBox));
            // the buffer of a 2- or 3-point line is its closed outline
            Func<Geometry, string> outline = l =>
            {
                l.geometryType = Geometry.eGeometryTypes.gtLine;
                Geometry b = l.createBuffer(1);
                string o = "";
                for (int i = 0; i < b.CoordinateCount; i++)
                    o += Math.Round(b.X(i), 9) + "," + Math.Round(b.Y(i), 9) + " ";
                return o;
            };
            Assert.Equal("-1,0 0,1 10,1 11,0 10,-1 0,-1 -1,0 ", outline(Geom(2, 0, 0, 10, 0)));
            // An inner vertex appears once on each side, as (10,1) and (10,−1).
            Assert.Equal("-1,0 0,1 10,1 20,1 21,0 20,-1 10,-1 0,-1 -1,0 ", outline(Geom(3, 0, 0, 10, 0, 20, 0)));
        }

        [Fact]
        public void RoutesFollowTheRoadNetwork()
        {
            // nodes A(0,0)=0, B(10,0)=1, C(10,10)=2, D(0,10)=3; links ab, bc, ad, dc, bd (the diagonal)
            Network net = new Network();
            Assert.True(net.openShapefile(TestSupport.CopyShapefile("roads"), "LENGTH", "LENGTH", "NAME", "NAME"));
            Assert.Equal(4, net.NodeCount);
            Assert.Equal(5, net.LinkCount);

            // From C (node 2) to A (node 0) the route has 2 links, bc then ab, listed from the
            // start.
            Assert.Equal(2, net.calcShortestRoute(2, 0, ""));
            Assert.True(net.IsValidRoute);
            Assert.Equal("bc ab", net.routeLinks[0].LinkName + " " + net.routeLinks[1].LinkName);
            // From B to D the least-cost route is the single diagonal bd.
            Assert.Equal(1, net.calcLeastCostRoute(1, 3));
            Assert.Equal("bd", net.routeLinks[0].LinkName);
            // (6,6) is nearest the diagonal bd, and snaps to its foot on it
            double xp = -1, yp = -1;
            // The diagonal bd lies on x + y = 10, so the foot of (6,6) on it is (5,5), at √2. The
            // lines x=10 and y=10 are 4 away. Link index 4 is bd, the fifth link.
            Assert.Equal(4, net.snapToLink(6, 6, ref xp, ref yp));
            Assert.Equal(new[] { 5.0, 5 }, new[] { xp, yp });

            // matched on NAME the route may not leave bc, the first link settled: A is out of reach
            net.calcShortestRoute(2, 0, "NAME");
            Assert.True(net.UnMatchFlag);
            Assert.False(net.IsValidRoute);
            // from a link to itself the route is that link
            Assert.Equal("", TestSupport.CloseModals(() => net.calcShortestRouteFromLinks(0, 0, "")));
            Assert.True(net.IsValidRoute);
            Assert.Equal("ab", string.Join(" ", net.routeLinks.ConvertAll(l => l.LinkName)));
            // a link whose name cannot be written fails its save instead of leaving a short record
            Assert.ThrowsAny<Exception>(() => new NetworkLink { LinkName = null }.saveToStream(new BinaryWriter(new MemoryStream())));

            // a road in two parts makes two links, both with the road's record
            string shp = TestSupport.NewFolder() + "parts.shp";
            ShapeVectorSource w = new ShapeVectorSource();
            Assert.True(w.Create(shp, 3, new FileStream(shp, FileMode.Create), new FileStream(Path.ChangeExtension(shp, ".shx"), FileMode.Create)));
            Feature ab = new Feature(2), bc = new Feature(2);
            ab.Geometries.Add(Geom(2, 0, 0, 5, 0));
            ab.Geometries.Add(Geom(2, 5, 0, 10, 0));
            bc.Geometries.Add(Geom(2, 10, 0, 10, 10));
            Assert.True(w.appendFeature(ab) && w.appendFeature(bc));
            w.Close();
            // Copying roads.dbf gives the two features the first two names, ab and bc.
            File.Copy(Path.Combine(TestSupport.RepoRoot, "tests", "data", "roads.dbf"), Path.ChangeExtension(shp, ".dbf"));
            Network parts = new Network();
            Assert.True(parts.openShapefile(shp, "LENGTH", "LENGTH", "", "NAME"));
            Assert.Equal("ab ab bc", parts.Links(0).LinkName + " " + parts.Links(1).LinkName + " " + parts.Links(2).LinkName);
        }

        [Fact]
        public void AddressesAreFoundByKeyAndByHouseNumber()
        {
            // a street on each road of roads.shp (ab, bc, ad, dc, bd): odd numbers 1 to 19 on the left, even 2 to 20 on the right
            string dbf = TestSupport.NewFolder() + "streets.dbf";
            using (BinaryWriter w = new BinaryWriter(File.Create(dbf)))
            {
                w.Write(new byte[] { 3, 126, 1, 1, 5, 0, 0, 0, 1, 1, 27, 0 });
                w.Write(new byte[20]);
                foreach (string field in new[] { "NAME", "LFROM", "LTO", "LSTRUCT", "RFROM", "RTO", "RSTRUCT" })
                {
                    // Each descriptor is 32 bytes: an 11-byte name, the type C, four zero bytes,
                    // the length (10 for NAME, 2 for the two STRUCT fields, 3 for the others) and
                    // 15 zero bytes.
                    w.Write(Encoding.ASCII.GetBytes(field.PadRight(11, '\0') + "C\0\0\0\0"));
                    w.Write(new byte[] { (byte)(field == "NAME" ? 10 : field.EndsWith("STRUCT") ? 2 : 3) });
                    w.Write(new byte[15]);
                }
                // A carriage return ends the field descriptors, as in the dBASE layout.
                w.Write(Encoding.ASCII.GetBytes("\r"));
                foreach (string name in new[] { "Main", "High", "Low", "Park", "Long" })
                    w.Write(Encoding.ASCII.GetBytes(" " + name.PadRight(10) + "  1 19 3  2 20 2"));
                w.Write((byte)0x1a);
            }
            DBFAttrTable table = new DBFAttrTable();
            Assert.True(table.Open("", dbf));
            ShapeVectorSource roads = new ShapeVectorSource();
            Assert.True(roads.OpenFile(TestSupport.CopyShapefile("roads")));
            GeocodingTable streets = new GeocodingTable { AttributeTable = table, VectorSource = roads };
            GeocodingAddress address = new GeocodingAddress { KeyField = "NAME", KeyValue = "high" };

            // each record is paired with the road at its own position
            ArrayList found = streets.getKeyLocalities(address);
            Assert.Single(found);
            Assert.Equal("High", ((GeocodingLocality)found[0]).KeyValue);
            // The lower-case key finds High, the second record, which is paired with bc from
            // (10,0) to (10,10).
            Assert.Equal(new[] { 10.0, 0, 10, 10 }, Box(((GeocodingLocality)found[0]).LocalityRectangle));
            address.KeyValue = "main";
            found = streets.getKeyLocalities(address);
            Assert.Equal(new[] { 0.0, 0, 10, 0 }, Box(((GeocodingLocality)found[0]).LocalityRectangle));

            address.LeftStreetNumberFromField = "LFROM";
            address.LeftStreetNumberToField = "LTO";
            address.LeftHouseNumberStructureField = "LSTRUCT";
            address.StreetNumber = 10;
            // Only the left side is set, and the number 10 is not placed on it, while 15 is.
            Assert.Null(streets.getStreetInterpolation(address));
            address.StreetNumber = 15;
            GSPoint p = streets.getStreetInterpolation(address).LocalityPoint;
            // 15 on 1..19 lies (15 − 1)/(19 − 1) = 14/18 of the way along Main, a road 10 units
            // long from (0,0).
            Assert.Equal(10 * 14 / 18.0, p.X, 9);
            Assert.Equal(0, p.Y);

            // with both sides numbered, a number fits either side
            address.RightStreetNumberFromField = "RFROM";
            address.RightStreetNumberToField = "RTO";
            address.RightHouseNumberStructureField = "RSTRUCT";
            Assert.Equal(10 * 14 / 18.0, streets.getStreetInterpolation(address).LocalityPoint.X, 9);
            address.StreetNumber = 10;
            // 10 on the right side's 2..20 gives (10 − 2)/18 = 8/18 of the way along.
            Assert.Equal(10 * 8 / 18.0, streets.getStreetInterpolation(address).LocalityPoint.X, 9);
            address.StreetNumber = 21;
            // 21 is past both sides' ranges.
            Assert.Null(streets.getStreetInterpolation(address));
        }

        [Fact]
        public void ProjectionsMapPoints()
        {
            // spherical Albers about (30,45) with parallels 30 and 60, in degrees of arc
            AlbersProjection albers = new AlbersProjection { MidLongitude = 30, MidLatitude = 45 };
            GSPoint p = albers.Project(new GSPoint(40, 50));
            Assert.Equal(6.2028126, p.X, 6);
            Assert.Equal(5.5446907, p.Y, 6);
            GSRectangle r = albers.ProjectRectangle(new GSRectangle(30, 45, 40, 50));
            // The centre (30,45) projects to (0,0), and the far corner projects to the point p
            // computed above.
            Assert.Equal(new[] { 0, 0, p.X, p.Y }, Box(r));

            // Plate carrée leaves these degree values unchanged.
            Assert.Equal(new[] { 18.42, -33.92, 31.03, -26.2 }, Box(new PlateCarreeProjection().ProjectRectangle(new GSRectangle(18.42, -33.92, 31.03, -26.2))));
            Assert.Equal(new[] { 1.5, 2 }, new[] { new NullProjection().Unproject(new GSPoint(1.5, 2)).X, new NullProjection().Project(new GSPoint(1.5, 2)).Y });
            Assert.Equal(111319.49, albers.Ellipsoid.longitudeToCartesianX(1, 60), 2);
            // 111319.49 equals 6378137·π/180, the figure the CoGo distance test brackets; the Y
            // call with −2 gives twice that, negative.
            Assert.Equal(-222638.98, albers.Ellipsoid.latitudeToCartesianY(0, -2), 2);
        }
    }
}
