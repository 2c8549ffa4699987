/*
 * Abstract contract for an attribute table store: open or create a named table, close it, count
 * records and fields, name and type fields, and read values by record.
 */
namespace valneza
{
    public abstract class AbstractAttrSource
    {
        public abstract bool Open(string connection, string table);
        public abstract bool Create(string connection, string table);
        public abstract void Close();
        public abstract int RecordCount();
        public abstract int FieldCount();
        public abstract string FieldNames(int index);
        public abstract string FieldTypes(int index);
        public abstract bool gotoRecord(int rn);
        public abstract string FieldValue(int rn,string field);
    }
}
