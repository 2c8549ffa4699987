/*
 * Keeps AttributeField objects in insertion order and finds them by position or by name, returning
 * null for an index outside 0..Count-1 or for an unmatched name.
 */
using System;
using System.Collections;

using GarsaLix;

namespace valneza
{
	public class AttributeFields
	{
		#region fields
		private ArrayList fieldList;
		#endregion

		public AttributeFields()
		{
			fieldList = new ArrayList();
		}
    
		#region Methods
		public void Clear()
		{
			fieldList.Clear();
		}

		public int Count
		{
			get 
			{
				return fieldList.Count;
			}
		}

		public AttributeField Items(int index)
		{
			if(index < 0 || index >= Count)
			{
				return null;
			}
			else return (AttributeField)fieldList[index];
		}

		public AttributeField Items(string fieldname)
		{
			for(int fld=0; fld < Count; fld++)
			{
				// Both names are lowered before comparing, so lookup ignores case and the first
				// match wins over any later duplicate.
				if(Items(fld).FieldName.ToLower().CompareTo(fieldname.ToLower()) == 0)
				{
					return Items(fld);
				}
			}
			return null;
		}

		public void Add(AttributeField field)
		{
			fieldList.Add(field);
		}
		#endregion
	}
}
