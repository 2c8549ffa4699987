/*
 * Holds drawing settings for a map theme: GDI+ pens, brushes, fonts and symbol settings, plus a
 * visible scale range and a theme value range. A Theme is filled from a "theme" table row by id,
 * or from an "ml_theme" row that adds range and label data and then loads its referenced theme
 * row. Only the label, text, min and max are saved to or loaded from a binary stream. ThemeField
 * pairs one attribute field with a thematic method.
 */
using System;
using System.Text;
using QuasaVia;
using GarsaLix;
using System.IO;

namespace valneza
{
	/// <summary>
	/// Summary description for Theme.
	/// </summary>
	public class ThemeField
	{
		/// <summary>
		/// Created once and exposed through Field without a setter, so callers change it in place.
		/// </summary>
		private AttributeField themeField=new AttributeField();
		private AbstractGSBase.GSThematicMethods thematicMethod=AbstractGSBase.GSThematicMethods.tmNumeric;
		public ThemeField()
		{
		}

		public AbstractGSBase.GSThematicMethods ThematicMethod
		{
			get {return thematicMethod;}
			set {thematicMethod=value;}
		}

		public AttributeField Field
		{
			get{return themeField;}
		}
	}


	public class Theme:AbstractGSBase
	{
		// GDI+ themes
		public System.Drawing.Pen     ThemePen;
		public System.Drawing.Brush   ThemeBrush;
		public System.Drawing.Pen     TextBoxPen;
		public System.Drawing.Brush   TextBrush;
		public System.Drawing.Brush   TextBoxBrush;
		public System.Drawing.Brush   LineFillBrush;
		public System.Drawing.StringFormat StringFormat;
		private System.Drawing.Bitmap symbolBitmap;
		// Theme controls
		public AbstractGSBase.GSSymbolTypes  SymbolType=AbstractGSBase.GSSymbolTypes.stCircle;
		////////////////////////////////////////////
		///rendering parameters that are stored here for
		///ease of access.
		public int   LineWidth=0;
		public int   LineFillWidth=0;
		public bool  IsFilledLine=false;
		public double  TextAngle=0.0;
		public int TextColour=0;
		public int SymbolSize=14;
		public int       SymbolCharacter=182;
		public bool      SymbolScalable=true;
		public string    SymbolImageFile="";
		public string    SymbolImageURL="";

		public bool      TextScalable=false;
		public string    TextFormat="";

/// basic theme parameters
		public   double MinScale=0.0;  // a theme has a scale range where it is shown - 0.0 to 9e99 default
		public   double MaxScale=9e99;
		public   double ThemeMin=0.0;  // theme ranges from 0 to 1 default
		public   double ThemeMax=1.0;
		public   string ThemeLabel="";
		public   string ThemeText="";
		public   string ThemeField="";
		public AbstractGSBase.GSThematicMethods ThematicMethod=AbstractGSBase.GSThematicMethods.tmNumeric;
		public int  ThemeType=7;
		////////////////////////////////////////
		/// We need to have the font types and sizes of the datasets stored in here.
		private System.Drawing.Font textFont=null;
		private System.Drawing.Font symbolFont=null;
		public double FillOpacity=1.0;
		public double LineOpacity=1.0;

