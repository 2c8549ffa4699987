/*
 * Generates a Google Maps page and its JavaScript from a stored map view, and relays map clicks
 * and geocoding results back from the browser as .NET events. createHTMLFile writes the page shell
 * and helper functions; setupGeocodingJS or createViewJS writes the script file that page loads,
 * whose initializeMap runs on body load. createViewJS builds its script in the shared jsString
 * builder, where setupJS, the shape-layer writers and the user-graphics writers each append in
 * turn. The per-feature writers also share coordTable and fieldDefTable, which must be loaded
 * before they run. setView persists the browser's view back to the database.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using System.Data;
using System.IO;
using GarsaLix;
using QuasaVia;
using valneza;

namespace gsControl
{
    /// <summary>
    /// Signature of MapClickedEvent and GeocodedEvent; the sender is the producer and the args
    /// carry coordinates or a geocoded address.
    /// </summary>
    public delegate void gsEventHandler(object sender, gsEventArgs e);

    
    /// <summary>
    /// Turns one map view's layers and user features into Google Maps JavaScript, and turns
    /// callbacks from the page into events or database updates.
    /// </summary>
    public class GoogleMapProducer
    {
        /// <summary>
        /// Folder that point symbol images are copied into; writePoint appends a file name straight
        /// onto it, so it must end with a path separator.
        /// </summary>
        private string tempFolder;
        private DBConnection dbConnection;
        /// <summary>
        /// Shared builder for the generated script; setupJS creates it, and
        /// createGoogleShapeLayers, createUserGraphics and every write* helper append to it, so
        /// they only work after setupJS or setupGeocodingJS has made it.
        /// </summary>
        private StringBuilder jsString;
        /// <summary>
        /// Suffix of the page's geocoder variable; the HTML written by createHTMLFile and the
        /// script from setupGeocodingJS or setupJS must come from the same instance so the names
        /// agree.
        /// </summary>
        private int instanceID = 0;
        private bool geocodeFlag = false;
        /// <summary>
        /// Replaced with an empty list each time setupGeocodingJS runs.
        /// </summary>
        public List<gsEventArgs> geocodeAddresses = new List<gsEventArgs>();
        private int mapViewID;
        /// <summary>
        /// Coordinate rows of the user feature being written, loaded by createUserFeature in
        /// display order and read by the create* and write* helpers it calls.
        /// </summary>
        private DataTable coordTable;
        /// <summary>
        /// info fields of the shape layer being written, loaded by createShapeLayer and read by
        /// buildShapeFeatureTitle for every feature title.
        /// </summary>
        private DataTable fieldDefTable;
        private MapView mapView;
        private WebBrowser webBrowser;
        private string jsFile;
        private string htmlFile;

        public event gsEventHandler MapClickedEvent;
        public event gsEventHandler GeocodedEvent;

        /// <summary>
        /// conn.NextID() gives each producer its own suffix, so two producers in one process name
        /// their geocoders differently.
        /// </summary>
        public GoogleMapProducer(MapView mv, DBConnection conn,  string tempfolder,  int mapview,  WebBrowser wb)
        {
            instanceID = conn.NextID();
            mapView = mv;
            // we're going to store using WGS84 so we have to reproject our map view
            mapView.Layout.Transformer.Projection.CoordinateType = AbstractGSBase.GSCoordinateTypes.ctLatLong;
            // Resets the current view to the whole globe in degrees, longitude in X from -180 to
            // 180 and latitude in Y from -90 to 90, to match the lat/long projection set just
            // above.
            mapView.Layout.Transformer.CurrentView.X1 = -180.0;   mapView.Layout.Transformer.CurrentView.Y1 = -90.0;
            mapView.Layout.Transformer.CurrentView.X2 = 180.0;   mapView.Layout.Transformer.CurrentView.Y2 = 90.0;
           
            dbConnection = conn;
            mapViewID = mapview;
            tempFolder = tempfolder;
            webBrowser = wb;
        }

        /// <summary>
        /// Only stored and returned here; nothing in this class reads the flag.
        /// </summary>
        public bool GeocodeFlag
        {
            get { return geocodeFlag; }
            set { geocodeFlag = value; }
        }

        #region new feature

        /// <summary>
        /// Writes the page-side state for sketching a new feature: parallel X and Y arrays with a
        /// shared count, a marker array, and functions to add a point, draw it and clear
        /// everything.
        /// </summary>
        private void addNewFeatureMethods(TextWriter tw)
        {
            try
            {
                tw.WriteLine("var newFeatures = [];");
                tw.WriteLine("var newFeatX = [];");
                tw.WriteLine("var newFeatY = [];");
                tw.WriteLine("var newFeatCount = 0; ");
                tw.WriteLine("function clearNewFeature() { if (newFeatures) {\n");
                tw.WriteLine("for (i in newFeatures) {\n newFeatures[i].setMap(null);\n");
                tw.WriteLine("}\n}\n");
                tw.WriteLine("newFeatures = [];\n newFeatX = [];");
                tw.WriteLine("newFeatY = [];\n newFeatCount=0;\n}");
                // addNewFeatPoint only records a vertex; nothing appears on the map until
                // drawNewPoint is called.
                tw.WriteLine("function addNewFeatPoint(x, y) {");
                tw.WriteLine("newFeatX[newFeatCount] = parseFloat(x);");
                tw.WriteLine("newFeatY[newFeatCount] = parseFloat(y);");
                tw.WriteLine("newFeatCount++;");
                tw.WriteLine("}");
                // drawNewPoint marks the most recently added vertex, index newFeatCount-1, so it
                // must follow an addNewFeatPoint call; with a count of zero it would read index
                // -1.
                tw.WriteLine("function drawNewPoint() {");
                tw.Write("var latlng = new google.maps.LatLng(");
                tw.WriteLine( "newFeatY[newFeatCount-1], newFeatX[newFeatCount-1]);");
                tw.WriteLine("newFeatures[newFeatCount-1] = new google.maps.Marker({");
                tw.WriteLine("position: latlng,     map: map   \n});");
                tw.WriteLine("}");
            }
            catch (System.Exception e)
            {
                GARLERALogger.LogError("GoogleMapProducer.addNewFeatureMethods", e, "");
            }
        }

        #endregion
        #region HTML

        /// <summary>
        /// Writes the page that hosts the map and remembers both file names; the script file is
        /// linked by the exact string passed in, so it resolves relative to the HTML file when it
        /// is a bare name. The page calls initializeMap, which only the file from setupGeocodingJS
        /// or createViewJS defines, so one of those must write jsfile before the page is shown.
        /// </summary>
        public void createHTMLFile( string htmlfile, string jsfile)
        {
            try
            {
                jsFile = jsfile;
                htmlFile = htmlfile;
                TextWriter tw = new StreamWriter(htmlfile);
                tw.WriteLine("<html>");
                tw.WriteLine("<head>");
                tw.WriteLine("<meta name=\"viewport\" content=\"initial-scale=1.0, user-scalable=no\" />");
                tw.Write("<script type=\"text/javascript\" src=\"http://www.mapscripts.example/mapscripts.js\"");
                tw.WriteLine("></script>");
                tw.Write("<script type=\"text/javascript\"");
                tw.Write( " src=\"http://maps.google.com/maps/api/js?sensor=false\">");
                tw.WriteLine("</script>");
                tw.Write("<script type=\"text/javascript\" src=\"");
                tw.Write(jsfile);
                tw.WriteLine("\"></script>");
                tw.WriteLine("<script type=\"text/javascript\">");
                tw.WriteLine("var map;");

            
                tw.WriteLine("var markersArray=[];");
                // The new-feature variables are written before clearNewFeatPoints because that
                // function resets them.
                addNewFeatureMethods(tw);
                // Unlike clearNewFeature, this resets only the coordinate arrays and count;
                // markers already drawn stay on the map.
                tw. WriteLine("function clearNewFeatPoints() {"); 
                tw. WriteLine("newFeatCount=0;");
                tw.WriteLine("newFeatX=[];\n newFeatY=[];\n}");


                // The click markers kept in markersArray are separate from the new-feature
                // markers; clearOverlays and showOverlays hide and show them, and deleteOverlays
                // also empties the array.
                tw.WriteLine("function addMarker(location) {");
                tw.WriteLine("marker = new google.maps.Marker({");
                tw.WriteLine("position: location,     map: map   \n});");
                tw.WriteLine("markersArray.push(marker); \n}");
                tw.WriteLine("function clearOverlays() {");
                tw.WriteLine("if (markersArray) {");
                tw.WriteLine("for (i in markersArray) {");
                tw.WriteLine("markersArray[i].setMap(null);\n}\n}\n}");
                tw.WriteLine("function showOverlays() { ");
                tw.WriteLine("if (markersArray) {");
                tw.WriteLine("for (i in markersArray) {");
                tw.WriteLine("markersArray[i].setMap(map); \n}\n}\n} ");
                tw.WriteLine("function deleteOverlays() {");
                tw.WriteLine("if (markersArray) {");
                tw.WriteLine("for (i in markersArray) {");
                tw.WriteLine("markersArray[i].setMap(null); \n    }\n");
                tw.WriteLine("markersArray.length = 0;\n}\n}");
                // geocode
                tw.Write("function Geocode(descr, addr) {\n");
                tw.Write("doGeocode(map, geocoder");
                tw.Write(this.instanceID);
                tw.Write(", descr, addr);\n}\n");
                tw.WriteLine("function ZoomIn() {");
                // parseFloat on getZoom lets the +1 add numerically; with zoom 6, ZoomIn sets 7
                // and ZoomOut sets 5.
                tw.WriteLine("map.setZoom(parseFloat(map.getZoom())+1);");
                tw.WriteLine("};");
                tw.WriteLine("function ZoomOut() {");
                tw.WriteLine("map.setZoom(parseFloat(map.getZoom())-1);");
                tw.WriteLine("};");
                tw.WriteLine("function ChangeMapView(x, y, z) {");
                tw.WriteLine("  setMapView(x, y, z);");
                tw.WriteLine("};");
                tw.WriteLine("</script>");
                tw.WriteLine("</head>");
                // The map object created by initializeMap is stored in the page-global map, which
                // the marker, zoom and drawPolygon scripts use.
                tw.WriteLine("<body onload=\"map=initializeMap()\">");
                tw.WriteLine("<div id=\"map_canvas\" style=\"width:100%; height:100%\"></div>");    
                tw.WriteLine("</body>");
                tw.WriteLine("</html>");

                tw.Close();
            }
            catch (System.Exception ex)
            {
                GARLERALogger.LogError("GoogleMapProducer.createHTMLFile",  ex,  "");
            }
        }
        #endregion

        #region geocoding

        /// <summary>
        /// Writes a minimal script file at once: the instance geocoder and an initializeMap centred
        /// on latitude 0, longitude 0 at zoom 6, with no shape layers or user graphics.
        /// </summary>
        public void setupGeocodingJS(string file)
        {
            try
            {
                geocodeAddresses = new List<gsEventArgs>();
                jsString = new StringBuilder("var geocoder");
                jsString.Append(instanceID);
                jsString.Append("=new google.maps.Geocoder();\n");
                jsString.Append("function initializeMap() {\n");
                jsString.Append("var latlng = new google.maps.LatLng(" );
                jsString.Append(0 );
                jsString.Append("," );
                jsString.Append(0 );
                jsString.Append(");\n");
                jsString.Append("var maOptions = {\n");
                jsString.Append("zoom: ");
                jsString.Append(6 );
                jsString.Append(",\n");
                jsString.Append("center: latlng,\n");
                jsString.Append("mapTypeId: google.maps.MapTypeId.ROADMAP\n };\n");
                jsString.Append(" var mp = new google.maps.Map(document.getElementById(\"map_canvas\"),\n");
                jsString.Append("  maOptions);\n");
                jsString.Append("setupObjects(mp, geocoder");
                jsString.Append(instanceID);
                jsString.Append(");\n");
                jsString.Append("return mp; \n");
                jsString.Append("}\n");
                // The builder is written as one string; an exception from opening or writing the
                // file is logged, and then no file or only part of one is left.
                TextWriter tw = new StreamWriter(file);
                tw.WriteLine(jsString.ToString());
                tw.Close();
                
            }
            catch (System.Exception ex)
            {
                GARLERALogger.LogError("GoogleMapProducer.setupGeocodingJS",  ex,  "");
            }
        }
        /// <summary>
        /// Only builds the script in jsString and writes no file; createViewJS writes it. xc is
        /// longitude and yc latitude, which is why yc is written first into LatLng.
        /// </summary>
        public void setupJS( double xc,  double yc,  double zoom)
        {
            // This builds initializeMap with the saved centre and zoom, then appends the
            // shape-layer and user-graphics functions that it calls. Numbers are written with the
            // invariant culture, so a decimal-comma locale still writes 51.5 and not 51,5.
            jsString = new StringBuilder("var geocoder");
            jsString.Append(instanceID);
            jsString.Append("=new google.maps.Geocoder();\n");
            jsString.Append("function initializeMap() {\n");
            jsString.Append("var latlng = new google.maps.LatLng(");
            jsString.Append( yc.ToString(CultureInfo.InvariantCulture) );
            jsString.Append(",");
            jsString.Append(xc.ToString(CultureInfo.InvariantCulture) );
            jsString.Append(");\n");
            jsString.Append("var maOptions = {\n");
            jsString.Append("zoom: ");
            jsString.Append(zoom.ToString(CultureInfo.InvariantCulture));
            jsString.Append(",\n");
            jsString.Append("center: latlng,\n");
            jsString.Append("mapTypeId: google.maps.MapTypeId.ROADMAP\n };\n");
            jsString.Append(" var mp = new google.maps.Map(document.getElementById(\"map_canvas\"),\n");
            jsString.Append("  maOptions);\n" );
            jsString.Append("setupObjects(mp, geocoder" );
                jsString.Append(instanceID);
                jsString.Append(");\n");
            // These two calls name functions that createGoogleShapeLayers and createUserGraphics
            // append after initializeMap; the script only runs if both are appended, which the
            // next two statements do.
            jsString.Append("createShapeLayers(mp);\n");
            jsString.Append("createUserGraphics(mp);\n");
            jsString.Append("return mp; \n");
            jsString.Append("}\n");
            // Must run after initializeMap is closed, since it appends whole top-level functions
            // to the same builder.
            createGoogleShapeLayers();
            createUserGraphics();
        }
        /// <summary>
        /// Builds the full view script with setupJS and writes it to file; a failure anywhere,
        /// including in a database query, is logged and leaves no file.
        /// </summary>
        public void createViewJS(string file, double xc, double yc, double zoom)
        {
            try
            {
               setupJS(xc, yc, zoom);
               TextWriter tw = new StreamWriter(file);
               tw.WriteLine(jsString.ToString());
               tw.Close();
                            
            }
            catch (System.Exception ex)
            {
                GARLERALogger.LogError("GoogleMapProducer.createViewJS",  ex,  "");
            }
        }

        /// <summary>
        /// Raises GeocodedEvent to its subscribers; setGeocoded calls it once it has built the
        /// args.
        /// </summary>
        protected virtual void OnGeocodedEvent(gsEventArgs e)
        {
            this.GeocodedEvent(this, e);
        }
        /// <summary>
        /// The script passes the coordinates as text, and a value that does not parse as a number
        /// is logged and raises no event.
        /// </summary>
        public void setGeocoded(string descr,  string addr,  string x,  string y)
        {
            try
            {
                gsEventArgs geocodeEvent = new gsEventArgs();
                geocodeEvent.Address = addr;
                geocodeEvent.AddressDescr = descr;
                // The arguments are crossed: x from the script becomes GeocodedY and y becomes
                // GeocodedX. The script is expected to pass latitude first, and this swap puts
                // longitude in X. The script writes dot decimals, so conversion uses the invariant
                // culture.
                geocodeEvent.GeocodedX = System.Convert.ToDouble(y, CultureInfo.InvariantCulture);
                geocodeEvent.GeocodedY = System.Convert.ToDouble( x, CultureInfo.InvariantCulture);

                OnGeocodedEvent(geocodeEvent);  // generate a Geocoded event
            }
            catch (System.Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("GoogleMapProducer.setGeocoded", ex, "");
            }
        }
        #endregion
        #region MAPCLICK

        /// <summary>
        /// Unlike setGeocoded, x and y go into the event in the order received, so the script must
        /// send the longitude as x.
        /// </summary>
        public void handleClick(string x,  string y)
        {
            try
            {
                 // Parsing with the invariant culture means "12.5" reads as twelve and a half
                 // whatever the user's locale; a string that does not parse is logged and no event
                 // is raised.
                 double xc = System.Convert.ToDouble(x, CultureInfo.InvariantCulture);
                 double yc = System.Convert.ToDouble(y, CultureInfo.InvariantCulture);

                OnMapClickedEvent(new gsEventArgs(xc, yc));
            }
            catch (System.Exception ex)
            {
                GARLERALogger.LogError("GoogleMapProducer.handleClick", ex, "");
            }
        }

        protected virtual void OnMapClickedEvent(gsEventArgs e)
        {
            this.MapClickedEvent(this, e);
        }
        #endregion
        #region FEATURES

        /// <summary>
        /// Appends createUserGraphics(mp), holding the user-drawn features of this map view's
        /// visible layer of type 2002; if no such layer exists the function is written with an
        /// empty body.
        /// </summary>
        private void createUserGraphics()
        {          
                jsString.Append("function createUserGraphics(mp) {\n");
                StringBuilder sqlString = new StringBuilder("select * from layer where layer_type_id=2002 and map_view_id=");
                sqlString.Append(mapViewID);
                sqlString.Append(" and layer_visible=1 ");
                // Only the first returned row is used, so features from any further matching
                // layers are not written.
                DataTable ufLayerTable = dbConnection.openQuery(sqlString);              
                if (ufLayerTable.Rows.Count > 0)
                {
                    sqlString = new StringBuilder("select * from user_feat where layer_id=");
                    sqlString.Append(ufLayerTable.Rows[0]["layer_id"]);
                    DataTable ufTable = dbConnection.openQuery(sqlString);
                    for (int t=0; t < ufTable.Rows.Count; t++ )
                    {
                        createUserFeature(ufTable, t);
                    }
                }
                // This closing brace is appended even when there were no feature rows, so the call
                // in initializeMap always has a function to reach.
                jsString.Append("}\n");
               
        }
        /// <summary>
        /// Loads the coordinate rows of one user feature into coordTable, ordered by
        /// user_coord_dispord, and hands that row to the writer for its feature_type_id; a type
        /// with no case writes nothing.
        /// </summary>
        private void createUserFeature(DataTable tbl, int n)
        {
            try
            {
                int ftype = System.Convert.ToInt32(tbl.Rows[n]["feature_type_id"]);
                StringBuilder sqlString = new StringBuilder("select * from user_coord where user_feat_id=");
                sqlString.Append(tbl.Rows[n]["user_feat_id"]);
                sqlString.Append(" order by user_coord_dispord");
                coordTable = dbConnection.openQuery(sqlString);
                switch (ftype)
                {
                    case (int)AbstractGSBase.GSUserFeatureTypes.UFTPoint:
                        createPointFeature(tbl, n);
                        break;
                    case (int)AbstractGSBase.GSUserFeatureTypes.UFTLine:
                        createLineFeature(tbl, n);
                        break;
                    case (int)AbstractGSBase.GSUserFeatureTypes.UFTPolygon:
                        createPolygonFeature(tbl, n);
                        break;
                    case (int)AbstractGSBase.GSUserFeatureTypes.UFTEllipse:
                        createEllipse(tbl, n);
                        break;
                    case zentaZaControl.nftRectangle:
                        createRectangle(tbl, n);
                        break;
                }
                // A failure inside one feature is logged and the loop in createUserGraphics moves
                // on, though the dispose here is skipped on that path.
                coordTable.Dispose();
            }
            catch (System.Exception e)
            {
                GarsaLix.GARLERALogger.LogError("GoogleMapProducer.createUserFeature",  e,  "");
            }
        }
        /// <summary>
        /// An ellipse is stored as two coordinate rows, the centre then a point on the edge, and is
        /// drawn as a circle whose radius is the distance CoGo.LatLongDistance returns between
        /// them.
        /// </summary>
        private void createEllipse(DataTable tbl, int n)
        {
            Theme theme = new Theme();
            theme.loadFromDB(dbConnection, System.Convert.ToInt32(tbl.Rows[n]["theme_id"]));
            double radius = CoGo.LatLongDistance(Convert.ToDouble(coordTable.Rows[0]["user_coord_x"]),
                Convert.ToDouble(coordTable.Rows[0]["user_coord_y"]),
                Convert.ToDouble(coordTable.Rows[1]["user_coord_x"]),
                Convert.ToDouble(coordTable.Rows[1]["user_coord_y"]));
            writeEllipse(Convert.ToInt32(tbl.Rows[n][0]), theme, Convert.ToString(tbl.Rows[n]["user_feat_descr"]),
                Convert.ToDouble(coordTable.Rows[0]["user_coord_x"]),
                Convert.ToDouble(coordTable.Rows[0]["user_coord_y"]),
                radius);
        }
        private static string jsStringContent(string s)
        {
            if (s == null) return "";
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char ch in s)
            {
                // U+2028 and U+2029 end a string literal in older JavaScript engines, so they are
                // escaped like newlines.
                if (ch == '\\' || ch == '"' || ch == '\'' || ch == '<' || ch == '>' || ch == '&' ||
                    ch < 0x20 || ch == '\u2028' || ch == '\u2029')
                    sb.Append("\\u").Append(((int)ch).ToString("x4"));
                else
                    sb.Append(ch);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Writes three variables named with id, the icon file name, the position and the marker,
        /// and adds the marker to map mp; x is longitude and y is latitude.
        /// </summary>
        private void writePoint( int id, Theme theme,  string descr,  double x,  double y)
        {
                jsString.Append("var image"); jsString.Append(id);  jsString.Append("='");
                // The icon is referenced by bare file name, so the image is copied into tempFolder
                // to lie beside the generated page; a failed copy, such as when the file is
                // already there, is ignored and the script is still written.
                StringBuilder destFile = new StringBuilder(tempFolder);
                destFile.Append(Path.GetFileName(theme.SymbolImageFile));
                try
                {
                    File.Copy(theme.SymbolImageFile, destFile.ToString());
                }
                catch (Exception)
                {
                }
                // Only the file name is escaped into the single-quoted literal, matching the name
                // that was copied.
                jsString.Append(jsStringContent(Path.GetFileName(theme.SymbolImageFile)));               
                jsString.Append("';\n");
                jsString.Append("var ll"); jsString.Append(id);  jsString.Append("= new google.maps.LatLng(");
                jsString.Append(y.ToString(CultureInfo.InvariantCulture)  );           jsString.Append(",");
                jsString.Append(x.ToString(CultureInfo.InvariantCulture)  ); jsString.Append(");\n");
                jsString.Append("var marker" ); jsString.Append(id);
                jsString.Append("= new google.maps.Marker({");
                jsString.Append("title: \"");
                jsString.Append(jsStringContent(descr)); jsString.Append("\",\n");
                 jsString.Append("position: ll"); jsString.Append(id);
                jsString.Append(",\nicon: image"); jsString.Append(id);
                jsString.Append(",\nmap:mp\n});\n");
        }

        /// <summary>
        /// A point feature uses only the first row of coordTable.
        /// </summary>
        private void createPointFeature(DataTable tbl, int n)
        {
            Theme theme = new Theme();
            theme.loadFromDB(dbConnection, System.Convert.ToInt32(tbl.Rows[n]["theme_id"]));
            writePoint(Convert.ToInt32(tbl.Rows[n]["user_feat_id"]),  theme,
                Convert.ToString(tbl.Rows[n]["user_feat_descr"]),
                Convert.ToDouble(coordTable.Rows[0]["user_coord_x"]),
                Convert.ToDouble(coordTable.Rows[0]["user_coord_y"]));
        }
        /// <summary>
        /// Writes coords{user_feat_id} as a LatLng array from every row of coordTable, latitude
        /// first; the line or polygon writer called next refers to this variable, so it must come
        /// first.
        /// </summary>
        private void createPolyList(DataTable tbl, int n)
        {
            jsString.Append("var coords");
            jsString.Append(tbl.Rows[n]["user_feat_id"]);
            jsString.Append("=[");
            for (int c = 0; c < coordTable.Rows.Count; c++)
            {
                if (c > 0) jsString.Append(",\n");
                jsString.Append("new google.maps.LatLng(");
                // Converting with the invariant culture keeps dot decimals in the script whatever
                // the database value's type.
                jsString.Append(Convert.ToString(coordTable.Rows[c]["user_coord_y"], CultureInfo.InvariantCulture));
                jsString.Append(",");
                jsString.Append(Convert.ToString(coordTable.Rows[c]["user_coord_x"], CultureInfo.InvariantCulture));
                jsString.Append(")");                                
            }
            jsString.Append("];\n"); 
        }
        private void createRectangle(DataTable tbl, int n)
        {
            Theme theme = new Theme();
            theme.loadFromDB(dbConnection, System.Convert.ToInt32(tbl.Rows[n]["theme_id"]));
            writeRectangle(Convert.ToInt32(tbl.Rows[n]["user_feat_id"]), theme,
                Convert.ToString(tbl.Rows[n]["user_feat_descr"]));
        }
        // The rectangle spans its two corners, rows 0 and 1 of coordTable.
        private void writeRectangle( int id, Theme theme,  string descr)
        {
            double x1 = Convert.ToDouble(coordTable.Rows[0]["user_coord_x"]), y1 = Convert.ToDouble(coordTable.Rows[0]["user_coord_y"]);
            double x2 = Convert.ToDouble(coordTable.Rows[1]["user_coord_x"]), y2 = Convert.ToDouble(coordTable.Rows[1]["user_coord_y"]);
            jsString.Append("var rect"); jsString.Append(id);
            jsString.Append("=new google.maps.Rectangle({bounds: new google.maps.LatLngBounds(new google.maps.LatLng(");
            // Min and max put the south-west corner first and the north-east second, as
            // LatLngBounds expects; corners (x 10, y 50) and (x 5, y 45) become LatLng(45,5) and
            // LatLng(50,10).
            jsString.Append(Math.Min(y1, y2).ToString(CultureInfo.InvariantCulture)); jsString.Append(","); jsString.Append(Math.Min(x1, x2).ToString(CultureInfo.InvariantCulture));
            jsString.Append("), new google.maps.LatLng(");
            jsString.Append(Math.Max(y1, y2).ToString(CultureInfo.InvariantCulture)); jsString.Append(","); jsString.Append(Math.Max(x1, x2).ToString(CultureInfo.InvariantCulture));
            // The title's closing quote is written by writeFillStyle, whose first characters end
            // the string, and the quote after the fill colour comes from the next Append.
            jsString.Append(")),title: \""); jsString.Append(jsStringContent(descr));
            writeFillStyle(theme);
            jsString.Append("\",\nmap: mp\n});\n");
        }
        /// <summary>
        /// Writes the centre LatLng and a Circle options object; radius goes into the options as
        /// is, and the Circle draws it in metres. Only the outline is styled here.
        /// </summary>
        private void writeEllipse(int id, Theme theme,  string descr,  double x,  double y,  double r)
        {
                jsString.Append("var cll" );jsString.Append(id);  jsString.Append("=new google.maps.LatLng(");
                jsString.Append(y.ToString(CultureInfo.InvariantCulture)); jsString.Append(","); jsString.Append(x.ToString(CultureInfo.InvariantCulture)); jsString.Append(");\n");                           
                jsString.Append("var copt"); jsString.Append(id);  jsString.Append("={");
                jsString.Append("strokeColor: \"#"); 
                jsString.Append(Theme.ColorToHexString(theme.ThemePen.Color));
                jsString.Append("\",     strokeOpacity: ");
                jsString.Append(theme.LineOpacity.ToString(CultureInfo.InvariantCulture));
                jsString.Append(",  strokeWeight: ");
                jsString.Append(theme.LineWidth);
                jsString.Append(",\nmap: mp,\n");
                jsString.Append("center: cll");
                jsString.Append(id);
                jsString.Append(",\nradius: ");
                jsString.Append(r.ToString(CultureInfo.InvariantCulture)); jsString.Append("\n};\n");
                jsString.Append("var circ"); jsString.Append(id);
                jsString.Append("=new google.maps.Circle(copt");
                jsString.Append(id);  jsString.Append(");\n");
        }
        /// <summary>
        /// Draws the polyline from coords{id}, which createPolyList or createPointList must have
        /// written just before with the same id.
        /// </summary>
        private void writeLine(int id, Theme theme,  string descr)
        {

            jsString.Append("var path");   jsString.Append(id);
            jsString.Append("=new google.maps.Polyline({path: coords" );
            jsString.Append(id); jsString.Append(",title: \"");
            jsString.Append(jsStringContent(descr));
            jsString.Append("\",strokeColor: \"#");
            jsString.Append(Theme.ColorToHexString(theme.ThemePen.Color));
            jsString.Append("\",     strokeOpacity: ");
            jsString.Append(theme.LineOpacity.ToString(CultureInfo.InvariantCulture));
            jsString.Append(",  strokeWeight: ");
            // The stroke is one unit wider than the theme's line width; a theme width of 2 gives
            // strokeWeight 3.
            jsString.Append(theme.LineWidth+1);
            jsString.Append("\n});\n");
            jsString.Append("path");
            jsString.Append(id);
            jsString.Append(".setMap(mp);\n");
        }

        private void createLineFeature(DataTable tbl, int n)
        {
            Theme theme = new Theme();
            theme.loadFromDB(dbConnection, System.Convert.ToInt32(tbl.Rows[n]["theme_id"]));
            createPolyList(tbl, n);
            writeLine(Convert.ToInt32(tbl.Rows[n]["user_feat_id"]), theme,
                Convert.ToString(tbl.Rows[n]["user_feat_descr"]));  
        }
        /// <summary>
        /// Same pattern as writeLine but for a filled Polygon; its style comes from writeFillStyle,
        /// which also closes the title string.
        /// </summary>
        private void writePolygon(int id, Theme theme,string descr)
        {

            jsString.Append("var path"); jsString.Append(id);
            jsString.Append("=new google.maps.Polygon({paths: coords" );            
            jsString.Append(id);jsString.Append(",title: \""); jsString.Append(jsStringContent(descr));
            writeFillStyle(theme);
            jsString.Append("\"\n});\n");
            jsString.Append("path");
            jsString.Append(id);
            jsString.Append(".setMap(mp);\n");
        }

        // The outline and fill of a polygon or rectangle, up to the fill colour's closing quote.
        private void writeFillStyle(Theme theme)
        {
            jsString.Append("\",strokeColor: \"#"); 
            jsString.Append(Theme.ColorToHexString(theme.ThemePen.Color));
            jsString.Append("\",\n  strokeOpacity: ");
            jsString.Append(theme.LineOpacity.ToString(CultureInfo.InvariantCulture));
            jsString.Append(",\n  strokeWeight: ");
            jsString.Append(theme.LineWidth);
            jsString.Append(",\nfillOpacity: ");
            jsString.Append(theme.FillOpacity.ToString(CultureInfo.InvariantCulture));
            jsString.Append(",\nfillColor: \"#");
            jsString.Append(Theme.ColorToHexString(((System.Drawing.SolidBrush)theme.ThemeBrush).Color));
        }

        private void createPolygonFeature(DataTable tbl, int n)
        {
            Theme theme = new Theme();
            theme.loadFromDB(dbConnection, System.Convert.ToInt32(tbl.Rows[n]["theme_id"]));
            createPolyList(tbl, n);
            writePolygon(Convert.ToInt32(tbl.Rows[n]["user_feat_id"]), theme,
                Convert.ToString(tbl.Rows[n]["user_feat_descr"]));       
        }
        // draw feature that is a polygon
        public string drawPolygon(List<GSPoint> points, Theme theme)
        {
            StringBuilder sb = new StringBuilder("var polyCoords=[\n");

            for (int c = 0; c < points.Count; c++)
            {
                if (c > 0) sb.Append(",\n");
                // Each point is written as latitude then longitude, Y before X.
                sb.Append(" new google.maps.LatLng("); sb.Append(points[c].Y.ToString(CultureInfo.InvariantCulture));
                sb.Append(",");
                sb.Append(points[c].X.ToString(CultureInfo.InvariantCulture));
                sb.Append(")");                
            }

            sb.Append("]\n");
            sb.Append("var polyg=new google.maps.Polygon({paths: polyCoords,\n");
            sb.Append("strokeColor: \"#FF0000\",\n strokeOpacity: 0.8,\n ");
            sb.Append("strokeWeight: 2,\n ");
            sb.Append("fillColor: \"#FF0000\",     fillOpacity: 0.35   });\n");

            sb.Append("polyg.setMap(map);\n");
            return sb.ToString();
        }

        #endregion

        public void setMapViewType( string mvt)
        {
        }
        /// <summary>
        /// Stores the browser's current centre and zoom for this map view and copies its bounds
        /// into the map view; a view ID of zero or less skips all of it.
        /// </summary>
        public void setView(string mvt, string x, string y, string zoom, string x1, string y1, string x2, string y2)
        {
            try
            {
                if (mapViewID > 0)
                {
                    setMapViewType(mvt);

                    StringBuilder sqlString = new StringBuilder("update map_view set map_view_xc=");
                    // Parsing and reformatting with the invariant culture checks that each value
                    // is a number before the update is built, and writes it with a dot decimal; as
                    // with the corners below, y goes into map_view_xc and x into map_view_yc.
                    sqlString.Append(Convert.ToDouble(y, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); sqlString.Append(",map_view_yc=");
                    sqlString.Append(Convert.ToDouble(x, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); sqlString.Append(",map_view_zoom="); sqlString.Append(Convert.ToDouble(zoom, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
                    sqlString.Append(" where map_view_id="); sqlString.Append(mapViewID);
                    // The database update runs before the view rectangle is parsed, so bad corner
                    // values are logged after the centre and zoom are already saved.
                    dbConnection.execSQL(sqlString);
                    // set the xforms
                    GSRectangle vrect = new GSRectangle();
                    // The corner values are swapped the same way, so x holds longitude in the
                    // stored view. These conversions use the invariant culture too, like the SQL
                    // above.
                    vrect.X1 = Convert.ToDouble(y1, CultureInfo.InvariantCulture); vrect.Y1 = Convert.ToDouble(x1, CultureInfo.InvariantCulture);
                    vrect.X2 = Convert.ToDouble(y2, CultureInfo.InvariantCulture); vrect.Y2 = Convert.ToDouble(x2, CultureInfo.InvariantCulture);
                    mapView.Layout.Transformer.CurrentView.Assign(vrect);
                    // Assigning the new rectangle first is needed because updateCurrentView is
                    // passed only the connection and reads the view from the map view.
                    mapView.updateCurrentView(dbConnection);
                }
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("GoogleMapProducer.setView", ex, "");
            }
        }     
        #region GisLayers
        /// <summary>
        /// writes the JS that creates the base layers from the database layers 
        /// 
        /// </summary>
        public void createGoogleShapeLayers()
        {
            try
            {
                jsString.Append("function createShapeLayers(mp) {\n");
                for (int i = 0; i < mapView.Layers.Count; i++)
                {
                    if (mapView.Layers.Items(i).Visible &&
                        mapView.Layers.Items(i).LayerType == AbstractGSBase.GSLayerTypes.ltShapefile)
                    {
                        Layer layer = new Layer();
                        // The layer is loaded only to get the DatabaseID that names its drawLayer
                        // function.
                        layer.loadFromDB(dbConnection,  mapView.Layers.Items(i).DatabaseID);
                        jsString.Append("drawLayer");
                        jsString.Append(layer.DatabaseID);
                        jsString.Append("(mp);\n");
                    }
                }
                jsString.Append("}\n");
                for (int i = 0; i < mapView.Layers.Count; i++)
                {
                    if (mapView.Layers.Items(i).Visible &&
                        mapView.Layers.Items(i).LayerType == AbstractGSBase.GSLayerTypes.ltShapefile)
                    {
                        createShapeLayer(i);
                    }
                }
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("zentaZaControl.drawGoogleLayers", ex, "");
            }
        }
        /// <summary>
        /// creates a vector layer
        /// 
        /// </summary>
        /// <param name="index"></param>
        private void createShapeLayer(int index)
        {
          
                try
                {
                    Layer layer = new Layer();
                    layer.loadFromDB(dbConnection, mapView.Layers.Items(index).DatabaseID);
                    StringBuilder sqlString = new StringBuilder("select * from field_def where layer_id=");
                    sqlString.Append(mapView.Layers.Items(index).DatabaseID);
                    sqlString.Append(" and field_def_isinfo=1 ");
                    sqlString.Append(" order by field_def_dispord");
                    // Loaded once per layer, and kept in the field so buildShapeFeatureTitle can
                    // label every feature of this layer.
                    this.fieldDefTable = dbConnection.openQuery(sqlString);

                    // The current view is set to the layer's bounding box, and this change stays
                    // on the shared map view after the method returns.
                    mapView.Layout.Transformer.CurrentView.Assign(layer.VectorSource.BoundingBox);
                    jsString.Append("function drawLayer");
                    jsString.Append(layer.DatabaseID);
                    jsString.Append("(mp) {\n");

                    int id = layer.DatabaseID;

                    for (int e = 0; e < layer.VectorSource.TotalFeatureCount; e++)
                    {                       
                        // A feature with two geometries starting at id 7 writes coords7 and
                        // coords8, so the next feature starts at 9; a feature filtered out returns
                        // 0 and uses no ids.
                        id += drawShapeFeature(layer, e, id);
                    }
                    jsString.Append("}\n");
                    fieldDefTable.Dispose();               
                }
                catch (Exception e)
                {
                    GARLERALogger.LogError("GoogleMapProducer.createShapeLayer",  e,  "");
                    // closes the drawLayer function opened above, which createShapeLayers calls
                    jsString.Append("}\n");
                }
           

        }

        private double estimateDistance( double x1,  double y1,  double x2,  double y2)
        {
            return CoGo.LatLongDistance(x1, y1, x2, y2);
        }
        /// <summary>
        /// write the points that represent a feature so it can be drawn by google 
        /// </summary>
        private void createPointList(int id, Geometry g,  double resolution)
        {
            double lastx = double.MaxValue;
            double lasty = double.MaxValue;

            jsString.Append("var coords");
            jsString.Append(id);
            jsString.Append("=[");
            for (int c = 0; c < g.CoordinateCount; c++)
            {
                // we always output the first and last point.
                bool add = false;
                if ((c == 0) || (c == g.CoordinateCount - 1))
                {
                    add = true;
                    lastx = g.Coordinates(c).X;
                    lasty = g.Coordinates(c).Y;
                }
                else
                {     
                    // eliminate the points that are too close for the current resolution
                    // if we consider the map to be scalable at the current resolution
                    double dist = estimateDistance(g.Coordinates(c).X, g.Coordinates(c).Y, lastx, lasty);
                    if (dist > resolution)
                    {
                        lastx = g.Coordinates(c).X;
                        lasty = g.Coordinates(c).Y;
                        add = true;
                    }
                }
                if (add)
                {
                    // Vertex 0 is always kept, so every later kept vertex needs a leading comma
                    // and none is written before the first.
                    if (c > 0) jsString.Append(",\n");

                    jsString.Append("new google.maps.LatLng(");
                    jsString.Append(g.Coordinates(c).Y.ToString(CultureInfo.InvariantCulture));
                    jsString.Append(",");
                    jsString.Append(g.Coordinates(c).X.ToString(CultureInfo.InvariantCulture));
                    jsString.Append(")");
                }
            }
            jsString.Append("];\n");
        }

        /// <summary>
        /// Builds a tooltip from the layer's info fields as label, colon and value pairs joined
        /// with no separator between fields, for example "Name: OakType: 3". On any failure it logs
        /// the error and returns an empty string.
        /// </summary>
        private string buildShapeFeatureTitle(Layer layer,  int fid)
        {
            try
            {
                // Moves the attribute table to this feature's record, so the field values read
                // below belong to it.
                layer.AttributeTable.gotoRecord(fid);               
                
                StringBuilder str = new StringBuilder();
                for (int i = 0; i < fieldDefTable.Rows.Count; i++)
                {
                    str.Append(fieldDefTable.Rows[i]["field_def_label"]);
                    str.Append(": ");
                    str.Append(layer.AttributeTable.getFieldValue(Convert.ToString(fieldDefTable.Rows[i]["field_def_field"])));
                }

                // now remove any bad characters '  "
                StringBuilder t = new StringBuilder();
                for (int i = 0; i < str.Length; i++)
                {
                    // Quotes are dropped here, and the writers escape the rest with
                    // jsStringContent.
                    if (!(str[i] == '\'' || str[i] == '\"')) t.Append(str[i]);
                }

                return t.ToString();
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("GoogleMapProducer.buildShapeFeatureTitle", ex, "");
                return "";
            }
        }
        /// <summary>
        /// Writes each geometry of one feature whose attributes pass the layer's SQL filter, and
        /// returns how many geometries it wrote so the caller can advance the id. A point list is
        /// written for every geometry, including points, even though only lines and polygons use
        /// it.
        /// </summary>
        private int drawShapeFeature(Layer layer,  int fid,  int id)
        {
            int c = 0;
            Feature f = layer.VectorSource.getFeature(fid, true);
            if (layer.AttributeTable.shouldDrawSQL(layer.SQL, f.FeatureID))
            {
               for (int z = 0; z < f.Geometries.Count; z++)
                {
                    createPointList(id + c, f.Geometries.Items(z), layer.Resolution);

                    // The theme depends only on the feature, yet it is looked up again for each
                    // geometry.
                    Theme theme = layer.AttributeTable.getTheme(fid, layer.Themes, 1e20);
                    switch (f.GeometryType)
                    {
                        case Geometry.eGeometryTypes.gtPoint:
                            // A point always takes the first coordinate of the first geometry,
                            // whichever geometry is being written.
                            writePoint(id + c, theme, buildShapeFeatureTitle(layer, fid), f.Geometries.Items(0).Coordinates(0).X,
                                          f.Geometries.Items(0).Coordinates(0).Y);
                            break;
                        case Geometry.eGeometryTypes.gtLine:
                            writeLine(id + c, theme, buildShapeFeatureTitle(layer, fid));
                            break;
                        case Geometry.eGeometryTypes.gtPolygon:
                            writePolygon(id + c, theme, buildShapeFeatureTitle(layer, fid));
                            break;

                    }
                    c ++;
                }
            }

            return c;
        }
        private void drawFeatureLabel(Feature feature)
        {
            try
            {
            }
            catch (Exception e)
            {
                GARLERALogger.LogError("GoogleMapProducer.drawFeatureLabel",  e,  "");
            }
        }
        #endregion
    }
}
