/*
 * Draws charts of attribute field values onto a Graphics surface. AbstractChart holds what charts
 * share: fields, themes, the chart and legend rectangles, legend entries and aggregate table
 * settings, plus save and load of its core settings. PieChart turns each selected, non-group field
 * into a slice sized by its share of chartTotal, then walks the fields again to label each slice
 * through the Labels collection passed to Draw. The caller sets chartTotal and ChartRectangle
 * before calling Draw.
 */
using System;
using System.Data.OleDb;
using System.Collections;
using System.Drawing;
using GarsaLix;

namespace valneza
{
    abstract public class AbstractChart: AbstractGSBase
    {
        protected int fieldCount;
        protected AttributeFields chartFields;
        protected Rectangle chartRectangle;
        protected Theme textTheme;
        public GSChartTypes ChartType;
        protected Rectangle legendRectangle;
        public Theme legendTextTheme;
        public Theme legendBoxTheme;
        protected Graphic theGraphic;
        public Theme backgroundTheme;
        public bool showLabels=true;
        public int defaultSize=20;
        public bool isScalable = true;
        public bool drawOnMap=true;
        public bool isMapInstance=true;
        public double referenceValue=1;
        /// <summary>
        /// Denominator of every slice angle. The slices close the full circle only when it equals
        /// the sum of the selected non-group values, and while it is 0 PieChart.Draw draws nothing.
        /// </summary>
        public double chartTotal=0;
        protected Labels labelColl;
        /// <summary>
        /// With the default format, 12.5 becomes "    12.500": right-aligned in 10 characters with
        /// 3 decimals. Slice labels trim that padding.
        /// </summary>
        public string numericFormat="{0, 10:f3}";
        public bool showLegend=false;
        protected ArrayList legendEntries;
        public double TextWidthFactor=11;
        public string aggregateConnection="";
        public string aggregateTableName="";
        protected GSTableTypes aggregateTableType=GSTableTypes.ttDBF;
        public string aggregateChildLink="";
        public string aggregateParentLink="";
        protected AbstractAttrTable aggregateTable=null;
        public AbstractChart()
        {
            chartFields=new AttributeFields();
            theGraphic=new Graphic(1);
            textTheme=new Theme();
            backgroundTheme=new Theme();
            legendTextTheme=new Theme();
            legendBoxTheme=new Theme();
            legendBoxTheme.ThemeBrush=Brushes.White;
            legendBoxTheme.ThemePen=Pens.Black;
            legendTextTheme.ThemeBrush=Brushes.Black;
            legendTextTheme.ThemePen=Pens.Black;
            legendTextTheme.StringFormat.Alignment=StringAlignment.Near;
            backgroundTheme.ThemeBrush=Brushes.White;
            textTheme.TextFont=new Font("Arial",8);
            textTheme.ThemeBrush=Brushes.Black;
            textTheme.StringFormat.Alignment=StringAlignment.Near;
            legendRectangle=new Rectangle();
            legendEntries=new System.Collections.ArrayList();
            legendEntries.Clear();
        }
        public AttributeFields Fields{get{return chartFields;}}
        public Theme TextTheme{get{return textTheme;}}
        // The main chart rectangle.
        public Rectangle ChartRectangle
        {
            get{return chartRectangle;}
            // The legend is placed only while legendRectangle is still unset, with left and width
            // both 0. It goes against the chart's right edge, half as wide and just as tall. A
            // chart of (10,10,100,80) gives a legend of (110,10,50,80), and later chart changes
            // leave an already set legend where it is.
            set
            {
                chartRectangle=value;
                if((legendRectangle.Left==0)&&(legendRectangle.Width==0))
                    legendRectangle=new Rectangle(value.Right,value.Top,(int)(value.Width*0.5),value.Height);
            }
        }
        // The chart legend rectangle.
        public Rectangle LegendRectangle
        {
            get{return legendRectangle;}
            set{legendRectangle=value;}
        }
        /// <summary>
        /// The size factor is 2·ln(100/scale), so a scale of 50 gives about 1.39 and a scale above
        /// 100 gives a negative factor. A scale of exactly 100 returns 1.
        /// </summary>
        public double viewScale(double scale)
        {
            if(scale==100) return 1;
            // Calculate scaling factor for fonts, symbols, etc.
            return System.Math.Log(100/scale)*2;
        }
        /// <summary>
        /// Reads the six values from the stream's current position, in the order saveToStream
        /// writes them, so both methods must change together. A failed read is passed to
        /// GARLERALogger.LogError and returns false, with the values read so far already changed.
        /// </summary>
        override public bool loadFromStream(System.IO.FileStream fs)
        {
            try
            {
                mgcReader=new System.IO.BinaryReader(fs);
                ChartType=(GSChartTypes)mgcReader.ReadInt32();
                fieldCount=mgcReader.ReadInt32();
                showLabels=mgcReader.ReadBoolean();
                defaultSize=mgcReader.ReadInt32();
                isScalable=mgcReader.ReadBoolean();
                referenceValue=mgcReader.ReadDouble();
                return true;
            }
            catch(Exception e)
            {
                GARLERALogger.LogError("AbstractChart.loadFromStream",e,"");
                return false;
            }
        }
        override public bool saveToStream(System.IO.FileStream fs)
        {
            try
            {
                mgcWriter=new System.IO.BinaryWriter(fs);
                mgcWriter.Write((int)ChartType);
                mgcWriter.Write(fieldCount);
                mgcWriter.Write(showLabels);
                mgcWriter.Write(defaultSize);
                mgcWriter.Write(isScalable);
                mgcWriter.Write(referenceValue);
                return true;
            }
            catch(Exception e)
            {
                GARLERALogger.LogError("AbstractChart.saveToStream",e,"");
                return false;
            }
        }
        public abstract bool Draw(Labels coll,Graphics g,double viewscale);
        public void clearLegend()
        {
            legendEntries.Clear();
        }
        public void AddLegendEntry(ChartLegendEntry entry)
        {
            legendEntries.Add(entry);
        }
        public GSTableTypes AggregateTableType
        {
            get{return aggregateTableType;}
            // Each assignment builds a new, empty table object of the chosen kind and drops the
            // previous one, even when the kind is unchanged. Until this setter runs,
            // aggregateTable stays null, although the type field starts as ttDBF.
            set
            {
                switch(value)
                {
                    case GSTableTypes.ttDBF:
                        aggregateTable=new DBFAttrTable();
                        break;
                    case GSTableTypes.ttMDB:
                        aggregateTable=new AccessAttrTable();
                        break;
                    case GSTableTypes.ttODBC:
                        aggregateTable=new ODBCAttrTable();
                        break;
                }
                aggregateTableType=value;
            }
        }
        public AbstractAttrTable AggregateTable{get{return aggregateTable;}}
        public void DrawLegend(Graphics g)
        {
            // The box is filled before its outline is drawn, so the fill leaves the outline whole.
            if(showLegend&&legendEntries.Count>0)
            {
                g.FillRectangle(legendBoxTheme.ThemeBrush,legendRectangle.Left,legendRectangle.Top,legendRectangle.Width,legendRectangle.Height);
                g.DrawRectangle(legendBoxTheme.ThemePen,legendRectangle.Left,legendRectangle.Top,legendRectangle.Width,legendRectangle.Height);
                // Entry i sits 5 pixels in from the left and (i+1)*20 pixels below the top, so
                // with a top of 100 the third entry is at 160. The box height is not checked.
                for(int i=0;i<legendEntries.Count;i++)
                {
                    ChartLegendEntry l=(ChartLegendEntry)legendEntries[i];
                    l.Draw(g,legendRectangle.Left+5,legendRectangle.Top+(i+1)*20,legendRectangle.Width,legendRectangle.Height,legendTextTheme);
                }
            }
        }
      
    }
    public class PieChart: AbstractChart
    {
        public PieChart()
        {
        }
        public override bool Draw(Labels coll,Graphics g,double viewscale)
        {
            labelColl=coll;
            try
            {
                if((chartTotal==0)||(chartRectangle.Width<10)||(chartRectangle.Height<10)) return false;
                DrawLegend(g);
                double lastFieldValue=0;
                for(int i=0;i<Fields.Count;i++)
                {
                    if((Fields.Items(i).Selected)&&(!Fields.Items(i).GroupField))
                    {
                        // A running sum lays the slices end to end. With values 30 and 70 and a
                        // total of 100, the first slice starts at 0° and spans 108°, and the
                        // second starts at 108° and spans 252°. The angles are passed negated, and
                        // the pie is inset 2 pixels on every side.
                        double newLastField=lastFieldValue+Convert.ToDouble(Fields.Items(i).FieldValue);
                        float newPieOffset=(float)(lastFieldValue/this.chartTotal*360);
                        float newPieSize=(float)(Convert.ToDouble(Fields.Items(i).FieldValue)/chartTotal*360);
                        if(newPieSize!=0)
                            theGraphic.drawPie(g,Fields.Items(i).Theme,chartRectangle.X+2,chartRectangle.Y+2,chartRectangle.Width-4,chartRectangle.Height-4,-newPieOffset,-newPieSize);
                        
                        lastFieldValue=newLastField;
                    }
                }
                drawLabels(g,viewscale);
                return true;
            }
            catch(Exception e)
            {
                GARLERALogger.LogError("PieChart.Draw",e,"");
                return false;
            }
        }
        /// <summary>
        /// Repeats the running-sum walk of Draw so each label's angles match its slice, and it
        /// skips zero-size slices the same way.
        /// </summary>
        private void drawLabels(Graphics g,double scale)
        {
            double lastFieldValue=0;
            if(showLabels)
            {
                for(int i=0;i<Fields.Count;i++)
                {
                    if((Fields.Items(i).Selected)&&(!Fields.Items(i).GroupField))
                    {
                        double newLastField=lastFieldValue+Convert.ToDouble(Fields.Items(i).FieldValue);
                        float newPieOffset=(float)(lastFieldValue/this.chartTotal*360);
                        float newPieSize=(float)(Convert.ToDouble(Fields.Items(i).FieldValue)/chartTotal*360);
                        if(newPieSize!=0)
                            drawSliceLabel(g,newPieOffset,newPieSize,i,scale);
                        
                        lastFieldValue=newLastField;
                    }
                }
            }
        }
        /// <summary>
        /// Anchors the label two-thirds of the way out from the centre along the slice's middle
        /// angle. Half the width is used as the radius on both axes, and the sine is subtracted
        /// because screen y grows downward. For a (0,0,90,90) rectangle and a slice from 0°
        /// spanning 90°, the middle is 45° and the offset is 21, so y is 24 and x is 66, or 71
        /// after the 5-pixel shift.
        /// </summary>
        private void drawSliceLabel(Graphics g,float startAngle,float sweepAngle,int i,double scale)
        {
            int x,y;
            double midAngle=Math.PI*(startAngle+sweepAngle/2)/180;
            double w2=this.chartRectangle.Width/2;
            y=chartRectangle.Y+(int)w2-(int)(w2*2/3*Math.Sin(midAngle));
            x=chartRectangle.X+(int)w2+(int)(w2*2/3*Math.Cos(midAngle));
            x+=5;
            System.Text.StringBuilder strb=new System.Text.StringBuilder();
            if(isMapInstance)
            {
                if(numericFormat.Length>0)
                    strb.Append(String.Format(this.numericFormat,Convert.ToDouble(Fields.Items(i).FieldValue)).Trim());
                else
                    strb.Append(Fields.Items(i).FieldValue.Trim());
            }
            else
            {
                strb.Append(Fields.Items(i).FieldLabel);
            }
            // This changes the shared textTheme, whose alignment stays Center after the call.
            textTheme.StringFormat.Alignment=StringAlignment.Center;
            // The box is TextWidthFactor pixels per character wide and 1.5 font sizes tall,
            // centred 10 pixels left of x. The text "12.500" at x 71 gives a 66-pixel box starting
            // at 28.
            Rectangle r=new Rectangle(x-(int)(strb.ToString().Trim().Length*TextWidthFactor/2)-10,y-(int)TextTheme.TextFont.Size,
                (int)(strb.ToString().Trim().Length* TextWidthFactor),(int)(TextTheme.TextFont.Size*1.5));
            x-=10;
            if(labelColl.Add(strb.ToString().Trim(),TextTheme,x,y,scale,0))
            {
                g.FillRectangle(this.backgroundTheme.ThemeBrush,r.Left,r.Top,r.Width,r.Height);
                g.DrawRectangle(this.backgroundTheme.ThemePen,r.Left,r.Top,r.Width,r.Height);
                theGraphic.drawText(g,textTheme,x,y-10,strb.ToString(),100);
            }
        }
    }
}
