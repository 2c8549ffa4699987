/*
 * A small tool window that passes the typed address to geocodeAddress on the control in the public
 * gsControl field. That field must be set before Find is pressed. Enter presses Find, and the
 * window stays open for further searches until Close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace gsControl
{
    /// <summary>
    /// Looks an address up on the Google map of the control it is given.
    /// </summary>
    public class FormGoogleFind : Form
    {
        public zentaZaControl gsControl;
        private TextBox txtAddress;
        private Button btnFind;
        private Button btnClose;

        public FormGoogleFind()
        {
            InitializeComponent();
        }

        private void btnFind_Click(object sender, EventArgs e)
        {
            gsControl.geocodeAddress(txtAddress.Text, txtAddress.Text);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InitializeComponent()
        {
            this.txtAddress = new TextBox();
            this.btnFind = new Button();
            this.btnClose = new Button();
            this.SuspendLayout();
            this.txtAddress.Location = new Point(8, 10);
            this.txtAddress.Name = "txtAddress";
            this.txtAddress.Size = new Size(300, 20);
            this.btnFind.Location = new Point(152, 40);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new Size(75, 26);
            this.btnFind.Text = "&Find";
            this.btnFind.Click += new EventHandler(this.btnFind_Click);
            this.btnClose.Location = new Point(233, 40);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 26);
            this.btnClose.Text = "&Close";
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.AcceptButton = this.btnFind;
            this.ClientSize = new Size(316, 74);
            this.Controls.Add(this.txtAddress);
            this.Controls.Add(this.btnFind);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "FormGoogleFind";
            this.Text = "Find an address";
            this.ResumeLayout(false);
        }
    }
}
