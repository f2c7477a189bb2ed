/*
 * Wraps one byte for sync streams. It is written as exactly one byte with no null marker, and
 * IsNull is always false. The stream constructor reads the value immediately.
 */
using System;
using System.IO;

namespace LorleRen.MiriRex.Sync.Types
{
  class RawByte : IType
  {
    private byte value;

    public static string GetSQLTypeName(int length, int fracDigits)
    {
      throw new System.Exception("The method or operation is not implemented.");
    }


    public static void Serialize(Stream stream, object value)
    {
      // Convert.ToByte throws OverflowException for values outside 0 to 255, such as 256.
      stream.WriteByte(Convert.ToByte(value));
    }

    /// <summary>
    /// At end of stream ReadByte returns -1, which the cast turns into 255, so an exhausted stream
    /// reads like a 255 byte. The instance DeSerialize behaves the same way.
    /// </summary>
    public static byte StaticDeSerializer(Stream stream)
    {
      return (byte)stream.ReadByte();
    }
    public RawByte(byte value)
    {
      this.value = value;
    }

    public RawByte(Stream stream)
    {
      DeSerialize(stream);
    }
    public byte AsByte
    {
      get
      {
        return value;
      }
    }

    #region IType Members

    public bool IsNull
    {
      get
      {
        return false;
      }
    }

    public void Serialize(Stream stream)
    {
      // Delegates to the static writer, so both paths produce the same single byte.
      Serialize(stream, this.value);
    }

    public void DeSerialize(Stream stream)
    {
      value = (byte)stream.ReadByte();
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
