/*
 * MapView holds a map's layers, its layout and transformer, an off-screen bitmap set, the
 * selection and a label collection. loadFromDB reads the view row, which sets the coordinate type
 * and the background theme. It then loads the layer rows in display order and restores or creates
 * the user's saved view extent. Drawing goes into viewBitmaps: StartRedraw draws the layout, then
 * layers, charts and labels are drawn, and EndRedraw copies the bitmap to a device Graphics. The
 * extent helpers take the union of layer bounding boxes, starting from inverted sentinel
 * rectangles.
 */
using System;
using System.Windows.Forms; 
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Data; 


namespace valneza
{
	public class MapView : AbstractGSBase 
	{
		/// <summary>
		/// Handed to each visible layer just before it draws its features, charts or labels.
		/// </summary>
		private Application theApplication = null; 

		/// <summary>
		/// Not range-checked against the layer count. ActiveLayer indexes Layers with it directly.
		/// </summary>
		private int activeLayerIndex; 
		private Layers theLayers;
		private ViewBitmaps viewBitmaps;
		private Layout viewLayout;
		private bool isMapOpen; 
		private SelectedFeatures selectedFeatures; 
		private Labels labelColl; 
		public string ViewName = ""; 
		public string Version = ""; 
		public string ViewDescription = ""; 
		private DataTable mapViewTable = null;
		/// <summary>
		/// Must be filled by the query in loadFromDB before loadLayersFromDB runs, because that
		/// method iterates its rows.
		/// </summary>
		private DataTable layerTable = null;
		/// <summary>
		/// The same Theme object becomes the bitmaps' background theme. Its values are also copied
		/// into the map frame's theme.
		/// </summary>
		private Theme backTheme = new Theme(); 
		/// <summary>
		/// Set by loadFromDB and used by updateCurrentView, which takes no user argument.
		/// </summary>
		private int userID = 0; 

		public MapView()
		{
			theLayers = new Layers();
			gsGlobals.populateSVGColours();
			isMapOpen = false;
			viewBitmaps = new ViewBitmaps();
			viewLayout = new Layout(); 
			selectedFeatures = new SelectedFeatures(); 
			labelColl = new Labels(); 
			activeLayerIndex = 0; 
		}

		/// <summary>
		/// Steps run in order: view row, coordinate type, background theme, layers, then the saved
		/// view. Any exception is passed to handleError and returns false, leaving whatever was
		/// loaded before the failure in place.
		/// </summary>
		public bool loadFromDB(QuasaVia.DBConnection conn, int user, int id, bool isgoogle)
		{
			try 
			{
				DatabaseID = id; 
				userID = user; 
				System.Text.StringBuilder mysql = new System.Text.StringBuilder("select * from map_view where map_view_id="); 
				mysql.Append(id); 
				mapViewTable = conn.openQuery(mysql); 

				// If no map_view row matches, Rows[0] throws and the catch returns false.
				ViewDescription = Convert.ToString(mapViewTable.Rows[0]["map_view_name"]); 
				// view_type_id 1001 takes precedence. Otherwise coord_type_id 8001 selects
				// lat-long, and any other combination selects XY. For example, view type 1002 with
				// coord type 8001 gives lat-long, and with coord type 8002 gives XY.
				if (Convert.ToInt32(mapViewTable.Rows[0]["view_type_id"]) == 1001)
				{
					// fixed lat long 
					this.Layout.Transformer.Projection.CoordinateType = GSCoordinateTypes.ctLatLong; 
				}
				else if (Convert.ToInt32(mapViewTable.Rows[0]["coord_type_id"]) == 8001)
				{
					// lat long coords 
					this.Layout.Transformer.Projection.CoordinateType = GSCoordinateTypes.ctLatLong; 
				}
				else
				{
					this.Layout.Transformer.Projection.CoordinateType = GSCoordinateTypes.ctXY; 
				}
				backTheme.loadFromDB(conn, Convert.ToInt32(mapViewTable.Rows[0]["back_theme_id"])); 
				viewBitmaps.BackgroundTheme = backTheme;
				// Assign copies the values, so later changes to backTheme do not reach the frame
				// theme through this line.
				this.Layout.MapFrame.FrameTheme.Assign(backTheme); 

				// select the individual layers 
				mysql = new System.Text.StringBuilder("select * from layer where map_view_id="); 
				mysql.Append(id); 
				// Only layer types 2001 and 2002 are loaded. Sorting by layer_dispord makes the
				// index order in Layers the drawing order.
				mysql.Append(" and (layer_type_id=2001 or layer_type_id=2002) "); 
				mysql.Append(" order by layer_dispord "); 
				layerTable = conn.openQuery(mysql); 
                    
				loadLayersFromDB(conn, isgoogle); 
				layerTable.Dispose(); 

				// Runs after the layers load because its fallback extent is built from the layers'
				// bounding boxes.
				loadCurrentView(conn, user);
				return true; 
			}
			catch (Exception Ex)
			{
				handleError("MapView.loadFromDB", Ex, "");  
				return false; 
			}

		}

