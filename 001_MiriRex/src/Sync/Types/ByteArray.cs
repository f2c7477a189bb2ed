/*
 * Encodes a byte array as a 2-byte length in BitConverter's byte order followed by the bytes, with
 * 0xFFFF standing for null. Instances carry the value and a null flag through the IType members,
 * and the static methods apply the same format to raw arrays. SetValue ignores its argument and
 * AsSQLValue always returns "NULL".
 */
using System;
using System.Text;
using System.IO;
using LorleRen.MiriRex.Sync.Types;

namespace LorleRen.MiriRex.Sync.Types {    
    class ByteArray : IType {
        public static string GetSQLTypeName(int length, int fracDigits) {
            return "image";
        }
        private bool isNull;
        
        private byte[] value;
        /// <summary>
        /// Reads the length into the static two-byte buffer shared by every call, and returns null
        /// when it reads the 0xFFFF marker.
        /// </summary>
        public static byte[] StaticDeSerializer(Stream stream) {
            ushort strLength = 0;
            stream.ReadFully(length, 0, 2);
            strLength = BitConverter.ToUInt16(length, 0);
            if (strLength == 0xFFFF) {
                return null;
            }
            byte[] value = new byte[strLength];
            stream.ReadFully(value, 0, strLength);
            return value;
        }
        static byte[] length = new byte[2];

        /// <summary>
        /// Zero-pads the buffer to 8 bytes before converting. On a little-endian machine, {1, 2}
        /// gives 0x0201, which is 513. A buffer longer than 8 bytes overruns tmp and throws.
        /// </summary>
        public static ulong ConvertToUInt64(byte[] buffer) {
            byte[] tmp = new byte[8];
            for (int i = 0; i < buffer.Length; i++) {
                tmp[i] = buffer[i];
            }
            return BitConverter.ToUInt64(tmp, 0);
        }
        
        public static void Serialize(Stream stream, object value) {
            // DBNull is written as the 0xFFFF null marker.
            if (value == DBNull.Value) {
                stream.Write(new byte[2] { 255, 255 },0, 2);
                return;
            }
            byte[] intLength = BitConverter.GetBytes((UInt16) ((byte[]) value).Length);
            stream.Write(intLength, 0, 2);
            stream.Write((byte[]) value, 0, ((byte[]) value).Length);
        }

        /// <summary>
        /// Starts out null, holding an empty array so ToUInt64 returns 0.
        /// </summary>
        public ByteArray() {
            this.isNull = true;
            this.value = new byte[0];
        }

        public ByteArray(byte[] value) {
            this.value = value;
            this.isNull = false;
        }

        public ByteArray(Stream stream) {
            this.DeSerialize (stream);
        }

        /// <summary>
        /// Same padding rule as ConvertToUInt64, applied to this instance's value.
        /// </summary>
        public ulong ToUInt64() {
            byte[] tmpBuffer =  this.value;
            byte[] tmp = new byte[8];
            for (int i = 0; i < tmpBuffer.Length; i++) 
            {
                tmp[i] = tmpBuffer[i];
            }
            return BitConverter.ToUInt64(tmp, 0);
        }


        #region IType implementation

        public bool IsNull {
            get {
                return this.isNull;
            }
        }

        public void Serialize(Stream stream) {
            if (this.isNull) {
                stream.Write(new byte[2] { 255, 255 }, 0, 2);
                return;
            }
            byte[] intLength = BitConverter.GetBytes((UInt16) this.value.Length);
            stream.Write(intLength, 0, 2);
            stream.Write(this.value, 0, this.value.Length);
        }

        public void DeSerialize(Stream stream) {
            ushort strLength = 0;
            byte[] length = new byte[2];
            stream.ReadFully(length, 0, 2);
            strLength = BitConverter.ToUInt16(length, 0);
            // On the null marker the previous array is kept and only the flag changes.
            if (strLength == 0xFFFF) {
                this.isNull = true;
                return;
            }
            this.isNull = false;
            this.value = new byte[strLength];
            stream.ReadFully(this.value, 0, strLength);
        }

        public void SetValue(object value) {
        }

        public string AsSQLValue {
            get {
                return "NULL";
            }
        }

        #endregion
    }
}
