/*
 * List of ThemeField entries with a cursor, currentItem, which Add moves to the newest entry and
 * the setter changes only to a valid index.
 */
using System;
using System.Collections.Generic;

namespace valneza
{
	public class ThemeFields
	{
		#region fields
		private List<ThemeField> themeList = new List<ThemeField>();
		private int currentItem = -1;
		#endregion

		public ThemeFields()
		{
		}

		public void Add(ThemeField tf)
		{
			themeList.Add(tf);
			currentItem = themeList.Count-1;
		}
		
		public int CurrentItem
		{
			get
			{
				return currentItem;
			}
			set
			{
				if(value >= 0 && value < themeList.Count)
				{
					currentItem = value;
				}
			}
		}

		public  ThemeField CurrentField
		{
			get
			{
				// Throws while currentItem is -1, as before any Add; Clear does not reset the
				// cursor.
				return themeList[currentItem];
			}
		}

		public ThemeField Items(int index)
		{
			if(index < 0 || index  >= themeList.Count)
			{
				return null;
			}
			else	return themeList[index];
		}

		public void Clear()
		{
			themeList.Clear();
		}

		public int Count
		{
			get
			{
				return themeList.Count;
			}
		}
	}
}
