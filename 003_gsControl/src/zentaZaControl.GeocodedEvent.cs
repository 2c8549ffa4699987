/*
 * Exposes GeocodedEvent; subscribers are kept in GeocodedHandler and called by OnGeocodedEvent
 * after each geocoding result.
 */
using QuasaVia;
using System.Windows.Forms;

namespace gsControl
{
    public partial class zentaZaControl
    {

        #region " Events "
        public event gsEventHandler GeocodedEvent
        {
            add { GeocodedHandler += value; }
            remove { GeocodedHandler -= value; }

        }
        #endregion
        
    }
}
