/*
 * Draws one chart legend row: a black-outlined swatch filled with the entry's theme brush,
 * followed by the legend text in black.
 */
using System;
using System.Drawing;

namespace valneza
{
    public class ChartLegendEntry
    {
        public Theme entryTheme;
        public string legendText = "";

        public ChartLegendEntry()
        {
            entryTheme = new Theme();
        }
        public void Draw(Graphics g, int x, int y, int w, int h,Theme texttheme)
        {
            try
            {
                // The swatch is a tenth of the row width and 1.6 times wider than high, so w = 200
                // gives a swatch 20 wide and 12 high.
                int symbolwidth = w / 10;
                int symbolheight = (int)(symbolwidth / 1.6);


                g.DrawRectangle(System.Drawing.Pens.Black, x, y, symbolwidth, symbolheight);
                g.FillRectangle(entryTheme.ThemeBrush, x, y, symbolwidth, symbolheight);

                Theme dummy = new Theme();
                dummy.ThemeBrush = Brushes.White;
                dummy.ThemePen = Pens.White;

                Graphic graphic = new Graphic(1);

                texttheme.ThemeBrush = Brushes.Black;

                // The text starts half a swatch width past the swatch's right edge, level with the
                // swatch's vertical middle.
                graphic.drawText(g, texttheme, dummy, x + (int)(symbolwidth * 1.5), y + symbolheight / 2, legendText, 100, 0);

            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("ChartLegendEntry.Draw", ex,"");
            }
        }
    }
}
