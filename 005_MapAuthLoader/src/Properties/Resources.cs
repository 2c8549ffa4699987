using System.Drawing;

namespace MapAuthLoader.Properties
{
    // The images the designer reads, as blank placeholders: the program's art is not in the sources.
    internal class Resources
    {
        internal static Bitmap maps_icon
        {
            get { return new Bitmap(128, 128); }
        }
    }
}
