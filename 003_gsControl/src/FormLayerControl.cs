/*
 * Shows a modal checklist of the map's layers, leaving out Google Maps layers, with each box
 * checked when its layer is visible. Closing by any route except Cancel writes each checked state
 * to the layer_visible column of the layer table, matched on the layer's DatabaseID. showLayers
 * stores the map and connection, fills the list and then blocks in ShowDialog. populateLayers and
 * retrieveLayers skip the same layer type in the same order, so list positions line up with the
 * layers they write.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using QuasaVia;
using valneza;

namespace gsControl
{
    public class FormLayerControl : Form
    {
        private CheckedListBox cbLayers;
        private Button btnOK;
        private Button btnCancel;
        private Label label1;

        private MapView mapView;
        private DBConnection dbConnection;
        private IContainer components = null;
        /// <summary>
        /// Set only by Cancel; FormClosing reads it to skip saving.
        /// </summary>
        private bool bCancelled = false;

        public FormLayerControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns only after the dialog closes, by which time any database updates have already
        /// run in FormClosing.
        /// </summary>
        public void showLayers(Form parent, MapView map, DBConnection conn)
        {
            dbConnection = conn;
            mapView = map;
            this.populateLayers();
            this.ShowDialog(parent);
        }

        private void populateLayers()
        {
            cbLayers.Items.Clear();
            for (int n = 0; n < mapView.Layers.Count; n++)
            {
                if (mapView.Layers.Items(n).LayerType != valneza.AbstractGSBase.GSLayerTypes.ltGoogleMaps)
                {
                    cbLayers.Items.Add(mapView.Layers.Items(n).LayerName);
                    if (mapView.Layers.Items(n).Visible)
                    {
                        cbLayers.SetItemChecked(cbLayers.Items.Count - 1, true);

                    }
                    else
                    {
                        cbLayers.SetItemChecked(cbLayers.Items.Count - 1, false);
                    }
                }
            }
            // The dialog still opens after this message, with an empty list.
            if (cbLayers.Items.Count == 0)
            {
                MessageBox.Show("There are no layers that you can hide or unhide", "No layers", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void retrieveLayers()
        {
            StringBuilder sb;
            // Position in cbLayers, advanced only for listed layers: with map layers [Google Maps,
            // A, B], A is item 0 and B item 1.
            int layercount = 0;
            for (int n = 0; n < mapView.Layers.Count; n++)
            {
                if (mapView.Layers.Items(n).LayerType != valneza.AbstractGSBase.GSLayerTypes.ltGoogleMaps)
                {
                    sb = new StringBuilder("update layer set layer_visible=");
                    if (cbLayers.GetItemChecked(layercount))
                    {
                        sb.Append("1");
                    }
                    else
                    {
                        sb.Append("0");
                    }
                    sb.Append(" where layer_id=");
                    sb.Append(mapView.Layers.Items(n).DatabaseID);
                    // Each listed layer gets its own UPDATE, such as "update layer set
                    // layer_visible=1 where layer_id=7". mapView's Visible flags are not changed
                    // here.
                    dbConnection.execSQL(sb);
                    layercount++;
                }
            }
        }

        #region Event handlers
        private void FormLayerControl_Load(object sender, EventArgs e)
        {
            // Centres on the screen containing point (0,0), not the screen holding the form.
            this.Left = (Screen.GetBounds(new Point(0, 0)).Width - this.Width) / 2;
            this.Top = (Screen.GetBounds(new Point(0, 0)).Height - this.Height) / 2;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            bCancelled = true;
            this.Close();
        }
        /// <summary>
        /// Runs for every close, including the title-bar close button, so only Cancel avoids
        /// saving.
        /// </summary>
        private void FormLayerControl_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!bCancelled)
            {
                this.retrieveLayers();
            }
        }
        #endregion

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
            this.cbLayers = new CheckedListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // cbLayers
            // 
            this.cbLayers.FormattingEnabled = true;
            this.cbLayers.Location = new Point(6, 41);
            this.cbLayers.Name = "cbLayers";
            this.cbLayers.Size = new Size(330, 244);
            this.cbLayers.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(178, 296);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new Point(259, 296);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 13);
            this.label1.Name = "label1";
            this.label1.Size = new Size(313, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Click on the check boxes below to make layers visible or invisible";
            // 
            // FormLayerControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(345, 325);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.cbLayers);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "FormLayerControl";
            this.Text = "Layer control";
            this.Load += new EventHandler(this.FormLayerControl_Load);
            this.FormClosing += new FormClosingEventHandler(this.FormLayerControl_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
