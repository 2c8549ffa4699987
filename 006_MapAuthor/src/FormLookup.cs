/*
 * Shows a modal pick list built from a caller-supplied SQL query and returns the integer id of the
 * chosen row. showLookup creates the form, hands it the controller, query, captions and help
 * topic, and blocks in ShowDialog. The Load handler centres the form and runs the query, filling
 * the combo box with column 1 of each row. On OK, the selected index is mapped back to the same
 * row and its column 0 becomes selectedID. showLookup reads that id after the dialog closes, then
 * disposes the form.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace MapAuthor
{
    public class FormLookup : System.Windows.Forms.Form
    {
        public MAuthController mauthController;
        public string sqlQuery;
        public int selectedID = 0;
        /// <summary>
        /// Kept after loading so that OK can turn a combo index back into a row; items are added in
        /// row order, so index i matches row i.
        /// </summary>
        private DataTable lookupTable;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.HelpProvider helpProvider1;
		private System.Windows.Forms.Button btnHelp;
		int helpTopic;
        private System.ComponentModel.IContainer components = null;

        public FormLookup()
        {
            InitializeComponent();
        }
        private void populateLookup()
        {
            try
            {
                // If the query fails, the error is only logged and the list stays empty, so OK
                // later returns 0.
                this.lookupTable = mauthController.Connection.openQuery(this.sqlQuery);
                this.comboBox1.Items.Clear();
                for (int i = 0; i < this.lookupTable.Rows.Count; i++)
                    this.comboBox1.Items.Add(this.lookupTable.Rows[i][1]);
                // Selecting the first item lets OK return the first row's id without the user
                // touching the list.
                if (this.comboBox1.Items.Count > 0)
                    this.comboBox1.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("FormLookup.populateLookup", ex, "");
            }
        }
        /// <summary>
        /// Returns 0 on Cancel, on closing the window, or when the query gave no rows, so callers
        /// must read 0 as "nothing chosen".
        /// </summary>
        public static int showLookup(MAuthController ctl, System.Windows.Forms.Form parent, string query, string formcaption, string labelcaption, int helptopic = 0)
        {

            FormLookup fl = new FormLookup();
            fl.helpTopic = helptopic;
            fl.mauthController = ctl;
            fl.sqlQuery = query;
            fl.Text = formcaption;
            fl.label1.Text = labelcaption;
            fl.ShowDialog(parent);
            // Read after ShowDialog returns but before Dispose, while the field is still
            // available.
            int id = fl.selectedID;
            fl.Dispose();
            return id;
        }

        private void FormLookup_Load(object sender, EventArgs e)
        {
            // Centres on the screen that contains point (0,0); for example, a 1920-wide screen and
            // a 384-wide form give Left = 768.
            this.Left = (System.Windows.Forms.Screen.GetBounds(new System.Drawing.Point(0, 0)).Width - this.Width) / 2;
            this.Top = (System.Windows.Forms.Screen.GetBounds(new System.Drawing.Point(0, 0)).Height - this.Height) / 2;
            this.populateLookup();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.comboBox1.SelectedIndex >= 0)
                this.selectedID = Convert.ToInt32(this.lookupTable.Rows[this.comboBox1.SelectedIndex][0]);
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cleared explicitly, so a cancel always reports 0.
            selectedID = 0;
            this.Close();
        }

		private void btnHelp_Click(object sender, EventArgs e)
		{
			StringBuilder sb = new StringBuilder("http://www.help.example/default.aspx?df=");
			sb.Append(this.helpTopic);
			System.Diagnostics.Process.Start(sb.ToString());
		}
		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose ( disposing );
		}
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.comboBox1 = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.helpProvider1 = new System.Windows.Forms.HelpProvider();
			this.btnHelp = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(13, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(35, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "label1";
			// 
			// comboBox1
			// 
			this.comboBox1.FormattingEnabled = true;
			this.comboBox1.Location = new System.Drawing.Point(16, 40);
			this.comboBox1.Name = "comboBox1";
			this.comboBox1.Size = new System.Drawing.Size(321, 21);
			this.comboBox1.TabIndex = 1;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(210, 83);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "&OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(291, 83);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// helpProvider1
			// 
			this.helpProvider1.HelpNamespace = "C:\\projects\\mapauthor\\help\\mapauthor.chm";
			// 
			// btnHelp
			// 
			this.btnHelp.Image = global::MapAuthor.Properties.Resources.help;
			this.btnHelp.Location = new System.Drawing.Point(343, 36);
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.Size = new System.Drawing.Size(26, 27);
			this.btnHelp.TabIndex = 4;
			this.btnHelp.UseVisualStyleBackColor = true;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// FormLookup
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(378, 119);
			this.Controls.Add(this.btnHelp);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.comboBox1);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "FormLookup";
			this.Text = "FormLookup";
			this.Load += new System.EventHandler(this.FormLookup_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
