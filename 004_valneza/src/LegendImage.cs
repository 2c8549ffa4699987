/*
 * Renders a map legend into an offscreen bitmap. The legend holds a caption and, for each visible
 * layer marked ShowInLegend, its name, value-theme labels and non-group chart field labels, each
 * beside a small swatch. PaintControl walks the layers twice, resetting currentY between passes.
 * addLayer writes the text and drawThemeGraphic draws the swatches. Both passes advance currentY
 * by itemYSpacing for the same rows, so labels and swatches line up. Populate must supply the map
 * before drawing; Draw paints paintBMP, and saveToFile writes it out.
 */
namespace valneza
{
   using System;
   using System.Drawing;
   using System.Windows.Forms;
   using System.Drawing.Imaging;
   using System.Drawing.Drawing2D;
   using GarsaLix;

   public class LegendImage
   {
      /// <summary>
      /// Set by Populate; while it is null, PaintControl draws only nothing.
      /// </summary>
      private MapView mapView;
      /// <summary>
      /// Surface chosen by PaintControl and shared by all the private drawing helpers.
      /// </summary>
      private Graphics theGraphics;
      public int lWidth = 200;
      public int lHeight = 800;
      public int majorW = 25;
      public int majorH = 15;
      public int minorW = 16;
      public int minorH = 12;
      public int topOffset = 20;
      /// <summary>
      /// Running vertical cursor in pixels, advanced one itemYSpacing per legend row.
      /// </summary>
      public int currentY;
      public int itemYSpacing = 30;
      /// <summary>
      /// Swatch box set by drawThemeGraphic and read by the drawPolygon, drawLine, drawSymbol and
      /// drawOperational helpers.
      /// </summary>
      private Rectangle graphicRect;
      /// <summary>
      /// Offscreen bitmap owned here; setupSize replaces it together with paintGraphics.
      /// </summary>
      private Bitmap paintBMP;
      private Graphics paintGraphics;
      public Theme majorTextTheme;
      public Theme subTextTheme;
      public Theme captionTextTheme;
      public Theme backgroundTheme;
      public string MainCaption = "Legend";
      private string googleImage = "";
      private string userImage = "";

      public LegendImage(string googleimg, string userimg)
      {
         googleImage = googleimg;
         userImage = userimg;
         graphicRect = new Rectangle();
         majorTextTheme = new Theme();
         subTextTheme = new Theme();

         gsGlobals.populateSVGColours();

         subTextTheme.ThemeBrush = new SolidBrush(Color.Black);
         subTextTheme.StringFormat.Alignment = StringAlignment.Near;

         captionTextTheme = new Theme();
         captionTextTheme.TextFont = new Font("Arial",11,FontStyle.Bold);

         backgroundTheme = new Theme();

         // Starts the bitmap at 800×1024, which overrides the 200×800 field defaults.
         setupSize(800,1024,0);
      }

      /// <summary>
      /// A zero or negative width or height leaves the bitmap and sizes unchanged. Example:
      /// setupSize(800, 1024, 20) sets graphicRect to (0, 20, 800, 1004).
      /// </summary>
      public void setupSize(int w,int h,int top)
      {
         if ((w>0) && (h>0))
         {
            // The old Graphics and bitmap are released before replacement, because paintGraphics
            // draws on the old bitmap.
            if (paintBMP != null) { paintGraphics.Dispose(); paintBMP.Dispose(); }
            paintBMP = new Bitmap(w,h);
            lWidth = w;
            lHeight = h;
            paintGraphics = Graphics.FromImage(paintBMP);
            graphicRect = new Rectangle(0,top,w,h-top);
         }
      }

      public int Width
      {
         get
         {
            return lWidth;
         }
      }
      public int Height
      {
         get
         {
            return lHeight;
         }
      }

      public void Populate(MapView map)
      {
         mapView = map;
      }

