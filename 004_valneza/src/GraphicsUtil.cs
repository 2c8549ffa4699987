/*
 * Grows a RectangleF passed by reference until it covers a point, one axis at a time; a point
 * already inside or on an edge changes nothing.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace valneza
{
  /// <summary>
  /// Miscellaneous graphics utility functions.
  /// </summary>
  public struct GraphicsUtil
	{
		public static void IncludePoint(ref RectangleF rect, PointF pointToInclude)
		{
			IncludePointX(ref rect, pointToInclude.X);
			IncludePointY(ref rect, pointToInclude.Y);
		}

		public static void IncludePointX(ref RectangleF rect, float xToInclude)
		{
			if(xToInclude < rect.X)
			{
				// Width is computed from the old Right before X moves; for example X=2, Width=3
				// and x=0 gives Width=5, X=0.
				rect.Width = rect.Right - xToInclude;
				rect.X = xToInclude;
			}
			else if(xToInclude > rect.Right)
				rect.Width = xToInclude - rect.X;
		}

		public static void IncludePointY(ref RectangleF rect, float yToInclude)
		{
			if(yToInclude < rect.Y)
			{
				rect.Height = rect.Bottom - yToInclude;
				rect.Y = yToInclude;
			}
			else if(yToInclude > rect.Bottom)
				rect.Height = yToInclude - rect.Y;
		}
	}
}
