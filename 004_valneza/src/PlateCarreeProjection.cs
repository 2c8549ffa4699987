/*
 * Identity projection: Project and Unproject hand back the same GSPoint instance unchanged, and
 * loading or saving reports false without touching the stream.
 */
using System.IO;
using QuasaVia;
using GarsaLix;
namespace valneza
{
	/// <summary>
	/// Summary description for PlateCarreeProjection.
	/// </summary>
	public class PlateCarreeProjection:AbstractProjection
	{
		public PlateCarreeProjection()
		{

		}
		public override GSPoint Project(GSPoint c)
		{
			return c;
		}

		public override GSPoint Unproject(GSPoint c)
		{
			return c;
		}

		public override bool loadFromStream(System.IO.FileStream fs)
		{
			return false;
		}

		public override bool saveToStream(System.IO.FileStream fs)
		{
			return false;
		}
	}
}
