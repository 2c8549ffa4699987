using System;
using System.Text;
using System.IO;

namespace valneza
{
    /// <summary>
    /// One index record on disk: position, next and previous as 4-byte ints, then the key chars.
    /// </summary>
    public class DBFIndexRecord
    {
        public char[] indexValue;

        private int recordSize;
        public int nextRecord = -1;
        public int previousRecord = -1;
        public int Position = -1;

        public DBFIndexRecord(int size)
        {
            recordSize = 12 + size;
            indexValue = new char[size];
        }

        /// <summary>
        /// Replaces the key array with exactly the key size: a shorter value is padded with '\0',
        /// as unwritten key chars read back, and a longer one is cut.
        /// </summary>
        public void setValue(string value)
        {
            indexValue = value.PadRight(recordSize - 12, '\0').ToCharArray(0, recordSize - 12);
        }
        public bool Read(BinaryReader br, int rn)
        {
            try
            {
                // Skips the 4-byte count header. Record numbers start at 1.
                int pos = 4 + ((rn - 1) * recordSize);
                br.BaseStream.Seek(pos, SeekOrigin.Begin);
                Position = br.ReadInt32();
                nextRecord = br.ReadInt32();
                previousRecord = br.ReadInt32();
                indexValue = br.ReadChars(recordSize - 12);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Ordinal-style CompareTo on the stored chars, including any padding. The result is
        /// positive when the stored key sorts after key.
        /// </summary>
        public int Compare(string key)
        {
            System.Text.StringBuilder sb = new StringBuilder();

            sb.Append(indexValue);

            return sb.ToString().CompareTo(key);
        }

        public bool Write(BinaryWriter bw, int rn)
        {
            try
            {
                int pos = 4 + ((rn - 1) * recordSize);
                bw.Seek(pos, SeekOrigin.Begin);
                bw.Write(Position);
                bw.Write(nextRecord);
                bw.Write(previousRecord);
                bw.Write(indexValue);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
