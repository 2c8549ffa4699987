/*
 * Opens a dialog that edits one map row through a MapModel, reached only through the static
 * updateMap and appendMap, which fill mapModel before ShowDialog. Both pick which group box to
 * show from the map type: type 1002 shows the shape group and moves it up into the Google group's
 * place, and any other type shows the Google group. On load the model fills the controls. Each
 * close except Cancel reads the controls back and submits the model.
 */
using System;
using System.Windows.Forms;
using GarsaLix;


namespace MapAuthor {
    public partial class FormMap: Form {
        /// <summary>
        /// Must be assigned before the dialog is shown, because FormMap_Load and
        /// FormMap_FormClosing both use it without a null check.
        /// </summary>
        public MapModel mapModel;
        /// <summary>
        /// Passed to bgTheme.Populate on load; only the type 1002 paths set it, so other maps pass
        /// an empty string.
        /// </summary>
        public string appRoot="";

        public FormMap() {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the row mapid and marks it for update; saving happens in FormMap_FormClosing, so
        /// this method does nothing after ShowDialog returns.
        /// </summary>
        public static void updateMap(Form parent, MAuthController ctl, int mapid)
        {
            FormMap f = new FormMap();
            f.mapModel = new MapModel(ctl.Connection);
            f.mapModel.Metatable.Retrieve(mapid, ctl.Connection);
            f.mapModel.EditingState = AbstractModel.eEditStates.esUpdate;
            if (f.mapModel.AsInt("view_type_id") == 1002)
            {
                f.appRoot = ctl.ApplicationPath;
                f.gbGoogle.Visible = false;
                f.gbShape.Visible = true;
                f.gbShape.Top = f.gbGoogle.Top;
            }
            else
            {
                f.gbGoogle.Visible = true;
                f.gbShape.Visible = false;
            }
            f.ShowDialog(parent);
        }

        /// <summary>
        /// Returns the new map's EditingID, or -1 when the user cancels the shapefile step for a
        /// type 1002 map.
        /// </summary>
        public static int appendMap(Form parent, MAuthController ctl, int maptype)
        {
            FormMap f = new FormMap();
            f.mapModel = new MapModel(ctl.Connection);
            int mapid;
            if (maptype == 1002)
            {
                f.appRoot = ctl.ApplicationPath;
                f.gbGoogle.Visible = false;
                f.gbShape.Visible = true;
                f.gbShape.Top = f.gbGoogle.Top;
                // Kept so that a cancelled layer choice can put the controller's current map back.
                int oldMapID = ctl.CurrentMapID;
                mapid = f.mapModel.appendMap(maptype, ctl.LoggedInUser.Metatable.ID, true);
                // The new map becomes current before FormShapeLayer.addMapLayer is called with the
                // controller.
                ctl.CurrentMapID = mapid;
                MessageBox.Show("Please select a shapefile for your new map now.", "New map",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                int layer = FormShapeLayer.addMapLayer(f, ctl);
                // A new map row has already been appended and set as the current map by this
                // point. Cancelling here removes that row and puts the current map back.
                if (layer <= 0) // they cancelled
                {
                    f.mapModel.doDelete(mapid);
                    ctl.CurrentMapID = oldMapID;
                    return -1;
                }
                // The map takes its rectangle and coordinate type from the chosen layer. A user
                // view with the same rectangle is inserted, and the name drops the layer name's
                // last three characters: a nine-character layer name keeps its first six.
                LayerModel layerModel = new LayerModel(ctl.Connection);
                layerModel.Metatable.Retrieve(layer, ctl.Connection);
                f.mapModel.setRectangle(layerModel.getLayerRectangle());
                f.mapModel.Metatable.Fields.FieldByName("coord_type_id").AsInteger = layerModel.getCoordinateType();
                UserViewModel userViewModel = new UserViewModel(ctl.Connection);
                userViewModel.insertNewView(mapid, ctl.LoggedInUser.Metatable.ID, layerModel.getLayerRectangle());
                f.mapModel.Metatable.Fields.FieldByName("map_view_name").AsString = "New map: " + layerModel.AsString("layer_name").Substring(0,
                    layerModel.AsString("layer_name").Length - 3);
            }
            else
            {
                f.gbGoogle.Visible = true;
                f.gbShape.Visible = false;
                f.mapModel.appendMap(maptype, ctl.LoggedInUser.Metatable.ID, false);
            }
            f.ShowDialog(parent);
            // Runs only if the model still reports esInsert after the dialog closes; for type 1001
            // a Google layer is then added and the map becomes current.
            if (f.mapModel.EditingState == AbstractModel.eEditStates.esInsert)
            {
                if (maptype == 1001)
                {
                    LayerModel layerModel = new LayerModel(ctl.Connection);
                    layerModel.appendGoogleLayerForNewMap(f.mapModel.EditingID);
                    ctl.CurrentMapID = f.mapModel.EditingID;
                }
            }
            return f.mapModel.EditingID;
        }


        #region Form events


        /// <summary>
        /// Centres the form on the screen that holds point (0,0), then fills the controls and the
        /// theme picker from the model.
        /// </summary>
        private void FormMap_Load(object sender, EventArgs e) {
            this.Left  = (Screen.GetBounds(new System.Drawing.Point(0, 0)).Width - this.Width) / 2;
            this.Top = (Screen.GetBounds(new System.Drawing.Point(0, 0)).Height - this.Height) / 2;
            mapModel.populateForm(this);
            bgTheme.Populate(this, mapModel.Connection, mapModel.AsInt("back_theme_id"), appRoot, false, true);
        }



        /// <summary>
        /// Cancel marks the model before Close, so FormMap_FormClosing sees esCancelled and does
        /// not save.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e) {
            mapModel.Cancel();
            Close();
        }

        /// <summary>
        /// Any close that is not a cancel (the OK button or the title-bar close) reads the controls
        /// and the chosen theme back and submits.
        /// </summary>
        private void FormMap_FormClosing(object sender, FormClosingEventArgs e) {
            if (mapModel.EditingState != AbstractModel.eEditStates.esCancelled) {
                mapModel.retrieveForm(this);
                mapModel.Metatable.Fields.FieldByName("back_theme_id").AsInteger = bgTheme.SelectedThemeID;
                mapModel.doSubmit();
            }
        }

        private void btnOK_Click(object sender, EventArgs e) {
            this.Close();
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            mapModel.launchHelpURL();
        }


        
        #endregion
    }
}
