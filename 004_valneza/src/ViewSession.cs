/*
 * Holds one web session's map view, pie chart, legend and scale bar, and renders them to image
 * files under GSConfig.mapOutputPath named by session ID and a counter. Each navigation method
 * saves the current view in prevRect before changing it, so ZoomPrevious can swap back. One
 * imageCounter is shared by map, legend and scale bar images, so every saved image takes the next
 * number.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace valneza
{
	/// <summary>
	/// Summary description for ViewSession.
	/// </summary>
	public class ViewSession
	{
		private MapView mapView;
		private AbstractChart theChart;
		
		private int sessionID;
		private int viewWidth = 800;
		private int viewHeight = 600;

		private int imageCounter;
		private string currentXML = "";
		private GSRectangle prevRect;
		private string lastImage = "";
		private string lastLegendImage = "";
		private string lastScalebarImage = "";
		private LegendImage legendImage;
		private ScaleBar scaleBar;
		private bool isPopulated;
		private string webURL;
		public ViewSession(string weburl)
		{
			webURL = weburl;
			prevRect = new GSRectangle();
			imageCounter = 1;
			isPopulated = false;
			// Set through the type, so it applies to every session in the process.
			GSConfig.showErrorDialogs = false;
			mapView = new MapView();
			theChart = new PieChart();
			scaleBar = new ScaleBar();
			scaleBar.setupDimensions(300, 40);
			legendImage = new LegendImage("", "");
			theChart.showLegend = true;
			sessionID = GSConfig.nextID();
		}
		public int SessionID
		{
			get
			{
				return sessionID;
			}
		}
		public bool IsPopulated
		{
			get
			{
				return isPopulated;
			}
			set
			{
				isPopulated = value;
			}
		}
		public int ViewWidth
		{
			get
			{
				return viewWidth;
			}
			set
			{
				viewWidth = value;
			}
		}
		public string CurrentXML
		{
			get
			{
				return currentXML;
			}
			set
			{
				currentXML = value;
			}
		}
		public int ViewHeight
		{
			get
			{
				return viewHeight;
			}
			set
			{
				viewHeight = value;
			}
		}
		/// <summary>
		/// Only records the name in CurrentXML; no file is read here.
		/// </summary>
		public bool openXML(string xmlfile)
		{
			try
			{
				CurrentXML = xmlfile;
				return true;
			}
			catch (Exception ex)
			{
				GarsaLix.GARLERALogger.LogError("ViewSession.openXML", ex, xmlfile);
				return false;
			}
		}
		public bool openIdea(int queryid, int region)
		{
			try
			{
				return true;
			}
			catch(Exception ex)
			{
				GarsaLix.GARLERALogger.LogError("ViewSession.openIdea", ex, "");
				return false;
			}
		}

		/// <summary>
		/// lastImage gets the web address and the method returns the disk path, both with the same
		/// counter value. With session 7 and counter 1, the map goes to webURL+"7_1.png" and file
		/// 7_1.png, and the legend to 7_legend_2.jpeg; the counter ends at 3. The scale bar gets
		/// this view only after saving.
		/// </summary>
		public string drawMap()
		{
			mapView.setupDeviceDims(viewWidth, viewHeight, 0, 0, 0);
			mapView.Redraw();
			// draw frames:
			mapView.Bitmaps.drawFrame(new Pen(Brushes.Black, 1));
			legendImage.setupSize(viewWidth/4, viewHeight, 0);
			legendImage.Populate(mapView);
			System.Text.StringBuilder sb = new System.Text.StringBuilder(webURL);
			sb.Append(sessionID);
			sb.Append("_");
			sb.Append(imageCounter);
			sb.Append(".png");
			lastImage = sb.ToString();
			sb = new System.Text.StringBuilder();
			sb.Append(GSConfig.mapOutputPath);
			sb.Append(sessionID);
			sb.Append("_");
			sb.Append(imageCounter++);
			sb.Append(".png");
			mapView.saveAsPNG(sb.ToString());
			saveLegendImage();
			scaleBar.View = mapView;
			return sb.ToString();
		}
		private void saveLegendImage()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GSConfig.mapOutputPath);
			sb.Append(sessionID);
			sb.Append("_legend");
			sb.Append("_");
			sb.Append(imageCounter++);
			sb.Append(".jpeg");
			lastLegendImage = sb.ToString();
			legendImage.Draw();
			legendImage.saveToFile(sb.ToString());
		}
		private void saveScaleBarImage()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GSConfig.mapOutputPath);
			sb.Append(sessionID);
			sb.Append("_sb");
			sb.Append("_");
			sb.Append(imageCounter++);
			sb.Append(".jpeg");
			lastScalebarImage = sb.ToString();
			scaleBar.saveToFile(sb.ToString());
		}
		public LegendImage Legend
		{
			get
			{
				return legendImage;
			}
		}
		public string LastImage
		{
			get
			{
				return lastImage;
			}
		}
		public ScaleBar Scalebar
		{
			get
			{
				return scaleBar;
			}
		}
		/// <summary>
		/// Each read draws and saves a new scale bar file and advances the shared counter, so two
		/// reads give two files.
		/// </summary>
		public string LastScalebarImage
		{
			get
			{
				scaleBar.Draw();
				saveScaleBarImage();
				return lastScalebarImage;
			}
		}
		public string LastLegendImage
		{
			get
			{
				return lastLegendImage;
			}
		}
		/// <summary>
		/// File.Delete does not fail on a missing file; other errors, such as a locked file, are
		/// logged and ignored.
		/// </summary>
		public void zapOldImage(string img)
		{
			try
			{
				System.IO.File.Delete(img);
			}
			catch(Exception ex)
			{
				GarsaLix.GARLERALogger.LogError("ViewSession.zapOldImage", ex, img);
			}
		}
		public void zoomAll() 
		{
			this.prevRect.Assign(mapView.Layout.Transformer.CurrentView);
			mapView.Layout.Transformer.ZoomAll();
		}
		/// <summary>
		/// The device point is converted to map coordinates and passed as both corners of the zoom.
		/// </summary>
		public void zoomIn(int x, int y)
		{
			this.prevRect.Assign(mapView.Layout.Transformer.CurrentView);
			GSPoint p = new GSPoint();
			p.iX = x;
			p.iY = y;
			mapView.Layout.Transformer.DeviceToCoordinate(ref p);
			mapView.Layout.Transformer.zoomIn(p, p);
		}
		public void zoomIn()
		{
			this.prevRect.Assign(mapView.Layout.Transformer.CurrentView);
			mapView.Layout.Transformer.zoomIn();
		}
		public void zoomOut()
		{
			this.prevRect.Assign(mapView.Layout.Transformer.CurrentView);
			mapView.Layout.Transformer.ZoomOut();
		}
		public void Pan(double dx, double dy)
		{
			this.prevRect.Assign(mapView.Layout.Transformer.CurrentView);
			mapView.Layout.Transformer.Pan(dx, dy);
		}
		public void ZoomBox(double x1, double y1, double x2, double y2)
		{
			this.prevRect.Assign(mapView.Layout.Transformer.CurrentView);
			mapView.Layout.Transformer.zoomBox(x1, y1, x2, y2, 1.0);
		}
		/// <summary>
		/// Swaps the current and previous views, so a second call returns to the view the first one
		/// left.
		/// </summary>
		public void ZoomPrevious()
		{
			GSRectangle r = new GSRectangle();
			r.Assign(mapView.Layout.Transformer.CurrentView);
			mapView.Layout.Transformer.zoomBox(prevRect.X1, prevRect.Y1, prevRect.X2, prevRect.Y2, 0.0);
			this.prevRect.Assign(r);
		}
		public MapView Map
		{
			get
			{
				return mapView;
			}
		}
		public AbstractChart Chart
		{
			get
			{
				return theChart;
			}
		}
		/// <summary>
		/// The file name has no counter, so each call replaces the last chart, and lastImage then
		/// holds a disk path rather than a web address. The bitmap is half again as wide as the
		/// chart, for example 1200 by 600 for an 800 by 600 view, with a black border and a white
		/// inside. Returns an empty string after logging a failure.
		/// </summary>
		public string drawChart()
		{
			try
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append(GSConfig.mapOutputPath);
				sb.Append(sessionID);
				sb.Append(".jpeg");
				lastImage = sb.ToString();
				theChart.ChartRectangle = new Rectangle(0,0,ViewWidth,ViewHeight);
				theChart.TextTheme.TextFont = new Font("Arial", 12);
				Bitmap bm = new Bitmap((int)(ViewWidth*1.5), ViewHeight);
				Graphics g = Graphics.FromImage(bm);
				g.DrawRectangle(Pens.Black, 0,0,(int)(ViewWidth*1.5), ViewHeight);
				g.FillRectangle(Brushes.White,1,1,(int)(ViewWidth*1.5)-2, ViewHeight-2);
				
				theChart.Draw(new Labels(), g, 100);
				bm.Save(sb.ToString(), ImageFormat.Jpeg);
				return sb.ToString();
			}
			catch (Exception ex)
			{
				GarsaLix.GARLERALogger.LogError("ViewSession.drawChart", ex, "");
				return "";
			}
		}
	}
}