		/// <summary>
		/// checkHasCurrentView guarantees a user_view row exists, so this UPDATE has a row to
		/// change. Invariant culture keeps '.' as the decimal separator in the SQL text whatever
		/// the machine locale.
		/// </summary>
		public void updateCurrentView(QuasaVia.DBConnection conn)
		{
			checkHasCurrentView(conn, userID); 
			System.Text.StringBuilder mysql = new System.Text.StringBuilder("update user_view set "); 
			mysql.Append("user_view_x1="); 
			mysql.Append(this.Layout.Transformer.CurrentView.X1.ToString(System.Globalization.CultureInfo.InvariantCulture)); 
			mysql.Append(", user_view_y1="); 
			mysql.Append(this.Layout.Transformer.CurrentView.Y1.ToString(System.Globalization.CultureInfo.InvariantCulture)); 
			mysql.Append(", user_view_x2="); 
			mysql.Append(this.Layout.Transformer.CurrentView.X2.ToString(System.Globalization.CultureInfo.InvariantCulture)); 
			mysql.Append(", user_view_y2="); 
			mysql.Append(this.Layout.Transformer.CurrentView.Y2.ToString(System.Globalization.CultureInfo.InvariantCulture)); 
			mysql.Append(" where sys_user_id="); 
			mysql.Append(userID); 
			mysql.Append(" and map_view_id="); 
			mysql.Append(DatabaseID); 
			conn.execSQL(mysql); 
		}

		// does the database have a saved current view for this user and map view?

		private void checkHasCurrentView(QuasaVia.DBConnection conn, int user)
		{
			// Inserts a placeholder row when none exists. Both loadCurrentView and
			// updateCurrentView call this first.
			System.Text.StringBuilder mysql = new System.Text.StringBuilder("select * from user_view where "); 
			mysql.Append("map_view_id="); 
			mysql.Append(DatabaseID); 
			System.Data.DataTable tbl; 
			mysql.Append(" and sys_user_id="); 
			mysql.Append(user); 
			tbl = conn.openQuery(mysql); 
			// if the table is empty, insert a row to hold the current view for this map view 
			if (tbl.Rows.Count == 0)
			{
				mysql = new System.Text.StringBuilder("insert into user_view(user_view_id, sys_user_id, map_view_id,"); 
				mysql.Append("user_view_x1, user_view_y1, user_view_x2, user_view_y2) values(");
				// The new row's key comes from the connection's NextID.
				mysql.Append(conn.NextID()); 
				mysql.Append(","); 
				mysql.Append(user); 
				mysql.Append(","); 
				mysql.Append(DatabaseID); 
				// All-zero extents are the placeholder that loadCurrentView recognises as no saved
				// view.
				mysql.Append(",0,0,0,0)"); 
				conn.execSQL(mysql); 
			}
			tbl.Dispose(); 
		}

