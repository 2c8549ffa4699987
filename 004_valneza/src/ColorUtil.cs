using System.Drawing;
using System.Diagnostics;
namespace valneza
{

	/// <summary>
	/// Provides convenient methods for manipulating System.Color-objects
	/// </summary>
	public struct ColorUtil
	{
		/// <summary>
		/// Creates a new color out of a color.
		/// </summary>
		/// <param name="color">Color which should be changed</param>
		/// <param name="correctionFactor">The brightness enhancement factor. 
		/// Must be between -1 and 1</param>
		/// <returns></returns>
		public static Color CreateColorWithCorrectedLightness(Color color,float correctionFactor)
		{
			// The assert runs only in debug builds. In release, a factor outside -1..1 can push
			// components out of 0..255, and Color.FromArgb then throws.
			Debug.Assert(correctionFactor <= 1 && correctionFactor >= -1);

			if(correctionFactor == 0)
				return color;

			float red   = color.R;
			float green = color.G;
			float blue  = color.B;
			
			if(correctionFactor < 0)
			{
				// A factor of -0.25 scales 200 to 150. A positive factor moves toward 255, so 0.5
				// takes 100 to 177.5, truncated to 177.
				correctionFactor = 1 + correctionFactor;
				red *= correctionFactor;
				green *= correctionFactor;
				blue *= correctionFactor;
			}
			else
			{
				red = (255 - red) * correctionFactor + red;
				green = (255 - green) * correctionFactor + green;
				blue = (255 - blue) * correctionFactor + blue;
			}

			return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
		}

		public static readonly float BrightnessEnhancementFactor1 = 0.3f;
		public static readonly float BrightnessEnhancementFactor2 = 0.5f;
	}
}
