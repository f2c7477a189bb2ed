/*
 * Holds a nullable 32-bit integer column value and encodes it as a flag byte (1 for a value, 255
 * for null) followed by 4 bytes from BitConverter. Instances keep the value and its null state.
 * The static members read or write the same encoding without an instance, and StaticDeSerializer
 * returns a nullable int directly. Setting AsInt, or calling SetValue with a non-null input, marks
 * the value present.
 */
using System;
using System.Text;

namespace LorleRen.MiriRex.Sync.Types
{
    class Integer : IType
    {
        /// <summary>
        /// Reused by every StaticDeSerializer call instead of allocating a new array per read.
        /// </summary>
        static byte[] buffer = new byte[4];

        public static string GetSQLTypeName(int length, int fracDigits)
        {
            return "int";
        }

        /// <summary>
        /// Reads one encoded value. For example, flag 1 followed by 2A 00 00 00 on a little-endian
        /// machine gives 42, flag 255 gives null, and any other flag throws.
        /// </summary>
        public static int? StaticDeSerializer(System.IO.Stream stream)
        {
            int nullFlag = stream.ReadByte();
            if (nullFlag == 1)
            {
                stream.Read(buffer, 0, 4);
                return BitConverter.ToInt32(buffer, 0);
            }
            if (nullFlag == 255)
            {
                return null;
            }
            else
            {
                throw new ProtocolException("Not a valid integer value.");
            }
        }

        public static void Serialize(System.IO.Stream stream, object value)
        {
            if (value == DBNull.Value)
            {
                stream.Write(new byte[] { 255 }, 0, 1);
            }
            else
            {
                stream.Write(new byte[] { 1 }, 0, 1);
                byte[] buffer = BitConverter.GetBytes(Convert.ToInt32(value));
                stream.Write(buffer, 0, 4);
            }
        }

        public Integer()
        {
            isNull = true;
            value = 0;
        }

        public Integer(int value)
        {
            this.value = value;
            isNull = false;
        }

        public Integer(System.IO.Stream stream)
        {
            DeSerialize(stream);
        }

        public int AsInt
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
            // Null is mapped to DBNull so the static writer emits the 255 flag.
            Serialize(stream, isNull ? DBNull.Value : (object)value);
        }

        public void DeSerialize(System.IO.Stream stream)
        {
            byte[] buffer;
            int nullFlag = stream.ReadByte();
            if (nullFlag == 1)
            {
                isNull = false;
                buffer = new byte[4];
                stream.ReadFully(buffer, 0, 4);
                value = BitConverter.ToInt32(buffer, 0);
            }
            else if (nullFlag == 255)
            {
                isNull = true;
            }
            else
            {
                throw new ProtocolException("Not a valid integer value.");
            }
        }

        public void SetValue(object value)
        {
            // Null and DBNull mark the value absent and leave the stored number as it was.
            isNull = (value == null) || (value == DBNull.Value);
            if (!isNull)
            {
                this.value = Convert.ToInt32(value);
            }
        }

        public string AsSQLValue
        {
            get
            {
                // Null renders as the SQL keyword NULL, without quotes.
                if (!isNull)
                    return value.ToString();
                else
                    return "NULL";
            }
        }

        private bool isNull;
        private Int32 value;
    }
}
