/*
 * Holds a binary or text column as a byte array and moves it over the stream behind a length
 * prefix, where -1 marks null and zero marks an empty array. Serialize and DeSerialize go through
 * the virtual WriteLength and ReadLength. A subclass can therefore change only the width of the
 * prefix while the body handling stays shared. SetValue turns values that are not byte arrays into
 * UTF-8 text bytes, and AsSQLValue renders a hexadecimal literal.
 */
using System;
using System.IO;
using System.Text;

namespace LorleRen.MiriRex.Sync.Types
{
    /// <summary>
    /// Large binary or character value (BLOB, BINARY, CLOB): Int32 length (-1 = null) followed by the bytes.
    /// </summary>
    class LongByteArray : IType
    {
        public static string GetSQLTypeName(int length, int fracDigits)
        {
            return "image";
        }

        public LongByteArray()
        {
        }

        public byte[] AsBytes
        {
            get { return value; }
        }

        public bool IsNull { get { return value == null; } }

        protected virtual void WriteLength(Stream stream, int length)
        {
            // BitConverter writes in the machine's byte order; on a little-endian machine a length
            // of 300 goes out as 2C 01 00 00.
            stream.Write(BitConverter.GetBytes(length), 0, 4);
        }

        protected virtual int ReadLength(Stream stream)
        {
            byte[] buffer = new byte[4];
            stream.ReadFully(buffer, 0, 4);
            return BitConverter.ToInt32(buffer, 0);
        }

        public void Serialize(Stream stream)
        {
            if (value == null)
            {
                WriteLength(stream, -1);
                return;
            }
            WriteLength(stream, value.Length);
            stream.Write(value, 0, value.Length);
        }

        public void DeSerialize(Stream stream)
        {
            int length = ReadLength(stream);
            if (length < 0)
            {
                value = null;
                return;
            }
            // A length of zero gives an empty array rather than null, so empty and null stay
            // distinct after a round trip.
            value = new byte[length];
            stream.ReadFully(value, 0, length);
        }

        public void SetValue(object value)
        {
            // DBNull counts as null. A byte[] is kept as the same reference, not copied, so later
            // changes by the caller show through. Anything else becomes the UTF-8 bytes of its
            // ToString.
            if (value == null || value == DBNull.Value)
                this.value = null;
            else if (value is byte[])
                this.value = (byte[])value;
            else
                this.value = Encoding.UTF8.GetBytes(value.ToString());
        }

        public string AsSQLValue
        {
            get
            {
                if (value == null)
                    return "NULL";
                // BitConverter.ToString joins the byte pairs with dashes, so { 0x0A, 0xFF }
                // becomes 0A-FF and then the literal 0x0AFF. An empty array gives just 0x.
                return "0x" + BitConverter.ToString(value).Replace("-", "");
            }
        }

        private byte[] value;
    }
}
