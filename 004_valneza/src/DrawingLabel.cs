/*
 * Holds a label's rectangle and tests whether two labels overlap by comparing their edges.
 * Rectangles that only touch at an edge count as overlapping, because each test uses a strict
 * comparison.
 */
using System.Windows.Forms;
using System.Drawing;

namespace valneza
{
	public class DrawingLabel
	{
		public Rectangle LabelRectangle;
		public DrawingLabel()
		{
            LabelRectangle = new Rectangle();
		}

		public void setText(Rectangle r)
		{
			LabelRectangle = r;
		}
		public bool Overlaps(DrawingLabel label)
		{
			if ( label.LabelRectangle.Right < LabelRectangle.Left ||
				label.LabelRectangle.Bottom < LabelRectangle.Top ||
				label.LabelRectangle.Left > LabelRectangle.Right ||
				label.LabelRectangle.Top > LabelRectangle.Bottom )
			{
				return false;
			}
			return true;
		}
	}
}
