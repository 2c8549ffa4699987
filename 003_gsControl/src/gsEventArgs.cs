using System;
using System.Collections.Generic;

namespace gsControl
{
    /// <summary>
    /// Carries every event of the map control and the Google map producer: a position (device
    /// pixels for mouse events, map coordinates for browser clicks), the indicated features, and
    /// the results of geocoding.
    /// </summary>
    public class gsEventArgs : EventArgs
    {
        public double X = 0;
        public double Y = 0;
        public int Layer = -1;
        public int Feature = -1;
        /// <summary>
        /// Indicated features: LayerList[i] is the layer index of feature IDList[i].
        /// </summary>
        public List<int> LayerList = new List<int>();
        public List<int> IDList = new List<int>();
        public string Address = "";
        public string AddressDescr = "";
        public double GeocodedX = 0;
        public double GeocodedY = 0;
        public int GeocodingAddressCount = 0;
        /// <summary>
        /// A drawn feature: its type (5001 point, 5003 line, 5005 polygon, 5010 rectangle, 5011
        /// ellipse) and its vertices in map coordinates.
        /// </summary>
        public int FeatureType = 0;
        public List<valneza.GSPoint> Points = new List<valneza.GSPoint>();

        public gsEventArgs()
        {
        }

        public gsEventArgs(double x, double y)
        {
            X = x;
            Y = y;
        }

        public gsEventArgs(int layer, int feature, int x, int y)
        {
            Layer = layer;
            Feature = feature;
            X = x;
            Y = y;
        }
    }
}
