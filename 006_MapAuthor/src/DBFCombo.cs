/*
 * A user control that lists the field names of a DBF attribute table in a drop-down and reports
 * the chosen one. Populate opens the file, adds every field name and selects the entry equal to
 * the caller's current value, or the first entry if none matches. SelectedField reads the result
 * back. The Load and SizeChanged handlers both call setupSize, so the combo stays pinned to the
 * top-left corner at the control's full width, and the control shrinks to the combo's height.
 */
using System;
using System.Windows.Forms;
using valneza;
using GarsaLix;

namespace MapAuthor
{
    public partial class DBFCombo : UserControl
    {
        DBFAttrTable dbfTable = new DBFAttrTable();

        public DBFCombo()
        {
            InitializeComponent();
            
        }

        private void setupSize()
        {
            comboBox1.Top = 0;
            comboBox1.Left = 0;
            // Width follows the control, but height goes the other way: the control takes the
            // combo's fixed height, so a 293x44 designer size becomes 293 wide by the combo's
            // height.
            comboBox1.Width = this.Width;
            this.Height = comboBox1.Height;
        }

        public void Populate(string dbf,string current)
        {
            try
            {
                this.comboBox1.Items.Clear();
                this.dbfTable.Open("",dbf);
                for (int i = 0; i < dbfTable.FieldDefinitions.Count; i++)
                {
                    comboBox1.Items.Add(dbfTable.FieldDefinitions.Items(i).FieldName);
                    // CompareTo is a case-sensitive, culture-aware comparison. If several field
                    // names match, each match moves the selection, so the last one wins.
                    if (dbfTable.FieldDefinitions.Items(i).FieldName.CompareTo(current) == 0)
                    {
                        comboBox1.SelectedIndex = comboBox1.Items.Count - 1;
                    }
                }
                // This is the fallback for a current value that is absent or empty: the first
                // field is chosen. An empty table leaves nothing selected.
                if (comboBox1.Items.Count > 0 && comboBox1.SelectedIndex==-1)
                {
                    comboBox1.SelectedIndex = 0;
                }
                dbfTable.Close();
            }
            catch (Exception exc)
            {
                // On failure the error is only logged, so the list keeps whatever names were added
                // before the exception.
                GARLERALogger.LogError("DBFCombo.Populate", exc);
            }

        }

        public string SelectedField
        {
            get
            {
                // This returns the combo's text rather than the selected item. It is empty when
                // the list has no entries.
                return comboBox1.Text;
            }
        }

        private void DBFCombo_Load(object sender, EventArgs e)
        {
            setupSize();
        }

        private void DBFCombo_SizeChanged(object sender, EventArgs e)
        {
            setupSize();
        }

    }
}
