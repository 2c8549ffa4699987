/*
 * Holds a layer's map themes in two lists, default-type themes and value themes, plus fixed
 * black-on-white label styles. loadFromDB clears both lists, then reads a layer's theme rows in
 * display order and sorts each loaded Theme by its type. Callers then pick a default-type theme by
 * map scale, falling back to the first one.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Data;
using System.Text;
using QuasaVia;
using GarsaLix;
namespace valneza
{
	/// <summary>
	/// Summary description for Themes.
	/// </summary>
	public class Themes
	{
		/// <summary>
		/// Default-type themes in display order; index 0 serves as the fallback theme.
		/// </summary>
		private ArrayList themeList;
		private ArrayList valueThemes;
		private Theme labelTheme;
		private Theme labelBackTheme;

		public Themes()
		{
			themeList = new ArrayList();
			valueThemes = new ArrayList();
			labelBackTheme = new Theme();
			labelTheme = new Theme();
			// Labels use black text; the label background is white with a black outline.
			labelTheme.ThemeBrush = System.Drawing.Brushes.Black;
			labelBackTheme.ThemeBrush = System.Drawing.Brushes.White;
			labelBackTheme.ThemePen = System.Drawing.Pens.Black;
		}
		
		public void loadFromDB(DBConnection conn,int id)
		{
			try
			{
				// Clearing first keeps a reload from appending duplicates.
				Clear();
				StringBuilder sql = new StringBuilder("select * from ml_theme where view_layer_id=");
				sql.Append(id);
				sql.Append(" order by ml_theme_dispord ");

				DataTable dataTbl = conn.openQuery(sql); 
				for(int i=0;i<dataTbl.Rows.Count;i++)
				{
					Theme t = new Theme();
					t.loadMLThemeFromDB(conn,Convert.ToInt32(dataTbl.Rows[i]["ml_theme_id"]));
					if (t.ThemeType==ThemeType.DEFAULT)
						themeList.Add(t);
					else
						valueThemes.Add(t);
				}
				dataTbl.Dispose();
			}
			catch(Exception tE)
			{
				// Errors are logged and swallowed, so themes loaded before the failure stay in the
				// lists.
				GARLERALogger.LogError("Themes.loadFromDB",tE,"");
			}
		}
		
		public Theme DefaultTheme
		{
			get
			{
				// Reading this on an empty list adds a blank Theme, so Count goes from 0 to 1.
				if(themeList.Count==0)
				{
					themeList.Add(new Theme());
				}
				return (Theme)themeList[0];
			}
		}

		public Theme LabelTheme
		{
			get
			{
				return labelTheme;
			}
		}

		public Theme LabelBackgroundTheme
		{
			get
			{
				return labelBackTheme;
			}
		}

		public void Clear()
		{
			themeList.Clear();
			valueThemes.Clear();
		}
	
		public void Add(Theme theme)
		{
			themeList.Add(theme);
		}

		public Theme Items(int index)
		{
			return (Theme)themeList[index];
		}

		public int Count
		{
			get
			{
				return themeList.Count;
			}
		}

		public int ValueThemeCount
		{
			get
			{
				return valueThemes.Count;
			}
		}

		public Theme ValueItems(int index)
		{
			return (Theme)valueThemes[index];
		}

		public void addValueTheme(Theme theme)
		{
			valueThemes.Add(theme);
		}

		public void clearValueThemes()
		{
			valueThemes.Clear();
		}

		public Theme getThemeByScale(double scale)
		{
			try
			{
				for(int i=0;i<this.Count;i++)
				{
					// Both bounds are exclusive and the first match wins: with MinScale 1000 and
					// MaxScale 5000, a scale of 1000 or 5000 falls through to DefaultTheme.
					if(scale>this.Items(i).MinScale && scale<this.Items(i).MaxScale)
					{
						return this.Items(i);
					}
				}
				return this.DefaultTheme;
			}
			catch(Exception tE)
			{
				GARLERALogger.LogError("Themes.getThemeByScale",tE,"");
				return DefaultTheme;
			}
		}

	}
}
