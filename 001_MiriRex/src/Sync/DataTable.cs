/*
 * Describes one synchronized table's columns and reads and writes their values on a stream. Each
 * column is identified by a byte "bit mask power", which keys its name, type handler, key order
 * and last SQL text. AddField creates the column's IType from a JDBC type code through a map,
 * built on first use, to classes in the Types namespace. DeSerialize reads non-key columns in
 * ascending power order, optionally only those whose bit is set, and caches each value's SQL text.
 * DeSerializeKey fills key columns from a '|'-separated string, and Serialize writes supplied
 * values for non-key columns. Names are matched case-insensitively by upper-casing them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using LorleRen.MiriRex.Sync.Types;

namespace LorleRen.MiriRex.Sync {
    class DataTable {
        public DataTable(string name) 
        {
            this.Name = name;
        }
        
        public string Name;
        public SortedList<string, string> KeyFieldNames = new SortedList<string, string>();
        /// <summary>
        /// A key order of 0 marks a non-key column; any other value is the column's 1-based
        /// position in the key.
        /// </summary>
        public Dictionary<byte, int> FieldKeyOrder = new Dictionary<byte,int>();
        public Dictionary<byte, string> FieldNames = new Dictionary<byte, string>();
        public Dictionary<byte, string> FieldSqlValues = new Dictionary<byte, string>();
        /// <summary>
        /// SortedList makes DeSerialize walk the columns in ascending power, which fixes the order
        /// values are read from the stream.
        /// </summary>
        public SortedList<byte, IType> FieldTypes = new SortedList<byte,IType>();
        /// <summary>
        /// Maps key position to power. DeSerializeKey looks up positions starting at 1.
        /// </summary>
        public SortedList<int, byte> keyFields = new SortedList<int, byte>();

        /// <summary>
        /// Upper-cased column name to power; this is the lookup behind RemoveField, ContainsField
        /// and GetFieldSqlValue.
        /// </summary>
        private Dictionary<string, byte> BitMaskPowerOfFields = new Dictionary<string, byte>();
        
        private static Dictionary<JDBC_Types, Type> typeMap;
        /// <summary>
        /// Resolves a class by full name inside the executing assembly, and throws
        /// ProtocolException when no such class exists.
        /// </summary>
        private static Type GetTypeFromName(string name) {
            string assemblyString = "LorleRen.MiriRex.Sync.Types." + name;
            Type type = Assembly.GetExecutingAssembly().GetType(assemblyString);
            if (type == null) {
                throw new ProtocolException(string.Format("Type '{0}' doesn't exist.", assemblyString));
            }
            return type;
        }

        public static Type GetTypeFromCode(JDBC_Types jdbcCode) {
            // The map is filled once, on the first call; later calls only look up codes.
            if (typeMap == null) {
                typeMap = new Dictionary<JDBC_Types, Type>();
                typeMap.Add(JDBC_Types.BIT, GetTypeFromName("Boolean"));
                typeMap.Add(JDBC_Types.BOOLEAN, GetTypeFromName("Boolean"));
                typeMap.Add(JDBC_Types.CHAR, GetTypeFromName("String"));
                typeMap.Add(JDBC_Types.NCHAR, GetTypeFromName("String"));
                typeMap.Add(JDBC_Types.NTEXT, GetTypeFromName("String"));
                typeMap.Add(JDBC_Types.CLOB, GetTypeFromName("LongByteArray"));
                typeMap.Add(JDBC_Types.BINARY, GetTypeFromName("LongByteArray"));
                typeMap.Add(JDBC_Types.FILEDATA, GetTypeFromName("FileData"));
                typeMap.Add(JDBC_Types.FLOAT, GetTypeFromName("Double"));
                typeMap.Add(JDBC_Types.REAL, GetTypeFromName("Double"));
                typeMap.Add(JDBC_Types.DOUBLE, GetTypeFromName("Double"));                
                typeMap.Add(JDBC_Types.INTEGER, GetTypeFromName("Integer"));
                typeMap.Add(JDBC_Types.NVARCHAR, GetTypeFromName("String"));
                typeMap.Add(JDBC_Types.TINYINT, GetTypeFromName("Integer"));
                typeMap.Add(JDBC_Types.SMALLINT, GetTypeFromName("Integer"));
                typeMap.Add(JDBC_Types.VARCHAR, GetTypeFromName("String"));
                typeMap.Add(JDBC_Types.VARBINARY, GetTypeFromName("VarBinary"));
                typeMap.Add(JDBC_Types.TZA_SMALLDATETIME, GetTypeFromName("Date"));
                typeMap.Add(JDBC_Types.DATE, GetTypeFromName("Date"));
                typeMap.Add(JDBC_Types.TZA_TIMESTAMP, GetTypeFromName("Date"));
                typeMap.Add(JDBC_Types.SMALLDATETIME, GetTypeFromName("Date"));
                typeMap.Add(JDBC_Types.TZI_TIMESTAMP, GetTypeFromName("TZI_Date"));
                typeMap.Add(JDBC_Types.TZI_TIME, GetTypeFromName("TZI_Date"));
                typeMap.Add(JDBC_Types.BLOB, GetTypeFromName("LongByteArray"));
                typeMap.Add(JDBC_Types.BIGINT, GetTypeFromName("BigInteger"));
                typeMap.Add(JDBC_Types.NUMERIC, GetTypeFromName("BigDecimal"));
                typeMap.Add(JDBC_Types.BIGDECIMAL, GetTypeFromName("BigDecimal"));
                typeMap.Add(JDBC_Types.DECIMAL, GetTypeFromName("BigDecimal"));
                typeMap.Add(JDBC_Types.MONEY, GetTypeFromName("BigDecimal"));
                typeMap.Add(JDBC_Types.SMALLMONEY, GetTypeFromName("BigDecimal"));
            }
            // A code with no entry in the map becomes a ProtocolException instead of a
            // KeyNotFoundException.
            if (!typeMap.ContainsKey(jdbcCode)) {
                throw new ProtocolException("unknown type:" + jdbcCode.ToString());
            }
            return typeMap[jdbcCode];
        }

        /// <summary>
        /// Each column gets its own IType instance from the class's parameterless constructor. A
        /// repeated power, a repeated name (ignoring case) or, for key columns, a repeated key
        /// order makes the matching Add throw.
        /// </summary>
        public void AddField(string name, JDBC_Types jdbcType, byte bitMaskPower, int keyOrder) {
            if (keyOrder == 0) {
                this.FieldNames.Add(bitMaskPower, name);
                this.FieldTypes.Add(bitMaskPower, GetTypeFromCode(jdbcType).GetConstructor(new Type[] { }).Invoke(new object[] { }) as IType);
                this.FieldSqlValues.Add(bitMaskPower, null);
                this.FieldKeyOrder.Add(bitMaskPower, keyOrder);
            }
            else {
                this.FieldNames.Add(bitMaskPower, name);
                this.FieldTypes.Add(bitMaskPower, GetTypeFromCode(jdbcType).GetConstructor(new Type[] { }).Invoke(new object[] { }) as IType);
                this.FieldSqlValues.Add(bitMaskPower, null);
                this.FieldKeyOrder.Add(bitMaskPower, keyOrder);
                this.keyFields.Add(keyOrder, bitMaskPower);
            }
            this.BitMaskPowerOfFields.Add(name.ToUpper(), bitMaskPower);
        }

        /// <summary>
        /// An unknown name is ignored. For a non-key column keyFields.Remove(0) finds nothing, so
        /// only key columns leave keyFields.
        /// </summary>
        public void RemoveField(string fieldname) {
            string temp = fieldname.ToUpper();
            if (this.BitMaskPowerOfFields.ContainsKey(temp)) {
                byte powerOfBitMask = this.BitMaskPowerOfFields[temp];
                this.FieldNames.Remove(powerOfBitMask);
                this.FieldTypes.Remove(powerOfBitMask);
                this.FieldSqlValues.Remove(powerOfBitMask);
                this.BitMaskPowerOfFields.Remove(temp);
                int keyOrder = this.FieldKeyOrder[powerOfBitMask];
                this.keyFields.Remove(keyOrder);
                this.FieldKeyOrder.Remove(powerOfBitMask);
            }
        }

        public bool ContainsField(string fieldName) {
            return this.BitMaskPowerOfFields.ContainsKey(fieldName.ToUpper());
        }

        private void DeSerialize(Stream stream, bool useBitMask, ulong bitMask) {
            foreach (byte i in this.FieldTypes.Keys) {
                // Tests bit number i of the mask. For example, a mask of 5 (binary 101) reads only
                // the columns with powers 0 and 2.
                if (!useBitMask || (((long)bitMask & (1L << i)) != 0)) {
                    // Key columns are never read from the stream; their values come from
                    // DeSerializeKey.
                    if (this.FieldKeyOrder[i] == 0) {
                        try {
                            this.FieldTypes[i].DeSerialize(stream);
                            this.FieldSqlValues[i] = this.FieldTypes[i].AsSQLValue;
                        }
                        catch (ProtocolException ex) {
                            // Adds the table and column name to the message so a failed read names
                            // the field.
                            throw new ProtocolException(ex.Message + " when deserialize of " + this.Name + "." + this.FieldNames[i]);
                        }                        
                    }
                }
            }
        }

        /// <summary>
        /// The n-th '|'-separated segment goes to key position n, so "a|b" fills positions 1 and 2.
        /// More segments than key columns makes the keyFields lookup throw.
        /// </summary>
        public void DeSerializeKey(string keyStr) {
            int keyField = 0;
            foreach (string i in keyStr.Split(new char[] { '|' })) {
                keyField++;
                byte currentByteField = this.keyFields[keyField];
                this.FieldTypes[currentByteField].SetValue(i);
                // A leading "MAC_" is stripped from the cached SQL text; for example, "MAC_x" is
                // stored as "x".
                this.FieldSqlValues[currentByteField] = this.FieldTypes[currentByteField].AsSQLValue.StartsWith("MAC_") ? this.FieldTypes[currentByteField].AsSQLValue.Remove(0, 4) : this.FieldTypes[currentByteField].AsSQLValue;
            }
        }

        public void DeSerialize(Stream stream) {
            this.DeSerialize(stream, false, 0ul);
        }

        public void DeSerialize(Stream stream, ulong bitmask) {
            this.DeSerialize(stream, true, bitmask);
        }

        /// <summary>
        /// Only powers present in fieldValues are written, in that dictionary's enumeration order;
        /// key columns are skipped. A power that was never added makes FieldKeyOrder throw.
        /// </summary>
        public void Serialize(Stream stream, Dictionary<byte, object> fieldValues) {
            foreach (byte i in fieldValues.Keys) {
                if (this.FieldKeyOrder[i] == 0) {
                    try {
                        this.FieldTypes[i].SetValue(fieldValues[i]);
                        this.FieldTypes[i].Serialize(stream);
                    }
                    catch (TargetInvocationException ex) {
                        // Passes on the inner exception when setting or serializing a value fails
                        // inside a reflected call.
                        throw ex.InnerException;
                    }
                }
            }
        }

        public string GetFieldSqlValue(string fieldName) {
            // An unknown name throws KeyNotFoundException. A column that has not been deserialized
            // yet returns null.
            return this.FieldSqlValues[this.BitMaskPowerOfFields[fieldName.ToUpper()]];
        }
    }
}