		public Theme()
		{
			// Defaults before any load: black pen, transparent fill and text box, white line fill,
			// centred black text.
			ThemePen=new System.Drawing.Pen(System.Drawing.Color.Black,0.0F);
			ThemeBrush=System.Drawing.Brushes.Transparent;
			LineFillBrush=System.Drawing.Brushes.White;
			StringFormat=new System.Drawing.StringFormat();
			StringFormat.Alignment=System.Drawing.StringAlignment.Center;
			TextBoxPen=new System.Drawing.Pen(System.Drawing.Color.Transparent,0.0F);
			TextBoxBrush=System.Drawing.Brushes.Transparent;
			TextBrush=System.Drawing.Brushes.Black;
		}
		/// <summary>
		/// Copies every column of the source row except the first into a new MetaTable row, then
		/// overrides the name, type id and line width and inserts it; a missing source row throws
		/// inside the try, so -1 is returned.
		/// </summary>
		public int CloneDB(DBConnection conn,int id,string name)
		{
			try
			{
				StringBuilder sqlCommand=new StringBuilder("select * from theme where theme_id=");
				sqlCommand.Append(id);
				System.Data.DataTable tblQuery=conn.openQuery(sqlCommand);
				MetaTable theTable=new MetaTable(5,conn);
				theTable.Append(conn);
				for(int i=1; i<tblQuery.Columns.Count;i++)
				{
					theTable.Fields.FieldByName(tblQuery.Columns[i].ColumnName).AsString=
						Convert.ToString(tblQuery.Rows[0][tblQuery.Columns[i].ColumnName]);
				}
				theTable.Fields.FieldByName("theme_name").AsString=name;
				theTable.Fields.FieldByName("theme_type_id").AsInteger=9003;
				theTable.Fields.FieldByName("theme_linewidth").AsInteger=2;
				conn.execSQL(theTable.getInsertCommand());
				tblQuery.Dispose();
				return theTable.ID;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("Theme.CloneDB",e,"");
				return -1;
			}
		}
		/// <summary>
		/// Range, label, field and method come from the ml_theme row, while pen, brush, font and
		/// symbol settings come from the theme row it references through loadFromDB.
		/// </summary>
		public void loadMLThemeFromDB(DBConnection conn,int id)
		{
			DBTable tblMLTheme=new DBTable(conn,"ml_theme");
			tblMLTheme.openID(id);
			// load the attributes
			try
			{
				ThemeType=tblMLTheme.AsInt("theme_type_id");
				ThemeMin=tblMLTheme.AsDouble("ml_theme_min");
				ThemeMax=tblMLTheme.AsDouble("ml_theme_max");
				ThemeLabel=tblMLTheme.AsString("ml_theme_label");
				ThemeText=tblMLTheme.AsString("ml_theme_text");
				ThemeField=tblMLTheme.AsString("ml_theme_field");
				ThematicMethod=(AbstractGSBase.GSThematicMethods)tblMLTheme.AsInt("ml_theme_method");
				loadFromDB(conn,tblMLTheme.AsInt("theme_id"));
				tblMLTheme.Close();
			}
			catch(Exception e)
			{
				AbstractGSBase.handleError("Theme.loadMLThemeFromDB",e,"");
			}
		}

