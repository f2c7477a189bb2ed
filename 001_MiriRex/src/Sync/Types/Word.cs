/*
 * Encodes a nullable unsigned 16-bit value for sync streams. A value is written as marker byte 1
 * followed by two bytes in BitConverter order, so 513 becomes 01 01 02 on little-endian hardware.
 * Null is written as the single byte 255.
 */
using System;
using System.Text;
using System.IO;

namespace LorleRen.MiriRex.Sync.Types
{
  class Word : IType
  {
    private bool isNull;
    private ushort value;

    public static string GetSQLTypeName(int length, int fracDigits)
    {
      throw new System.Exception("The method or operation is not implemented.");
    }

    #region IType Members

    public bool IsNull
    {
      get { return isNull; }
    }

    public void Serialize(System.IO.Stream stream)
    {
      if (isNull)
      {
        stream.WriteByte(255);
        return;
      }
      stream.WriteByte(1);
      byte[] buffer = BitConverter.GetBytes(value);
      stream.Write(buffer, 0, 2);
    }

    public void DeSerialize(System.IO.Stream stream)
    {
      // An end-of-stream -1 or any marker other than 1 or 255 reaches the ProtocolException below.
      int nullbyte = stream.ReadByte();
      if (nullbyte == 1)
      {
        isNull = false;
        byte[] buffer = new byte[2];
        stream.ReadFully(buffer, 0, 2);
        value = BitConverter.ToUInt16(buffer, 0);
        return;
      }
      else if (nullbyte == 255)
      {
        isNull = true;
        return;
      }
      throw new ProtocolException("Not a valid word value.");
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
