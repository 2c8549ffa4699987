/*
 * Keeps a sorted index of string keys in a file: a 4-byte record count, then fixed-size records
 * laid out by DBFIndexRecord. A new key always goes into the next free slot, and sort order lives
 * in each record's 1-based Position and in next and previous links that hold slot numbers. Create
 * must run first, because it makes the file and the reader and writer that the file-reading
 * methods use. addIndexRecord finds the insert position by binary search over positions and maps
 * each position to a slot by walking the links.
 */
using System;
using System.IO;
using GarsaLix;

namespace valneza
{
    public class DBFIndexFile
    {
        private FileStream indexStream;
        private BinaryWriter indexWriter;
        private BinaryReader indexReader;
        private int keySize = 0;

        public DBFIndexFile()
        {
        }
        public bool Open(string indexfile, int keysize)
        {
            try
            {

                keySize = keysize;
                return true;
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("DBFIndexFile.Open", ex, "");
                return false;
            }
        }
        public bool Create(string indexfile, string fieldname, int keysize)
        {
            try
            {
                keySize = keysize;

                // FileMode.Create empties any existing file, so the index starts with a count of
                // zero and no records.
                indexStream = new FileStream(indexfile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                indexWriter = new BinaryWriter(indexStream);
                indexReader = new BinaryReader(indexStream);

                int recordcount = 0;

                indexWriter.Write(recordcount);

                return true;
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("DBFIndexFile.Create", ex, "");
                return false;
            }
        }

        /// <summary>
        /// Returns the 1-based sort position a new key should take, or -1 on a read error; a key
        /// equal to a stored one is placed after it, because only a stored key that sorts after the
        /// value pushes the value forward.
        /// </summary>
        private int seekIndex(string value)
        {
            try
            {
                indexReader.BaseStream.Seek(0, SeekOrigin.Begin);
                int recordcount = indexReader.ReadInt32();

                if (recordcount == 0)
                    return 1;

                DBFIndexRecord rec = new DBFIndexRecord(keySize);

                if (recordcount == 1)
                {
                    // only 1 record so it has to be inserted either before or after it
                    rec.Read(indexReader, 1);

                    if (rec.Compare(value) > 0)
                        return 1;

                    return 2;
                }


                // Found on the list between 2 existing recods so binary chop the list
                return getBinaryPosition(recordcount, value);

            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("DBFIndexFile.seekIndex", ex, value);
                return -1;
            }


        }

        /// <summary>
        /// Narrows the position range lw..up by comparing the middle key and stops once the bounds
        /// are adjacent. With keys A, C, E, G and value D, current 2 (C) moves lw to 2, current 3
        /// (E) moves up to 3, and the adjacent check returns 3. Every pass re-reads all three
        /// records through getRecNo's link walk.
        /// </summary>
        private int getBinaryPosition(int n, string value)
        {
            DBFIndexRecord lwRec = new DBFIndexRecord(keySize);
            DBFIndexRecord upRec = new DBFIndexRecord(keySize);
            DBFIndexRecord currec = new DBFIndexRecord(keySize);
            int lw = 1;
            int up = n;

            while (true)
            {
                int current = (lw + up) / 2;

                lwRec.Read(indexReader, getRecNo(lw));
                upRec.Read(indexReader, getRecNo(up));
                currec.Read(indexReader, getRecNo(current));

                if (up == lw)
                {
                    if (upRec.Compare(value) < 0)
                        return up + 1;
                    return up;
                }
                // Adjacent bounds: the value goes before the first of them whose key sorts after it.
                if (lw + 1 == up)
                {
                    if (lwRec.Compare(value) > 0)
                        return lw;
                    if (upRec.Compare(value) > 0)
                        return up;
                    return up + 1;
                }
                if (currec.Compare(value) > 0)
                    up = current;
                else
                    lw = current;
            }
        }


        private void Insert(int inpos, int n, string value)
        {
            DBFIndexRecord newrec = new DBFIndexRecord(keySize);

            newrec.setValue(value);

            DBFIndexRecord rec = new DBFIndexRecord(keySize);

            if (inpos == -1)
            {
                newrec.previousRecord = -1;
                newrec.nextRecord = -1;
                newrec.Write(indexWriter, n);
                return;
            }

            if (inpos == n)
            {
                newrec.nextRecord = -1;
                newrec.previousRecord = n - 1;
                newrec.Write(indexWriter, n);
                return;
            }

            rec.Read(indexReader, inpos);

            newrec.nextRecord = inpos;
            newrec.previousRecord = rec.previousRecord;

            newrec.Write(indexWriter, n);

            rec.previousRecord = n;

            rec.Write(indexWriter, inpos);
        }
        /// <summary>
        /// Maps a sort position to its slot by starting at slot 1, then following nextRecord while
        /// the slot's position is lower than the target and previousRecord while it is higher. A
        /// walk that reaches a link of -1 fails to read and returns -1, which is how positions 0
        /// and n + 1 report that there is no neighbour.
        /// </summary>
        private int getRecNo(int position)
        {
            try
            {
                DBFIndexRecord rec = new DBFIndexRecord(keySize);

                indexReader.BaseStream.Seek(0, SeekOrigin.Begin);
                int recordcount = indexReader.ReadInt32();

                if (recordcount == 0)
                    return 1;

                int currec = 1;

                while (true)
                {
                    if (!rec.Read(indexReader, currec))
                        return -1;

                    if (rec.Position == position)
                        return currec;

                    if (rec.Position < position)
                        currec = rec.nextRecord;
                    else
                        currec = rec.previousRecord;
                }


            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// The count is raised on disk before the record is written, and the new record always goes
        /// into the last slot. Records at or after its position move up one, and its neighbours are
        /// linked to it.
        /// </summary>
        public bool addIndexRecord(int rn, string value)
        {
            try
            {
                indexReader.BaseStream.Seek(0, SeekOrigin.Begin);
                // The count is read before seekIndex runs, because seekIndex reads the count from
                // disk itself and must still see the old value.
                int recordcount = indexReader.ReadInt32() + 1;

                int insertRec = seekIndex(value);


                indexWriter.Seek(0, SeekOrigin.Begin);
                indexWriter.Write(recordcount);
                // The writer is flushed before the lookups below read through the same stream.
                indexWriter.Flush();

                DBFIndexRecord rec = new DBFIndexRecord(keySize);

                rec.setValue(value);
                rec.Position = insertRec;
                // The neighbours are found before any position shifts, so they are the slots now
                // at insertRec - 1 and insertRec. For the first key, slot 1 is not on disk yet, so
                // both lookups fail and give -1.
                rec.previousRecord = this.getRecNo(insertRec - 1);
                rec.nextRecord = this.getRecNo(insertRec);

                DBFIndexRecord other = new DBFIndexRecord(keySize);
                // Worked case: slot 1 holds 'B' at position 1 and slot 2 holds 'D' at position 2,
                // and 'C' is added. insertRec is 2, so slot 1 keeps position 1 and links next to
                // 3, slot 2 moves to position 3 and links back to 3, and the new slot 3 gets
                // position 2.
                for (int i = 1; i < recordcount; i++)
                {
                    other.Read(indexReader, i);
                    if (other.Position >= insertRec)
                        other.Position++;
                    if (i == rec.previousRecord)
                        other.nextRecord = recordcount;
                    if (i == rec.nextRecord)
                        other.previousRecord = recordcount;
                    other.Write(indexWriter, i);
                }

                rec.Write(indexWriter, recordcount);
                indexWriter.Flush();

                return true;
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("DBFIndexFile.addIndexRecord", ex, "");
                return false;
            }
        }
    }
}
