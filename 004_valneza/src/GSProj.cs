/*
 * Declares UTM and Mercator projections whose overrides do no work: loading and saving report
 * false, and Project and Unproject return null for every point.
 */
using System.IO;


namespace valneza
{
    public class UTMProjection : AbstractProjection
    {
        #region Constructors
        public UTMProjection()
        {
        }
        #endregion

        #region methods
        /// <summary>
        /// The stream is not read; false reports that nothing was loaded.
        /// </summary>
        public override bool loadFromStream(FileStream fs)
        {
            return false;
        }

        /// <summary>
        /// Callers receive null, not a projected point, so the result must be checked before use.
        /// </summary>
        public override GSPoint Project(GSPoint c)
        {
            return null;
        }

        public override bool saveToStream(FileStream fs)
        {
            return false;
        }

        public override GSPoint Unproject(GSPoint c)
        {
            return null;
        }
        #endregion
    }

    public class MercatorProjection : AbstractProjection
    {
        #region Constructors
        public MercatorProjection()
        {
        }
        #endregion

        #region methods
        public override bool loadFromStream(FileStream fs)
        {
            return false;
        }

        public override GSPoint Project(GSPoint c)
        {
            return null;
        }

        public override bool saveToStream(FileStream fs)
        {
            return false;
        }

        public override GSPoint Unproject(GSPoint c)
        {
            return null;
        }
        #endregion
    }

}
