/*
 * Declares two enumerations with explicit integer values: one lists ways of choosing an edge
 * colour, from no edge through surface-relative shades to contrast levels, and one lists shadow
 * styles.
 */
using System.Windows.Forms; 
using GarsaLix; 

namespace valneza
{
	#region ENUMERATIONS

	public enum EdgeColorType
	{
		NoEdge = 0,
		SystemColor = 1,
		SurfaceColor = 2, 
		DarkerThanSurface = 3,  
		DarkerDarkerThanSurface = 4,
		LighterThanSurface = 5,  
		LighterLighterThanSurface = 6,
		Contrast = 7, 
		EnhancedContrast = 8,
		FullContrast = 9
	} 
	public enum ShadowStyle
	{
		NoShadow = 0,
		UniformShadow = 1,
		GradualShadow = 2
	} 
	#endregion
}
