/*
 * Base for projections: its public fields carry projection parameters with fixed defaults, and its
 * ellipsoid instance is exposed read-only. Subclasses supply point Project and Unproject, and the
 * rectangle helpers here route two corner points through them.
 */
using QuasaVia;
using GarsaLix;
namespace valneza
{
	/// <summary>
	/// Summary description for AbstractProjection.
	/// </summary>
	public abstract class AbstractProjection:AbstractGSBase
	{
		protected Ellipsoid theEllipsoid=new Ellipsoid();
		public AbstractGSBase.GSUnitTypes UnitType=AbstractGSBase.GSUnitTypes.utMeters;
		public AbstractGSBase.GSCoordinateTypes CoordinateType=AbstractGSBase.GSCoordinateTypes.ctLatLong;
		public double CentralMeridian=0.0;
		public double ReferenceLongitude=15.0;
		public double StandardParallel1=30.0;
		public double StandardParallel2=60.0;
		public double MidLatitude=45.0;
		public double MidLongitude=30.0;
		public AbstractProjection()
		{

		}
		public abstract GSPoint Project(GSPoint c);

		public abstract GSPoint Unproject(GSPoint c);

		/// <summary>
		/// Only corners (X1,Y1) and (X2,Y2) are converted, so the result is the box spanned by
		/// those two projected points, not the projected outline; a null from Project, as
		/// AlbersProjection returns on failure, makes the p1.X or p2.X read throw.
		/// </summary>
		public GSRectangle ProjectRectangle(GSRectangle r)
		{
			GSPoint p1=new GSPoint();
			p1.X=r.X1;
			p1.Y=r.Y1;
			p1=Project(p1);
			GSPoint p2=new GSPoint();
			p2.X=r.X2;
			p2.Y=r.Y2;
			p2=Project(p2);
			GSRectangle retval=new GSRectangle();
			retval.X1=p1.X;
			retval.Y1=p1.Y;
			retval.X2=p2.X;
			retval.Y2=p2.Y;
			return retval;
		}

		/// <summary>
		/// Mirrors ProjectRectangle through Unproject, with the same two-corner behaviour.
		/// </summary>
		public GSRectangle UnprojectRectangle(GSRectangle r)
		{
			GSPoint p1=new GSPoint();
			p1.X=r.X1;
			p1.Y=r.Y1;
			p1=Unproject(p1);
			GSPoint p2=new GSPoint();
			p2.X=r.X2;
			p2.Y=r.Y2;
			p2=Unproject(p2);
			GSRectangle retval=new GSRectangle();
			retval.X1=p1.X;
			retval.Y1=p1.Y;
			retval.X2=p2.X;
			retval.Y2=p2.Y;
			return retval;
		}

		public Ellipsoid Ellipsoid
		{
			get{return theEllipsoid;}
		}
	}
}
