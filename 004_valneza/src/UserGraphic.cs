/*
 * Holds a shape the user places on the map and draws it in device space according to its graphic
 * type: line, buffer, circle, polygon, rectangle, symbol or text. Each coordinate is kept twice,
 * in coordList for drawing and in userGeom for the centroid that places the optional label, so
 * Clear and addCoordinate update both together. Draw converts every stored coordinate through the
 * transformer into theGraphic's point list and then calls the matching drawing routine.
 */
using System.Drawing;

namespace valneza
{
    public class UserGraphic : AbstractGSBase
    {
        private Theme graphicTheme;
        public Theme backTheme;
        private GSRectangle boundingBox;
        private Graphic theGraphic;
        private System.Collections.ArrayList coordList;
        private CoordinateTransformer coordTrans;
        public string UserText = "";
        private AbstractGSBase.GSGraphicTypes graphicType = AbstractGSBase.GSGraphicTypes.gtSymbol;
        private Geometry userGeom;
        public bool drawUserText = false;
        public double bufferDistance = 0;
        public double Radius = 0;

        public UserGraphic()
        {
            // By default shapes have a transparent fill and a 2-pixel red outline, and text sits
            // on a white background.
            graphicTheme = new Theme();
            backTheme = new Theme();
            userGeom = new Geometry(2, 65535);
            backTheme.ThemeBrush = Brushes.White;
            graphicTheme.ThemeBrush = Brushes.Transparent;
            graphicTheme.ThemePen = new Pen(Brushes.Red, 2);

            boundingBox = new GSRectangle();
            coordList = new System.Collections.ArrayList();
            theGraphic = new Graphic(5000);
        }
        public Theme GraphicTheme
        {
            get
            {
                return graphicTheme;
            }
        }
        public AbstractGSBase.GSGraphicTypes GraphicType
        {
            get
            {
                return graphicType;
            }
            set
            {
                graphicType = value;
            }
        }
        public void Clear()
        {
            userGeom.Clear();
            coordList.Clear();
        }
        public void addCoordinate(GSPoint c)
        {
            userGeom.AddCoordinate(c);

            coordList.Add(c);
        }
        public int CoordinateCount
        {
            get
            {
                return coordList.Count;
            }
        }
        public GSPoint Coordinates(int c)
        {
            return (GSPoint)coordList[c];
        }
        public override bool loadFromStream(System.IO.FileStream fs)
        {
            return false;
        }

