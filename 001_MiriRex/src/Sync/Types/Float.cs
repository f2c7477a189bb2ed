/*
 * Holds a nullable floating-point value and moves it between a binary stream and an SQL literal.
 * On the stream a marker byte, 1 for a value and 255 for null, is followed for a value by the four
 * bytes of a single-precision float, so the double held in memory is narrowed to float precision
 * when written.
 */
using System;
using System.Text;
using System.IO;
using System.Data;

namespace LorleRen.MiriRex.Sync.Types {
	internal class Float : IType {
        private bool isNull;
        private double value;
		public static string GetSQLTypeName(int length, int fracDigits) {
			return "float";
		}
		public Float() {
			this.isNull = true;
			this.value = 0;
        }
		public Float(Stream stream) {
            DeSerialize(stream);
        }
        public bool IsNull {
			get {
				return isNull;
			}
        }
		public void Serialize(Stream stream) {
			if(isNull) {
				stream.Write(new byte[] { 255 }, 0, 1); //null
			} else {
				stream.Write(new byte[] { 1 }, 0, 1); //not null
				byte[] buf = BitConverter.GetBytes((float)value);
				stream.Write(buf, 0, 4);
			}
        }
		public void DeSerialize(Stream stream) {
			// Without a byte cast, end of stream (-1) falls to the default branch and throws.
			switch(stream.ReadByte()) {
				case 1: //not null
					this.isNull = false;
					byte[] buf = new byte[4];
					stream.ReadFully(buf, 0, 4);
					this.value = BitConverter.ToSingle(buf, 0);
					break;
				case 255: //null
					this.isNull = true;
					break;
				default:
					throw new ProtocolException("Not a valid double value.");
			}
        }

		public void SetValue(object value) {
			// Null or DBNull marks the value as null and leaves the stored number unchanged.
			isNull = value == null || value == DBNull.Value;
			if(!isNull) {
				try {
					// Parsing goes through the value's text with the current culture; text that
					// cannot be parsed stores 0 and the value still counts as not null.
					this.value = Convert.ToSingle(value.ToString());
				} catch(Exception) {
					this.value = 0;
				}
			}
		}
		public string AsSQLValue {
			get {
				if(!isNull) {
					// The current culture may format a decimal comma, which is replaced by '.' for
					// the SQL literal.
					return value.ToString().Replace(",", ".");
				} else {
					return "NULL";
				}
			}
        }

        public void Serialize(Stream stream, object value)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
