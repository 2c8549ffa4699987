/*
 * Pairs a drawing colour with a name as two public fields.
 */
using System.Drawing;

namespace valneza
{
    public class SVGColour
	{
		public SVGColour()
		{
		}
		public Color rgb;
		public string name;
	}
}
