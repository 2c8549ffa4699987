/*
 * Builds the text of an ArcXML GET_IMAGE request for one layer. The id becomes the LAYERDEF id and
 * the renderstyle text is placed inside that element. The view rectangle becomes the ENVELOPE and
 * the pixel size becomes the IMAGESIZE element. The request is returned as one string of
 * newline-separated lines.
 */
namespace valneza
{
    public class AXLLayerProducer
    {
        System.Text.StringBuilder sAXL;
        public AXLLayerProducer()
        {
        }

        public string getAXL(int id, GSRectangle view, int imagewidth, int imageheight, 
            string renderstyle)
        {
            // The builder is replaced on every call, so each request starts empty.
            sAXL = new System.Text.StringBuilder();
            sAXL.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
            sAXL.Append("<ARCXML version=\"1.1\">\n");
            sAXL.Append("<REQUEST>\n");
            sAXL.Append("<GET_IMAGE>\n");
            sAXL.Append("<PROPERTIES> \n");
            sAXL.Append("<LAYERLIST>\n");
            // The id is appended as decimal text. renderstyle goes in raw and unescaped on the
            // same line as the opening tag, so it must already be valid markup.
            sAXL.Append("<LAYERDEF id=\""); sAXL.Append(id); sAXL.Append("\">");
            sAXL.Append(renderstyle);
            sAXL.Append("\n");
            sAXL.Append("</LAYERDEF>\n");
            sAXL.Append("</LAYERLIST>\n");
            // Corners are taken as given: X1,Y1 go to min and X2,Y2 go to max. Nothing here
            // reorders a rectangle whose X1 is greater than X2.
            sAXL.Append("<ENVELOPE minx=\"");
            sAXL.Append(view.X1); sAXL.Append("\" miny=\"");
            sAXL.Append(view.Y1); sAXL.Append("\" maxx=\"");
            sAXL.Append(view.X2); sAXL.Append("\" maxy=\"");
            sAXL.Append(view.Y2); sAXL.Append("\"/>\n");
            sAXL.Append("<IMAGESIZE width=\"");
            sAXL.Append(imagewidth); sAXL.Append("\" height=\"");
            sAXL.Append(imageheight); sAXL.Append("\"/>\n");
            sAXL.Append("</PROPERTIES>\n</GET_IMAGE>\n</REQUEST>\n</ARCXML>\n");
            return sAXL.ToString();
        }




    }
}
