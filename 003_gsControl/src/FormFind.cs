/*
 * Lets the user pick a layer shown in the legend and one of its label fields, then searches that
 * layer's attribute records as the user types, keeping the first record whose value starts with
 * the typed text (ignoring case). createFind binds the map view and control before the form is
 * shown. On load the form centres itself and fills the layer list, which in turn fills the field
 * list. layerIndexes maps list positions to map layer indices, and layerIndex and featureID keep
 * the last match for the zoom button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using valneza;
using QuasaVia;

namespace gsControl
{
    /// <summary>
    /// Provides a typical "find" form for finding text in an attribute column of a layer
    /// </summary>
    public class FormFind : Form
    {
        /// <summary>
        /// Read by populateLayers during Load, so it must be set (through createFind) before the
        /// form is shown.
        /// </summary>
        public MapView mapView;
        public zentaZaControl gsControl;

        /// <summary>
        /// Map layer index of the last match; stays -1 until a record matches.
        /// </summary>
        private int layerIndex = -1;
        // the map layer index of each layer in cbLayer
        private System.Collections.Generic.List<int> layerIndexes = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Row number of the last match, later passed to getFeature as the feature ID; reset to -1
        /// whenever the field list is rebuilt, which disables zooming until a new match.
        /// </summary>
        private int featureID = -1;

        private Button btnClose;
        private Label label1;
        private ComboBox cbLayer;
        private Label label2;
        private ComboBox cbField;
        private Label label3;
        private TextBox txtValue;
        private Label labFound;
        private Button btnZoomToFeature;
        private Label label4;
        private IContainer components = null;

        public FormFind()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The plain constructor leaves mapView and gsControl null, and Load would then fail on
        /// mapView.
        /// </summary>
        public static FormFind createFind(zentaZaControl gs)
        {
            FormFind ff = new FormFind();
            ff.mapView = gs.Map;
            ff.gsControl = gs;
            return ff;
        }

        private void FormFind_Load(object sender, EventArgs e)
        {
            // Centres on the screen holding the form: a 1920-pixel-wide screen and a
            // 520-pixel-wide form give Left = 700.
            this.Left = (Screen.GetBounds(this).Width - this.Width) / 2;
            this.Top = (Screen.GetBounds(this).Height - this.Height) / 2;

            populateLayers();
        }

        /// <summary>
        /// Fills the combobox for layers
        /// </summary>
        private void populateLayers()
        {
            cbLayer.Items.Clear();
            layerIndexes.Clear();
            for (int n = 0; n < mapView.Layers.Count; n++)
            {
                if (mapView.Layers.Items(n).ShowInLegend)
                {
                    cbLayer.Items.Add(mapView.Layers.Items(n).LayerName);
                    layerIndexes.Add(n);
                    if (n == mapView.ActiveLayerIndex)
                    {
                        // Combo items are only added for layers shown in the legend, so the combo
                        // index is looked up in layerIndexes to find the map layer.
                        cbLayer.SelectedIndex = cbLayer.Items.Count - 1;
                    }
                }
            }
            // The active layer is not in the legend list, so the last listed layer is chosen
            // instead.
            if (cbLayer.SelectedIndex == -1)
            {
                cbLayer.SelectedIndex = cbLayer.Items.Count - 1;
            }
            // Setting SelectedIndex may already have rebuilt the fields through
            // cbLayer_SelectedIndexChanged; calling it here also covers the case where the
            // selection did not change.
            populateFieldNames();
        }

        /// <summary>
        /// Fills the combobox for fields
        /// </summary>
        private void populateFieldNames()
        {
            // Clears the previous result so the zoom button cannot act on a row from another layer
            // or field.
            labFound.Text = "";
            txtValue.Text = "";
            featureID = -1;
            cbField.Items.Clear();
            // Fields are added in LabelFields order, so a cbField index is also a LabelFields
            // index, which findValue relies on.
            for (int n = 0; n < mapView.Layers.Items(layerIndexes[cbLayer.SelectedIndex]).AttributeTable.LabelFields.Count; n++)
            {
                cbField.Items.Add(mapView.Layers.Items(layerIndexes[cbLayer.SelectedIndex]).AttributeTable.LabelFields.Items(n).FieldLabel);
            }
            if (cbField.Items.Count > 0)
            {
                cbField.SelectedIndex = 0;
            }
        }

        private void cbLayer_Click(object sender, EventArgs e)
        {
        }

        private void cbValue_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Runs the find
        /// </summary>
        private void findValue()
        {
            // Linear scan that stops at the first hit: typing "ams" matches "Amsterdam". Values
            // shorter than the text are skipped before Substring is called, and empty text matches
            // the first non-empty value. With no hit, the last match and labFound stay as they
            // were.
            AbstractAttrTable tbl = mapView.Layers.Items(layerIndexes[cbLayer.SelectedIndex]).AttributeTable;
            for (int rowno = 0; rowno < tbl.RecordCount(); rowno++)
            {
                // The cursor is moved first because getFieldValue reads from the current record.
                tbl.gotoRecord(rowno);
                string val = tbl.getFieldValue(tbl.LabelFields.Items(cbField.SelectedIndex).FieldName);
                if (val.Length > 0 && val.Length >= txtValue.Text.Length && val.Substring(0, txtValue.Text.Length).ToLower().CompareTo(txtValue.Text.ToLower()) == 0)
                {
                    labFound.Text = val;
                    layerIndex = layerIndexes[cbLayer.SelectedIndex];
                    featureID = rowno;
                    break;
                }
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void cbLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            populateFieldNames();
        }

        private void txtValue_KeyUp(object sender, KeyEventArgs e)
        {
            // Searches again on every key release, so the result follows the text as it is typed.
            findValue();
        }

        private void btnZoomToFeature_Click(object sender, EventArgs e)
        {
            if (layerIndex >= 0 && featureID >= 0)
            {
                // The attribute row number from findValue serves as the feature ID here.
                Feature feat = mapView.Layers.Items(layerIndex).VectorSource.getFeature(featureID, true);
                double buffer = 0.0;
                if (mapView.Layout.Transformer.Projection.CoordinateType == AbstractGSBase.GSCoordinateTypes.ctLatLong)
                    buffer = 0.0000000000;
                // Pads the box by a quarter of its width on the left and right and a quarter of its
                // height above and below; a 100-unit-wide feature gets 25 units of side margin.
                double deltax = (feat.BoundingBox.X2 - feat.BoundingBox.X1) / 4;
                double deltay = (feat.BoundingBox.Y2 - feat.BoundingBox.Y1) / 4;
                // Zooms to the padded box and redraws before the highlight is drawn, so the
                // highlight lands on the new view.
                mapView.Layout.Transformer.zoomBox(feat.BoundingBox.X1 - deltax, feat.BoundingBox.Y1 - deltay, feat.BoundingBox.X2 + deltax, feat.BoundingBox.Y2 + deltay, buffer);
                gsControl.Redraw();

                // The selected feature is outlined with a 5-pixel red pen.
                Theme thm = new Theme();
                thm.ThemePen = new Pen(Brushes.Red, 5);
                gsControl.drawFeatureSelected(layerIndex, featureID, thm);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnClose = new Button();
            this.label1 = new Label();
            this.cbLayer = new ComboBox();
            this.label2 = new Label();
            this.cbField = new ComboBox();
            this.label3 = new Label();
            this.txtValue = new TextBox();
            this.labFound = new Label();
            this.btnZoomToFeature = new Button();
            this.label4 = new Label();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Location = new Point(432, 184);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 28);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 21);
            this.label1.Name = "label1";
            this.label1.Size = new Size(94, 17);
            this.label1.TabIndex = 2;
            this.label1.Text = "Find on layer:";
            // 
            // cbLayer
            // 
            this.cbLayer.FormattingEnabled = true;
            this.cbLayer.Location = new Point(135, 18);
            this.cbLayer.Name = "cbLayer";
            this.cbLayer.Size = new Size(371, 24);
            this.cbLayer.TabIndex = 3;
            this.cbLayer.SelectedIndexChanged += new EventHandler(this.cbLayer_SelectedIndexChanged);
            this.cbLayer.Click += new EventHandler(this.cbLayer_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 60);
            this.label2.Name = "label2";
            this.label2.Size = new Size(88, 17);
            this.label2.TabIndex = 4;
            this.label2.Text = "Find in field: ";
            // 
            // cbField
            // 
            this.cbField.FormattingEnabled = true;
            this.cbField.Location = new Point(135, 60);
            this.cbField.Name = "cbField";
            this.cbField.Size = new Size(371, 24);
            this.cbField.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 106);
            this.label3.Name = "label3";
            this.label3.Size = new Size(91, 17);
            this.label3.TabIndex = 6;
            this.label3.Text = "Value to find:";
            // 
            // txtValue
            // 
            this.txtValue.Location = new Point(135, 106);
            this.txtValue.Name = "txtValue";
            this.txtValue.Size = new Size(172, 22);
            this.txtValue.TabIndex = 7;
            this.txtValue.KeyUp += new KeyEventHandler(this.txtValue_KeyUp);
            this.txtValue.KeyPress += new KeyPressEventHandler(this.cbValue_KeyPress);
            // 
            // labFound
            // 
            this.labFound.AutoSize = true;
            this.labFound.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.labFound.ForeColor = Color.Blue;
            this.labFound.Location = new Point(134, 151);
            this.labFound.Name = "labFound";
            this.labFound.Size = new Size(52, 17);
            this.labFound.TabIndex = 8;
            this.labFound.Text = "label4";
            // 
            // btnZoomToFeature
            // 
            this.btnZoomToFeature.Location = new Point(283, 184);
            this.btnZoomToFeature.Name = "btnZoomToFeature";
            this.btnZoomToFeature.Size = new Size(143, 28);
            this.btnZoomToFeature.TabIndex = 9;
            this.btnZoomToFeature.Text = "Zoom to feature";
            this.btnZoomToFeature.UseVisualStyleBackColor = true;
            this.btnZoomToFeature.Click += new EventHandler(this.btnZoomToFeature_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(15, 149);
            this.label4.Name = "label4";
            this.label4.Size = new Size(90, 17);
            this.label4.TabIndex = 10;
            this.label4.Text = "Found value:";
            // 
            // FormFind
            // 
            this.AutoScaleDimensions = new SizeF(8F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(518, 224);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.btnZoomToFeature);
            this.Controls.Add(this.labFound);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cbField);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cbLayer);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "FormFind";
            this.Text = "Find";
            this.Load += new EventHandler(this.FormFind_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