		/// <summary>
		/// Reads the user's saved extent into the transformer's CurrentView. When the row still
		/// holds the placeholder, it computes an extent from the layers and saves it.
		/// </summary>
		public void loadCurrentView(QuasaVia.DBConnection conn, int user)
		{
			try 
			{
				// ensure there is a record for the current view
				checkHasCurrentView(conn, user);
				// get current view values 
				System.Text.StringBuilder mysql = new System.Text.StringBuilder("select * from user_view where "); 
				mysql.Append("map_view_id="); 
				mysql.Append(DatabaseID); 
				System.Data.DataTable tbl; 
				mysql.Append(" and sys_user_id="); 
				mysql.Append(user); 
				tbl = conn.openQuery(mysql); 
				if (tbl.Rows.Count > 0)
				{
					GSRectangle rect = new GSRectangle(); 
					rect.X1 = Convert.ToDouble(tbl.Rows[0]["user_view_x1"]); 
					rect.Y1 = Convert.ToDouble(tbl.Rows[0]["user_view_y1"]); 
					rect.X2 = Convert.ToDouble(tbl.Rows[0]["user_view_x2"]); 
					rect.Y2 = Convert.ToDouble(tbl.Rows[0]["user_view_y2"]); 
					// Only X1 and Y2 are tested, so a genuinely saved view with X1 = 0 and Y2 = 0
					// is also recomputed.
					if ((rect.X1 == 0) && (rect.Y2 == 0))
					{
						// no extents have yet been loaded. Use map_extents
						rect.X1 = 9.99999999999E+8; 
						rect.Y1 = 9.99999999999E+8; 
						rect.X2 = -9.99999999999E+8;
						rect.Y2 = -9.99999999999E+8;
						for (int i=0; i < this.Layers.Count; i++)
						{
							Layer l = this.Layers.Items(i); 
							if (l.LayerType == GSLayerTypes.ltShapefile)
							{
								if (l.VectorSource.BoundingBox.X1 < rect.X1) rect.X1 = l.VectorSource.BoundingBox.X1; 
								if (l.VectorSource.BoundingBox.Y1 < rect.Y1) rect.Y1 = l.VectorSource.BoundingBox.Y1; 
								if (l.VectorSource.BoundingBox.X2 > rect.X2) rect.X2 = l.VectorSource.BoundingBox.X2; 
								if (l.VectorSource.BoundingBox.Y2 > rect.Y2) rect.Y2 = l.VectorSource.BoundingBox.Y2; 
							}
						}
						// CurrentView must be assigned before updateCurrentView, because that
						// method reads the values it writes from CurrentView.
						this.Layout.Transformer.CurrentView.Assign(rect); 
						this.updateCurrentView(conn); 
					}

					this.Layout.Transformer.CurrentView.Assign(rect); 
					tbl.Dispose(); 
				}
			}
			catch (Exception Ex)
			{
				// Errors are logged and not rethrown, so loadFromDB still returns true after a
				// failure here.
				GarsaLix.GARLERALogger.LogError("MapView.loadCurrentview", Ex, ""); 
			}
		}

		/// <summary>
		/// Rebuilds Layers from layerTable. With isgoogle, the Google maps layer is added first at
		/// index 0, shifting every database layer up by one. GlobalRect is reassigned after each
		/// shapefile layer with the running union, so it ends as the union of all shapefile boxes.
		/// </summary>
		private void loadLayersFromDB(QuasaVia.DBConnection conn, bool isgoogle)
		{
			try 
			{
				GSRectangle rect = new GSRectangle(); 
				// Sentinels mean GlobalRect is never assigned when no shapefile layer is loaded.
				rect.X1 = System.Double.MaxValue; 
				rect.Y1 = System.Double.MaxValue; 
				rect.X2 = System.Double.MinValue; 
				rect.Y2 = System.Double.MinValue; 

				// clear any existing layers 
				this.Layers.Clear(); 
				if (isgoogle)
				{
					// add a google maps layer
					Layer layer = new Layer(); 
					layer.LayerType = GSLayerTypes.ltGoogleMaps; 
					layer.LayerName = "Google maps layer"; 
					this.Layers.Add(layer); 
				}
				// for each layer, load from database and add to layers
				for (int i =0; i < layerTable.Rows.Count; i++)
				{
					Layer layer = new Layer(); 
					layer.loadFromDB(conn, Convert.ToInt32(layerTable.Rows[i]["layer_id"])); 
					this.Layers.Add(layer); 
					if (layer.LayerType == GSLayerTypes.ltShapefile)
					{
						if (rect.X1 > layer.VectorSource.BoundingBox.X1) 
							rect.X1 = layer.VectorSource.BoundingBox.X1; 
						if (rect.Y1 > layer.VectorSource.BoundingBox.Y1) 
							rect.Y1 = layer.VectorSource.BoundingBox.Y1; 
						if (rect.X2 < layer.VectorSource.BoundingBox.X2) 
							rect.X2 = layer.VectorSource.BoundingBox.X2; 
						if (rect.Y2 < layer.VectorSource.BoundingBox.Y2) 
							rect.Y2 = layer.VectorSource.BoundingBox.Y2; 
						this.Layout.Transformer.GlobalRect.Assign(rect); 
					}
				}
			}
			catch (Exception Ex)
			{
				handleError("MapView.loadLayersFromDB", Ex, ""); 
			}
		}


		public ViewBitmaps Bitmaps
		{
			get 
			{
				return viewBitmaps; 
			}
		}

