/*
 * Holds a nullable double column value and writes it as a one-byte flag (1 for a value, 255 for
 * null) followed by the 8 bytes from BitConverter, then reads that form back. SetValue parses text
 * through the global configuration, and AsSQLValue renders the value for SQL statements.
 */
using System;
using System.Text;

namespace LorleRen.MiriRex.Sync.Types
{
    class Double : IType
    {
        public static string GetSQLTypeName(int length, int fracDigits)
        {
            return "float";
        }

        public Double()
        {
            isNull = true;
            value = default(double);
        }

        public Double(System.IO.Stream stream)
        {
            DeSerialize(stream);
        }

        public bool IsNull { get { return isNull; } }

        public void Serialize(System.IO.Stream stream)
        {
            if (isNull)
                stream.Write(new byte[] { 255 }, 0, 1);
            else
            {
                stream.Write(new byte[] { 1 }, 0, 1);
                byte[] buffer = BitConverter.GetBytes(value);
                stream.Write(buffer, 0, 8);
            }
        }

        public void DeSerialize(System.IO.Stream stream)
        {
            byte[] buffer;

            int nullFlag = stream.ReadByte();
            if (nullFlag == 1)
            {
                isNull = false;
                buffer = new byte[8];
                stream.ReadFully(buffer, 0, 8);
                value = BitConverter.ToDouble(buffer, 0);
            }
            else if (nullFlag == 255)
            {
                isNull = true;
            }
            else
            {
                // Any flag other than 1 or 255, including -1 at end of stream, means the stream is
                // out of step with this format.
                throw new ProtocolException("Not a valid double value.");
            }
        }

        public void SetValue(object value)
        {
            isNull = (value == null) || (value == DBNull.Value);
            if (!isNull)
            {
                try
                {
                    // Any input is turned into text first. A parse failure stores 0 as a present
                    // value rather than null.
                    this.value = Core.Config.Global.ConvertToDouble(value.ToString());
                }
                catch (Exception)
                {
                    this.value = 0;
                }
            }
        }

        public string AsSQLValue
        {
            get
            {
                // Commas become dots so that a culture using comma decimals still yields SQL-ready
                // text; for example, 3,5 becomes 3.5.
                return (isNull) ? "NULL" : value.ToString().Replace(",", ".");
            }
        }

        #region IType Members

        public void Serialize(System.IO.Stream stream, object value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        private bool isNull;
        double value;
    }
}
