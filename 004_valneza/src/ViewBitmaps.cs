/*
 * Owns the off-screen bitmaps behind a map view and the Graphics that draw on them. The paint
 * bitmap holds the finished map; the temp bitmap starts as a copy of it and is copied to the
 * device; the opaque bitmap holds a layer blended in with an opacity; the tracker bitmap is the
 * fourth. All four share one size and are rebuilt together by setupDevice. Between startPrinting
 * and endPrinting, getGraphics returns the printer's Graphics, the bitmaps take the printer's
 * size, and screen output from clearDisplay and paintControl is skipped. copyTempGraphics draws to
 * DeviceGraphics, which the caller sets.
 */
using System;
using System.Text;
using System.Drawing;

namespace valneza
{
    public class ViewBitmaps
    {
        private Bitmap paintBMP;
        private Bitmap tempBMP;
        private Bitmap opaqueBMP;
        private Bitmap trackerBMP;
        private int devW;
        private int devH;
        private int oldW;
        private int oldH;
        private bool printFlag;
        private double printScale;
        private int printOrientation;
        private bool isServer = true;

        private Graphics paintGraphics;
        private Graphics printGraphics;
        private Graphics trackerGraphics;
        private Graphics tempGraphics;
        private Graphics deviceGraphics;
        private Graphics opaqueGraphics;

        private Color transparentColour = Color.White;

        Theme backTheme = new Theme();

        public ViewBitmaps()
        {
            printFlag = false;
            // The bitmaps start at 800 by 600 until setupDevice or startPrinting gives another
            // size.
            devW = 800;
            devH = 600;
            printFlag = false;
            printScale = 1;
            printOrientation = 0;
            setupDevice(devW, devH);
            backTheme.ThemeBrush = Brushes.White;
        }

        public Theme BackgroundTheme
        {
            set
            {
                backTheme = value;
            }
        }
        public Color TransparentColour
        {
            get
            {
                return transparentColour;
            }
            set
            {
                transparentColour = value;
            }
        }
        public bool IsServer
        {
            get
            {
                return isServer;
            }
            set
            {
                isServer = value;
            }
        }
        /// <summary>
        /// A zero width or height is ignored, so the old bitmaps are kept. Every call disposes the
        /// old bitmaps and makes new ones, and their content is lost.
        /// </summary>
        public void setupDevice(int w, int h)
        {

            if (w != 0 && h != 0)
            {
                devW = w;
                devH = h;

                // Each Graphics is disposed before its bitmap, since it draws on that bitmap; the
                // null check on the bitmap covers the first call, when neither one exists yet.
                if (paintBMP != null) { paintGraphics.Dispose(); paintBMP.Dispose(); }
                paintBMP = null;
                paintBMP = new Bitmap(w, h);
                paintGraphics = Graphics.FromImage(paintBMP);

                if (tempBMP != null) { tempGraphics.Dispose(); tempBMP.Dispose(); }
                tempBMP = null;
                tempBMP = new Bitmap(w, h);
                tempGraphics = Graphics.FromImage(tempBMP);

                if (opaqueBMP != null) { opaqueGraphics.Dispose(); opaqueBMP.Dispose(); }
                opaqueBMP = null;
                opaqueBMP = new Bitmap(w, h);
                opaqueGraphics = Graphics.FromImage(opaqueBMP);

                if (trackerBMP != null) { trackerGraphics.Dispose(); trackerBMP.Dispose(); }
                trackerBMP = null;
                trackerBMP = new Bitmap(w, h);
                trackerGraphics = Graphics.FromImage(trackerBMP);
            }
        }
        public void setupClip(Graphics g, int l, int t, int r, int b)
        {
             // Edges are given as left, top, right, bottom: l = 10, t = 20, r = 110, b = 70 clips
             // to a 100 by 50 area at (10, 20).
             PointF loc = new PointF(l, t);
            SizeF size = new SizeF(r - l, b - t);
            RectangleF clip = new RectangleF(loc, size);
            g.SetClip(clip);
         }
        public void cancelClipping(Graphics g)
        {
            // Resets the clip to the full device size instead of removing it.
            g.SetClip(new RectangleF(0, 0, devW, devH));
        }

