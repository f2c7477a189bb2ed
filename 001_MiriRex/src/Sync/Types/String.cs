/*
 * Base text type of the sync types. It holds a string, hands the wire format to the String type in
 * Core.License.Types, and quotes the value as an SQL literal. Its Serialize, DeSerialize, SetValue
 * and AsSQLValue are virtual, so subclasses can keep the encoding while changing the conversion or
 * adding data after it. DBNull is turned into null before anything is written.
 */
using System;
using System.IO;
using System.Text;

namespace LorleRen.MiriRex.Sync.Types
{
    /// <summary>
    /// Text value: Int16 byte count (-1 = null) followed by the UTF-8 bytes.
    /// </summary>
    class String : IType
    {
        public static string GetSQLTypeName(int length, int fracDigits)
        {
            // Lengths from 1 to 4000 give nvarchar(n), so 4000 gives nvarchar(4000). Zero,
            // negative and larger lengths fall back to ntext, so 4001 gives ntext.
            if (length <= 0 || length > 4000)
                return "ntext";
            return "nvarchar(" + length + ")";
        }

        public static void Serialize(Stream stream, object value)
        {
            LorleRen.MiriRex.Core.License.Types.String.Serialize(stream, value == DBNull.Value ? null : value);
        }

        public static string StaticDeSerializer(Stream stream)
        {
            return LorleRen.MiriRex.Core.License.Types.String.DeSerialize(stream);
        }

        public String()
        {
        }

        public String(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// Reads the value immediately, so the stream must already be positioned at a
        /// String-encoded value.
        /// </summary>
        public String(Stream stream)
        {
            DeSerialize(stream);
        }

        public string AsString
        {
            get { return value; }
        }

        public bool IsNull { get { return value == null; } }

        public virtual void Serialize(Stream stream)
        {
            Serialize(stream, value);
        }

        public virtual void DeSerialize(Stream stream)
        {
            value = StaticDeSerializer(stream);
        }

        public virtual void SetValue(object value)
        {
            this.value = (value == null || value == DBNull.Value) ? null : value.ToString();
        }

        public virtual string AsSQLValue
        {
            get
            {
                if (value == null)
                    return "NULL";
                // Each single quote is doubled so the literal stays closed, so it's becomes
                // 'it''s'.
                return "'" + value.Replace("'", "''") + "'";
            }
        }

        protected string value;
    }
}
