using System;

namespace valneza
{
	/// <summary>
	/// Converts between map coordinates and device pixels for one map. CurrentView is the extent
	/// asked for; RealView is that extent widened to the shape of the device area, so one map
	/// unit is the same number of pixels across and down. Map Y grows upward, device Y downward.
	/// The device area is x from LeftMargin to DeviceWidth and y from TopMargin to
	/// DeviceHeight - BottomMargin; there is no right margin. Everything derived is worked out
	/// from CurrentView when it is used, because callers change CurrentView in place.
	/// </summary>
	public class CoordinateTransformer
	{
		#region Fields
		private GSRectangle currentView = new GSRectangle(-180, -90, 180, 90);
		private GSRectangle globalRect = new GSRectangle(-180, -90, 180, 90);
		private GSRectangle boundingRect = new GSRectangle(-180, -90, 180, 90);
		private AbstractProjection projection = new PlateCarreeProjection();
		public int DeviceWidth = 800;
		public int DeviceHeight = 600;
		public int TopMargin = 0;
		public int BottomMargin = 0;
		public int LeftMargin = 0;
		/// <summary>
		/// Screen pixels in a millimetre (96 dots per inch).
		/// </summary>
		public double PixelsPerMM = 96.0 / 25.4;
		#endregion

		public CoordinateTransformer()
		{
		}

		#region Rectangles
		public GSRectangle CurrentView
		{
			get { return currentView; }
		}

		/// <summary>
		/// The full extent of the map's data: ZoomAll goes back to it.
		/// </summary>
		public GSRectangle GlobalRect
		{
			get { return globalRect; }
		}

		/// <summary>
		/// The outer limits of the map's world.
		/// </summary>
		public GSRectangle BoundingRect
		{
			get { return boundingRect; }
		}

		public AbstractProjection Projection
		{
			get { return projection; }
		}

		/// <summary>
		/// The extent actually on the device: CurrentView about its centre, widened in one
		/// direction to the device's shape.
		/// </summary>
		public GSRectangle RealView
		{
			get
			{
				double s = Scale;
				double cx = (currentView.X1 + currentView.X2) / 2;
				double cy = (currentView.Y1 + currentView.Y2) / 2;
				double hw = (DeviceWidth - LeftMargin) / s / 2;
				double hh = (DeviceHeight - TopMargin - BottomMargin) / s / 2;
				return new GSRectangle(cx - hw, cy - hh, cx + hw, cy + hh);
			}
		}

		/// <summary>
		/// Pixels per map unit: the smaller of the two directions, so all of CurrentView shows.
		/// </summary>
		private double Scale
		{
			get
			{
				double w = currentView.X2 - currentView.X1;
				double h = currentView.Y2 - currentView.Y1;
				double sx = w > 0 ? (DeviceWidth - LeftMargin) / w : double.MaxValue;
				double sy = h > 0 ? (DeviceHeight - TopMargin - BottomMargin) / h : double.MaxValue;
				double s = Math.Min(sx, sy);
				if (s <= 0 || s == double.MaxValue)
					return 1;
				return s;
			}
		}

		/// <summary>
		/// The share of the full extent on show, as a percentage: 100 at ZoomAll, smaller when
		/// zoomed in.
		/// </summary>
		public double CurrentViewPercentage
		{
			get
			{
				double gw = globalRect.X2 - globalRect.X1;
				if (gw <= 0 || currentView.X2 <= currentView.X1)
					return 100;
				return 100 * (currentView.X2 - currentView.X1) / gw;
			}
		}
		#endregion

		#region Conversions
		public int CoordinateToDevX(double x)
		{
			return toPixel(LeftMargin + (DeviceWidth - LeftMargin) / 2.0 + (x - (currentView.X1 + currentView.X2) / 2) * Scale);
		}

		public int CoordinateToDevY(double y)
		{
			return toPixel(TopMargin + (DeviceHeight - TopMargin - BottomMargin) / 2.0 - (y - (currentView.Y1 + currentView.Y2) / 2) * Scale);
		}

		/// <summary>
		/// Far-off points are held to a range that drawing can take.
		/// </summary>
		private int toPixel(double v)
		{
			return (int)Math.Round(Math.Max(-1e7, Math.Min(1e7, v)));
		}