		public Application Application
		{
			set 
			{
				theApplication = value; 
			}
		}

		public bool IsMapOpen 
		{
			get 
			{
				return isMapOpen; 
			}
		}

		/// <summary>
		/// Repaints from the existing bitmap without redrawing layers, then draws the selection
		/// over it.
		/// </summary>
		public void paintDevice(Graphics g)
		{
			viewBitmaps.DeviceGraphics = g; 
			viewBitmaps.paintControl(g, 0, 0); 
			Selection.Draw(this); 
		}


		/// <summary>
		/// Linear search returning the first layer whose DatabaseID matches, or null when none
		/// does.
		/// </summary>
		public Layer LayersByID(int id)
		{
			for (int i=0; i < theLayers.Count; i++)
			{
				if ((this.Layers.Items(i).DatabaseID == id))
				{
					return this.Layers.Items(i); 
				}
			}
			return null; 
		}

		public Layers Layers
		{
			get 
			{
				return theLayers; 
			}
		}


		public override bool saveToStream(System.IO.FileStream fs)
		{
			return true; 
		}

		public override bool loadFromStream(System.IO.FileStream fs)
		{
			return true; 
		}

		/// <summary>
		/// The transformer receives the size and margins before the layout and bitmaps are set up
		/// with the same values.
		/// </summary>
		public void setupDeviceDims(int w, int h, int topmargin, int leftmargin, int bottommargin)
		{
			viewLayout.Transformer.BottomMargin = bottommargin; 
			viewLayout.Transformer.DeviceWidth = w; 
			viewLayout.Transformer.DeviceHeight = h; 
			viewLayout.Transformer.LeftMargin = leftmargin; 
			viewLayout.Transformer.TopMargin = topmargin; 


			viewLayout.setupDevice(w, h, topmargin, leftmargin, bottommargin);
			viewBitmaps.setupDevice(w, h);
		}


		private void drawNuisance(Graphics g)
		{
			Theme t = new Theme(); 
			t.ThemeBrush = Brushes.LightGray; 
			t.ThemePen = Pens.LightGray; 
			t.TextFont = new Font("Arial", 8); 
			Graphic gr = new Graphic(1); 
			int x = viewLayout.MapFrame.DeviceRectangle.Width / 2; 
			int y = 2; 
			gr.drawText(viewBitmaps.getGraphics(), t, x, y, 
				"MapAuthor Freeware Version - please visit: http://www.mapsite.example", 1); 
		}

		/// <summary>
		/// checkCoordinateType may switch the projection to XY before anything is drawn. Clearing
		/// labelColl makes this pass's charts and labels start from an empty collection.
		/// </summary>
		public void StartRedraw(Graphics g)
		{
			try 
			{
				checkCoordinateType(); 
				viewBitmaps.DeviceGraphics = g; 
				labelColl.Clear(); 
				viewLayout.Draw(viewBitmaps.getGraphics()); 
			}
			catch (Exception Ex)
			{
				GarsaLix.GARLERALogger.LogError("MapView.StartRedraw", Ex, ""); 
			}
		}
		/// <summary>
		/// Order matters: layers first, then charts, then labels, so labels are drawn over the
		/// features. EndRedraw then copies the finished bitmap to g.
		/// </summary>
		public void Redraw(Graphics g)
		{
			try 
			{
				StartRedraw(g); 
				drawLayers(viewBitmaps.getGraphics()); 
				drawLayerCharts(viewBitmaps.getGraphics()); 
				drawLayerLabels(viewBitmaps.getGraphics()); 
				EndRedraw(g); 
			}
			catch (Exception Ex)
			{
				GarsaLix.GARLERALogger.LogError("MapView.Redraw", Ex, ""); 
			}
		}

		public void EndRedraw(Graphics g)
		{
			try 
			{
				viewBitmaps.paintControl(g, 0, 0); 
			}
			catch (Exception Ex)
			{
				GarsaLix.GARLERALogger.LogError("MapView.EndRedraw", Ex, ""); 
			}
		}
		/// <summary>
		/// Redraws entirely into the bitmaps with no device Graphics. Unlike StartRedraw, it does
		/// not call checkCoordinateType. DeviceGraphics is pointed at the bitmap's own Graphics
		/// before the selection is drawn.
		/// </summary>
		public void Redraw()
		{
			try 
			{
				labelColl.Clear(); 
				viewLayout.Draw(viewBitmaps.getGraphics()); 
				drawLayers(viewBitmaps.getGraphics()); 
				drawLayerCharts(viewBitmaps.getGraphics()); 
				drawLayerLabels(viewBitmaps.getGraphics()); 
				viewBitmaps.DeviceGraphics = viewBitmaps.getGraphics(); 
				Selection.Draw(this); 
			}
			catch (Exception Ex)
			{
				GarsaLix.GARLERALogger.LogError("MapView.Redraw", Ex, ""); 
			}
		}
		
