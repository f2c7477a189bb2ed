/*
 * Carries a date-time column through the Date wire encoding while keeping its clock digits
 * unchanged. Null is held as the sentinel 4501-01-01, which IsNull compares against. Serialize
 * marks the stored value as UTC before handing it to Date. DeSerialize passes what Date returns
 * through ToUniversalTime and then drops the kind.
 */
using System;
using System.IO;

namespace LorleRen.MiriRex.Sync.Types
{
    /// <summary>
    /// Time-zone independent date and time: the encoding of <c>Date</c>, but the digits are the
    /// wall-clock value itself, not converted between UTC and local time.
    /// </summary>
    class TZI_Date : IType
    {
        private static readonly DateTime nullValue = new DateTime(4501, 1, 1);
        private DateTime value = nullValue;

        public static string GetSQLTypeName(int length, int fracDigits)
        {
            return "datetime";
        }

        public TZI_Date()
        {
        }

        public DateTime AsDateTime
        {
            get { return value; }
        }

        public bool IsNull { get { return value == nullValue; } }

        public void Serialize(Stream stream)
        {
            Date date = new Date();
            if (!IsNull)
                date.AsDateTime = DateTime.SpecifyKind(value, DateTimeKind.Utc);
            date.Serialize(stream);
        }

        public void DeSerialize(Stream stream)
        {
            DateTime local = Date.StaticDeSerializer(stream);
            // ToUniversalTime treats a Local or Unspecified result as local time and shifts it to
            // UTC digits. The kind is then reset to Unspecified, so the stored value carries no
            // zone.
            value = local == nullValue ? nullValue : DateTime.SpecifyKind(local.ToUniversalTime(), DateTimeKind.Unspecified);
        }

        public void SetValue(object value)
        {
            // Convert.ToDateTime parses strings with the current culture and throws on text it
            // cannot read.
            this.value = (value == null || value == DBNull.Value) ? nullValue : Convert.ToDateTime(value);
        }

        public string AsSQLValue
        {
            get
            {
                if (IsNull)
                    return "NULL";
                // HH gives 24-hour time, and milliseconds are dropped from the literal.
                return "'" + value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
            }
        }
    }
}
