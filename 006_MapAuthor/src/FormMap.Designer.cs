namespace MapAuthor {
    partial class FormMap {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.map_view_name = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.gbGoogle = new System.Windows.Forms.GroupBox();
            this.country_id = new MapAuthor.LookupCombo();
            this.labCountry = new System.Windows.Forms.Label();
            this.gbShape = new System.Windows.Forms.GroupBox();
            this.coord_type_id = new MapAuthor.LookupCombo();
            this.label2 = new System.Windows.Forms.Label();
            this.bgTheme = new MapAuthor.ThemeControl();
            this.labCoordType = new System.Windows.Forms.Label();
            this.btnHelp = new System.Windows.Forms.Button();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.gbGoogle.SuspendLayout();
            this.gbShape.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(459, 400);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "&OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(540, 400);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Location = new System.Drawing.Point(12, 12);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(603, 382);
            this.tabControl1.TabIndex = 2;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.gbShape);
            this.tabPage1.Controls.Add(this.gbGoogle);
            this.tabPage1.Controls.Add(this.map_view_name);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(595, 356);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Map information";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // map_view_name
            // 
            this.map_view_name.Location = new System.Drawing.Point(106, 22);
            this.map_view_name.Name = "map_view_name";
            this.map_view_name.Size = new System.Drawing.Size(474, 20);
            this.map_view_name.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Map name: ";
            // 
            // gbGoogle
            // 
            this.gbGoogle.Controls.Add(this.country_id);
            this.gbGoogle.Controls.Add(this.labCountry);
            this.gbGoogle.Location = new System.Drawing.Point(9, 52);
            this.gbGoogle.Name = "gbGoogle";
            this.gbGoogle.Size = new System.Drawing.Size(571, 100);
            this.gbGoogle.TabIndex = 6;
            this.gbGoogle.TabStop = false;
            // 
            // country_id
            // 
            this.country_id.Location = new System.Drawing.Point(97, 19);
            this.country_id.Name = "country_id";
            this.country_id.Size = new System.Drawing.Size(468, 26);
            this.country_id.TabIndex = 5;
            // 
            // labCountry
            // 
            this.labCountry.AutoSize = true;
            this.labCountry.Location = new System.Drawing.Point(10, 19);
            this.labCountry.Name = "labCountry";
            this.labCountry.Size = new System.Drawing.Size(49, 13);
            this.labCountry.TabIndex = 4;
            this.labCountry.Text = "Country: ";
            // 
            // gbShape
            // 
            this.gbShape.Controls.Add(this.coord_type_id);
            this.gbShape.Controls.Add(this.label2);
            this.gbShape.Controls.Add(this.bgTheme);
            this.gbShape.Controls.Add(this.labCoordType);
            this.gbShape.Location = new System.Drawing.Point(9, 158);
            this.gbShape.Name = "gbShape";
            this.gbShape.Size = new System.Drawing.Size(571, 183);
            this.gbShape.TabIndex = 7;
            this.gbShape.TabStop = false;
            // 
            // coord_type_id
            // 
            this.coord_type_id.Location = new System.Drawing.Point(135, 16);
            this.coord_type_id.Name = "coord_type_id";
            this.coord_type_id.Size = new System.Drawing.Size(314, 27);
            this.coord_type_id.TabIndex = 10;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(10, 49);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 13);
            this.label2.TabIndex = 9;
            this.label2.Text = "Background theme:";
            // 
            // bgTheme
            // 
            this.bgTheme.Location = new System.Drawing.Point(135, 49);
            this.bgTheme.Name = "bgTheme";
            this.bgTheme.Size = new System.Drawing.Size(314, 21);
            this.bgTheme.TabIndex = 8;
            // 
            // labCoordType
            // 
            this.labCoordType.AutoSize = true;
            this.labCoordType.Location = new System.Drawing.Point(10, 16);
            this.labCoordType.Name = "labCoordType";
            this.labCoordType.Size = new System.Drawing.Size(84, 13);
            this.labCoordType.TabIndex = 6;
            this.labCoordType.Text = "Coordinate type;";
            // 
            // btnHelp
            // 
            this.btnHelp.Image = global::MapAuthor.Properties.Resources.help;
            this.btnHelp.Location = new System.Drawing.Point(12, 400);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(26, 27);
            this.btnHelp.TabIndex = 5;
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // FormMap
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(627, 436);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormMap";
            this.Text = "Map";
            this.Load += new System.EventHandler(this.FormMap_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMap_FormClosing);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.gbGoogle.ResumeLayout(false);
            this.gbGoogle.PerformLayout();
            this.gbShape.ResumeLayout(false);
            this.gbShape.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TextBox map_view_name;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.GroupBox gbGoogle;
        private System.Windows.Forms.GroupBox gbShape;
        private System.Windows.Forms.Label label2;
        private ThemeControl bgTheme;
        private System.Windows.Forms.Label labCoordType;
        private System.Windows.Forms.Label labCountry;
        private LookupCombo country_id;
        private LookupCombo coord_type_id;
    }
}
