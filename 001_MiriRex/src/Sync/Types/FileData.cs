using System;
using System.IO;

namespace LorleRen.MiriRex.Sync.Types
{
    /// <summary>
    /// A file held in a field: the file name in the encoding of <c>String</c>, then the file body as a
    /// <c>LongByteArray</c>. The field's value is the file name; a received body is written to
    /// <c>FileData.tmp</c> in <see cref="TempDirectory"/> (the database directory), where the sync client moves it.
    /// </summary>
    class FileData : String
    {
        /// <summary>
        /// Directory of <c>FileData.tmp</c>: the sync client sets it to its status' databaseDir.
        /// </summary>
        public static string TempDirectory = ".";

        public static new string GetSQLTypeName(int length, int fracDigits)
        {
            // Lengths outside 1..4000 fall back to nvarchar(255), not to ntext as in String.
            return "nvarchar(" + (length > 0 && length <= 4000 ? length : 255) + ")";
        }

        public FileData()
        {
        }

        public override void Serialize(Stream stream)
        {
            // The name comes first and the body second; DeSerialize reads them in the same order.
            base.Serialize(stream);
            body.Serialize(stream);
        }

        public override void DeSerialize(Stream stream)
        {
            base.DeSerialize(stream);
            body.DeSerialize(stream);
            if (!body.IsNull)
                File.WriteAllBytes(TempDirectory + "\\FileData.tmp", body.AsBytes);
        }

        public override void SetValue(object value)
        {
            base.SetValue(value);
            // Setting a value clears the body, so the next Serialize sends a null body (length
            // -1).
            body.SetValue(null);
        }

        private LongByteArray body = new LongByteArray();
    }
}