      /// <summary>
      /// Sizes come from paintBMP even when g is another surface. The border is inset by one pixel
      /// so it stays inside the area.
      /// </summary>
      public void Clear(Graphics g)
      {
         g.FillRectangle(backgroundTheme.ThemeBrush,0,0,paintBMP.Width,paintBMP.Height);
         g.DrawRectangle(backgroundTheme.ThemePen,1,1,paintBMP.Width-2,paintBMP.Height-2);
      }

      /// <summary>
      /// Looks for the encoder whose format description is "png", case-insensitively, and saves at
      /// quality 100. It returns false if no such encoder exists or if saving throws.
      /// </summary>
      public bool saveToFile(string fn)
      {
         try
         {
            EncoderParameter ep = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality,100L);
            foreach (ImageCodecInfo ic in ImageCodecInfo.GetImageEncoders()){
               if (ic.FormatDescription.ToLower().CompareTo("png") == 0)
               {
                  EncoderParameters ePars = new EncoderParameters(1);
                  ePars.Param.SetValue(ep,0);
                  paintBMP.Save(fn,ic,ePars);
                  return true;
               }
            }
            return false;
         }
         catch (System.Exception e)
         {
            GARLERALogger.LogError("LegendImage.saveToFile",e,fn);
            return false;
         }
      }

      /// <summary>
      /// Layers without value themes get indent 30 and their name at x 40. Layers with value themes
      /// get indent 5, name at x 15, and a row 5 pixels lower. Polygon shapefile names sit 2 pixels
      /// below the row, others 3 above.
      /// </summary>
      private void addLayer(int index)
      {
         try
         {
            majorTextTheme.StringFormat.Alignment = StringAlignment.Near;
            int indent = 30;
            if (mapView.Layers.Items(index).Themes.ValueThemeCount == 0)
               indent = 30;
            else
               indent = 5;

            int y = currentY;
            // The cursor moves on before the items, so the first theme label lands one row below
            // the layer name.
            currentY+=itemYSpacing;
            if (mapView.Layers.Items(index).Themes.ValueThemeCount > 0)
               y+=5;

            Graphic aGraphic = new Graphic(1);
            if ((mapView.Layers.Items(index).LayerType == AbstractGSBase.GSLayerTypes.ltShapefile) && (mapView.Layers.Items(index).VectorSource.FeatureType() == (int)Geometry.eGeometryTypes.gtPolygon))
               aGraphic.drawText(theGraphics,majorTextTheme,indent+10,y+2,mapView.Layers.Items(index).LayerName,100);
            else
               aGraphic.drawText(theGraphics,majorTextTheme,indent+10,y-3,mapView.Layers.Items(index).LayerName,100);

            for (int i = 0;i<mapView.Layers.Items(index).Themes.ValueThemeCount;i++)
            {
               subTextTheme.TextFont = new Font("Arial",10,FontStyle.Regular);

               // 5 + 25 + 25 gives 55, so theme labels start at x 80 and chart field labels at x
               // 65.
               indent=5+majorW+25;
               y = currentY;
               aGraphic.drawText(theGraphics,subTextTheme,indent+25,y-3,mapView.Layers.Items(index).Themes.ValueItems(i).ThemeLabel,100);
               currentY+=itemYSpacing;
            }

            for (int i=0;i<mapView.Layers.Items(index).AttributeTable.Chart.Fields.Count;i++)
            {
               // Group fields are skipped here and in PaintControl's second pass, keeping row
               // counts equal.
               if (mapView.Layers.Items(index).AttributeTable.Chart.Fields.Items(i).GroupField == false)
               {
                  subTextTheme.TextFont = new Font("Arial",10,FontStyle.Regular);

                  indent=5+majorW+25;
                  y = currentY;
                  aGraphic.drawText (theGraphics, subTextTheme, indent+10, y-3, mapView.Layers.Items(index).AttributeTable.Chart.Fields.Items(i).FieldLabel, 100);
                  currentY+=itemYSpacing;
               }
            }
         }
         catch (System.Exception e)
         {
            GARLERALogger.LogError("LegendImage.addLayer",e,"");
         }
      }

