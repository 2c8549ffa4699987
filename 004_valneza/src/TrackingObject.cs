/*
 * Keeps a moving object's ordered list of timestamped positions and its attribute fields, and
 * draws them onto a Graphics surface through a CoordinateTransformer. The last position added is
 * treated as the current one. Draw puts the theme symbol there, stacks one label per data field
 * below it, and can then call drawHistory. drawHistory walks pairs of consecutive positions from
 * newest to oldest. It draws each segment that overlaps the time window Draw last stored, cutting
 * segment ends at the window bounds by linear interpolation on time. Drawing errors are logged,
 * not thrown.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;

namespace valneza
{
	public class TrackingObject
	{
		public int PenColour;

        private Theme trackerTheme;
        public int metaID = 0;
        public string trackerKey = "";
        public string trackerTable = "";
        public string trackerKeyfield = "";

        public int historyCount = 5;                    // the number of last positions to track
        public int historyLineWidth = 1;                // Width of the history trail line
        public int historyLineColour = 255;             // Colour of the history trail line
        public int showLabels = 1;                      // wether or not to show data field labels

        private ArrayList coordList;
        private ArrayList dataFields;                   // list of attribute fields for data fields

        private DateTime tStart, tEnd;                  // start and end time

		public TrackingObject()
		{
            trackerTheme = new Theme();
            coordList = new ArrayList();
            dataFields = new ArrayList();
        }

        /// <summary>
        /// Replaces this object's positions and data fields with those of obj and takes its key,
        /// key field and table. The theme is passed through Theme.Assign into this object's
        /// existing theme rather than sharing obj's reference. metaID, PenColour, showLabels and
        /// the history settings keep their current values.
        /// </summary>
        public void Assign(TrackingObject obj)
        {
            this.clearCoordinates();
            this.clearDataFields();
            for (int i = 0; i < obj.CoordinateCount; i++)
            {
                this.addCoordinate(obj.Coordinate(i));
            }
            for (int i = 0; i < obj.dataFields.Count; i++)
            {
                this.addDataField(obj.DataFields(i));
            }
            this.trackerKey = obj.trackerKey;
            this.trackerKeyfield = obj.trackerKeyfield;
            this.trackerTable = obj.trackerTable;

            this.TrackerTheme.Assign(obj.TrackerTheme);
        }

        public void clearCoordinates()
        {
            coordList.Clear();
        }

        public void addCoordinate(GSPoint c)
        {
            coordList.Add(c);
        }

        public Theme TrackerTheme
        {
            get
            {
                return trackerTheme;
            }

            set
            {
                trackerTheme = value;
            }
        }

        public int CoordinateCount
        {
            get
            {
                return coordList.Count;
            }
        }
        
        public GSPoint Coordinate(int index)
        {
            return (GSPoint)coordList[index];
        }

        /// <summary>
        /// Returns the newest position, the last one added; on an empty list it returns a new
        /// default GSPoint instead of throwing.
        /// </summary>
        public GSPoint Coordinate()
        {
            if (coordList.Count > 0) return (GSPoint)coordList[coordList.Count - 1];
            else return new GSPoint();
        }

        public void clearDataFields()
        {
            dataFields.Clear();
        }

        public int DataFieldCount
        {
            get
            {
                return dataFields.Count;
            }
        }

        public AttributeField DataFields(int index)
        {
            return (AttributeField) dataFields[index];
        }

        public void addDataField(AttributeField field)
        {
            dataFields.Add(field);
        }

        /// <summary>
        /// index must be a valid data-field position, since the ArrayList indexer throws otherwise.
        /// </summary>
        public void updateFieldValue(int index, string value)
        {
            ((AttributeField)dataFields[index]).FieldValue = value;
        }

        /// <summary>
        /// Draws the symbol at the newest stored coordinate, then one label per data field, then the
        /// trail if asked. The time window is kept in fields because drawHistory reads it from
        /// there. Any failure is logged and the drawing is left partly done.
        /// </summary>
        public void Draw(Graphics g, CoordinateTransformer ct, bool history, DateTime tstart, DateTime tend)
        {
            try
            {
                tStart = tstart;
                tEnd = tend;

                Graphic graph = new Graphic(1);

                // With no positions nothing is drawn, not even the trail, though the time window
                // above has already been stored.
                if (this.CoordinateCount == 0)
                {
                    return;
                }
                // the newest position
                GSPoint c = Coordinate();
                // c is passed by ref so it comes back holding the device position that is read
                // below as iX and iY.
                ct.CoordinateToDevice(ref c);

                // draw symbol at coordinate
                graph.drawSymbol(g, trackerTheme, c.iX, c.iY, ct.CurrentViewPercentage);

                if (showLabels == 1)
                {
                    for (int i = 0; i < this.DataFieldCount; i++)
                    {
                        // Labels are centred on the symbol's x and stacked 20 pixels apart below
                        // it: field 0 at iY+20, field 1 at iY+40.
                        int x = c.iX;
                        int y = c.iY + (i + 1) * 20;

                        Theme textTheme = new Theme();
                        textTheme.TextFont = new Font("Arial", 10);
                        textTheme.ThemeBrush = Brushes.Black;
                        textTheme.StringFormat.Alignment = StringAlignment.Center;

                        Theme textBoxTheme = new Theme();
                        textBoxTheme.ThemeBrush = Brushes.Yellow;
                        textBoxTheme.ThemePen = Pens.Yellow;

                        StringBuilder sb = new StringBuilder();
                        // An empty label gives just the value; otherwise the text is "label:
                        // value".
                        if (this.DataFields(i).FieldLabel.Length > 0)
                        {
                            sb.Append(this.DataFields(i).FieldLabel);
                            sb.Append(": ");
                        }
                        sb.Append(this.DataFields(i).FieldValue);

                        // draw the text
                        graph.drawText(g, textTheme, textBoxTheme, x, y, sb.ToString(), 100, 0);
                    }
                }

                if (history)
                {
                    this.drawHistory(g, ct);
                }
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("TrackingObject.Draw", ex, "");
            }
        }

        /// <summary>
        /// Returns the fraction of the way from t1 to t2 at which t3 lies, computed on ticks as
        /// (t3-t1)/(t2-t1). With t1=0, t2=10 and t3=4 ticks it gives 0.4. When t1 equals t2 it
        /// returns 0 to avoid dividing by zero, placing the point at t1.
        /// </summary>
        private double timeFactor(DateTime t1, DateTime t2, DateTime t3)
        {
            double dt1 = t2.Ticks - t1.Ticks;
            double dt2 = t3.Ticks - t1.Ticks;
            if (dt1 != 0)
                return dt2 / dt1;

            return 0;
        }

        /// <summary>
        /// Reads tStart and tEnd as last stored by Draw; before any Draw they hold default DateTime
        /// values. Each drawn segment gets its own Theme, pen and Graphic.
        /// </summary>
        public void drawHistory(Graphics g, CoordinateTransformer ct)
        {
            try
            {
                // for each location in the history draw a line segment
                for (int i = coordList.Count - 1; i > 0; i--)
                {
                    // p1 is the later list entry and p2 the one before it, so pairs are visited
                    // newest first.
                    bool draw = false;
                    GSPoint p1 = (GSPoint)coordList[i];
                    GSPoint p2 = (GSPoint)coordList[i - 1];

                    GSPoint cp1 = new GSPoint();
                    GSPoint cp2 = new GSPoint();

                    // A segment lying wholly before tStart or wholly after tEnd is skipped.
                    if (p1.cTime < tStart && p2.cTime < tStart)
                        draw = false;
                    else
                    if (p1.cTime > tEnd && p2.cTime > tEnd)
                        draw = false;
                    else
                    {
                        double factor;
                        // Here the window lies inside the segment, so both ends are moved. With
                        // p1.X=100, p2.X=200 and a factor of 0.4 at tStart, cp1.X becomes 140; cp2
                        // is found the same way at tEnd.
                        if (p1.cTime <= tStart && p2.cTime >= tEnd)
                        {
                            // both
                            draw = true;
                            factor = timeFactor(p1.cTime, p2.cTime, tStart);
                            cp1.X = (p2.X - p1.X) * factor + p1.X;
                            cp1.Y = (p2.Y - p1.Y) * factor + p1.Y;

                            factor = timeFactor(p1.cTime, p2.cTime, tEnd);
                            cp2.X = (p2.X - p1.X) * factor + p1.X;
                            cp2.Y = (p2.Y - p1.Y) * factor + p1.Y;
                        }
                        else
                            if (p1.cTime >= tStart && p2.cTime <= tEnd)
                        {
                            // none
                            draw = true;
                            // The segment lies within the window, so its stored points are used
                            // unchanged.
                            cp1 = p1;
                            cp2 = p2;
                        }
                        else
                                if (p1.cTime >= tStart && p2.cTime >= tEnd)
                        {
                            draw = true;
                            cp1 = p1;
                            // Only the p2 end is cut, at tEnd, while cp1 stays at p1.
                            factor = timeFactor(p1.cTime, p2.cTime, tEnd);
                            cp2.X = (p2.X - p1.X) * factor + p1.X;
                            cp2.Y = (p2.Y - p1.Y) * factor + p1.Y;
                        }
                    }

                    if (draw)
                    {
                        Theme t = new Theme();
                        t.ThemePen = new Pen(Theme.getColor(this.historyLineColour), this.historyLineWidth);

                        Graphic gr = new Graphic(2);

                        gr.clearPoints();
                        // Each end is mapped to device pixels separately with CoordinateToDevX and
                        // CoordinateToDevY before the two-point line is drawn.
                        int x = ct.CoordinateToDevX(cp1.X);
                        int y = ct.CoordinateToDevY(cp1.Y);
                        gr.addPoint(x, y, false);
                        x = ct.CoordinateToDevX(cp2.X);
                        y = ct.CoordinateToDevY(cp2.Y);
                        gr.addPoint(x, y, false);
                        gr.drawLine(g, t);
                    }
                }
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("TrackingObject.drawHistory", ex, "");
            }
        }//drawHistory
	}//TrackingObject
}//valneza
