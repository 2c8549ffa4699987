/*
 * Checks the CoGo coordinate-geometry functions on small cases worked by hand, and the AXL writer
 * on a map file with one layer. Each fact calls a function directly. AssertPoint compares both
 * coordinates of a GSPoint to nine decimal places, the same tolerance the single-value asserts
 * use, so rounding in the trigonometry does not fail a test.
 */
using System;
using System.IO;
using valneza;
using Xunit;

namespace MapAuthor.Tests
{
    public class ValnezaCoGoTests
    {
        static void AssertPoint(double x, double y, GSPoint p)
        {
            Assert.Equal(x, p.X, 9);
            Assert.Equal(y, p.Y, 9);
        }

        [Fact]
        public void CalcJoinIsThePlanarDistance()
        {
            // A 3-4-5 right triangle: sqrt(3² + 4²) = 5.
            Assert.Equal(5, CoGo.calcJoin(0, 0, 3, 4), 9);
        }

        [Fact]
        public void JoinAngleRunsCounterClockwiseFromXBetweenZeroAndTwoPi()
        {
            // The downward case shows that angles below the x axis come back as 3π/2, not −π/2.
            Assert.Equal(Math.PI / 2, CoGo.joinAngle(0, 0, 0, 1), 9);
            Assert.Equal(Math.PI, CoGo.joinAngle(0, 0, -1, 0), 9);
            Assert.Equal(3 * Math.PI / 2, CoGo.joinAngle(0, 0, 0, -1), 9);
        }

        [Fact]
        public void JoinCoordGoesTheDistanceAlongTheAngle()
        {
            // The arguments are angle, distance, then start point: from (1,1) at π/2, a distance
            // of 2 gives (1 + 2·cos, 1 + 2·sin) = (1,3).
            AssertPoint(1, 3, CoGo.joinCoord(Math.PI / 2, 2, 1, 1));
        }

        [Fact]
        public void CalcOffsetMitresTheMiddleVertexToTheChosenSide()
        {
            // The arguments are offset distance, three vertices and a side. (0,0), (1,0) and (2,0)
            // lie on one line, so side 0 moves the middle vertex one unit up and side 1 one unit
            // down.
            AssertPoint(1, 1, CoGo.calcOffset(1, 0, 0, 1, 0, 2, 0, 0));
            AssertPoint(1, -1, CoGo.calcOffset(1, 0, 0, 1, 0, 2, 0, 1));
            // Left turn at (1,0): the offset lines y=1 and x=0 meet at (0,1); on the right y=-1 and x=2.
            AssertPoint(0, 1, CoGo.calcOffset(1, 0, 0, 1, 0, 1, 1, 0));
            AssertPoint(2, -1, CoGo.calcOffset(1, 0, 0, 1, 0, 1, 1, 1));
            // A zero-length first segment (a closed ring's repeated point) follows the other one.
            AssertPoint(1, 1, CoGo.calcOffset(1, 1, 0, 1, 0, 2, 0, 0));
        }

        [Fact]
        public void PerpendicularDistanceClampsTheFootToTheSegment()
        {
            double xp = 0, yp = 0;
            Assert.Equal(1, CoGo.perpendicularDistance(0, 0, 2, 0, 1, 1, ref xp, ref yp), 9);
            AssertPoint(1, 0, new GSPoint(xp, yp));
            // The foot of (5,4) would be (5,0), past the end, so it is clamped to (2,0) and the
            // distance is sqrt(3² + 4²) = 5.
            Assert.Equal(5, CoGo.perpendicularDistance(0, 0, 2, 0, 5, 4, ref xp, ref yp), 9);
            AssertPoint(2, 0, new GSPoint(xp, yp));
            // A segment of zero length gives the distance to its single point.
            Assert.Equal(5, CoGo.perpendicularDistance(1, 1, 1, 1, 4, 5, ref xp, ref yp), 9);
        }

        [Fact]
        public void DoLinesTouchCountsCrossingsSharedEndsAndOverlaps()
        {
            // The cases are crossing diagonals, parallel lines one unit apart, segments meeting
            // only at (1,1), and collinear segments overlapping from x=1 to x=2.
            Assert.True(CoGo.doLinesTouch(0, 0, 2, 2, 0, 2, 2, 0));
            Assert.False(CoGo.doLinesTouch(0, 0, 2, 0, 0, 1, 2, 1));
            Assert.True(CoGo.doLinesTouch(0, 0, 1, 1, 1, 1, 2, 0));
            Assert.True(CoGo.doLinesTouch(0, 0, 2, 0, 1, 0, 3, 0));
        }

        [Fact]
        public void LatLongDistanceOfOneDegreeOnTheWgs84Sphere()
        {
            // Points are (longitude, latitude). One degree along the equator and one degree of
            // latitude are equal arcs on a sphere, both near 6378137·π/180 ≈ 111319.49 m.
            Assert.InRange(CoGo.LatLongDistance(0, 0, 1, 0), 111318.5, 111320.5);
            Assert.InRange(CoGo.LatLongDistance(150, -34, 150, -33), 111318.5, 111320.5);
        }

        [Fact]
        public void AXLFileAddsTheLayerBeforeTheMapEnd()
        {
            string file = TestSupport.NewFolder() + "map.axl";
            File.WriteAllText(file, "<MAP>\n<LAYER type=\"featureclass\" name=\"Roads\" id=\"1\"/>\n</MAP>\n");
            AXLFile axl = new AXLFile();
            axl.addLayer(new AXLLayer { Name = "Towns", DatasetName = "towns", DatasetType = "point" });

            // After saving, the last <LAYER before </MAP> is the one that was added. It takes id
            // 2, after the existing id 1, and the quotes in both coordinate-system strings are
            // escaped as &quot;.
            Assert.True(axl.saveAXLFile(file, "GEOGCS[\"WGS84\"]", "PROJCS[\"Mercator\"]"));
            string text = File.ReadAllText(file);
            int end = text.IndexOf("</MAP>");
            int start = text.LastIndexOf("<LAYER", end);
            string added = text.Substring(start, end - start);
            Assert.Contains("name=\"Towns\"", added);
            Assert.Contains("id=\"2\"", added);
            Assert.Contains("string=\"GEOGCS[&quot;WGS84&quot;]\"", added);
            Assert.Contains("string=\"PROJCS[&quot;Mercator&quot;]\"", added);
        }
    }
}
