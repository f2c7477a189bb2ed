/*
 * Carries a nullable bit column over the sync stream as one byte and renders it as an SQL bit
 * literal. A new instance is null until SetValue or DeSerialize fills it. The static helpers build
 * a throwaway instance to read a plain bool, so a null on the stream reads as false.
 */
using System;
using System.IO;

namespace LorleRen.MiriRex.Sync.Types
{
    /// <summary>
    /// Logical value: one byte, 0 = false, 1 = true, 255 = null.
    /// </summary>
    class Boolean : IType
    {
        public static string GetSQLTypeName(int length, int fracDigits)
        {
            return "bit";
        }

        /// <summary>
        /// Each call builds a fresh instance, so no state is kept between reads.
        /// </summary>
        public static bool StaticDeSerialize(Stream stream)
        {
            Boolean b = new Boolean();
            b.DeSerialize(stream);
            return b.value;
        }

        /// <summary>
        /// Reads a value; the result is the value read (null reads as false).
        /// </summary>
        public static bool DeSerialize(Stream stream, out bool value)
        {
            value = StaticDeSerialize(stream);
            return value;
        }

        public Boolean()
        {
            isNull = true;
        }

        public bool AsBool
        {
            get { return value; }
        }

        public bool IsNull { get { return isNull; } }

        public void Serialize(Stream stream)
        {
            stream.WriteByte(isNull ? (byte)255 : (value ? (byte)1 : (byte)0));
        }

        public void DeSerialize(Stream stream)
        {
            switch (stream.ReadByte())
            {
                case 0:
                    isNull = false;
                    value = false;
                    break;
                case 1:
                    isNull = false;
                    value = true;
                    break;
                case 255:
                    isNull = true;
                    value = false;
                    break;
                default:
                    // This case is also reached when ReadByte returns -1 at the end of the stream,
                    // so a truncated stream raises ProtocolException instead of reading as null.
                    throw new ProtocolException("Not a valid boolean value.");
            }
        }

        public void SetValue(object value)
        {
            isNull = (value == null) || (value == DBNull.Value);
            if (!isNull)
            {
                string s = value as string;
                // Strings are compared as text: "1", or "true" in any letter case, gives true, and
                // anything else, such as "0" or "yes", gives false. Other types go through
                // Convert.ToBoolean, which throws for values it cannot convert.
                this.value = s != null ? (s == "1" || s.ToLower() == "true") : Convert.ToBoolean(value);
            }
        }

        public string AsSQLValue
        {
            get
            {
                if (isNull)
                    return "NULL";
                return value ? "1" : "0";
            }
        }

        private bool isNull;
        private bool value;
    }
}
