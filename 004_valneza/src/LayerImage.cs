/*
 * Draws a raster image file onto map graphics, stretched to the device rectangle that two control
 * points tie to map coordinates. Each GSPoint pairs a pixel position (iX, iY) with a map position
 * (X, Y). getDestRect extrapolates from these points to the image's outer corners. When no control
 * points are set, it places the image at the current view on the first draw. Those values are
 * written back into ImagePoint1 and ImagePoint2, so later draws reuse them.
 */
using System;
using System.Drawing;
using GarsaLix;

namespace valneza
{
   public class LayerImage
   {
      protected CoordinateTransformer coordTrans;
      protected Graphics theGraphics;

      public GSPoint ImagePoint1;
      public GSPoint ImagePoint2;
      public string ImageFile = "";
      public string ImageVersion = "";

      public LayerImage()
      {
         ImagePoint1 = new GSPoint();
         ImagePoint2 = new GSPoint();
      }
      public void Assign(LayerImage img)
      {
         ImageFile = img.ImageFile;
         ImagePoint1 = img.ImagePoint1;
         ImagePoint2 = img.ImagePoint2;
      }
      /// <summary>
      /// Loads the file again on every call, so file changes show on the next draw. Any load or
      /// draw error is logged and gives false.
      /// </summary>
      public bool Draw(Graphics g,CoordinateTransformer ct)
      {
         try
         {
            theGraphics = g;
            coordTrans = ct;

            Image img = Image.FromFile(ImageFile);

            g.DrawImage(img,getDestRect(ct,img),0,0,img.Width,img.Height,GraphicsUnit.Pixel);

            img.Dispose();
            return true;
         }
         catch (System.Exception e)
         {
            GARLERALogger.LogError("LayerImage.Draw",e,"");
            return false;
         }
      }

      private Rectangle getDestRect(CoordinateTransformer trans,Image image)
      {
         try
         {
            // Both pixel X values zero means the image is unregistered. Point1 becomes the
            // bottom-left pixel (0, height) and point2 the top-right pixel (width, 0).
            if ((ImagePoint2.iX == 0) && (ImagePoint1.iX == 0))
            {
               ImagePoint2.iX = image.Width;
               ImagePoint1.iY = image.Height;

               double wDist = trans.RealView.X2-trans.RealView.X1;
               double hDist = trans.RealView.Y2-trans.RealView.Y1;

               double wRatio = wDist/image.Width;
               double hRatio = hDist/image.Height;

               ImagePoint1.X = trans.RealView.X1;
               ImagePoint1.Y = trans.RealView.Y1;

               // The smaller units-per-pixel ratio keeps the whole image inside the view. Example:
               // a view 1000×500 and an image 100×100 give ratios 10 and 5; 5 is used, so the
               // image spans 500×500 map units from X1, Y1.
               if (wRatio < hRatio)
               {
                  ImagePoint2.Y = trans.RealView.Y1+(image.Height*(wRatio));
                  ImagePoint2.X = trans.RealView.X1+(image.Width*(wRatio));
               }
               else
               {
                  ImagePoint2.Y = trans.RealView.Y1+(image.Height*(hRatio));
                  ImagePoint2.X = trans.RealView.X1+(image.Width*(hRatio));
               }

            }
            double pWidth = ImagePoint2.iX-ImagePoint1.iX;
            double dWidth = (ImagePoint2.X-ImagePoint1.X);
            // Pixel rows grow downward while map Y grows upward, so point1 must sit lower in the
            // image than point2 for the height to be positive.
            double pHeight = ImagePoint1.iY-ImagePoint2.iY;
            double dHeight = (ImagePoint2.Y-ImagePoint1.Y);

            // A zero or negative pixel span returns an empty rectangle, and nothing is drawn.
            if ((pWidth > 0) && (pHeight > 0))
            {
               GSPoint tp = new GSPoint();
               // Map X at pixel column 0 and map Y at pixel row 0, extrapolated at the control
               // points' scale, give the image's top-left corner.
               tp.X = ImagePoint1.X - ((dWidth/pWidth)*ImagePoint1.iX);
               tp.Y = ImagePoint2.Y+((dHeight/pHeight)*ImagePoint2.iY);

               trans.CoordinateToDevice(ref tp);

               GSPoint br = new GSPoint();
               // The same scale carried out to pixel (width, height) gives the bottom-right
               // corner.
               br.X = ImagePoint2.X+((dWidth/pWidth)*(image.Width-ImagePoint2.iX));
               br.Y = ImagePoint1.Y-((dHeight/pHeight)*(image.Height-ImagePoint1.iY));
               trans.CoordinateToDevice(ref br);

               return new Rectangle(tp.iX,tp.iY,(br.iX - tp.iX),(br.iY-tp.iY));
            }
            else
               return new Rectangle(0,0,0,0);
         }
         catch (System.Exception ex)
         {
            GARLERALogger.LogError("LayerImage.getDestRect",ex,"");
            return new Rectangle(0,0,0,0);
         }

      }

   }
}
