/*
 * Base for table-backed models. The constructor builds a MetaTable that describes the table's
 * columns, and the protected do* helpers turn those field values into SQL run through the shared
 * DBConnection. Subclasses implement populateDefaults and the public Insert, InsertPreliminary,
 * Retrieve, Delete and Update on top of these helpers. theID tracks the current record:
 * doInitialInsert, doRetrieve and doUpdate set it, and assigning ID loads a record through
 * Retrieve. The dimension helpers write dim_link rows that tie a member to the dimensions of a
 * group.
 */
using System;
using System.Data;
using GarsaLix;

namespace QuasaVia
{
	/// <summary>
	/// Abstracts a model as a table.
	/// </summary>
	public abstract class AbstractModelBase
	{
		#region Protected Variables
		protected DBConnection dbConnection;
		protected MetaTable metaTable;
		protected System.Collections.Generic.Dictionary<string, AbstractModelBase> childCollection;
		/// <summary>
		/// Holds the result of the last doRetrieve query and is disposed once the fields have been
		/// copied out of it.
		/// </summary>
		protected DataTable browseTable;
		#endregion

		protected int theID=0;
		protected string tableName="";
		/// <summary>
		/// When true, doInitialInsert skips appending and leaves theID as it is.
		/// </summary>
		protected bool prelimInsertFlag=false;

		#region New AbstractModelBase(tablename,db)
		/// <summary>
		/// Create instance of model.
		/// </summary>
		/// <param name="table">Table name</param>
		/// <param name="conn">Database Connection</param>
		public AbstractModelBase(string table,DBConnection conn)
		{
			dbConnection = conn;
			// Create MetaTable.
			tableName=table;
			// MetaTable reads the column list during construction, so Field lookups work before
			// any record is loaded.
			metaTable = new MetaTable(dbConnection.getSchemaTable(table),conn);
			// IDField gets the suffix "_ID", while the queries in this class build the key column
			// as tableName plus "_id".
			metaTable.IDField=table+"_ID";
		}
		#endregion
		#region Field(...)
		/// <summary>
		/// Names are dictionary keys compared case-sensitively, and a missing name returns null.
		/// </summary>
		public MetaField Field(string name)
		{
			return metaTable.Fields.FieldByName(name);
		}
		/// <summary>
		/// Position follows the collection's enumeration order, and an out-of-range index returns
		/// null.
		/// </summary>
		public MetaField Field(int index)
		{
			return metaTable.Fields.Fields(index);
		}
		#endregion
		#region ID property
		public int ID
		{
			get { return theID; }
			set
			{ 
				theID=value;
				// theID is stored before the subclass Retrieve runs, so it keeps the new value
				// even if loading fails.
				Retrieve(value);
			}
		}
		#endregion

		#region Protected Methods

