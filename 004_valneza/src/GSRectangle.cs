/*
 * Axis-aligned rectangle with X1,Y1 as the minimum corner and X2,Y2 as the maximum, offering
 * inclusive containment and overlap tests and its edge midpoints as new GSPoint objects.
 */
namespace valneza
{
    public class GSRectangle
    {
        #region fields
        public double X1 = 0;
        public double Y1 = 0;
        public double X2 = 0;
        public double Y2 = 0;
        #endregion

        #region Public Methods
        public GSRectangle()
		{
		}

        /// <summary>
        /// Corners may come in any order and are normalised: (10,5,2,8) gives X1=2, Y1=5, X2=10,
        /// Y2=8. The public fields and Assign copy values as given, so the ordering holds only if
        /// they keep it.
        /// </summary>
        public GSRectangle(double x1, double y1, double x2, double y2)
        {
            double left = x2 > x1 ? x1 : x2;
            double right = x2 > x1 ? x2 : x1;
            double bottom = y2 > y1 ? y1 : y2;
            double top = y2 > y1 ? y2 : y1;
            X1 = left;
            Y1 = bottom;
            X2 = right;
            Y2 = top;
        }
    
        public void Assign(GSRectangle r)
		{
			X1 = r.X1;
			Y1 = r.Y1;
			X2 = r.X2;
			Y2 = r.Y2;
		}
		 
		public bool isWithin(GSPoint c)
		{
			// Edges count as inside, so a point exactly on X1 or Y2 is within.
			if(c.X < X1 || c.Y < Y1 || c.X > X2 || c.Y > Y2)
			{
				return false;
			}
			else return true;
		}

		public bool Overlaps(GSRectangle r)
		{
            // Rectangles that only touch along an edge or at a corner count as overlapping.
            if (r.X1 > X2 || r.Y1 > Y2 || r.X2 < X1 || r.Y2 < Y1)
            {
                return false;
            }
            else return true;
        }

		public GSPoint LeftCenter
		{
			get
			{
				GSPoint c = new GSPoint();
				c.Y = (Y1 + Y2)/2;
				c.X = X1;
				return c;
			}
		}

		public GSPoint RightCenter
		{
			get
			{
				GSPoint c = new GSPoint();
				c.Y = (Y1 + Y2)/2;
				c.X = X2;
				return c;
			}
		}

		public GSPoint BottomCenter
		{
			get
			{
				GSPoint c = new GSPoint();
				c.X = (X1 + X2)/2;
				c.Y = Y1;
				return c;
			}
		}

		public GSPoint TopCenter
		{
			get
			{
				GSPoint c = new GSPoint();
				c.X = (X1 + X2)/2;
				c.Y = Y2;
				return c;
			}
		}

		public GSPoint Coordinate1
		{
			get
			{
				GSPoint c = new GSPoint();
				c.X = X1;
				c.Y = Y1;
				return c;
			}
		}

		public GSPoint Coordinate2
		{
			get
			{
				GSPoint c = new GSPoint();
				c.X = X2;
				c.Y = Y2;
				return c;
			}
		}
		#endregion
	}
}
