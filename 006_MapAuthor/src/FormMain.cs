/*
 * Main window of the map authoring program: a map control filling the form, a menu built in code,
 * and a status line. Menu items and map-control events go through the shared MAuthController,
 * which holds the connection, the logged-in user and CurrentMapID, the id of the map on show.
 * Shapes the user draws are stored as user_feat and user_coord rows on the open map's user layer.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using gsControl;
using QuasaVia;
using valneza;

namespace MapAuthor
{
    /// <summary>
    /// The main window: the map control, and a menu that reaches each job of the program. After a
    /// dialog that changes the open map, the map is opened again so the change shows.
    /// </summary>
    public class FormMain : Form
    {
        private MAuthController mauthController;
        private zentaZaControl mapControl;
        private MenuStrip menuStrip1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel labStatus;

        public FormMain(MAuthController ctl)
        {
            // Must be set before InitializeComponent, which reads mauthController.ApplicationPath
            // for the map control's folders.
            mauthController = ctl;
            InitializeComponent();
        }

        public zentaZaControl MapControl
        {
            get { return mapControl; }
        }

        private int UserID
        {
            get { return mauthController.LoggedInUser.Metatable.ID; }
        }

        #region Maps
        /// <summary>
        /// Closes any open map before loading id and records id as CurrentMapID, so reopenMap and
        /// the layer and publish items act on it; the title shows the map's ViewDescription.
        /// </summary>
        public void openMap(int id)
        {
            if (mapControl.IsMapOpen)
                mapControl.CloseMap();
            mauthController.CurrentMapID = id;
            mapControl.openFromDB(mauthController.Connection, id, UserID);
            this.Text = "MapAuthor - " + mapControl.Map.ViewDescription;
        }

        /// <summary>
        /// Does nothing when CurrentMapID is 0 or less; otherwise loads the same map again from the
        /// database.
        /// </summary>
        private void reopenMap()
        {
            if (mauthController.CurrentMapID > 0)
                openMap(mauthController.CurrentMapID);
        }

        /// <summary>
        /// Resetting CurrentMapID to 0 makes reopenMap, Map properties and Add layer do nothing
        /// until another map is opened.
        /// </summary>
        private void closeMap()
        {
            if (mapControl.IsMapOpen)
                mapControl.CloseMap();
            mauthController.CurrentMapID = 0;
            this.Text = "MapAuthor";
        }

        /// <summary>
        /// FormMap.appendMap gives the new map's id; only a positive id is opened.
        /// </summary>
        private void newMap(int maptype)
        {
            int id = FormMap.appendMap(this, mauthController, maptype);
            if (id > 0)
                openMap(id);
        }

        private void miOpen_Click(object sender, EventArgs e)
        {
            int id = FormLookup.showLookup(mauthController, this, "select map_view_id, map_view_name from map_view order by map_view_name",
                "Open map", "Map:");
            if (id > 0)
                openMap(id);
        }

        private void miProperties_Click(object sender, EventArgs e)
        {
            if (mauthController.CurrentMapID <= 0)
                return;
            FormMap.updateMap(this, mauthController, mauthController.CurrentMapID);
            reopenMap();
        }

        /// <summary>
        /// Returns the chosen path, or an empty string on cancel, which callers test through
        /// Length.
        /// </summary>
        private string askFile(string filter)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = filter;
            return sfd.ShowDialog(this) == DialogResult.OK ? sfd.FileName : "";
        }

        /// <summary>
        /// Nothing is published unless a file was chosen and a map is current.
        /// </summary>
        private void miPublish_Click(object sender, EventArgs e)
        {
            string file = askFile("Web pages (*.html)|*.html");
            if (file.Length > 0 && mauthController.CurrentMapID > 0)
                mapControl.publishGoogleMap(mauthController.Connection, file, mauthController.CurrentMapID, UserID);
        }

        private void miSavePNG_Click(object sender, EventArgs e)
        {
            string file = askFile("PNG images (*.png)|*.png");
            if (file.Length > 0)
                mapControl.saveAsPNG(file);
        }
        #endregion

        #region Layers
        private void miAddLayer_Click(object sender, EventArgs e)
        {
            if (mauthController.CurrentMapID <= 0)
                return;
            FormShapeLayer.addMapLayer(this, mauthController);
            reopenMap();
        }

        /// <summary>
        /// chooseLayer gives 0 when nothing was picked; then no dialog opens and the map is not
        /// reloaded.
        /// </summary>
        private void miEditLayer_Click(object sender, EventArgs e)
        {
            int id = chooseLayer();
            if (id <= 0)
                return;
            FormShapeLayer.updateLayer(this, mauthController.Connection, id, mauthController.ApplicationPath);
            reopenMap();
        }

        /// <summary>
        /// The database id of a shapefile layer of the open map that the user picks, 0 if none.
        /// </summary>
        private int chooseLayer()
        {
            // Builds a bare dialog in code: a list filling the form and an OK button docked below,
            // which is also the AcceptButton, so Enter confirms.
            Form f = new Form();
            ListBox lb = new ListBox();
            Button ok = new Button();
            lb.Dock = DockStyle.Fill;
            ok.Dock = DockStyle.Bottom;
            ok.Text = "&OK";
            ok.DialogResult = DialogResult.OK;
            f.Controls.Add(lb);
            f.Controls.Add(ok);
            f.AcceptButton = ok;
            f.Text = "Edit layer";
            f.StartPosition = FormStartPosition.CenterParent;
            // IsMapOpen is part of the loop test, so with no map open the list stays empty; only
            // ltShapefile layers are listed.
            for (int i = 0; mapControl.IsMapOpen && i < mapControl.Map.Layers.Count; i++)
            {
                if (mapControl.Map.Layers.Items(i).LayerType == AbstractGSBase.GSLayerTypes.ltShapefile)
                    lb.Items.Add(new LayerItem(mapControl.Map.Layers.Items(i).DatabaseID, mapControl.Map.Layers.Items(i).LayerName));
            }
            if (lb.Items.Count > 0)
                lb.SelectedIndex = 0;
            // Closing the window other than by OK, or an empty list, gives 0.
            if (f.ShowDialog(this) != DialogResult.OK || lb.SelectedItem == null)
                return 0;
            return ((LayerItem)lb.SelectedItem).ID;
        }

        /// <summary>
        /// Pairs a layer's database id with its name; ToString supplies the text the ListBox shows.
        /// </summary>
        private class LayerItem
        {
            public int ID;
            private string text;
            public LayerItem(int id, string name)
            {
                ID = id;
                text = name;
            }
            public override string ToString()
            {
                return text;
            }
        }

        /// <summary>
        /// Shown only with a map open; the map is reloaded after the dialog closes.
        /// </summary>
        private void miShowLayers_Click(object sender, EventArgs e)
        {
            if (!mapControl.IsMapOpen)
                return;
            mapControl.showLayerControl(this, mauthController.Connection);
            reopenMap();
        }
        #endregion

        #region Map control events
        private void mapControl_FeatureIndicatedEvent(object sender, gsEventArgs e)
        {
            mapControl.showFeatureData(this, e);
        }

        /// <summary>
        /// Sums the projected length of each geometry of the indicated feature with the layout's
        /// transformer; parts of 120.5 and 30.25 show as Length: 150.75, always with two decimals.
        /// </summary>
        private void mapControl_LengthIndicatedEvent(object sender, gsEventArgs e)
        {
            Feature f = mapControl.Map.Layers.Items(e.Layer).VectorSource.getFeature(e.Feature, true);
            double length = 0;
            for (int i = 0; i < f.Geometries.Count; i++)
                length += f.Geometries.Items(i).calcProjectedLength(mapControl.Map.Layout.Transformer);
            labStatus.Text = string.Format("Length: {0:0.00}", length);
        }

        private void mapControl_GeneralIndicatedEvent(object sender, gsEventArgs e)
        {
            labStatus.Text = mapControl.Map.Layers.Items(e.Layer).LayerName + ", feature " + e.Feature;
        }

        private void mapControl_GeocodedEvent(object sender, gsEventArgs e)
        {
            labStatus.Text = "Addresses geocoded: " + e.GeocodingAddressCount;
        }

        /// <summary>
        /// Keeps a drawn feature and its vertices on the map's user layer, where the Google page
        /// reads them; a map without one (a shapefile map) keeps nothing.
        /// </summary>
        private void mapControl_FeatureCreatedEvent(object sender, gsEventArgs e)
        {
            // An empty point list or no current map stores nothing.
            if (e.Points.Count == 0 || mauthController.CurrentMapID <= 0)
                return;
            DBConnection conn = mauthController.Connection;
            int layer = new MapModel(conn, mauthController.CurrentMapID).getUserLayerID();
            if (layer == 0)
                return;
            // The feature id comes from conn.NextID before its insert, so the coordinate rows
            // below can refer to it.
            int feature = conn.NextID();
            conn.StartCommand("insert into user_feat(user_feat_id, layer_id, feature_type_id, theme_id, user_feat_descr) values(?, ?, ?, ?, ?)");
            conn.AddParameter("id", feature);
            conn.AddParameter("layer", layer);
            conn.AddParameter("type", e.FeatureType);
            conn.AddParameter("theme", new ThemeModel(conn).getRandomTheme());
            conn.AddParameter("descr", "");
            conn.CommitCommand("user_feat", "FormMain.mapControl_FeatureCreatedEvent", 0);
            // One user_coord row per point, each with its own NextID; dispord is the point's
            // index, so three points are stored as 0, 1 and 2 in drawing order.
            for (int i = 0; i < e.Points.Count; i++)
            {
                conn.StartCommand("insert into user_coord(user_coord_id, user_feat_id, user_coord_x, user_coord_y, user_coord_dispord) values(?, ?, ?, ?, ?)");
                conn.AddParameter("id", conn.NextID());
                conn.AddParameter("feature", feature);
                conn.AddParameter("x", e.Points[i].X);
                conn.AddParameter("y", e.Points[i].Y);
                conn.AddParameter("dispord", i);
                conn.CommitCommand("user_coord", "FormMain.mapControl_FeatureCreatedEvent", 0);
            }
        }

        /// <summary>
        /// The map control's objects are created when the form is first shown.
        /// </summary>
        private void FormMain_Shown(object sender, EventArgs e)
        {
            mapControl.createObjects();
        }

        /// <summary>
        /// Closing the window closes any open map and clears CurrentMapID.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            closeMap();
        }
        #endregion

        private ToolStripMenuItem item(string name, string text, EventHandler click)
        {
            ToolStripMenuItem mi = new ToolStripMenuItem(text, null, click);
            mi.Name = name;
            return mi;
        }

        /// <summary>
        /// The anonymous method captures feattype, so each Draw item starts drawing with the type
        /// it was built with; the rectangle item passes 5010 as a literal.
        /// </summary>
        private ToolStripMenuItem drawItem(string name, string text, int feattype)
        {
            return item(name, text, delegate { mapControl.startDrawFeature(feattype); });
        }

        /// <summary>
        /// The map control's five events are wired to the handlers above, and the menus are built
        /// with item and drawItem.
        /// </summary>
        private void InitializeComponent()
        {
            this.mapControl = new zentaZaControl();
            this.menuStrip1 = new MenuStrip();
            this.statusStrip1 = new StatusStrip();
            this.labStatus = new ToolStripStatusLabel();
            this.SuspendLayout();
            // 
            // mapControl
            // 
            this.mapControl.Dock = DockStyle.Fill;
            this.mapControl.Name = "mapControl";
            this.mapControl.TempFolder = mauthController.ApplicationPath + "temp\\";
            this.mapControl.CursorFolder = mauthController.ApplicationPath;
            this.mapControl.FeatureIndicatedEvent += new gsEventHandler(this.mapControl_FeatureIndicatedEvent);
            this.mapControl.LengthIndicatedEvent += new gsEventHandler(this.mapControl_LengthIndicatedEvent);
            this.mapControl.GeneralIndicatedEvent += new gsEventHandler(this.mapControl_GeneralIndicatedEvent);
            this.mapControl.GeocodedEvent += new gsEventHandler(this.mapControl_GeocodedEvent);
            this.mapControl.FeatureCreatedEvent += new gsEventHandler(this.mapControl_FeatureCreatedEvent);
            // 
            // menuStrip1
            // 
            ToolStripMenuItem miFile = new ToolStripMenuItem("&File");
            miFile.DropDownItems.AddRange(new ToolStripItem[] {
                item("miNewGoogle", "New &Google map...", delegate { newMap(1001); }),
                item("miNewShape", "New &shapefile map...", delegate { newMap(1002); }),
                item("miOpen", "&Open map...", this.miOpen_Click),
                item("miProperties", "Map &properties...", this.miProperties_Click),
                item("miPublish", "Publish Google map...", this.miPublish_Click),
                item("miSavePNG", "Save as PN&G...", this.miSavePNG_Click),
                item("miCopy", "&Copy", delegate { mapControl.copyToClipboard(); }),
                item("miPrint", "P&rint...", delegate { mapControl.printMap(); }),
                item("miClose", "C&lose map", delegate { closeMap(); }),
                item("miExit", "E&xit", delegate { this.Close(); }) });
            ToolStripMenuItem miLayer = new ToolStripMenuItem("&Layer");
            miLayer.DropDownItems.AddRange(new ToolStripItem[] {
                item("miAddLayer", "&Add layer...", this.miAddLayer_Click),
                item("miEditLayer", "&Edit layer...", this.miEditLayer_Click),
                item("miShowLayers", "&Show or hide layers...", this.miShowLayers_Click) });
            ToolStripMenuItem miView = new ToolStripMenuItem("&View");
            miView.DropDownItems.AddRange(new ToolStripItem[] {
                item("miZoomIn", "Zoom &in", delegate { mapControl.ZoomIn(); }),
                item("miZoomOut", "Zoom &out", delegate { mapControl.ZoomOut(); }),
                item("miZoomAll", "Zoom &all", delegate { mapControl.ZoomAll(); }),
                item("miZoomPrevious", "Zoom &previous", delegate { mapControl.ZoomPrevious(); }),
                item("miPan", "Pa&n", delegate { mapControl.Pan(); }),
                item("miFind", "&Find...", delegate { mapControl.showFindFeatureForm(this); }),
                item("miGoogleFind", "Find an a&ddress...", delegate { mapControl.showGoogleFind(this); }),
                item("miIdentify", "I&dentify", delegate { mapControl.IndicateFeature(); }),
                item("miIndicate", "Indicate", delegate { mapControl.IndicateGeneral(); }),
                item("miMeasure", "&Measure", delegate { mapControl.measureLength(); }),
                item("miCancel", "&Cancel tool", delegate { mapControl.Cancel(); }) });
            ToolStripMenuItem miDraw = new ToolStripMenuItem("&Draw");
            miDraw.DropDownItems.AddRange(new ToolStripItem[] {
                drawItem("miDrawPoint", "&Point", (int)AbstractGSBase.GSUserFeatureTypes.UFTPoint),
                drawItem("miDrawLine", "&Line", (int)AbstractGSBase.GSUserFeatureTypes.UFTLine),
                drawItem("miDrawPolygon", "P&olygon", (int)AbstractGSBase.GSUserFeatureTypes.UFTPolygon),
                drawItem("miDrawRectangle", "&Rectangle", 5010),
                drawItem("miDrawEllipse", "&Ellipse", (int)AbstractGSBase.GSUserFeatureTypes.UFTEllipse) });
            this.menuStrip1.Items.AddRange(new ToolStripItem[] { miFile, miLayer, miView, miDraw });
            this.menuStrip1.Name = "menuStrip1";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.Add(this.labStatus);
            this.statusStrip1.Name = "statusStrip1";
            // 
            // FormMain
            // 
            this.ClientSize = new Size(900, 650);
            this.Controls.Add(this.mapControl);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.statusStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "FormMain";
            this.Text = "MapAuthor";
            this.Shown += new EventHandler(this.FormMain_Shown);
            this.FormClosing += new FormClosingEventHandler(this.FormMain_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