		#region appendInitial()
		/// <summary>
		/// Append a base record to the database (call this from each of the sub classes....
		/// </summary>
		public void appendInitial(DBConnection conn)
		{
			// The id that Append returns is discarded here, so theID does not change.
			// doInitialInsert is the variant that keeps the id.
			metaTable.Append(conn);
		}
		#endregion
		#region populateDefaults()
		protected abstract void populateDefaults();
		#endregion
		#region doInsert()
		protected bool doInsert()
		{
			// Defaults must be in place before getInsertCommand reads the values. An empty or
			// unparsable date makes formatting throw, and this method does not catch it.
			populateDefaults();
			string SQL=metaTable.getInsertCommand();
			return dbConnection.execSQL(SQL);
		}
		#endregion
		#region doInitialInsert()
		protected bool doInitialInsert(DBConnection conn)
		{
			try
			{
				if(!prelimInsertFlag)
				{
					// Append returns -1 on failure instead of throwing, so theID can become -1
					// while this method still returns true.
					theID = metaTable.Append(conn);
				}
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("AbstractModelBase.doInitialInsert",e,tableName);
				return false;
			}

		}
		#endregion
		#region doRetrieve()
		protected bool doRetrieve(int id)
		{
			try
			{
				System.Text.StringBuilder SB = new System.Text.StringBuilder("select * from ");
				SB.Append(dbConnection.getSchemaTable(tableName));
				SB.Append(" where ");
				SB.Append(tableName);
				SB.Append("_id=");
				SB.Append(id);
				
				browseTable = dbConnection.openQuery(SB);
				
				// If no row matches, the method still returns true and leaves theID and the fields
				// as they were.
				if(browseTable.Rows.Count>0)
				{
					theID = id;
					foreach(DataColumn c in browseTable.Columns)
					{
						// Each result column needs a field with the same name. Otherwise Field
						// returns null, the assignment throws, and the catch logs the error and
						// returns false.
						this.Field(c.ColumnName).AsString=Convert.ToString(browseTable.Rows[0][c.ColumnName]);
					}
				}
				browseTable.Dispose();
				return true;
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("AbstractModelBase.doRetrieve",e,tableName);
				return false;
			}
		}
		#endregion
		#region doDelete(theID)
		/// <summary>
		/// Delete row from database.
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		protected bool doDelete(int id)
		{

			try
			{
				System.Text.StringBuilder SB = new System.Text.StringBuilder("delete from ");
				SB.Append(dbConnection.getSchemaTable(tableName));
				SB.Append(" where ");
				SB.Append(tableName);
				SB.Append("_id=");
				SB.Append(id);
				return dbConnection.execSQL(SB);
			}
			catch(Exception e)
			{
				GARLERALogger.LogError("AbstractModelBase.doDelete",e,tableName);
			}
			return false;
		}
		#endregion
		#region setOrganization
		public void setOrganization(int org)
		{
			// Tables without a cqt_org_id column are left unchanged.
			if(metaTable.Fields.FieldByName("cqt_org_id")!=null)
			{
				metaTable.Fields.FieldByName("cqt_org_id").AsInteger=org;
			}
		}
		#endregion
		#region doUpdate()
		protected bool doUpdate(int id)
		{
			// getUpdateCommand builds its where clause from metaTable.ID, so the ID must be set
			// first.
			metaTable.ID=id;
			theID=id;
			string SQL=metaTable.getUpdateCommand();
			return dbConnection.execSQL(SQL);
		}
		#endregion
		#region appendEntireDimGroup()
		protected void appendEntireDimGroup(int group,int member)
		{
			System.Text.StringBuilder SB = new System.Text.StringBuilder("select * from dimension where dim_grp_id=");
			SB.Append(group);
			DataTable DT = dbConnection.openQuery(SB);
			for(int i=0;i<DT.Rows.Count;i++)
			{
				// Adds one dim_link row for every dimension in the group, and each row gets a new
				// id from NextID.
				this.appendSingleDimension(group,member,Convert.ToInt32(DT.Rows[i]["dimension_id"]));
			}
			DT.Dispose();
		}
		#endregion
		#region appendSingleDimension()
		protected void appendSingleDimension(int group,int member,int dimension)
		{
			System.Text.StringBuilder SB = new System.Text.StringBuilder("insert into dim_link(dim_link_id, dim_grp_id, dimension_id, referrer_id) Values(");
			SB.Append(dbConnection.NextID());
			SB.Append(",");
			SB.Append(group);
			SB.Append(",");
			SB.Append(dimension);
			SB.Append(",");
			SB.Append(member);
			SB.Append(")");
			// The result of execSQL is ignored, so a failed link does not stop
			// appendEntireDimGroup's loop.
			dbConnection.execSQL(SB);			
		}
		#endregion

		#endregion
		#region Public Abstract
		public abstract bool Insert();
		public abstract int InsertPreliminary();
		public abstract bool Retrieve(int id);
		public abstract bool Delete(int id);
		public abstract bool Update(int id);
		#endregion
	}
}
