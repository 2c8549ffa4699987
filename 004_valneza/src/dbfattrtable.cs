/*
 * Reads and writes a dBASE-style table through one FileStream shared by a BinaryReader and a
 * BinaryWriter, with a single DBFHeader holding field definitions, record count, sizes and the
 * values of the record last read or set. gotoRecord loads a record's values into the header
 * fields, the getFieldValue overloads read them back, and setFieldValue writes one field at
 * currentRecord. A new record is built by calling Append, then setFieldValue per field, then Post.
 * extractCompressed rebuilds a table from a stream of length-prefixed names and strings using that
 * same sequence.
 */
using System;
using System.Text;
using System.IO;
using GarsaLix;
namespace valneza
{
	/// <summary>
	/// Summary description for DBFAttrTable.
	/// </summary>
	public class DBFAttrTable:AbstractAttrTable
	{
		/// <summary>
		/// One header object is reused for every record, so field values in it always belong to the
		/// last record read by gotoRecord or assigned by setFieldValue.
		/// </summary>
		private DBFHeader dbfHeader;
		private BinaryReader dbfReader;
		private BinaryWriter dbfWriter;
		private System.IO.FileStream dbfStream;
		private DBFIndexFile dbfIndex;

		public DBFAttrTable()
		{
			dbfHeader=new DBFHeader();
			dbfIndex=new DBFIndexFile();
			
		}

