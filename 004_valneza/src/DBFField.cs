/*
 * Describes one column of a .dbf table: it reads and writes the column's header descriptor, 32
 * bytes when the characters are single-byte, and reads or writes one value of that column as
 * fixed-width, space-padded text.
 */
using System;
using System.IO;
using GarsaLix;

namespace valneza
{
    /// <summary>
    /// <p>
    /// The DBFField class stores a description of the attribute column . 
    /// the methods loadFromStream and saveToStream read and write, respectively, a 
    /// binary description of the .dbf field header
    /// </p>
    /// <p>
    /// Created 08/22/2002
    /// </p>
    /// @version 1.0
    /// </summary>
    public class DBFField
    {
        /// <summary>
        /// Name bytes, padded with NUL characters up to 11.
        /// </summary>
        public char[] name = new char[11];
        /// <summary>
        /// Only element 0 is written by saveToStream or tested by writeValue.
        /// </summary>
        public char[] fieldType = new char[5];
        public byte fieldLength = 0;
        public byte decimalCount = 0;
        public char[] dummy = new char[14];
        public string Value = "";
        public int fieldIndex = 0;

        public DBFField()
        {
            ;
        }
        /// <summary>
        /// Reads, in this order, 11 name characters, 5 type characters, the length byte, the
        /// decimal byte and 14 filler characters; the reader's encoding decides how many bytes each
        /// character takes.
        /// </summary>
        public bool loadFromStream(BinaryReader br)
        {
            try
            {
                for (int i = 0; i < 11; i++)
                    name[i] = br.ReadChar();

                for (int i = 0; i < 5; i++)
                    fieldType[i] = br.ReadChar();

                fieldLength = br.ReadByte();
                decimalCount = br.ReadByte();
                for (int i = 0; i < 14; i++)
                    dummy[i] = br.ReadChar();
                return true;
            }
            catch (Exception err)
            {
                GARLERALogger.LogError("DBFField.loadFromStream", err, "");
                return false;
            }
        }
        public string FieldName
        {
            get
            {
                string fieldName = "";
                // NUL padding is skipped, so "NAME" followed by seven NULs gives "NAME".
                for (int i = 0; i < 11; i++)
                {
                    if (name[i] != 0)
                        fieldName += name[i];
                }
                return fieldName;
            }
            set
            {
                for (int i = 0; i < 11 && i < value.Length; i++)
                    name[i] = value[i];
            }
        }
        public bool saveToStream(BinaryWriter bw)
        {
            try
            {
                int i = 0;
                for (i = 0; i < 11; i++)
                    bw.Write(name[i]);                

                // Only the first type character is written, followed by four zero bytes; together
                // with the 14 zero bytes below, this keeps the layout that loadFromStream reads.
                bw.Write(fieldType[0]);
                byte ff = 0;
                for (int j = 0; j < 4; j++)
                    bw.Write(ff);

                bw.Write(fieldLength);
                bw.Write(decimalCount);
                for (i = 0; i < 14; i++)
                {
                    bw.Write(ff);
                }
                return true;
            }
            catch (Exception err)
            {
                GARLERALogger.LogError("DBFHeader.saveToStream", err, "");
                return false;
            }
        }
        /// <summary>
        /// Reads exactly fieldLength characters and trims them, which removes the padding that
        /// writeValue adds.
        /// </summary>
        public bool readValue(BinaryReader br)
        {
            try
            {
                Value = new String(br.ReadChars(fieldLength)).Trim();
                return true;
            }
            catch (Exception err)
            {
                GARLERALogger.LogError("DBFField.readValue", err, "");
                return false;
            }
        }
        /// <summary>
        /// Writes exactly fieldLength characters, cutting longer values. Type 'C' is left-aligned
        /// with trailing spaces and every other type is right-aligned with leading spaces; for a
        /// length of 5 and the value "42", 'N' gives "   42" and 'C' gives "42   ".
        /// </summary>
        public bool writeValue(BinaryWriter bw)
        {
            try
            {
                int n;
                if (Value.Length > fieldLength)
                    n = fieldLength;
                else
                    n = Value.Length;

                if (fieldType[0] != 'C')
                {
                    for (int i = n; i < fieldLength; i++)
                        bw.Write(' ');
                }

                for (int i = 0; i < n; i++)
                    bw.Write(Value[i]);

                if (fieldType[0] == 'C')
                {
                    for (int i = n; i < fieldLength; i++)
                        bw.Write(' ');
                }
                bw.Flush();
                return true;
            }
            catch (Exception err)
            {
                GARLERALogger.LogError("DBFField.writeValue", err, "");
                return false;
            }
        }
    }
}
