/*
 * Hosts a map in a Windows Forms control. The map is drawn layer by layer into the map view's
 * bitmaps or, when a view's view_type_id is 1001, shown as a generated HTML and script page in the
 * embedded web browser. createObjects must run first; openFromDB, openForGeocoding or
 * publishGoogleMap then load a view. Mouse input goes to the interaction manager, whose command
 * state decides whether a click zooms, indicates, measures or adds a coordinate, and results come
 * back as the control's events. Redraw sets drawFlag, which blocks other operations through
 * AllowOperation until drawing ends or Cancel is called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using GarsaLix;
using QuasaVia;
using valneza;

namespace gsControl
{
    public partial class zentaZaControl : UserControl
    {
        #region " Public Members "
        /// <summary>
        /// Stays null until createObjects runs; IsMapOpen reports false while it is null, so most
        /// public operations do nothing before then.
        /// </summary>
        private valneza.MapView mapView = null;

        /// <summary>
        /// The control surface Redraw and doPaint draw on. Both replace it with a fresh
        /// CreateGraphics result on every call; the Graphics property creates one only when it is
        /// still null.
        /// </summary>
        private Graphics theGraphics = null;
        /// <summary>
        /// Sized to the control. createObjects, the Resize handler and copyBrowserToBitmap each
        /// recreate it, and only copyBrowserToBitmap fills it, from the screen.
        /// </summary>
        private Bitmap browserBitmap;
        private Graphics browserGraphics;

        // Cancel redrawing
        private bool cancelFlag = false;
        /// <summary>
        /// True only while Redraw's layer loop runs. While it is set, AllowOperation is false.
        /// Redraw clears it at the end or on an exception, and Cancel also clears it.
        /// </summary>
        private bool drawFlag = false;
        /// <summary>
        /// Number of features drawn between intermediate paints in Redraw. With 50, the counter
        /// starts at 1 and reaches 50 on the 50th feature, so the bitmap is painted after features
        /// 50, 100, 150 and so on. With 1, it paints after every feature. With 0 or less, the
        /// counter never matches, so nothing is painted until the layer loop ends.
        /// </summary>
        private int refreshInterval = 50;
        /// <summary>
        /// Ticks every 3000 ms once enabled through EnableThemeTimer. Each tick advances the theme
        /// field of multi-theme layers and redraws. CloseMap disables it.
        /// </summary>
        private Timer themeTimer;

        // Event handlers
        private gsEventHandler LeftDownHandler;
        private gsEventHandler MouseMovedHandler;
        private gsEventHandler LeftUpHandler;
        private gsEventHandler FeatureIndicatedHandler;
        private gsEventHandler LengthIndicatedHandler;
        private gsEventHandler GeneralIndicatedHandler;
        private gsEventHandler ViewChangedHandler;
        private gsEventHandler FeatureCreatedHandler;
        private gsEventHandler WebPageLoadedHandler;
        /// <summary>
        /// Filled through GeocodedEvent and called from OnGeocodedEvent once per geocoding result
        /// handled outside feature drawing.
        /// </summary>
        private gsEventHandler GeocodedHandler;

        /// <summary>
        /// Prefixed directly to cursor and symbol file names with no separator added, so it needs a
        /// trailing path separator to form a valid path.
        /// </summary>
        private string cursorFolder = "";

        private string versionDate = "2011.05.24.1";
        /// <summary>
        /// Set by createObjects through FormFind.createFind and replaced by a new form on each
        /// showFindFeatureForm call.
        /// </summary>
        private FormFind formFind = null;

        /// <summary>
        /// Created anew on each printMap call; its PrintPage handler draws the map onto the
        /// printer.
        /// </summary>
        PrintDocument printDocument;
        /// <summary>
        /// Holds only one saved view. Each savePreviousZoom overwrites it, and ZoomPrevious swaps
        /// it with the current view.
        /// </summary>
        private valneza.GSRectangle previousView;
        /// <summary>
        /// Set by openFromDB, openForGeocoding and publishGoogleMap. writeInitialGoogleMap reloads
        /// the map_view row from it, and CloseMap saves the current view through it.
        /// </summary>
        private DBConnection dbConnection;
        /// <summary>
        /// The map_view row of the open view. writeInitialGoogleMap reloads it so each browser
        /// rebuild uses the stored centre and zoom.
        /// </summary>
        private DBTable mapViewTable;

        /// <summary>
        /// Folder for the generated gm files. Names are appended with no separator, so it must end
        /// with one.
        /// </summary>
        public String TempFolder;

        /// <summary>
        /// Replaced on every openFromDB and openForGeocoding. It is set as the browser's
        /// ObjectForScripting, so page script can call it, and it raises MapClickedEvent and
        /// GeocodedEvent back to this control.
        /// </summary>
        private GoogleMapProducer googleProducer;
        /// <summary>
        /// Built in createObjects. It holds the command state, the left-down point and the
        /// ShouldRedraw flag that the mouse handlers and Redraw read and reset.
        /// </summary>
        private InteractionManager interactionManager;

        /// <summary>
        /// Passed as the second theme to drawFeatureHighlighted; createObjects sets its brush and
        /// pen to gray.
        /// </summary>
        private Theme highlightBlockTheme = new Theme();

        /// <summary>
        /// The view_type_id read in openFromDB. 1001 sends Redraw, startDrawFeature and
        /// drawNewFeatureTemp down the browser path. Any value above 0 makes IsMapOpen true even
        /// with no layers, and CloseMap resets it to 0.
        /// </summary>
        private int mapViewType = 0;
        public int ScreenWidth = 0;
        public int ScreenHeight = 0;

        /// <summary>
        /// Screen position that copyBrowserToBitmap copies from. Callers must set these to the
        /// control's screen coordinates for the capture to cover the control.
        /// </summary>
        public int ControlTop = 0;
        public int ControlLeft = 0;

        /// <summary>
        /// Stored by openFromDB so that writeInitialGoogleMap can reload the same map_view row on
        /// each browser redraw.
        /// </summary>
        private int mapViewID = 0;

        /// <summary>
        /// True from startDrawFeature until featureAccepted. While set, geocoding results are added
        /// to the coordinate list instead of the geocoding shapefile.
        /// </summary>
        private bool newFeatureFlag = false;

        /// <summary>
        /// Drawn by drawNuisance at the bottom centre of every layer-by-layer redraw, after all
        /// layers.
        /// </summary>
        public string nuisanceMessage = "";

        // New feature types
        private const int nftPoint = 5001;
        /// <summary>
        /// Feature type codes that drawNewFeatureTemp switches on; the nftArc and nftArrow cases
        /// draw nothing in its local branch.
        /// </summary>
        private const int nftArc = 5002;
        private const int nftLine = 5003;
        private const int nftArrow = 5004;
        private const int nftPolygon = 5005;
        internal const int nftRectangle = 5010;
        private const int nftEllipse = 5011;
        #endregion
        #region " Private Members "

        #endregion

        #region " Constructor/Dispose "
        #region " Public Methods and Properties "
        public string Version
        {
            get
            {
                return versionDate;
            }
        }
        public string CursorFolder
        {
            get
            {
                return cursorFolder;
            }
            set
            {
                cursorFolder = value;
            }
        }
        public int RefreshInterval
        {
            get
            {
                return refreshInterval;
            }
            set
            {
                refreshInterval = value;
            }
        }
        /// <summary>
        /// Builds only the designer parts. Map objects come from createObjects, which must run
        /// before any open method.
        /// </summary>
        public zentaZaControl()
        {
            InitializeComponent();
        }
        #region Events and delegates
        /// <summary>
        /// Each public event adds and removes handlers on its private backing delegate; the
        /// matching On method invokes that delegate.
        /// </summary>
        public event gsEventHandler LeftDownEvent
        {
            add { LeftDownHandler += value; }
            remove { LeftDownHandler -= value; }
        }
        public event gsEventHandler MouseMovedEvent
        {
            add { MouseMovedHandler += value; }
            remove { MouseMovedHandler -= value; }
        }
        public event gsEventHandler LeftUpEvent
        {
            add { LeftUpHandler += value; }
            remove { LeftUpHandler -= value; }
        }
        public event gsEventHandler FeatureIndicatedEvent
        {
            add { FeatureIndicatedHandler += value; }
            remove { FeatureIndicatedHandler -= value; }
        }
        public event gsEventHandler LengthIndicatedEvent
        {
            add { LengthIndicatedHandler += value; }
            remove { LengthIndicatedHandler -= value; }
        }
        public event gsEventHandler GeneralIndicatedEvent
        {
            add { GeneralIndicatedHandler += value; }
            remove { GeneralIndicatedHandler -= value; }
        }
        public event gsEventHandler ViewChangedEvent
        {
            add { ViewChangedHandler += value; }
            remove { ViewChangedHandler -= value; }
        }
        public event gsEventHandler FeatureCreatedEvent
        {
            add { FeatureCreatedHandler += value; }
            remove { FeatureCreatedHandler -= value; }
        }
        public event gsEventHandler WebPageLoadedEvent
        {
            add { WebPageLoadedHandler += value; }
            remove { WebPageLoadedHandler -= value; }

        }

        #endregion

        #endregion

        #region " Windows Form Designer generated code "


        #region Protected Method
        /// <summary>
        /// themeTimer was created with the components container, so disposing the container
        /// disposes the timer too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region " Component Designer generated code "
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser webBrowser1;

        /// <summary>
        /// The browser starts at a fixed 250 by 250 size and position; the open methods and
        /// EnableBrowser dock it to fill the control when a browser view is shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.themeTimer = new System.Windows.Forms.Timer(this.components);
            this.webBrowser1 = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // themeTimer
            // 
            this.themeTimer.Interval = 3000;
            this.themeTimer.Tick += new System.EventHandler(this.themeTimer_Tick);
            // 
            // webBrowser1
            // 
            this.webBrowser1.Location = new System.Drawing.Point(269, 73);
            this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new System.Drawing.Size(250, 250);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
            // 
            // zentaZaControl
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.webBrowser1);
            this.Name = "zentaZaControl";
            this.Size = new System.Drawing.Size(432, 368);
            this.Load += new System.EventHandler(this.zentaZaControl_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.zentaZaControl_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.zentaZaControl_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.zentaZaControl_MouseDown);
            this.Resize += new System.EventHandler(this.zentaZaControl_Resize);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.zentaZaControl_MouseUp);
            this.SizeChanged += new System.EventHandler(this.zentaZaControl_SizeChanged);
            this.ResumeLayout(false);

        }
        #endregion



        #endregion

        #endregion

        private void zentaZaControl_Load(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Builds the map view, interaction manager, previous-view slot and browser bitmap from the
        /// control's current Width and Height. It must run after the control has a non-zero size,
        /// since a Bitmap with zero width or height cannot be created, and before any open or
        /// drawing method.
        /// </summary>
        public void createObjects()
        {
            this.theGraphics = this.CreateGraphics();
            // Set through the type, not this instance, so it affects every user of GSConfig.
            valneza.GSConfig.showErrorDialogs = true;
            mapView = new valneza.MapView();

            mapView.Bitmaps.IsServer = false;
            mapView.setupDeviceDims(this.Width, this.Height, 0, 0, 0);
            interactionManager = new InteractionManager(mapView, this);
            // Launch find form
            formFind = FormFind.createFind(this);
            previousView = new valneza.GSRectangle();
            highlightBlockTheme.ThemeBrush = Brushes.Gray;
            highlightBlockTheme.ThemePen = Pens.Gray;

            browserBitmap = new Bitmap(Width, Height);
            browserGraphics = Graphics.FromImage(browserBitmap);
        }
        /// <summary>
        /// Null until createObjects has run.
        /// </summary>
        public valneza.MapView Map
        {
            get
            {
                return mapView;
            }
        }
        /// <summary>
        /// Non-null only between createGeocodingShape and completeGeocoding;
        /// googleProducer_GeocodedEvent writes a point only while it is set.
        /// </summary>
        private ShapeVectorSource geocodingShape;
        private DBFAttrTable geocodingDBF;
        FileStream geocodingShpStream;
        FileStream geocodingShxStream;
        /// <summary>
        /// Creates the geocoding point shapefile with its .shx index and a .dbf table. The table
        /// has DESCRIP and ADDRESS as 255-character text fields and X and Y as numeric fields 20
        /// wide with 5 decimals. FileMode.Create truncates existing files. A failure is logged and
        /// can leave some of the fields set.
        /// </summary>
        private void createGeocodingShape(string shpfile)
        {
            try
            {
                geocodingShape = new ShapeVectorSource();
                // Replaces the last three characters of the name, so the shapefile name needs a
                // three-letter extension. Example: pts.shp gives pts.dbf and pts.shx.
                string dbffile = shpfile.Substring(0, shpfile.Length - 3) + "dbf";
                geocodingShpStream = new FileStream(shpfile, FileMode.Create);
                geocodingShxStream = new FileStream(shpfile.Substring(0, shpfile.Length - 3) + "shx", FileMode.Create);
                geocodingShape.Create(shpfile, 1, geocodingShpStream, geocodingShxStream);

                geocodingDBF = new DBFAttrTable();
                geocodingDBF.Create("", dbffile);
                AttributeField fldDescrip = new AttributeField();
                fldDescrip.FieldName = "DESCRIP";
                fldDescrip.FieldSize = 255;
                fldDescrip.FieldType = 'C';
                geocodingDBF.AddField(fldDescrip);
                AttributeField fldAddr = new AttributeField();
                fldAddr.FieldName = "ADDRESS";
                fldAddr.FieldSize = 255;
                fldAddr.FieldType = 'C';
                geocodingDBF.AddField(fldAddr);
                AttributeField fldX = new AttributeField();
                fldX.FieldName = "X";
                fldX.FieldSize = 20;
                fldX.Decimals = 5;
                fldX.FieldType = 'N';
                geocodingDBF.AddField(fldX);
                AttributeField fldY = new AttributeField();
                fldY.FieldName = "Y";
                fldY.FieldSize = 20;
                fldY.Decimals = 5;
                fldY.FieldType = 'N';
                geocodingDBF.AddField(fldY);

            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("zentaZaControl.createGeocodingShape", ex, "");
            }
        }
        /// <summary>
        /// Reset by openForGeocoding and incremented once per point written, so it counts the
        /// points written in the current session.
        /// </summary>
        int geocodeCounter = 0;
        /// <summary>
        /// Starts a geocoding session. It creates the output files, docks the browser and writes a
        /// page pair named from the next database ID. For ID 42 that is TempFolder plus gm42.js and
        /// gm42.html, and the HTML refers to gm42.js by its bare name so it loads from the same
        /// folder. geocodeAddress calls the page's Geocode script, so it works only after this
        /// navigation has loaded the document.
        /// </summary>
        public void openForGeocoding(string shpfile, DBConnection conn)
        {
            try
            {
                geocodeCounter = 0;
                this.dbConnection = conn;
                createGeocodingShape(shpfile);
                mapView.setupDeviceDims(this.Width, this.Height, 0, 0, 0);
                webBrowser1.Visible = true;
                webBrowser1.Dock = DockStyle.Fill;
                StringBuilder jsFile = new StringBuilder(TempFolder);
                int pageID = conn.NextID();
                jsFile.Append("gm");
                jsFile.Append(pageID);
                jsFile.Append(".js");
                lastGoogleJS = jsFile.ToString();
                
                googleProducer = new GoogleMapProducer(mapView, conn, TempFolder, 0, webBrowser1);
                // Subscribed before the page loads, so results raised through the scripting object
                // reach googleProducer_GeocodedEvent.
                googleProducer.GeocodedEvent += new gsEventHandler(googleProducer_GeocodedEvent);
                googleProducer.setupGeocodingJS(jsFile.ToString());
                StringBuilder htmlFile = new StringBuilder(TempFolder);
                htmlFile.Append("gm");
                htmlFile.Append(pageID);
                htmlFile.Append(".html");
                lastGoogleHTML = htmlFile.ToString();
                googleProducer.createHTMLFile(htmlFile.ToString(), "gm"+Convert.ToString(pageID)+".js");
                webBrowser1.ObjectForScripting = googleProducer;
                webBrowser1.Navigate(htmlFile.ToString());
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("zentaZaControl.openForGeocoding", ex, "");
            }
        }

        /// <summary>
        /// The catch covers every exception from the invocation, so raising with no subscriber, or
        /// a failing subscriber, does not reach the caller.
        /// </summary>
        protected virtual void OnGeocodedEvent(gsEventArgs e)
        {
            try
            {
                GeocodedHandler(this, e);
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Handles each geocoding result from the producer. Outside feature drawing, it writes the
        /// point if a session is open and then raises GeocodedEvent. During feature drawing, it
        /// only adds the coordinate to the coordinate list.
        /// </summary>
        private void googleProducer_GeocodedEvent(object sender, gsEventArgs e)
        {
            try
            {
                if (!this.newFeatureFlag)
                {
                    // Every geocoded result between openForGeocoding and completeGeocoding appends
                    // a point feature and a DBF row with the description, address and coordinates.
                    if (geocodingShape != null)
                    {
                        Feature theFeature = new Feature(2);
                        Geometry theGeometry = new Geometry(2, 1);
                        theGeometry.AddCoordinate(e.GeocodedX, e.GeocodedY);
                        theFeature.Geometries.Add(theGeometry);
                        geocodingShape.appendFeature(theFeature);
                        // Append adds an empty row first; the setFieldValue calls that follow fill
                        // that row.
                        geocodingDBF.Append();
                        geocodingDBF.setFieldValue("descrip", e.AddressDescr);
                        geocodingDBF.setFieldValue("address", e.Address);
                        geocodingDBF.setFieldValue("x", Convert.ToString(e.GeocodedX));
                        geocodingDBF.setFieldValue("y", Convert.ToString(e.GeocodedY));
                        geocodeCounter++;
                    }
                    // The forwarded args carry only the length of the producer's geocodeAddresses
                    // list at the moment the result arrives; geocodeAddress adds one entry per
                    // request.
                    gsEventArgs ee = new gsEventArgs();
                    ee.GeocodingAddressCount = googleProducer.geocodeAddresses.Count;
                    OnGeocodedEvent(ee);
                }
                else
                {

                    formCoordList.addCoordinate(e.GeocodedX, e.GeocodedY);
                }
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("zentaZaControl.googleProducer_GeocodedEvent", ex, "");
            }
        }

        /// <summary>
        /// Closes the DBF table, then the shapefile, and clears geocodingShape so later results are
        /// no longer written. Called with no session open, the close call throws and the error is
        /// logged.
        /// </summary>
        public void completeGeocoding()
        {
            try
            {
                geocodingDBF.Close();
                geocodingShape.Close();
                geocodingShape = null;
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("zentaZaControl.completeGeocoding", ex, "");
            }
        }
        /// <summary>
        /// Sends one address to the loaded page's Geocode script, then records the request in the
        /// producer's list. If the script call throws, the request is not recorded.
        /// </summary>
        public void geocodeAddress(string descr, string address)
        {
            try
            {
                object[] parms = new object[2];
                parms[0] = descr;
                parms[1] = address;
                webBrowser1.Document.InvokeScript("Geocode", parms);
                gsEventArgs ea = new gsEventArgs();
                ea.Address = address;
                ea.AddressDescr = descr;
                googleProducer.geocodeAddresses.Add(ea);
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("zentaZaControl.geocodeAddress", ex, "");
            }
        }
        /// <summary>
        /// Loads a map view from the map_view row. For view type 1001, the map is loaded with true
        /// as its last argument and shown as a browser page written from the stored centre and
        /// zoom. Otherwise the browser is hidden and the layers are drawn by Redraw.
        /// MapClickedEvent is wired for both kinds, GeocodedEvent only for the browser kind. The
        /// wait cursor set here is restored by Redraw when no command is active.
        /// </summary>
        public void openFromDB(DBConnection conn, int mapview, int user)
        {
            try
            {
                mapViewID = mapview;
                this.googleProducer = new GoogleMapProducer(mapView, conn, TempFolder, mapview, webBrowser1);
                googleProducer.MapClickedEvent += new gsEventHandler(googleProducer_MapClickedEvent);
                this.dbConnection = conn;
                this.Cursor = Cursors.WaitCursor;
                this.mapViewTable = new DBTable(conn, "map_view", mapview);
                this.mapViewType = this.mapViewTable.AsInt("view_type_id");
                if (this.mapViewType == 1001)
                {
                    mapView.loadFromDB(conn, user, mapview, true);
                    webBrowser1.Visible = true;
                    webBrowser1.Dock = DockStyle.Fill;
                    webBrowser1.ObjectForScripting = googleProducer;
                    writeInitialGoogleMap();
                    googleProducer.GeocodedEvent += new gsEventHandler(googleProducer_GeocodedEvent);
                }
                else
                {

                    mapView.setupDeviceDims(this.Width, this.Height, 0, 0, 0);
                    webBrowser1.Visible = false;
                    mapView.loadFromDB(conn, user, mapview, false);
                    this.Redraw();
                }
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("zentaZaControl.openFromDB", ex, "");
            }
        }
        /// <summary>
        /// Opens the view, then writes a script and page for it at a chosen location. The name must
        /// end in html: for v.html, cutting four characters leaves v. and adding js gives v.js,
        /// which the page refers to by file name alone.
        /// </summary>
        public void publishGoogleMap(DBConnection conn, string htmlfile, int mapview, int user)
        {
            try
            {
                this.dbConnection = conn;
                this.openFromDB(this.dbConnection, mapview, user);
                String jsfile = htmlfile.Substring(0, htmlfile.Length - 4) + "js";
                this.googleProducer.createViewJS(jsfile,
                    mapViewTable.AsDouble("map_view_xc"),
                    mapViewTable.AsDouble("map_view_yc"),
                    mapViewTable.AsDouble("map_view_zoom"));
                string htmlshort = System.IO.Path.GetFileName(htmlfile);
                htmlshort = htmlshort.Substring(0, htmlshort.Length - 4) + "js";
                googleProducer.createHTMLFile(htmlfile, htmlshort);
            }
            catch (Exception ex) {
                GARLERALogger.LogError("zentaZaControl.publishGoogleMap", ex, "");
            }
        }
        // When the map is first opened, write out the initial js
        // and then navigate to the html file
        private void writeInitialGoogleMap()
        {
            // The fixed names gm.js and gm.html are overwritten on every call. Redraw calls this
            // for browser views, so each redraw rebuilds the page from the centre and zoom saved
            // in the map_view row.
            this.mapViewTable = new DBTable(dbConnection, "map_view", mapViewID);
            StringBuilder jsFile = new StringBuilder(TempFolder);
            jsFile.Append("gm.js");
            lastGoogleJS = jsFile.ToString();
            googleProducer.createViewJS(jsFile.ToString(),
                mapViewTable.AsDouble("map_view_xc"),
                mapViewTable.AsDouble("map_view_yc"),
                mapViewTable.AsDouble("map_view_zoom"));
            StringBuilder htmlFile = new StringBuilder(TempFolder);
            htmlFile.Append("gm.html");
            lastGoogleHTML = htmlFile.ToString();
            googleProducer.createHTMLFile(htmlFile.ToString(), "gm.js");
            webBrowser1.Navigate(htmlFile.ToString());
        }
        /// <summary>
        /// Navigates to the last page written by writeInitialGoogleMap or openForGeocoding without
        /// rewriting it.
        /// </summary>
        private void reopenGoogle()
        {
            webBrowser1.Navigate(lastGoogleHTML);
        }
        /// <summary>
        /// Prints one page, since the handler never asks for more, and only when AllowOperation
        /// allows it.
        /// </summary>
        public void printMap()
        {
            try
            {
                if (AllowOperation)
                {
                    printDocument = new PrintDocument();
                    printDocument.PrintPage += new PrintPageEventHandler(this.printDoc_PrintPage);
                    PrintDialog printDialog = new PrintDialog();
                    printDialog.Document = printDocument;
                    if (printDialog.ShowDialog() == DialogResult.OK)
                    {
                        printDocument.Print();
                    }
                }
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("zentaZaControl.printMap", ex, "");
            }
        }

        /// <summary>
        /// Sizes the layout to the printable area and draws the map into the printer graphics
        /// between startPrinting and endPrinting. The closing Redraw resets the device size to the
        /// control and repaints the screen.
        /// </summary>
        private void printDoc_PrintPage(object sender, PrintPageEventArgs e)
        {
            this.mapView.Layout.setupDevice((int)e.Graphics.VisibleClipBounds.Width, (int)e.Graphics.VisibleClipBounds.Height, 0, 0, 0);
            mapView.Bitmaps.startPrinting(e.Graphics);
            mapView.Redraw();
            mapView.Bitmaps.endPrinting();
            Redraw();
        }
        public void copyToClipboard()
        {
            if (AllowOperation)
            {
                // Copies PaintBitmap, the image of the last completed draw.
                Clipboard.SetImage(mapView.Bitmaps.PaintBitmap);
            }
        }
        public void saveAsPNG(string png)
        {
            if (AllowOperation)
            {
                mapView.Bitmaps.saveToPNG(png);
            }
        }

        /// <summary>
        /// Creates a control Graphics only when none exists; Redraw and doPaint replace it on each
        /// call.
        /// </summary>
        public Graphics Graphics
        {
            get
            {
                if (theGraphics == null)
                {
                    theGraphics = this.CreateGraphics();
                }
                return theGraphics;
            }
        }

        /// <summary>
        /// Keeps the device size equal to the control. It is skipped before createObjects, when
        /// mapView is still null.
        /// </summary>
        private void zentaZaControl_SizeChanged(object sender, EventArgs e)
        {
            if (this.mapView != null)
            {
                this.mapView.setupDeviceDims(this.Width, this.Height, 0, 0, 0);
            }
        }
        /// <summary>
        /// For browser views, it rebuilds the page and returns without setting drawFlag. Otherwise
        /// it draws each visible layer feature by feature into the map bitmaps, with labels and
        /// trackers after each layer's features. Cancel or an exception stops it, and
        /// ViewChangedEvent is raised after a full pass.
        /// </summary>
        public void Redraw()
        {
            try
            {
                if (mapViewType == 1001)
                {
                    writeInitialGoogleMap();
                    return;
                }
                if (this.AllowOperation)
                {
                    // While drawFlag is set, AllowOperation is false, so mouse handlers and
                    // commands are ignored. A completed or failed draw, or Cancel, clears it.
                    drawFlag = true;
                    // Resets the device to the control size, so sizes set by printing or
                    // forceResize last only until the next redraw.
                    mapView.setupDeviceDims(this.Width, this.Height, 0, 0, 0);
                    this.theGraphics = this.CreateGraphics();
                    mapView.Bitmaps.DeviceGraphics = theGraphics;
                    mapView.Bitmaps.clearDisplay();
                    mapView.StartRedraw(theGraphics);
                    // Cleared after StartRedraw, so a Cancel made before the redraw began does not
                    // stop this one.
                    this.cancelFlag = false;
                    for (int i = 0; i < mapView.Layers.Count; i++)
                    {
                        if (cancelFlag) { break; }
                        // The wait cursor is set only with no active command, so the tool cursors
                        // chosen by ZoomIn, Pan or IndicateFeature stay visible.
                        if (this.interactionManager.CommandState == InteractionManager.gsCommandStates.csNone)
                        {
                            this.Cursor = Cursors.WaitCursor;
                        }
                        // Layers the transformer reports as not visible are skipped entirely,
                        // labels and trackers included.
                        if (mapView.Layers.Items(i).isLayerVisible(mapView.Layout.Transformer))
                        {
                            // Starts at 1 so the paint falls on exactly the refreshInterval-th
                            // feature; see refreshInterval.
                            int j = 1;
                            mapView.Layers.Items(i).DrawIndividual(mapView.Bitmaps, mapView.Layout.Transformer);
                            while (mapView.Layers.Items(i).drawNextFeature() && cancelFlag == false)
                            {
                                if (j == refreshInterval)
                                {
                                    j = 0;
                                    mapView.Bitmaps.paintControl(theGraphics, 0, 0);
                                }
                                j++;
                            }
                            if (mapView.Layers.Items(i).AttributeTable.HasLabels)
                            {
                                mapView.Layers.Items(i).drawLabels(mapView.Labels, mapView.Bitmaps.getGraphics(), mapView.Layout.Transformer);
                            }
                            mapView.Layers.Items(i).Trackers.DrawTrackers(mapView.Bitmaps.getGraphics(), mapView.Layout.Transformer);
                        }
                    }
                    // After the loop, nuisance text goes into the bitmap before the final paint.
                    // drawFlag and ShouldRedraw are cleared so that input handlers do not trigger
                    // another redraw.
                    mapView.EndRedraw(theGraphics);
                    drawNuisance();
                    drawFlag = false;
                    this.interactionManager.ShouldRedraw = false;
                    mapView.Bitmaps.paintControl(theGraphics, 0, 0);
                    if (this.interactionManager.CommandState == InteractionManager.gsCommandStates.csNone)
                    {
                        this.Cursor = Cursors.Default;
                    }
                    OnViewChangedEvent(new gsEventArgs(0, 0));
                }
            }
            catch (Exception ex)
            {
                // Cleared here too, so a failed draw does not leave AllowOperation false.
                drawFlag = false;
                GARLERALogger.LogError("zentaZaControl.Redraw", ex, "");
            }
        }
        /// <summary>
        /// Writes nuisanceMessage in 12-point bold gray Arial at the horizontal centre, 20 pixels
        /// above the bottom, into the map bitmap so that it appears in the painted image.
        /// </summary>
        private void drawNuisance()
        {
            Theme t = new Theme();
            t.TextFont = new System.Drawing.Font("Arial", 12, FontStyle.Bold);
            t.TextBrush = Brushes.Gray;
            Graphic graphic1 = new Graphic(1);
            graphic1.drawText(mapView.Bitmaps.getGraphics(), t, this.Width / 2, this.Height-20, this.nuisanceMessage, 1);
        }
        /// <summary>
        /// Repaints the stored device image without redrawing layers; it does nothing until a map
        /// is open.
        /// </summary>
        private void doPaint()
        {
            if (IsMapOpen)
            {
                this.theGraphics = this.CreateGraphics();
                mapView.paintDevice(theGraphics);
            }
        }

        private void zentaZaControl_Paint(object sender, PaintEventArgs e)
        {
            doPaint();
        }
        /// <summary>
        /// Replaces the cursor only if the file exists in cursorFolder; otherwise the current
        /// cursor stays. Load errors are logged with the file name.
        /// </summary>
        private void loadCursor(string curfile)
        {
            try
            {
                StringBuilder cursor = new StringBuilder(cursorFolder);
                cursor.Append(curfile);
                if (System.IO.File.Exists(cursor.ToString()))
                {
                    Cursor = new Cursor(cursor.ToString());
                }
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("zentaZaControl.loadCursor", ex, curfile);
            }
        }
        /// <summary>
        /// These raisers invoke their delegate directly; the mouse handlers and
        /// getIndicatedFeatureLayer call them inside their own catch blocks.
        /// </summary>
        protected virtual void OnGeneralIndicatedEvent(gsEventArgs e)
        {
            GeneralIndicatedHandler(this, e);
        }
        protected virtual void OnFeatureIndicatedEvent(gsEventArgs e)
        {
            FeatureIndicatedHandler(this, e);
        }
        protected virtual void OnFeatureCreatedEvent(gsEventArgs e)
        {
            try
            {
                FeatureCreatedHandler(this, e);
            }
            catch (Exception ex)
            {
                
            }
        }
        protected virtual void OnViewChangedEvent(gsEventArgs e)
        {
            try
            {
                ViewChangedHandler(this, e);
            }
            catch (Exception ex)
            {
                
            }
        }
        protected virtual void OnLengthIndicatedEvent(gsEventArgs e)
        {
            LengthIndicatedHandler(this, e);
        }

        protected virtual void OnLeftDownEvent(gsEventArgs e)
        {
            LeftDownHandler(this, e);
        }
        protected virtual void OnLeftUpEvent(gsEventArgs e)
        {
            LeftUpHandler(this, e);
        }
        protected virtual void OnMouseMovedEvent(gsEventArgs e)
        {
            MouseMovedHandler(this, e);
        }
        /// <summary>
        /// Runs only when AllowOperation is true. A left press goes to the interaction manager
        /// first, then raises LeftDownEvent and redraws if the manager asks. After that it either
        /// adds the clicked map coordinate to the coordinate list or searches for the indicated
        /// feature, depending on the command state. Exceptions are caught.
        /// </summary>
        private void zentaZaControl_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.AllowOperation)
            {
                try
                {
                    if (e.Button == MouseButtons.Left)
                    {
                        interactionManager.setLeftDown(e.X, e.Y);
                        try
                        {
                            OnLeftDownEvent(new gsEventArgs(e.X, e.Y));
                        }
                        catch (Exception ex)
                        {

                        }
                        if (interactionManager.ShouldRedraw)
                        {
                            this.Redraw();
                        }
                        if (interactionManager.CommandState == InteractionManager.gsCommandStates.csDrawFeature)
                        {
                            valneza.GSPoint p = new valneza.GSPoint();
                            p.iX = e.X;
                            p.iY = e.Y;
                            // Converts the pixel position in iX and iY into map coordinates in X
                            // and Y, which are what the coordinate list stores.
                            mapView.Layout.Transformer.DeviceToCoordinate(ref p);
                            formCoordList.addCoordinate(p.X, p.Y);
                        }
                        if (interactionManager.CommandState == InteractionManager.gsCommandStates.csIndicate ||
                            interactionManager.CommandState == InteractionManager.gsCommandStates.csMeasureLength ||
                            interactionManager.CommandState == InteractionManager.gsCommandStates.csGeneralIndicate)
                        {
                            getIndicatedFeatureLayer();
                        }
                    }
                    else if (e.Button == MouseButtons.Right)
                    {
                        // A right click finishes the feature, as the coordinate list's OK does, once
                        // the interaction manager reports it complete.
                        if (interactionManager.NewFeatureComplete)
                        {
                            formCoordList.acceptFeature();
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>
        /// Asks each layer for its closest feature to the left-down point. In indicate mode it
        /// collects one hit per layer and raises FeatureIndicatedEvent once. For example, hits of
        /// feature 7 in layer 0 and feature 3 in layer 2 give LayerList 0, 2 and IDList 7, 3.
        /// Measure and general modes raise their event for the first layer with a hit and stop.
        /// Exceptions are caught.
        /// </summary>
        private void getIndicatedFeatureLayer()
        {
            try
            {
                gsEventArgs ev = new gsEventArgs();
                for (int i = 0; i < this.Map.Layers.Count; i++)
                {
                    int iFeature = this.Map.Layers.Items(i).VectorSource.getClosestFeature(interactionManager.LeftDownPoint.X, interactionManager.LeftDownPoint.Y);
                    // Feature indexes start at 0; -1 means no feature was found in this layer.
                    if (iFeature >= 0)
                    {
                        // Build indicated Feature event
                        if (interactionManager.CommandState == InteractionManager.gsCommandStates.csIndicate)
                        {
                            ev.LayerList.Add(i);
                            ev.IDList.Add(iFeature);
                        }
                        else if (interactionManager.CommandState == InteractionManager.gsCommandStates.csMeasureLength)
                        {
                            OnLengthIndicatedEvent(new gsEventArgs(i, iFeature, this.interactionManager.LeftDownPoint.iX, this.interactionManager.LeftDownPoint.iY));
                            return;
                        }
                        else if (interactionManager.CommandState == InteractionManager.gsCommandStates.csGeneralIndicate)
                        {
                            OnGeneralIndicatedEvent(new gsEventArgs(i, iFeature, this.interactionManager.LeftDownPoint.iX, this.interactionManager.LeftDownPoint.iY));
                            return;
                        }
                    }
                }
                if (ev.IDList.Count > 0)
                {
                    OnFeatureIndicatedEvent(ev);
                }
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Only a left release is handled: the release goes to the interaction manager, LeftUpEvent
        /// is raised, and the map redraws if the manager then asks for it.
        /// </summary>
        private void zentaZaControl_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.AllowOperation)
            {
                if (e.Button == MouseButtons.Left)
                {
                    interactionManager.setLeftUp(e.X, e.Y);
                    try
                    {
                        OnLeftUpEvent(new gsEventArgs(e.X, e.Y));
                    }
                    catch (Exception ex)
                    {

                    }
                    if (interactionManager.ShouldRedraw)
                    {
                        Redraw();
                    }
                }
            }
        }

        /// <summary>
        /// Checks IsMapOpen rather than AllowOperation, so movement is passed on and reported even
        /// while drawFlag is set.
        /// </summary>
        private void zentaZaControl_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.IsMapOpen)
            {
                interactionManager.setMove(e.X, e.Y);
                try
                {
                    OnMouseMovedEvent(new gsEventArgs(e.X, e.Y));
                }
                catch (Exception ex)
                {

                }
            }
        }
        public valneza.Theme showThemeDialog(valneza.Theme theme)
        {
            FormTheme formTheme = new FormTheme();
            return formTheme.showTheme(theme);
        }
        /// <summary>
        /// Sets the command and cursor; the next left press raises GeneralIndicatedEvent through
        /// getIndicatedFeatureLayer.
        /// </summary>
        public void IndicateGeneral()
        {
            if (this.AllowOperation)
            {
                loadCursor("handpnt.cur");
                interactionManager.CommandState = InteractionManager.gsCommandStates.csGeneralIndicate;
            }
        }
        /// <summary>
        /// Sets the command and cursor; the next left press collects the hits and raises
        /// FeatureIndicatedEvent.
        /// </summary>
        public void IndicateFeature()
        {
            if (this.AllowOperation)
            {
                loadCursor("handpnt.cur");
                interactionManager.CommandState = InteractionManager.gsCommandStates.csIndicate;
            }
        }
        /// <summary>
        /// Highlights each listed feature with a 6-pixel red pen, shows the info form modally, and
        /// highlights them again after it closes. LayerList and IDList are read by the same index,
        /// so they must be the same length.
        /// </summary>
        public void showFeatureData(Form parent, gsEventArgs e)
        {
            Theme theme = new Theme();
            for (int i = 0; i < e.IDList.Count; i++)
            {
                theme.ThemePen = new Pen(Brushes.Red, 6);
                drawFeatureSelected(e.LayerList[i], e.IDList[i], theme);
            }
            FormInfoFeature formFeature = new FormInfoFeature();
            formFeature.showInfo(this.Map, e);
            formFeature.ShowDialog(parent);
            for (int i = 0; i < e.IDList.Count; i++)
            {
                theme.ThemePen = new Pen(Brushes.Red, 6);
                drawFeatureSelected(e.LayerList[i], e.IDList[i], theme);
            }
        }
        /// <summary>
        /// Creates a new modeless find form on each call and replaces formFind with it.
        /// </summary>
        public void showFindFeatureForm(Form parent)
        {
            formFind = new FormFind();
            formFind.mapView = this.mapView;
            formFind.gsControl = this;
            formFind.Show(parent);
        }
        public void showGoogleFind(Form parent)
        {
            FormGoogleFind frmGoogleFind = new FormGoogleFind();
            frmGoogleFind.gsControl = this;
            frmGoogleFind.Show(parent);
        }
        /// <summary>
        /// Finds the first feature whose field equals the value and zooms to its bounding box with
        /// a buffer of 1, or 0 for latitude and longitude coordinates. It returns false, with the
        /// view unchanged, when the map is busy or not open.
        /// </summary>
        public bool zoomToFeature(int layer, string fieldname, string value)
        {
            if (this.AllowOperation)
            {
                int featureIndex = Map.Layers.Items(layer).AttributeTable.getFeatureIndexByValue(fieldname, value);
                // Indexes start at 0; -1 means not found, and false is returned with the view
                // unchanged.
                if (featureIndex >= 0)
                {
                    valneza.Feature theFeature = Map.Layers.Items(layer).VectorSource.getFeature(featureIndex, true);
                    double buffer = 1;
                    if (Map.Layout.Transformer.Projection.CoordinateType == valneza.AbstractGSBase.GSCoordinateTypes.ctLatLong)
                    {
                        buffer = 0;
                    }
                    Map.Layout.Transformer.zoomBox(theFeature.BoundingBox.X1, theFeature.BoundingBox.Y1, theFeature.BoundingBox.X2, theFeature.BoundingBox.Y2, buffer);
                    this.Redraw();
                    return true;
                }
                else return false;
            }
            else return false;
        }
        /// <summary>
        /// Saves the view and sets the zoom-in command; the zoom happens later through the mouse
        /// handlers and the interaction manager.
        /// </summary>
        public void ZoomIn()
        {
            if (this.AllowOperation)
            {
                savePreviousZoom();
                loadCursor("zoomin.cur");
                interactionManager.CommandState = InteractionManager.gsCommandStates.csZoomIn;
            }
        }
        /// <summary>
        /// Zooms out at once and redraws, saving the prior view first.
        /// </summary>
        public void ZoomOut()
        {
            if (this.AllowOperation)
            {
                savePreviousZoom();
                mapView.Layout.Transformer.ZoomOut();
                Redraw();
            }
        }
        public void Pan()
        {
            if (this.AllowOperation)
            {
                savePreviousZoom();
                loadCursor("handflat.cur");
                interactionManager.CommandState = InteractionManager.gsCommandStates.csPan;
            }
        }
        /// <summary>
        /// Redraw already raises ViewChangedEvent, so subscribers receive it twice here.
        /// </summary>
        public void ZoomAll()
        {
            if (this.AllowOperation)
            {
                savePreviousZoom();
                this.Map.Layout.Transformer.ZoomAll();
                Redraw();
                OnViewChangedEvent(new gsEventArgs(0, 0));
            }
        }
        /// <summary>
        /// Overwrites the single saved view with the current one.
        /// </summary>
        private void savePreviousZoom()
        {
            previousView.Assign(mapView.Layout.Transformer.CurrentView);
        }
        /// <summary>
        /// Swaps the current and saved views. A saved view with X1 and Y2 both zero counts as none.
        /// The saved view is copied before savePreviousZoom overwrites it, so repeated calls
        /// alternate: from B with A saved, one call shows A with B saved, and the next shows B
        /// again.
        /// </summary>
        public void ZoomPrevious()
        {
            if (this.AllowOperation == true)
            {
                // Don't zoom if no previous view
                if (previousView.X1 == 0 && previousView.Y2 == 0)
                {
                    return;
                }
                valneza.GSRectangle reqView = new valneza.GSRectangle();
                reqView.Assign(previousView);
                savePreviousZoom();
                mapView.Layout.Transformer.CurrentView.Assign(reqView);
                Redraw();
                OnViewChangedEvent(new gsEventArgs(0, 0));
            }
        }
        /// <summary>
        /// True when a map view exists and has either layers or a view type above 0, so a browser
        /// view counts as open even with no layers loaded.
        /// </summary>
        public bool IsMapOpen
        {
            get
            {
                if (this.mapView == null)
                {
                    return false;
                }
                else if (this.mapView.Layers.Count > 0)
                {
                    return true;
                }
                else if (this.mapViewType > 0)
                {
                    return true;
                }
                else
                    return false;
            }
        }
        public bool IsDrawing
        {
            get
            {
                return drawFlag;
            }
        }
        /// <summary>
        /// True only with a map open and no layer redraw in progress; nearly every public command
        /// checks it first.
        /// </summary>
        public bool AllowOperation
        {
            get
            {
                if (!this.IsDrawing && this.IsMapOpen)
                {
                    return true;
                }
                else return false;
            }
        }
        /// <summary>
        /// Sets cancelFlag, which Redraw checks before each layer and each feature. It also clears
        /// drawFlag, the command and the cursor.
        /// </summary>
        public void Cancel()
        {
            cancelFlag = true;
            drawFlag = false;
            interactionManager.CommandState = InteractionManager.gsCommandStates.csNone;
            this.Cursor = Cursors.Default;
        }
        /// <summary>
        /// Cancels first, then saves the current view to the database before clearing the view. It
        /// closes each layer's vector source and attribute table before removing the layers, paints
        /// the blank bitmap, stops the theme timer and hides the browser. With no layers left and
        /// the type reset to 0, IsMapOpen becomes false.
        /// </summary>
        public void CloseMap()
        {
            this.Cancel();
            mapView.updateCurrentView(this.dbConnection);
            mapViewType = 0;
            mapView.ClearView();
            for (int i = 0; i < mapView.Layers.Count; i++)
            {
                mapView.Layers.Items(i).VectorSource.Close();
                mapView.Layers.Items(i).AttributeTable.Close();
            }
            mapView.Layers.Clear();
            mapView.Bitmaps.clearDisplay();
            mapView.Bitmaps.clearPaintBitmap();
            mapView.Bitmaps.paintControl(this.CreateGraphics(), 0, 0);
            themeTimer.Enabled = false;
            webBrowser1.Visible = false;
        }
        /// <summary>
        /// Changes only the map device size, not the control; the next Redraw sets it back to the
        /// control size.
        /// </summary>
        public void forceResize(int w, int h)
        {
            this.mapView.setupDeviceDims(w, h, 0, 0, 0);
            OnViewChangedEvent(new gsEventArgs(0, 0));
        }
        /// <summary>
        /// Rebuilds the browser bitmap at the new size, then resizes the device and raises
        /// ViewChangedEvent. Before createObjects, the device call fails and is caught.
        /// </summary>
        private void zentaZaControl_Resize(object sender, EventArgs e)
        {
            try
            {
                browserBitmap = new Bitmap(Width, Height);
                browserGraphics = Graphics.FromImage(browserBitmap);

                this.mapView.setupDeviceDims(this.Width, this.Height, 0, 0, 0);
                OnViewChangedEvent(new gsEventArgs(0, 0));
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Sets the measure command; the next left press on a feature raises LengthIndicatedEvent
        /// with its layer, feature index and pixel position.
        /// </summary>
        public void measureLength()
        {
            if (this.AllowOperation)
            {
                loadCursor("handpnt.cur");
                interactionManager.CommandState = InteractionManager.gsCommandStates.csMeasureLength;
            }
        }
        private void drawSQLSelected(int layerindex)
        {
            try
            {
                Layer indicatedLayer = mapView.Layers.Items(layerindex);
                if (indicatedLayer.SQL.Length > 0)
                {
                }
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("zentaZaControl.drawSQLSelected", ex, "");
            }
        }
        /// <summary>
        /// Draws straight onto a new control Graphics, not into the map bitmap, so the highlight
        /// lasts only until the control is next painted.
        /// </summary>
        public void drawFeatureSelected(int layer, int fid, valneza.Theme theme)
        {
            mapView.Layers.Items(layer).drawFeatureHighlighted(fid, this.CreateGraphics(), theme, this.highlightBlockTheme, 3);
        }
        public void showLayerControl(Form parent, DBConnection conn)
        {
            FormLayerControl layerControl = new FormLayerControl();
            layerControl.showLayers(parent, this.mapView, conn);
        }
        #region Theme Timer Stuff
        public bool EnableThemeTimer
        {
            set
            {
                themeTimer.Enabled = value;
            }
            get
            {
                return themeTimer.Enabled;
            }
        }
        /// <summary>
        /// For each layer with more than one theme field, moves to the next field and wraps from
        /// the last to 0. With three fields, 2 becomes 0 and 0 becomes 1. ViewDescription takes the
        /// new field's label, so with several such layers the last one wins. It redraws once after
        /// all layers.
        /// </summary>
        private void themeTimer_Tick(object sender, EventArgs e)
        {
            for (int i = 0; i < mapView.Layers.Count; i++)
            {
                if (mapView.Layers.Items(i).AttributeTable.ThemeFields.Count > 1)
                {
                    if (mapView.Layers.Items(i).AttributeTable.ThemeFields.CurrentItem == mapView.Layers.Items(i).AttributeTable.ThemeFields.Count - 1)
                    {
                        mapView.Layers.Items(i).AttributeTable.ThemeFields.CurrentItem = 0;
                    }
                    else
                    {
                        mapView.Layers.Items(i).AttributeTable.ThemeFields.CurrentItem = mapView.Layers.Items(i).AttributeTable.ThemeFields.CurrentItem + 1;
                    }
                    mapView.ViewDescription = mapView.Layers.Items(i).AttributeTable.ThemeFields.CurrentField.Field.FieldLabel;
                    mapView.Layers.Items(i).AttributeTable.themeFieldIndex = -1;
                }
            }
            Redraw();
        }
        #endregion
        /// <summary>
        /// Showing the browser docks it to fill the control; hiding it undocks it.
        /// </summary>
        public bool EnableBrowser
        {
            set
            {
                this.webBrowser1.Visible = value;
                if (value)
                {
                    this.webBrowser1.Dock = DockStyle.Fill;
                }
                else
                {
                    this.webBrowser1.Dock = DockStyle.None;
                }
            }
        }
        /// <summary>
        /// Calls the page's ZoomOut script; a document must already be loaded.
        /// </summary>
        public void googleZoomOut()
        {
            webBrowser1.Document.InvokeScript("ZoomOut");
        }
        /// <summary>
        /// Calls the page's ZoomIn script; a document must already be loaded.
        /// </summary>
        public void googleZoomIn()
        {
            webBrowser1.Document.InvokeScript("ZoomIn");
        }
        protected virtual void OnWebPageLoadedEvent(gsEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs after every completed navigation, including each page rebuild done by Redraw for
        /// browser views.
        /// </summary>
        private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            gsEventArgs ev = new gsEventArgs();
            this.OnWebPageLoadedEvent(ev);
        }
        /// <summary>
        /// Copies whatever is on screen at ControlLeft and ControlTop, at the control's size, into
        /// a new browserBitmap, including any window covering that area. Errors are dropped.
        /// </summary>
        private void copyBrowserToBitmap()
        {
            try
            {
                Size p = this.Size;
                browserBitmap = new Bitmap(Width, Height);
                browserGraphics = Graphics.FromImage(browserBitmap);
                browserGraphics.CopyFromScreen(this.ControlLeft, this.ControlTop, 0, 0, p);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Shows the coordinate list for the feature type, enables its address group only for
        /// browser views, and puts the interaction manager into drawing mode. Until
        /// featureAccepted, geocoding results feed the coordinate list.
        /// </summary>
        public void startDrawFeature(int feattype)
        {
            this.Cursor = Cursors.Cross;
            newFeatureFlag = true;
            formCoordList = FormCoordList.showCoordList(feattype, this);
            if (mapViewType == 1001)
            {
                formCoordList.gbAddr.Enabled = true;
            }
            else
            {
                formCoordList.gbAddr.Enabled = false;
            }
            interactionManager.startDrawNewFeature(feattype);
            this.newFeatureFlag = true;
        }
        /// <summary>
        /// Raises FeatureCreatedEvent first, then leaves drawing mode and clears the command and
        /// cursor.
        /// </summary>
        public void featureAccepted(gsEventArgs e)
        {
            this.OnFeatureCreatedEvent(e);
            newFeatureFlag = false;
            this.interactionManager.CommandState = InteractionManager.gsCommandStates.csNone;
            this.Cursor = Cursors.Default;
        }
        /// <summary>
        /// Null until startDrawFeature; the map-click handler checks for null, and MouseDown uses
        /// it inside its catch.
        /// </summary>
        FormCoordList formCoordList;    // Launched to enter coordinates
        private void button1_Click(object sender, EventArgs e)
        {
            copyBrowserToBitmap();
        }
        /// <summary>
        /// Calls the page script that clears the temporary feature drawn in the browser.
        /// </summary>
        private void clearNewFeatureGoogle()
        {
            webBrowser1.Document.InvokeScript("clearNewFeature");
        }
        /// <summary>
        /// Passes one map coordinate to the page script's addNewFeatPoint.
        /// </summary>
        private void addNewFeatureGoogle(double x, double y)
        {
            object[] parms = new object[2];
            parms[0] = x;
            parms[1] = y;
            webBrowser1.Document.InvokeScript("addNewFeatPoint", parms);
        }
        /// <summary>
        /// Set by openForGeocoding and writeInitialGoogleMap; reopenGoogle navigates back to the
        /// HTML page.
        /// </summary>
        string lastGoogleJS = "", lastGoogleHTML = "";


        KMLProducer kmlProducer = new KMLProducer();
        /// <summary>
        /// Shows the feature being drawn without storing it. Browser views clear the page's
        /// temporary feature and send map coordinates, sending only the first point for point
        /// features and calling drawNewPoint after each point otherwise. Other views draw in pixels
        /// on a fresh control Graphics. Point features need at least one point, and rectangles and
        /// ellipses need at least two.
        /// </summary>
        public void drawNewFeatureTemp(int ftype, List<GSPoint> points)
        {
            StringBuilder red20path = new StringBuilder(cursorFolder); 
            red20path.Append("sym20.png");
            Theme t = new Theme();
            t.ThemePen = Pens.Red;
            t.LineWidth = 2;
            t.SymbolImageFile = red20path.ToString();
            Graphic g = new Graphic(points.Count);
            for (int i = 0; i < points.Count; i++)
            {
                GSPoint p = points[i];
                // Converts a copy of each point from map to pixel coordinates for the Graphic.
                mapView.Layout.Transformer.CoordinateToDevice(ref p);
                g.addPoint(p.iX, p.iY, true);
            }
            if (mapViewType == 1001)
            {
                clearNewFeatureGoogle();
                switch (ftype)
                {
                    case nftPoint:
                        addNewFeatureGoogle(points[0].X, points[0].Y);
                        webBrowser1.Document.InvokeScript("drawNewPoint");
                        break;
                    default:
                        for (int i = 0; i < points.Count; i++)
                        {
                            addNewFeatureGoogle(points[i].X, points[i].Y);
                            webBrowser1.Document.InvokeScript("drawNewPoint");
                        }
                        break;
                }    
            }
            else
            {
                Graphics theGraphics = this.CreateGraphics();
                switch (ftype)
                {
                    case nftPoint:
                        g.drawSymbol(theGraphics, t, points[0].iX, points[0].iY, 100);
                        break;
                    case nftLine:
                        g.drawLine(theGraphics, t);
                        break;
                    case nftPolygon:
                        g.drawPolygon(theGraphics, t);
                        break;
                    case nftRectangle:
                        g.drawRectangle(theGraphics, t, points[0].iX, points[0].iY, points[1].iX, points[1].iY);
                        break;
                    case nftEllipse:
                        g.drawEllipse(theGraphics, t, points[0].iX, points[0].iY, points[1].iX, points[1].iY);
                        break;
                    case nftArc:
                        break;
                    case nftArrow:
                        break;
                }
            }
        }
    }
}
