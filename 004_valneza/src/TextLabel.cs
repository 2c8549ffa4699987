/*
 * Holds a label's theme and where its text is placed relative to the anchor, top middle by
 * default.
 */
namespace valneza
{
	public class TextLabel
	{
        public Theme labelTheme;
		public TextLabel()
		{
            labelTheme = new Theme();
		}

		/// <summary>
		/// Numbering jumps to 3 at liCenterTop, so no member has the value 2.
		/// </summary>
		public enum eLabelInsertion { liBottomLeft, liCenterLeft, liCenterTop = 3, liBottomMiddle,liCenterMiddle, liTopMiddle, liBottomRight, liCenterRight, liTopRight}
		public eLabelInsertion labelInsertion = eLabelInsertion.liTopMiddle;
	}
}
