/*
 * Reads and writes an int as four raw bytes in BitConverter's machine byte order. For example, 258
 * becomes 02 01 00 00 on little-endian hardware.
 */
using System;
using System.Text;
using System.IO;
using LorleRen.MiriRex.MvInterface.Database;

namespace LorleRen.MiriRex.Core.License.Types
{
  class RawInteger
  {
    public static int DeSerialize(Stream stream)
    {
      int value;
      byte[] buffer = new byte[4];
      stream.Read(buffer, 0, 4);
      value = BitConverter.ToInt32(buffer, 0);
      return value;
    }

    public static void Serialize(Stream stream, object value)
    {
      // Convert.ToInt32 accepts any convertible value, such as the string "42"; a null value
      // writes 0.
      byte[] buffer = BitConverter.GetBytes(Convert.ToInt32(value));
      stream.Write(buffer, 0, 4);
    }


  }
}