		/// <summary>
		/// If openStatus reports the table already open, nothing is reopened and true is returned;
		/// otherwise the file is opened read/write with shared access, the header is read and the
		/// field definitions are rebuilt.
		/// </summary>
		public override bool 
			Open(string connection,string table)
		{
			try
			{
				tableType=GSTableTypes.ttDBF;
				if(!openStatus(connection,table)) // open if currently closed
				{
					TableName=table;
					ConnectionString=connection;
					dbfStream=new System.IO.FileStream(table,
						System.IO.FileMode.Open,
						System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
					dbfWriter=new System.IO.BinaryWriter(dbfStream);
					dbfReader=new System.IO.BinaryReader(dbfStream);
					dbfHeader.loadFromStream(dbfReader);
					currentRecord=1;
					populateFieldDefs();
					isOpen=true;
				}
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("DBFAttrTable.Open",e,table);
				return false;
			}		
		}

		/// <summary>
		/// Rebuilds fieldDefs from the header; each label equals the name and the type is the first
		/// character of the header's type array.
		/// </summary>
		private void populateFieldDefs()
		{
			fieldDefs.Clear();
			for(int i=0;i<dbfHeader.fieldCount;i++)
			{
				AttributeField theField=new AttributeField();
				theField.FieldLabel  =dbfHeader.Fields(i).FieldName;
				theField.FieldName   =dbfHeader.Fields(i).FieldName;
				theField.FieldSize   =dbfHeader.Fields(i).fieldLength;
				theField.Decimals    =dbfHeader.Fields(i).decimalCount;
				theField.FieldType   =dbfHeader.Fields(i).fieldType[0];
				fieldDefs.Add(theField);
			}
		}

		/// <summary>
		/// Exceptions from flushing or closing are swallowed and isOpen becomes false regardless.
		/// </summary>
		public override void Close()
		{
			try
			{
				if(dbfStream!=null)
				{
					dbfStream.Flush();
					dbfStream.Close();
				}
			}
			catch(Exception )
			{
			}
			isOpen=false;
		}
		/// <summary>
		/// FileMode.Create truncates any existing file; header fields are cleared in memory, but
		/// nothing is written to disk until AddField saves the header.
		/// </summary>
		public override bool Create(string connection,string table)
		{
			try
			{
				Close();
				TableName=table;
				ConnectionString=connection;
				dbfStream=new System.IO.FileStream(table,
					System.IO.FileMode.Create,
					System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
				dbfWriter=new System.IO.BinaryWriter(dbfStream);
				dbfReader=new System.IO.BinaryReader(dbfStream);
				dbfHeader.clearFields();
				currentRecord=1;
				isOpen=true;
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("DBFHeader.createDBF",e,table);
				return false;
			}		
		}

		/// <summary>
		/// Drops the last four characters of TableName and appends the index name, so "roads.dbf"
		/// with "name" gives "roadsname.idx"; a TableName shorter than four characters makes
		/// Substring throw.
		/// </summary>
		private string getIndexName(string indexname)
		{
			StringBuilder s=new StringBuilder();
			s.Append(TableName.Substring(0, TableName.Length-4));
			s.Append(indexname);
			s.Append(".idx");
			return s.ToString();
		}
		/// <summary>
		/// Does nothing if either name is empty or the index file already exists; index records are
		/// numbered from 1 while gotoRecord is given the zero-based i-1.
		/// </summary>
		public override bool createIndex(string fieldname,string indexname)
		{
			try
			{
				Open("",TableName);
				if(indexname.Length>0 && fieldname.Length >0)
				{
					if(!File.Exists(getIndexName(indexname)))
					{
						int fieldlen = dbfHeader.Fields(fieldname).fieldLength;
						dbfIndex.Create(getIndexName(indexname),fieldname,fieldlen);
						for(int i=1;i<=RecordCount();i++)
						{
							gotoRecord(i-1);
							dbfIndex.addIndexRecord(i,getFieldValue(fieldname));
						}
					}
				}
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("DBFAttrTable.createIndex",e,fieldname+" "+indexname);
				return false;
			}
		}
		/// <summary>
		/// Field names match case-insensitively; if a label field of the same name has a
		/// NumericFormat, the value is copied into it and returned formatted, and an unknown field
		/// returns "".
		/// </summary>
		public override string getFieldValue(string field)
		{
			for(int i=0;i<dbfHeader.fieldCount;i++)
			{
				if(dbfHeader.Fields(i).FieldName.ToLower().CompareTo(field.ToLower())==0)
				{
					for(int j=0;j<LabelFields.Count;j++)
					{
						if(dbfHeader.Fields(i).FieldName.ToLower().CompareTo(LabelFields.Items(j).FieldName.ToLower())==0)
						{
							if(LabelFields.Items(j).NumericFormat.Length>0)
							{
								LabelFields.Items(j).FieldValue=dbfHeader.Fields(i).Value;
								return LabelFields.Items(j).AsFormattedNumber;
							}
						}
					}
					return dbfHeader.Fields(i).Value;
				}
			}
			return "";
		}
		public override string getFieldValue(int field)
		{
			return dbfHeader.Fields(field).Value;
		}
		/// <summary>
		/// Builds a new AttributeField on each call, filled with the current record's value and the
		/// label from getFieldLabel.
		/// </summary>
		public override AttributeField Fields(int index)
		{
			AttributeField theField=new AttributeField();
			DBFField theDBFField=dbfHeader.Fields(index);
			theField.FieldName=theDBFField.FieldName;
			theField.FieldLabel=getFieldLabel(theField.FieldName);
			theField.FieldSize=theDBFField.fieldLength;
			theField.FieldValue=dbfHeader.Fields(index).Value;
			theField.FieldType=theDBFField.fieldType[0];
			return theField;
		}

		/// <summary>
		/// Copies at most 11 name characters, turning zero characters into spaces, then rewrites
		/// the header at once, so the table must be created or open.
		/// </summary>
		public override void AddField(AttributeField field)
		{
			DBFField theDBFField=new DBFField();
			for(int i=0;i<11 && i<field.FieldName.Length;i++)
			{
				theDBFField.name[i]=field.FieldName[i];
				if(theDBFField.name[i]==0)
					theDBFField.name[i]=' ';
			}
			theDBFField.fieldType[0]=field.FieldType;
			theDBFField.fieldLength=(byte)field.FieldSize;
			theDBFField.decimalCount=(byte)field.Decimals;
			theDBFField.fieldIndex =dbfHeader.fieldCount;
			dbfHeader.addField(theDBFField);
			
			dbfHeader.saveToStream(dbfWriter);
		}

		public override bool Append()
		{
			// add a new blank record
			try
			{
				// currentRecord becomes the new zero-based last index; the record slot is then
				// zero-filled, e.g. headerSize 97, recordSize 21, count now 3 gives offset 97 +
				// 2*21 = 139 and 21 zero bytes.
				dbfHeader.recordCount++;
				currentRecord=dbfHeader.recordCount-1;
				dbfHeader.saveToStream(dbfWriter);
				dbfWriter.BaseStream.Seek(dbfHeader.headerSize + (dbfHeader.recordCount-1) * dbfHeader.recordSize,SeekOrigin.Begin);
				for(int i=0;i<dbfHeader.recordSize;i++)
				{
					byte temp=0;
					dbfWriter.Write(temp);
				}
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("DBFAttrTable.Append",e,"");
				return false;
			}
		}

		/// <summary>
		/// Writes the 0x1a end-of-file marker just past the last record; the header is not
		/// rewritten here.
		/// </summary>
		public override bool Post()
		{
			byte eofile=0x1a;
			dbfWriter.BaseStream.Seek(dbfHeader.headerSize + dbfHeader.recordCount * dbfHeader.recordSize,SeekOrigin.Begin);
			dbfWriter.Write(eofile);
			return true;
		}

		/// <summary>
		/// rn is zero-based and the offset skips the header plus the one-byte deletion flag, e.g.
		/// headerSize 97, recordSize 21, rn 2 gives 97 + 1 + 42 = 140; fields are read in header
		/// order into the shared header.
		/// </summary>
		public override bool gotoRecord(int rn)
		{
			try
			{
				Open("",TableName);
				currentRecord=rn;
				int recordOffset=dbfHeader.headerSize+1 + rn*dbfHeader.recordSize;
				dbfReader.BaseStream.Seek(recordOffset,System.IO.SeekOrigin.Begin);
				for(int i=0;i<dbfHeader.fieldCount;i++)
				{
					dbfHeader.Fields(i).readValue(dbfReader);
				}
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("DBFAttrTable.gotoRecord",e,"");
				return false;
			}
		}

		public override int RecordCount()
		{
			if(!openStatus(ConnectionString,TableName))
				Open();
			return dbfHeader.recordCount;
		}

		public override bool setFieldValue(string field,string value)
		{
			// need to seek to the correct record. currentRecord stores this.
			int recordOffset=dbfHeader.headerSize + currentRecord *dbfHeader.recordSize;
			dbfWriter.BaseStream.Seek(recordOffset,SeekOrigin.Begin);
			// The record offset has no +1 because this call writes the deletion flag itself; it is
			// written even when no field matches and false is returned.
			dbfWriter.Write(' ');	// write the "not deleted flag
			for(int i=0;i<dbfHeader.fieldCount;i++)
			{
				if(dbfHeader.Fields(i).FieldName.ToLower().CompareTo(field.ToLower())==0)
				{
					dbfHeader.Fields(i).Value=value;
					writeField(i);
					return true;
				}
				// step over the fields before this one
				dbfWriter.BaseStream.Seek(dbfHeader.Fields(i).fieldLength,SeekOrigin.Current);
			}
			return false;
		}

		/// <summary>
		/// The writer must already be positioned at the field's start, as setFieldValue arranges.
		/// </summary>
		private void writeField(int i)
		{
			//write small string
			string s="";
			StringBuilder sb;
			
			// Numeric values are formatted with decimalCount decimals, trimmed, cut to the field
			// length and right-aligned, e.g. "3.14159" with 2 decimals in an 8-wide field gives "
			// 3.14"; an unparsable value leaves s empty, so the field becomes all spaces.
			if(dbfHeader.Fields(i).fieldType[0]=='N')
			{
				try
				{
					double d=Convert.ToDouble(dbfHeader.Fields(i).Value);
					sb=new StringBuilder();
					sb.Append("{0, 15:f");
					sb.Append(dbfHeader.Fields(i).decimalCount);
					sb.Append("}");
					s=string.Format(sb.ToString(),d);
					s=s.Trim();
				}
				catch(Exception )
					{}
				if(s.Length>dbfHeader.Fields(i).fieldLength)
				{
					s=s.Substring(0,dbfHeader.Fields(i).fieldLength);
				}
				
				sb=new StringBuilder();
				for(int p=0;p<dbfHeader.Fields(i).fieldLength-s.Length;p++)
				{
					// pad out with leading spaces
					sb.Append(" ");
				}
				sb.Append(s);
				s=sb.ToString();
			}
			else
			{
				// Other types are cut to the field length and left-aligned with trailing spaces.
				s=dbfHeader.Fields(i).Value;
				if(s.Length>dbfHeader.Fields(i).fieldLength)
				{
					s=s.Substring(0,dbfHeader.Fields(i).fieldLength);
				}
				// we need to pad the string with spaces.
				StringBuilder padded=new StringBuilder();
				padded.Append(s);
				for(int p=0;p<(dbfHeader.Fields(i).fieldLength)-s.Length;p++)
				{
					// pad out with spaces 
					padded.Append(" ");
				}
				s=padded.ToString();
			}

			// ASCII encoding turns any non-ASCII character into '?', keeping one byte per
			// character so the written length matches fieldLength.
			byte[] b=System.Text.Encoding.ASCII.GetBytes(s);
			
			// write out the bytes
			dbfWriter.Write(b);
		}
		////////////////////////////////////
		/// create a compressed attribute table.
		/// This format has the field headers first,
		///and then the data follows.
		/// It is appropriate for database attribtues
		/// where the fields are constant
		public bool writeCompressed(AbstractAttrTable tbl,string fn)
		{
			// A zero int is written first as a placeholder, then overwritten after flushing with
			// the total file length, which includes those four bytes.
			try
			{
				System.IO.FileStream ofs=new System.IO.FileStream(fn,
					System.IO.FileMode.Create,
					System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
				System.IO.BinaryWriter toutput=new System.IO.BinaryWriter(ofs);
				// this is the return value for the data section size
				int retval=0;
				toutput.Write(retval);
				exportToCompressed(tbl,toutput);
				toutput.Flush();
				toutput.Seek(0,SeekOrigin.Begin);
				retval=(int)ofs.Length;
				toutput.Write(retval);
				ofs.Close();
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("DBFAttrTable.writeCompressed",e,fn);
				return false;
			}
		}


		private void exportToCompressed(AbstractAttrTable tbl,BinaryWriter bw)
		{
		}
		private int writeString(string s,BinaryWriter bw)
		{
			// write a string out, return the size
			s=s.Trim();
			// The count written is the trimmed length, and each character goes through the
			// writer's encoding; readString expects exactly this int-then-characters layout.
			int l=s.Length;
			bw.Write(l);
			for(int i=0;i<l;i++)
				bw.Write(s[i]);
			return l;
		}
		
		private string readString(System.IO.BinaryReader br)
		{
			StringBuilder retval=new StringBuilder();

			int l=br.ReadInt32();
			for(int i=0;i<l;i++)
			{
				char ch=br.ReadChar();
				retval.Append(ch);
			}
			return retval.ToString();
		}

		/// <summary>
		/// Scans every record through gotoRecord; an empty table returns double.MaxValue, and
		/// getMaximum likewise returns double.MinValue.
		/// </summary>
		public double getMinimum(string field)
		{
			double retval=double.MaxValue;
			for(int i=0;i<RecordCount();i++)
			{
				gotoRecord(i);
				double v=getDoubleValue(field);
				if(retval>v)
					retval=v;
			}
			return retval;
		}
		public double getMaximum(string field)
		{
			double retval=double.MinValue;
			for(int i=0;i<RecordCount();i++)
			{
				gotoRecord(i);
				double v=getDoubleValue(field);
				if(retval<v)
					retval=v;
			}
			return retval;
		}
		////////////////////////////////////
		/// extract a compressed table into a dbf
		public bool extractCompressed(string comp,string dbf)
		{
			// Expected layout: an int size, an int field count, then per field an int size and a
			// name string, all fields typed 'C', then an int record count followed by one string
			// per field per record in field order.
			try
			{
				DBFAttrTable theDBF=new DBFAttrTable();
				theDBF.Create("",dbf);
				System.IO.FileStream ifs=new System.IO.FileStream(comp,
					System.IO.FileMode.Open,
					System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);
				System.IO.BinaryReader tinput=new System.IO.BinaryReader(ifs);
				int retval=tinput.ReadInt32();
				// this is the return value for the data section size
				int fieldCount=tinput.ReadInt32();
				
				for(int i=0;i<fieldCount;i++)
				{
					AttributeField fld=new AttributeField();
					fld.FieldSize=tinput.ReadInt32();
					fld.FieldName=readString(tinput);
					fld.FieldType='C';
					theDBF.AddField(fld);
				}
				
				// Each record follows the Append, setFieldValue, Post sequence, so the end marker
				// is rewritten after every record.
				int numRecords=tinput.ReadInt32();
				for(int r=0;r<numRecords;r++)
				{
					theDBF.Append();
					for(int i=0;i<fieldCount;i++)
					{
						string val=readString(tinput);
						theDBF.setFieldValue(theDBF.Fields(i).FieldName,val);
					}
					theDBF.Post();
				}
				theDBF.Close();
				ifs.Close();
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("DBFAttrTable.extractCompressed",e,comp);
				return false;
			}
		}
	}
}
