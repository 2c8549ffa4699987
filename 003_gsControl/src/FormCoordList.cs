/*
 * Collects the vertices of a feature being drawn while the map keeps taking clicks, and hands the
 * result back to the map control. The control passes each vertex to addCoordinate, which stores
 * it, lists it to six decimals, and redraws a temporary preview of the whole list. OK wraps the
 * list in a gsEventArgs for featureAccepted, and Cancel calls the control's Cancel; both then
 * close the window. mapControl and featureType are set only by showCoordList, so the form must be
 * created through it before any vertex or button is used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using valneza;

namespace gsControl
{
    /// <summary>
    /// The vertices of a feature being drawn. It stays open beside the map, which goes on taking
    /// clicks: the map control hands it each vertex, it previews the feature on the map, and OK
    /// hands the finished feature back to the control. On Google maps an address can be geocoded
    /// into a vertex.
    /// </summary>
    public class FormCoordList : Form
    {
        public GroupBox gbAddr;
        private TextBox txtAddress;
        private Button btnGeocode;
        private ListBox lbCoords;
        private Button btnOK;
        private Button btnCancel;

        private zentaZaControl mapControl;
        private int featureType;
        private List<GSPoint> points = new List<GSPoint>();

        public FormCoordList()
        {
            InitializeComponent();
        }

        public static FormCoordList showCoordList(int feattype, zentaZaControl ctl)
        {
            FormCoordList f = new FormCoordList();
            f.featureType = feattype;
            f.mapControl = ctl;
            // Modeless with the map's form as owner, so the window stays in front while the map
            // goes on receiving clicks.
            f.Show(ctl.FindForm());
            return f;
        }

        public void addCoordinate(double x, double y)
        {
            points.Add(new GSPoint(x, y));
            lbCoords.Items.Add(string.Format("{0:0.000000}, {1:0.000000}", x, y));
            // A point previews from its first vertex; every other type waits for two. For example,
            // a line shows nothing after one click and a segment after the second.
            if (points.Count >= (featureType == (int)AbstractGSBase.GSUserFeatureTypes.UFTPoint ? 1 : 2))
            {
                // The same growing list is passed each time, so every preview redraws all vertices
                // so far.
                mapControl.drawNewFeatureTemp(featureType, points);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            acceptFeature();
        }

        /// <summary>
        /// Hands the feature with the listed points to the map control and closes.
        /// </summary>
        public void acceptFeature()
        {
            // With no vertices OK does nothing, and the window stays open.
            if (points.Count == 0)
                return;
            // The event's position is the first vertex; the full vertex list follows in Points.
            gsEventArgs feature = new gsEventArgs(points[0].X, points[0].Y);
            feature.FeatureType = featureType;
            feature.Points.AddRange(points);
            mapControl.featureAccepted(feature);
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            mapControl.Cancel();
            this.Close();
        }

        private void btnGeocode_Click(object sender, EventArgs e)
        {
            // The typed text goes in as both arguments. Any resulting vertex arrives later through
            // addCoordinate, not here.
            mapControl.geocodeAddress(txtAddress.Text, txtAddress.Text);
        }

        private void InitializeComponent()
        {
            this.gbAddr = new GroupBox();
            this.txtAddress = new TextBox();
            this.btnGeocode = new Button();
            this.lbCoords = new ListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.gbAddr.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbAddr
            // 
            this.gbAddr.Controls.Add(this.txtAddress);
            this.gbAddr.Controls.Add(this.btnGeocode);
            this.gbAddr.Location = new Point(8, 8);
            this.gbAddr.Name = "gbAddr";
            this.gbAddr.Size = new Size(276, 52);
            this.gbAddr.Text = "Add a point at an address";
            this.txtAddress.Location = new Point(8, 20);
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new Size(180, 20);
            this.btnGeocode.Location = new Point(194, 18);
            this.btnGeocode.Name = "btnGeocode";
            this.btnGeocode.Size = new Size(72, 24);
            this.btnGeocode.Text = "&Find";
            this.btnGeocode.Click += new EventHandler(this.btnGeocode_Click);
            // 
            // lbCoords
            // 
            this.lbCoords.Location = new Point(8, 68);
            this.lbCoords.Name = "lbCoords";
            this.lbCoords.Size = new Size(276, 160);
            // 
            // btnOK, btnCancel
            // 
            this.btnOK.Location = new Point(128, 236);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 26);
            this.btnOK.Text = "&OK";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            this.btnCancel.Location = new Point(209, 236);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 26);
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // FormCoordList
            // 
            this.ClientSize = new Size(292, 270);
            this.Controls.Add(this.gbAddr);
            this.Controls.Add(this.lbCoords);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "FormCoordList";
            this.Text = "Coordinates";
            this.gbAddr.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
