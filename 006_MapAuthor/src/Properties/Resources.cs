using System.Drawing;

namespace MapAuthor.Properties
{
    // The images the designers read, as blank placeholders: the program's art is not in the sources.
    internal class Resources
    {
        internal static Bitmap help
        {
            get { return new Bitmap(16, 16); }
        }
    }
}
