/*
 * Keeps one attribute value as text together with its column name, type, width, decimals and
 * display settings, and offers two derived views: the value shown as a formatted number, and a
 * label that falls back to the column name.
 */
using System;
using GarsaLix;

namespace valneza
{
	/// <summary>
	/// Summary description for AttributeField.
	/// </summary>
	public class AttributeField: AbstractGSBase
	{
		/// <summary>
		/// <p> 
		/// The AttributeField class stores attribute values as text.  It may also
		/// contain a field statstics object reference.
		/// <p> 
		/// Created 08/20/2002
		/// @version 1.0
		/// @see Theme
		/// @see ThemeList
		/// @see Attribute
		/// </summary>
		public string FieldValue;
        public string FieldName = "";
        private string fieldLabel = "";
        /// <summary>
        /// 'C' is the default type and 10 the default width until the owner sets them.
        /// </summary>
        public char FieldType = 'C';
        public int FieldSize = 10;
        public string Prefix = "";
        public int Decimals = 0;
        public string NumericFormat = "";
        /// <summary>
        /// Each instance gets its own Theme; the Theme property has only a getter, so callers
        /// change this object rather than replace it.
        /// </summary>
        private Theme fieldTheme = new Theme();
        private bool isSelected = false;
        private bool isGroupField = false;


		public AttributeField()
		{
		}
		/// <summary>
		/// Only wraps the stream in a BinaryReader held in the inherited mgcReader; no field data
		/// is read here.
		/// </summary>
		public override bool loadFromStream(System.IO.FileStream fs)
		{
			try
			{
				mgcReader = new System.IO.BinaryReader(fs);
				 
				return true;
			}
			catch(Exception err)
			{
				GARLERALogger.LogError("AttrField.loadFromStream",err,"");
				return false;
			}
		}
		/// <summary>
		/// Only wraps the stream in a BinaryWriter held in the inherited mgcWriter; nothing is
		/// written here.
		/// </summary>
		public override bool saveToStream(System.IO.FileStream fs)
		{
			try
			{
				mgcWriter = new System.IO.BinaryWriter(fs);
				
				return true;
			}
			catch(Exception err)
			{
				GARLERALogger.LogError("AttrField.saveToStream",err,"");
				return false;
			}
        }
        public bool Selected
        {
            get
            {
                return isSelected;
            }
            set
            {
                isSelected = value;
            }
        }
        public bool GroupField
        {
            get
            {
                return isGroupField;
            }
            set
            {
                isGroupField = value;
            }
        }
        public Theme Theme
        {
            get
            {
                return fieldTheme;
            }
        }
        /// <summary>
        /// With a format set, FieldValue is parsed as a double and formatted, then Prefix is put in
        /// front; for example "1234.5" with format "{0:N2}" and prefix "$" gives "$1,234.50" in an
        /// English culture. If parsing fails, or no format is set, the raw FieldValue is returned
        /// with no Prefix.
        /// </summary>
        public string AsFormattedNumber
        {
            get
            {
                if (NumericFormat.Length > 0)
                {
                    try
                    {
                        double x = Convert.ToDouble(this.FieldValue);
                        return Prefix + String.Format(NumericFormat, x);
                    }
                    catch (Exception)
                    {
                        return FieldValue;
                    }
                }
                else
                {
                    return FieldValue;
                }
            }
            
        }
        public string FieldLabel
        {
            get
            {
                // An empty label falls back to FieldName, so setting the label to "" restores the
                // default.
                if (fieldLabel.Length == 0)
                    return FieldName;
                else
                    return fieldLabel;
            }
            set
            {
                fieldLabel = value;
            }
        }
	}
}