		/// <summary>
		/// Reads the int's bytes through BitConverter, so on a little-endian machine the top byte
		/// becomes alpha: 0xFF102030 gives A 255, R 16, G 32, B 48.
		/// </summary>
		private System.Drawing.Color fromIntColour(int i)
		{
			byte[] myBytes=BitConverter.GetBytes(i);
			return System.Drawing.Color.FromArgb(myBytes[3],myBytes[2],myBytes[1],myBytes[0]);
		}
		public void loadFromDB(DBConnection conn,int id)
		{
			try
			{
				DBTable tblTheme=new DBTable(conn,"theme");
				tblTheme.openID(id);
			
			//////////// Pen
				ThemePen=new System.Drawing.Pen(fromIntColour(tblTheme.AsInt("theme_linecolour")),tblTheme.AsInt("theme_linewidth"));
				// An exception partway through, such as a missing symbol file, leaves earlier
				// settings updated and the later ones unchanged.
				IsFilledLine=tblTheme.AsBool("theme_isfilledline");
				LineWidth=tblTheme.AsInt("theme_linewidth");
				LineFillWidth=tblTheme.AsInt("theme_linefillwidth");
				// Opacities are stored as 0 to 255 and scaled to 0 to 1, e.g. 128 gives about
				// 0.502.
				LineOpacity=tblTheme.AsDouble("theme_lineopacity")/255.0;
				FillOpacity=tblTheme.AsDouble("theme_fillopacity")/255.0;
				LineFillBrush=new System.Drawing.SolidBrush(fromIntColour(tblTheme.AsInt("theme_linefillcolour")));

			//////////////// Brush
				if(tblTheme.AsInt("theme_fillstyle")==0)
				{
					// Only fill style 0 gives a solid brush; any other style leaves the fill
					// transparent.
					ThemeBrush=new System.Drawing.SolidBrush(fromIntColour(tblTheme.AsInt("theme_fillcolour")));
				}
				else
				{
					ThemeBrush=System.Drawing.Brushes.Transparent;
				}
			
			/////////// Textbox
				if(tblTheme.AsInt("theme_hastextbox")==1)
				{
					// When the row has no text box, the previous text box pen and brush are kept.
					TextBoxPen=new System.Drawing.Pen(System.Drawing.Color.FromArgb(tblTheme.AsInt("theme_textboxcolour")),
						tblTheme.AsInt("theme_texboxwidth"));
					TextBoxBrush=new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(tblTheme.AsInt("theme_textboxfill")));
				}

			////////// Font
				textFont=new System.Drawing.Font(tblTheme.AsString("theme_textfont"),tblTheme.AsInt("theme_textsize"));
				// Horizontal alignment codes outside 0 to 2 leave the current alignment unchanged.
				TextScalable=tblTheme.AsBool("theme_textscalable");
				int hAlign=tblTheme.AsInt("theme_texthalign");
				int vAlign=tblTheme.AsInt("theme_textvalign");

				switch(hAlign)
				{
					case 0:
						StringFormat.Alignment=System.Drawing.StringAlignment.Near;
						break;
					case 1:
						StringFormat.Alignment=System.Drawing.StringAlignment.Center;
						break;
					case 2:
						StringFormat.Alignment=System.Drawing.StringAlignment.Far;
						break;
				}

				TextAngle=tblTheme.AsDouble("theme_textangle");
				TextColour=tblTheme.AsInt("theme_textcolour");
				TextBrush=new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(tblTheme.AsInt("theme_textcolour")));
			// ////// symbol
			
