using System;
using System.IO;

namespace valneza
{
	/// <summary>
	/// GSPoint represents a point on the Earth, either in Lat-Long or XY coordinates 
	/// </summary>
	public class GSPoint: AbstractGSBase
	{
		/// <summary>
		/// Holds one value per dimension. The default constructor makes three, so Z on a two-value
		/// point throws.
		/// </summary>
		private double[] aP;
		private int nDims = 3;
		private int ix = 0;
		private int iy = 0;
		public byte isShared = 0; 
		public DateTime cTime; 

		public GSPoint()
		{
			aP = new double[3];
		}

		public GSPoint(double x, double y)
		{
			aP = new double[2];
			nDims = 2;
			aP[0] = x;
			aP[1] = y;
		}

		public GSPoint(double x, double y, double z)
		{
			aP = new double[3];
			nDims = 3;
			aP[0] = x;
			aP[1] = y;
			aP[2] = z;
		}

		public void Assign(GSPoint p)
		{
			nDims = p.Dimensions;
			aP = new double[p.Dimensions]; 
			for (int i=0; i < p.Dimensions; i++)
			{
				aP[i] = p.Value(i); 
			}
		}

		/// <summary>
		/// Device pixel position, filled in by the transformer's CoordinateToDevice.
		/// </summary>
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
				return aP[0];
			}
			set
			{
				aP[0] = value;
			}
		}

		public double Y
		{
			get
			{
				return aP[1];
			}
			set
			{
				aP[1] = value;
			}
		}

		public double Z
		{
			get
			{
				return aP[2];
			}
			set
			{
				aP[2] = value;
			}
		}

		public int Dimensions
		{
			get
			{
				return nDims;
			}
			// Reallocates the array, so all existing coordinate values are lost.
			set
			{
				nDims = value;
				aP = new double[value];
			}
		}

		/// <summary>
		/// Indices outside 0 to nDims - 1 give 0 instead of throwing; setValue does not check.
		/// </summary>
		public double Value(int index)
		{
			if ((index < 0) || (index >= nDims))
			{
				return 0;
			}
			else
				return aP[index];
		}

		public void setValue(int index, double d)
		{
			aP[index] = d;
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