      private void drawPolygon(Theme theme)
      {
         theGraphics.DrawRectangle(theme.ThemePen,graphicRect.Left,graphicRect.Top,graphicRect.Width,graphicRect.Height);
         theGraphics.FillRectangle(theme.ThemeBrush,graphicRect.Left,graphicRect.Top,graphicRect.Width,graphicRect.Height);
      }

      /// <summary>
      /// Draws a default-themed box one pixel above and three pixels taller than graphicRect, with
      /// descr centred across it. For a minor box at (55, y, 16, 12), the text goes to x 63, y−4.
      /// </summary>
      private void drawOperational(string descr)
      {
         Theme boxTheme = new Theme();
         theGraphics.DrawRectangle(boxTheme.ThemePen,graphicRect.Left,graphicRect.Top-1,graphicRect.Width,graphicRect.Height+3);
         theGraphics.FillRectangle(boxTheme.ThemeBrush,graphicRect.Left,graphicRect.Top-1,graphicRect.Width,graphicRect.Height+3);

         Theme textTheme = new Theme();
         Graphic aGraphic = new Graphic(1);
         aGraphic.drawText(theGraphics,textTheme,(graphicRect.Left + (graphicRect.Width)/2),(graphicRect.Top-((graphicRect.Height)/2))+2,descr,100);
      }

      private void drawSymbol(Theme theme)
      {
         Graphic aGraphic = new Graphic(1);
         // The symbol is anchored at the box's horizontal centre and bottom edge.
         aGraphic.drawSymbol(theGraphics,theme,(graphicRect.Left + (graphicRect.Width)/2),graphicRect.Top+graphicRect.Height,100);
      }

      private void drawLine(Theme theme)
      {
         // Zigzag through four points: top-left, bottom at one third, top at two thirds,
         // bottom-right. Example: left 55 and width 16 give j = 60 and k = 65 by integer division.
         int j = (graphicRect.Width/3)+graphicRect.Left;
         int k = (2*graphicRect.Width/3)+graphicRect.Left;

         Graphic lineGraphic = new Graphic(4);
         lineGraphic.addPoint(graphicRect.Left,graphicRect.Top,true);
         lineGraphic.addPoint(j,graphicRect.Bottom,true);
         lineGraphic.addPoint(k,graphicRect.Top,true);
         lineGraphic.addPoint(graphicRect.Right,graphicRect.Bottom,true);
         lineGraphic.drawLine(theGraphics,theme);
      }

      /// <summary>
      /// Fills the bitmap, then Clear fills it again and adds the border before the legend content
      /// is painted.
      /// </summary>
      public void Draw()
      {
         paintGraphics.FillRectangle(backgroundTheme.ThemeBrush,0,0,paintBMP.Width,paintBMP.Height);
         Clear(paintGraphics);
         PaintControl(paintGraphics);
      }

