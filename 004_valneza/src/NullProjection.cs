/*
 * Identity projection: Project and Unproject return the very point object they receive, and
 * loading and saving report false without touching the stream.
 */
using System.IO;

namespace valneza
{
    public class NullProjection : AbstractProjection
    {
        public NullProjection()
        {
        }

        #region methods
        public override bool loadFromStream(FileStream fs)
        {
            return false;
        }

        public override bool saveToStream(FileStream fs)
        {
            return false;
        }

        public override GSPoint Project(GSPoint c)
        {
            return c;
        }

        public override GSPoint Unproject(GSPoint c)
        {
            return c;
        }
        #endregion
    }
}
