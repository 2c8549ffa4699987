/*
 * Modal dialog that asks for one string. getValue sets the caption, the prompt and a default text,
 * then blocks in ShowDialog until a button closes the form. The OK handler copies the text box
 * into theValue. The Cancel handler clears isOK, so getValue returns an empty string. Closing the
 * window any other way leaves isOK true, so getValue returns theValue as last set by OK, which is
 * empty on first use.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace valneza
{
	public class InputBox : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label labPrompt;
		private System.Windows.Forms.TextBox txtValue;
		/// <summary>
		/// Reset to true at the start of each getValue call. Only the Cancel handler sets it to
		/// false.
		/// </summary>
		private bool isOK;
		/// <summary>
		/// Survives between calls on the same instance and is only overwritten by the OK button.
		/// </summary>
		private string theValue = ""; 

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public InputBox()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.labPrompt = new System.Windows.Forms.Label();
			this.txtValue = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(200, 64);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(72, 24);
			this.btnOK.TabIndex = 0;
			this.btnOK.Text = "&OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(280, 64);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 24);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// labPrompt
			// 
			this.labPrompt.Location = new System.Drawing.Point(16, 16);
			this.labPrompt.Name = "labPrompt";
			this.labPrompt.TabIndex = 2;
			this.labPrompt.Text = "Enter value: ";
			// 
			// txtValue
			// 
			this.txtValue.Location = new System.Drawing.Point(104, 16);
			this.txtValue.Name = "txtValue";
			this.txtValue.Size = new System.Drawing.Size(248, 20);
			this.txtValue.TabIndex = 3;
			this.txtValue.Text = "";
			// 
			// InputBox
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(362, 96);
			this.Controls.Add(this.txtValue);
			this.Controls.Add(this.labPrompt);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "InputBox";
			this.Text = "InputBox";
			this.Load += new System.EventHandler(this.InputBox_Load);
			this.ResumeLayout(false);

		}
		#endregion

		private void InputBox_Load(object sender, System.EventArgs e)
		{
		}

		public string getValue(string caption, string prompt, string deflt)
		{
			isOK = true; 
			this.Text = caption; 
			this.labPrompt.Text = prompt; 
			this.txtValue.Text = deflt; 
			// Blocks until btnOK_Click or btnCancel_Click calls Close.
			this.ShowDialog(); 
			if (isOK)
			{
				return theValue; 
			}
			else 
			return ""; 
		}
			
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The text is captured here, before the form closes, so getValue can return it after
			// ShowDialog exits.
			theValue = this.txtValue.Text; 
			Close();  
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			isOK = false; 
			Close(); 
		}
	}
}
