/*
 * Holds a nullable DateTime and moves it between a binary stream, where it is written as UTC, and
 * an SQL literal. Null is a fixed sentinel DateTime rather than a flag: the parameterless
 * constructor, SetValue with null or DBNull, and a decoded null marker all store it, and IsNull
 * compares against it. On the stream a marker byte, 1 for a value and 255 for null, is followed
 * for a value by eight bytes of a long whose decimal digits are yyyyMMddHHmmssfff of the UTC time.
 * DeSerialize fills the instance, while StaticDeSerializer decodes the same format and returns the
 * DateTime.
 */
using System;
using System.Text;
using System.IO;
using System.Data;

namespace LorleRen.MiriRex.Sync.Types {
	internal class Date : IType {
        /// <summary>
        /// Static buffer shared by every StaticDeSerializer call; DeSerialize uses its own local
        /// array.
        /// </summary>
        private static byte[] buffer = new byte[8];
        private DateTime value;

        public static DateTime StaticDeSerializer(Stream stream)
        {
            // ReadByte returns -1 at the end of the stream, and the byte cast turns that into 255,
            // the null marker.
            switch ((byte)stream.ReadByte())
            {
                case 1: //not null
                    stream.Read(buffer, 0, 8);

                    long value = BitConverter.ToInt64(buffer, 0);
                    string valuestring = value.ToString();
                    // The last nine digits hold HHmmssfff; leading zeros of the hour are lost in
                    // ToString only at the front of the whole number, so this tail stays
                    // fixed-width. A time of 8:05:09.042 gives 080509042, which is split into 42
                    // ms, 9 s, 5 min and hour 8.
                    int timePart = Convert.ToInt32(valuestring.Substring(valuestring.Length - 9));

                    int fYear = 0;
                    int fMonth = 0;
                    int fDay = 0;
                    int fHour = 0;
                    int fMinute = 0;
                    int fSecond = 0;
                    int fMsecond = 0;

                    // The digits before the time part hold yyyyMMdd and are split from the right:
                    // day = last two digits, month = next two, year = the rest.
                    if (valuestring.Length > 9)
                    {
                        // more than 9 digit
                        int datePart = Convert.ToInt32(valuestring.Substring(0, valuestring.Length - 9));
                        fDay = datePart % 100;
                        datePart = datePart / 100;
                        fMonth = datePart % 100;
                        datePart = datePart / 100;
                        fYear = datePart;
                    }

                    fMsecond = timePart % 1000;
                    timePart = timePart / 1000;
                    fSecond = timePart % 100;
                    timePart = timePart / 100;
                    fMinute = timePart % 100;
                    timePart = timePart / 100;
                    fHour = timePart;

                    // The decoded value is UTC and is converted to local time before being
                    // returned.
                    return new DateTime(fYear, fMonth, fDay, fHour, fMinute, fSecond, fMsecond, DateTimeKind.Utc).ToLocalTime();
                case 255: //null
                    return new DateTime(4501, 1, 1);
                default:
                    throw new ProtocolException("Not a valid number value.");
            }
        }
        public static string GetSQLTypeName(int length, int fracDigits) {
			return "datetime";
		}
		/// <summary>
		/// This sentinel stands for SQL NULL; any value equal to it reports IsNull as true.
		/// </summary>
		public Date() {
			value = new DateTime(4501, 1, 1);
		}

		public Date(Stream stream) {
			DeSerialize(stream);
		}
        public DateTime AsDateTime
        {
            get { return value; }
            set { this.value = value; }
        }
		public bool IsNull {
			get {
                return value.Equals(new DateTime(4501, 1, 1));
			}
		}
		public void Serialize(Stream stream) {
			if (IsNull) {
				stream.Write(new byte[] { 255 }, 0, 1); //null
			} else {
				stream.Write(new byte[] { 1 }, 0, 1); //not null

				// The digits are packed from the UTC time, each field shifted two decimal places
				// (three for milliseconds), matching the split done when decoding.
				DateTime utc = value.ToUniversalTime();
				long x = 0;
				x += utc.Year; x *= 100;
				x += utc.Month; x *= 100;
				x += utc.Day; x *= 100;

				x += utc.Hour; x *= 100;
				x += utc.Minute; x *= 100;
				x += utc.Second; x *= 1000;
				x += utc.Millisecond;
				// BitConverter writes in the host's byte order, and the reader decodes with
				// BitConverter in the same order.
				byte[] buf = BitConverter.GetBytes(x);
				stream.Write(buf, 0, 8);
            }
		}
		public void DeSerialize(Stream stream) {
			switch ((byte)stream.ReadByte()) {
				case 1: //not null
					byte[] buf = new byte[8];
					stream.ReadFully(buf, 0, 8);

					long value = BitConverter.ToInt64(buf, 0);
					string valuestring = value.ToString();
					int timePart = Convert.ToInt32(valuestring.Substring(valuestring.Length - 9));

					int fYear=0;
					int fMonth=0;
					int fDay=0;
					int fHour=0;
					int fMinute=0;
					int fSecond=0;
					int fMsecond=0;

					if (valuestring.Length > 9) {
						// more than 9 digit
						int datePart = Convert.ToInt32(valuestring.Substring(0, valuestring.Length - 9));
						fDay = datePart % 100;
						datePart = datePart / 100;
						fMonth = datePart % 100;
						datePart = datePart / 100;
						fYear = datePart;
					}

					fMsecond = timePart % 1000;
					timePart = timePart / 1000;
					fSecond = timePart % 100;
					timePart = timePart / 100;
					fMinute = timePart % 100;
					timePart = timePart / 100;
					fHour = timePart;

					this.value = new DateTime(fYear, fMonth, fDay, fHour, fMinute, fSecond, fMsecond, DateTimeKind.Utc).ToLocalTime();
					break;
				case 255: //null
					this.value = new DateTime(4501, 1, 1);
					break;
				default:
					throw new ProtocolException("Not a valid number value.");
			}
		}
		
		public void SetValue(object value) {
			if (value == null || value == DBNull.Value) {
				this.value = new DateTime(4501, 1, 1);
			} else {
				this.value = (DateTime)value;
			}
		}
		public string AsSQLValue {
			get {
				if (!IsNull) {
					// The held value is local time after decoding, so the SQL literal is in local
					// time, formatted without milliseconds.
					return "'" + value.ToString("yyyy-MM-dd HH:mm:ss") + "'";
				} else {
					return "NULL";
				}
			}
		}
        public void Serialize(Stream stream, object value)
        {
        }


    }
}
