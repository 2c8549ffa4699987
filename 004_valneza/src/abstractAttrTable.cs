using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using GarsaLix;
using System.IO;
using System.Text;
using valneza.viewer;
using QuasaVia;
using System.Data;

namespace valneza
{

	/// <summary>
	/// An abstract class that provides methods for Open, Create and Close, as well
	/// as fundamental methods needed for all Attribute tables
	/// </summary>
	public abstract class AbstractAttrTable:AbstractGSBase
	{
		
		/// <summary>
		/// holds all the class data describing the datasource
		/// </summary>
		protected AbstractChart theChart;
		protected AttributeFields userFields;
		public string VersionNumber="";

		/// <summary>
		/// the current opened record
		/// </summary>
		protected int currentRecord = 0;
		/// <summary>
		/// is this table open
		/// </summary>
		protected bool isOpen = false;
		public System.Data.DataTable   SchemaTable;
		public string ConnectionString ="";
		public string TableName="";
		private   Labels      labelColl;
		public string LabelField="";
		/// <summary>
		/// Does this table have labels
		/// </summary>
		public bool HasLabels=false;
		protected string  previousLabel="";
		protected GSTableTypes tableType = GSTableTypes.ttDBF;
		public bool HasUserFields=false;
		protected QuasaVia.ODBCConn odbc = new QuasaVia.ODBCConn();
		
		protected int labelFieldIndex=0;
		public int themeFieldIndex=-1;
		private int lastToolFeature;


		protected ThemeFields themeFields = new ThemeFields();
		private double minLabelScale =0.0;
		private double maxLabelScale = double.MaxValue;

		protected AttributeFields fieldDefs;
		protected AttributeFields toolFields;
		protected AttributeFields labelFields;

		/// <summary>
		/// A no-arg constructor that sets isOpen and ConnectionString
		/// </summary>
		public AbstractAttrTable()
		{
			isOpen = false;
			minLabelScale=0.0;
			maxLabelScale=double.MaxValue;
			ConnectionString="";
			TableName="";
			userFields=new AttributeFields();
			theChart=new PieChart();
			fieldDefs=new AttributeFields();
			toolFields=new AttributeFields();
			labelFields=new AttributeFields();
		}

		public QuasaVia.ODBCConn ODBC{
			get{return odbc;}			
		}
		/// <summary>
		/// opens the attribute table from connection string and tablename
		/// </summary>
		/// <param name="connection">the ODBC connection string</param>
		/// <param name="table">the tablename</param>
		/// <returns>True if the table is open, false if it can't be</returns>
		public abstract bool Open(string connection, string table);
		public abstract bool Create(string connection, string table);
		/// <summary>
		/// Closes the table and removes any existing locks
		/// </summary>
		public abstract void Close();
		/// <summary>
		/// How many records in this table
		/// </summary>
		/// <returns></returns>
		public abstract int  RecordCount();
		public abstract AttributeField Fields(int  index);
		public abstract void AddField(AttributeField field);
		public abstract bool gotoRecord(int rn);
		public abstract bool createIndex(string fieldname, string indexname);
		public abstract string getFieldValue(string field);
		public abstract string getFieldValue(int field);


		public abstract bool Append();
		public abstract bool setFieldValue(string field, string value);
		public abstract bool Post();
		/// <summary>
		/// Assigns all the values from the table to this Table, ie it will make a copy
		/// </summary>
		/// <param name="table">the table to assign to this one</param>
		public void Assign(valneza.AbstractAttrTable table){
			ConnectionString =table.ConnectionString;
			TableName = table.TableName;
			TableType = table.TableType;
		}

		public void loadTooltipsFromDB(QuasaVia.DBConnection conn, int id){
			try{
				StringBuilder sql = new StringBuilder("select * from field_def where layer_id=");
				sql.Append(id);
				sql.Append(" and field_def_isinfo=1 order by field_def_dispord ");
				System.Data.DataTable dt=conn.openQuery(sql);
				toolFields.Clear();
				for(int j=0;j<dt.Rows.Count;j++){
					AttributeField fd=new AttributeField();
					fd.FieldLabel=Convert.ToString(dt.Rows[j]["field_def_label"]);
					fd.FieldName=Convert.ToString(dt.Rows[j]["field_def_field"]);
					// Only rows flagged as info fields become tooltip fields, in display order.
					if(dt.Rows[j]["field_def_format"]!=null){
						fd.NumericFormat=Convert.ToString(dt.Rows[j]["field_def_format"]);
					}
					toolFields.Add(fd);
				}
				dt.Dispose();
			}
			catch(Exception e){
				handleError("AbstractAttrTable.loadTooltipsFromDB",e,"");
			}
		}

