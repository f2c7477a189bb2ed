using System;
using System.Text;
using System.IO;

namespace LorleRen.MiriRex.Sync.Types
{
  /// <summary>
    /// Class for raw 64 Bit Integer values (8 bytes in the stream)
  /// </summary>
    class RawLong : IType
    {
        #region Private Field
        /// <summary>
        /// Written and read as exactly 8 bytes in BitConverter order, with no flag byte in front.
        /// </summary>
        private long value;
        #endregion

      #region Public Methods
      public static string GetSQLTypeName(int length, int fracDigits) {
        throw new Exception("The method or operation is not implemented.");
      }

      /// <summary>
      /// Constructor for an empty type, deserializes the type
      /// </summary>
      /// <param name="stream">Source stream</param>
        public RawLong(Stream stream)
        {
            DeSerialize(stream);
        }

        /// <summary>
        /// Converts the value to an Int64
        /// </summary>
        public long AsLong
        {
            get
            {
                return value;

            }
        }

        /// <summary>
        /// Is the value NULL
        /// </summary>

        public bool IsNull
        {
            // There is no null flag in this format, so the value is never null.
            get { return false; }
        }
        #endregion

        #region IType Members

        /// <summary>
        /// Serializes the content to a stream
        /// </summary>
        /// <param name="stream">Destination stream</param>

        public void Serialize(Stream stream)
        {
            byte[] data;
            // No flag byte, so the reader must know from its position in the stream that 8 raw
            // bytes follow.
            data = BitConverter.GetBytes(value);
            stream.Write(data, 0, 8);
        }

        /// <summary>
        /// the current type deserializes it value from a stream
        /// </summary>
        /// <param name="stream">The source stream</param>
        public void DeSerialize(Stream stream)
        {
            byte[] data = new byte[8];
            // ReadFully, because a network stream may hand over the 8 bytes in parts.
            stream.ReadFully(data, 0, 8);
            value = BitConverter.ToInt64(data, 0);
        }
        /// <summary>
        /// Setting the value is not supported, the call is ignored
        /// </summary>
        /// <param name="value">the new value</param>
        public void SetValue(object value)
        {

        }

        /// <summary>
        /// convert the value into its sql representation for db storage
        /// </summary>
        public string AsSQLValue
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        #endregion
    }
}
