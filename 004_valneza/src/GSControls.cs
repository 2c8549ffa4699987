/*
 * Turns mouse events on a map control into zoom, pan, feature picking and user drawing, driven by
 * two states: commandState, the active tool, and clickState, whether a press has begun. A left
 * press converts the point to view coordinates and records it, mouse moves draw rubber-band
 * previews on the temporary bitmap, and a left release or right click finishes the shape.
 * addUserGraphic then stores it in userGraphics, resets both states and redraws the map. A tool is
 * chosen through CommandState, ZoomIn, ZoomOut or Pan before the mouse events arrive.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace valneza
{
			public class MouseKeyHandler
	{
		/// <summary>
		/// ckLeftClicked marks that a left press has begun a drag or shape; move handlers draw
		/// previews only in that state.
		/// </summary>
		public enum eClickState
		{
			ckNone,
			ckLeftClicked,
		};
		
		public enum eCommandState
		{
			csNone,
			csZoomIn,
			csZoomOut,
			csPan,
			csDrawPolygon,
			csDrawRectangle,
			csDrawLine,
			csDrawSymbol,
			csDrawCircle,
			csDrawText,
			csIndicate
		};

		public enum eCursors
		{
			crDefault,
			crHourglass,
			crSQLWait,
			crZoomIn,
			crZoomOut,
			crPan,
			crSelect,
			crInfo
		};

		#region fields
		private ViewBitmaps viewBitmaps;
		private eCommandState commandState = eCommandState.csNone;
		private eClickState clickState =  eClickState.ckNone;
		private CoordinateTransformer coordTransformer;
		/// <summary>
		/// leftCoord and upCoord hold the press and release points after conversion to view
		/// coordinates; moveCoord keeps the raw pointer position in device pixels.
		/// </summary>
		private GSPoint leftCoord;
		private GSPoint rightCoord;
		private GSPoint moveCoord;
		private GSPoint upCoord;
		private ArrayList indicateArray;
		private bool redrawFlag = false;
		private MapView mapView;
		/// <summary>
		/// Static, so each new handler replaces it and setCursor acts on the control of the handler
		/// constructed last.
		/// </summary>
		private static UserControl theControl;
		/// <summary>
		/// The shape being built; once finished it moves into userGraphics and a fresh one takes
		/// its place.
		/// </summary>
		private UserGraphic  userGraphic;
		private UserGraphics userGraphics = new UserGraphics();
		#endregion

		#region constructor
        public MouseKeyHandler(ViewBitmaps bmp, MapView map, UserControl control)
        {
            theControl = control;
            viewBitmaps = bmp;
            mapView = map;
            coordTransformer = map.Layout.Transformer;
            leftCoord = new GSPoint();
            rightCoord = new GSPoint();
            moveCoord = new GSPoint();
            upCoord = new GSPoint();
            indicateArray = new ArrayList();
            userGraphic = new UserGraphic();
        }
		#endregion

		#region Public methods
		public eCommandState CommandState
		{
			get
			{
				return commandState;
			}
			set 
			{
				// Switching tools discards any half-finished press so the new tool starts from its
				// first click.
				clickState = eClickState.ckNone;
				commandState = value;
			}
		}
		
		/// <summary>
		/// Drops the shape under construction with any vertices already clicked; finished graphics
		/// in userGraphics are kept.
		/// </summary>
		public void clearUserGraphic()
		{
			userGraphic = new UserGraphic();
			userGraphic.Clear();
		}

		public UserGraphics UserGraphics
		{
			get
			{
				return userGraphics;
			}
		}

		/// <summary>
		/// Set to true after each redraw this class performs; it is cleared only through this
		/// setter.
		/// </summary>
		public bool RedrawFlag
		{
			get 
			{
				return redrawFlag;
			}
			set
			{
				redrawFlag = value;
			}
		}

		public void handleMouseMoved(MouseEventArgs e, Graphics g)
		{
			// Kept in device pixels, which the preview routines draw with directly.
			moveCoord = new GSPoint();
			moveCoord.iX = e.X;  
			moveCoord.iY = e.Y;
			
			switch(commandState)
			{
				case eCommandState.csZoomIn:
					if(clickState == eClickState.ckLeftClicked)
					{
						drawDragBox(g);
					}
					break;

				case eCommandState.csZoomOut:
					break;

				case eCommandState.csDrawCircle:
					if(clickState == eClickState.ckLeftClicked)
					{
						drawDragCircle(g);
					}
					break;

				case eCommandState.csDrawPolygon:
					if(clickState == eClickState.ckLeftClicked)
					{
						drawDragPolygon(g);
					}
					break;

				case eCommandState.csDrawLine:
					if(clickState == eClickState.ckLeftClicked)
					{
						drawDragLine(g);
					}
					break;

				case eCommandState.csDrawRectangle:
					if(clickState == eClickState.ckLeftClicked)
					{
						drawDragBox(g);
					}
					break;
			}
            }

		public void handleLeftDown(MouseEventArgs e, Graphics g)
		{
            //converts a mouseclick event (device coordinates) into a GSPoint in 
            //local view coordinate space
            leftCoord = new GSPoint();    
            leftCoord.iX = e.X;
			leftCoord.iY = e.Y;
            coordTransformer.DeviceToCoordinate(ref leftCoord);

			// Only the first press of a shape moves clickState to ckLeftClicked; later presses,
			// such as polygon vertices, leave it there.
			switch (clickState)
			{
				case eClickState.ckLeftClicked:
					//Do nothing for now
					break;

				case  eClickState.ckNone:
					clickState =  eClickState.ckLeftClicked;
					break;

			}

			switch (commandState)
			{
				case eCommandState.csNone:
					// With no tool active a click picks the nearest feature of the active layer.
					getClosest(e);
					break;

				case eCommandState.csZoomIn:
					break;

				case eCommandState.csZoomOut:
					break;

				case eCommandState.csPan:
					break;

				// Rectangle and circle record their first point here; handleLeftUp adds the second
				// and completes them.
				case eCommandState.csDrawRectangle:
					userGraphic.addCoordinate(leftCoord);
					break;

				// Line and polygon add one vertex per press and are completed by a right click in
				// handleRightClick.
				case eCommandState.csDrawLine:
                    userGraphic.addCoordinate(leftCoord);
						break;

				case eCommandState.csDrawPolygon:
                    userGraphic.addCoordinate(leftCoord);
					break;

				case eCommandState.csDrawCircle:
                    userGraphic.addCoordinate(leftCoord);
					break;

				case eCommandState.csDrawText:
					userGraphic.addCoordinate(leftCoord);
					InputBox ib = new InputBox();
                    // An empty entry ends the text tool without adding a graphic; any other text
                    // completes it at the clicked point.
                    string val = ib.getValue("Enter text", "Text:", "");
					if(val.Length > 0)
					{
						userGraphic.UserText = val;
						addUserGraphic(AbstractGSBase.GSGraphicTypes.gtText);
					}
					else
					{
						commandState = eCommandState.csNone;
					}
					break;

				case eCommandState.csDrawSymbol:
					// A symbol needs one point, so it is completed on the press itself.
					userGraphic.addCoordinate(leftCoord);
					addUserGraphic(AbstractGSBase.GSGraphicTypes.gtSymbol);
					break;
			}
        }

		private void getClosest(MouseEventArgs e)
		{
            // Picking runs only with no tool active and only for spatial-table or shapefile
            // layers.
            if (mapView.ActiveLayer == null || commandState != eCommandState.csNone)
            {
                return;
            }

            if (!(mapView.ActiveLayer.LayerType == AbstractGSBase.GSLayerTypes.ltSpatialTable ||
                mapView.ActiveLayer.LayerType == AbstractGSBase.GSLayerTypes.ltShapefile))
            {
                return;
            }
            //converts mouse click to view coordinate space
            GSPoint clicked = new GSPoint();
            clicked.iX = e.X;
            clicked.iY = e.Y;
            mapView.Layout.Transformer.DeviceToCoordinate(ref clicked);

            //use a routine in AbstractGSVectors (getClosestFeature) to determine which
            //screen feature was clicked so we can highlight the selected features
            int closest = mapView.ActiveLayer.VectorSource.getClosestFeature(clicked.X, clicked.Y);
            // A result of -1 is treated as no hit and leaves the selection untouched.
            if (closest != -1)
            {
                mapView.Selection.selectFeature(mapView.ActiveLayerIndex, closest);
                mapView.Selection.Draw(mapView);
            }
		}

		public void handleLeftUp(MouseEventArgs e, Graphics g)
		{
			//converts a mouseclick event (device coordinates) into a GSPoint of view coordinate space
			upCoord = new GSPoint();
			upCoord.iX = e.X;  //These are REL to the client dimensions, not bitmap
			upCoord.iY = e.Y;
            coordTransformer.DeviceToCoordinate(ref upCoord);

			switch (commandState)
			{

				case eCommandState.csZoomIn:
                    // Zooms to the box spanned by the press and release points, both in view
                    // coordinates, then redraws and ends the drag.
                    mapView.Layout.Transformer.zoomIn(leftCoord, upCoord);

					mapView.Redraw(g);
					redrawFlag = true;
					clickState = eClickState.ckNone;
					break;

				case eCommandState.csZoomOut:
					break;

				case eCommandState.csPan:
					mapView.Redraw(g);
					redrawFlag = true;
					clickState = eClickState.ckNone;
					break;

				case eCommandState.csDrawRectangle:
					userGraphic.addCoordinate(upCoord);
					addUserGraphic(AbstractGSBase.GSGraphicTypes.gtRectangle);
					break;

				case eCommandState.csDrawCircle:
					userGraphic.addCoordinate(upCoord);
					// The radius is CoGo.calcJoin of the press and release points in view
					// coordinates, while the preview circle was sized in pixels.
					userGraphic.Radius = CoGo.calcJoin(leftCoord.X, leftCoord.Y, upCoord.X, upCoord.Y);
					addUserGraphic(AbstractGSBase.GSGraphicTypes.gtCircle);
					break;
			}
		}

		public void handleRightClick(MouseEventArgs e)
		{
			switch (commandState)
			{
                case eCommandState.csZoomIn:
                    break;

                case eCommandState.csZoomOut:
                    break;

                case eCommandState.csPan:
                    break;

                case eCommandState.csDrawRectangle:
                    break;

                // Right click closes polygon and line input with the vertices clicked so far; the
                // other tools ignore it.
                case eCommandState.csDrawPolygon:
                    addUserGraphic(AbstractGSBase.GSGraphicTypes.gtPolygon);
                    break;

                case eCommandState.csDrawLine:
                    addUserGraphic(AbstractGSBase.GSGraphicTypes.gtLine);
                    break;

                case eCommandState.csDrawCircle:
                    break;
			}
		}

        public void handleKeyPressed()
		{
        }

		/// <summary>
		/// Unlike clearUserGraphic, this leaves userGraphic as it is.
		/// </summary>
		public void Cancel()
		{
			clickState = eClickState.ckNone;
			commandState = eCommandState.csNone;
		}

		public void ZoomIn()
		{
			commandState = eCommandState.csZoomIn;
			clickState = eClickState.ckNone;
			setCursor(eCursors.crZoomIn);
		}

		public void ZoomOut()
		{
			commandState = eCommandState.csZoomOut;
			clickState = eClickState.ckNone;
			setCursor(eCursors.crZoomOut);
		}

		public void Pan()
		{
			commandState = eCommandState.csPan;
			clickState = eClickState.ckNone;
		}

		/// <summary>
		/// Passes the stored moveCoord by reference to DeviceToCoordinate and returns what the
		/// field then holds.
		/// </summary>
		internal GSPoint MoveCoordinate
		{
			get
			{
				mapView.Layout.Transformer.DeviceToCoordinate(ref moveCoord);
				return moveCoord;
			}
		}

		internal void drawDragBox(Graphics g)
		{
			// The temporary layer is cleared first so only the current box shows, then copied onto
			// g.
			viewBitmaps.clearTempGraphics();
			
			int x1;
			int y1;
			int x2;
			int y2;

			// Corners are ordered so width and height are never negative: press (50,80) and
			// pointer (20,100) give a rectangle at (20,80) sized 30 by 20.
			if(leftCoord.iX < moveCoord.iX)
			{
				x1 = leftCoord.iX;
				x2 = moveCoord.iX;
			}
			else
			{
				x2 = leftCoord.iX;
				x1 = moveCoord.iX;
			}
			if(leftCoord.iY < moveCoord.iY)
			{
				y1 = leftCoord.iY;
				y2 = moveCoord.iY;
			}
			else
			{
				y2 = leftCoord.iY;
				y1 = moveCoord.iY;
			}

			viewBitmaps.getTempGraphics().DrawRectangle(Pens.Black, x1, y1, x2 - x1, y2 - y1);
			viewBitmaps.copyTempGraphics(g);
		}

		internal void drawDragPolygon(Graphics g)
		{
			viewBitmaps.clearTempGraphics();	
			// Draws the clicked vertices as a chain plus a segment to the pointer; with one vertex
			// the loop is skipped and only that segment is drawn, so at least one vertex must
			// exist.
			GSPoint last = userGraphic.Coordinates(0);
			for(int i=0; i < userGraphic.CoordinateCount-1; i++)
			{
				GSPoint prev = userGraphic.Coordinates(i);
				last = userGraphic.Coordinates(i+1);
				viewBitmaps.getTempGraphics().DrawLine(Pens.Black, prev.iX, prev.iY, last.iX, last.iY);
			}
			viewBitmaps.getTempGraphics().DrawLine(Pens.Black, last.iX, last.iY, moveCoord.iX, moveCoord.iY);
			viewBitmaps.copyTempGraphics(g);
		}

		internal void drawDragLine(Graphics g)
		{
			// A line preview is the same open chain as a polygon preview.
			drawDragPolygon(g);
		}

		internal void drawDragCircle(Graphics g)
		{
			viewBitmaps.clearTempGraphics();
			GSPoint centre = userGraphic.Coordinates(0);
			// Pixel distance from the first vertex to the pointer, truncated: centre (100,100) and
			// pointer (103,104) give 5 and a 10 by 10 box at (95,95).
			int radius = (int)(Math.Sqrt((centre.iX -moveCoord.iX)*(centre.iX -moveCoord.iX)+(centre.iY-moveCoord.iY)*(centre.iY-moveCoord.iY)));
			viewBitmaps.getTempGraphics().DrawEllipse(Pens.Black, centre.iX-radius, centre.iY-radius, radius*2, radius*2);
			viewBitmaps.copyTempGraphics(g);
		}

		internal void addUserGraphic(AbstractGSBase.GSGraphicTypes gt)
		{
			// A new UserGraphic replaces the stored one so later clicks go to a new shape; the map
			// is then redrawn onto the device graphics of viewBitmaps.
			userGraphic.GraphicType = gt;
			userGraphics.Add(userGraphic);
			userGraphic = new UserGraphic();
			commandState = eCommandState.csNone;
			clickState = eClickState.ckNone;
			mapView.Redraw(viewBitmaps.DeviceGraphics);
            redrawFlag = true;
        }
		#endregion
		#region Static Methods
		public static void setCursor(eCursors cursor)
		{
			// crSQLWait, crSelect and crInfo leave the cursor as it is; both zoom tools use the
			// cross.
			switch(cursor)
			{
				case eCursors.crDefault:
					theControl.Cursor = Cursors.Default;
					break;
				case eCursors.crHourglass:
					theControl.Cursor = Cursors.WaitCursor;
					break;
				case eCursors.crSQLWait:
					break;
				case eCursors.crZoomIn:
					theControl.Cursor = Cursors.Cross;
					break;
				case eCursors.crZoomOut:
					theControl.Cursor = Cursors.Cross;
					break;
				case eCursors.crPan:
					theControl.Cursor = Cursors.Hand;
					break;
			}
		}
		#endregion
	}
}
