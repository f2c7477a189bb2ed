/*
 * Writes a boolean as one byte, 1 for true and 0 for false, and reads it back. DeSerialize maps 1
 * to true and every other result to false, including 0 and the -1 that ReadByte returns at end of
 * stream.
 */
using System;
using System.IO;
namespace LorleRen.MiriRex.Core.License.Types {
    internal class Boolean {

        // Serialize
        public static void Serialize(Stream stream, object value) {
            if ((bool)value)
                stream.WriteByte( 1 );
            else 
                stream.WriteByte( 0 );
        }

        // DeSerialize
        public static bool DeSerialize(Stream stream) {
            bool result = false;
            switch (stream.ReadByte()) {
                case 0:
                    result = false;
                    break;
                case 1:
                    result = true;
                    break;                
            }
            return result;
        }

    }
}
