/*
 * Holds a nullable 64-bit integer and moves it between a binary stream and an SQL literal. The
 * instance Serialize hands its value, or DBNull.Value when null, to the static Serialize, which
 * writes a marker byte (1 for a value, 255 for null) and for a value eight bytes from
 * BitConverter. DeSerialize reads the same layout back.
 */
using System;
using System.Text;
using System.Data;
using System.IO;

namespace LorleRen.MiriRex.Sync.Types {
	internal class Long : IType {

		private bool isNull;
		private long value;
		public static string GetSQLTypeName(int length, int fracDigits) {
			throw new Exception("The method or operation is not implemented.");
		}
		public Long() {
			isNull = true;
		}
		public Long(long value) {
			this.value = value;
			isNull = false;
		}
		public Long(Stream stream) {
			DeSerialize(stream);
		}

		public bool IsNull {
			get { return isNull; }
		}

		public void Serialize(Stream stream) {
			// The value is boxed so the static writer can take either a number or DBNull.Value.
			Serialize(stream, isNull ? DBNull.Value : (object)value);
		}

		public void DeSerialize(Stream stream) {
            byte[] valueBuffer;
			// End of stream (-1) matches neither marker and throws a ProtocolException.
			switch(stream.ReadByte()) {
				case 1: //not null
					isNull = false;
					valueBuffer = new byte[8];
					stream.ReadFully(valueBuffer, 0, 8);
					value = BitConverter.ToInt64(valueBuffer, 0);
					break;
				case 255: //null
					isNull = true;
					break;
				default:
					throw new ProtocolException("Not a valid long value.");
			}
		}

		public void SetValue(object value) {
		}
		public string AsSQLValue {
			get {
				if (!isNull) {
					return value.ToString();
				} else {
					return "NULL";
				}
			}
		}

		/// <summary>
		/// Only DBNull.Value writes the null marker; any other object goes through Convert.ToInt64,
		/// which returns 0 for a null reference and throws for text that is not an integer.
		/// </summary>
		public static void Serialize(System.IO.Stream stream, object value) {
			if (value == DBNull.Value) {
				stream.Write(new byte[] { 255 }, 0, 1); //null
			} else {
				stream.Write(new byte[] { 1 }, 0, 1); //not null
				// The eight bytes are in the host's byte order, the same order DeSerialize reads
				// with BitConverter.ToInt64.
				byte[] buf = BitConverter.GetBytes(Convert.ToInt64(value));
				stream.Write(buf, 0, 8);
			}
		}
	}
}
