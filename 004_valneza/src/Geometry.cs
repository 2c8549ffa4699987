/*
 * Holds a feature's vertices in one flat double array, dimCount values per point. The array is
 * filled one point at a time through AddCoordinate, or in bulk by readShapeChunk. currentCoord
 * counts the points held, while coordCount is both the add limit and the bound of several loops.
 * The bounding box is either widened as points are added or rebuilt lazily by the BoundingBox
 * property when it is stale. Draw stores the graphics context, theme, transformer and Graphic in
 * fields, loads device coordinates into the Graphic and asks it to draw. The remaining methods are
 * geometric queries on the held points (area, length, centroid, point-in-polygon, relationships,
 * buffers, overlap estimates), several of which reset coordCount to the array capacity as they
 * run.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;

using GarsaLix;
// A Geometry is the object which holds a list of Coordinates and maintains a bounding
// box for speed.  It may be a point, line, or polygon in Type.  
namespace valneza
{
	/// <summary>
	/// A Geometry is the shape class that defines the physical representation of
    /// a gis feature.
	/// </summary>
	public class Geometry : AbstractGSBase
	{

		/// <summary>
		/// Draw switches on these values; a geometryType outside them draws nothing, and Draw still
		/// returns true.
		/// </summary>
		public enum eGeometryTypes
		{
			gtPoint = 1,
			gtLine = 3,
			gtPolygon = 5
        };

        /// <summary>
        /// A new geometry is treated as a polygon until a caller sets another type.
        /// </summary>
        public eGeometryTypes geometryType = eGeometryTypes.gtPolygon;

        /// <summary>
        /// Upper limit for adds and the bound of several loops. It is set to the constructor count,
        /// to n by readShapeChunk, and back to coordList.Length / dimCount by CoordinateCount and
        /// by the length, centroid and point-in-polygon routines.
        /// </summary>
        protected int coordCount;
        /// <summary>
        /// Index of the next point slot to write, and so the number of points held; CoordinateCount
        /// returns it.
        /// </summary>
        private int currentCoord = 0;

        /// <summary>
        /// Point i occupies slots i*dimCount through i*dimCount+dimCount-1, X first and Y second;
        /// with dimCount 3, point 2 starts at slot 6.
        /// </summary>
        private double[] coordList;

        /// <summary>
        /// Starts inverted at plus and minus 9e+99, so the first point compared replaces all four
        /// edges.
        /// </summary>
        protected GSRectangle bBox;

        /// <summary>
        /// coordTrans, theGraphics, theGraphic and theTheme are assigned by Draw and read by
        /// popGraphic and the private draw helpers, which rely on Draw having set them first.
        /// </summary>
        protected CoordinateTransformer coordTrans;

        protected Graphics theGraphics;
        protected Graphic theGraphic;
        protected Theme theTheme;

        /// <summary>
        /// popXYList acts only while this is set; the constructor sets it.
        /// </summary>
        protected bool xyFlag = false;
        /// <summary>
        /// True when bBox reflects the points. AddCoordinate(GSPoint) sets it, readShapeChunk
        /// clears it, and BoundingBox rebuilds the box while it is false.
        /// </summary>
        private bool bboxCalculated = false;

        /// <summary>
        /// Values stored per point; X and Y are the first two.
        /// </summary>
        private int dimCount = 2;

        /// <summary>
        /// Call with the total number of points that defines the Geometry object
        /// </summary>
        /// <param name="count"></param>
        public Geometry(int dimcount, int count)
        {
            dimCount = dimcount;
            bBox = new valneza.GSRectangle();
            // Clear writes bBox, so it must follow the line that creates it. Clear also zeroes
            // coordCount, which is set to the requested count only afterwards.
            Clear();
            xyFlag = true;
            bBox.X1 = 9e+99;
            bBox.Y1 = 9e+99;
            bBox.X2 = -9e+99;
            bBox.Y2 = -9e+99;
            coordCount = count;
            // Capacity is count points of dimcount values each; a count of 4 with dimcount 3 gives
            // 12 slots.
            coordList = new double[count * dimcount];
        }

        /// <summary>
        /// Initialize the Geometry
        /// </summary>
        public void Clear()
        {
            // Resets the counters and the box but leaves coordList and bboxCalculated alone, so
            // old values stay in the array. With coordCount at zero, every add is refused until
            // coordCount is set again, for example by reading CoordinateCount.
            currentCoord = 0;
            coordCount = 0;
            bBox.X1 = 9e+99;
            bBox.Y1 = 9e+99;
            bBox.X2 = -9e+99;
            bBox.Y2 = -9e+99;
        }


        /// <summary>
        /// Add a coordinate to the Geometry
        /// </summary>
        /// <param name="c"></param>
        public void AddCoordinate(GSPoint c)
        {
            // Adds past the capacity are dropped silently, with no error.
            if (currentCoord >= coordCount) return;
            for (int i = 0; i < dimCount; i++)
            {
                // Every dimension of the point is copied through GSPoint.Value, not just X and Y.
                coordList[currentCoord * dimCount + i] = c.Value(i);
            }
            currentCoord++;
            // Only X and Y widen the box; for a box of (0,0)-(2,2), adding (3,-1) moves X2 to 3
            // and Y1 to -1.
            if (c.X < bBox.X1) bBox.X1 = c.X;
            if (c.Y < bBox.Y1) bBox.Y1 = c.Y;
            if (c.X > bBox.X2) bBox.X2 = c.X;
            if (c.Y > bBox.Y2) bBox.Y2 = c.Y;
            // Once the flag is set, BoundingBox does not rescan, so the box covers only the points
            // added through this overload.
            bboxCalculated = true;
        }

        public void AddCoordinateNobound(GSPoint c)
        {
            // Stores the point like AddCoordinate(GSPoint) but leaves bBox and bboxCalculated
            // untouched.
            if (currentCoord >= coordCount) return;
            for (int i = 0; i < dimCount; i++)
            {
                coordList[currentCoord * dimCount + i] = c.Value(i);
            }
            currentCoord++;
        }

        /// <summary>
        /// Add a coordinate to the geometry
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public void AddCoordinate(double x, double y)
        {
            // Writes only X and Y; any further dimensions of the slot keep whatever the array
            // held. The box is not widened and bboxCalculated does not change.
            if (currentCoord >= coordCount) return;
            coordList[currentCoord * dimCount] = x;
            coordList[currentCoord * dimCount + 1] = y;
            currentCoord++;
        }

        /// <summary>
        /// Reinterprets each 8 bytes of src as one double in the machine's native byte order,
        /// writing count doubles into dst from index 0.
        /// </summary>
        private unsafe static void BytesToDoubles(byte[] src, double[] dst, int count)
        {
            // Null arrays, a negative count, too little room in dst or too few bytes in src raise
            // ArgumentException. The long cast keeps count times 8 from overflowing int.
            if (src == null || dst == null || count < 0)
            {
                throw new ArgumentException();
            }
            if (count > dst.Length || (long)count * sizeof(double) > src.Length)
            {
                throw new ArgumentException();
            }
            // Pinning both arrays stops the garbage collector moving them while raw pointers are
            // in use.
            fixed (byte* pSrc = src)
            {
                byte* sptr = pSrc;
                fixed (double* pDst = dst)
                {
                    double* dptr = pDst;
                    for (int i = 0; i < count; i++)
                    {
                        *dptr = *((double*)sptr);
                        // The byte pointer advances eight single bytes per value, the width of one
                        // double.
                        dptr++;
                        sptr++;
                        sptr++;
                        sptr++;
                        sptr++;
                        sptr++;
                        sptr++;
                        sptr++;
                        sptr++;
                    }
                }
            }
        }

        /// <summary>
        /// Reads n X,Y pairs as raw doubles, 16 bytes per point, straight into coordList from slot
        /// 0.
        /// </summary>
        public bool readShapeChunk(int n, BinaryReader br)
        {
            try
            {
                // Clearing the flag makes the next BoundingBox read rescan. bBox itself is not
                // reset, so that rescan starts from the current edges.
                bboxCalculated = false;
                // At end of stream ReadBytes returns fewer bytes, so BytesToDoubles throws and the
                // catch returns false. The same happens when coordList holds fewer than 2n
                // doubles; for n = 3 the read asks for 48 bytes.
                byte[] b = br.ReadBytes(n * 2 * 8);
                BytesToDoubles(b, coordList, n * 2);
                // coordCount and currentCoord follow the points read, not the array size.
                coordCount = n;
                currentCoord = n;
            }
            catch (Exception)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// The count of coordinates that make up the Geometry
        /// </summary>
        public int CoordinateCount
        {
            // Reading this property has a side effect: later loops bounded by coordCount, such as
            // BoundingBox and popGraphic, then cover every slot of the array.
            get
            {
                // coordCount is reset to the array size on every read (10 doubles with dimCount 2
                // gives 5), but the result is the number of points added or read.
                coordCount = coordList.Length / dimCount;
                return currentCoord;
            }
        }

        /// <summary>
        /// The BoundingBox for the Geometry
        /// </summary>
        public GSRectangle BoundingBox
        {
            get
            {
                // The box is rebuilt only when stale. The scan covers coordCount points and widens
                // the existing edges instead of starting from the sentinels.
                if (!bboxCalculated)
                {
                    for (int i = 0; i < coordCount; i++)
                    {
                        if (bBox.X1 > Coordinates(i).X)
                        {
                            bBox.X1 = Coordinates(i).X;
                        }
                        if (bBox.Y1 > Coordinates(i).Y)
                        {
                            bBox.Y1 = Coordinates(i).Y;
                        }
                        if (bBox.X2 < Coordinates(i).X)
                        {
                            bBox.X2 = Coordinates(i).X;
                        }
                        if (bBox.Y2 < Coordinates(i).Y)
                        {
                            bBox.Y2 = Coordinates(i).Y;
                        }
                    }
                    bboxCalculated = true;
                }
                return bBox;
            }
        }


        /// <summary>
        /// Writes the point count as an int, then each point's X and Y narrowed to float.
        /// BinaryWriter writes little-endian, so n points take 4 + 8n bytes. The writer wraps fs
        /// and is not closed here.
        /// </summary>
        public override bool saveToStream(FileStream fs)
        {
            try
            {
                mgcWriter = new BinaryWriter(fs);
                mgcWriter.Write(CoordinateCount);
                float x, y;
                for (int i = 0; i < CoordinateCount; i++)
                {
                    x = (float)X(i);
                    y = (float)Y(i);
                    mgcWriter.Write(x);
                    mgcWriter.Write(y);
                }
                return true;
            }
            catch (Exception ex)
            {
                // A write failure is logged and reported as false; any bytes already written stay
                // in the stream.
                GARLERALogger.LogError("Geometry.saveToStream", ex, "");
                return false;
            }
        }

        public override bool loadFromStream(FileStream fs)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("Geometry.loadFromStream", ex, "");
                return false;
            }
        }

        /// <summary>
        /// Draw the Geometry using the given theme and coordinate transformer
        /// </summary>
        /// <param name="g"></param>
        /// <param name="theme"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public bool Draw(Graphics g, Theme theme, CoordinateTransformer t, Graphic graphic, double viewperc)
        {
            try
            {
                // These fields must be set before popGraphic and the draw helpers run, because
                // those read them instead of taking parameters.
                coordTrans = t;
                theTheme = theme;
                theGraphic = graphic;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                theGraphics = g;
                switch (geometryType)
                {
                    case eGeometryTypes.gtLine:
                        // Lines and polygons first load their device points into the Graphic.
                        // popGraphic returns true on every path that returns, so the draw call
                        // follows whenever it returns.
                        if (popGraphic(graphic))
                        {
                            drawLine();
                        }
                        break;
                    case eGeometryTypes.gtPoint:
                        // Points skip popGraphic; only the first coordinate is drawn, and only
                        // when it lies inside the view.
                        drawPoint(viewperc);
                        break;
                    case eGeometryTypes.gtPolygon:
                        if (popGraphic(graphic))
                        {
                            drawPolygon();
                        }
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                // An exception from transforming, loading or drawing is logged and turned into
                // false.
                GARLERALogger.LogError("Geometry.Draw", ex, "");
                return false;
            }
        }

        /// <summary>
        /// Converts vertices to device coordinates and feeds them to the Graphic. When addPoint
        /// rejects a point, the whole load restarts with a larger stride for off-screen points,
        /// thinning them until the Graphic accepts every point. Points inside the view are taken
        /// one by one until an attempt is rejected before any off-screen point is taken. The result is
        /// always true.
        /// </summary>
        private bool popGraphic(Graphic g)
        {
            int x, y;
            bool added = false;
            // cnt is the stride to the next vertex; lastcnt applies after off-screen points and
            // viscnt after points inside the view. All three start at 1, so the first attempt
            // takes every vertex.
            int cnt = 1;
            int lastcnt = 1;
            int viscnt = 1;
            while (!added)
            {

                // Each attempt starts from an empty Graphic, so points from a rejected attempt are
                // not kept.
                g.clearPoints();
                bool cont = true;
                bool offscreen = false;
                // The loop stops at the first rejected point or past coordCount, and index 0 is
                // tried on every attempt. Example: with lastcnt 3 and viscnt 1, an off-screen
                // vertex at index 4 moves the loop to 7, and a visible vertex at 7 moves it to 8.
                for (int i = 0; cont && i < coordCount; i+=cnt)
                {
                    x = coordTrans.CoordinateToDevX(X(i));
                    y = coordTrans.CoordinateToDevY(Y(i));
                    cont = g.addPoint(x, y, false);
                    if (coordTrans.isPointWithin(x, y))
                    {
                        cnt = viscnt;
                    }
                    else
                    {
                        cnt = lastcnt;
                        // only a taken off-screen point has a stride after it to thin
                        offscreen |= cont;
                    }
                }
                if (!cont)
                {
                    // Each rejected attempt skips one more off-screen point per step: stride 2,
                    // then 3, and so on. An attempt that took no off-screen point before it was
                    // rejected thins the points inside the view the same way.
                    lastcnt++;
                    if (!offscreen)
                    {
                        viscnt++;
                    }
                }
                else
                {
                    added = true;
                }
            }
            return true;
        }

        private void drawPoint(double viewperc)
        {
            int x = coordTrans.CoordinateToDevX(X(0));
            int y = coordTrans.CoordinateToDevY(Y(0));
            if (coordTrans.isPointWithin(x, y))
            {                
                theGraphic.drawSymbol(theGraphics, theTheme, x, y, viewperc);
            }

        }


        /// <summary>
        /// Both helpers draw from the device points that popGraphic loaded into theGraphic, not
        /// from coordList.
        /// </summary>
        private void drawLine()
        {
            theGraphic.drawLine(theGraphics, theTheme);
        }

        private void drawPolygon()
        {
            theGraphic.drawPolygon(theGraphics, theTheme);
        }

        /// <summary>
        /// Get the Coordinate at the given index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public GSPoint Coordinates(int index)
        {
            // Builds a new GSPoint on every call, copying dimCount values; index 3 with dimCount 2
            // reads slots 6 and 7. An index past the array throws IndexOutOfRangeException. An
            // index past currentCoord but inside the array returns whatever those slots hold.
            GSPoint p = new GSPoint();
            for (int i = 0; i < dimCount; i++)
            {
                p.setValue(i, coordList[index * dimCount + i]);
            }
            return p;
        }

        /// <summary>
        /// Acts only when xyFlag is set. The points held are added again from the start, which
        /// leaves coordinates and counts as they were.
        /// </summary>
        private void popXYList()
        {
            if (xyFlag)
            {
                int cc = currentCoord;
                currentCoord = 0;
                for (int i = 0; i < cc; i++)
                {
                    AddCoordinate(X(i), Y(i));
                }
            }
        }

        /// <summary>
        /// Get the X value of the coordinate at the given index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public double X(int index)
        {
            // X(i) is slot i*dimCount and Y(i) the slot after it; the only bounds check is the
            // array's own.
            return coordList[index * dimCount];

        }

        /// <summary>
        /// Get the Y value of the coordinate at the given index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public double Y(int index)
        {
            return coordList[index * dimCount + 1];
        }

        /// <summary>
        /// Calculate the area of the polygon
        /// </summary>
        /// <returns></returns>
        public double calcArea()
        {
            popXYList();
            double area = 0.0;
            // Shoelace sum over consecutive vertices using p2.X*p1.Y - p1.X*p2.Y, so the sign
            // follows the winding. The closed square (0,0),(1,0),(1,1),(0,1),(0,0) gives -2/2 =
            // -1. The edge from the last vertex back to the first counts only if the last vertex
            // repeats the first.
            for (int i = 0; i < coordCount - 1; i++)
            {
                GSPoint p1 = Coordinates(i);
                GSPoint p2 = Coordinates(i + 1);
                area += p2.X * p1.Y - p1.X * p2.Y;
            }
            return area / 2;
        }

        /// <summary>
        /// Calculate the length of the line
        /// </summary>
        /// <returns></returns>
        public double calcLength()
        {
            double length = 0;
            // coordCount is set to the array capacity, so the sum covers every slot in coordList,
            // filled or not, and later adds are limited by that capacity.
            coordCount = coordList.Length / dimCount;
            for (int i = 0; i < coordCount - 1; i++)
            {
                GSPoint p1 = Coordinates(i);
                GSPoint p2 = Coordinates(i + 1);
                // Example: vertices (0,0),(3,4),(3,10) give 5 + 6 = 11.
                length += Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
            }
            return length;
        }

        public double calcProjectedLength(CoordinateTransformer trans)
        {
            double length = 0;
            coordCount = coordList.Length / dimCount;
            for (int i = 0; i < coordCount - 1; i++)
            {
                GSPoint p1 = Coordinates(i);
                GSPoint p2 = Coordinates(i + 1);
                // With a ctXY projection each segment is measured as in calcLength. Otherwise its
                // length comes from CoGo.LatLongDistance, passing each end's X before its Y.
                if (trans.Projection.CoordinateType == GSCoordinateTypes.ctXY)
                {
                    length += Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y));
                }
                else
                {
                    length += CoGo.LatLongDistance(p1.X, p1.Y, p2.X, p2.Y);
                }
            }
            return length;
        }

        /// <summary>
        /// Calculate the centroid of the polygon
        /// </summary>
        /// <returns></returns>
        public GSPoint getCentroid()
        {

            double x1, x2, y1, y2;
            double areaSum = 0.0;
            double cx = 0.0; double cy = 0.0;
            popXYList();

            // Uses the full array capacity as the point count; a single slot returns that point
            // itself.
            coordCount = coordList.Length / dimCount;
            if (coordCount == 1)
            {
                return Coordinates(0);
            }
            // Each edge adds its cross term x1*y2 - x2*y1 to areaSum and, weighted by the summed
            // coordinates, to cx and cy. The same term feeds all three, so the winding sign
            // cancels. For the closed unit square (0,0),(1,0),(1,1),(0,1),(0,0) the sums are 2, 3
            // and 3, so the area is 1 and the centroid is (3/6, 3/6) = (0.5, 0.5).
            for (int i = 0; i < coordCount - 1; i++)
            {
                GSPoint p1 = Coordinates(i);
                GSPoint p2 = Coordinates(i + 1);
                x1 = p1.X;
                y1 = p1.Y;
                x2 = p2.X;
                y2 = p2.Y;
                areaSum += (x1 * y2 - x2 * y1);
                cx += (x1 + x2) * (x1 * y2 - x2 * y1);
                cy += (y1 + y2) * (x1 * y2 - x2 * y1);
            }
            double area = areaSum * 0.5;

            GSPoint pResult = new GSPoint();
            // Zero area, from collinear points or no points, skips the division and returns a
            // GSPoint whose coordinates were never assigned.
            if (area != 0)
            {
                pResult.X = (1.0 / (6.0 * area)) * cx;
                pResult.Y = (1.0 / (6.0 * area)) * cy;
            }
            return pResult;
        }

        public GSPoint getDynamicSegmentCoordinate(double dl)
        {
            double lastLength = 0;
            double currentLength = 0;
            GSPoint p = new GSPoint();

            // Walks cumulative segment lengths and interpolates linearly in the first segment
            // whose range from lastLength to currentLength holds dl. A dl exactly at a vertex
            // matches the earlier segment's end. Example: segment lengths 5 and 10 with dl 8 pick
            // the second segment at ratio (8-5)/10 = 0.3. A dl below zero or past the total
            // returns a GSPoint with no coordinates set.
            for (int i = 0; i < coordCount - 1; i++)
            {
                GSPoint p1 = Coordinates(i);
                GSPoint p2 = Coordinates(i + 1);
                currentLength = lastLength + Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
                if (dl >= lastLength && dl <= currentLength)
                {
                    double incrementDist = dl - lastLength;
                    double segLength = currentLength - lastLength;
                    // A zero-length segment gives ratio 0, so its first vertex is returned and no
                    // division by zero occurs.
                    double ratio = segLength > 0 ? incrementDist / segLength : 0;
                    p.X = p1.X + ratio * (p2.X - p1.X);
                    p.Y = p1.Y + ratio * (p2.Y - p1.Y);
                    return p;
                }
                lastLength = currentLength;
            }
            return p;
        }

        public GSPoint getLineCentre(ref double angle)
        {
            // calcLength also resets coordCount to the array capacity, which bounds the walk
            // below.
            double midLength = calcLength() / 2;
            double incLength = 0;
            popXYList();

            coordCount = coordList.Length / dimCount;
            for (int i = 0; i < coordCount - 1; i++)
            {
                GSPoint p1 = Coordinates(i);
                GSPoint p2 = Coordinates(i + 1);
                double l = Math.Sqrt((p1.X - p2.X) * (p1.X - p2.X) + (p1.Y - p2.Y) * (p1.Y - p2.Y));
                incLength += l;
                // Returns the midpoint of the first segment whose running total passes half the
                // length, not the exact halfway point, together with that segment's joinAngle.
                // Example: segments of 2 and 6 give a half of 4; the total first exceeds it in the
                // second segment, so that segment's midpoint is returned.
                if (incLength > midLength)
                {
                    GSPoint p = new GSPoint((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
                    angle = CoGo.joinAngle(p1.X, p1.Y, p2.X, p2.Y);
                    return p;
                }
            }
            // Reached when no running total exceeds half, as with a total length of zero. It falls
            // back to the first segment and needs at least two points.
            angle = CoGo.joinAngle(Coordinates(0).X, Coordinates(0).Y, Coordinates(1).X, Coordinates(1).Y);
            GSPoint pR = new GSPoint();
            pR.X = (Coordinates(0).X + Coordinates(1).X) / 2;
            pR.Y = (Coordinates(0).Y + Coordinates(1).Y) / 2;
            return pR;
        }



        /// <summary>
        /// Determine if the point (x,y) falls within the polygon
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public bool isWithin(double x, double y)
        {
            popXYList();
            GSPoint p = Coordinates(0);
            double x1 = p.X;
            double y1 = p.Y;
            double x2, y2;
            // Even-odd crossing test over every slot of the array, with the loop adding the
            // closing edge back to slot 0. A point on a vertex or on an edge counts as inside,
            // judged by exact double comparison.
            int crossings = 0;
            coordCount = coordList.Length / dimCount;
            for (int i = 1; i <= coordCount; i++)
            {
                if (i != coordCount)
                {
                    p = Coordinates(i);
                    x2 = p.X;
                    y2 = p.Y;
                }
                else
                {
                    p = Coordinates(0);
                    x2 = p.X;
                    y2 = p.Y;
                }
                // Only each edge's start is compared, but every vertex starts some edge, so every
                // vertex is checked.
                if (x == x1 && y == y1)
                {
                    return true;
                }
                // Vertical edges serve only the on-edge test and are never counted as crossings.
                if (x1 == x2)
                {
                    double ymin;
                    double ymax;
                    if (y2 > y1)
                    {
                        ymin = y1;
                        ymax = y2;
                    }
                    else
                    {
                        ymin = y2;
                        ymax = y1;
                    }

                    if (x == x2 && y >= ymin && y <= ymax)
                    {
                        return true;
                    }
                }
                else
                {
                    // Y of the edge's line at the test x; on the edge only within its span.
                    double _y = ((y2 - y1) / (x2 - x1)) * (x - x1) + y1;
                    if (y == _y && (x1 - x) * (x2 - x) <= 0)
                    {
                        return true;
                    }
                    // Half-open span test: the edge counts when x lies from its left end up to,
                    // but not including, its right end, so a shared vertex counts once.
                    if ((x1 <= x && x < x2) || (x2 <= x && x < x1))
                    {
                        // Counts edges whose line at x lies at or above the point, which amounts
                        // to a ray cast toward increasing Y.
                        if (_y >= y)
                            crossings++;
                    }
                }
                x1 = x2;
                y1 = y2;
            }
            // An odd count means inside. Example: for the square (0,0),(2,0),(2,2),(0,2) and point
            // (1,1), the bottom edge gives 0, below the point, and the top edge gives 2, so there
            // is one crossing and the result is true.
            if (crossings % 2 == 1)
            {
                return true;
            }
            return false;
        }

        public GSRelationships getRadiusRelationship(double centerx, double centery, double radius)
        {
            // Classifies by vertices only. A vertex counts as inside when CoGo.calcJoin to the
            // centre is strictly below radius, so one exactly on the circle counts as outside. No
            // vertex inside gives rlDisjoint, all inside gives rlCoveredBy, and a mix gives
            // rlOverlaps; a geometry with no points gives rlDisjoint.
            int cntrue = 0;
            int cntfalse = 0;
            popXYList();
            for (int i = 0; i < CoordinateCount; i++)
            {
                double l = CoGo.calcJoin(Coordinates(i).X, Coordinates(i).Y, centerx, centery);
                if (l < radius)
                {
                    cntrue++;
                }
                else
                {
                    cntfalse++;
                }
            }
            if (cntrue == 0)
            {
                return GSRelationships.rlDisjoint;
            }
            else if (cntfalse == 0)
            {
                return GSRelationships.rlCoveredBy;
            }
            else
            {
                return GSRelationships.rlOverlaps;
            }
        }

        public GSRelationships getRectangleRelationship(GSRectangle r)
        {
            // Uses the same vertex-count rule as getRadiusRelationship, with r.isWithin deciding
            // each vertex, so an edge that crosses the rectangle between two outside vertices is
            // not seen.
            int cntrue = 0;
            int cntfalse = 0;
            popXYList();
            for (int i = 0; i < CoordinateCount; i++)
            {
                if (r.isWithin(Coordinates(i)))
                {
                    cntrue++;
                }
                else
                {
                    cntfalse++;
                }
            }
            if (cntrue == 0)
            {
                return GSRelationships.rlDisjoint;
            }
            else if (cntfalse == 0)
            {
                return GSRelationships.rlCoveredBy;
            }
            else
            {
                return GSRelationships.rlOverlaps;
            }
        }

        public double minimumPerpendicular(double xp, double yp, ref int index, ref double xpp, ref double ypp)
        {
            // Tests the lazy BoundingBox property, which scans a part read by readShapeChunk.
            if (xp < BoundingBox.X1 || xp > BoundingBox.X2 || yp < BoundingBox.Y1 || yp > BoundingBox.Y2)
            {
                // index is assigned only after this test, so an early return leaves the caller's
                // index as it was.
                xpp = 0.0;
                ypp = 0.0;
                return double.MaxValue;
            }
            double mind = double.MaxValue;
            // minx and miny collect the smallest X and Y, and maxx and maxy the largest.
            double minx = double.MaxValue;
            double miny = double.MaxValue;
            double maxx = double.MinValue;
            double maxy = double.MinValue;
            index = -1;
            // Tracks the segment with the smallest CoGo.perpendicularDistance. Strict less-than
            // keeps the first of equal distances, and xpp, ypp and index take that segment's foot
            // point and start index.
            for (int i = 0; i < CoordinateCount - 1; i++)
            {
                double locxp = 0;
                double locyp = 0;
                double d = CoGo.perpendicularDistance(X(i), Y(i), X(i + 1), Y(i + 1), xp, yp, ref locxp, ref locyp);
                if (d < mind)
                {
                    xpp = locxp;
                    ypp = locyp;
                    index = i;
                    mind = d;
                }
                if (X(i) < minx)
                {
                    minx = X(i);
                }
                if (Y(i) < miny)
                {
                    miny = Y(i);
                }
                if (X(i) > maxx)
                {
                    maxx = X(i);
                }
                if (Y(i) > maxy)
                {
                    maxy = Y(i);
                }
            }
            // The loop stops before the last vertex, so that vertex is folded into the extents
            // here.
            if (X(coordCount - 1) < minx)
            {
                minx = X(coordCount - 1);
            }
            if (Y(coordCount - 1) < miny)
            {
                miny = Y(coordCount - 1);
            }
            if (X(coordCount - 1) > maxx)
            {
                maxx = X(coordCount - 1);
            }
            if (Y(coordCount - 1) > maxy)
            {
                maxy = Y(coordCount - 1);
            }
            // A point outside the vertex extents gets double.MaxValue, though xpp, ypp and index
            // still hold the nearest segment found.
            if (xp < minx)
            {
                mind = double.MaxValue;
            }
            if (xp > maxx)
            {
                mind = double.MaxValue;
            }
            if (yp < miny)
            {
                mind = double.MaxValue;
            }
            if (yp > maxy)
            {
                mind = double.MaxValue;
            }
            return mind;
        }

        public GSPoint FirstCoordinate
        {
            get
            {
                return Coordinates(0);
            }
        }

        public GSPoint LastCoordinate
        {
            get
            {
                // Needs at least one point. CoordinateCount is currentCoord, so this is the last
                // point added, not the last slot.
                return Coordinates(CoordinateCount - 1);
            }
        }

        public bool writeCompressed(FileStream fs)
        {
            try
            {
                // Uses the same layout as saveToStream, an int count then float X and Y per point,
                // through a new local BinaryWriter that is left unclosed.
                BinaryWriter bw = new BinaryWriter(fs);
                bw.Write(CoordinateCount);
                for (int i = 0; i < CoordinateCount; i++)
                {
                    float x = (float)Coordinates(i).X;
                    float y = (float)Coordinates(i).Y;
                    bw.Write(x);
                    bw.Write(y);
                }
                return true;
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("Geometry.writeCompressed", ex, "");
                return false;
            }
        }

        public List<Geometry> getDynamicSegment(GSPoint p, int toindex)
        {
            // Splits at the start vertex of the segment nearest p, which ends the first part and
            // begins the second. Example: 5 points with nearest segment 2 give points 0 to 2 and 2
            // to 4. With fewer than two points the index is -1, so g1 is empty and g2 takes every
            // point.
            int index = getPerpendicularSegmentIndex(p);
            // Both parts hold 3 values per point, with capacities equal to the number of points
            // copied into them.
            Geometry g1 = new Geometry(3, index + 1);
            for (int i = 0; i <= index; i++)
            {
                g1.AddCoordinate(Coordinates(i));
            }
            Geometry g2 = new Geometry(3, CoordinateCount - index);
            for (int i = Math.Max(index, 0); i < CoordinateCount; i++)
            {
                g2.AddCoordinate(Coordinates(i));
            }
            List<Geometry> result = new List<Geometry>();
            result.Add(g1);
            result.Add(g2);

            return result;
        }

        public int getPerpendicularSegmentIndex(GSPoint p)
        {
            // Returns the start index of the segment with the smallest CoGo.perpendicularDistance
            // to p, the first one on ties, or -1 when there are fewer than two points.
            double mind = 9e+99;
            int index = -1;
            for (int i = 0; i < CoordinateCount - 1; i++)
            {
                double xpp = 0;
                double ypp = 0;
                double d = CoGo.perpendicularDistance(X(i), Y(i), X(i + 1), Y(i + 1), p.X, p.Y, ref xpp, ref ypp);
                if (d < mind)
                {
                    mind = d;
                    index = i;
                }
            }
            return index;
        }



        public GSRelationships getRelationship(Geometry g)
        {
            GSRelationships s = GSRelationships.rlDisjoint;
            popXYList();
            // Boxes that do not meet settle the answer as disjoint at once.
            if (BoundingBox.X2 < g.BoundingBox.X1 ||
                BoundingBox.Y2 < g.BoundingBox.Y1 ||
                BoundingBox.X1 > g.BoundingBox.X2 ||
                BoundingBox.Y1 > g.BoundingBox.Y2)
            {
                return GSRelationships.rlDisjoint;
            }
            else if (checkEqual(g))
            {
                return GSRelationships.rlEquals;
            }
            else if (checkCovers(this, g))
            {
                return GSRelationships.rlCovers;
            }
            else if (checkCovers(g, this))
            {
                return GSRelationships.rlCoveredBy;
            }
            else if (checkTouches(g))
            {
                return GSRelationships.rlTouches;
            }
            else if (checkOverlaps(this, g) ||
            checkOverlaps(g, this))
            {
                return GSRelationships.rlOverlaps;
            }
            // Boxes that meet but fail every test still give rlDisjoint.
            return s;
        }

        private bool checkEqual(Geometry g)
        {
            // Requires the same count and identical X and Y at each index, so a ring starting from
            // a different vertex is not equal.
            if (g.CoordinateCount != CoordinateCount)
            {
                return false;
            }
            for (int i = 0; i < g.CoordinateCount; i++)
            {
                if (g.Coordinates(i).X != Coordinates(i).X ||
                g.Coordinates(i).Y != Coordinates(i).Y)
                {
                    return false;
                }
            }
            return true;
        }

        private bool checkTouches(Geometry g)
        {
            // The first pair of segments that CoGo.doLinesTouch accepts decides the result:
            // touching only if no vertex of g lies within this geometry.
            for (int i = 0; i < CoordinateCount - 1; i++)
            {
                for (int j = 0; j < g.CoordinateCount - 1; j++)
                {
                    if (CoGo.doLinesTouch(X(i), Y(i), X(i + 1), Y(i + 1),
                    g.X(j), g.Y(j), g.X(j + 1), g.Y(j + 1)))
                    {
                        return !checkOverlaps(this, g);
                    }
                }
            }
            return false;
        }


        private bool checkCovers(Geometry g1, Geometry g2)
        {
            // Checks vertices only: g1 covers g2 when isWithin, which counts boundary points as
            // inside, accepts every vertex of g2. An empty g2 gives true.
            for (int j = 0; j < g2.CoordinateCount; j++)
            {
                if (!g1.isWithin(g2.X(j), g2.Y(j)))
                {
                    return false;
                }
            }
            return true;
        }

        private bool checkOverlaps(Geometry g1, Geometry g2)
        {
            // True as soon as any vertex of g2 is within or on g1.
            for (int j = 0; j < g2.CoordinateCount; j++)
            {
                if (g1.isWithin(g2.X(j), g2.Y(j)))
                {
                    return true;
                }
            }
            return false;
        }


        public Geometry createBuffer(double bufferdistance)
        {
            popXYList();
            // Only lines are buffered; points and polygons get null.
            if (geometryType == eGeometryTypes.gtLine)
            {
                return createLineBuffer(bufferdistance);
            }
            return null;
        }

        private Geometry createLineBuffer(double distance)
        {
            popXYList();
            // the outline: a start cap, both sides of every point, an end cap and the closing point
            Geometry geo = new Geometry(dimCount, 2 * CoordinateCount + 3);
            GSPoint save = new GSPoint();
            // The forward pass runs down the plus pi/2 side. At i = 0 it adds the cap point a
            // distance behind the start and the side point at the start, then offsets at the inner
            // vertices. At the last segment it adds the side point at the end, the point ahead of
            // the end and the minus pi/2 point at the end. For n points the passes add n+3 and n-2
            // points and the closing step adds 2, filling the 2n+3 capacity; at least two points
            // are needed.
            for (int i = 0; i < CoordinateCount - 1; i++)
            {
                if (i == 0)
                {
                    double angle = CoGo.joinAngle(X(0), Y(0), X(1), Y(1)) - Math.PI;
                    GSPoint p = CoGo.joinCoord(angle, distance, X(0), Y(0));
                    save = p;
                    geo.AddCoordinate(p);
                    angle = CoGo.joinAngle(X(0), Y(0), X(1), Y(1)) + Math.PI / 2;
                    p = CoGo.joinCoord(angle, distance, X(0), Y(0));
                    geo.AddCoordinate(p);
                }
                if (i == CoordinateCount - 2)
                {
                    double angle;
                    GSPoint p;
                    if (i > 0)
                    {
                        // The bend at the second-last vertex uses the mean of the two adjoining
                        // segment angles, turned by pi/2.
                        angle = (CoGo.joinAngle(X(i - 1), Y(i - 1), X(i), Y(i)) +
                        CoGo.joinAngle(X(i), Y(i), X(i + 1), Y(i + 1))) / 2.0;
                        angle += Math.PI / 2;
                        p = CoGo.joinCoord(angle, distance, X(i), Y(i));
                        geo.AddCoordinate(p);
                    }
                    angle = CoGo.joinAngle(X(i), Y(i), X(i + 1), Y(i + 1)) + Math.PI / 2;
                    p = CoGo.joinCoord(angle, distance, X(i + 1), Y(i + 1));
                    geo.AddCoordinate(p);
                    angle = CoGo.joinAngle(X(i), Y(i), X(i + 1), Y(i + 1));
                    GSPoint p1 = CoGo.joinCoord(angle, distance, X(i + 1), Y(i + 1));
                    geo.AddCoordinate(p1);
                    angle = CoGo.joinAngle(X(i), Y(i), X(i + 1), Y(i + 1)) - Math.PI / 2;
                    p1 = CoGo.joinCoord(angle, distance, X(i + 1), Y(i + 1));
                    geo.AddCoordinate(p1);
                }
                else if (i > 0)
                {
                    GSPoint p = CoGo.calcOffset(distance, X(i - 1), Y(i - 1), X(i), Y(i), X(i + 1), Y(i + 1), 0);
                    geo.AddCoordinate(p);
                }
            }
            // The backward pass runs along the minus pi/2 side over the inner vertices. The
            // second-last and second vertices use the mean segment angle turned by minus pi/2, and
            // the others use calcOffset with side 1.
            for (int i = CoordinateCount - 2; i > 0; i--)
            {
                if (i == CoordinateCount - 2 || i == 1)
                {
                    double angle = (CoGo.joinAngle(X(i - 1), Y(i - 1), X(i), Y(i)) +
                    CoGo.joinAngle(X(i), Y(i), X(i + 1), Y(i + 1))) / 2.0;
                    angle -= Math.PI / 2;
                    GSPoint p = CoGo.joinCoord(angle, distance, X(i), Y(i));
                    geo.AddCoordinate(p);
                }
                else
                {
                    GSPoint p = CoGo.calcOffset(distance, X(i - 1), Y(i - 1), X(i), Y(i), X(i + 1), Y(i + 1), 1);
                    geo.AddCoordinate(p);
                }
            }
            // Adds the minus pi/2 point at the start, then repeats the first cap point, so the
            // outline's first and last points coincide.
            double startangle = CoGo.joinAngle(X(0), Y(0), X(1), Y(1)) - Math.PI / 2;
            geo.AddCoordinate(CoGo.joinCoord(startangle, distance, X(0), Y(0)));
            geo.AddCoordinate(save);

            return geo;
        }

        public int GetSharedVertexCount(Geometry g)
        {
            // Counts every matching pair by exact equality, so repeated vertices count more than
            // once: a vertex that appears twice here and twice in g adds 4.
            int cnt = 0;
            for (int i = 0; i < CoordinateCount; i++)
            {
                for (int j = 0; j < g.CoordinateCount; j++)
                {
                    if (X(i) == g.X(j) && Y(i) == g.Y(j))
                    {
                        cnt++;
                    }
                }
            }
            return cnt;
        }

        public double calcTouchingLength(Geometry g)
        {
            int k1, k2;
            double length = 0;
            popXYList();
            // Each edge here, including the closing one from the last point back to the first, is
            // matched against every edge of g with the same two endpoints in either direction. Its
            // CoGo.calcJoin value is added once per match.
            for (int i = 0; i < CoordinateCount; i++)
            {
                if (i == CoordinateCount - 1)
                {
                    k1 = 0;
                }
                else
                {
                    k1 = i + 1;
                }
                for (int j = 0; j < g.CoordinateCount; j++)
                {
                    if (j == g.CoordinateCount - 1)
                    {
                        k2 = 0;
                    }
                    else
                    {
                        k2 = j + 1;
                    }
                    // && binds tighter than ||, so this is two alternatives: the same direction or
                    // reversed.
                    if (((X(i) == g.X(j) && Y(i) == g.Y(j)) &&
                                        (X(k1) == g.X(k2) && Y(k1) == g.Y(k2))) ||
                                        (X(i) == g.X(k2) && Y(i) == g.Y(k2)) &&
                                        (X(k1) == g.X(j) && Y(k1) == g.Y(j)))
                    {
                        length += CoGo.calcJoin(X(i), Y(i), X(k1), Y(k1));
                    }
                }
            }
            return length;
        }

        private Geometry createPolyBuffer(double distance)
        {
            popXYList();
            // Builds offsets on both sides and keeps gin only when its signed calcArea is larger;
            // ties keep gout.
            Geometry gout = calcPolyBuffer(distance, 0);
            Geometry gin = calcPolyBuffer(distance, 1);
            if (gout.calcArea() < gin.calcArea())
            {
                return gin;
            }
            return gout;
        }

        private Geometry calcPolyBuffer(double distance, int side)
        {
            popXYList();
            // Each vertex is offset using its neighbours, wrapping so that the first vertex pairs
            // with the last and the last with the first. The result has one point per vertex and
            // needs at least two points.
            Geometry geo = new Geometry(dimCount, coordCount);
            for (int i = 0; i < CoordinateCount; i++)
            {
                double p1x, p1y, p2x, p2y, tpx, tpy;
                if (i == 0)
                {
                    p1x = X(CoordinateCount - 1);
                    p1y = Y(CoordinateCount - 1);
                    p2x = X(1);
                    p2y = Y(1);
                }
                else if (i == CoordinateCount - 1)
                {
                    p1x = X(i - 1);
                    p1y = Y(i - 1);
                    p2x = X(0);
                    p2y = Y(0);
                }
                else
                {
                    p1x = X(i - 1);
                    p1y = Y(i - 1);
                    p2x = X(i + 1);
                    p2y = Y(i + 1);
                }
                tpx = X(i);
                tpy = Y(i);
                geo.AddCoordinate(CoGo.calcOffset(distance, p1x, p1y, tpx, tpy, p2x, p2y, side));
            }
            return geo;
        }

        private GSRectangle jointRectangle(Geometry g)
        {
            // Each edge ends up as the tighter of the two boxes, giving their intersection:
            // [0,10]x[0,10] and [5,15]x[2,8] give [5,10]x[2,8]. Boxes that do not meet yield X2
            // below X1 or Y2 below Y1.
            GSRectangle r = new GSRectangle();
            r.X1 = 9e+99;
            r.Y1 = 9e+99;
            r.X2 = -9e+99;
            r.Y2 = -9e+99;

            if (r.X1 > BoundingBox.X1)
                r.X1 = BoundingBox.X1;
            if (r.X1 < g.BoundingBox.X1)
                r.X1 = g.BoundingBox.X1;
            if (r.Y1 > BoundingBox.Y1)
                r.Y1 = BoundingBox.Y1;
            if (r.Y1 < g.BoundingBox.Y1)
                r.Y1 = g.BoundingBox.Y1;
            if (r.X2 < BoundingBox.X2)
                r.X2 = BoundingBox.X2;
            if (r.X2 > g.BoundingBox.X2)
                r.X2 = g.BoundingBox.X2;
            if (r.Y2 < BoundingBox.Y2)
                r.Y2 = BoundingBox.Y2;
            if (r.Y2 > g.BoundingBox.Y2)
                r.Y2 = g.BoundingBox.Y2;
            return r;
        }


        public double getOverlapArea(Geometry g)
        {
            double ov = 0;
            popXYList();
            GSRectangle r = jointRectangle(g);
            // dx and dy are a tenth of the intersection's width and height. Each sampled cell
            // centre lying in both geometries adds dx*dy; for example, a 10 by 10 intersection
            // gives cells of area 1.
            double dx = (r.X2 - r.X1) / 10;
            double dy = (r.Y2 - r.Y1) / 10;

            for (int i = 0; i < 100; i++)
            {
                double tx = r.X1 + dx * i;
                for (int j = 0; j < 100; j++)
                {
                    double ty = r.Y1 + dy * j;
                    double tpx = tx + dx / 2;
                    double tpy = ty + dy / 2;
                    if (isWithin(tpx, tpy) && g.isWithin(tpx, tpy))
                    {
                        ov = ov + (dx * dy);
                    }
                }
            }
            return ov;
        }

        public GSPoint getClosestNode(double x, double y)
        {
            // Picks the vertex with the smallest CoGo.calcJoin to (x, y), the first one on ties,
            // and returns null when there are no points.
            double mind = 9e+99;
            double l = 0;
            int index = -1;
            for (int i = 0; i < CoordinateCount; i++)
            {
                l = CoGo.calcJoin(Coordinates(i).X, Coordinates(i).Y, x, y);
                if (l < mind)
                {
                    mind = l;
                    index = i;
                }
            }
            if (index >= 0)
            {
                return Coordinates(index);
            }
            return null;
        }

        public double getOverlapPerimiter(Geometry g)
        {
            double ov = 0;
            popXYList();
            // Each segment of g whose start lies within this geometry adds its full length when
            // its end is also within, and half otherwise; a length-4 segment that leaves the shape
            // adds 2. Segments starting outside add nothing. The second loop does the same for
            // this geometry's segments against g, and both totals are summed.
            for (int i = 0; i < g.CoordinateCount - 1; i++)
            {
                if (isWithin(g.X(i), g.Y(i)))
                {
                    double l = CoGo.calcJoin(g.X(i), g.Y(i), g.X(i + 1), g.Y(i + 1));
                    if (isWithin(g.X(i + 1), g.Y(i + 1)))
                    {
                        ov += l;
                    }
                    else
                    {
                        ov += l / 2.0;
                    }
                }
            }
            for (int i = 0; i < CoordinateCount - 1; i++)
            {
                if (g.isWithin(X(i), Y(i)))
                {
                    double l = CoGo.calcJoin(X(i), Y(i), X(i + 1), Y(i + 1));
                    if (g.isWithin(X(i + 1), Y(i + 1)))
                    {
                        ov += l;
                    }
                    else
                    {
                        ov += l / 2.0;
                    }
                }
            }
            return ov;
        }

    }
}
