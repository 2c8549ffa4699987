/*
 * Keeps a table's MetaFields in a dictionary keyed by FieldName, where they can be found by name
 * or by position. Lookups by name return null instead of throwing when the key is missing.
 */
using System;

namespace QuasaVia
{
	/// <summary>
	/// Summary description for MetaFieldCollection.
	/// </summary>
	public class MetaFieldCollection
	{
		#region Private Vars
		private System.Collections.Generic.Dictionary<string,MetaField> metaFields = new System.Collections.Generic.Dictionary<string,MetaField>();
		#endregion

		#region Constructor
		public MetaFieldCollection()
		{
		}
		#endregion

		#region Clear()
		public void Clear()
		{
			metaFields.Clear();
		}
		#endregion

		#region Contains()
		public bool Contains(string field)
		{
			return metaFields.ContainsKey(field);
		}
		#endregion

		#region Add()
		public void Add(MetaField field)
		{
			// Dictionary.Add rejects a repeated key, so a duplicate FieldName throws.
			// MetaTable.buildFields clears the collection first.
			this.metaFields.Add(field.FieldName,field);
		}
		#endregion

		#region Fields(string fieldname)
		public MetaField Fields(string fieldname)
		{
			try
			{
				return this.metaFields[fieldname];
			}
			catch(Exception)
			{
				return null;
			}
		}
		#endregion
		#region Count
		public int Count
		{
			get { return this.metaFields.Count;}
		}
		#endregion

		#region FieldByName()
		public MetaField FieldByName(string field)
		{
			try
			{
				return this.metaFields[field];
			}
			catch(Exception)
			{
				return null;
			}
		}
		#endregion

		#region Fields(int i)
		/// <summary>
		/// Walks the enumeration up to the i-th entry, so each call costs up to Count steps. A
		/// negative or too-large i returns null. MetaTable treats position 0 as the key column.
		/// </summary>
		public MetaField Fields(int i)
		{
			int index=0;
			foreach(System.Collections.Generic.KeyValuePair<string,MetaField> de in metaFields)
			{
				if(i==index)
				{
					return this.metaFields[de.Key];
				}
				index++;
			}
			return null;
		}
		#endregion
	}
}
