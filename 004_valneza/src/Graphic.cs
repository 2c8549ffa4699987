/*
 * Draws map geometry, symbols and labels with GDI+, taking pens, brushes, fonts and symbol
 * settings from a Theme. Lines and polygons are built by calling addPoint into a fixed-size
 * buffer; drawLine or drawPolygon then copies the current points into a work array of exact length
 * and draws it, and clearPoints resets the count for the next shape. Text width is measured by
 * drawing onto a private 500 by 30 bitmap and scanning for the rightmost pixel that differs from
 * the background. drawSymbol works out a symbol half-size in a field, and the private symbol
 * painters read that field.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using GarsaLix;

namespace valneza
{
	public class Graphic
	{
		/// <summary>
		/// pointcount fixes both the buffer length and the limit that addPoint checks; the
		/// measuring bitmap and its Graphics are created once and kept for the object's lifetime.
		/// </summary>
		public Graphic(int pointcount)
		{
			pointArray = new Point[pointcount];
			originalMax = maxPoints = pointcount;
			pointLimit = pointcount;
			rectBMP = new Bitmap(500, 30);
			rectGraphics = Graphics.FromImage(rectBMP);
		}
		public void clearPoints()
		{
			pointCount = 0;
		}
		public int PointCount
		{
			get
			{
				return pointCount;
			}
		}
		/// <summary>
		/// Only maxPoints and originalMax change here; the buffer and pointLimit that addPoint
		/// checks keep their constructor values.
		/// </summary>
		public void freePoints(int maxpts)
		{
			maxPoints = maxpts;
			originalMax = maxpts;
		}
		/// <summary>
		/// Returns true when the point is stored or skipped as a repeat of the last one, and false
		/// when the buffer is full; force is not read. Repeats are checked only once two points
		/// exist, so adding (5,5) three times stores two points: the first two are stored and the
		/// third is skipped.
		/// </summary>
		public bool addPoint(int x, int y, bool force)
		{
			try
			{
				if (pointCount > 1)
				{
					if ((pointArray[pointCount - 1].X == x && pointArray[pointCount - 1].Y == y))
					{
						return true;
                    }
				}
				if (pointCount < pointLimit)
				{
					pointArray[pointCount] = new Point(x,y);
					pointCount++;
					return true;
				}
				else
				{
					return false;
                }
			}
			catch (Exception)
			{
				return false;
			}
		}
        /// <summary>
        /// The index is checked only against the array length, so an index at or past PointCount
        /// returns a point left from an earlier shape or a default point.
        /// </summary>
        public Point Points(int index)
        {
            return pointArray[index];
        }
        /// <summary>
        /// DrawLines and FillPolygon take whole arrays, so only the first pointCount points are
        /// copied into a new array of exactly that length, which keeps points left from earlier
        /// shapes out of the drawing.
        /// </summary>
        private void populateWorkArray()
        {
            workArray = new Point[pointCount];
            Array.Copy(pointArray, 0, workArray, 0, pointCount);
        }
        public void drawLine(Graphics g, Theme theme)
		{
			try
			{
                populateWorkArray();
                // DrawLines needs at least two points, so one or zero points draws nothing.
                if (pointCount > 1)
				{
					// A filled line is drawn twice, first in the pen colour at LineWidth and then
					// with the fill brush at LineFillWidth on top, so the outer colour shows only
					// at the edges when the fill is narrower.
					if (theme.IsFilledLine == false)
					{
						g.DrawLines(theme.ThemePen, workArray);
					}
					else
					{
						Pen pLine = new Pen(theme.ThemePen.Color, theme.LineWidth);
						g.DrawLines(pLine, workArray);
						Pen pFill = new Pen(theme.LineFillBrush, theme.LineFillWidth);
						g.DrawLines(pFill, workArray);
					}
				}
			}
			catch (Exception e)
			{
				GARLERALogger.LogError("Graphic.drawLine", e, "");
			}
		}
		/// <summary>
		/// This overload has no exception handler, so drawing errors reach the caller; the fill pen
		/// is drawn over the theme pen only for filled lines.
		/// </summary>
		public void drawLine(Graphics g, Theme theme, int x1, int y1, int x2, int y2)
		{
				g.DrawLine(theme.ThemePen, x1, y1, x2, y2);
				if (theme.IsFilledLine == true)
				{
					Pen pFill = new Pen(theme.LineFillBrush, theme.LineFillWidth);
					g.DrawLine(pFill, x1, y1, x2, y2);
				}
		}
		public void drawEllipse(Graphics g, Theme theme, int x1, int y1, int x2, int y2)
		{
			// The ellipse is a circle centred on (x1, y1) whose radius is the distance to (x2,
			// y2). For (0,0) to (3,4) the radius is 5 and the bounding box is (-5,-5,10,10).
			int radius = (int)CoGo.calcJoin(x1, y1, x2, y2);
			Rectangle r = new Rectangle(x1 - radius, y1 - radius, radius * 2, radius * 2);
			g.DrawEllipse(theme.ThemePen, r);
			g.FillEllipse(theme.ThemeBrush, r);
        }
		private void drawSegment(Graphics g, Theme theme, int ix, int iy)
		{
		}
		public void drawPolygon(Graphics g, Theme theme)
		{
			try
			{
				populateWorkArray();
				// At least four stored points are needed; three or fewer draw nothing.
				if (pointCount > 3)
				{
					g.FillPolygon(theme.ThemeBrush, workArray);
					g.DrawPolygon(theme.ThemePen, workArray);
				}
			}
			catch (Exception e)
			{
				GARLERALogger.LogError("Graphic.drawPolygon", e, "");
			}
		}
		/// <summary>
		/// The corners may come in any order and are sorted so width and height are never negative:
		/// (10,40) and (2,5) give a rectangle at (2,5) of size 8 by 35.
		/// </summary>
		public void drawRectangle(Graphics g, Theme theme, int x1, int y1, int x2, int y2)
		{
			int lx=x1;
			int rx=x2;
			int ly=y1;
			int ry=y2;
			if (x1 > x2)
			{
				lx = x2;
				rx = x1;
			}
			if (y1 > y2)
			{
				ly = y2;
				ry = y1;
			}
				g.FillRectangle(theme.ThemeBrush, lx, ly, rx - lx, ry - ly);
				g.DrawRectangle(theme.ThemePen, lx, ly, rx-lx, ry - ly);
		}
		
		/// <summary>
		/// The background box is placed from the measured width and the alignment, with its bottom
		/// at y and a height equal to the font size; for Center alignment, x=100 and a measured
		/// width of 60, the box runs from 70 to 130.
		/// </summary>
		public void drawText(Graphics g, Theme ttext, Theme tback, int x, int y, string text, double scale, double angle)
		{
			Rectangle r = getTextRect(ttext, text, scale, angle);
			Rectangle r2 = new Rectangle(0,0,1,1);
			switch (ttext.StringFormat.Alignment)
			{
				case StringAlignment.Near:
					r2 = new Rectangle(x, y - (int)ttext.TextFont.Size, r.Width, (int)ttext.TextFont.Size);
					break;
				case StringAlignment.Center:
					r2 = new Rectangle(x - r.Width / 2, y - (int)ttext.TextFont.Size, r.Width, (int)ttext.TextFont.Size);
					break;
				case StringAlignment.Far:
					r2 = new Rectangle(x - r.Width, y - (int)ttext.TextFont.Size, r.Width, (int)ttext.TextFont.Size);
					break;
			}
			// The box is widened by 2 pixels on each side and raised by 2, and its bottom ends 8
			// pixels below y.
			g.FillRectangle(tback.TextBoxBrush, r2.Left - 2, r2.Top - 2, r2.Width + 4, r2.Height+10);
			g.DrawRectangle(tback.TextBoxPen, r2.Left - 2, r2.Top - 2, r2.Width + 4, r2.Height+10);
			// Any transform already set on g is discarded. The new one moves (x,y) to the origin,
			// rotates by the negated angle and moves back, so the text turns about its anchor
			// while the box drawn above stays unrotated.
			if (angle != 0)
			{
				g.ResetTransform();
				g.TranslateTransform(-x, -y, System.Drawing.Drawing2D.MatrixOrder.Append);
				g.RotateTransform((float)(-angle), System.Drawing.Drawing2D.MatrixOrder.Append);
				g.TranslateTransform(x, y, System.Drawing.Drawing2D.MatrixOrder.Append);
			}
			g.DrawString(text.Trim(), ttext.TextFont, ttext.ThemeBrush, x + 1, y - (int)ttext.TextFont.Size, ttext.StringFormat);
			if (angle != 0)
			{
				g.ResetTransform();
			}
		}
		/// <summary>
		/// Gives the average character width in pixels by measuring ten zeros, so a measured width
		/// of 82 gives 8.2; g and scale are not read.
		/// </summary>
		public double getTextWidthFactor(Graphics g, Theme theme, double scale)
		{
			Rectangle r = getTextRect(theme, "0000000000", scale, 0);
			return r.Width / 10.0;
		}

		public void drawText(Graphics g, Theme ttext, int x, int y, string text, double scale)
		{
			g.DrawString(text, ttext.TextFont, ttext.TextBrush, x, y, ttext.StringFormat);
		}
		public void drawText(Graphics g, Theme ttext, int x, int y, string text, double scale, RectangleF r)
		{
			g.DrawString(text, ttext.TextFont, ttext.ThemeBrush, r, ttext.StringFormat);
		}

		/// <summary>
		/// Measures by drawing rather than with MeasureString: the bitmap is filled yellow, the
		/// text is drawn near-aligned one font height down, and the scan looks for a pixel whose
		/// red or green is below 255. Yellow has both at 255, so text drawn in yellow or white is
		/// never found; the alignment and brush are restored before returning, and angle is not
		/// read.
		/// </summary>
		public Rectangle getTextRect(Theme ttext, string text, double scale, double angle)
		{
			int guess = text.Length;
			StringAlignment save = ttext.StringFormat.Alignment;
			rectGraphics.FillRectangle(Brushes.Yellow, 0, 0, 500, 30);
			ttext.StringFormat.Alignment = StringAlignment.Near;
			Brush b = ttext.ThemeBrush;
			rectGraphics.DrawString(text, ttext.TextFont, ttext.ThemeBrush, 0, ttext.TextFont.Height, ttext.StringFormat);
			int maxx = 0;
			// Columns run from 498 leftward over rows 0 to 28 and stop at the first hit; with no
			// hit maxx stays 0 and the width comes out as 2. The height is always 1.5 font
			// heights.
			for (int j = 498; j >= 0 && maxx == 0; j--)
			{
				for (int k = 0; k < 29 && maxx == 0; k++)
				{
					if (rectBMP.GetPixel(j, k).R != 255 || rectBMP.GetPixel(j, k).G != 255)
					{
						maxx = j;
					}
				}
			}
			Rectangle r = new Rectangle(0, 0, maxx + 2, (int)(ttext.TextFont.Height * 1.5));
			ttext.StringFormat.Alignment = save;
			ttext.ThemeBrush = b;
			return r;
		}
		/// <summary>
		/// The half-size is a quarter of SymbolSize, then divided by scale/100 when the symbol is
		/// scalable: SymbolSize 40 at scale 200 gives 10, then 5. A symbol bitmap takes precedence
		/// over the symbol type and is drawn centred at its own size.
		/// </summary>
		public void drawSymbol(Graphics g, Theme theme, int x, int y, double scale)
		{
			scaleSymbolSize = theme.SymbolSize / 4;
			if (theme.SymbolScalable)
			{
				scaleSymbolSize = (int)((scaleSymbolSize * 100) / scale);
			}
            if (theme.SymbolBitmap != null)
            {
                int tsx = x - theme.SymbolBitmap.Width / 2;
                int tsy = y - theme.SymbolBitmap.Height / 2;
                g.DrawImage(theme.SymbolBitmap, tsx, tsy);
            }
            else
            {
                switch (theme.SymbolType)
                {
                    case AbstractGSBase.GSSymbolTypes.stTrueType:
                        if (theme.SymbolFont == null)
                        {
                            theme.SymbolFont = new Font(theme.SymbolFont.FontFamily, scaleSymbolSize * 4);
                            theme.ThemeBrush = new SolidBrush(theme.ThemePen.Color);
                        }
                        drawTrueTypeSymbol(g, theme, x, y, scale);
                        break;
                    case AbstractGSBase.GSSymbolTypes.stCircle:
                        drawCircleSymbol(g, theme, x, y, scale);
                        break;
                    case AbstractGSBase.GSSymbolTypes.stCross:
                        drawCrossSymbol(g, theme, x, y, scale);
                        break;
                    case AbstractGSBase.GSSymbolTypes.stDiagCross:
                        drawDiagCrossSymbol(g, theme, x, y, scale);
                        break;
                    case AbstractGSBase.GSSymbolTypes.stSquare:
                        drawSquareSymbol(g, theme, x, y, scale);
                        break;
                    case AbstractGSBase.GSSymbolTypes.stTriangle1:
                        drawTriangle1Symbol(g, theme, x, y, scale);
                        break;
                    case AbstractGSBase.GSSymbolTypes.stTriangle2:
                        drawTriangle2Symbol(g, theme, x, y, scale);
                        break;
                    default:
                        break;
                }
            }
		}
		private void drawCircleSymbol(Graphics g, Theme theme, int x, int y, double scale)
		{
			g.FillEllipse(theme.ThemeBrush, x - scaleSymbolSize, y - scaleSymbolSize, scaleSymbolSize * 2, scaleSymbolSize * 2);
		}
		/// <summary>
		/// SymbolCharacter becomes a one-character string drawn centred horizontally above y by
		/// SymbolSize; the theme's alignment and brush stay set to centre and black for later
		/// drawing with that theme.
		/// </summary>
		private void drawTrueTypeSymbol(Graphics g, Theme theme, int x, int y, double scale)
		{
			char s = Convert.ToChar(theme.SymbolCharacter);
			string s2 = "";
			s2 = s2 + s;
			theme.StringFormat.Alignment = System.Drawing.StringAlignment.Center;
			theme.ThemeBrush = new SolidBrush(Color.Black);
			g.DrawString(s2, theme.SymbolFont, theme.ThemeBrush, x, y - theme.SymbolSize, theme.StringFormat);
		}
		/// <summary>
		/// The outline is drawn before the fill, so the fill covers the inner half of the pen.
		/// </summary>
		private void drawSquareSymbol(Graphics g, Theme theme, int x, int y, double scale)
		{
			g.DrawRectangle(theme.ThemePen, x - scaleSymbolSize, y - scaleSymbolSize, scaleSymbolSize * 2, scaleSymbolSize * 2);
			g.FillRectangle(theme.ThemeBrush, x - scaleSymbolSize, y - scaleSymbolSize, scaleSymbolSize * 2, scaleSymbolSize * 2);
		}
		/// <summary>
		/// Screen y grows downward, so this triangle has its base at the bottom and its apex up;
		/// drawTriangle2Symbol draws it upside down.
		/// </summary>
		private void drawTriangle1Symbol(Graphics g, Theme theme, int x, int y, double scale)
		{
			Point[] p = new Point[3];
			p[0].X = x + scaleSymbolSize;
			p[0].Y = y + scaleSymbolSize;
			p[1].X = x - scaleSymbolSize;
			p[1].Y = y + scaleSymbolSize;
			p[2].X = x;
			p[2].Y = y - scaleSymbolSize;
			g.DrawPolygon(theme.ThemePen, p);
			g.FillPolygon(theme.ThemeBrush, p);
		}
		private void drawTriangle2Symbol(Graphics g, Theme theme, int x, int y, double scale)
		{
			Point[] p = new Point[3];
			p[0].X = x - scaleSymbolSize;
			p[0].Y = y - scaleSymbolSize;
			p[1].X = x + scaleSymbolSize;
			p[1].Y = y - scaleSymbolSize;
			p[2].X = x;
			p[2].Y = y + scaleSymbolSize;
			g.DrawPolygon(theme.ThemePen, p);
			g.FillPolygon(theme.ThemeBrush, p);
		}
		private void drawCrossSymbol(Graphics g, Theme theme, int x, int y, double scale)
		{
			g.DrawLine(theme.ThemePen, x - scaleSymbolSize, y, x + scaleSymbolSize, y);
			g.DrawLine(theme.ThemePen, x, y - scaleSymbolSize, x, y + scaleSymbolSize);
		}
		private void drawDiagCrossSymbol(Graphics g, Theme theme, int x, int y, double scale)
		{
			g.DrawLine(theme.ThemePen, x - scaleSymbolSize, y - scaleSymbolSize, x + scaleSymbolSize, y + scaleSymbolSize);
			g.DrawLine(theme.ThemePen, x - scaleSymbolSize, y + scaleSymbolSize, x + scaleSymbolSize, y - scaleSymbolSize);
		}
		/// <summary>
		/// a1 is the start angle and a2 the sweep, in degrees clockwise from the x-axis, as DrawPie
		/// and FillPie take them.
		/// </summary>
		public void drawPie(Graphics g, Theme theme, int x, int y, int w, int h, float a1, float a2)
		{
            g.DrawPie(theme.ThemePen, x, y, w,  h, a1, a2);
            g.FillPie(theme.ThemeBrush, x, y, w, h, a1, a2);
		}
		#region private variables
		private Point[] pointArray;
		/// <summary>
		/// Rebuilt on every drawLine and drawPolygon call from the first pointCount entries of
		/// pointArray.
		/// </summary>
		private Point[] workArray;
		private int pointCount;
		private int maxPoints;
		private int originalMax;
		/// <summary>
		/// Written by drawSymbol and read by the private symbol painters, so those painters rely on
		/// drawSymbol having run first.
		/// </summary>
		private int scaleSymbolSize;
		private Bitmap rectBMP;
		/// <summary>
		/// The capacity addPoint checks, set from the constructor's pointcount.
		/// </summary>
		private int pointLimit = 0;
		private Graphics rectGraphics;
		#endregion
	}
}
