using System;
using System.Windows.Forms;
using valneza;

namespace gsControl
{
    /// <summary>
    /// Turns the map control's mouse input, in device pixels, into the work of the current tool.
    /// The zoom box is drawn and applied by valneza's MouseKeyHandler; a pan moves the view by the
    /// drag; the indicate and measure tools only need the point pressed; drawing counts the
    /// vertices of the new feature.
    /// </summary>
    public class InteractionManager
    {
        public enum gsCommandStates
        {
            csNone,
            csZoomIn,
            csPan,
            csIndicate,
            csMeasureLength,
            csGeneralIndicate,
            csDrawFeature
        }

        private MapView mapView;
        private zentaZaControl mapControl;
        private MouseKeyHandler zoomHandler;
        private gsCommandStates commandState = gsCommandStates.csNone;
        private GSPoint leftDownPoint = new GSPoint();
        private bool leftDown = false;
        private int featureType = 0;
        private int vertexCount = 0;
        /// <summary>
        /// Set once a zoom box or pan has changed the view; the control redraws and clears it.
        /// </summary>
        public bool ShouldRedraw = false;

        public InteractionManager(MapView map, zentaZaControl control)
        {
            mapView = map;
            mapControl = control;
            zoomHandler = new MouseKeyHandler(map.Bitmaps, map, control);
        }

        public gsCommandStates CommandState
        {
            get { return commandState; }
            set
            {
                commandState = value;
                leftDown = false;
                zoomHandler.CommandState = MouseKeyHandler.eCommandState.csZoomIn;
            }
        }

        /// <summary>
        /// The last point pressed, in device pixels (iX, iY) and map coordinates (X, Y).
        /// </summary>
        public GSPoint LeftDownPoint
        {
            get { return leftDownPoint; }
        }

        /// <summary>
        /// True once the feature being drawn has its vertices: one for a point, three for a
        /// polygon, two for the others.
        /// </summary>
        public bool NewFeatureComplete
        {
            get
            {
                int needed = 2;
                if (featureType == (int)AbstractGSBase.GSUserFeatureTypes.UFTPoint)
                    needed = 1;
                else if (featureType == (int)AbstractGSBase.GSUserFeatureTypes.UFTPolygon)
                    needed = 3;
                return commandState == gsCommandStates.csDrawFeature && vertexCount >= needed;
            }
        }

        public void startDrawNewFeature(int feattype)
        {
            featureType = feattype;
            vertexCount = 0;
            CommandState = gsCommandStates.csDrawFeature;
        }

        public void setLeftDown(int x, int y)
        {
            ShouldRedraw = false;
            leftDown = true;
            leftDownPoint = toMap(x, y);
            if (commandState == gsCommandStates.csZoomIn)
                zoomHandler.handleLeftDown(mouseAt(x, y), mapControl.Graphics);
            else if (commandState == gsCommandStates.csDrawFeature)
                vertexCount++;
        }

        public void setMove(int x, int y)
        {
            if (leftDown && commandState == gsCommandStates.csZoomIn)
                zoomHandler.handleMouseMoved(mouseAt(x, y), mapControl.Graphics);
        }

        public void setLeftUp(int x, int y)
        {
            if (!leftDown)
                return;
            leftDown = false;
            if (commandState == gsCommandStates.csZoomIn)
            {
                zoomHandler.handleLeftUp(mouseAt(x, y), mapControl.Graphics);
                ShouldRedraw = zoomHandler.RedrawFlag;
                zoomHandler.RedrawFlag = false;
            }
            else if (commandState == gsCommandStates.csPan)
            {
                GSPoint up = toMap(x, y);
                mapView.Layout.Transformer.Pan(leftDownPoint.X - up.X, leftDownPoint.Y - up.Y);
                ShouldRedraw = true;
            }
        }

        private GSPoint toMap(int x, int y)
        {
            GSPoint p = new GSPoint();
            p.iX = x;
            p.iY = y;
            mapView.Layout.Transformer.DeviceToCoordinate(ref p);
            return p;
        }

        private static MouseEventArgs mouseAt(int x, int y)
        {
            return new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
        }
    }
}
