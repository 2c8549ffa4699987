/*
 * Keeps MetaTable objects keyed by lowercased name, all built on the one DBConnection passed to
 * the constructor. Disconnect therefore closes that shared connection for every table.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data.OleDb;

namespace QuasaVia
{
	/// <summary>
	/// Summary description for MetaTableCollection.
	/// </summary>
	public class MetaTableCollection
	{
		XmlReader xmlReader;
		Dictionary<string, MetaTable> metaTableDict = new Dictionary<string, MetaTable>();
		DBConnection dbConnection = null;
 
		public MetaTableCollection(DBConnection conn)
		{			
			dbConnection = conn;
		}
		MetaTable currentTable = null;

		/// <summary>
		/// Reads through the whole file with no XmlResolver, so external resources are not fetched;
		/// a garlera-table node clears currentTable. Returns false and logs if opening or parsing
		/// throws.
		/// </summary>
		public bool LoadFromXML(string xmlfile)
		{
			try
			{

				XmlTextReader textReader = new XmlTextReader(xmlfile);
				textReader.XmlResolver = null;
				xmlReader = textReader;

				while(xmlReader.Read())
				{
					if (xmlReader.Name.CompareTo("garlera-table") == 0)
					{
						currentTable = null;
					}
					else if (xmlReader.Name.CompareTo("garlera-dbname") == 0)
					{
					}

					else if (xmlReader.Name.CompareTo("garlera-idfield") == 0)
					{
					}

					else if (xmlReader.Name.CompareTo("garlera-caption") == 0)
					{
					}
				} 
				xmlReader.Close();
				return true;
			}
			catch(Exception e)
			{
				
				GarsaLix.GARLERALogger.LogError("MetaTableCollection.loadFromXML", e,"");
				return false;
			}
		}


		public void Add(string tablename)
		{
			MetaTable aTable = new MetaTable(tablename,dbConnection );
			aTable.TableName =  tablename;
			// Keys are lowercased, so names that differ only in case collide and Add throws
			// ArgumentException.
			metaTableDict.Add(tablename.ToLower(), aTable);
		}

		public void Disconnect()
		{
			dbConnection.Disconnect();
		}

		public int Count
		{
			get {return metaTableDict.Count;}
		}

		/// <summary>
		/// Lookup is case-insensitive through ToLower; an unknown name throws KeyNotFoundException.
		/// </summary>
		public MetaTable Table(string table)
		{
			return metaTableDict[table.ToLower()];
		}
	}
}
