/*
 * Exercises the attribute tables and file formats of valneza: DBF tables that are read, written
 * row by row, indexed and expanded from a compressed form; shapefile record headers, archiving and
 * the compressed round trip; loading a shapefile into a SQLite row; dynamic segmentation of roads
 * by chainage; and ODBC and Access tables. Fixtures come from TestSupport copies in fresh
 * temporary folders or from tables built with the sqlite3 shell. Sqlite, Bytes and Row are small
 * helpers. Bytes reads a whole file for byte-level checks, and Row moves a table to a record and
 * joins the requested field values with '|'.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using valneza;
using Xunit;

namespace MapAuthor.Tests
{
    public class ValnezaDataTests
    {
        static string Sqlite(string db, string sql)
        {
            // The whole sql string goes as one double-quoted argument, so it must hold no double
            // quote. This is why the table names below are quoted with single quotes.
            ProcessStartInfo psi = new ProcessStartInfo("sqlite3", "\"" + db + "\" \"" + sql + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                string o = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return o.Trim();
            }
        }

        static byte[] Bytes(string file)
        {
            // FileShare.ReadWrite lets the bytes be read while a table or writer may still hold
            // the file open.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (BinaryReader r = new BinaryReader(fs))
                return r.ReadBytes((int)fs.Length);
        }

        static string Row(AbstractAttrTable t, int rn, params string[] fields)
        {
            t.gotoRecord(rn);
            // Values come back as strings, in the order the fields are named.
            return string.Join("|", Array.ConvertAll(fields, f => t.getFieldValue(f)));
        }

        [Fact]
        public void DbfIsReadByRecordAndField()
        {
            DBFAttrTable t = new DBFAttrTable();
            // The first argument is the connection string used by the ODBC and Access tables at
            // the end of this file. It is empty for a DBF, which is opened by path alone.
            Assert.True(t.Open("", Path.ChangeExtension(TestSupport.CopyShapefile("towns"), ".dbf")));
            Assert.Equal(3, t.RecordCount());
            Assert.Equal("POP", t.FieldDefinitions.Items(1).FieldName);
            // "name", "POP" and "pop" all resolve, so field names are matched without regard to
            // case.
            Assert.Equal("Johannesburg|5600000", Row(t, 1, "name", "POP"));
            Assert.Equal("5600000", t.getFieldValue(1));
            // Minimum and maximum run over all three records. The POP index test below shows the
            // values 3700000, 4600000 and 5600000.
            Assert.Equal(3700000, t.getMinimum("pop"));
            Assert.Equal(5600000, t.getMaximum("pop"));
            Assert.Equal(2, t.getFeatureIndexByValue("name", "dur"));
            Assert.True(t.Seek("name", "cape town"));
            t.Close();
        }

        [Fact]
        public void DbfWrittenRowByRowReadsBack()
        {
            string dbf = TestSupport.NewFolder() + "points.dbf";
            DBFAttrTable t = new DBFAttrTable();
            Assert.True(t.Create("", dbf));
            foreach (string f in new[] { "DESCRIP C 10 0", "X N 12 5", "Y N 12 5", "DAY D 8 0" })
            {
                string[] d = f.Split(' ');
                // Each spec is name, type letter, size and decimals. C, N and D are the dBASE
                // character, numeric and date types.
                t.AddField(new AttributeField { FieldName = d[0], FieldType = d[1][0], FieldSize = int.Parse(d[2]), Decimals = int.Parse(d[3]) });
            }
            foreach (string r in new[] { "Durban 31.03 -29.86", "Cape 18.42 -33.92" })
            {
                string[] v = r.Split(' ');
                Assert.True(t.Append());
                Assert.True(t.setFieldValue("day", "20000229"));   // out of the file's order
                Assert.True(t.setFieldValue("descrip", v[0]));
                Assert.True(t.setFieldValue("x", v[1]));
                Assert.True(t.setFieldValue("y", v[2]));
                Assert.True(t.Post());
            }
            // a record reached with gotoRecord (0-based) is changed in place
            t.gotoRecord(0);
            Assert.True(t.setFieldValue("x", "31"));
            t.Close();
            // the end-of-file byte follows the last record
            byte[] b = Bytes(dbf);
            // In the dBASE header, bytes 8–9 hold the header length and bytes 10–11 hold the
            // record length. The file is therefore exactly the header, two records and one end
            // byte.
            Assert.Equal(BitConverter.ToUInt16(b, 8) + 2 * BitConverter.ToUInt16(b, 10) + 1, b.Length);
            Assert.Equal(0x1a, b[b.Length - 1]);

            DBFAttrTable back = new DBFAttrTable();
            Assert.True(back.Open("", dbf));
            Assert.Equal(2, back.RecordCount());
            // X was rewritten as "31" and reads back as "31.00000": numeric values come back
            // padded to the field's 5 decimals. The date keeps its YYYYMMDD text.
            Assert.Equal("Durban|31.00000|-29.86000|20000229", Row(back, 0, "DESCRIP", "X", "Y", "DAY"));
            Assert.Equal("Cape|18.42000|-33.92000|20000229", Row(back, 1, "DESCRIP", "X", "Y", "DAY"));
            back.Close();
        }

        [Fact]
        public void DbfIndexHoldsTheKeysInKeyOrder()
        {
            // a count, then records of position, next and previous record number and the 10-char key
            Func<string, string, string> order = (name, field) =>
            {
                string dbf = Path.ChangeExtension(TestSupport.CopyShapefile(name), ".dbf");
                DBFAttrTable t = new DBFAttrTable();
                Assert.True(t.Open("", dbf));
                // The index goes beside the table as <table>by.idx, which is the name read two
                // lines below.
                Assert.True(t.createIndex(field, "by"));
                t.Close();
                byte[] idx = Bytes(dbf.Replace(".dbf", "by.idx"));
                // n comes from the first 4 bytes. c becomes the head of the list, the entry whose
                // previous link (int 2) is −1.
                int n = BitConverter.ToInt32(idx, 0), c = -1;
                Assert.Equal(4 + n * 22, idx.Length);   // each key takes its full 10 chars, the last too
                // Entry rec is 1-based and 22 bytes long: three ints (0 position, 1 next, 2
                // previous) followed by 10 key bytes. The key therefore starts at 16 + (rec −
                // 1)·22.
                Func<int, int, int> at = (rec, i) => BitConverter.ToInt32(idx, 4 + (rec - 1) * 22 + 4 * i);
                for (int rec = 1; rec <= n; rec++)
                    if (at(rec, 2) == -1) c = rec;
                string s = n + ":";
                // The walk follows next links from the head for at most n steps. The check after
                // it requires the n-th step to land on −1, so the list has exactly n linked
                // entries.
                for (int k = 0; k < n && c != -1; k++, c = at(c, 1))
                    s += " " + at(c, 0) + Encoding.ASCII.GetString(idx, 16 + (c - 1) * 22, 10).TrimEnd('\0');
                Assert.Equal(-1, c);
                return s;
            };
            // keys go in as ab, bc, ad, dc, bd: between, after and between again
            Assert.Equal("5: 1ab 2ad 3bc 4bd 5dc", order("roads", "NAME"));
            // the last key sorts before both earlier ones
            Assert.Equal("3: 13700000 24600000 35600000", order("towns", "POP"));
        }

        [Fact]
        public void ShapefileIsArchivedAndRoundTripsThroughTheCompressedFormat()
        {
            string shp = TestSupport.CopyShapefile("roads"), dir = Path.GetDirectoryName(shp) + "/";
            byte[] shpBytes = Bytes(shp), shxBytes = Bytes(dir + "roads.shx");
            // record 2's header, at the offset in 16-bit words that the index gives it
            Func<byte[], int, int> big = (b, i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
            BinaryReader hr = new BinaryReader(new MemoryStream(shpBytes));
            // big reads a big-endian int, as shapefiles store them. The .shx has a 100-byte header
            // and 8-byte entries, so bytes 108–111 hold record 2's offset, and doubling the offset
            // turns words into bytes.
            hr.BaseStream.Seek(2 * big(shxBytes, 108), SeekOrigin.Begin);
            ShapeRecordHeader head = new ShapeRecordHeader();
            Assert.True(head.readFromStream(hr));
            Assert.Equal(2, head.recordNo);
            MemoryStream saved = new MemoryStream();
            Assert.True(head.saveToStream(new BinaryWriter(saved)));
            // The record header is 8 bytes, and reading it leaves the stream just past it. Saving
            // must give back those same 8 bytes.
            Assert.Equal(new ArraySegment<byte>(shpBytes, (int)hr.BaseStream.Position - 8, 8), saved.ToArray());
            Assert.True(new Achiver().archiveFile(shp, dir + "copy.shp"));
            // The archived copy must match the source byte for byte.
            Assert.Equal(shpBytes, Bytes(dir + "copy.shp"));

            ShapeVectorSource vs = new ShapeVectorSource();
            Assert.True(vs.OpenFile(shp));
            // The source must still be open to be written compressed. The extraction below must
            // rebuild both the .shp and the .shx exactly.
            Assert.True(vs.writeCompressed(dir + "roads.zpg"));
            vs.Close();
            Assert.True(new ShapeVectorSource().extractZippedShape(dir + "roads.zpg", dir + "out.shp"));
            Assert.Equal(shpBytes, Bytes(dir + "out.shp"));
            Assert.Equal(shxBytes, Bytes(dir + "out.shx"));

            // a compressed table: size, field count, (width, name) per field, row count, values
            using (BinaryWriter w = new BinaryWriter(File.Create(dir + "t.cmp")))
            {
                // The size is written as 0 and the field count as 2. Strings go as an int length
                // followed by their chars, which are one byte each for ASCII under BinaryWriter's
                // default UTF-8. The row values follow row by row: ab,1 then bc,22.
                w.Write(0); w.Write(2);
                foreach (object o in new object[] { 6, "NAME", 4, "CODE", 2, "ab", "1", "bc", "22" })
                    if (o is int) w.Write((int)o); else { w.Write(((string)o).Length); w.Write(((string)o).ToCharArray()); }
            }
            Assert.True(new DBFAttrTable().extractCompressed(dir + "t.cmp", dir + "t.dbf"));
            byte[] tb = Bytes(dir + "t.dbf");
            Assert.Equal(0x1a, tb[tb.Length - 1]);   // the end-of-file byte is on disk once it returns
            DBFAttrTable t = new DBFAttrTable();
            Assert.True(t.Open("", dir + "t.dbf"));
            Assert.Equal("ab|1 bc|22", Row(t, 0, "NAME", "CODE") + " " + Row(t, 1, "NAME", "CODE"));
            t.Close();
        }

        [Fact]
        public void ShapefileIsLoadedIntoADatabaseRow()
        {
            string shp = TestSupport.CopyShapefile("roads"), db = Path.GetDirectoryName(shp) + "/gs.db";
            // a viewer holds the files open and lets others only read them, as read-only media would
            using (new FileStream(shp, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (new FileStream(Path.ChangeExtension(shp, ".shx"), FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Equal("", TestSupport.CloseModals(() => Assert.True(new ShapeLoader().LoadShapefile(shp, "Driver=SQLite3;Database=" + db, "roads"))));
            // The table gets a single row holding all three blobs. It includes an .sdx, though
            // only .shp, .shx and .dbf were copied.
            Assert.Equal("1", Sqlite(db, "select count(*) from roads where shp not null and shx not null and sdx not null"));
        }

        [Fact]
        public void RoadIsCutIntoTenMetrePiecesLabelledWithTheirChainages()
        {
            // road N1, 40 m from 1.000 km to 1.040 km, and N2, 19 m from 2.048 km to 2.067 km;
            // their tables are read through the ODBC data source gs_dbf
            string dir = TestSupport.NewFolder(), shp = dir + "lines.shp";
            ShapeVectorSource w = new ShapeVectorSource();
            // Shape type 3 is the shapefile polyline. The writer is given the already-open .shp
            // and .shx streams.
            Assert.True(w.Create(shp, 3, new FileStream(shp, FileMode.Create), new FileStream(dir + "lines.shx", FileMode.Create)));
            Feature road = new Feature(2);
            Geometry g = new Geometry(2, 2);
            g.AddCoordinate(new GSPoint(0, 0));
            g.AddCoordinate(new GSPoint(40, 0));
            road.Geometries.Add(g);
            Assert.True(w.appendFeature(road));
            road = new Feature(2);
            g = new Geometry(2, 2);
            g.AddCoordinate(new GSPoint(0, 10.5));
            g.AddCoordinate(new GSPoint(19, 10.5));
            road.Geometries.Add(g);
            Assert.True(w.appendFeature(road));
            w.Close();
            // The geometry lengths match the chainage spans: 40 units for 1.000–1.040 km and 19
            // units for 2.048–2.067 km. The second IRI row covers 2.04–2.07, wider than N2 itself.
            Sqlite(dir + "gs.db", "create table 'lines.dbf'(road text, fromkm real, tokm real); insert into 'lines.dbf' values('N1', 1, 1.04), ('N2', 2.048, 2.067);"
                + " create table 'iri.dbf'(road text, fromkm real, tokm real, iri real); insert into 'iri.dbf' values('N1+', 1, 1.04, 2.5), ('N2+', 2.04, 2.07, 3.5);");
            File.WriteAllText(dir + "odbc.ini", "[gs_dbf]\nDriver=SQLite3\nDatabase=" + dir + "gs.db\n");
            string ini = Environment.GetEnvironmentVariable("ODBCINI");
            // The old ODBCINI is kept so the finally below can restore it even if segmentation
            // throws.
            Environment.SetEnvironmentVariable("ODBCINI", dir + "odbc.ini");
            // the files are alike where the decimal separator is a comma
            try { TestSupport.InCulture("de-DE", () => new DynamicSegmentation(shp, "road", dir + "iri.dbf", "road", "fromkm", "tokm", "iri", dir + "iri.mif")); }
            finally { Environment.SetEnvironmentVariable("ODBCINI", ini); }
            // N2's first piece runs to the next 10 m mark and its last to the end chainage
            Assert.Equal(new[] { "\"N1+\",1,1.01,2.5", "\"N1+\",1.01,1.02,2.5", "\"N1+\",1.02,1.03,2.5", "\"N1+\",1.03,1.04,2.5",
                "\"N2+\",2.048,2.05,3.5", "\"N2+\",2.05,2.06,3.5", "\"N2+\",2.06,2.067,3.5" }, File.ReadAllLines(dir + "iri.mid"));
            string mif = File.ReadAllText(dir + "iri.mif");
            // Cuts in map units follow the chainage. For N2, the 2.050 mark is 2 m past 2.048, so
            // the first cut falls at x=2, 2.060 falls at x=12, and the end chainage 2.067 falls at
            // x=19.
            Assert.EndsWith("PLINE 2\n0 0\n10 0\nPLINE 2\n10 0\n20 0\nPLINE 2\n20 0\n30 0\nPLINE 2\n30 0\n40 0\n"
                + "PLINE 2\n0 10.5\n2 10.5\nPLINE 2\n2 10.5\n12 10.5\nPLINE 2\n12 10.5\n19 10.5\n", mif);
        }

        [Fact]
        public void OdbcAndAccessTablesReadRowsByNameAndIndexAndCreateIndexes()
        {
            string db = TestSupport.NewFolder() + "attr.db";
            Sqlite(db, "create table towns(idfeature integer, name text); insert into towns values(2, 'Durban'), (1, 'Cape Town');");
            ODBCAttrTable odbc = new ODBCAttrTable();
            // Both tables open the same SQLite file: one through an ODBC connection string, the
            // other through the Jet string from TestSupport.
            Assert.True(odbc.Open("Driver=SQLite3;Database=" + db, "towns"));
            AccessAttrTable jet = new AccessAttrTable();
            Assert.True(jet.Open(TestSupport.JetString(db), "towns"));
            Assert.Equal(2, odbc.RecordCount());
            // ODBC keeps the table's order, Access orders by idfeature; labels and themes read by field index
            Assert.Equal("Durban|2", Row(odbc, 0, "name", "idfeature"));
            // getFieldIndex matches the upper-case "NAME" to the column named name.
            Assert.Equal("Durban", odbc.getFieldValue(odbc.getFieldIndex("NAME")));
            Assert.Equal("Cape Town|1", Row(jet, 0, "name", "idfeature"));
            Assert.Equal("Cape Town", jet.getFieldValue(jet.getFieldIndex("NAME")));
            Assert.True(odbc.createIndex("name", "ix_name"));
            Assert.True(jet.createIndex("idfeature", "ix_id"));
            // Each createIndex leaves a named index in the shared file; the query lists the names
            // sorted.
            Assert.Equal("ix_id ix_name", Sqlite(db, "select group_concat(name, ' ') from (select name from sqlite_master where type='index' order by name)"));
        }
    }
}
