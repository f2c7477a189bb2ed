/*
 * Dumps the tables listed in SyncTables to a stream as one XML document. It reads the full table
 * list and closes that reader before opening a reader for each table in turn. The XML is built in
 * a MemoryStream and copied to the output only once it is complete, followed by the terminator
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using LorleRen.MiriRex.MvInterface.Database;

namespace LorleRen.MiriRex.SyncConfig
{
	/// <summary>
	/// Writes the synchronized tables of a database as XML, for the full upload (opcode 14).
	/// The UTF-8 text is closed by the bytes C0 80, as the error file is on upload.
	/// </summary>
	public class SdfXmlSerializer
	{
		public void Process(IConnection connection, Stream stream, string dbName)
		{
			List<string> tables = new List<string>();
			// Tables are ordered by TableOrder and then by name, and the XML keeps that order.
			IDataReader reader = connection.ExecuteReader("SELECT Name FROM SyncTables ORDER BY TableOrder, Name");
			try
			{
				while (reader.Read())
					tables.Add(reader[0].ToString());
			}
			finally
			{
				reader.Close();
			}

			MemoryStream xml = new MemoryStream();
			// UTF8Encoding(false) writes no byte-order mark, so the output starts directly with
			// the XML.
			XmlTextWriter writer = new XmlTextWriter(xml, new UTF8Encoding(false));
			writer.WriteStartElement("database");
			writer.WriteAttributeString("name", dbName);
			foreach (string table in tables)
			{
				writer.WriteStartElement("table");
				writer.WriteAttributeString("name", table);
				// Brackets let table names with spaces or reserved words work as identifiers.
				reader = connection.ExecuteReader("SELECT * FROM [" + table + "]");
				try
				{
					while (reader.Read())
					{
						writer.WriteStartElement("row");
						for (int i = 0; i < reader.FieldCount; i++)
						{
							object value = reader[i];
							// Null fields get no element, so a missing field element stands for
							// null.
							if (value == null || value == DBNull.Value)
								continue;
							writer.WriteStartElement("field");
							writer.WriteAttributeString("name", reader.FieldNames[i]);
							// Binary values go out as Base64 and all others as invariant-culture
							// text, so 1.5 is written with a dot on any locale.
							writer.WriteString(value is byte[] ? Convert.ToBase64String((byte[])value) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
					}
				}
				finally
				{
					reader.Close();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			// Without Flush, XML still buffered in the writer would be missing from the
			// MemoryStream when it is copied.
			writer.Flush();
			xml.WriteTo(stream);
			stream.WriteByte((byte)192);
			stream.WriteByte((byte)128);
		}
	}
}
