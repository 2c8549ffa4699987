/*
 * Holds one column's metadata together with its current value, which is stored as a string. The
 * DataColumn constructor takes the column's name and size and maps its type into EDataTypes. The
 * As* properties convert Value to and from typed forms. The numeric and date getters catch
 * conversion errors and return a fallback. AsString returns Value after cleanString while Value
 * keeps the raw text, and MetaTable reads AsString when it builds SQL literals.
 */
using System;
using System.Data;

namespace QuasaVia
{
	/// <summary>
	/// Summary description for MetaField.
	/// </summary>
	public class MetaField
	{
		#region Public Vars
		public string FieldName="";
		public int FieldSize=0;
		public string Value="";
		private EDataTypes dataType=EDataTypes.dtString;
		public string LookupTable="";
		public string LookupIDField="";
		public string LookupDisplayField="";
		public int isLookup=1;
		public string Caption="";
		#endregion

		#region Constructors
		public MetaField(DataColumn column)
		{
			FieldName=column.ColumnName;
			// MaxLength is -1 for columns without a length limit, such as non-string types.
			FieldSize=column.MaxLength;
			parseDataType(column);
		}
		public MetaField()
		{
		}
		#endregion
		#region Clone()
		/// <summary>
		/// Copies every member, including the private dataType.
		/// </summary>
		public MetaField Clone()
		{
			MetaField M=new MetaField();
			M.FieldName=this.FieldName;
			M.FieldSize=this.FieldSize;
			M.Value=this.Value;
			M.dataType=this.dataType;
			M.LookupDisplayField=this.LookupDisplayField;
			M.LookupIDField=this.LookupIDField;
			M.LookupTable=this.LookupTable;
			M.isLookup=this.isLookup;
			M.Caption=this.Caption;
			return M;
		}
		#endregion
		#region enum EDataTypes
		public enum EDataTypes : int
		{
			dtBlob = 1,
			dtDate = 2,
			dtFloat = 3,
			dtCurrency = 4,
			dtInteger = 5,
			dtMemo= 6,
			dtString = 7
		}
		#endregion
		#region parseDataType()
		private void parseDataType(DataColumn column)
		{
			// Matches on the CLR type name. Int32, String, DateTime and Double map to their own
			// types, and any other type, such as Int64 or Decimal, falls to dtString. As a result,
			// dtBlob, dtCurrency and dtMemo come only from the DataType setter.
			if(column.DataType.Name.CompareTo("Int32")==0)
			{
				this.dataType = EDataTypes.dtInteger;
			}
			else
			{
				if(column.DataType.Name.CompareTo("String")==0)
				{
					this.dataType = EDataTypes.dtString;
				}
				else
				{
					if(column.DataType.Name.CompareTo("DateTime")==0)
					{
						this.dataType = EDataTypes.dtDate;
					}
					else
					{
						if(column.DataType.Name.CompareTo("Double")==0)
						{
							this.dataType = EDataTypes.dtFloat;
						}
						else
						{
							this.dataType = EDataTypes.dtString;
						}
					}
				}
			}
		}
		#endregion

		public EDataTypes DataType 
		{
			set { dataType=value; }
			get { return dataType; }
		}
		#region cleanString()
		/// <summary>
		/// Drops &lt;, &gt; and double quotes and turns each apostrophe into a backtick. For
		/// example, a'b&lt;c"d becomes a`bcd.
		/// </summary>
		public static string cleanString(string s)
		{
			System.Text.StringBuilder SB = new System.Text.StringBuilder();
			for(int i=0;i<s.Length;i++)
			{
				if(s[i]!='\''&&s[i]!='>'&&s[i]!='<'&&s[i]!='\x22')
				{
					SB.Append(s[i]);
				}
				else
				{
					if(s[i]=='\'')
					{
						SB.Append('`');
					}
				}
			}
			return SB.ToString();
		}
		#endregion

		public string AsString 
		{
			get { return cleanString(Value);}
			set { Value=value;}
		}
		public uint AsUint
		{
			get 
			{
				try
				{
					// Negative, fractional or non-numeric text, including the empty string, ends
					// up in the catch and yields 0.
					return Convert.ToUInt32(Value);
				}
				catch(Exception)
				{
					return 0;
				}
			}
			set
			{
				try
				{
					Value=Convert.ToString(value);
				}
				catch(Exception)
				{
					Value="0";
				}
			}
		}
		public int AsInteger
		{
			get
			{
				try
				{
					return Convert.ToInt32(Value);
				}
				catch(Exception)
				{
					return 0;
				}
			}
			set
			{
				try
				{
					Value=Convert.ToString(value);
				}
				catch(Exception)
				{
					Value="0";
				}
			}
		}
		public double AsDouble
		{
			get 
			{
				try
				{
					return Convert.ToDouble(Value);
				}
				catch(Exception)
				{
					return 0.0;
				}
			}
			set
			{
				try
				{
					Value=Convert.ToString(value);
				}
				catch(Exception)
				{
					Value="0.0";
				}
			}
		}
		
		public DateTime AsDateTime
		{
			get
			{
				try
				{
					return Convert.ToDateTime(Value);
				}
				catch(Exception)
				{
					// An unparsable Value, including the empty string, returns the current time.
					return System.DateTime.Now;
				}
			}
			set
			{
				try
				{
					Value=Convert.ToString(value);
				}
				catch(Exception)
				{
					Value=Convert.ToString(DateTime.Now);
				}
			}
		}
	}
}