		public void loadFieldDefsFromDB(QuasaVia.DBConnection conn, int id){

			try{
				StringBuilder sql = new StringBuilder("select * from field_def where layer_id=");
				sql.Append(id);
				sql.Append(" order by field_def_dispord ");
				System.Data.DataTable dt=conn.openQuery(sql);
				// The label field list is rebuilt from scratch on each load.
				labelFields.Clear();
				for(int j=0;j<dt.Rows.Count;j++){
					AttributeField fd=new AttributeField();
					fd.FieldName=Convert.ToString(dt.Rows[j]["field_def_field"]);
					fd.FieldLabel=Convert.ToString(dt.Rows[j]["field_def_label"]);
					fd.NumericFormat=Convert.ToString(dt.Rows[j]["field_def_format"]);
					labelFields.Add(fd);
				}
				dt.Dispose();
			}
			catch(Exception e){
				handleError("AbstractAttrTable.loadFieldDefsFromDB",e,"");
			}
		}

 		/// <summary>
		/// get the index of a particular field
		/// </summary>
		/// <param name="field">the field we seek</param>
		/// <returns>-1 <> -1 as the index of the field we were looking for</returns>
		public int getFieldIndex(string field){
			for(int i=0;i<fieldDefs.Count;i++){
				if(fieldDefs.Items(i).FieldName.ToLower().CompareTo(field.ToLower())==0){
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// placeholder for writing out a compressed file, currently does nothing
		/// </summary>
		/// <returns>always true</returns>
		public bool writeCompressed(string fn){
			return true;
		}
		/// <summary>
		/// Gets or sets the datasource type
		/// </summary>
		public GSTableTypes TableType{
			get{
				return tableType;
			}
			set{
				tableType = value;
			}
		}
		/// <summary>
		/// Gets a collection of the ThemeFields if this table has been setup for thematic analysis
		/// </summary>
		public ThemeFields ThemeFields{
			get{
				return themeFields;
			}
		}
		/// <summary>
		/// Gets a copy of all the data that holds the user fields
		/// </summary>
		public AttributeFields UserFields{
			get{
				return userFields;
			}
		}
		
		/// <summary>
		/// Gets a list of the Fields that this table has. This list should be for NETObjects 
		/// that connect to ODBC sources and want to show the labels the users see, rather than
		/// the databse names which the user knows nothing about
		/// </summary>
		public AttributeFields FieldDefinitions{
			get{
				return fieldDefs;
			}
		}
		public AttributeFields LabelFields{
			get{
				//if they havent been set, or theyre the same as fielddeffs, then return them
				if(labelFields.Count==0){
					for(int i=0;i<fieldDefs.Count;i++){
						labelFields.Add(fieldDefs.Items(i));
					}

				}
				return labelFields;
			}
		}
		
		protected string getFieldLabel(string databasename){
			for(int i=0;i< labelFields.Count;i++){
				if(labelFields.Items(i).FieldName.ToLower().CompareTo(databasename.ToLower())==0){
					return labelFields.Items(i).FieldLabel;
				}
			}
			// Unknown database names fall back to the name itself as the label.
			return databasename;
		}

		public AbstractChart Chart{
			get{
				return theChart;
			}

			set{
				theChart=value;
			}
		}


		public bool Open(){
			return Open(ConnectionString,TableName);
		}

		public override bool saveToStream(FileStream fs)
		{
			try
			{
				mgcWriter = new BinaryWriter(fs);
				// The table is opened before the label field name is written, with the text
				// written at a fixed width of 100.
				Open();
				writeText(mgcWriter,this.LabelField, 100);
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("AbstractAttrTable.saveToStream", e, "");
				return false;
			}
		}

		public void buildFieldDefsTable(QuasaVia.DBConnection conn, int vlid){
			StringBuilder sql = new StringBuilder("select * from field_def where layer_id=");
			sql.Append(vlid);
			DataTable dt=conn.openQuery(sql);
			// Default definitions are inserted only when this view layer has none, one row per
			// field with the field name as both name and label, numbered from 1.
			if(dt.Rows.Count>0){

			} else {
				for(int j=0;j<fieldDefs.Count;j++){
					string fieldName=Fields(j).FieldName;
					if(fieldName!=null){
						// Single quotes are doubled so the name stays inside the SQL string
						// literal.
						fieldName=fieldName.Replace("'","''");
					}
					sql = new StringBuilder("insert into field_def(layer_id, field_def_field, field_def_label, field_def_show, field_def_dispord) values(");
					sql.Append(vlid);
					sql.Append(",'");
					sql.Append(fieldName);
					sql.Append("','");
					sql.Append(fieldName);
					sql.Append("',1,");
					sql.Append(j+1);
					sql.Append(")");
					conn.execSQL(sql);
				}
			}
		}

		/// <summary>
		/// check this features options before drawing, ie does it have to be drawn
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="fid"></param>
		/// <returns></returns>
		public bool shouldDrawSQL(string sql, int fid){
			try{
				//if a query is empty, its drawn
				if(sql.Length==0){
					return true;
				}

				//no datatable drawn, cant be shown then
				if(odbc.Table==null){
					return true;
				}

				//shown all then its shown
				if(RecordCount()==odbc.Table.Rows.Count){
					return true;
				}
				//just goto the record here, we dont mind
				gotoRecord(fid-1);
				// Only field 0 of the current record is compared against column 0 of each filtered
				// row; a feature is drawn when any row matches.
				string theFID= getFieldValue(0);
				bool found=false;
				for(int j=0;j<odbc.Table.Rows.Count;j++){

					//we need to match the first one, then goto
					//the next one, if they are good, then set the flag
					//and shoot out
					if(theFID.CompareTo(Convert.ToString(odbc.Table.Rows[j][0]))==0){
						found=true;
						for(int k=0;k<odbc.Table.Columns.Count && found==true;k++){
							string theValue= getFieldValue(k);
							if(theFID.CompareTo(Convert.ToString(odbc.Table.Rows[j][0]))!=0){
								found=false;
							}
						}
					}
					if(found){
						return true;
					}
				}
			
				return false;
			}
			catch(Exception e){
				GARLERALogger.LogError("AbstractAttrTable.shouldDrawSQL", e, "");
				// Any failure while matching falls back to drawing the feature rather than hiding
				// it.
				return true;
			}
		}
		public override bool  loadFromStream(FileStream fs)
		{
			try
			{
				mgcReader = new BinaryReader(fs);
				// The label field is read back at the same fixed width of 100 used by
				// saveToStream.
				LabelField= readText(mgcReader, 100);
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("AbstractAttrTable.loadFromStream", e, "");
				return false;
			}
		}

		public bool Seek(string field, string value)
		{
			try
			{
				// value is not lower-cased, so it should be passed in lower case to match.
				for(int i=0;i<RecordCount();i++)
				{
					gotoRecord(i);
					if(getFieldValue(field).ToLower().CompareTo(value)==0)
					{
						return true;
					}
				}
				return false;
			}
			catch(Exception )
			{
				return false;
			}
		}

		/// <summary>
		/// get the value of a field as a double, if it isnt numeric, it returns 0.0
		/// </summary>
		/// <param name="field">the field we seek</param>
		/// <returns>the value of the field as a double, 0.0 if it cant be converted</returns>
		public double getDoubleValue(string field){
			string val=getFieldValue(field);
			// An empty value returns 0 without trying to convert.
			if(val.Length==0)
				return 0.0;
			try{
				return Convert.ToDouble(val);
			}
			catch(Exception){
				return 0.0;
			}
		}

		/// <summary>
		/// Performs a simple sum aggregation from a set of records to another. 
		/// You pass the name of the field, the name of the parent field to which its linked
		/// and the value you wish to search for in this parent field 
		/// rather than sql statements
		/// </summary>
		/// <param name="field">the field in this table your want to compute</param>
		/// <param name="parentField">the field in this table which links to the parent table</param>
		/// <param name="parentValue">the value you are searching for in the parent table</param>
		/// <returns></returns>
		public double aggregateFieldValue(string field, string parentfield, string parentvalue){
			try{
				double ret=0.0;
				// Values that fail to convert count as 0, so non-numeric rows add nothing to the
				// sum.
				for(int i=0;i<RecordCount();i++){
					gotoRecord(i);
					string pval=getFieldValue(parentfield).ToLower();
					if(parentvalue.ToLower().CompareTo(pval)==0){
						double val=0.0;
						try{
							val=Convert.ToDouble(getFieldValue(field));
						}
						catch(Exception){
						}
						ret+=val;
					}
				}
				return ret;
			}
			catch(Exception){
				return 0.0;
			}

		}

		protected bool openStatus(string conn, string table)
		{
			// The table counts as already open only when both connection and table name match
			// case-insensitively.
			if(isOpen &&
				conn.ToLower().CompareTo(ConnectionString.ToLower())==0 &&
				table.ToLower().CompareTo(TableName.ToLower())==0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// gets the current theme based on the current scale of the view and the passed feature index
		/// </summary>
		/// <param name="featureindex">the index of the current feature</param>
		/// <param name="scalerange">the current value of the visible scale percentage</param>
		/// <param name="themes">a reference to the theme selected by the user</param>
		public Theme getTheme(int featureid, valneza.Themes themes, double scale){
			if(themes.ValueThemeCount==0)
				return themes.getThemeByScale(scale);
			try{
				//no value themes, they just want scale based, so 
				//do the really hard work
				if(themes.ValueThemeCount == 0){
					return themes.getThemeByScale(scale);
				}
				// the classes of the current theme field, where the table has theme fields
				ThemeField current = themeFields.Count > 0 ? themeFields.CurrentField : null;
				//pre-load the theme field index
				if(themeFieldIndex==-1 && themes.ValueThemeCount>0){
					themeFieldIndex= getFieldIndex(current != null ? current.Field.FieldName : themes.ValueItems(0).ThemeField);
				}
				// As with labels, the 1-based feature ID is reduced by one before moving to the
				// record.
				gotoRecord(featureid-1);
				string val= getFieldValue(themeFieldIndex).ToLower();
				double dval=0.0;
				//set this up for only numeric themes
				if((current != null ? current.ThematicMethod : themes.ValueItems(0).ThematicMethod)==GSThematicMethods.tmNumeric){
					try{
						dval = Convert.ToDouble(val);
					}
					catch(Exception){
						dval = 0.0;
					}
				}
				for(int i=0;i< themes.ValueThemeCount;i++){
					//now for each theme check only the current fields value
					if(current != null && themes.ValueItems(i).ThemeField != current.Field.FieldName){
						continue;
					}
					if(themes.ValueItems(i).ThematicMethod==GSThematicMethods.tmNumeric){
						// Numeric ranges are inclusive at both ends, and the first matching theme
						// wins when ranges overlap.
						if(themes.ValueItems(i).ThemeMin <= dval && themes.ValueItems(i).ThemeMax>=dval){
							return themes.ValueItems(i);
						}
					}
					else{
						// Text themes compare ThemeText lower-cased with the lower-cased field
						// value.
						if(themes.ValueItems(i).ThemeText.ToLower().CompareTo(val)==0){
							return themes.ValueItems(i);
						}
					}
				}
			}
			catch(Exception e){
				GARLERALogger.LogError("AbstractAttrTable.getTheme", e, "");
				//nothing to do here, we just want to bypass
			}
			//we failed somwhere along the lines, so just return a null item
			return new Theme();

		}
		public void DrawCharts(valneza.Labels coll,  CoordinateTransformer ct, AbstractVectorSource vs, System.Drawing.Graphics g){
			labelColl=coll;
			//fill up the text width factor
			theChart.TextWidthFactor= (new Graphic(1)).getTextWidthFactor(g,theChart.TextTheme, ct.CurrentViewPercentage);
			if(theChart.Fields.Count>0 && theChart.drawOnMap){
				
				//attempt an aggregation, if fail, clear table name, so we can ignore
				//for whole visit
				if(theChart.aggregateTableName.Length>0){
					// The aggregate table is opened once per pass, before any feature is visited,
					// and not per chart.
					theChart.AggregateTable.Open(theChart.aggregateConnection,theChart.aggregateTableName);
				}
				//look all features
				valneza.Feature f = new valneza.Feature(3);
				// The loop ends when the vector source returns no more visible features; the first
				// Feature is only a seed so the loop is entered.
				while(f!=null){
					f = vs.getNextVisibleFeature();
					if(f!=null){
						valneza.GSPoint cent = f.LargestPartCentroid;
						ct.CoordinateToDevice(ref cent);
						//if the centroid isnt a good place to draw, we still want 
						//the chart anyway, so dont bother looking for another place 
						//for the label, just draw on the top of the point with the biggest
						//part. The placebale labels which are more artful, should put the point
						//astride for a better user experience.
						drawChart(f.FeatureID-1,cent,g, ct.CurrentViewPercentage);
					}
				}
			}	
		}
		private void drawChart(int fid, valneza.GSPoint c, System.Drawing.Graphics g, double viewscale){
			try{

				//why not just goto the record here, instead of in getfieldvalue
				//which is called by the aggregation value as well ;)
				gotoRecord(fid);
				theChart.chartTotal=0.0;
				for(int i=0;i<theChart.Fields.Count;i++){
					//if we want to display this field
					//in the chart
					if(theChart.Fields.Items(i).Selected
						&& !theChart.Fields.Items(i).GroupField){
						//if theres no aggregation do normal
						//value
						if(theChart.aggregateTableName.Length==0){
							theChart.Fields.Items(i).FieldValue=
								Convert.ToString(getDoubleValue(theChart.Fields.Items(i).FieldName));
						}
						//otherwise, from this parent link, get the
						//to value on this one
						else{
					    	//look up the table by the child link field value we are getting as
							//the parent link field and sum that field, that value will equal
							//the value of that parent field, so they both match up
							theChart.Fields.Items(i).FieldValue=
								Convert.ToString(
								theChart.AggregateTable.aggregateFieldValue(theChart.Fields.Items(i).FieldName,
								theChart.aggregateChildLink,getFieldValue(theChart.aggregateParentLink))
								);
						}
						// The total only sums selected non-group fields, and each FieldValue is
						// set just above, so it always parses as a double.
						theChart.chartTotal+=Convert.ToDouble(theChart.Fields.Items(i).FieldValue);
					}
				}

				//if ot isnt scaling, use the defaultsize
				int defsize=theChart.defaultSize;
				if(theChart.isScalable){
					//if the total is 0, then all bets are off, just use the default size
					if(theChart.referenceValue!=0.0){
						// Size scales with the chart total relative to referenceValue, e.g. total
						// 50, reference 100, default 40 gives 20 before the view scale is applied.
						defsize=(int)(theChart.chartTotal/theChart.referenceValue*theChart.defaultSize);
						// A total smaller than the reference can truncate to 0, so at least 1 is
						// kept before the view scale multiplies it.
						if(defsize==0)
							defsize=1;
						defsize=(int)(theChart.viewScale(viewscale)*defsize);
					}
				}
				
				// The chart is a square of side defsize centred on the device point, e.g. centre
				// (100,100) and size 20 gives a rectangle from (90,90).
				theChart.ChartRectangle = new System.Drawing.Rectangle(c.iX - defsize/2, c.iY - defsize/2, defsize, defsize);
				
				theChart.Draw(labelColl,g, viewscale);
			}
			catch(Exception e){
				// A failure skips only this feature's chart; the pass goes on to the next feature.
				GARLERALogger.LogError("AbstractAttrTable.drawChart", e, "");
				//just goto the next one, no real error
			}
		}
		public double MinLabelScale{
			get{return minLabelScale;}
			set{minLabelScale=value;}
		}
		public double MaxLabelScale{
			get{return maxLabelScale;}
			set{maxLabelScale=value;}
		}
		/// <summary>
		/// plots all the labels so that they can be drawn, stored into a collection of bounding boxes so
		/// that we can work out how not to plot overlaps, and to mark the bounds for the placeable
		/// label
		/// </summary>
		/// <param name="themes"></param>
		/// <param name="coll"></param>
		/// <param name="ct"></param>
		/// <param name="vs"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		public bool drawLabels(Themes themes, valneza.Labels coll,  CoordinateTransformer ct, AbstractVectorSource vs, System.Drawing.Graphics g){
			//dont draw labels if theyre not supposed to be drawn
			if(ct.getCurrentScale(ct.PixelsPerMM) > maxLabelScale){
				return true;
			}
			try{
				labelColl=coll;
				// The collection is cleared on each pass so overlap tests only see labels from the
				// current draw.
				labelColl.Clear();
				//cache the index of the lable field, so that the gotorecord call per loop is minimised
				labelFieldIndex= getFieldIndex(LabelField);
			
				//prepare the collection for this and all its attempted labels
				labelColl.setTextStyle(themes.LabelTheme, ct.CurrentViewPercentage, 0.0);

				if(LabelField.Length>0 &&  HasLabels){
					//look all features
					valneza.Feature f = new valneza.Feature(3);
					while(f!=null){
						f = vs.getNextVisibleFeature();
						if(f!=null){
							//for polys it needs to get the largest part centroid to work out angle
							//for placeable labels
							//for polylines it gets the longest segment center as the "labelable part"
							valneza.GSPoint cent;
							double angle=0.0;
							if(vs.FeatureType()==(int)Geometry.eGeometryTypes.gtPoint || vs.FeatureType()==(int)Geometry.eGeometryTypes.gtPolygon){
								cent = f.LargestPartCentroid;
							}
							else{
								cent=f.LongestSegmentCentre(ref angle);
								//for the placable labels, we need to readjust the angle for
								//upside-downness
								angle = angle*180.0/Math.PI;
								if(angle > 90 && angle < 180){
									angle-=180.0;
								}
								else if(angle >= 180 && angle < 270){
									angle-=180;
								}
								if(angle >=270){
									angle-=360;
								}
							}
							ct.CoordinateToDevice(ref cent);
						
							// Only centroids inside the device bounds get a label; off-screen
							// features are skipped without touching the record.
							if(cent.iX >=0 && cent.iY >=0 && cent.iX <= ct.DeviceWidth && cent.iY <= ct.DeviceHeight)
							{
								drawLabel(themes,f.FeatureID, cent,g, ct.CurrentViewPercentage,vs,angle);
							}
						}
					}
				}	
			}		
			catch(Exception e){
				GARLERALogger.LogError("AbstractAttrTable.drawLabels", e, "");
				return false;
			}
			return true;
		}
		//as the table doesnt know about the vs, we have to set the current
		//rowset in the table BEFORE drawing the label, because we might get a "user table" that
		//has different ordering to the VS, or calls just moveFirst etc
		private void drawLabel(Themes themes, int fid, GSPoint c, System.Drawing.Graphics g, double viewperc, AbstractVectorSource vs, double angle){
			Graphic gs = new Graphic(1);
			// Feature IDs are 1-based while the record position passed here is one less; the
			// record must be set before reading, because the table may be ordered differently from
			// the vector source.
			gotoRecord(fid-1);
			string data = getFieldValue(labelFieldIndex).Trim();
			// previousLabel carries over between calls and between drawLabels passes, so
			// consecutive features with the same text draw it only once.
			if(previousLabel.CompareTo(data)==0){
				//same label as the previous feature, dont draw it again
			}
			else{
				previousLabel=data;
				if(data.Length==0)
				{
					return;
				}
				//well lets just put it above the background for now
				if(vs.FeatureType()==(int)Geometry.eGeometryTypes.gtPoint)
				{
					// For feature type 1 the label moves up by one font height so it sits above
					// the centroid.
					c.iY-=themes.LabelTheme.TextFont.Height;
				}
				// The text is drawn only when the label collection accepts it, which is how
				// overlapping labels are kept off the map.
				if(labelColl.Add(data, themes.LabelTheme,c.iX,  c.iY, viewperc, angle))
				{
					gs.drawText(g,themes.LabelTheme,themes.LabelBackgroundTheme,c.iX,  c.iY, data, viewperc, angle);
				}
			}

		}

		public int ToolFieldCount{
			get{
				return toolFields.Count;
			}
		}
		public AttributeFields ToolFields{
			get{
				return toolFields;
			}
		}
		public void ClearTooltips(){
			toolFields.Clear();
		}
		public void addToolField(AttributeField field){
			toolFields.Add(field);
		}
		/// <summary>
		/// Draws the set of tooltips at the mouse given
		/// </summary>
		/// <param name="featureid">The id of the feature to get attributes for</param>
		/// <param name="g">the graphics context to draw on</param>
		/// <param name="x">the x position to draw at</param>
		/// <param name="y">the y position to draw at</param>
		/// <param name="offset">the rownumber, in case we wish to only increment one tooltip, ie for redrawing one only</param>
		/// <returns>true for success, false for an error</returns>
		public bool drawTooltip(int featureid, System.Drawing.Graphics g, int x, int y,int offset, ViewBitmaps vbmp){
			if(toolFields.Count==0)
				return false;
			//this is here, cause otherwise the tooltip is constantly redrawn, even if we are over the same
			//feature
			if(lastToolFeature== featureid)
				return false;
			gotoRecord(featureid);
			valneza.Graphic gs = new Graphic(1);
			int ctr=0;
			for(int i=0;i<toolFields.Count;i++){
				string sval=getFieldValue(ToolFields.Items(i).FieldName);
				//pointless to draw a tooltip if its blank
				if(sval.Length>0){
					try{
						//just dont format the text if its not good for it
						if(toolFields.Items(i).NumericFormat.Length>0){
							double dval=Convert.ToDouble(sval);
							sval=string.Format(toolFields.Items(i).NumericFormat,dval);
						}
					}
					catch(Exception){
						//just ignore, the sval is still good
					}
					string label = ToolFields.Items(i).FieldLabel;
					
					valneza.Theme t = new Theme();
					t.StringFormat.Alignment=System.Drawing.StringAlignment.Near;
					valneza.Theme backg = new Theme();
					backg.TextBoxBrush=Brushes.Yellow;
					backg.TextBoxPen=Pens.Black;
					t.ThemeBrush=Brushes.Red;

					// Each tooltip line sits 20 pixels below the last, offset by the row number
					// passed in, e.g. offset 2 and the first shown field draws at y+60.
					gs.drawText(g,t,backg,x+20,y+20*(ctr+offset),label+": "+sval,100.0,0.0);
					ctr++;
				}
			}
			lastToolFeature=featureid;
			return true;
		}

		/// <summary>
		/// strips out quotes. Need to worry about embedded commas
		/// as well, but wont work on that now
		/// </summary>
		/// <param name="value">the value to clean</param>
		/// <returns></returns>
		public string cleanField(string value){
				StringBuilder sb = new StringBuilder();
				for(int i=0;i< value.Length;i++){
					if(value[i]=='\'')
					{
					}
					else if(value[i]=='"')
					{
					}
					else{
						sb.Append(value[i]);
					}
				}
				return sb.ToString();
			}

		public int getFeatureIndexByValue(string field, string value)
		{
			//should treat as text
			for(int i=0;i<RecordCount();i++)
			{
				gotoRecord(i);
				//because the tables have fields much longer than the names
				//of the labels, we should only compare the length of the label
				string thisField=getFieldValue(field).ToLower();
				int minlen=value.Length;
				// Matching is a case-insensitive prefix test using the length of the searched
				// value, so an empty value matches the first record.
				if( thisField.Length>=minlen && value.ToLower().CompareTo(thisField.Substring(0,minlen))==0)
				{

					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// produces an svg RGB colour string from 2 html explicit colours
		/// </summary>
		/// <param name="startcolour">the start colour, in html explicit format</param>
		/// <param name="endcolour">the end colour, in html explicit format</param>
		/// <param name="rangecount">the total count of ranges</param>
		/// <param name="currentrange">the current range</param>
		/// <returns></returns>
		public string cascadeSVGColour(int startcolour, int endcolour, int rangecount, int currentrange){
			Color start=System.Drawing.Color.FromArgb( startcolour);
			Color end=System.Drawing.Color.FromArgb ( endcolour);
			StringBuilder sb = new StringBuilder();
			int startr=start.R;
			int startg=start.G;
			int startb=start.B;
			int endr=end.R;
			int endg=end.G;
			int endb=end.B;
			// The ratio runs from 0 for the first range to 1 for the last, so currentrange is
			// 1-based; with 5 ranges, range 3 gives 0.5. A single range always gets the start
			// colour.
			double ratio=(rangecount>1)?(double)(currentrange-1)/(rangecount-1):0.0;
			// Each channel is a linear blend truncated toward zero, e.g. start red 0, end red 255,
			// ratio 0.5 gives 127.
			int blendr=(int)(ratio*(endr - startr))+startr;
			int blendg=(int)(ratio*(endg - startg))+startg;
			int blendb=(int)(ratio*(endb - startb))+startb;
			sb.Append("RGB(");
			sb.Append(blendr);
			sb.Append(",");
			sb.Append(blendg);
			sb.Append(",");
			sb.Append(blendb);
			sb.Append(")");
			return sb.ToString();
		}
		
		
	}
}
