/*
 * GSPoint stores a point as an array of two or three doubles, with a separate integer pair for
 * device coordinates. MapView passes a point by ref to the transformer's CoordinateToDevice and
 * then reads iX and iY. The parameterless constructor gives three dimensions. Each constructor,
 * Assign and the Dimensions setter keep the array length equal to nDims.
 */
using System;
using System.IO;

namespace valneza
{
	/// <summary>
	/// GSPoint represents a point on the Earth, either in Lat-Long or XY coordinates 
	/// </summary>
	public class GSPoint: AbstractGSBase
	{
		private double[] values;
		private int nDims = 3;
		/// <summary>
		/// Integer device position, kept apart from the double coordinates in values.
		/// </summary>
		private int ix = 0;
		private int iy = 0;
		public byte isShared = 0; 
		public DateTime cTime; 

		public GSPoint()
		{
			values = new double[3];
		}

		public GSPoint(double x, double y)
		{
			values = new double[2];
			nDims = 2;
			values[0] = x;
			values[1] = y;
		}

		public GSPoint(double x, double y, double z)
		{
			values = new double[3];
			nDims = 3;
			values[0] = x;
			values[1] = y;
			values[2] = z;
		}

		public void Assign(GSPoint p)
		{
			nDims = p.Dimensions;
			// A new array is allocated, so this point and the source do not share storage after
			// the copy.
			values = new double[p.Dimensions]; 
			for (int i=0; i < p.Dimensions; i++)
			{
				values[i] = p.Value(i); 
			}
		}

		public int iX
		{
			get
			{
				return ix;
			}
			set
			{
				ix = value;
			}
		}

		public int iY
		{
			get
			{
				return iy;
			}
			set
			{
				iy = value;
			}
		}

		public double X
		{
			get
			{
				return values[0];
			}
			set
			{
				values[0] = value;
			}
		}

		public double Y
		{
			get
			{
				return values[1];
			}
			set
			{
				values[1] = value;
			}
		}

		public double Z
		{
			// Indexes values[2] directly, so on a point built from (x, y) this throws
			// IndexOutOfRangeException instead of returning 0 as Value does.
			get
			{
				return values[2];
			}
			set
			{
				values[2] = value;
			}
		}

		public int Dimensions
		{
			get
			{
				return nDims;
			}
			set
			{
				nDims = value;
				// Reallocating resets every coordinate to zero, so set the dimension count before
				// assigning X, Y or Z.
				values = new double[value];
			}
		}

		public double Value(int index)
		{
			// Out-of-range indices yield 0. For example, Value(2) on a point made from (x, y)
			// returns 0.
			if ((index < 0) || (index >= nDims))
			{
				return 0;
			}
			else
				return values[index];
		}

		public void setValue(int index, double d)
		{
			values[index] = d;
		}

		public override bool saveToStream(System.IO.FileStream fs)
		{
			return true;
		}

		public override bool loadFromStream(System.IO.FileStream fs)
		{
			return true;
		}
	}
}