		/// <summary>
		/// Layers draw in index order, so later layers draw over earlier ones. A layer is skipped
		/// when isLayerVisible rejects it for the current transformer. Unless the bitmaps are in
		/// server mode, the bitmap is painted to g after each layer.
		/// </summary>
		public void drawLayers(Graphics g)
		{

			for (int i=0; i < this.Layers.Count; i++)
			{
				if (this.Layers.Items(i).isLayerVisible(viewLayout.Transformer))
				{
					this.Layers.Items(i).Application = theApplication; 
					this.Layers.Items(i).Draw(viewBitmaps, viewLayout.Transformer); 
					if (!(viewBitmaps.IsServer))
						viewBitmaps.paintControl(g, 0, 0); 
				}
			}
		}


		public void drawLayerLabels(Graphics g)
		{
			
			for (int i=0; i < this.Layers.Count; i++)
			{
				if (this.Layers.Items(i).isLayerVisible(viewLayout.Transformer))
				{
					this.Layers.Items(i).Application = theApplication; 
					this.Layers.Items(i).drawLabels(labelColl, g, viewLayout.Transformer); 
					if (!(viewBitmaps.IsServer))
						viewBitmaps.paintControl(g, 0, 0); 
				}
			}
		}

		public void drawLayerCharts(Graphics g)
		{
			for (int i=0; i < this.Layers.Count; i++)
			{
				if (this.Layers.Items(i).isLayerVisible(viewLayout.Transformer)) 
				{
					this.Layers.Items(i).Application = theApplication; 
					// Charts and labels share labelColl, which StartRedraw or Redraw clears once
					// per pass.
					this.Layers.Items(i).drawCharts(labelColl, g, viewLayout.Transformer);

					if (!(viewBitmaps.IsServer))
						viewBitmaps.paintControl(g, 0, 0); 
				}
			}
		}



		public Layout Layout
		{
			get 
			{
				return viewLayout; 
			}
		}

		public SelectedFeatures Selection
		{
			get 
			{
				return selectedFeatures; 
			}
		}
		public void ClearView()
		{
			viewBitmaps.clearDisplay();
		}

		/// <summary>
		/// The getter reports -1 whenever Layers is empty, regardless of the stored value. The
		/// setter stores any value unchecked when layers exist, and stores -1 when there are none.
		/// </summary>
		public int ActiveLayerIndex
		{
			get 
			{
				if (theLayers.Count == 0)
				{
					return -1; 
				}
				else 
					return activeLayerIndex; 
			}
			set 
			{
				if (theLayers.Count > 0)
				{
					activeLayerIndex = value;
				}
				else 
				{
					activeLayerIndex = -1; 
				}
			}
		}

		public Layer ActiveLayer
		{
			get 
			{
				// Returns null for an empty layer list. Otherwise it indexes with the stored
				// activeLayerIndex.
				if (theLayers.Count == 0)
				{
					return null; 
				}
				else 
					return this.Layers.Items(activeLayerIndex); 
			}

		}

		public Labels Labels
		{
			get 
			{
				return labelColl; 
			}
		}
		/// <summary>
		/// Exceptions from the bitmap save are logged with the file name and turned into a false
		/// return.
		/// </summary>
		public bool saveAsJPEG(string jpegfile)
		{
			try 
			{
				viewBitmaps.saveToJPEG(jpegfile); 
				return true; 
			}
			catch (Exception Ex)
			{
				GarsaLix.GARLERALogger.LogError("Mapview.SaveAsJPEG", Ex, jpegfile); 
				return false; 
			}
		}

		public bool saveAsPNG(string pngfile)
		{
			try 
			{
				viewBitmaps.saveToPNG(pngfile); 
				return true; 
			}
			catch (Exception Ex)
			{
				GarsaLix.GARLERALogger.LogError("Mapview.SaveAsPNG", Ex, pngfile); 
				return false; 
			}
		}

