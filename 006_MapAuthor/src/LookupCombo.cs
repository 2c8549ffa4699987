using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using GarsaLix;
using QuasaVia;

namespace MapAuthor
{
    /// <summary>
    /// A drop-down list of the rows of a query: it shows one column and keeps the id column of
    /// each row. AbstractModel fills it from the field's meta_lookup row.
    /// </summary>
    public class LookupCombo : UserControl
    {
        private ComboBox comboBox1;
        private List<int> ids = new List<int>();

        public LookupCombo()
        {
            comboBox1 = new ComboBox();
            comboBox1.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBox1.Name = "comboBox1";
            this.Controls.Add(comboBox1);
            this.SizeChanged += new EventHandler(this.LookupCombo_SizeChanged);
        }

        private void LookupCombo_SizeChanged(object sender, EventArgs e)
        {
            comboBox1.Width = this.Width;
            this.Height = comboBox1.Height;
        }

        public void Populate(DBConnection conn, string sql, string idfield, string dispfield, int current)
        {
            try
            {
                comboBox1.Items.Clear();
                ids.Clear();
                DataTable t = conn.openQuery(sql);
                for (int i = 0; i < t.Rows.Count; i++)
                {
                    ids.Add(Convert.ToInt32(t.Rows[i][idfield]));
                    comboBox1.Items.Add(Convert.ToString(t.Rows[i][dispfield]));
                    if (ids[i] == current)
                        comboBox1.SelectedIndex = i;
                }
                t.Dispose();
            }
            catch (Exception exc)
            {
                GARLERALogger.LogError("LookupCombo.Populate", exc);
            }
        }

        /// <summary>
        /// The id of the chosen row, 0 when none is chosen.
        /// </summary>
        public int SelectedID
        {
            get { return comboBox1.SelectedIndex >= 0 ? ids[comboBox1.SelectedIndex] : 0; }
        }
    }
}
