/*
 * Edits a Theme in a modal dialog. showTheme loads the controls from the theme, and only on OK
 * writes them back into the same object. The two colour buttons hold the chosen colours in their
 * own BackColor, set through a ColorDialog by a shared click handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using valneza;

namespace gsControl
{
    /// <summary>
    /// Edits a theme's line colour and width, fill and symbol size. showTheme returns the theme,
    /// changed only when the user pressed OK.
    /// </summary>
    public class FormTheme : Form
    {
        private Label label1;
        private Label label2;
        private Label label3;
        private Button btnLineColour;
        private NumericUpDown nudLineWidth;
        private CheckBox chkFill;
        private Button btnFillColour;
        private NumericUpDown nudSymbolSize;
        private Button btnOK;
        private Button btnCancel;

        public FormTheme()
        {
            InitializeComponent();
        }

        public Theme showTheme(Theme theme)
        {
            SolidBrush fill = theme.ThemeBrush as SolidBrush;
            btnLineColour.BackColor = theme.ThemePen.Color;
            // NumericUpDown throws when Value exceeds Maximum, so larger widths are capped rather
            // than rejected.
            nudLineWidth.Value = Math.Min(nudLineWidth.Maximum, theme.LineWidth);
            // A fill brush that is not solid, or is fully transparent, shows as no fill. This way
            // the Brushes.Transparent written on OK reads back as unchecked.
            chkFill.Checked = fill != null && fill.Color.A > 0;
            // With fill off, the button shows white, which becomes the fill colour if the user
            // ticks the box without choosing a colour.
            btnFillColour.BackColor = chkFill.Checked ? fill.Color : Color.White;
            nudSymbolSize.Value = Math.Min(nudSymbolSize.Maximum, theme.SymbolSize);
            if (this.ShowDialog() == DialogResult.OK)
            {
                theme.LineWidth = (int)nudLineWidth.Value;
                // The pen is rebuilt so that it carries the new colour and the new width together.
                theme.ThemePen = new Pen(btnLineColour.BackColor, theme.LineWidth);
                theme.ThemeBrush = chkFill.Checked ? new SolidBrush(btnFillColour.BackColor) : Brushes.Transparent;
                theme.SymbolSize = (int)nudSymbolSize.Value;
            }
            // The theme passed in is returned. It is changed in place on OK and untouched on
            // Cancel.
            return theme;
        }

        private void colour_Click(object sender, EventArgs e)
        {
            ColorDialog cd = new ColorDialog();
            // The dialog opens on the button's current colour, and the choice is stored back on
            // the button that was clicked.
            cd.Color = ((Button)sender).BackColor;
            if (cd.ShowDialog(this) == DialogResult.OK)
            {
                ((Button)sender).BackColor = cd.Color;
            }
        }

        /// <summary>
        /// Both colour buttons share one click handler, which uses sender to tell them apart.
        /// </summary>
        private Button colourButton(string name, int y)
        {
            Button b = new Button();
            b.Name = name;
            b.Location = new Point(110, y);
            b.Size = new Size(60, 22);
            b.Click += new EventHandler(this.colour_Click);
            return b;
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.btnLineColour = colourButton("btnLineColour", 10);
            this.nudLineWidth = new NumericUpDown();
            this.chkFill = new CheckBox();
            this.btnFillColour = colourButton("btnFillColour", 70);
            this.nudSymbolSize = new NumericUpDown();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.label1.Location = new Point(10, 13);
            this.label1.Size = new Size(95, 17);
            this.label1.Text = "Line colour:";
            this.label2.Location = new Point(10, 43);
            this.label2.Size = new Size(95, 17);
            this.label2.Text = "Line width:";
            this.nudLineWidth.Location = new Point(110, 40);
            this.nudLineWidth.Name = "nudLineWidth";
            this.nudLineWidth.Size = new Size(60, 20);
            this.chkFill.Location = new Point(10, 72);
            this.chkFill.Name = "chkFill";
            this.chkFill.Size = new Size(95, 20);
            this.chkFill.Text = "Fill colour:";
            this.label3.Location = new Point(10, 103);
            this.label3.Size = new Size(95, 17);
            this.label3.Text = "Symbol size:";
            this.nudSymbolSize.Location = new Point(110, 100);
            this.nudSymbolSize.Name = "nudSymbolSize";
            this.nudSymbolSize.Size = new Size(60, 20);
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(20, 135);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 26);
            this.btnOK.Text = "&OK";
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(101, 135);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 26);
            this.btnCancel.Text = "&Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(190, 172);
            this.Controls.AddRange(new Control[] { this.label1, this.btnLineColour, this.label2, this.nudLineWidth,
                this.chkFill, this.btnFillColour, this.label3, this.nudSymbolSize, this.btnOK, this.btnCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "FormTheme";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Theme";
            this.ResumeLayout(false);
        }
    }
}