				SymbolImageFile    =tblTheme.AsString("theme_symbolfile");
				// A non-empty path loads the bitmap here, and constructing it throws if the file
				// cannot be read.
				if(SymbolImageFile.Length>0)
				{
					symbolBitmap=new System.Drawing.Bitmap(SymbolImageFile);
				}
				SymbolImageURL=tblTheme.AsString("theme_symbolurl");
				SymbolType=(AbstractGSBase.GSSymbolTypes)tblTheme.AsInt("theme_symboltype");
				SymbolSize=tblTheme.AsInt("theme_symbolsize");
				SymbolScalable=tblTheme.AsBool("theme_symbolscalable");
				SymbolCharacter=tblTheme.AsInt("theme_symbolchar");
				tblTheme.Close();
			}
			catch(Exception e)
			{
				AbstractGSBase.handleError("Theme.loadFromDB",e,"");
			}

		}

		/// <summary>
		/// Lazily loads the bitmap when the file exists and none is cached; a cached bitmap is kept
		/// even if SymbolImageFile changes later, and load errors give null.
		/// </summary>
		public System.Drawing.Bitmap SymbolBitmap
		{
			get
			{
				try
				{
					if(File.Exists(SymbolImageFile) && symbolBitmap==null)
					{
						symbolBitmap=new System.Drawing.Bitmap(SymbolImageFile);
					}
					return symbolBitmap;
				}
				catch(Exception )
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Pens, brushes and fonts are shared by reference, not duplicated, and LineWidth,
		/// LineFillBrush, opacities, symbol file and URL, ThemeField, ThematicMethod and ThemeType
		/// are not copied.
		/// </summary>
		public void Assign(Theme theme)
		{
			MinScale=theme.MinScale;
			MaxScale=theme.MaxScale;
			IsFilledLine=theme.IsFilledLine;
			LineFillWidth=theme.LineFillWidth;
			SymbolCharacter=theme.SymbolCharacter;
			SymbolFont=theme.SymbolFont;
			SymbolScalable=theme.SymbolScalable;
			SymbolSize=theme.SymbolSize;
			SymbolType=theme.SymbolType;
			TextColour=theme.TextColour;
			TextAngle=theme.TextAngle;
			TextBoxBrush=theme.TextBoxBrush;
			TextBoxPen=theme.TextBoxPen;
			TextFont=theme.TextFont;
			TextFormat=theme.TextFormat;
			TextScalable=theme.TextScalable;
			ThemeBrush=theme.ThemeBrush;
			ThemeLabel=theme.ThemeLabel;
			ThemeMax=theme.ThemeMax;
			ThemeMin=theme.ThemeMin;
			ThemePen=theme.ThemePen;
			ThemeText=theme.ThemeText;
	
		}
		public System.Drawing.Font TextFont
		{
			get
			{
				if(textFont==null)
				{
					textFont=new System.Drawing.Font("Arial",10F);				
				}
				// Falls back to a 10-point Arial font created on first access; SymbolFont does the
				// same.
				return textFont;
			}
			set {textFont=value;}
		}
		public System.Drawing.Font SymbolFont
		{
			get
			{
				if(symbolFont==null)
					symbolFont=new System.Drawing.Font("Arial",10F);				
				return symbolFont;
			}
			set
			{
				symbolFont=value;
			}
		}

		/// <summary>
		/// Writes only the label and text through writeText with 255 as the limit, then min and max
		/// as doubles; loadFromStream must read them in this same order.
		/// </summary>
		public override bool saveToStream(System.IO.FileStream fs)
		{
			try
			{
				mgcWriter=new System.IO.BinaryWriter(fs);
				writeText(mgcWriter,ThemeLabel,255);
				writeText(mgcWriter,ThemeText,255);
				mgcWriter.Write(ThemeMin);
				mgcWriter.Write(ThemeMax);
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("Theme.saveToStream",e,"");
				return false;
			}
		}

		public override bool loadFromStream(System.IO.FileStream fs)
		{
			try
			{
				mgcReader=new System.IO.BinaryReader(fs);
				ThemeLabel =readText(mgcReader,255);
				ThemeText =readText(mgcReader,255);
				ThemeMin=mgcReader.ReadDouble();
				ThemeMax=mgcReader.ReadDouble();
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("Theme.loadFromStream",e,"");
				return false;
			}
		}
		/// <summary>
		/// Produces uppercase RRGGBB with alpha dropped, e.g. R 16, G 32, B 48 gives "102030"; each
		/// byte splits into high nibble b &gt;&gt; 4 and low nibble b &amp; 0xF.
		/// </summary>
		public static String ColorToHexString(System.Drawing.Color color) {

			byte[] bytes = new byte[3];
			bytes[0]=color.R;
			bytes[1]=color.G;
			bytes[2]=color.B;
			char[] chars = new char[bytes.Length*2];
			for (int i=0; i<bytes.Length; i++) {
				int b = bytes[i];
				chars[i*2   ] = hexDigits[b >> 4];
				chars[i*2+1] = hexDigits[b & 0xF];
			}
			return new String(chars);
		}

		public void appendToKML(KMLProducer kml)
		{
		}

		/// <summary>
		/// Uses only the low 24 bits as red, green and blue, and the result is always fully opaque,
		/// e.g. 0x102030 gives R 16, G 32, B 48.
		/// </summary>
		public static System.Drawing.Color getColor(int c)
		{
			byte red   =(byte)(c >> 16);
			byte green =(byte)(c >> 8);
			byte blue  =(byte)c;
			return System.Drawing.Color.FromArgb(red,green,blue);
		}
		/// <summary>
		/// Uppercase lookup table indexed by nibble values 0 to 15.
		/// </summary>
		private static char[] hexDigits = {
			'0', '1', '2', '3', '4', '5', '6', '7',
			'8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };


	}
}
