/*
 * Narrows the LongByteArray length prefix to two bytes for varbinary columns, reusing its body and
 * null handling.
 */
using System;
using System.IO;

namespace LorleRen.MiriRex.Sync.Types
{
    /// <summary>
    /// Binary value of limited length: UInt16 length (FFFF = null) followed by the bytes.
    /// </summary>
    class VarBinary : LongByteArray
    {
        public static new string GetSQLTypeName(int length, int fracDigits)
        {
            // Lengths from 1 to 8000 give varbinary(n); anything else falls back to image.
            if (length <= 0 || length > 8000)
                return "image";
            return "varbinary(" + length + ")";
        }

        public VarBinary()
        {
        }

        protected override void WriteLength(Stream stream, int length)
        {
            // Casting -1 to short gives the bytes FF FF, the null marker that ReadLength turns
            // back into -1.
            stream.Write(BitConverter.GetBytes((short)length), 0, 2);
        }

        protected override int ReadLength(Stream stream)
        {
            byte[] buffer = new byte[2];
            stream.ReadFully(buffer, 0, 2);
            // The length is read as unsigned, so lengths up to 65534 are accepted on input.
            int length = BitConverter.ToUInt16(buffer, 0);
            return length == 0xFFFF ? -1 : length;
        }
    }
}