      /// <summary>
      /// Draws onto whatever surface is passed and keeps it in theGraphics for the helpers.
      /// </summary>
      public void PaintControl(Graphics g)
      {
         theGraphics = g;
         if (mapView == null)
            return;
         captionTextTheme.ThemeBrush = Brushes.Black;

         Graphic aGraphic = new Graphic(1);
         // Centre of the legend's width, whatever rectangle the last drawThemeGraphic call left.
         int legendCenter = lWidth/2;
         captionTextTheme.StringFormat.Alignment = StringAlignment.Center;
         aGraphic.drawText(theGraphics,captionTextTheme,legendCenter,topOffset/2,MainCaption,100);

         // Rows begin one spacing below topOffset; with the defaults, the first row is at y 50.
         currentY = topOffset;
         currentY+=itemYSpacing;

         for (int i = 0;i<mapView.Layers.Count; i++)
         {
            if ((mapView.Layers.Items(i).isLayerVisible(mapView.Layout.Transformer)) && (mapView.Layers.Items(i).ShowInLegend == true))
               addLayer(i);
         }

         // Reset so the swatch pass revisits exactly the rows the text pass used.
         currentY = topOffset;
         currentY+=itemYSpacing;

         for (int i = 0;i<mapView.Layers.Count; i++)
         {
            if ((mapView.Layers.Items(i).isLayerVisible(mapView.Layout.Transformer)) && (mapView.Layers.Items(i).ShowInLegend == true))
            {
               if ((mapView.Layers.Items(i).Themes.ValueThemeCount == 0) && (mapView.Layers.Items(i).LayerType == AbstractGSBase.GSLayerTypes.ltShapefile))
               {
                  // A shapefile without value themes gets one major swatch, from the theme chosen
                  // for the current map scale.
                  drawThemeGraphic(mapView.Layers.Items(i).Themes.getThemeByScale(mapView.Layout.Transformer.getCurrentScale(4)),0,mapView.Layers.Items(i).GraphicType);
               }
               if (mapView.Layers.Items(i).LayerType == AbstractGSBase.GSLayerTypes.ltGoogleMaps)
               {
                  // The icon file is loaded on every paint and disposed right after drawing.
                  Bitmap b = new Bitmap(this.googleImage);
                  theGraphics.DrawImage(b,2,currentY);
                  b.Dispose();
               }
               if (mapView.Layers.Items(i).LayerType == AbstractGSBase.GSLayerTypes.ltUserLayer)
               {
                  Bitmap b = new Bitmap(this.userImage);
                  theGraphics.DrawImage(b,7,currentY-2);
                  b.Dispose();
               }
               // Advances once per layer whether or not a swatch was drawn, matching addLayer's
               // layer row.
               currentY+=itemYSpacing;

               for (int cindex = 0;cindex<mapView.Layers.Items(i).Themes.ValueThemeCount;cindex++)
               {
                  drawThemeGraphic(mapView.Layers.Items(i).Themes.ValueItems(cindex),1,mapView.Layers.Items(i).GraphicType);
                  currentY+=itemYSpacing;
               }
               for (int cindex=0;cindex<mapView.Layers.Items(i).AttributeTable.Chart.Fields.Count;cindex++)
               {
                  if (mapView.Layers.Items(i).AttributeTable.Chart.Fields.Items(cindex).GroupField == false)
                  {
                     // Chart fields are always shown as filled boxes, whatever the layer's graphic
                     // type.
                     drawThemeGraphic (mapView.Layers.Items(i).AttributeTable.Chart.Fields.Items(cindex).Theme,1,AbstractGSBase.GSGraphicTypes.gtPolygon);
                     currentY+=itemYSpacing;
                  }

               }
            }
         }
      }

      /// <summary>
      /// Indent 0 gives a 25×15 major box at x 5. Indent 1 gives a 16×12 box at x 5 + 2 × 25 = 55,
      /// two pixels lower. Graphic types not listed draw nothing but still move graphicRect.
      /// </summary>
      private void drawThemeGraphic(Theme t,int indent,AbstractGSBase.GSGraphicTypes gtype)
      {
         if (indent == 0)
            graphicRect = new Rectangle(5,currentY,majorW,majorH);
         else
            graphicRect = new Rectangle(5+(indent+1)*majorW,currentY+2,minorW,minorH);

         switch (gtype)
         {
            case  AbstractGSBase.GSGraphicTypes.gtImage:
            {
               // Image layers show a fixed black-and-white hatch and ignore the theme passed in.
               Theme hatched1 = new Theme();
               hatched1.ThemeBrush = new HatchBrush(HatchStyle.BackwardDiagonal,Color.Black,Color.White);
               drawPolygon(hatched1);
               break;
            }
            case  AbstractGSBase.GSGraphicTypes.gtSymbol:
               drawSymbol(t);
               break;
            case  AbstractGSBase.GSGraphicTypes.gtPolygon:
               drawPolygon(t);
               break;
            case AbstractGSBase.GSGraphicTypes.gtLine:
               drawLine(t);
               break;
            case AbstractGSBase.GSGraphicTypes.gtZone:
               drawOperational("Z");
               break;
            case AbstractGSBase.GSGraphicTypes.gtTracker:
               drawOperational("T");
               break;
            default :
               break;
         }
      }

   }
}
