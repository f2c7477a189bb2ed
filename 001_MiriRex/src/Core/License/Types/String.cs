/*
 * Writes a string as a two-byte length prefix followed by its UTF-8 bytes, and reads that layout
 * back; null is written as the bytes 255, 255, which read back as length -1 and return null.
 */
using System.IO;
using System.Text;

namespace LorleRen.MiriRex.Core.License.Types
{
    class String
    {
        public static void Serialize(Stream stream, object value)
        {
            // Bytok a sztringenkent
            if (value == null)
            {
                stream.Write(new byte[2] { 255, 255 }, 0, 2);
                return;
            }
            byte[] tmp = UTF8Encoding.UTF8.GetBytes(value.ToString());

            // Bytetömb hossza
            byte[] tmplen = System.BitConverter.GetBytes((short)tmp.Length);

            stream.Write(tmplen, 0, 2);
            stream.Write(tmp, 0, tmp.Length);
        }

        public static string DeSerialize(Stream stream)
        {
            byte[] tmplen = new byte[2];
            stream.Read(tmplen, 0, 2);

            // BitConverter writes and reads the prefix in the machine's byte order.
            short len = System.BitConverter.ToInt16(tmplen, 0);

            if (len == -1)
                return null;

            byte[] tmp = new byte[len];
            stream.Read(tmp, 0, len);

            return UTF8Encoding.UTF8.GetString(tmp, 0, len);
        }
    }
}
