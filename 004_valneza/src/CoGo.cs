using System;

namespace valneza
{
	/// <summary>
	/// Coordinate geometry helpers. All methods are static; angles are in radians,
	/// counter-clockwise from +X.
	/// </summary>
	public class CoGo
	{
		/// <summary>
		/// WGS84 semi-major axis, taken from the Ellipsoid defaults.
		/// </summary>
		private static readonly double earthRadius = new Ellipsoid().ellipsoidA;

		/// <summary>
		/// Planar distance between two points, e.g. (0,0) to (3,4) is 5.
		/// </summary>
		public static double calcJoin(double x1, double y1, double x2, double y2)
		{
			double dx = x2 - x1;
			double dy = y2 - y1;
			return Math.Sqrt(dx * dx + dy * dy);
		}

		/// <summary>
		/// Direction from point 1 to point 2, in [0, 2π). Coincident points give 0.
		/// </summary>
		public static double joinAngle(double x1, double y1, double x2, double y2)
		{
			double a = Math.Atan2(y2 - y1, x2 - x1);
			if (a < 0)
			{
				a += 2 * Math.PI;
			}
			return a;
		}

		/// <summary>
		/// The point at distance from (x, y) in direction angle. Note the order: angle, distance, origin.
		/// </summary>
		public static GSPoint joinCoord(double angle, double distance, double x, double y)
		{
			return new GSPoint(x + distance * Math.Cos(angle), y + distance * Math.Sin(angle));
		}

		/// <summary>
		/// Offset of the middle vertex (x2, y2) of the polyline p1-p2-p3: side 0 is left of the
		/// forward direction, side 1 right. The point lies on the bisector where the two offset
		/// segments meet (a mitre). A zero-length segment is ignored, so only the other one sets
		/// the direction; if both have zero length the vertex itself is returned. When the line
		/// turns straight back the mitre is unbounded, and the offset of the first segment is used.
		/// </summary>
		public static GSPoint calcOffset(double distance, double x1, double y1, double x2, double y2, double x3, double y3, int side)
		{
			double d = side == 1 ? -distance : distance;
			double l1 = calcJoin(x1, y1, x2, y2);
			double l2 = calcJoin(x2, y2, x3, y3);
			if (l1 == 0 && l2 == 0)
			{
				return new GSPoint(x2, y2);
			}
			// Left-hand unit normals of the two segments.
			double n1x = 0, n1y = 0, n2x = 0, n2y = 0;
			if (l1 > 0)
			{
				n1x = -(y2 - y1) / l1;
				n1y = (x2 - x1) / l1;
			}
			if (l2 > 0)
			{
				n2x = -(y3 - y2) / l2;
				n2y = (x3 - x2) / l2;
			}
			if (l1 == 0)
			{
				n1x = n2x;
				n1y = n2y;
			}
			else if (l2 == 0)
			{
				n2x = n1x;
				n2y = n1y;
			}
			// The mitre vector is (n1 + n2) / (1 + n1.n2), which has length 1 / cos(half the turn).
			double denom = 1 + n1x * n2x + n1y * n2y;
			if (denom < 1e-12)
			{
				return new GSPoint(x2 + d * n1x, y2 + d * n1y);
			}
			return new GSPoint(x2 + d * (n1x + n2x) / denom, y2 + d * (n1y + n2y) / denom);
		}

		/// <summary>
		/// Distance from (xp, yp) to the segment (x1, y1)-(x2, y2). The nearest point of the segment,
		/// the foot of the perpendicular clamped to the end points, goes into xpp, ypp.
		/// </summary>
		public static double perpendicularDistance(double x1, double y1, double x2, double y2, double xp, double yp, ref double xpp, ref double ypp)
		{
			double dx = x2 - x1;
			double dy = y2 - y1;
			double len2 = dx * dx + dy * dy;
			double t = 0;
			if (len2 > 0)
			{
				t = ((xp - x1) * dx + (yp - y1) * dy) / len2;
				if (t < 0)
				{
					t = 0;
				}
				else if (t > 1)
				{
					t = 1;
				}
			}
			xpp = x1 + t * dx;
			ypp = y1 + t * dy;
			return calcJoin(xp, yp, xpp, ypp);
		}

		/// <summary>
		/// True when segment (x1,y1)-(x2,y2) crosses or touches segment (x3,y3)-(x4,y4), including
		/// shared end points and collinear overlaps. The test is exact, with no tolerance.
		/// </summary>
		public static bool doLinesTouch(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
		{
			int o1 = orientation(x1, y1, x2, y2, x3, y3);
			int o2 = orientation(x1, y1, x2, y2, x4, y4);
			int o3 = orientation(x3, y3, x4, y4, x1, y1);
			int o4 = orientation(x3, y3, x4, y4, x2, y2);
			if (o1 * o2 < 0 && o3 * o4 < 0)
			{
				return true;
			}
			// An end point lying on the other segment.
			return (o1 == 0 && inBox(x1, y1, x2, y2, x3, y3)) ||
				(o2 == 0 && inBox(x1, y1, x2, y2, x4, y4)) ||
				(o3 == 0 && inBox(x3, y3, x4, y4, x1, y1)) ||
				(o4 == 0 && inBox(x3, y3, x4, y4, x2, y2));
		}

		/// <summary>
		/// Great-circle (haversine) distance in metres on a sphere of the WGS84 semi-major axis.
		/// x is longitude and y latitude, both in degrees.
		/// </summary>
		public static double LatLongDistance(double x1, double y1, double x2, double y2)
		{
			double lat1 = y1 * Math.PI / 180;
			double lat2 = y2 * Math.PI / 180;
			double sinLat = Math.Sin((lat2 - lat1) / 2);
			double sinLon = Math.Sin((x2 - x1) * Math.PI / 360);
			double h = sinLat * sinLat + Math.Cos(lat1) * Math.Cos(lat2) * sinLon * sinLon;
			return 2 * earthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
		}

		/// <summary>
		/// Sign of the cross product (p2 - p1) x (p - p1): 1 left of p1-p2, -1 right, 0 collinear.
		/// </summary>
		private static int orientation(double x1, double y1, double x2, double y2, double x, double y)
		{
			double c = (x2 - x1) * (y - y1) - (y2 - y1) * (x - x1);
			return c > 0 ? 1 : (c < 0 ? -1 : 0);
		}

		/// <summary>
		/// Whether (x, y) lies in the bounding box of the segment; for a collinear point this means on it.
		/// </summary>
		private static bool inBox(double x1, double y1, double x2, double y2, double x, double y)
		{
			return x >= Math.Min(x1, x2) && x <= Math.Max(x1, x2) &&
				y >= Math.Min(y1, y2) && y <= Math.Max(y1, y2);
		}
	}
}
