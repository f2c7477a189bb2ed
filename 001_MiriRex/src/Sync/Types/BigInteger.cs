/*
 * Holds a nullable 64-bit integer column value and moves it between a stream, SQL text and plain
 * objects. On the wire it is a 2-byte length prefix followed by the 8 bytes of the value, or the
 * prefix alone with all bits set for null. The instance Serialize routes through the static one,
 * so both paths share a single encoding that DeSerialize reads back.
 */
using System;
using System.Text;

namespace LorleRen.MiriRex.Sync.Types
{
    class BigInteger : IType
    {
        #region Statics and Constants
        public static string GetSQLTypeName(int length, int fracDigits)
        {
            return "bigint";
        }

        public static void Serialize(System.IO.Stream stream, object value)
        {
            if (value == DBNull.Value)
            {
                // Two 255 bytes read back as the Int16 -1 that DeSerialize treats as null,
                // whatever the byte order.
                stream.Write(new byte[] { 255, 255 }, 0, 2);
            }
            else
            {
                byte[] buffer = BitConverter.GetBytes(Convert.ToInt16(8));
                stream.Write(buffer, 0, 2);
                buffer = BitConverter.GetBytes(Convert.ToInt64(value));
                stream.Write(buffer, 0, 8);
            }
        }
        #endregion Statics and Constants
        #region Constructors
        public BigInteger()
        {
            isNull = true;
            value = 0;
        }

        public BigInteger(long value)
        {
            this.value = value;
            isNull = false;
        }

        public BigInteger(System.IO.Stream stream)
        {
            DeSerialize(stream);
        }
        #endregion
        public long AsBigInt
        {
            get { return value; }

            set
            {
                this.value = value;
                isNull = false;
            }
        }

        public bool IsNull { get { return isNull; } }

        public void Serialize(System.IO.Stream stream)
        {
            Serialize(stream, isNull ? DBNull.Value : (object)value);
        }

        public void DeSerialize(System.IO.Stream stream)
        {
            byte[] buffer;
            int size;
            isNull = false;
            buffer = new byte[2];
            stream.ReadFully(buffer, 0, 2);
            size = BitConverter.ToInt16(buffer, 0);
            if (size == -1)
            {
                isNull = true;
                return;
            }
            // The buffer is at least 8 bytes so ToInt64 always has enough to read. A prefix above
            // 8 reads every byte, but only the first 8 form the value.
            if (size < 8)
                buffer = new byte[8];
            else
                buffer = new byte[size];
            stream.ReadFully(buffer, 0, size);
            value = BitConverter.ToInt64(buffer, 0);
        }

        public void SetValue(object value)
        {
            // Null and DBNull mark the value absent and leave the stored number untouched; any
            // other input goes through Convert.ToInt64.
            isNull = (value == null) || (value == DBNull.Value);
            if (!isNull)
            {
                this.value = Convert.ToInt64(value);
            }
        }

        public string AsSQLValue
        {
            get
            {
                if (!isNull)
                    return value.ToString();
                else
                    return "NULL";
            }
        }

        private bool isNull;
        private Int64 value;
    }
}
