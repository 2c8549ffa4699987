/*
 * Exercises the QuasaVia data layer against a test database from TestSupport. It covers
 * DBConnection queries, parameterised commands, id allocation and schemas, and MetaTable building
 * insert and update SQL from table metadata. It also covers DBTable row reads, a model-base
 * helper, the connection pool with background SQL, and error reporting. Ids come from id_control
 * through NextID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using QuasaVia;
using Xunit;

namespace MapAuthor.Tests
{
    public class QuasaViaTests
    {
        [Fact]
        public void ConnectionQueriesExecutesAndCountsIds()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            Assert.Equal(ConnectionState.Open, conn.ConnState);
            // execSQL returns true on success.
            Assert.True(conn.execSQL("insert into sys_user values (5, 'Anna Smit')"));
            DataTable t = conn.openQuery("select * from sys_user where sys_user_id=5");
            Assert.Equal("Anna Smit", conn.readStr(t, 0, "sys_user_name"));
            // checkExists matches without regard to case.
            Assert.True(conn.checkExists("sys_user", "sys_user_name", "ANNA smit"));
            Assert.False(conn.checkExists("sys_user", "sys_user_name", "nobody"));
            int id = conn.NextID();
            // A fresh database hands out 2000001 first, and each call moves up by one.
            Assert.Equal(2000001, id);
            Assert.Equal(id + 1, conn.NextID());

            // four sessions on the same database draw ids at the same time
            List<int> ids = new List<int>();
            // Each thread gets its own connection to the same file, built from the first
            // connection's data source.
            List<Thread> sessions = new List<Thread>();
            for (int n = 0; n < 4; n++)
            {
                DBConnection other = new DBConnection(TestSupport.JetString(conn.Connection.DataSource), "");
                other.Connect();
                sessions.Add(new Thread(() => { for (int i = 0; i < 50; i++) { int next = other.NextID(); lock (ids) ids.Add(next); } }));
            }
            sessions.ForEach(s => s.Start());
            sessions.ForEach(s => s.Join());
            // 4 × 50 = 200 calls must yield 200 distinct ids, so no two sessions draw the same
            // one.
            Assert.Equal(200, ids.Distinct().Count());
        }

        [Fact]
        public void ParameterisedCommandIsCommitted()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            // Values are added in the order of the ? placeholders.
            Assert.True(conn.StartCommand("insert into map_view(map_view_id, map_view_name, map_view_xc) values(?, ?, ?)"));
            conn.AddParameter("id", 77);
            // The apostrophes must survive as data.
            conn.AddParameter("name", "O'Neil's map");
            conn.AddParameter("xc", 18.5);
            Assert.True(conn.CommitCommand("map_view", "test", 1));
            DataTable t = conn.openQuery("select * from map_view where map_view_id=77");
            Assert.Equal("O'Neil's map", conn.readStr(t, 0, "map_view_name"));
            Assert.Equal(18.5, conn.readDbl(t, 0, "map_view_xc"));
        }

        [Fact]
        public void SchemaGivesTheColumnTypesMetaTableNeeds()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            // An id matching no row still yields the columns, and the first table carries each
            // column's CLR type.
            DataTable[] s = conn.OpenSchema("select * from map_view where map_view_id=0");
            Assert.Equal("map_view_id", s[0].Columns[0].ColumnName);
            Assert.Equal(typeof(int), s[0].Columns["view_type_id"].DataType);
            Assert.Equal(typeof(double), s[0].Columns["map_view_xc"].DataType);
            Assert.Equal(typeof(string), s[0].Columns["map_view_name"].DataType);
        }

        [Fact]
        public void MetaTableAppendsInsertsRetrievesAndUpdates()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            // Metadata id 1 refers to map_view.
            MetaTable m = new MetaTable(1, conn);
            Assert.Equal("map_view", m.TableName);
            // Append allocates a new id and fills defaults, which for text is "[no value]".
            int id = m.Append(conn);
            Assert.Equal("[no value]", m.Fields.FieldByName("map_view_name").AsString);
            m.Fields.FieldByName("map_view_name").AsString = "Rivers";
            m.Fields.FieldByName("map_view_zoom").AsDouble = 7;
            Assert.True(conn.execSQL(m.getInsertCommand()));

            MetaTable r = new MetaTable(1, conn);
            // Retrieve loads the inserted row by id, and the update then goes back to that same
            // row.
            Assert.True(r.Retrieve(id, conn));
            Assert.Equal("Rivers", r.Fields.FieldByName("map_view_name").AsString);
            r.Fields.FieldByName("map_view_name").AsString = "Lakes";
            Assert.True(conn.execSQL(r.getUpdateCommand()));
            Assert.Equal("Lakes", new DBTable(conn, "map_view", id).AsString("map_view_name"));
            // An unknown row id gives false, while an unknown metadata id makes the constructor
            // throw a plain Exception.
            Assert.False(r.Retrieve(12345, conn));
            Assert.Throws<Exception>(() => new MetaTable(999, conn));

            MetaTableCollection tables = new MetaTableCollection(conn);
            // Table names are matched without regard to case.
            tables.Add("Map_View");
            Assert.Equal(m.Fields.Count, tables.Table("Map_View").Fields.Count);

            // a date and a decimal number written on a day-first, decimal-comma machine
            Assert.True(conn.execSQL("create table visit (visit_id INT, visit_dt DATETIME, visit_km DOUBLE)"));
            // fr-FR writes dates day-first and decimals with a comma. The insert must still read
            // back as the same date and as 7.5.
            TestSupport.InCulture("fr-FR", () =>
            {
                MetaTable v = new MetaTable("visit", conn);
                v.Append(conn);
                v.Fields.FieldByName("visit_dt").AsDateTime = new DateTime(2024, 2, 1);
                v.Fields.FieldByName("visit_km").AsDouble = 7.5;
                Assert.Equal("", TestSupport.CloseModals(() => conn.execSQL(v.getInsertCommand())));
            });
            DataTable t = conn.openQuery("select * from visit");
            Assert.Equal(new DateTime(2024, 2, 1), t.Rows[0]["visit_dt"]);
            Assert.Equal(7.5, conn.readDbl(t, 0, "visit_km"));
        }

        [Fact]
        public void DBTableReadsRowsByIdAndParent()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            DBTable theme = new DBTable(conn, "theme", 1000002);
            Assert.Equal("Red", theme.AsString("theme_name"));
            Assert.Equal(-2354116, theme.AsInt("theme_fillcolour"));
            // A nonzero field reads as true.
            Assert.True(theme.AsBool("theme_linewidth"));
            // A column the table lacks reads as an empty string.
            Assert.Equal("", theme.AsString("no_such_column"));
            // Rows can be loaded by a parent column's value; group 4000 has five dimensions.
            Assert.Equal(5, new DBTable(conn, "dimension", "dim_grp_id", 4000).Table.Rows.Count);
            // The text match ignores case.
            Assert.Equal(4003, new DBTable(conn, "dimension", "dimension_descr", "numeric RANGES").AsInt("dimension_id"));
            DBTable dims = new DBTable(conn, "dimension");
            // openParent loads the same rows without any dialog.
            Assert.Equal("", TestSupport.CloseModals(() => dims.openParent("dim_grp_id", 4000)));
            Assert.Equal(5, dims.Table.Rows.Count);
        }

        /// <summary>
        /// A minimal concrete model over dim_link that only exposes the protected
        /// appendEntireDimGroup; its other members are stubs.
        /// </summary>
        class DimensionLinks : AbstractModelBase
        {
            public DimensionLinks(DBConnection conn) : base("dim_link", conn) { }
            public void LinkGroup(int group, int member) { appendEntireDimGroup(group, member); }
            protected override void populateDefaults() { }
            public override bool Insert() { return false; }
            public override int InsertPreliminary() { return 0; }
            public override bool Retrieve(int id) { return false; }
            public override bool Delete(int id) { return false; }
            public override bool Update(int id) { return false; }
        }

        [Fact]
        public void ModelBaseLinksEveryDimensionOfAGroup()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            new DimensionLinks(conn).LinkGroup(8000, 42);
            DataTable t = conn.openQuery("select * from dim_link where referrer_id=42 order by dimension_id");
            // Group 8000 links two dimensions to referrer 42, and ordering by dimension_id puts
            // 8001 first.
            Assert.Equal(2, t.Rows.Count);
            Assert.Equal(8001, conn.readInt(t, 0, "dimension_id"));
            Assert.Equal(8000, conn.readInt(t, 1, "dim_grp_id"));
        }

        [Fact]
        public void PoolHandsOutConnectionsAndThreadSQLRunsOnIt()
        {
            string dir = TestSupport.NewFolder();
            // Both database files go in the folder the pool is then pointed at.
            TestSupport.CreateDatabase(dir + "aris.mdb");
            TestSupport.CreateDatabase(dir + "arisapp.mdb");
            ConnectionPool.dbRoot = dir;
            DBConnection conn = ConnectionPool.getConnection(1, "");
            // A handed-out connection counts as in use, so the next request gets a different one.
            Assert.Equal(1, conn.InUse);
            Assert.NotSame(conn, ConnectionPool.getConnection(2, ""));
            // Returning the connection clears its use count and closes it, and the next request
            // reuses that same object.
            ConnectionPool.returnConnection(conn);
            Assert.Equal(0, conn.InUse);
            Assert.Equal(ConnectionState.Closed, conn.ConnState);
            Assert.Same(conn, ConnectionPool.getConnection(3, ""));
            Assert.NotNull(ConnectionPool.getAppConnection(1, "").openQuery("select * from id_control"));

            // ThreadSQL runs the update on another thread, so the test polls for up to 5 s until
            // next_id reads 5.
            new ThreadSQL("update id_control set next_id=5").ExecSQL();
            for (int i = 0; i < 100 && conn.readInt(conn.openQuery("select * from id_control"), 0, "next_id") != 5; i++)
                Thread.Sleep(50);
            // With next_id at 5, NextID returns 6.
            Assert.Equal(6, conn.NextID());
        }

        [Fact]
        public void FailingQueryIsReportedAndGivesNull()
        {
            DBConnection conn = TestSupport.OpenDatabase();
            GarsaLix.GARLERALogger.ErrorLogFileName = TestSupport.NewFolder() + "error.log";
            DataTable t = null;
            // The failing query shows a dialog whose text starts with "Exception" and gives null.
            string box = TestSupport.CloseModals(() => t = conn.openQuery("select * from no_such_table"));
            Assert.Null(t);
            Assert.StartsWith("Exception", box);
            // The log entry names the failing method followed by ';'.
            Assert.Contains("DBConnection.openQuery;", File.ReadAllText(GarsaLix.GARLERALogger.ErrorLogFileName));
            // The connection stays usable after the failure.
            Assert.NotNull(conn.openQuery("select * from id_control"));

            // the database goes away: the failure is still reported
            File.Delete(conn.Connection.DataSource);
            box = TestSupport.CloseModals(() => t = conn.openQuery("select * from no_such_table"));
            Assert.Null(t);
            Assert.StartsWith("Exception", box);
        }
    }
}
