using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace gsControl
{
    /// <summary>
    /// A text box for a number: it shows Value through the composite Format (e.g. "{0:0.0}") and
    /// takes typed text as the value only when it is a number between MinValue and MaxValue;
    /// anything else is put back to the last good value.
    /// </summary>
    public class GSNumericText : TextBox
    {
        private string format = "{0}";
        private double theValue = 0;
        public double MinValue = double.MinValue;
        public double MaxValue = double.MaxValue;

        public string Format
        {
            get { return format; }
            set
            {
                format = value;
                Text = string.Format(format, theValue);
            }
        }

        public double Value
        {
            get
            {
                double v;
                if (double.TryParse(Text, out v) && v >= MinValue && v <= MaxValue)
                    theValue = v;
                return theValue;
            }
            set
            {
                theValue = value;
                Text = string.Format(format, theValue);
            }
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            Value = Value;
            base.OnValidating(e);
        }
    }
}
