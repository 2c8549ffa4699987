/*
 * Draws a map scale bar into an off-screen bitmap and can save it as a JPEG. Setting View derives
 * a round distance per division from the map's view width and the map frame's width in device
 * pixels; Draw then paints alternating black and white cells with kilometre labels. Draw does
 * nothing until setupDimensions has created a Graphics object. View uses the current rectangle
 * width, so the size should be set first.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using GarsaLix;

namespace valneza
{
	public class ScaleBar
	{
		private Rectangle sbRectangle;
		private Bitmap scaleBMP;
		Graphics scaleGraphics;
		private MapView mapView = null;
		double viewWidth = 0;
		double scaleBarIncrement = 0;
		double unitSize = 0;
		int numDivisions = 0;
		public ScaleBar()
		{
			SBRectangle = new Rectangle(0,0,300,40);
		}
		/// <summary>
		/// Replaces the bitmap but not scaleGraphics; Draw creates a new Graphics from the current
		/// bitmap every time it runs.
		/// </summary>
		public Rectangle SBRectangle
		{
			set
			{
				sbRectangle = value;
				scaleBMP = new Bitmap(sbRectangle.Width, sbRectangle.Height);
			}
		}
		public void setupDimensions(int w, int h)
		{
			sbRectangle = new Rectangle(0,0,w,h);
			scaleBMP = new Bitmap(sbRectangle.Width, sbRectangle.Height);
			scaleGraphics = Graphics.FromImage(scaleBMP);
		}

		public MapView View
		{
			set
			{
				mapView = value;
				try
				{
					// For example, a view width of 25000 rounds log10 up to 4, so the increment is
					// 10000; with a 500-pixel frame, res is 50 units per pixel and a cell is 200
					// pixels wide. Only one cell fits in 300 pixels, so the increment drops to
					// 1000, giving 20-pixel cells and 15 divisions. Any exception is ignored.
					viewWidth = mapView.Layout.Transformer.getViewWidth();
					double exponent = Math.Round(Math.Log10(viewWidth),0);
					double res = viewWidth/(mapView.Layout.MapFrame.DeviceRectangle.Right - mapView.Layout.MapFrame.DeviceRectangle.Left);
					scaleBarIncrement = Math.Pow(10.0,exponent);
					unitSize = scaleBarIncrement/res;
					numDivisions = (int)(sbRectangle.Width/unitSize);
					if(numDivisions < 2)
					{
						scaleBarIncrement /= 10;
						unitSize = scaleBarIncrement/res;
						numDivisions = (int)(sbRectangle.Width/unitSize);
					}
				}
				catch(Exception)
				{
				}
			}
		}
	/// <summary>
	/// Saves through the encoder whose FormatDescription is "jpeg" in any case, at quality 100, and
	/// returns false if no such encoder exists.
	/// </summary>
	public bool saveToFile(string file)
	{
		try
		{
		EncoderParameter ep = new EncoderParameter(Encoder.Quality,100L);
		foreach(ImageCodecInfo ici in ImageCodecInfo.GetImageEncoders())
		{
			if(ici.FormatDescription.ToLower().CompareTo("jpeg")==0)
			{
				EncoderParameters epParams = new EncoderParameters(1);
				epParams.Param.SetValue(ep,0);
				scaleBMP.Save(file,ici, epParams);
				return true;
			}
		}
		return false;
		}
		catch(Exception err)
		{
            GARLERALogger.LogError("ScaleBar.saveToFile", err, file);
			return false;
		}
	}
		public void Draw()
		{
			if(scaleGraphics == null)
				return;
			
			scaleGraphics = Graphics.FromImage(scaleBMP);
			scaleGraphics.FillRectangle(Brushes.White,sbRectangle);
			if(mapView != null)
			{
				for(int i=0; i<numDivisions; i++)
				{
					// Cells are 10 pixels tall, and only even-numbered cells are filled black and
					// labelled.
					Rectangle r = new Rectangle(sbRectangle.Left+(int)(i*unitSize),0,(int)unitSize,10);
					scaleGraphics.DrawRectangle(Pens.Black,r);
					if(i%2==0)
					{
						scaleGraphics.FillRectangle(Brushes.Black,r);
						Font font = new Font("Arial",8);
						StringFormat format = new StringFormat();
						format.Alignment = StringAlignment.Center;
						// The label shows the distance at the cell's right edge, with map units
						// treated as metres: an increment of 1000 and i = 0 give "1.0km", centred
						// under the cell at y = 10.
						string s = string.Format("{0, 0:f1}", scaleBarIncrement*(i+1)/1000.0);
						s+="km";
						scaleGraphics.DrawString(s.Trim(),font,Brushes.Black,sbRectangle.Left+(float)(((i)+0.5)*unitSize),10,format);
					}
					else
					{
						scaleGraphics.FillRectangle(Brushes.White,r);
					}
				}
			}
		}
	}
}
