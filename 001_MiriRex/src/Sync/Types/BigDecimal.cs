/*
 * Maps exact decimals to SQL numeric types and stores them as invariant-culture text. It reuses
 * the String wire encoding and changes only how values are converted and how the SQL literal is
 * written, which is unquoted.
 */
using System;
using System.Globalization;

namespace LorleRen.MiriRex.Sync.Types
{
    /// <summary>
    /// Exact decimal number (NUMERIC, DECIMAL, MONEY): its invariant text in the encoding of <c>String</c>.
    /// </summary>
    class BigDecimal : String
    {
        /// <summary>
        /// With length 10 and fracDigits 2 the name is numeric(10,2). A length of zero or less
        /// gives plain numeric and ignores fracDigits.
        /// </summary>
        public static new string GetSQLTypeName(int length, int fracDigits)
        {
            if (length <= 0)
                return "numeric";
            return "numeric(" + length + "," + fracDigits + ")";
        }

        public BigDecimal()
        {
        }

        public override void SetValue(object value)
        {
            // The invariant culture keeps '.' as the decimal point whatever the locale. Both null
            // and DBNull become the null value.
            this.value = (value == null || value == DBNull.Value) ? null : Convert.ToDecimal(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        public override string AsSQLValue
        {
            get { return value ?? "NULL"; }
        }
    }
}
