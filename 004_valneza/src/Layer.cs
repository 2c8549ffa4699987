using System;
using System.Drawing;
using System.IO;
using QuasaVia;
using GarsaLix;

namespace valneza
{
	/// <summary>
	/// One layer of a map view: its data (a shapefile and its DBF attributes), its themes, labels,
	/// charts and trackers, read from its row in table layer. A layer of layer_type_id 2002 is the
	/// map's user-graphics layer, which has no data of its own.
	/// </summary>
	public class Layer : AbstractGSBase
	{
		#region Fields
		public GSLayerTypes LayerType = GSLayerTypes.ltShapefile;
		public string LayerName = "";
		public bool Visible = true;
		public bool ShowInLegend = true;
		/// <summary>
		/// Filter handed to AttributeTable.shouldDrawSQL; empty draws every feature.
		/// </summary>
		public string SQL = "";
		/// <summary>
		/// Points closer than this many metres are left out of a Google page.
		/// </summary>
		public double Resolution = 0;
		public System.Windows.Forms.Application Application;
		/// <summary>
		/// Holds one part's device points while it is drawn; drawNextFeature enlarges it for a
		/// bigger part.
		/// </summary>
		public Graphic theGraphic = new Graphic(5000);
		private int graphicSize = 5000;
		private GSGraphicTypes graphicType = GSGraphicTypes.gtPolygon;
		private AbstractVectorSource vectorSource = new ShapeVectorSource();
		private AbstractAttrTable attrTable = new DBFAttrTable();
		private Themes themes = new Themes();
		private Trackers trackers = new Trackers();
		private LayerImage image = new LayerImage();
		private double minScale = 0;
		private double maxScale = 0;
		// set by DrawIndividual for drawNextFeature and drawFeatureHighlighted
		private ViewBitmaps drawBitmaps;
		private CoordinateTransformer drawTransformer;
		private double drawScale;
		#endregion

		public Layer()
		{
		}

		#region Properties
		public AbstractVectorSource VectorSource
		{
			get { return vectorSource; }
		}

		public AbstractAttrTable AttributeTable
		{
			get { return attrTable; }
		}

		public Themes Themes
		{
			get { return themes; }
		}

		public Trackers Trackers
		{
			get { return trackers; }
		}

		public LayerImage Image
		{
			get { return image; }
		}

		public GSGraphicTypes GraphicType
		{
			get { return graphicType; }
		}
		#endregion

		/// <summary>
		/// Reads the layer row and what hangs off it: the shapefile, its attributes (the ext_data
		/// DBF when there is one), the default and label themes, the value classes, the info
		/// fields, the labels and the scale range.
		/// </summary>
		public bool loadFromDB(DBConnection conn, int id)
		{
			try
			{
				DatabaseID = id;
				DBTable tbl = new DBTable(conn, "layer", id);
				LayerName = tbl.AsString("layer_name");
				Visible = tbl.AsInt("layer_visible") == 1;
				Resolution = tbl.AsDouble("layer_resolution");
				minScale = tbl.AsDouble("layer_minscale");
				maxScale = tbl.AsDouble("layer_maxscale");
				if (tbl.AsInt("layer_type_id") == 2002)
				{
					LayerType = GSLayerTypes.ltUserLayer;
					graphicType = GSGraphicTypes.gtSymbol;
					return true;
				}
				LayerType = GSLayerTypes.ltShapefile;

				string shp = tbl.AsString("layer_shapefile");
				vectorSource.OpenFile(shp);
				graphicType = (GSGraphicTypes)vectorSource.FeatureType();
				string dbf = new DBTable(conn, "ext_data", tbl.AsInt("ext_data_id")).AsString("ext_data_dbffile");
				if (dbf.Length == 0)
					dbf = shp.Substring(0, shp.Length - 3) + "dbf";
				attrTable.Open("", dbf);
				attrTable.HasLabels = tbl.AsInt("layer_haslabels") == 1;
				attrTable.LabelField = tbl.AsString("layer_labelfield");
				attrTable.loadFieldDefsFromDB(conn, id);
				attrTable.loadTooltipsFromDB(conn, id);

				themes.Clear();
				themes.loadFromDB(conn, id);
				// one theme field for each field that the value classes are on, with its method
				for (int i = 0; i < themes.ValueThemeCount; i++)
				{
					bool known = false;
					for (int j = 0; j < attrTable.ThemeFields.Count; j++)
						known |= attrTable.ThemeFields.Items(j).Field.FieldName == themes.ValueItems(i).ThemeField;
					if (!known)
					{
						ThemeField tf = new ThemeField();
						tf.Field.FieldName = themes.ValueItems(i).ThemeField;
						tf.Field.FieldLabel = themes.ValueItems(i).ThemeField;
						tf.ThematicMethod = themes.ValueItems(i).ThematicMethod;
						attrTable.ThemeFields.Add(tf);
					}
				}
				attrTable.ThemeFields.CurrentItem = 0;
				Theme t = new Theme();
				t.loadFromDB(conn, tbl.AsInt("default_theme_id"));
				t.DatabaseID = tbl.AsInt("default_theme_id");
				themes.Add(t);
				if (tbl.AsInt("label_theme_id") > 0)
					themes.LabelTheme.loadFromDB(conn, tbl.AsInt("label_theme_id"));
				tbl.Close();
				return true;
			}
			catch (Exception e)
			{
				GARLERALogger.LogError("Layer.loadFromDB", e, Convert.ToString(id));
				return false;
			}
		}

