/*
 * Asks the user for a numeric field of a layer, a number of ranges (1 to 50, 5 by default) and a
 * way of splitting, then has RepFieldModel compute the ranges. showThemes loads the layer's row
 * before the field list is filled, because getDBF reads the attribute file's name from that row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using QuasaVia;

namespace MapAuthor
{
    /// <summary>
    /// Splits a numeric field of a layer into ranges of equal size or of equal counts, a class
    /// with its own style for each range.
    /// </summary>
    public class FormNumericThemes : Form
    {
        private Label label1;
        private DBFCombo cbField;
        private Label label2;
        private NumericUpDown nudRanges;
        private RadioButton rbEqualSize;
        private RadioButton rbEqualCount;
        private Button btnOK;
        private Button btnCancel;

        public FormNumericThemes()
        {
            InitializeComponent();
        }

        public static bool showThemes(Form parent, int layer, DBConnection conn)
        {
            FormNumericThemes f = new FormNumericThemes();
            LayerModel layerModel = new LayerModel(conn);
            layerModel.Metatable.Retrieve(layer, conn);
            f.cbField.Populate(layerModel.getDBF(), "");
            // Cancelling or closing the dialog returns false before anything is computed. Equal
            // counts is used only when its button is checked; otherwise equal sizes, which is the
            // default.
            if (f.ShowDialog(parent) != DialogResult.OK)
                return false;
            RepFieldModel repFields = new RepFieldModel(conn);
            if (f.rbEqualCount.Checked)
                repFields.calculateEqualCounts(layer, f.cbField.SelectedField, (int)f.nudRanges.Value);
            else
                repFields.calculateEqualRangeSizes(layer, f.cbField.SelectedField, (int)f.nudRanges.Value);
            return true;
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.cbField = new DBFCombo();
            this.label2 = new Label();
            this.nudRanges = new NumericUpDown();
            this.rbEqualSize = new RadioButton();
            this.rbEqualCount = new RadioButton();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.label1.Location = new Point(10, 14);
            this.label1.Size = new Size(80, 17);
            this.label1.Text = "Field:";
            this.cbField.Location = new Point(95, 10);
            this.cbField.Name = "cbField";
            this.cbField.Size = new Size(220, 24);
            this.label2.Location = new Point(10, 44);
            this.label2.Size = new Size(80, 17);
            this.label2.Text = "Ranges:";
            this.nudRanges.Location = new Point(95, 42);
            this.nudRanges.Minimum = 1;
            this.nudRanges.Maximum = 50;
            this.nudRanges.Value = 5;
            this.nudRanges.Name = "nudRanges";
            this.nudRanges.Size = new Size(60, 20);
            this.rbEqualSize.Checked = true;
            this.rbEqualSize.Location = new Point(95, 70);
            this.rbEqualSize.Name = "rbEqualSize";
            this.rbEqualSize.Size = new Size(220, 20);
            this.rbEqualSize.Text = "Ranges of equal size";
            this.rbEqualCount.Location = new Point(95, 92);
            this.rbEqualCount.Name = "rbEqualCount";
            this.rbEqualCount.Size = new Size(220, 20);
            this.rbEqualCount.Text = "Equal numbers of features";
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(159, 122);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 26);
            this.btnOK.Text = "&OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(240, 122);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 26);
            this.btnCancel.Text = "&Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(326, 158);
            this.Controls.AddRange(new Control[] { this.label1, this.cbField, this.label2, this.nudRanges,
                this.rbEqualSize, this.rbEqualCount, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "FormNumericThemes";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Numeric ranges";
            this.ResumeLayout(false);
        }
    }
}
