/*
 * Owns the map, title and legend frames and the coordinate transformer, and passes the device size
 * and margins to all of them through setupDevice. Draw paints the frames in turn, logging and
 * returning false if any throws.
 */
using System;
using System.Drawing;

namespace valneza
{
	public class Layout
	{
		#region Fields
		private ViewFrame mapFrame;
		private ViewFrame titleFrame;
		private ViewFrame legendFrame;
		private CoordinateTransformer coordTransformer;
		private Rectangle deviceRect;
		#endregion

		#region Constructors
		public Layout()
		{
			// Until setupDevice is called the device area is 800 by 600 and only the map frame
			// gets non-zero setupFrame values.
			deviceRect = new Rectangle(0, 0, 800, 600);
			coordTransformer = new CoordinateTransformer();
			mapFrame  = new ViewFrame();
			mapFrame.setupFrame(0, 0, 100, 100);
			titleFrame = new ViewFrame();
			titleFrame.setupFrame(0, 0, 0, 0);
			legendFrame = new ViewFrame();
			legendFrame.setupFrame(0, 0, 0, 0);
		}
		#endregion

		#region Methods
		public void setupDevice(int w, int h, int topmargin, int leftmargin, int bottommargin)
		{
			// Width subtracts only the left margin: w=800, h=600, top 20, left 10, bottom 30 give
			// a rectangle at (10,20) sized 790 by 550.
			deviceRect = new Rectangle(leftmargin, topmargin, w-leftmargin, h-bottommargin-topmargin);
			mapFrame.setupDevice(w, h, topmargin, leftmargin, bottommargin);
			titleFrame.setupDevice(w, h, topmargin, leftmargin, bottommargin);
			legendFrame.setupDevice(w, h, topmargin, leftmargin, bottommargin);
			Transformer.DeviceHeight = h;
			Transformer.DeviceWidth  = w;
			Transformer.TopMargin    = topmargin;
			Transformer.BottomMargin = bottommargin;
			Transformer.LeftMargin   = leftmargin;
		}

		public ViewFrame MapFrame
		{
			get
			{
				return mapFrame;
			}
		}

		public ViewFrame TitleFrame
		{
			get
			{
				return titleFrame;
			}
		}

		public ViewFrame LegendFrame
		{
			get
			{
				return legendFrame;
			}
		}

		public CoordinateTransformer Transformer
		{
			get
			{
				return coordTransformer;
			}
		}

		public bool Draw(Graphics g)
		{
			try
			{
				// Legend and title are drawn after the map, so they paint over it.
				mapFrame.Draw(g);
				legendFrame.Draw(g);
				titleFrame.Draw(g);
				return true;
			}
			catch(System.Exception ex)
			{
				GarsaLix.GARLERALogger.LogError("ViewFrame.Draw", ex, "");
				return false;
			}
		}
	    #endregion
	}
}