		/// <summary>
		/// Visible, and the map scale within the layer's range (a maximum of 0 means no limit).
		/// </summary>
		public bool isLayerVisible(CoordinateTransformer ct)
		{
			if (!Visible)
				return false;
			if (minScale <= 0 && maxScale <= 0)
				return true;
			double scale = ct.getCurrentScale(ct.PixelsPerMM);
			return scale >= minScale && (maxScale <= 0 || scale <= maxScale);
		}

		#region Drawing
		public bool Draw(ViewBitmaps vb, CoordinateTransformer ct)
		{
			DrawIndividual(vb, ct);
			while (drawNextFeature())
			{
			}
			return true;
		}

		/// <summary>
		/// Gets the layer ready to draw its features in view, one drawNextFeature at a time. Only
		/// shapefile layers draw here: the Google and user layers are drawn by the browser.
		/// </summary>
		public void DrawIndividual(ViewBitmaps vb, CoordinateTransformer ct)
		{
			drawBitmaps = vb;
			drawTransformer = ct;
			if (LayerType != GSLayerTypes.ltShapefile)
				return;
			drawScale = ct.getCurrentScale(ct.PixelsPerMM);
			setupView(ct);
		}

		/// <summary>
		/// Draws the next feature in view; false when there is none left.
		/// </summary>
		public bool drawNextFeature()
		{
			if (LayerType != GSLayerTypes.ltShapefile || drawBitmaps == null)
				return false;
			Feature f = vectorSource.getNextVisibleFeature();
			if (f == null)
				return false;
			if (!attrTable.shouldDrawSQL(SQL, f.FeatureID))
				return true;
			fitGraphic(f);
			Theme t = attrTable.getTheme(f.FeatureID, themes, drawScale);
			f.Draw(drawBitmaps.getGraphics(), t, drawTransformer, theGraphic, drawTransformer.CurrentViewPercentage);
			return true;
		}

		/// <summary>
		/// theGraphic must hold all of a feature's points on screen, or Geometry.popGraphic thins
		/// them.
		/// </summary>
		private void fitGraphic(Feature f)
		{
			if (f.PointCount > graphicSize)
			{
				graphicSize = f.PointCount;
				theGraphic = new Graphic(graphicSize);
			}
		}

		public bool drawLabels(Labels labels, Graphics g, CoordinateTransformer ct)
		{
			if (LayerType != GSLayerTypes.ltShapefile)
				return false;
			setupView(ct);
			return attrTable.drawLabels(themes, labels, ct, vectorSource, g);
		}

		public bool drawCharts(Labels labels, Graphics g, CoordinateTransformer ct)
		{
			if (LayerType != GSLayerTypes.ltShapefile)
				return false;
			setupView(ct);
			attrTable.DrawCharts(labels, ct, vectorSource, g);
			return true;
		}

		/// <summary>
		/// setupView widens the rectangle it is given, so it gets a copy of the view.
		/// </summary>
		private void setupView(CoordinateTransformer ct)
		{
			GSRectangle rv = ct.RealView;
			vectorSource.setupView(new GSRectangle(rv.X1, rv.Y1, rv.X2, rv.Y2));
		}

		/// <summary>
		/// Draws feature fid (counted from 0) with theme, and handles of blockTheme, blocksize
		/// pixels from the middle, at the corners and sides of its box, where the layer was last
		/// drawn.
		/// </summary>
		public void drawFeatureHighlighted(int fid, Graphics g, Theme theme, Theme blockTheme, int blocksize)
		{
			if (drawTransformer == null || LayerType != GSLayerTypes.ltShapefile)
				return;
			Feature f = vectorSource.getFeature(fid, true);
			fitGraphic(f);
			f.Draw(g, theme, drawTransformer, theGraphic, drawTransformer.CurrentViewPercentage);
			GSRectangle b = f.BoundingBox;
			double[] xs = { b.X1, (b.X1 + b.X2) / 2, b.X2 };
			double[] ys = { b.Y1, (b.Y1 + b.Y2) / 2, b.Y2 };
			foreach (double x in xs)
			{
				foreach (double y in ys)
				{
					if (x == xs[1] && y == ys[1])
						continue;
					GSPoint p = new GSPoint(x, y);
					drawTransformer.CoordinateToDevice(ref p);
					theGraphic.drawRectangle(g, blockTheme, p.iX - blocksize, p.iY - blocksize, p.iX + blocksize, p.iY + blocksize);
				}
			}
		}
		#endregion

		/// <summary>
		/// Writes every feature with its theme as a KML document.
		/// </summary>
		public bool writeToKML(string file, CoordinateTransformer ct)
		{
			if (LayerType != GSLayerTypes.ltShapefile)
				return false;
			KMLProducer kml = new KMLProducer();
			kml.createNew();
			double scale = ct.getCurrentScale(ct.PixelsPerMM);
			for (int i = 0; i < vectorSource.TotalFeatureCount; i++)
			{
				Feature f = vectorSource.getFeature(i, true);
				Theme t = attrTable.getTheme(f.FeatureID, themes, scale);
				kml.appendThemeAsStyle(t);
				kml.writeFeature(f, t);
			}
			kml.completeKML();
			return kml.saveToFile(file);
		}

		public override bool saveToStream(FileStream fs)
		{
			return true;
		}

		public override bool loadFromStream(FileStream fs)
		{
			return true;
		}
	}
}