		/// <summary>
		/// Fills p.iX and p.iY from p.X and p.Y.
		/// </summary>
		public void CoordinateToDevice(ref GSPoint p)
		{
			p.iX = CoordinateToDevX(p.X);
			p.iY = CoordinateToDevY(p.Y);
		}

		/// <summary>
		/// Fills p.X and p.Y from p.iX and p.iY.
		/// </summary>
		public void DeviceToCoordinate(ref GSPoint p)
		{
			p.X = (currentView.X1 + currentView.X2) / 2 + (p.iX - LeftMargin - (DeviceWidth - LeftMargin) / 2.0) / Scale;
			p.Y = (currentView.Y1 + currentView.Y2) / 2 - (p.iY - TopMargin - (DeviceHeight - TopMargin - BottomMargin) / 2.0) / Scale;
		}

		public bool isPointWithin(int x, int y)
		{
			return x >= 0 && y >= 0 && x <= DeviceWidth && y <= DeviceHeight;
		}
		#endregion

		#region Zoom and pan
		/// <summary>
		/// Zooms to the box between two map points; the same point twice (a click) zooms in by two
		/// about it.
		/// </summary>
		public void zoomIn(GSPoint p1, GSPoint p2)
		{
			if (p1.X == p2.X || p1.Y == p2.Y)
			{
				double hw = (currentView.X2 - currentView.X1) / 4;
				double hh = (currentView.Y2 - currentView.Y1) / 4;
				currentView.Assign(new GSRectangle(p1.X - hw, p1.Y - hh, p1.X + hw, p1.Y + hh));
			}
			else
				currentView.Assign(new GSRectangle(p1.X, p1.Y, p2.X, p2.Y));
		}

		public void zoomIn()
		{
			resize(0.5);
		}

		public void ZoomOut()
		{
			resize(2);
		}

		public void ZoomAll()
		{
			currentView.Assign(globalRect);
		}

		/// <summary>
		/// Moves the view by dx, dy map units.
		/// </summary>
		public void Pan(double dx, double dy)
		{
			currentView.Assign(new GSRectangle(currentView.X1 + dx, currentView.Y1 + dy, currentView.X2 + dx, currentView.Y2 + dy));
		}

		/// <summary>
		/// Zooms to the box with a margin of buffer map units on every side.
		/// </summary>
		public void zoomBox(double x1, double y1, double x2, double y2, double buffer)
		{
			GSRectangle r = new GSRectangle(x1, y1, x2, y2);
			currentView.Assign(new GSRectangle(r.X1 - buffer, r.Y1 - buffer, r.X2 + buffer, r.Y2 + buffer));
		}

		private void resize(double factor)
		{
			double cx = (currentView.X1 + currentView.X2) / 2;
			double cy = (currentView.Y1 + currentView.Y2) / 2;
			double hw = (currentView.X2 - currentView.X1) * factor / 2;
			double hh = (currentView.Y2 - currentView.Y1) * factor / 2;
			currentView.Assign(new GSRectangle(cx - hw, cy - hh, cx + hw, cy + hh));
		}
		#endregion

		#region Scale
		/// <summary>
		/// The width of RealView in metres. XY maps are taken to be in metres; on latitude and
		/// longitude a degree of longitude is measured at the view's middle latitude.
		/// </summary>
		public double getViewWidth()
		{
			GSRectangle rv = RealView;
			double w = rv.X2 - rv.X1;
			if (projection.CoordinateType == AbstractGSBase.GSCoordinateTypes.ctXY)
				return w;
			double lat = Math.Max(-89.0, Math.Min(89.0, (rv.Y1 + rv.Y2) / 2));
			return projection.Ellipsoid.longitudeToCartesianX(w, lat) * Math.Cos(lat * Math.PI / 180);
		}

		/// <summary>
		/// The map scale (1 : n) at the given screen resolution.
		/// </summary>
		public double getCurrentScale(double pixelspermm)
		{
			return getViewWidth() * 1000.0 * pixelspermm / (DeviceWidth - LeftMargin);
		}
		#endregion
	}
}
