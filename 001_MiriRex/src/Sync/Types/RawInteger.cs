/*
 * Reads and writes a 32-bit integer as four raw bytes in BitConverter's machine byte order, with
 * no null marker. The static methods convert values passed in directly, while an instance reads
 * its value from the stream in its constructor and writes it back the same way.
 */
using System;

using System.Text;
using System.IO;

namespace LorleRen.MiriRex.Sync.Types
{
    class RawInteger: IType
    {
        private const int INT_LENGTH = 4;

        /// <summary>
        /// This buffer is shared by every StaticDeSerializer call; the instance DeSerialize
        /// allocates its own.
        /// </summary>
        private static byte[] data = new byte[INT_LENGTH];

        private Int32 value;

        public static string GetSQLTypeName(int length, int fracDigits)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public static Int32 StaticDeSerializer(Stream stream)
        {
            // Exactly four bytes are read into the shared buffer before converting them.
            stream.ReadFully(data, 0, INT_LENGTH);
            return BitConverter.ToInt32(data, 0);
        }

        public static void Serialize(Stream stream, Object value)
        {
            // Convert.ToInt32 accepts values such as the string 42 or a long, and throws
            // OverflowException for values outside the Int32 range; on a little-endian machine, 1
            // is written as 01 00 00 00.
            byte[] buffer = BitConverter.GetBytes(Convert.ToInt32(value));
            stream.Write(buffer, 0, INT_LENGTH);
        }


        public RawInteger(Stream stream)
        {
            this.DeSerialize(stream);
        }

        public Int32 ToInt
        {
            get
            {
                return value;
            }
        }

        public bool IsNull { get { return false; } }

        public void Serialize(Stream stream)
        {
            RawInteger.Serialize(stream, value);
        }

        public void DeSerialize(Stream stream)
        {
            byte[] buffer = new byte[INT_LENGTH];
            stream.ReadFully(buffer, 0, INT_LENGTH);
            value = BitConverter.ToInt32(buffer, 0);
        }


        public void SetValue(object value)
        {
            
        }

        public string AsSQLValue
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }
    }
}