		/// <summary>
		/// Only ever switches the projection to XY, never back to lat-long. One layer outside the
		/// range is enough: a shapefile whose X2 is 500000 forces XY. Layer types other than the
		/// three listed are not checked.
		/// </summary>
		private void checkCoordinateType()
		{
			// search all layers, if there is anywhere that isnt within -180 <= x <= 180 and -90 <= y <= 90 then use XY 
			for (int i=0; i < theLayers.Count; i++)
			{
				if (theLayers.Items(i).LayerType == GSLayerTypes.ltOracleSpatialTable ||
					theLayers.Items(i).LayerType == GSLayerTypes.ltShapefile ||
					theLayers.Items(i).LayerType == GSLayerTypes.ltSpatialTable)
				{
					if (theLayers.Items(i).VectorSource.BoundingBox.X1 < -180 ||
						theLayers.Items(i).VectorSource.BoundingBox.X2 > 180 ||
						theLayers.Items(i).VectorSource.BoundingBox.Y1 < -90 ||
						theLayers.Items(i).VectorSource.BoundingBox.Y2 >90)
					{
						this.Layout.Transformer.Projection.CoordinateType = GSCoordinateTypes.ctXY; 
					}
				}
			}
		}

		/// <summary>
		/// Calculate the bounding box of the image and vector layers in the map view
		/// </summary>
		/// <returns></returns>
		public GSRectangle calcBoundingBox()
		{
			// Unlike autoCalcExtents, this includes image and WMS image layers through their
			// ImagePoint1 and ImagePoint2 corners, and skips Oracle spatial tables. With no
			// matching layers, it returns the inverted box (9E+99, 9E+99, -9E+99, -9E+99).
			double nx1 = 9.0E+99; 
			double ny1 = 9.0E+99; 
			double nx2 = -9.0E+99; 
			double ny2 = -9.0E+99; 
			for (int i=0; i < this.Layers.Count; i++)
			{

				if ((Layers.Items(i).LayerType == GSLayerTypes.ltImage) || (Layers.Items(i).LayerType == GSLayerTypes.ltWMSImage))
				{
					if (nx1 > this.Layers.Items(i).Image.ImagePoint1.X)
						nx1 = this.Layers.Items(i).Image.ImagePoint1.X; 
					if (ny1 > this.Layers.Items(i).Image.ImagePoint1.Y)
						ny1 = this.Layers.Items(i).Image.ImagePoint1.Y; 
					if (nx2 < this.Layers.Items(i).Image.ImagePoint2.X)
						nx2 = this.Layers.Items(i).Image.ImagePoint2.X; 
					if (ny2 < this.Layers.Items(i).Image.ImagePoint2.Y)
						ny2 = this.Layers.Items(i).Image.ImagePoint2.Y; 
				}
				else if (Layers.Items(i).LayerType == GSLayerTypes.ltShapefile ||
					Layers.Items(i).LayerType == GSLayerTypes.ltSpatialTable)
				{
					if (nx1 > this.Layers.Items(i).VectorSource.BoundingBox.X1)
						nx1 = this.Layers.Items(i).VectorSource.BoundingBox.X1; 
					if (ny1 > this.Layers.Items(i).VectorSource.BoundingBox.Y1)
						ny1 = this.Layers.Items(i).VectorSource.BoundingBox.Y1; 
					if (nx2 < this.Layers.Items(i).VectorSource.BoundingBox.X2)
						nx2 = this.Layers.Items(i).VectorSource.BoundingBox.X2; 
					if (ny2 < this.Layers.Items(i).VectorSource.BoundingBox.Y2)
						ny2 = this.Layers.Items(i).VectorSource.BoundingBox.Y2; 
				}
			}	
			return new GSRectangle(nx1, ny1, nx2, ny2); 
		}

