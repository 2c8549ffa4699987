/*
 * Represents a map feature as a list of geometry parts that share one geometry type, which is
 * pushed to every part when set and again before drawing. Coordinates can be read as one flat
 * sequence across all parts. The longest part or the largest part supplies a representative point,
 * and the longest part also gives an angle. Drawing hands each part the theme, transformer and
 * graphic, and the theme last used is kept for FeatureTheme.
 */
using System;
using System.Drawing;
using System.IO;
using GarsaLix;

namespace valneza
{
    public class Feature : AbstractGSBase
    {
        public int FeatureID = 0;     
        private Geometries geomList;
        private int dimCount = 2;
        protected GSRectangle bBox;
        protected Theme theTheme;
        private Geometry.eGeometryTypes featureType = Geometry.eGeometryTypes.gtPolygon;

        public Feature(int dimcount)
        {
            geomList = new Geometries(dimcount);
            dimCount = dimcount;
            bBox = new GSRectangle();
            theTheme = new Theme();
        }

        public Geometries Geometries
        {
            get
            {
                return geomList;
            }
        }

        public Geometry.eGeometryTypes GeometryType
        {
            get
            {
                return featureType;
            }

            set
            {
                // Only parts already in the list are updated here; Draw sets the type again, so
                // parts added later also draw with it.
                featureType = value;
                // Set the geometries type
                for (int loop = 0; loop < this.Geometries.Count; loop++)
                {
                    this.Geometries.Items(loop).geometryType = featureType;
                }
            }
        }
        public int PointCount
        {
            get
            {
                int result = 0;

                for (int loop = 0; loop < this.Geometries.Count; loop++)
                {
                    result += this.Geometries.Items(loop).CoordinateCount;
                }

                return result;
            }
        }
        /// <summary>
        /// Indexes all parts as one sequence: with parts of 3 and 4 coordinates, index 5 falls in
        /// the second part at relative index 2. An index at or beyond PointCount returns 0.
        /// </summary>
        public double X(int index)
        {
            int runningtotal = 0;

            for (int loop = 0; loop < this.Geometries.Count; loop++)
            {
                if (runningtotal + this.Geometries.Items(loop).CoordinateCount > index)
                {
                    int relativeindex = index - runningtotal;

                    return this.Geometries.Items(loop).X(relativeindex);
                }

                runningtotal += this.Geometries.Items(loop).CoordinateCount;
            }

            return 0.0f;
        }
        /// <summary>
        /// Makes the same walk as X but returns the Y value, and returns 0 when the index is past
        /// the end.
        /// </summary>
        public double Y(int index)
        {
            int runningtotal = 0;

            for (int loop = 0; loop < this.Geometries.Count; loop++)
            {
                if (runningtotal + this.Geometries.Items(loop).CoordinateCount > index)
                {
                    int relativeindex = index - runningtotal;

                    return this.Geometries.Items(loop).Y(relativeindex);
                }

                runningtotal += this.Geometries.Items(loop).CoordinateCount;
            }

            return 0.0f;
        }

        public GSRectangle BoundingBox
        {
            get
            {
                return bBox;
            }
        }

        override public bool saveToStream(FileStream fs)
        {
            try
            {

                return true;
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("Feature.saveToStream", ex, "");
                return false;
            }
        }

        override public bool loadFromStream(FileStream fs)
        {
            try
            {

                return true;
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("Feature.loadFromStream", ex, "");
                return false;
            }
        }

        public bool Draw(Graphics g, Theme t, CoordinateTransformer ct, Graphic graphic, double viewperc)
        {
            try
            {
                // The theme is kept so that FeatureTheme reports the one last used to draw this
                // feature.
                theTheme = t;

                // Draw all of the features geometries
                for (int loop = 0; loop < this.Geometries.Count; loop++)
                {
                    // If any part throws, the remaining parts are skipped, the error is logged and
                    // Draw returns false.
                    Geometry geom = this.Geometries.Items(loop);
                    geom.geometryType = featureType;
                    geom.Draw(g, t, ct, graphic, viewperc);
                }
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("Feature.Draw", ex, "");
                return false;
            }
            return true;
        }

        public Theme FeatureTheme
        {
            get
            {
                return theTheme;
            }
        }

        public GSPoint LongestSegmentCentre(ref double angle)
        {
            // Find the longest segment
            double longestlen = -9e+99;
            angle = 0;
            GSPoint retPt = new GSPoint();
            // longestlen starts far below any real length, so the first part always takes the
            // lead, and a tie keeps the earlier part. With no parts the result is a default
            // GSPoint and angle stays 0.
            for (int loop = 0; loop < geomList.Count; loop++)
            {
                double length = this.Geometries.Items(loop).calcLength();
                if (length > longestlen)
                {
                    longestlen = length;
                    // angle is overwritten only when a longer part is found, so it ends up coming
                    // from the winning part.
                    retPt = this.Geometries.Items(loop).getLineCentre(ref angle);
                }
            }
            return retPt;

        }
        public GSPoint LargestPartCentroid
        {
            get
            {
                double largestarea = -9e+99;
                GSPoint retPt = new GSPoint();

                // Point features skip the area search and use the bounding box's first corner.
                if (GeometryType == Geometry.eGeometryTypes.gtPoint)
                {
                    retPt.X = this.BoundingBox.X1;
                    retPt.Y = this.BoundingBox.Y1;
                    return retPt;
                }
                // Find the largest part
                for (int loop = 0; loop < this.Geometries.Count; loop++)
                {
                    // largestarea starts far below any real area, so the first part wins unless a
                    // later one is strictly larger; with no parts a default GSPoint comes back.
                    double area = Geometries.Items(loop).calcArea();
                    if (area > largestarea)
                    {
                        largestarea = area;
                        retPt = this.Geometries.Items(loop).getCentroid();
                    }
                }
                return retPt;
            }
        }

        public bool writeCompressed(FileStream fs)
        {
            try
            {

                return true;
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("Feature.writeCompressed", ex, "");
                return false;
            }
        }
    }
}
