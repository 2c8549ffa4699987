/*
 * Places a frame on a drawing device: setupFrame stores its edges as percentages, setupDevice
 * turns them into a pixel rectangle within the margins, and isWithin and Draw then use that
 * rectangle. Until setupDevice runs, the device rectangle is empty at the origin, so setupDevice
 * must follow any change made by setupFrame. The frame is drawn white by default.
 */
using System;
using System.Drawing;
using System.IO;

namespace valneza
{
	public class ViewFrame : AbstractGSBase
	{
		public ViewFrame()
		{
			deviceRect = new Rectangle(0, 0, 0, 0);
			frameRect = new GSRectangle();
			frameTheme = new Theme();
			frameTheme.ThemePen = new Pen(Color.White, 0);
			frameTheme.ThemeBrush = Brushes.White;
		}
		/// <summary>
		/// Both stream methods return false without touching the stream.
		/// </summary>
		public override bool loadFromStream(FileStream fs)
		{
			return false;
		}
		public override bool saveToStream(FileStream fs)
		{
			return false;
		}
		public void setupDevice(int w, int h, int topmargin, int leftmargin, int bottommargin)
		{
			// The frame rectangle is held as percentages of the drawable area. Left and top are
			// offset by the margins, but no right margin is subtracted. For w=1000, leftmargin=100
			// and X1=10, the left edge is 100 + 900*10/100 = 190; X2=90 makes it 900*80/100 wide.
			deviceRect = new Rectangle((int)(leftmargin + (w-leftmargin)*frameRect.X1/100), (int)(topmargin + (h-topmargin-bottommargin)*frameRect.Y1/100), (int)((w-leftmargin)*(frameRect.X2-frameRect.X1)/100), (int)((h-topmargin-bottommargin)*(frameRect.Y2-frameRect.Y1)/100));
		}
		public Rectangle DeviceRectangle
		{
			get
			{
				return deviceRect;
			}
		}
		public Theme FrameTheme
		{
			get
			{
				return frameTheme;
			}
		}
		/// <summary>
		/// Arguments come as left, top, right, bottom, but are stored as X1, X2, Y1, Y2.
		/// </summary>
		public void setupFrame(double l, double t, double r, double b)
		{
			frameRect.X1 = l;
			frameRect.X2 = r;
			frameRect.Y1 = t;
			frameRect.Y2 = b;
		}
		/// <summary>
		/// All edges count as inside, including Right and Bottom, which Rectangle places one past
		/// the last column and row.
		/// </summary>
		public bool isWithin(int x, int y)
		{
			if (x < deviceRect.Left || x > deviceRect.Right || y < deviceRect.Top || y > deviceRect.Bottom)
			{
				return false;
			}
			return true;
		}
		public bool Draw(Graphics g)
		{
			try
			{
				// The fill is inset by one pixel on each side so it does not cover the outline.
				g.DrawRectangle(frameTheme.ThemePen, deviceRect.Left, deviceRect.Top, deviceRect.Width, deviceRect.Height);
				g.FillRectangle(frameTheme.ThemeBrush, deviceRect.Left + 1, deviceRect.Top + 1, deviceRect.Width - 2, deviceRect.Height - 2);
				return true;
			}
			catch (Exception e)
			{
				GarsaLix.GARLERALogger.LogError("ViewFrame.Draw", e, "");
				return false;
			}
		}
		protected Rectangle deviceRect;
		protected GSRectangle frameRect;
		protected Theme frameTheme;
	}
}