        public void startPrinting(Graphics g)
        {
            // The screen size is remembered for endPrinting, and the bitmaps are rebuilt at the
            // printer's visible size, truncated to whole units, which drops their contents.
            printFlag = true;
            oldW = devW;
            oldH = devH;
            printGraphics = g;
            setupDevice((int)g.VisibleClipBounds.Width, (int)g.VisibleClipBounds.Height);
        }
        public void endPrinting()
        {
            printFlag = false;
            // Restores the remembered screen size; the rebuilt bitmaps are blank, so the view
            // stays empty until it is drawn again.
            setupDevice(oldW, oldH);
        }
        public void clearPaintBitmap()
        {
            // Fills the whole paint bitmap with the background brush, which is white unless
            // BackgroundTheme has been set.
            paintGraphics.FillRectangle(backTheme.ThemeBrush, 0, 0, devW, devH);
        }
        public void clearDisplay()
        {
            // Nothing is cleared before DeviceGraphics is set or while printing; otherwise the
            // paint bitmap and the device both lose their clip and are filled with the background.
            if (DeviceGraphics != null)
            {
                if (!printFlag)
                {
                    this.cancelClipping(DeviceGraphics);
                    this.cancelClipping(this.getGraphics());
                    this.getGraphics().FillRectangle(backTheme.ThemeBrush, 0, 0, devW, devH);
                    DeviceGraphics.FillRectangle(backTheme.ThemeBrush, 0, 0, devW, devH);
                }
            }

        }
        public void drawFrame(Pen pen)
        {
            paintGraphics.DrawRectangle(pen, 0, 0, devW, devH);
        }
        public void paintControl(Graphics g, int l, int t)
        {
            if (g != null)
            {
                if (!printFlag)
                {
                    // The paint bitmap is drawn with its top-left corner at (l, t); nothing is
                    // drawn while printing or when g is null.
                    g.DrawImage(paintBMP, l, t);
                }
            }
        }

        public Graphics OpaqueGraphics
        {
            get
            {
                return opaqueGraphics;
            }
        }
        public Bitmap PaintBitmap
        {
            get
            {
                return paintBMP;
            }
        }
        public Bitmap TempBitmap
        {
            get
            {
                return tempBMP;
            }
        }
        public Graphics PaintGraphics
        {
            get
            {
                return paintGraphics;
            }
        }
        public Graphics DeviceGraphics
        {
            get
            {
                return deviceGraphics;
            }
            set
            {
                deviceGraphics = value;
            }
        }
        public Graphics TrackerGraphics
        {
            get
            {
                return trackerGraphics;
            }
        }
        public Graphics getGraphics()
        {
            // While printing, drawing goes straight to the printer's Graphics instead of the paint
            // bitmap.
            if (!printFlag)
                return paintGraphics;
            else
                return printGraphics;
        }

