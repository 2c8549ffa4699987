/*
 * Fills the rep_field table for one layer from one attribute field of the layer's DBF file, in one
 * of three ways: equal-width numeric ranges, ranges with equal record counts, or one row per
 * distinct value. Each public method first deletes the layer's existing rows, then opens the DBF
 * named by LayerModel.getDBF. Each inserted row gets a new ID and its own copy of a random theme.
 * Numeric rows carry a minimum and maximum with theme type 1, and distinct rows carry a text value
 * with theme type 2. Errors are logged, not thrown, so a failure after the delete can leave the
 * layer with fewer rows or none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using GarsaLix;
using QuasaVia;
using valneza;


namespace MapAuthor
{
    public class RepFieldModel: AbstractModel
    {
        public RepFieldModel(DBConnection conn): base(conn, 10)
        {
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal; for example
        /// O'Hara becomes O''Hara. Null stays null.
        /// </summary>
        private static string escapeSql(string s)
        {
            return s == null ? null : s.Replace("'", "''");
        }

        /// <summary>
        /// Inserts one numeric range row. The label shows both ends with one decimal place, so rmin
        /// 2 and rmax 4.5 give the label "2.0 to 4.5". The value i is stored as the display order.
        /// </summary>
        private void appendNumericRange(int layer, string field, double rmin, double rmax, int i)
        {
            try
            {
                StringBuilder ssql = new StringBuilder("insert into rep_field(rep_field_id, allow_delete, layer_id, theme_id,");
                ssql.Append("rep_field_label, rep_field_minval, rep_field_maxval, rep_field_field, rep_field_dispord, rep_field_themetype) values(");
                ssql.Append(dbConnection.NextID());
                ssql.Append(",1,");
                ssql.Append(layer);
                ssql.Append(",");
                string tlabel = string.Format("{0:0.0}", rmin) + " to " + string.Format("{0:0.0}", rmax);
                Theme theme = new Theme();
                // Clones a randomly chosen theme under the label and writes the clone's ID as this
                // row's theme_id.
                ssql.Append(theme.CloneDB(dbConnection, new ThemeModel(dbConnection).getRandomTheme(), tlabel));
                ssql.Append(",'");
                ssql.Append(tlabel);
                ssql.Append("',");
                // The doubles are written in the invariant format, so a culture that uses a decimal
                // comma still gives SQL numbers.
                ssql.Append(rmin.ToString(CultureInfo.InvariantCulture));
                ssql.Append(",");
                ssql.Append(rmax.ToString(CultureInfo.InvariantCulture));
                ssql.Append(",'");
                ssql.Append(escapeSql(field));
                ssql.Append("',");
                ssql.Append(i);
                ssql.Append(",1)");
                dbConnection.execSQL(ssql);
            }
            catch (Exception ex)
            {
                // The error is caught here, so the calling loop goes on to the next range.
                GARLERALogger.LogError("RepFieldModel.appendNumericRange", ex, "");
            }
        }

        /// <summary>
        /// Removes every rep_field row of the layer; each public method calls this before reading
        /// the DBF.
        /// </summary>
        private void clearPreviousThemes(int layer)
        {
            StringBuilder ssql = new StringBuilder("delete from rep_field where layer_id=");
            ssql.Append(layer);
            dbConnection.execSQL(ssql);
        }


        /// <summary>
        /// Splits the field's minimum-to-maximum span into nranges equal widths. With min 0, max 10
        /// and nranges 4 the width is 2.5, giving 0–2.5, 2.5–5, 5–7.5 and 7.5–10. Neighbouring
        /// ranges share their end values.
        /// </summary>
        public void calculateEqualRangeSizes(int layer, string field, int nranges)
        {
            try
            {
                clearPreviousThemes(layer);
                LayerModel layerModel = new LayerModel(dbConnection);
                layerModel.Metatable.Retrieve(layer, dbConnection);
                string dbffile = layerModel.getDBF();
                DBFAttrTable dbf = new DBFAttrTable();
                dbf.Open("", dbffile);
                double vmin = dbf.getMinimum(field);
                double vmax = dbf.getMaximum(field);
                // With nranges 0 this double division does not throw, and the loop below never
                // runs, so the layer is left with no rows.
                double vrange = (vmax - vmin)/nranges;
                for (int i = 0; i < nranges; i++)
                {
                    double rmin = vmin + i*vrange;
                    double rmax = vmin + (i + 1)*vrange;
                    appendNumericRange(layer, field, rmin, rmax, i);
                }
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("RepFieldModel.calculateEqualRangeSizes", ex, "");
            }
        }

        /// <summary>
        /// Sorts ascending in place with gap 3 and then gap 1: from 3, 3/2 gives 1, and from 1 the
        /// else-if sets 0, which ends the loop. The gap-1 pass is a plain insertion sort, so the
        /// result is fully sorted.
        /// </summary>
        private void sortEntries(double[] items)
        {
            int increment = 3;
            while (increment > 0)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    int j = i;
                    double temp = items[i];
                    while ((j >= increment) && (items[j - increment] > temp))
                    {
                        items[j] = items[j - increment];
                        j = j - increment;
                    }
                    items[j] = temp;
                }
                if (increment / 2 != 0)
                {
                    increment = increment / 2;
                }
                else if (increment == 1)
                {
                    increment = 0;
                }
                else
                {
                    increment = 1;
                }
            }
        }

        /// <summary>
        /// Reads the field as a double from every record, sorts the values, and cuts them into
        /// nranges runs of incr values each. Each range runs from the first to the last value of
        /// its run.
        /// </summary>
        public void calculateEqualCounts(int layer, string field, int nranges)
        {
            try 
            {
                clearPreviousThemes(layer);
                LayerModel layerModel = new LayerModel(dbConnection);
                layerModel.Metatable.Retrieve(layer, dbConnection);
                string dbffile = layerModel.getDBF();
                DBFAttrTable dbf = new DBFAttrTable();
                dbf.Open("", dbffile);
                double[] items = new double[dbf.RecordCount()];
                for (int i = 0; i < dbf.RecordCount(); i++)
                {
                    dbf.gotoRecord(i);
                    items[i] = dbf.getDoubleValue(field);
                }
                // Rounds down: 10 records and 3 ranges give 3. With fewer records than ranges this
                // is 0 and nothing is inserted, though the old rows were already deleted.
                int incr = (int)((double)items.Length/nranges);
                // The index picks below rely on sorted order, so the sort must stay before them.
                sortEntries(items);

                if (incr > 0)
                {
                    for (int i = 0; i < nranges; i++)
                    {
                        double rmin = items[i*incr];
                        int rmaxindex = (i + 1)*incr - 1;
                        // The last class runs to the last record, so leftover items join it.
                        // With 10 items and incr 3, the third class ends at index 9 instead of 8.
                        if (i == nranges - 1)
                        {
                            rmaxindex = items.Length - 1;
                        }
                        double rmax = items[rmaxindex];
                        appendNumericRange(layer, field, rmin, rmax, i);
                    }
                }
            } catch (Exception ex) {
                GARLERALogger.LogError("RepFieldModel.calculateEqualCounts", ex, "");
            }
        }

        /// <summary>
        /// Inserts one row for a distinct value, using the value as both label and text value. This
        /// method does not catch errors, so a failure stops calculateDistinct from adding any later
        /// values.
        /// </summary>
        private void appendDistinctField(int layer, string field, string svalue)
        {
            StringBuilder ssql = new StringBuilder("insert into rep_field(rep_field_id, allow_delete, layer_id, theme_id,");
            ssql.Append("rep_field_label, rep_field_textvalue, rep_field_field, rep_field_themetype) values(");
            ssql.Append(dbConnection.NextID());
            ssql.Append(",1,");
            ssql.Append(layer);
            ssql.Append(",");
            Theme theme = new Theme();
            ssql.Append(theme.CloneDB(dbConnection, new ThemeModel(dbConnection).getRandomTheme(), svalue));
            ssql.Append(",'");
            ssql.Append(escapeSql(svalue));
            ssql.Append("','");
            ssql.Append(escapeSql(svalue));
            ssql.Append("','");
            ssql.Append(escapeSql(field));
            ssql.Append("',2)");
            dbConnection.execSQL(ssql);
        }

        /// <summary>
        /// Collects the field's string values in the order first seen, then inserts one row per
        /// value. Display order is not set on these rows.
        /// </summary>
        public void calculateDistinct(int layer, string field)
        {
            try
            {
                List<string> slist = new List<string>();
                clearPreviousThemes(layer);
                LayerModel layerModel = new LayerModel(dbConnection);
                layerModel.Metatable.Retrieve(layer, dbConnection);
                string dbffile = layerModel.getDBF();
                DBFAttrTable dbf = new DBFAttrTable();
                dbf.Open("", dbffile);
                for (int i = 0; i < dbf.RecordCount(); i++)
                {
                    dbf.gotoRecord(i);
                    string s = dbf.getFieldValue(field);
                    // List.Contains compares strings case-sensitively, so values differing only in
                    // case get separate rows.
                    if (!slist.Contains(s))
                    {
                        slist.Add(s);
                    }
                }
                for (int i = 0; i < slist.Count; i++)
                {
                    appendDistinctField(layer, field, slist[i]);
                }
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("RepFieldModel.calculateDistinct", ex, "");
            }

        }

    }
}
