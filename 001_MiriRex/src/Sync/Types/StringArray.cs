/*
 * Encodes a nullable array of strings for sync streams. A two-byte count in BitConverter order
 * comes first, with -1 (FF FF) meaning null, followed by each element in its own encoding.
 * DeSerialize reads the count and then builds each element from the stream in the same order.
 */
using System;
using System.Text;
using System.IO;

namespace LorleRen.MiriRex.Sync.Types
{
  class StringArray : IType
  {
    #region IType Members

    public static string GetSQLTypeName(int length, int fracDigits)
    {
      throw new System.Exception("The method or operation is not implemented.");
    }

    public bool IsNull
    {
      get { return isNull; }
    }

    private bool isNull = false;

    private String[] value;

    public void Serialize(System.IO.Stream stream)
    {
      if (isNull)
      {
        // Both bytes are 255, so the marker reads back as Int16 -1 in either byte order.
        stream.Write(new byte[] { 255, 255 }, 0, 2); 
        return;
      }

      // The count is cast to Int16, so three elements give 03 00 on little-endian hardware. Counts
      // above 32767 wrap to negative values, for example 40000 becomes -25536.
      byte[] lengthBytes = BitConverter.GetBytes((Int16)value.Length);
      stream.Write(lengthBytes, 0, 2);
      // Write elements
      for (int i = 0; i < value.Length; i++)
      {
        value[i].Serialize(stream);
      }
    }

    public void DeSerialize(System.IO.Stream stream)
    {
      byte[] lengthBytes = new byte[2];
      stream.ReadFully(lengthBytes, 0, 2);
      Int16 length = BitConverter.ToInt16(lengthBytes, 0);

      // Any negative count other than -1 makes the array allocation below throw OverflowException.
      if (length == -1)
      {
        isNull = true;
        return;
      }

      isNull = false;
      value = new String[length];
      for (int i = 0; i < length; i++)
      {
        // Elements are read by the String constructor that takes the stream, one after another,
        // matching the order Serialize wrote them.
        value[i] = new String(stream);
      }
    }

    public void SetValue(object value)
    {
    }

    public string AsSQLValue
    {
      get
      {
        throw new System.Exception("The method or operation is not implemented.");
      }
    }

    #endregion
  }
}
