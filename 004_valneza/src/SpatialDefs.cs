/*
 * Holds only the eInteractionTypes enumeration of eleven kinds of spatial interaction and an empty
 * constructor.
 */
namespace valneza
{
	public class SpatialDefs
	{
		public enum eInteractionTypes
		{
			itAirlineDist,
			itNetworkDist,
			itAdjPointPerim,
			itLinePerim,
			itPolyTouch,
			itPointInPoly,
			itLineInPoly,
			itPolyInPoly,
			itLineOverPoly,
			itPolyOverPoly,
			itCorrelation
		};
		public SpatialDefs()
		{
		}
	}

}
