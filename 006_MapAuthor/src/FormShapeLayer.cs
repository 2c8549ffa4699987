/*
 * A dialog for creating or editing one shapefile map layer. There are two static entry points.
 * addMapLayer picks a shapefile and a representation, checks the file, creates the external-data,
 * layer and field-definition rows, then shows the dialog. updateLayer loads an existing layer row
 * and shows the dialog. On Load the form fills its controls, theme pickers, label-field combo and
 * field-definition grid from layerModel. Every close that is not a cancel writes the form back
 * through layerModel, saves edited grid rows, may open a theme dialog and may write a KML file.
 * layerModel and dbConnection must be set before the form is shown, because both handlers use
 * them.
 */
using System.Windows.Forms;
using System.Text;
using System;
using GarsaLix;
using QuasaVia;
using System.Data.OleDb;
using System.Data;

namespace MapAuthor
{
    public class FormShapeLayer : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// This is the base path for the theme controls and the KML output. Text is appended to it
        /// directly, so it must end with a path separator.
        /// </summary>
        public string appRoot = "";

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.btnExtData = new System.Windows.Forms.Button();
            this.gbLabels = new System.Windows.Forms.GroupBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.layer_haslabels = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.layer_name = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.labRepType = new System.Windows.Forms.Label();
            this.layer_maxscale = new gsControl.GSNumericText();
            this.layer_minscale = new gsControl.GSNumericText();
            this.labResolution = new System.Windows.Forms.Label();
            this.layer_resolution = new gsControl.GSNumericText();
            this.layer_labelfield = new MapAuthor.DBFCombo();
            this.label_theme_id = new MapAuthor.ThemeControl();
            this.themeControl1 = new MapAuthor.ThemeControl();
            this.btnHelp = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.gbLabels.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Location = new System.Drawing.Point(7, 34);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(632, 365);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.layer_resolution);
            this.tabPage1.Controls.Add(this.labResolution);
            this.tabPage1.Controls.Add(this.btnExtData);
            this.tabPage1.Controls.Add(this.gbLabels);
            this.tabPage1.Controls.Add(this.layer_haslabels);
            this.tabPage1.Controls.Add(this.layer_maxscale);
            this.tabPage1.Controls.Add(this.label4);
            this.tabPage1.Controls.Add(this.layer_minscale);
            this.tabPage1.Controls.Add(this.label3);
            this.tabPage1.Controls.Add(this.themeControl1);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.layer_name);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(624, 339);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "General";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // btnExtData
            // 
            this.btnExtData.Location = new System.Drawing.Point(9, 293);
            this.btnExtData.Name = "btnExtData";
            this.btnExtData.Size = new System.Drawing.Size(121, 23);
            this.btnExtData.TabIndex = 10;
            this.btnExtData.Text = "Refresh external data";
            this.btnExtData.UseVisualStyleBackColor = true;
            // 
            // gbLabels
            // 
            this.gbLabels.Controls.Add(this.layer_labelfield);
            this.gbLabels.Controls.Add(this.label6);
            this.gbLabels.Controls.Add(this.label_theme_id);
            this.gbLabels.Controls.Add(this.label5);
            this.gbLabels.Location = new System.Drawing.Point(9, 183);
            this.gbLabels.Name = "gbLabels";
            this.gbLabels.Size = new System.Drawing.Size(590, 99);
            this.gbLabels.TabIndex = 9;
            this.gbLabels.TabStop = false;
            this.gbLabels.Text = "Label settings";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 65);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(58, 13);
            this.label6.TabIndex = 5;
            this.label6.Text = "Label field:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 29);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(71, 13);
            this.label5.TabIndex = 1;
            this.label5.Text = "Label theme: ";
            // 
            // layer_haslabels
            // 
            this.layer_haslabels.AutoSize = true;
            this.layer_haslabels.Location = new System.Drawing.Point(9, 159);
            this.layer_haslabels.Name = "layer_haslabels";
            this.layer_haslabels.Size = new System.Drawing.Size(121, 17);
            this.layer_haslabels.TabIndex = 8;
            this.layer_haslabels.Text = "Show labels on map";
            this.layer_haslabels.UseVisualStyleBackColor = true;
            this.layer_haslabels.CheckedChanged += new System.EventHandler(this.layer_haslabels_CheckedChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 97);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(114, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Maximum visible scale:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 71);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(111, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Minimum visible scale:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 44);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(76, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Default theme:";
            // 
            // layer_name
            // 
            this.layer_name.Location = new System.Drawing.Point(148, 14);
            this.layer_name.Name = "layer_name";
            this.layer_name.Size = new System.Drawing.Size(451, 20);
            this.layer_name.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Layer description:";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.dataGridView1);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(624, 339);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Info fields";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToOrderColumns = true;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(7, 7);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(611, 301);
            this.dataGridView1.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(479, 405);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(560, 405);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // labRepType
            // 
            this.labRepType.AutoSize = true;
            this.labRepType.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labRepType.Location = new System.Drawing.Point(10, 8);
            this.labRepType.Name = "labRepType";
            this.labRepType.Size = new System.Drawing.Size(41, 13);
            this.labRepType.TabIndex = 7;
            this.labRepType.Text = "label7";
            // 
            // layer_maxscale
            // 
            this.layer_maxscale.Format = "{0:0.0}";
            this.layer_maxscale.Location = new System.Drawing.Point(148, 97);
            this.layer_maxscale.MaxValue = 1.7976931348623157E+308;
            this.layer_maxscale.MinValue = 0;
            this.layer_maxscale.Name = "layer_maxscale";
            this.layer_maxscale.Size = new System.Drawing.Size(98, 20);
            this.layer_maxscale.TabIndex = 7;
            this.layer_maxscale.Value = 0;
            // 
            // layer_minscale
            // 
            this.layer_minscale.Format = "{0:0.0}";
            this.layer_minscale.Location = new System.Drawing.Point(148, 71);
            this.layer_minscale.MaxValue = 1.7976931348623157E+308;
            this.layer_minscale.MinValue = 0;
            this.layer_minscale.Name = "layer_minscale";
            this.layer_minscale.Size = new System.Drawing.Size(98, 20);
            this.layer_minscale.TabIndex = 5;
            this.layer_minscale.Value = 0;
            // 
            // labResolution
            // 
            this.labResolution.AutoSize = true;
            this.labResolution.Location = new System.Drawing.Point(6, 124);
            this.labResolution.Name = "labResolution";
            this.labResolution.Size = new System.Drawing.Size(137, 13);
            this.labResolution.TabIndex = 11;
            this.labResolution.Text = "Google maps resolution (m):";
            // 
            // layer_resolution
            // 
            this.layer_resolution.Format = "{0:0.0}";
            this.layer_resolution.Location = new System.Drawing.Point(148, 124);
            this.layer_resolution.MaxValue = 1.7976931348623157E+308;
            this.layer_resolution.MinValue = 0;
            this.layer_resolution.Name = "layer_resolution";
            this.layer_resolution.Size = new System.Drawing.Size(98, 20);
            this.layer_resolution.TabIndex = 12;
            this.layer_resolution.Value = 0;
            // 
            // layer_labelfield
            // 
            this.layer_labelfield.Location = new System.Drawing.Point(124, 65);
            this.layer_labelfield.Name = "layer_labelfield";
            this.layer_labelfield.Size = new System.Drawing.Size(326, 21);
            this.layer_labelfield.TabIndex = 6;
            // 
            // label_theme_id
            // 
            this.label_theme_id.Location = new System.Drawing.Point(124, 29);
            this.label_theme_id.Name = "label_theme_id";
            this.label_theme_id.Size = new System.Drawing.Size(387, 21);
            this.label_theme_id.TabIndex = 4;
            // 
            // themeControl1
            // 
            this.themeControl1.Location = new System.Drawing.Point(148, 44);
            this.themeControl1.Name = "themeControl1";
            this.themeControl1.Size = new System.Drawing.Size(387, 21);
            this.themeControl1.TabIndex = 3;
            // 
            // btnHelp
            // 
            this.btnHelp.Image = global::MapAuthor.Properties.Resources.help;
            this.btnHelp.Location = new System.Drawing.Point(7, 378);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(26, 27);
            this.btnHelp.TabIndex = 6;
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // FormShapeLayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(651, 440);
            this.Controls.Add(this.labRepType);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormShapeLayer";
            this.Text = "Shapefile layer";
            this.Load += new System.EventHandler(this.FormShapeLayer_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormShapeLayer_FormClosing);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.gbLabels.ResumeLayout(false);
            this.gbLabels.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox layer_name;
        private System.Windows.Forms.Label label2;
        private MapAuthor.ThemeControl themeControl1;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.Label label3;
        private gsControl.GSNumericText layer_maxscale;
        private System.Windows.Forms.Label label4;
        private gsControl.GSNumericText layer_minscale;
        private System.Windows.Forms.GroupBox gbLabels;
        private System.Windows.Forms.CheckBox layer_haslabels;
        private ThemeControl label_theme_id;
        private System.Windows.Forms.Label label5;
        private DBFCombo layer_labelfield;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label labRepType;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.DataGridView dataGridView1;
        private Button btnExtData;
        private Label labResolution;
        private gsControl.GSNumericText layer_resolution;

        /// <summary>
        /// Both static entry points set this field. Load, FormClosing, checkShapeType and
        /// writeLayerToKML all read it.
        /// </summary>
        public LayerModel layerModel;
        /// <summary>
        /// Load replaces this field with a fresh model retrieved by the layer's ext_data_id,
        /// whatever it held before.
        /// </summary>
        public ExternalDataModel extDataModel;
        public DBConnection dbConnection;
        /// <summary>
        /// setupGrid creates this adapter and the data set below it. getGridChanges reads the data
        /// set's pending edits when the form closes.
        /// </summary>
        private OleDbDataAdapter dataAdapter;
        private DataSet dataSet;

        public FormShapeLayer()
        {
            InitializeComponent();
        }

        public static void updateLayer(Form parent, DBConnection conn, int layer, string approot)
        {
            FormShapeLayer aLayer;
            aLayer = new FormShapeLayer();
            aLayer.appRoot = approot;
            aLayer.dbConnection = conn;
            aLayer.extDataModel = new ExternalDataModel(conn);
            aLayer.layerModel = new LayerModel(conn);
            // This loads the layer row by ID so that Load can fill the controls from it.
            aLayer.layerModel.Metatable.Retrieve(layer, conn);
            aLayer.layerModel.EditingState = AbstractModel.eEditStates.esUpdate;
            aLayer.Text = "Update an existing layer";
            // The call blocks until the form closes, and all saving happens in FormClosing before
            // it returns.
            aLayer.ShowDialog(parent);
        }

        private void addColumn(string heading, string field)
        {
            DataGridViewTextBoxColumn col;

            col = new DataGridViewTextBoxColumn();
            col.HeaderText = heading;
            // DataPropertyName binds the column to the named field_def column of the table set as
            // DataSource.
            col.DataPropertyName = field;
            dataGridView1.Columns.Add(col);
        }

        private void setupGrid()
        {
            try
            {
                StringBuilder aSQL;
                DataGridViewCheckBoxColumn col;

                // This selects the field definitions of the current layer only, so Metatable.ID
                // must already identify a saved layer.
                aSQL = new StringBuilder("select field_def_field, field_def_label,");
                aSQL.Append("field_def_isinfo, field_Def_prefix, field_def_suffix, ");
                aSQL.Append("field_def_dispord, field_def_format from field_def where layer_id=");
                aSQL.Append(layerModel.Metatable.ID);

                this.dataAdapter = new OleDbDataAdapter(aSQL.ToString(), dbConnection.Connection);
                this.dataSet = new DataSet();
                // The table name passed here is only a label; the grid is bound through Tables[0].
                this.dataAdapter.Fill(dataSet, "roads");

                dataGridView1.DataSource = dataSet.Tables[0];
                // Binding the DataSource auto-generates one column per query column. Clearing them
                // lets the explicit columns below set the headings, the order and the check-box
                // column for field_def_isinfo.
                dataGridView1.Columns.Clear();
                addColumn("Field name", "field_def_field");
                addColumn("Field label", "field_def_label");
                col = new DataGridViewCheckBoxColumn();
                col.HeaderText = "Show as tooltip / info";
                col.DataPropertyName = "field_def_isinfo";
                dataGridView1.Columns.Add(col);
                addColumn("Prefix", "field_def_prefix");
                addColumn("Suffix", "field_def_suffix");
                addColumn("Display order", "field_def_dispord");
                addColumn("Format string", "field_def_format");
            }
            catch (Exception exc)
            {
                GARLERALogger.LogError("FormShapeLayer.setupGrid", exc);
            }
        }

        private void getGridChanges()
        {
            try
            {
                DataSet changes;
                DataTable updates;
                int i;
                StringBuilder aSQL;

                // GetChanges returns null when no row was edited, so nothing is written in that
                // case.
                changes = dataSet.GetChanges();
                if (changes != null)
                {
                    updates = changes.Tables[0];
                    // Each changed row becomes one UPDATE, matched on the field name and the layer
                    // ID. Text values pass through cleanString and go inside quotes. Display order
                    // and isinfo are appended as they are.
                    for (i = 0; i < updates.Rows.Count; i++)
                    {
                        aSQL = new StringBuilder("update field_def set field_def_label='");
                        aSQL.Append(GARLERAUtilities.cleanString(Convert.ToString(updates.Rows[i]["field_def_label"])));
                        aSQL.Append("',field_def_dispord=");
                        aSQL.Append(updates.Rows[i]["field_def_dispord"]);
                        aSQL.Append(",field_def_format='");
                        aSQL.Append(GARLERAUtilities.cleanString(Convert.ToString(updates.Rows[i]["field_def_format"])));
                        aSQL.Append("',field_def_prefix='");
                        aSQL.Append(GARLERAUtilities.cleanString(Convert.ToString(updates.Rows[i]["field_def_prefix"])));
                        aSQL.Append("',field_def_suffix='");
                        aSQL.Append(GARLERAUtilities.cleanString(Convert.ToString(updates.Rows[i]["field_def_suffix"])));
                        aSQL.Append("',field_def_isinfo=");
                        aSQL.Append(updates.Rows[i]["field_def_isinfo"]);
                        aSQL.Append(" where field_def_field='");
                        aSQL.Append(GARLERAUtilities.cleanString(Convert.ToString(updates.Rows[i]["field_def_field"])));
                        aSQL.Append("' and layer_id=");
                        aSQL.Append(layerModel.Metatable.ID);
                        // Any failure jumps to the catch below, so rows after the failing one are
                        // not written.
                        this.dbConnection.execSQL(aSQL);
                    }
                }
            }
            catch (Exception exc)
            {
                GARLERALogger.LogError("FormShapeLayer.getGridChanges", exc);
            }
        }

        public bool checkShapeType(string shp)
        {
            MapModel map;
            valneza.ShapeVectorSource aVS;
            StringBuilder msg;

            // The map is looked up through the layer's map_view_id. addMapLayer therefore sets
            // that field before calling this method.
            map = new MapModel(this.dbConnection, this.layerModel.AsInt("map_view_id"));
            // The coordinate check runs only for maps whose view_type_id is 1001. Any other map
            // accepts the file unchecked.
            if(map.AsInt("view_type_id")== 1001)
            {
                aVS = new valneza.ShapeVectorSource();
                aVS.OpenFile(shp);
                // Google requires lat-long coordinates. If we are out of bounds
                // we throw a warning and flag the error
                if (aVS.BoundingBox.X1 < -180 || aVS.BoundingBox.X2 > 180 || aVS.BoundingBox.Y1 < -90
                   || aVS.BoundingBox.Y2 > 90)
                {
                    msg = new StringBuilder("The shapefile you chose appears to contain coordinates that ");
                    msg.Append("are not latitude-longitude degree coordinates. Only lat-long degree coordinates are usable ");
                    msg.Append("with Google Maps. Please approach your GIS provider to give you a shapefile containing ");
                    msg.Append("lat-long coordinates.");
                    MessageBox.Show(msg.ToString(), "Incorrect coordinate type", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // For example, a bounding box with X1 at -200 or Y2 at 350000 falls outside
                    // the degree range, so the file is rejected.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// This returns -1 when the user cancels the file dialog, no representation is chosen, a
        /// companion file is missing, or the coordinates fail checkShapeType. It returns 0 when no
        /// external-data row is created. Otherwise it returns the new layer's ID after the dialog
        /// closes.
        /// </summary>
        public static int addMapLayer(Form parent, MAuthController ctl)
        {
            FormShapeLayer aLayer;
            int newType;
            string missingFile;
            int extDataID;
            int layerID;
            FieldDefModel fDefs;

            aLayer = new FormShapeLayer();
            aLayer.appRoot = ctl.ApplicationPath;
            aLayer.dbConnection = ctl.Connection;
            aLayer.openFileDialog1.FileName = "";
            aLayer.openFileDialog1.Filter = "Shapefiles (*.shp)|*.shp";
            aLayer.openFileDialog1.DefaultExt = "shp";
            if (aLayer.openFileDialog1.ShowDialog(parent) == DialogResult.OK)
            {
                // now choose the representation
                newType = FormLookup.showLookup
                (ctl,
                parent,
                "select dimension_id, dimension_descr from dimension where dim_grp_id=4000 order by dimension_descr",
                "Representation",
                "How do you want the new layer to be represented?");
                // Only a positive ID from the lookup counts as a choice.
                if (newType > 0)
                {
                    aLayer.layerModel = new LayerModel(ctl.Connection);
                    aLayer.Text = "New shapefile";

                    missingFile = aLayer.layerModel.checkValidShape(aLayer.openFileDialog1.FileName);
                    // A non-empty result names the missing companion file.
                    if (missingFile.Length > 0)
                    {
                        MessageBox.Show("The shapefile is missing the following file: " + missingFile,
                           "File missing",
                           MessageBoxButtons.OK,
                           MessageBoxIcon.Exclamation);
                        return -1;
                    }
                    // This must come before checkShapeType, which reads map_view_id from this
                    // model.
                    aLayer.layerModel.Metatable.Fields.FieldByName("map_view_id").AsInteger = ctl.CurrentMapID;
                    if (aLayer.checkShapeType(aLayer.openFileDialog1.FileName) == false)
                    {
                        return -1;
                    }
                    extDataID = FormExtData.getNewExtData(aLayer.openFileDialog1.FileName, ctl, aLayer.openFileDialog1.FileName);
                    // Failing here returns 0 rather than -1, and no layer row has been created
                    // yet.
                    if (extDataID <= 0)
                    {
                        return 0;
                    }
                    layerID = aLayer.layerModel.appendShapeLayer(ctl.CurrentMapID, aLayer.openFileDialog1.FileName);
                    aLayer.layerModel.Metatable.Fields.FieldByName("rep_type_id").AsInteger = newType;
                    aLayer.layerModel.Metatable.Fields.FieldByName("ext_data_id").AsInteger = extDataID;
                    // The layer row created by appendShapeLayer is then updated with the
                    // representation and the external-data link.
                    ctl.Connection.execSQL(aLayer.layerModel.Metatable.getUpdateCommand());
                    fDefs = new FieldDefModel(ctl.Connection);
                    // Field definitions are created before the dialog opens, so setupGrid finds
                    // rows for this layer.
                    fDefs.appendFieldsForLayer(aLayer.layerModel.Metatable.ID);

                    aLayer.ShowDialog(parent);
                    return aLayer.layerModel.Metatable.ID;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }

        private void FormShapeLayer_Load(object sender, EventArgs e)
        {
            DimensionModel dim;

            // This centres the form on the screen that contains the origin. For example, a
            // 1920-pixel-wide screen and a 660-pixel-wide form give Left = (1920 - 660) / 2 = 630.
            this.Left = (Screen.GetBounds(new System.Drawing.Point(0, 0)).Width - this.Width) / 2;
            this.Top = (Screen.GetBounds(new System.Drawing.Point(0, 0)).Height - this.Height) / 2;

            dim = new DimensionModel(layerModel.Connection);
            labRepType.Text = "Representation: " + dim.AsString(layerModel.AsInt("rep_type_id"), "dimension_descr");

            layerModel.populateForm(this);

            extDataModel = new ExternalDataModel(dbConnection);
            extDataModel.Metatable.Retrieve(layerModel.AsInt("ext_data_id"), dbConnection);
            // The refresh button is shown for every external data type except 11001.
            if (extDataModel.AsInt("data_type_id") != 11001)
            {
                btnExtData.Visible = true;
            }
            else
            {
                btnExtData.Visible = false;
            }
            // The default-theme and label-theme pickers get the same arguments except the fifth
            // flag, which is false here and true for the label theme.
            themeControl1.Populate
                (this, layerModel.Connection, layerModel.AsInt("default_theme_id"), appRoot, false, true);
            label_theme_id.Populate
                (this, layerModel.Connection, layerModel.AsInt("label_theme_id"), appRoot, true, true);

            string dbf = layerModel.getDBF();

            // The combo preselects the stored label field, or falls back to the first DBF field.
            layer_labelfield.Populate(dbf, layerModel.AsString("layer_labelfield"));

            // This runs after populateForm has set the check box, so the label group's enabled
            // state matches the loaded value.
            disenLabels();
            setupGrid();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancel comes before Close because Close raises FormClosing. That handler skips all
            // saving only when EditingState is esCancelled.
            layerModel.Cancel();
            this.Close();
        }

        /// <summary>
        /// This runs for OK, for the window's close box and for any other close. Every close except
        /// a cancel saves the layer.
        /// </summary>
        private void FormShapeLayer_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (layerModel.EditingState != AbstractModel.eEditStates.esCancelled)
            {
                layerModel.retrieveForm(this);
                // These three values come from custom controls and are copied in after
                // retrieveForm.
                layerModel.Metatable.Fields.FieldByName("default_theme_id").AsInteger = this.themeControl1.SelectedThemeID;
                layerModel.Metatable.Fields.FieldByName("label_theme_id").AsInteger = this.label_theme_id.SelectedThemeID;
                layerModel.Metatable.Fields.FieldByName("layer_labelfield").AsString = layer_labelfield.SelectedField;
                layerModel.doSubmit();
                // Grid edits go straight to field_def through dbConnection, after the layer row is
                // submitted.
                this.getGridChanges();
                switch (layerModel.AsInt("rep_type_id"))
                {
                    // Representation 4002 opens the distinct-theme dialog and 4003 the
                    // numeric-theme dialog. 4004, 4005 and any other value open nothing.
                    case 4002:
                        FormDistinctThemes.showThemes(this, layerModel.Metatable.ID, dbConnection);
                        break;
                    case 4003:
                        FormNumericThemes.showThemes(this, layerModel.Metatable.ID, dbConnection);
                        break;
                    case 4004:
                        break;
                    case 4005:
                        break;
                }
                // The KML is written last, because the layer is reloaded from the database by its
                // ID and must see the saved values.
                this.writeLayerToKML();
            }
        }

        private void writeLayerToKML()
        {
            try
            {
                MapModel aMap;
                valneza.Layer aLayer;
                StringBuilder fName;
                valneza.CoordinateTransformer itran;

                aMap = new MapModel(dbConnection, this.layerModel.AsInt("map_view_id"));
                // A KML file is written only for maps whose view_type_id is 1001.
                if (aMap.AsInt("view_type_id") == 1001)
                {
                    aLayer = new valneza.Layer();
                    aLayer.loadFromDB(dbConnection, layerModel.AsInt("layer_id"));
                    fName = new StringBuilder(appRoot);
                    fName.Append("temp\\");
                    fName.Append(layerModel.AsInt("layer_id"));
                    // For layer 42 the path is appRoot + "temp\42.kml".
                    fName.Append(".kml");
                    itran = new valneza.CoordinateTransformer();
                    itran.BoundingRect.X1 = -180;
                    itran.BoundingRect.Y1 = -90;
                    itran.BoundingRect.X2 = 180;
                    itran.BoundingRect.Y2 = 90;
                    // The bounding, global and current-view rectangles are all set to the whole
                    // range of -180..180 by -90..90 degrees, so coordinates are written against
                    // the full globe.
                    itran.GlobalRect.Assign(itran.BoundingRect);
                    itran.CurrentView.Assign(itran.BoundingRect);
                    aLayer.writeToKML(fName.ToString(), itran);
                }
            }
            catch (Exception exc)
            {
                GARLERALogger.LogError("FormShapeLayer.writeLayerToKML", exc);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Saving happens in FormClosing, which Close raises.
            this.Close();
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            layerModel.launchHelpURL();
        }

        private void layer_haslabels_CheckedChanged(object sender, EventArgs e)
        {
            disenLabels();
        }

        /// <summary>
        /// The label group is enabled exactly when "Show labels on map" is checked. Both Load and
        /// the check box's CheckedChanged handler call this method.
        /// </summary>
        private void disenLabels()
        {
            if (this.layer_haslabels.Checked)
            {
                this.gbLabels.Enabled = true;
            }
            else
            {
                this.gbLabels.Enabled = false;
            }            
        }
    }
}
