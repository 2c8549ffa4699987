/*
 * A dialog lets the user pick one field of a layer's DBF. showThemes finds the DBF through
 * LayerModel and fills the field list from it. On OK it passes the layer and the chosen field to
 * RepFieldModel.calculateDistinct.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuasaVia;

namespace MapAuthor
{
    /// <summary>
    /// Makes a class, with its own style, for each distinct value of a field of a layer.
    /// </summary>
    public class FormDistinctThemes : Form
    {
        private Label label1;
        private DBFCombo cbField;
        private Button btnOK;
        private Button btnCancel;

        public FormDistinctThemes()
        {
            InitializeComponent();
        }

        public static bool showThemes(Form parent, int layer, DBConnection conn)
        {
            FormDistinctThemes f = new FormDistinctThemes();
            LayerModel layerModel = new LayerModel(conn);
            layerModel.Metatable.Retrieve(layer, conn);
            f.cbField.Populate(layerModel.getDBF(), "");
            // Cancelling or closing the dialog returns false, and nothing is calculated.
            if (f.ShowDialog(parent) != DialogResult.OK)
                return false;
            new RepFieldModel(conn).calculateDistinct(layer, f.cbField.SelectedField);
            return true;
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.cbField = new DBFCombo();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.label1.Location = new Point(10, 14);
            this.label1.Size = new Size(80, 17);
            this.label1.Text = "Field:";
            this.cbField.Location = new Point(95, 10);
            this.cbField.Name = "cbField";
            this.cbField.Size = new Size(220, 24);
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
            this.Controls.AddRange(new Control[] { this.label1, this.cbField, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "FormDistinctThemes";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Distinct values";
            this.ResumeLayout(false);
        }
    }
}
