/*
 * A dialog asks for the data type of a new shapefile layer from a list of dimension rows in group
 * 11000, ordered by id. On OK, getNewExtData hands the shapefile, the chosen type id and the file
 * to ExternalDataModel.appendForShapeLayer and returns the id that call gives.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MapAuthor
{
    /// <summary>
    /// Asks what kind of data a new shapefile layer has, and records it as the layer's ext_data.
    /// </summary>
    public class FormExtData : Form
    {
        private Label label1;
        private LookupCombo data_type_id;
        private Button btnOK;
        private Button btnCancel;

        public FormExtData()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The new ext_data id, or 0 when cancelled.
        /// </summary>
        public static int getNewExtData(string shp, MAuthController ctl, string file)
        {
            FormExtData f = new FormExtData();
            f.data_type_id.Populate(ctl.Connection, "select dimension_id, dimension_descr from dimension where dim_grp_id=11000 order by dimension_id",
                "dimension_id", "dimension_descr", 11001);
            // Cancelling returns 0 before any ext_data row is appended, so callers can tell a
            // cancel from a positive id.
            if (f.ShowDialog() != DialogResult.OK)
                return 0;
            return new ExternalDataModel(ctl.Connection).appendForShapeLayer(shp, f.data_type_id.SelectedID, file);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.data_type_id = new LookupCombo();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.label1.Location = new Point(10, 14);
            this.label1.Size = new Size(80, 17);
            this.label1.Text = "Data type:";
            this.data_type_id.Location = new Point(95, 10);
            this.data_type_id.Name = "data_type_id";
            this.data_type_id.Size = new Size(220, 24);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(159, 46);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 26);
            this.btnOK.Text = "&OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(240, 46);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 26);
            this.btnCancel.Text = "&Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(326, 82);
            this.Controls.AddRange(new Control[] { this.label1, this.data_type_id, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "FormExtData";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Layer data";
            this.ResumeLayout(false);
        }
    }
}
