/*
 * Fills a three-column list (layer, field label, value) with the tool fields of each indicated
 * feature, and reports whether anything was listed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using valneza;

namespace gsControl
{
    /// <summary>
    /// Shows the info fields (field_def_isinfo) of the indicated features, a row per field.
    /// </summary>
    public class FormInfoFeature : Form
    {
        private ListView lvInfo;
        private Button btnClose;

        public FormInfoFeature()
        {
            InitializeComponent();
        }

        public bool showInfo(MapView map, gsEventArgs e)
        {
            lvInfo.Items.Clear();
            for (int i = 0; i < e.IDList.Count; i++)
            {
                // LayerList and IDList are parallel, so entry i names both the layer and the
                // record. gotoRecord makes that record current, and the getFieldValue calls below
                // read from it.
                Layer layer = map.Layers.Items(e.LayerList[i]);
                AbstractAttrTable tbl = layer.AttributeTable;
                tbl.gotoRecord(e.IDList[i]);
                for (int f = 0; f < tbl.ToolFieldCount; f++)
                {
                    lvInfo.Items.Add(new ListViewItem(new string[] { layer.LayerName, tbl.ToolFields.Items(f).FieldLabel,
                        tbl.getFieldValue(tbl.ToolFields.Items(f).FieldName) }));
                }
            }
            // False when no rows were added, so the caller can skip showing an empty window.
            return lvInfo.Items.Count > 0;
        }

        private void InitializeComponent()
        {
            this.lvInfo = new ListView();
            this.btnClose = new Button();
            this.SuspendLayout();
            this.lvInfo.Columns.Add("Layer", 120);
            this.lvInfo.Columns.Add("Field", 120);
            this.lvInfo.Columns.Add("Value", 180);
            this.lvInfo.FullRowSelect = true;
            this.lvInfo.Location = new Point(8, 8);
            this.lvInfo.Name = "lvInfo";
            this.lvInfo.Size = new Size(430, 220);
            this.lvInfo.View = View.Details;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(363, 236);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 26);
            this.btnClose.Text = "&Close";
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(446, 270);
            this.Controls.Add(this.lvInfo);
            this.Controls.Add(this.btnClose);
            this.Name = "FormInfoFeature";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Feature information";
            this.ResumeLayout(false);
        }
    }
}
