/*
 * Reads and writes the header of a dBASE-style table: a 32-byte fixed block, 32 bytes per field
 * descriptor, then a terminator byte of 13. clearFields and addField build a header for a new
 * table and keep headerSize and recordSize in step with the fields, and saveToStream writes that
 * header at the start of the stream. loadFromStream rebuilds the field list from a file, and
 * Fields finds a descriptor by position or by name.
 */
using System;
using System.Collections;
using System.IO;
using GarsaLix;

namespace valneza
{
    public class DBFHeader
    {
        private ArrayList fieldList;

        public char[] version = new char[4];
        public int recordCount = 0;
        public short headerSize = 33;
        public short recordSize = 0;
        public short fieldCount = 0;
        public char[] dummy = new char[18]; // Pads the header to a total of 32 bytes


        public DBFHeader()
        {
            fieldList = new ArrayList();
        }
        public void clearFields()
        {
            fieldCount = 0;
            fieldList.Clear();
            headerSize = 33;
            // Starts at 1 rather than 0, so each record holds one byte beyond the combined field
            // lengths.
            recordSize = 1;
            recordCount = 0;
            version[0] = (char)3;
            version[1] = (char)108;
            version[2] = (char)5;
            version[3] = (char)26;


        }

        public void addField(DBFField f)
        {

            // After clearFields, adding fields of length 10 and 5 gives headerSize 33 + 64 = 97
            // and recordSize 1 + 15 = 16.
            fieldCount++;
            fieldList.Add(f);
            // Add the size of the field to the header size
            headerSize += 32;

            recordSize += f.fieldLength;
        }

        public bool loadFromStream(BinaryReader br)
        {
            try
            {

                for (int loop = 0; loop < 4; loop++)
                {
                    version[loop] = br.ReadChar();
                }

                recordCount = br.ReadInt32();
                // Now read the header size
                headerSize = br.ReadInt16();
                // Read the record size
                recordSize = br.ReadInt16();
                // Read the field count
                fieldCount = br.ReadInt16();

                // The stored count is replaced by one derived from headerSize, and integer
                // division drops the terminator byte: 97 gives (97 - 32) / 32 = 2.
                fieldCount = (short)((headerSize - 32) / 32);

                for (int loop = 0; loop < 18; loop++)
                {
                    dummy[loop] = br.ReadChar();
                }

                fieldList.Clear();
                // Now read each of the field definitions

                for (int loop = 0; loop < fieldCount; loop++)
                {
                    DBFField thefield = new DBFField();

                    thefield.fieldIndex = loop;

                    // The field joins the list before it loads, so a failure part way leaves it in
                    // the list while the method returns false.
                    fieldList.Add(thefield);
                    thefield.loadFromStream(br);
                }

                return true;
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("DBFHeader.loadFromStream", ex, "");
                return false;
            }
        }
        public bool saveToStream(BinaryWriter bw)
        {
            try
            {
                bw.BaseStream.Seek(0, SeekOrigin.Begin);

                for (int loop = 0; loop < 4; loop++)
                {
                    bw.Write(version[loop]);
                }
                bw.Write(recordCount);

                // headerSize and recordSize are written as two bytes each, in BitConverter's byte
                // order, which follows the host machine.
                byte[] bytes = BitConverter.GetBytes(headerSize);

                bw.Write(bytes[0]);
                bw.Write(bytes[1]);

                bytes = BitConverter.GetBytes(recordSize);
                bw.Write(bytes[0]);
                bw.Write(bytes[1]);
                // fieldCount goes out twice, two bytes each time, and only 16 pad chars follow, so
                // the fixed block stays 32 bytes as long as each char encodes to one byte.
                bw.Write(fieldCount);
                bytes = BitConverter.GetBytes(fieldCount);
                bw.Write(bytes[0]);
                bw.Write(bytes[1]);

                for (int loop = 0; loop < 16; loop++)
                {
                    bw.Write(dummy[loop]);
                }

                for (int loop = 0; loop < fieldCount; loop++)
                {
                    ((DBFField)fieldList[loop]).saveToStream(bw);
                }
                byte end = 13;

                bw.Write(end);

                bw.BaseStream.Flush();

                return true;
            }
            catch (Exception ex)
            {
                GARLERALogger.LogError("DBFHeader.saveToStream", ex, "");
                return false;
            }
        }

        public DBFField Fields(int index)
        {
            return (DBFField)fieldList[index];
        }

        public DBFField Fields(string field)
        {

            for (int loop = 0; loop < fieldCount; loop++)
            {
                string name = "";
                // Each name is read as 11 chars with NUL turned into a space, then trimmed and
                // lower-cased, so "ROAD" padded with NULs matches "road"; the first match wins and
                // null means none matched.
                for (int loop2 = 0; loop2 < 11; loop2++)
                {
                    char ch = ((DBFField)fieldList[loop]).name[loop2];
                    if (ch != 0)
                        name += ch;
                    else
                        name += ' ';
                }

                if (name.Trim().ToLower().CompareTo(field.ToLower()) == 0)
                    return (DBFField)fieldList[loop];
            }
            return null;
        }
    }
}