        public override bool saveToStream(System.IO.FileStream fs)
        {
            return false;
        }
        public void Draw(Graphics g, CoordinateTransformer ct)
        {
            coordTrans = ct;
            theGraphic.clearPoints();

            for (int loop = 0; loop < coordList.Count; loop++)
            {
                GSPoint ptt = (GSPoint)coordList[loop];
                ct.CoordinateToDevice(ref ptt);
                theGraphic.addPoint(ptt.iX, ptt.iY, false);
            }

            // The first two device points are read before the switch: the rectangle case uses them
            // as opposite corners, and symbol and text use the first one as the anchor.
            int x1 = theGraphic.Points(0).X;
            int y1 = theGraphic.Points(0).Y;
            int x2 = theGraphic.Points(1).X;
            int y2 = theGraphic.Points(1).Y;

            switch (graphicType)
            {
                case AbstractGSBase.GSGraphicTypes.gtLine:
                    theGraphic.drawLine(g, graphicTheme);
                    break;

                case AbstractGSBase.GSGraphicTypes.gtBuffer:
                    drawBuffer(g, ct);
                    break;

                case AbstractGSBase.GSGraphicTypes.gtCircle:
                    drawCircle(g, ct);
                    break;

                case AbstractGSBase.GSGraphicTypes.gtPolygon:
                    theGraphic.drawPolygon(g, graphicTheme);
                    break;

                case AbstractGSBase.GSGraphicTypes.gtRectangle:
                    // Width and height are the second point minus the first, so (10, 20) and (60,
                    // 50) give a 50 by 30 rectangle at (10, 20).
                    g.FillRectangle(graphicTheme.ThemeBrush, x1, y1, x2 - x1, y2 - y1);
                    g.DrawRectangle(graphicTheme.ThemePen, x1, y1, x2 - x1, y2 - y1);
                    break;

                case AbstractGSBase.GSGraphicTypes.gtSymbol:
                    theGraphic.drawSymbol(g, graphicTheme, x1, y1, 100);
                    break;

                case AbstractGSBase.GSGraphicTypes.gtText:
                    theGraphic.drawText(g, graphicTheme, backTheme, x1, y1, UserText, 100, 0);
                    break;
            }
            // The optional label is drawn after the shape, at the centroid of the coordinates, so
            // it lies on top.
            if (drawUserText)
                this.drawText(g, ct);

        }
        private void drawBuffer(Graphics g, CoordinateTransformer ct)
        {
            // This local geometry has the same name as the field, so the field userGeom is left
            // untouched.
            Geometry userGeom = new Geometry(3, 65535);

            userGeom.geometryType = Geometry.eGeometryTypes.gtLine;

            for (int loop = 0; loop < coordList.Count; loop++)
            {
                userGeom.AddCoordinate((GSPoint)coordList[loop]);
            }

            // The buffer is computed in map units from the original coordinates, then its outline
            // is converted point by point and drawn as a line with the graphic's theme.
            Geometry bufferGeom = userGeom.createBuffer(this.bufferDistance);

            theGraphic.clearPoints();

            for (int loop = 0; loop < bufferGeom.CoordinateCount; loop++)
            {
                GSPoint ptt = bufferGeom.Coordinates(loop);
                ct.CoordinateToDevice(ref ptt);
                theGraphic.addPoint(ptt.iX, ptt.iY, false);
            }

            theGraphic.drawLine(g, graphicTheme);
            theGraphic.clearPoints();

            for (int loop = 0; loop < userGeom.CoordinateCount; loop++)
            {
                GSPoint ptt = userGeom.Coordinates(loop);
                ct.CoordinateToDevice(ref ptt);
                theGraphic.addPoint(ptt.iX, ptt.iY, false);
            }
        }
        private void drawText(Graphics g, CoordinateTransformer ct)
        {
            // The centroid of the field userGeom, which addCoordinate fills, places the label; the
            // text is drawn with a default Theme over backTheme.
            GSPoint pt = userGeom.getCentroid();
            ct.CoordinateToDevice(ref pt);
            Theme blackTheme = new Theme();
            theGraphic.drawText(g, blackTheme, backTheme, pt.iX, pt.iY, UserText, 100, 0);
        }
        /// <summary>
        /// coordList[0] is the centre; the corners of the circle's box are Radius map units from it.
        /// </summary>
        private void drawCircle(Graphics g, CoordinateTransformer ct)
        {
            GSPoint ptC = (GSPoint)coordList[0];

            ct.CoordinateToDevice(ref ptC);

            // For a centre X, Y of (100, 100) and Radius 10, the corners are (90, 90) and (110,
            // 110), and each is then converted to device units.
            GSPoint ptU = new GSPoint(ptC.X - this.Radius, ptC.Y - this.Radius);

            GSPoint ptL = new GSPoint(ptC.X + this.Radius, ptC.Y + this.Radius);

            ct.CoordinateToDevice(ref ptU);
            ct.CoordinateToDevice(ref ptL);

            // ptL, which has the larger map Y, gives the top edge, and the height is ptU.iY -
            // ptL.iY, which is positive when device Y runs opposite to map Y.
            g.DrawEllipse(graphicTheme.ThemePen, ptU.iX, ptL.iY, ptL.iX - ptU.iX, ptU.iY - ptL.iY);


        }
    }
}
