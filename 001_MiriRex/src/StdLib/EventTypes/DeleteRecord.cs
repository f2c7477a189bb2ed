/*
 * Declares an empty class holding only a public parameterless constructor.
 */
namespace LorleRen.MiriRex.StdLib.EventTypes
{
    class DeleteRecord
    {
        public DeleteRecord() { }	
    }
}