        public Graphics getTempGraphics()
        {
            return tempGraphics;
        }
        public void clearTempGraphics()
        {
            // A new Graphics is made on tempBMP, which is then overwritten with the current map,
            // so anything drawn on it afterwards lies over the map.
            tempGraphics = Graphics.FromImage(tempBMP);
            tempGraphics.DrawImage(paintBMP, 0, 0);
        }
        public void copyTempGraphics(Graphics g)
        {
            // The temp bitmap goes to DeviceGraphics at (0, 0), so DeviceGraphics must be set
            // first.
            deviceGraphics.DrawImage(tempBMP, 0, 0);
        }
        public void copyTrackerGraphics()
        {
            // Draws the current map over the tracker bitmap.
            trackerGraphics.DrawImage(paintBMP, 0, 0);
        }
        public void saveToFile(string file)
        {
            // Writes the paint bitmap as BMP; exceptions are not caught here, unlike in the other
            // save methods.
            paintBMP.Save(file, System.Drawing.Imaging.ImageFormat.Bmp);
        }
        public void saveToJPEG(string jpeg)
        {
            try
            {
                System.Drawing.Imaging.EncoderParameter encParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                System.Drawing.Imaging.ImageCodecInfo[] arrayICI = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    // Picks the first encoder whose description is JPEG in any letter case and
                    // saves at quality 100; if no encoder matches, nothing is written and nothing
                    // is logged.
                    if (arrayICI[x].FormatDescription.ToLower().CompareTo("jpeg") == 0)
                    {
                        //Set the JPEG quality level.
                        System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                        encoderParams.Param.SetValue(encParam, 0);

                        //Save the image as a JPEG file.
                        paintBMP.Save(jpeg, arrayICI[x], encoderParams);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("ViewBitmaps.saveToJPEG", ex, jpeg);
            }
        }
        /// <summary>
        /// Saves the current paint bitmap into a PNG file, making the white area transparent
        /// </summary>
        /// <param name="png"></param>
        public void saveToPNG(string png)
        {
            try
            {
                // a copy is made transparent: the map is still painted from paintBMP
                using (Bitmap copy = new Bitmap(paintBMP))
                {
                    copy.MakeTransparent(transparentColour);
                    copy.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("ViewBitmaps.saveToPNG", ex, png);
            }
        }
        /// <summary>
        /// Saves the contents of the TrackerBMP into a file in PNG format
        /// </summary>
        /// <param name="png"></param>
        public void saveTrackersToPNG(string png)
        {
            try
            {
                // Unlike saveToPNG, transparency is applied to trackerBMP itself, so it stays on
                // that bitmap after the save.
                trackerBMP.MakeTransparent(transparentColour);
                trackerBMP.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("ViewBitmaps.saveTrackersToPNG", ex, png);
            }
        }

        /// <summary>
        /// Saves the contents of the TrackersBMP into a file in JPEG format
        /// </summary>
        /// <param name="jpeg"></param>
        public void saveTrackersToJPEG(string jpeg)
        {
            try
            {

                System.Drawing.Imaging.EncoderParameter encParam =
                   new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
                System.Drawing.Imaging.ImageCodecInfo[] arrayICI = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                for (int x = 0; x < arrayICI.Length; x++)
                {
                    // Uses the same encoder search and quality as saveToJPEG, applied to the
                    // tracker bitmap.
                    if (arrayICI[x].FormatDescription.ToLower().CompareTo("jpeg") == 0)
                    {
                        //Set the JPEG quality level.
                        System.Drawing.Imaging.EncoderParameters encoderParams = new System.Drawing.Imaging.EncoderParameters(1);
                        encoderParams.Param.SetValue(encParam, 0);

                        //Save the image as a JPEG file.
                        trackerBMP.Save(jpeg, arrayICI[x], encoderParams);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("ViewBitmaps.saveTrackersToJPEG", ex, jpeg);
            }

        }

        public void clearOpaque()
        {
            // Clears to pure white, the colour copyOpaqueGraphics skips, so pixels left untouched
            // leave the map unchanged.
            opaqueGraphics.FillRectangle(new SolidBrush(Color.White), 0, 0, devW, devH);
        }
        public void copyOpaqueGraphics(double opacity)
        {
            // opacity weights the opaque layer and 1 - opacity weights the map; it should lie
            // between 0 and 1, because channel values outside 0..255 make Color.FromArgb throw.
            double OpacityAgainst = 1.0 - opacity;
            double OpacityOpaque = opacity;

            // Only the visible clip area of the current target Graphics is blended, pixel by pixel
            // with GetPixel and SetPixel.
            Rectangle r = new Rectangle((int)this.getGraphics().VisibleClipBounds.Left,
                (int)this.getGraphics().VisibleClipBounds.Top,
                (int)this.getGraphics().VisibleClipBounds.Width,
                (int)this.getGraphics().VisibleClipBounds.Height);

            for (int x = r.Left; x < r.Left + r.Width; x++)
            {

                for (int y = r.Top; y < r.Top + r.Height; y++)
                {
                    // Only a layer pixel equal to opaque white is skipped; a fully transparent
                    // pixel, as on a bitmap never cleared, still blends in as black because only
                    // R, G and B are used.
                    Color AgainstColor = paintBMP.GetPixel(x, y);
                    Color OpaqueColor = opaqueBMP.GetPixel(x, y);

                    //ignore white pixels (transparancy)
                    if (OpaqueColor ==
                        Color.FromArgb(255, 255, 255))
                    {
                        continue;
                    }

                    //Calculate values between against image and opaque image

                    int ValR = (int)((AgainstColor.R *
                        OpacityAgainst) + (OpaqueColor.R *
                        OpacityOpaque));
                    int ValG = (int)((AgainstColor.G *
                        OpacityAgainst) + (OpaqueColor.G *
                        OpacityOpaque));
                    int ValB = (int)((AgainstColor.B *
                        OpacityAgainst) + (OpaqueColor.B *
                        OpacityOpaque));

                    // Worked case: opacity 0.25, map red 200 and layer red 40 give 200 * 0.75 + 40
                    // * 0.25 = 160, and the result is written back with full alpha.
                    paintBMP.SetPixel(x, y, Color.FromArgb(ValR, ValG, ValB));
                }
            }
        }
    }
}