		/// <summary>
		/// zoom the view to the bounding rectangle of the feature, draw it with a special highlight theme, then draw the
		/// highlight again on this display (as it may be in another MapView) 
		/// </summary>
		/// <param name="layerindex"></param>
		/// <param name="featureindex"></param>
		/// <param name="drawtheme"></param>
		public void zoomToFeature(int layerindex, int featureindex, Theme drawtheme)
		{
			// Zooms to the feature's bounding box and redraws the whole view, which clears labels.
			// It then draws the feature with a red 2-pixel pen and yellow brush into the bitmap,
			// paints the bitmap to DeviceGraphics, and draws the highlight into the bitmap again.
			GSRectangle gsr = this.Layers.Items(layerindex).VectorSource.getFeature(featureindex, true).BoundingBox; 
			this.Layout.Transformer.zoomIn(gsr.Coordinate1, gsr.Coordinate2); 
			this.Redraw(); 
			Theme feattheme = new Theme(); 
			feattheme.ThemePen = new Pen(Color.Red, 2); 
			feattheme.ThemeBrush = Brushes.Yellow; 
			this.Layers.Items(layerindex).VectorSource.getFeature(featureindex, true).Draw(viewBitmaps.getGraphics(), feattheme, this.Layout.Transformer, 
				this.Layers.Items(layerindex).theGraphic, this.Layout.Transformer.CurrentViewPercentage); 
			viewBitmaps.paintControl(viewBitmaps.DeviceGraphics, 0, 0); 
			// retrieve the feature to draw again - we may be drawing this one in another Mapview 
			this.Layers.Items(layerindex).VectorSource.getFeature(featureindex, true).Draw(viewBitmaps.getGraphics(), feattheme, this.Layout.Transformer, 
				this.Layers.Items(layerindex).theGraphic, this.Layout.Transformer.CurrentViewPercentage); 
		}

		public void drawGridLines(double xmajor, double xminor, double ymajor, double yminor, string textfont, int textsize, string formatstring, 
			int majorcolour, int majorthickness, int minorcolour, int minorthickness, double opacity)
		{
			try 
			{
				Graphic g = new Graphic(2); 				
				// Starts one step below the first multiple at or under X1, so the left edge is
				// covered. For example, X1 = 123 and xminor = 10 give floor(12.3) * 10 - 10 = 110.
				double xstart = Math.Floor(this.Layout.Transformer.GlobalRect.X1 / xminor) * xminor - xminor; 
				double ystart = Math.Floor(this.Layout.Transformer.GlobalRect.Y1 / yminor) * yminor - yminor; 
				// clear the opaque bitmap 
				viewBitmaps.clearOpaque(); 
				GSPoint p = new GSPoint(); 
				Theme lineTheme = new Theme(); 
				Theme textTheme = new Theme(); 
				textTheme.ThemeBrush = new SolidBrush(Color.Black); 
				Theme textBoxTheme = new Theme(); 

				lineTheme.ThemePen = new Pen(new SolidBrush(Theme.getColor(minorcolour)), minorthickness); 
				textTheme.TextFont = new Font(textfont, textsize); 
				
				double ix = xstart; 
				double iy = 0; 

				// Each vertical line runs from GlobalRect.Y1 to Y2 at world x. CoordinateToDevice,
				// taking p by ref, fills p.iX and p.iY.
				while (ix < this.Layout.Transformer.GlobalRect.X2)
				{
					g.clearPoints(); 
					p.X = ix; 
					p.Y = this.Layout.Transformer.GlobalRect.Y1; 
					this.Layout.Transformer.CoordinateToDevice(ref p); 
					g.addPoint(p.iX, p.iY, false); 
				
					p.Y = this.Layout.Transformer.GlobalRect.Y2; 
					this.Layout.Transformer.CoordinateToDevice(ref p); 
					g.addPoint(p.iX, p.iY, false); 
					g.drawLine(viewBitmaps.OpaqueGraphics, lineTheme);
					ix += xminor; 
				}
				iy = ystart; 
				while (iy < this.Layout.Transformer.GlobalRect.Y2)
				{
					g.clearPoints(); 
					p.X = this.Layout.Transformer.GlobalRect.X1; 
					p.Y = iy; 
					this.Layout.Transformer.CoordinateToDevice(ref p); 
					g.addPoint(p.iX, p.iY, false); 
					p.X = this.Layout.Transformer.GlobalRect.X2; 
					this.Layout.Transformer.CoordinateToDevice(ref p); 
					g.addPoint(p.iX, p.iY, false); 
					g.drawLine(viewBitmaps.OpaqueGraphics, lineTheme); 
					iy += yminor; 
				}
				
				lineTheme.ThemePen = new Pen(new SolidBrush(Theme.getColor(majorcolour)), majorthickness); 
				textTheme.TextFont = new Font(textfont, textsize); 

				// The major pass runs after the minor one, so major lines are drawn over minor
				// lines at shared positions.
				xstart = Math.Floor(this.Layout.Transformer.GlobalRect.X1 / xmajor) * xmajor - xmajor; 
				ystart = Math.Floor(this.Layout.Transformer.GlobalRect.Y1 / ymajor) * ymajor - ymajor; 
				
				ix = xstart; 
				iy = 0; 

				while (ix < this.Layout.Transformer.GlobalRect.X2)
				{
					g.clearPoints(); 
					p.X = ix; 
					p.Y = this.Layout.Transformer.GlobalRect.Y1; 
					this.Layout.Transformer.CoordinateToDevice(ref p); 
					g.addPoint(p.iX, p.iY, false); 
					// Each x label is the world x value formatted with formatstring, placed at the
					// frame's bottom edge. For example, "{0:F0}" with 110 gives "110".
					g.drawText(viewBitmaps.OpaqueGraphics, textTheme, textBoxTheme, p.iX, this.Layout.MapFrame.DeviceRectangle.Bottom, System.String.Format(formatstring, ix), 1, 0);
				
					p.Y = this.Layout.Transformer.GlobalRect.Y2; 
					this.Layout.Transformer.CoordinateToDevice(ref p); 
					g.addPoint(p.iX, p.iY, false); 
					g.drawLine(viewBitmaps.OpaqueGraphics, lineTheme);
					ix += xmajor; 
				}
				iy = ystart; 
				// Left-aligned y labels. The x labels above use whatever alignment textTheme
				// started with.
				textTheme.StringFormat.Alignment = StringAlignment.Near; 
				while (iy < this.Layout.Transformer.GlobalRect.Y2)
				{
					g.clearPoints(); 
					p.X = this.Layout.Transformer.GlobalRect.X1; 
					p.Y = iy; 
					this.Layout.Transformer.CoordinateToDevice(ref p); 
					// Each y label is drawn at the frame's left edge, raised by textsize pixels
					// from the line's device y.
					g.drawText(viewBitmaps.OpaqueGraphics, textTheme, textBoxTheme, this.Layout.MapFrame.DeviceRectangle.Left, p.iY - textsize, System.String.Format(formatstring, iy), 1, 0);
					g.addPoint(p.iX, p.iY, false); 
					p.X = this.Layout.Transformer.GlobalRect.X2; 
					this.Layout.Transformer.CoordinateToDevice(ref p); 
					g.addPoint(p.iX, p.iY, false); 
					g.drawLine(viewBitmaps.OpaqueGraphics, lineTheme); 
					iy += ymajor; 
				}
				// Nothing reaches the view until this copy, so an exception earlier in the method
				// leaves only the cleared opaque bitmap and no grid.
				viewBitmaps.copyOpaqueGraphics(opacity); 
			}
			catch (Exception Ex)
			{
				GarsaLix.GARLERALogger.LogError("MapView.drawGridLines", Ex, ""); 
			}
		}

