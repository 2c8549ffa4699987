/*
 * Draws the selected, non-group fields as one stacked bar, each segment sized by its share of
 * chartTotal, with optional labels alternating left and right; Draw returns false when chartTotal
 * is zero or any step throws, logging the exception.
 */
using System;
using System.Drawing;
using System.Text;

namespace valneza
{
	public class BarChart : AbstractChart
	{

		#region fields
		private int chartLeft;
		private int chartRight;
		private int chartWidth;
		#endregion
		public BarChart()
		{
		}

		#region Methods
		public override bool Draw(Labels coll, Graphics g, double viewscale)
		{
			labelColl = coll;
			try
			{
				if(chartTotal == 0)
				{
					return false;
				}
				// The bar is half the chart width and starts a quarter in, so it is centred: with
				// Width 400 it is 200 wide and begins at Left+100.
				chartWidth = (ChartRectangle.Width)/2;
				chartLeft = chartRectangle.Left + (chartWidth)/2;
				chartRight = chartLeft + chartWidth;

				double curheight = 0;
				double vheight = 0;
				
				// Only 80% of the height is used; a value of 25 with chartTotal 100 and Height 500
				// gets 0.25*400 = 100 pixels.
				double lheight = ChartRectangle.Height * 0.80;
				
				DrawLegend(g);
				for(int i=0; i < Fields.Count; i++)
				{
					if(Fields.Items(i).Selected && !(Fields.Items(i).GroupField))
					{
						vheight = Convert.ToDouble(Fields.Items(i).FieldValue);
						// Segments stack downward from the top, each starting where the running
						// total curheight ended the previous one.
						Rectangle drawrect = new Rectangle(chartLeft, (int)(chartRectangle.Top + (curheight *lheight/chartTotal)), 
							chartWidth, (int)(vheight *lheight/chartTotal));
						g.DrawRectangle(Fields.Items(i).Theme.ThemePen, drawrect);
						g.FillRectangle(Fields.Items(i).Theme.ThemeBrush, drawrect);
						if(showLabels)
						{
							drawLabel(g, drawrect, i);
						}
						curheight += vheight;
					}
				}
				return true;
			}
			catch(Exception ex)
			{
				GarsaLix.GARLERALogger.LogError("BarChart.Draw", ex, "");
				return false;
			}
		}

		private void drawLabel(Graphics g, Rectangle r, int i)
		{
			StringBuilder labelstring = new StringBuilder();
			labelstring.Append(Fields.Items(i).FieldLabel.Trim());
			labelstring.Append(": ");
			

			textTheme.ThemeBrush = Brushes.Black;
			int xpos;
			int ypos = r.Top + r.Height/2 +5;
			// Parity of the field index, not of the drawn segment, picks the side: even indexes
			// sit right-aligned 5 pixels left of the bar, odd ones left-aligned 5 pixels right.
			if(i % 2 == 0)
			{
				textTheme.StringFormat.Alignment = StringAlignment.Far;
				xpos = r.Left - 5;
			}
			else
			{
				xpos = r.Right + 5;
				textTheme.StringFormat.Alignment = StringAlignment.Near;
			}
			labelstring.Append(string.Format(numericFormat, Convert.ToDouble(Fields.Items(i).FieldValue)).Trim());
			Theme dummytheme = new Theme();
			theGraphic.drawText(g, textTheme, dummytheme, xpos, ypos-10, labelstring.ToString(), 100, 0);
		}
		#endregion
	}
}
