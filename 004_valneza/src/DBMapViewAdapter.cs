/*
 * Keeps the passed map view and returns true without reading the connection string or the id.
 */
namespace valneza
{
	public class DBMapViewAdapter
	{
		public DBMapViewAdapter()
		{
		}
        public bool populateMapView(ref MapView mv, string connection, int mapviewid)
        {
            mapView = mv;
            return true;
        }
        private MapView mapView;
    }
}
