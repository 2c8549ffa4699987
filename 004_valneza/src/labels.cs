/*
 * Tracks the boxes of labels already placed so that a new label whose estimated box overlaps one
 * of them is refused. With AllowOverlaps set, every label is accepted and nothing is recorded.
 * Clear empties the list between drawings.
 */
using System;
using System.Collections;
using System.Drawing;

namespace valneza
{
  public class Labels
  {
    private ArrayList labelList;
    private Graphic theGraphic;
    public bool AllowOverlaps = false;
    private double textWidthFactor = 1.0;

    public Labels()
    {
      labelList = new ArrayList();
      theGraphic = new Graphic(1);
    }

    public void Clear() {
      labelList.Clear();
    }

    public void setTextStyle(
      Theme theme, double scale, double angle
      )
    {
      // Ten wide characters give an average width per character, so a 120-pixel box sets
      // textWidthFactor to 12.
      Rectangle bb = theGraphic.getTextRect(theme, "wwwwwwwwww", scale, angle);
      textWidthFactor = bb.Width/10;
    }
    
    /// <summary>
    /// The width is font size times character count divided by 1.5, and the height is font size
    /// times 1.5; a 12-point font with 6 characters gives 48 by 18.
    /// </summary>
    private Rectangle getTextRect(Theme theme, string text) 
    {   // Return an estimate of the text rectangle
      return new Rectangle(
        0, -8,
        (int)(theme.TextFont.Size * text.Length / 1.5),
        (int)(theme.TextFont.Size * 1.5)
        );
    }

    public bool Add(
      string text, Theme theme, int x, int y, 
      double scale, double angle
      ) 
    {
      // Returning here also stores nothing, so labels placed while overlaps were allowed do not
      // block labels placed after the flag is turned off.
      if (AllowOverlaps) {
        return true;
      }

      DrawingLabel d = new DrawingLabel();
      Rectangle r = getTextRect(theme, text);
      Rectangle dr = new Rectangle(0,0,1,1);
      
      // This algorithm will only work properly with a rotation of 0
      switch (theme.StringFormat.Alignment) {
        case StringAlignment.Near:
          dr = new Rectangle(
            x,
            y - (int)theme.TextFont.Size,
            r.Width,
            (int)(theme.TextFont.Size * 2.5)
            );
          break;
        case StringAlignment.Center:
          dr = new Rectangle(
            x - r.Width/2,
            y - (int)theme.TextFont.Size,
            r.Width,
            (int)(theme.TextFont.Size * 2.5)
            );
          break;
        case StringAlignment.Far:
          dr = new Rectangle(
            x - r.Width,
            y - (int)theme.TextFont.Size,
            r.Width,
            (int)(theme.TextFont.Size * 2.5)
            );
          break;
      }
      d.LabelRectangle = dr;

      // The first overlap rejects the label without adding it, so only accepted labels block later
      // ones.
      for (int i=0; i < labelList.Count; i++) {
        if (d.Overlaps((DrawingLabel)labelList[i])) {
          return false;
        }
      }
      labelList.Add(d);
      return true;
    }
  }
}
