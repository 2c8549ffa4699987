using System;
using System.Windows.Forms;
using System.Data;
using System.Text;
using System.Data.Odbc;
using QuasaVia;

namespace MapAuthor
{
	/// <summary>
	/// The base class for all datamodules.  The constructor takes a dbconn
	/// and a metatable id as parameters.  It encapsulates
	/// all of the functions necessary to instantiate a form off of it, and control
	/// the information displayed, without the use of a bunch of code behind the form.
	/// This allows data entry (like for the mwg) to actually take place while the user
	/// is using the main map, without batting an eyelash.
	/// </summary>
	public abstract class AbstractModel
	{
        /// <summary>
        /// doSubmit writes only in esInsert and esUpdate; esNone and esCancelled make it do
        /// nothing. esCancelled also makes EditingID report 0.
        /// </summary>
        public enum eEditStates
        {
            esNone,
            esInsert,
            esUpdate,
            esCancelled
        }
        
        protected DBConnection dbConnection;
		protected MetaTable metaTable;
		private eEditStates editState = eEditStates.esNone;

		//form buttons..

		private Button okButton=null;
		private Button cancelButton=null;
		private System.Windows.Forms.TabControl tabControl;

        public AbstractModel(DBConnection conn, int metaid)
		{
			dbConnection = conn;
			metaTable = new MetaTable(metaid,conn);
		}
        public DBConnection Connection
        {
            get { return dbConnection; }
        }
        /// <summary>
        /// Non-freeware gets Int32.MaxValue as its cap. Freeware gets MaxFree unchanged, even 0,
        /// which checkMax treats as having no cap.
        /// </summary>
        public int getMaxRecords(bool isfreeware)
        {
            if (!isfreeware)
                return Int32.MaxValue;
            return metaTable.MaxFree;
        }
        /// <summary>
        /// Returns true for non-freeware and when MaxFree is 0. Otherwise it returns true only once
        /// the row count has reached MaxFree, and false on any error.
        /// </summary>
        public bool checkMax(bool isfreeware)
        {
            try
            {
                if (!isfreeware)
                    return true;
                if (metaTable.MaxFree == 0)
                    return true;
                StringBuilder q = new StringBuilder("select count(*) from ");
                q.Append(metaTable.TableName);
                bool limitreached = true;
                DataTable t = dbConnection.openQuery(q);
                // Strict less-than: with MaxFree 50, 49 rows gives false and 50 rows gives true.
                if (Convert.ToInt32(t.Rows[0][0]) < metaTable.MaxFree)
                    limitreached = false;
                t.Dispose();
                return limitreached;
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("AbstractModel.checkMax", ex, "");
                // A failed count returns false, the same value as being under the limit.
                return false;
            }
        }
        public void launchHelpURL()
        {
            StringBuilder sb = new StringBuilder("http://www.help.example/default.aspx?df=");
            sb.Append(metaTable.HelpTopicID);
            System.Diagnostics.Process.Start(sb.ToString());
        }
		public MetaTable Metatable
		{
			get { return metaTable; }
		}
		public eEditStates EditingState
		{
			get { return editState; }
			set { editState = value; }
		}

        /// <summary>
        /// Only the state changes; the loaded field values stay in metaTable, and a later doSubmit
        /// writes nothing.
        /// </summary>
        public void Cancel()
        {
            editState = eEditStates.esCancelled;
        }
        #region get object attributes..

        /// <summary>
        /// Because the dataware module is agnostic to the contents of
        /// the MetaTable it encapsulates, below are functions to
        /// return the attributes of the data module..
        /// </summary>
        public string AsString(int id, string field)
        {
            // The id overloads reload the shared metaTable, replacing whatever record a form is
            // editing.
            metaTable.Retrieve(id, dbConnection);
            return AsString(field);
        }
        public string AsString(string field)
        {
            return metaTable.Fields.FieldByName(field).AsString;
        }
        public int AsInt(int id, string field)
        {
            metaTable.Retrieve(id, dbConnection);
            return AsInt(field);
        }
        public int AsInt(string field)
        {
            return metaTable.Fields.FieldByName(field).AsInteger;
        }
        public double AsDouble(string field)
        {
            return metaTable.Fields.FieldByName(field).AsDouble;
        }
        public DateTime AsDate(string field)
        {
            return metaTable.Fields.FieldByName(field).AsDateTime;
        }
        #endregion

