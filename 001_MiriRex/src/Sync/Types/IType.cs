using System.IO;

namespace LorleRen.MiriRex.Sync.Types
{
	/// <summary>
	/// Every value serialized during synchronization is type of IType interface.
	/// </summary>
	interface IType
	{
		/// <summary>
		/// True assumes, that null has been assigned to the value.
		/// </summary>
		bool IsNull {get;}
		/// <summary>
		/// Serializes a value.
		/// </summary>
		/// <param name="stream"><c>Stream</c> used as a destination of serialization.</param>
		void Serialize(Stream stream);
		/// <summary>
		/// Deserializes a value.
		/// </summary>
		/// <param name="stream"><c>Stream</c> used as a source of deserialization.</param>
		void DeSerialize(Stream stream);
		/// <summary>
		/// Stores a value as an object.
		/// </summary>
		void SetValue(object value);
		/// <summary>
		/// Provides access to the value as a textual representation usable for SQL queries.
		/// </summary>
		string AsSQLValue {get;}
	}

	/// <summary>
	/// Reading of the serialized values.
	/// </summary>
	static class StreamReading
	{
		/// <summary>
		/// Reads <c>count</c> bytes, calling Read until all of them have come, as a network stream may hand them over in parts.
		/// </summary>
		/// <exception cref="ProtocolException">The stream ends first.</exception>
		public static void ReadFully(this Stream stream, byte[] buffer, int offset, int count)
		{
			// A count of zero returns without reading.
			while (count > 0)
			{
				int read = stream.Read(buffer, offset, count);
				// Read returns 0 only at end of stream. Looping on it would never finish, so this
				// throws instead.
				if (read <= 0)
					throw new ProtocolException("End of stream");
				offset += read;
				count -= read;
			}
		}
	}
}
