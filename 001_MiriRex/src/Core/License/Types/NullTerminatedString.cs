using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LorleRen.MiriRex.Core.License.Types
{
    /// <summary>
    /// UTF-8 text ended by the two bytes C0 80 (a NUL character in the form that can't occur inside the text),
    /// the terminator the sync client also writes after its error file.
    /// </summary>
    class NullTerminatedString
    {
        public static void Serialize(Stream stream, string value)
        {
            byte[] tmp = UTF8Encoding.UTF8.GetBytes(value ?? "");
            stream.Write(tmp, 0, tmp.Length);
            stream.Write(new byte[2] { 0xC0, 0x80 }, 0, 2);
        }

        public static string DeSerialize(Stream stream)
        {
            List<byte> tmp = new List<byte>();
            int ch;
            while ((ch = stream.ReadByte()) >= 0)
            {
                if (ch == 0x80 && tmp.Count > 0 && tmp[tmp.Count - 1] == 0xC0)
                {
                    tmp.RemoveAt(tmp.Count - 1);
                    break;
                }
                tmp.Add((byte)ch);
            }
            return UTF8Encoding.UTF8.GetString(tmp.ToArray(), 0, tmp.Count);
        }
    }
}
