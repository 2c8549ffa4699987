/*
 * Projects a longitude/latitude point given in degrees with the spherical Albers equal-area conic
 * formulas, using the standard parallels and mid latitude/longitude inherited from
 * AbstractProjection. Any exception inside Project is logged and null is returned, while Unproject
 * and stream loading or saving always throw.
 */
using System;
using System.IO;
using QuasaVia;
using GarsaLix;
namespace valneza
{
	/// <summary>
	/// Summary description for AlbersProjection.
	/// </summary>
	public class AlbersProjection:AbstractProjection
	{
		public AlbersProjection()
		{

		}
		public override bool 			loadFromStream(System.IO.FileStream fs)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override GSPoint 			Project(GSPoint c)
		{
			try
			{
			double StdPRad1=StandardParallel1 * Math.PI/180;
			double StdPRad2=StandardParallel2 * Math.PI/180;

			double Latitude=c.Y * Math.PI/180;
			double Longitude=c.X * Math.PI/180;
			double CenLonRad=MidLongitude * Math.PI/180;
			double CenLatRad=MidLatitude * Math.PI/180;

			// n is the mean of the sines of the two standard parallels, so the defaults 30 and 60
			// give (0.5 + 0.866)/2 ≈ 0.683; parallels mirrored about the equator, such as 30 and
			// -30, give n = 0, and the divisions then yield infinity or NaN rather than an
			// exception.
			double n=(Math.Sin(StdPRad1) + Math.Sin(StdPRad2))/(2.0);
			double Theta=n * (Longitude - CenLonRad);

			double C=Math.Pow(Math.Cos(StdPRad1),2) + 2.0 * n * Math.Sin(StdPRad1);
			double Rho=Math.Sqrt(C - 2.0 * n * Math.Sin(Latitude))/n;

			double Rho_s=Math.Sqrt(C - 2.0 * n * Math.Sin(CenLatRad))/n;

			GSPoint retval=new GSPoint();
			// Results are unit-sphere radians scaled by 180/PI, so X and Y come out in
			// degree-sized units.
			retval.X=Rho * Math.Sin(Theta) * 180/Math.PI;
			retval.Y=(Rho_s - Rho * Math.Cos(Theta)) * 180/Math.PI;

			return retval;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("",e,"");
				return null;
			}
		}

		public override bool 			saveToStream(System.IO.FileStream fs)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public override GSPoint 			Unproject(GSPoint c)
		{
			throw new Exception("The method or operation is not implemented.");
		}
	}
}
