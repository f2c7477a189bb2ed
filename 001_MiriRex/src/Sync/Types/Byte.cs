/*
 * Writes and reads a nullable byte behind a flag byte, so a value takes two bytes on the stream
 * and null takes one.
 */
using System;
using System.IO;

namespace LorleRen.MiriRex.Sync.Types
{
    /// <summary>
    /// Nullable byte: flag byte (1 = value, 255 = null) followed by the byte.
    /// </summary>
    class Byte
    {
        public static void Serialize(Stream stream, object value)
        {
            if (value == null || value == DBNull.Value)
            {
                stream.WriteByte(255);
            }
            else
            {
                stream.WriteByte(1);
                // Convert.ToByte throws OverflowException for numbers outside 0 to 255 instead of
                // truncating them.
                stream.WriteByte(Convert.ToByte(value));
            }
        }

        public static byte? StaticDeSerializer(Stream stream)
        {
            switch (stream.ReadByte())
            {
                case 1:
                    return (byte)stream.ReadByte();
                case 255:
                    return null;
                default:
                    // Any other flag, including -1 at the end of the stream, is a protocol error.
                    throw new ProtocolException("Not a valid byte value.");
            }
        }
    }
}