        /// <summary>
        /// if the datamo is being used by a form, the form, after the form data has been
        /// determined to be valid, the data mo will actually apply the data to the database.
        /// </summary>
        public void doSubmit()
        {
            // The state is not reset after a write, so a second call runs the same command again.
            switch (editState)
            {
                    // e.g. editState == eEditInsert
                case eEditStates.esInsert:
                    //use string builder from the metatable..
                    this.dbConnection.execSQL(this.Metatable.getInsertCommand());
                    break;
                    //e.g. editng existing.
                case eEditStates.esUpdate:
                    this.dbConnection.execSQL(this.Metatable.getUpdateCommand());
                    break;
            }
        }
        /// <summary>
        /// Returns the current record being edited..
        /// </summary>
        public int EditingID
        {
            get
            {
                // Once cancelled this reports 0 whatever record is loaded. The setter below
                // reloads the record but leaves editState as it is.
                if (editState == eEditStates.esCancelled)
                    return 0;
                return metaTable.ID;
            }
            set
            {
                //populate the metatable with a record
                metaTable.Retrieve(value, dbConnection);
            }
        }
        /// <summary>
        /// Only top-level controls of the form are searched. If no "tabControl1" is found,
        /// tabControl keeps its value from an earlier form, or null the first time. The loops in
        /// populateForm and retrieveForm then fail into their catch.
        /// </summary>
        private void getFormControls(Form form)
        {
            for (int i = 0; i < form.Controls.Count; i++)
            {
                if (form.Controls[i].Name.CompareTo("btnOK") == 0)
                {
                    this.okButton = ((Button)form.Controls[i]);
                }
                if (form.Controls[i].Name.CompareTo("btnCancel") == 0)
                {
                    this.cancelButton = ((Button)form.Controls[i]);
                }
                if (form.Controls[i].Name.CompareTo("tabControl1") == 0)
                    this.tabControl = ((System.Windows.Forms.TabControl)form.Controls[i]);

            }
        }
        /// <summary>
        /// A field is matched by the exact control Name and the exact runtime type name, so a
        /// subclass of TextBox is skipped. Children are visited whether or not the parent matched.
        /// </summary>
        private void populateChildControls(Control ctl)
        {
            //find out if the field exists.. if so, do it..//
            if (metaTable.Fields.Contains(ctl.Name))
            {
                //control type..
                string ctltype = ctl.GetType().Name;
                //we use if instead of switch/case, 'cause case's suck
                if (ctltype.CompareTo("TextBox") == 0)
                {
                    TextBox txt = (TextBox)ctl;
                    txt.Text = metaTable.Fields.FieldByName(ctl.Name).AsString;
                }
                else if (ctltype.CompareTo("LookupCombo") == 0)
                {
                    LookupCombo cb = (LookupCombo)ctl;
                    this.populateCombo(cb, cb.Name);
                }
                else if (ctltype.CompareTo("CheckBox") == 0)
                {
                    //check box.. simple enuf.
                    System.Windows.Forms.CheckBox cb = (System.Windows.Forms.CheckBox)ctl;
                    // Any stored value other than 1 leaves the box unchecked.
                    if (metaTable.Fields.FieldByName(ctl.Name).AsInteger == 1)
                        cb.Checked = true;
                    else
                        cb.Checked = false;
                }
                else if (ctltype.CompareTo("NumericUpDown") == 0)
                {
                    NumericUpDown nud = (NumericUpDown)ctl;
                    // The field is read as an integer, so fractions are dropped. A value outside
                    // the control's Minimum..Maximum throws, which ends the whole populateForm
                    // through its catch.
                    nud.Value = metaTable.Fields.FieldByName(ctl.Name).AsInteger;
                }
                else if (ctltype.CompareTo("GSNumericText") == 0)
                {
                    gsControl.GSNumericText txt = (gsControl.GSNumericText)ctl;
                    txt.Value = metaTable.Fields.FieldByName(ctl.Name).AsDouble;
                }
            }
            for (int i = 0; i < ctl.Controls.Count; i++)
            {
                this.populateChildControls(ctl.Controls[i]);
            }
        }
        /// <summary>
        /// A very powerful function.. given a form, using the FORMTOMETA/METATOFORM
        /// capability of the data module, it assumes the following:
        /// a) the data module is filled with the form metadata..
        /// b) the form has a data module behind it..
        /// c) the controls binding on the form are binding based on the fields name should
        /// be EXACTLY the same as the equivalent field name in the database..
        /// At which point, it accepts a form, and populates that form from the data module.
        /// An extrememly powerful function.
        /// </summary>
        /// <param name="form">A form.</param>
        public void populateForm(Form form)
        {
            // Only controls under the tab pages of tabControl1 are filled. The first exception
            // stops every control after it.
            try
            {
                getFormControls(form);
                //given the form, populate the controls belonging to the form from the metadata.
                for (int j = 0; j < tabControl.TabPages.Count; j++)
                {
                    for (int i = 0; i < tabControl.TabPages[j].Controls.Count; i++)
                    {
                        this.populateChildControls(this.tabControl.TabPages[j].Controls[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("AbstractModel.populateForm", ex, "");
            }
        }
        private void populateCombo(LookupCombo cb, string field)
        {
            try
            {
                // Needs a meta_lookup row for this metatable and field name. With none, Rows[0]
                // throws, the combo stays empty and the error is logged.
                StringBuilder q = new StringBuilder("select * from meta_lookup where meta_table_id=");
                q.Append(metaTable.MetaTableID);
                q.Append(" and meta_lookup_field='");
                q.Append(field);
                q.Append("'");
                DataTable t = dbConnection.openQuery(q);
                // The combo's initial selection is the field's current integer value.
                cb.Populate(this.dbConnection, Convert.ToString(t.Rows[0]["meta_lookup_sql"]), Convert.ToString(t.Rows[0]["meta_lookup_idfield"]),
                    Convert.ToString(t.Rows[0]["meta_lookup_dispfield"]), this.AsInt(field));
                t.Dispose();
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("AbstractModel.populateCombo", ex, "");
            }
        }
        /// <summary>
        /// Deletes by IDField only. editState and the loaded metaTable values are left untouched.
        /// </summary>
        public void doDelete(int id)
        {
            StringBuilder q = new StringBuilder("delete from ");
            q.Append(metaTable.TableName);
            q.Append(" where ");
            q.Append(metaTable.IDField);
            q.Append("=");
            q.Append(id);
            dbConnection.execSQL(q);
        }
        public double CalculateMinValue(string field)
        {
            try
            {
                StringBuilder sb = new StringBuilder("select Min(");
                sb.Append(field);
                sb.Append(") as mn from ");
                sb.Append(metaTable.TableName);
                DataTable t = dbConnection.openQuery(sb);
                double retval = Convert.ToDouble(t.Rows[0][0]);
                t.Dispose();
                return retval;
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("AbstractModel.CalculateMinValue", ex, field);
                return 0;
            }
        }
        public double CalculateMaxValue(string field)
        {
            try
            {
                StringBuilder sb = new StringBuilder("select Max(");
                sb.Append(field);
                sb.Append(") as mx from ");
                sb.Append(metaTable.TableName);
                DataTable t = dbConnection.openQuery(sb);
                // An empty table or an error yields 0, the same as a real maximum of 0.
                double retval = Convert.ToDouble(t.Rows[0][0]);
                t.Dispose();
                return retval;
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("AbstractModel.CalculateMaxValue", ex, field);
                return 0;
            }
        }
        /// <summary>
        /// Like populateChildControls this visits the children too, so controls inside group boxes
        /// are read back. NumericUpDown is written as a double although it is populated as an
        /// integer.
        /// </summary>
        private void retrieveControl(Control ctl)
        {
            //find out if the field exists.. if so, do it..//
            if (metaTable.Fields.Contains(ctl.Name))
            {
                //control type..
                string ctltype = ctl.GetType().Name;
                if (ctltype.CompareTo("TextBox") == 0)
                {
                    TextBox txt = (TextBox)ctl;
                    metaTable.Fields.FieldByName(ctl.Name).AsString = txt.Text;
                }
                else if (ctltype.CompareTo("GSNumericText") == 0)
                {
                    gsControl.GSNumericText txt = (gsControl.GSNumericText)ctl;
                    metaTable.Fields.FieldByName(ctl.Name).AsDouble = txt.Value;
                }
                else if (ctltype.CompareTo("LookupCombo") == 0)
                {
                    LookupCombo cb = (LookupCombo)ctl;
                    metaTable.Fields.FieldByName(ctl.Name).AsInteger = cb.SelectedID;
                }
                else if (ctltype.CompareTo("NumericUpDown") == 0)
                {
                    NumericUpDown nud = (NumericUpDown)ctl;
                    metaTable.Fields.FieldByName(ctl.Name).AsDouble = (double)nud.Value;
                }
                else if (ctltype.CompareTo("CheckBox") == 0)
                {
                    System.Windows.Forms.CheckBox cb = (System.Windows.Forms.CheckBox)ctl;
                    if (cb.Checked)
                        metaTable.Fields.FieldByName(ctl.Name).AsInteger = 1;
                    else
                        metaTable.Fields.FieldByName(ctl.Name).AsInteger = 0;
                }

            }
            for (int i = 0; i < ctl.Controls.Count; i++)
            {
                this.retrieveControl(ctl.Controls[i]);
            }
        }
        /// <summary>
        /// Only copies control values into metaTable fields; nothing reaches the database until
        /// doSubmit.
        /// </summary>
        public void retrieveForm(Form form)
        {
            try
            {
                getFormControls(form);
                //given the form, populate the metadata with any controls belonging to the form.
                for (int j = 0; j < tabControl.TabPages.Count; j++)
                {
                    for (int i = 0; i < tabControl.TabPages[j].Controls.Count; i++)
                    {
                        this.retrieveControl(this.tabControl.TabPages[j].Controls[i]);
                    }
                }
            }
            catch (Exception ex)
            {
                GarsaLix.GARLERALogger.LogError("AbstractModel.retrieveForm", ex, "");
            }
        }
	}
}