		// uses the map extents of the data in the view. Finds the maximum bounding box of all vector data

		public GSRectangle autoCalcExtents()
		{
			// Inverted sentinels. With no Oracle spatial, shapefile or spatial-table layer, the
			// result stays (9E+99, 9E+99, -9E+99, -9E+99).
			GSRectangle res = new GSRectangle(); 
			res.X1 = 9.0E+99; 
			res.Y1 = 9.0E+99; 
			res.X2 = -9.0E+99; 
			res.Y2 = -9.0E+99; 
			for (int i=0; i < this.Layers.Count; i++)
			{
				if (this.Layers.Items(i).LayerType == GSLayerTypes.ltOracleSpatialTable ||
					this.Layers.Items(i).LayerType == GSLayerTypes.ltShapefile ||
					this.Layers.Items(i).LayerType == GSLayerTypes.ltSpatialTable)
				{
					// Each vector source is reopened before its BoundingBox is read, so the box
					// comes from the reopened source.
					this.Layers.Items(i).VectorSource.Reopen(); 
					if (res.X1 > this.Layers.Items(i).VectorSource.BoundingBox.X1)
					{
						res.X1 = this.Layers.Items(i).VectorSource.BoundingBox.X1; 
					}
					if (res.Y1 > this.Layers.Items(i).VectorSource.BoundingBox.Y1)
					{
						res.Y1 = this.Layers.Items(i).VectorSource.BoundingBox.Y1; 
					}
					if (res.X2 < this.Layers.Items(i).VectorSource.BoundingBox.X2)
					{
						res.X2 = this.Layers.Items(i).VectorSource.BoundingBox.X2; 
					}
					if (res.Y2 < this.Layers.Items(i).VectorSource.BoundingBox.Y2)
					{
						res.Y2 = this.Layers.Items(i).VectorSource.BoundingBox.Y2; 
					}
				}
			}
			return res; 
		}
	}
}
