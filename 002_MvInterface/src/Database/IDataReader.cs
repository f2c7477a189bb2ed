/*
 * Contract for reading query results row by row, with field values reached by position or by field
 * name, plus the field count, the field names and an EOF flag.
 */
namespace LorleRen.MiriRex.MvInterface.Database
{
    public interface IDataReader 
    {
        int FieldCount
        {
            get;
        }

        bool Read();

        void Close();

        object this[int fieldIndex]
        {
            get;
        }

        object this[string fieldName]
        {
            get;
        }
        
        string[] FieldNames
        {
            get;
        }

        bool EOF
        {
            get;
        }
    }
}
