/*
 * Round-trips the sync wire types through MemoryStreams and compares what comes back. Values go
 * out through DataTable.Serialize or through each type's static or instance Serialize, and are
 * read back by the matching reader. The tests then check SQL values, null flags and where the
 * stream stops. A marker byte after a value, or a check that the stream is exhausted, shows that a
 * reader takes exactly its own bytes. OneByteStream hands over data one byte per Read, so a reader
 * that stops after one short Read fails, and a stream that ends mid-value must raise
 * ProtocolException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorleRen.MiriRex.Sync;
using LorleRen.MiriRex.Sync.Types;
using Xunit;

namespace MiriRex.Tests
{
	/// <summary>
	/// The sync wire types as DataTable uses them: each field type found by its JDBC code writes a value
	/// that the same type reads back to the same SQL value, using up exactly the bytes written.
	/// </summary>
	public class SyncWireTests
	{
		/// <summary>
		/// Each row pairs a JDBC type code with a value of the CLR type that field takes. Large
		/// values, such as the 3000-character string and the 70000-byte array (more than 65535
		/// bytes), go through the same path as small ones. The same DateTime serves both date
		/// types.
		/// </summary>
		public static IEnumerable<object[]> Values()
		{
			DateTime when = new DateTime(2026, 12, 10, 14, 30, 15, 250, DateTimeKind.Local);
			yield return new object[] { JDBC_Types.BIT, true };
			yield return new object[] { JDBC_Types.BOOLEAN, false };
			yield return new object[] { JDBC_Types.NVARCHAR, "Grüße, 'Ő' |" };
			yield return new object[] { JDBC_Types.NTEXT, new string('x', 3000) };
			yield return new object[] { JDBC_Types.INTEGER, -123456 };
			yield return new object[] { JDBC_Types.BIGINT, 1L << 40 };
			yield return new object[] { JDBC_Types.DOUBLE, 2.5 };
			yield return new object[] { JDBC_Types.DATE, when };
			yield return new object[] { JDBC_Types.TZI_TIMESTAMP, when };
			yield return new object[] { JDBC_Types.VARBINARY, new byte[] { 0, 1, 255 } };
			yield return new object[] { JDBC_Types.BLOB, new byte[70000] };
			yield return new object[] { JDBC_Types.DECIMAL, 1234.56m };
			yield return new object[] { JDBC_Types.FILEDATA, "photo.jpg" };
		}

		[Theory]
		[MemberData(nameof(Values))]
		public void FieldValueRoundTrip(JDBC_Types type, object value)
		{
			// Each value is tried twice, as given and as DBNull, so every type's null form must
			// round-trip too.
			foreach (object v in new object[] { value, DBNull.Value })
			{
				DataTable sent = new DataTable("t");
				// The number passed as the third argument is the key used below in the value
				// dictionary, FieldTypes and FieldSqlValues; the receiving table repeats the same
				// declarations.
				sent.AddField("id", JDBC_Types.INTEGER, 0, 1);
				sent.AddField("f", type, 3, 0);
				MemoryStream stream = new MemoryStream();
				sent.Serialize(stream, new Dictionary<byte, object> { { 0, 7 }, { 3, v } });
				// A marker byte after the row; reading it back in the last assertion shows
				// DeSerialize stopped at the row's final byte.
				stream.WriteByte(0x5A);

				DataTable received = new DataTable("t");
				received.AddField("id", JDBC_Types.INTEGER, 0, 1);
				received.AddField("f", type, 3, 0);
				stream.Position = 0;
				received.DeSerialize(stream);

				// Compares the sent field's SQL text with what the receiver holds, and the null
				// flag with whether DBNull went out.
				Assert.Equal(sent.FieldTypes[3].AsSQLValue, received.FieldSqlValues[3]);
				Assert.Equal(v == DBNull.Value, received.FieldTypes[3].IsNull);
				Assert.Equal(0x5A, stream.ReadByte());
			}
		}

		[Fact]
		public void UpdateReadsOnlyTheFieldsOfTheBitMask()
		{
			// Fields are numbered 1, 2 and 5, but the stream holds only a string and an integer,
			// for the two fields whose bits are set in the mask.
			DataTable t = new DataTable("t");
			t.AddField("a", JDBC_Types.INTEGER, 1, 0);
			t.AddField("b", JDBC_Types.NVARCHAR, 2, 0);
			t.AddField("c", JDBC_Types.INTEGER, 5, 0);
			MemoryStream stream = new MemoryStream();
			LorleRen.MiriRex.Sync.Types.String.Serialize(stream, "new");
			Integer.Serialize(stream, 9);
			stream.Position = 0;
			// Bits 2 and 5 select the fields numbered 2 and 5, since (1 << 2) | (1 << 5) is 36.
			// Field 1 is not in the mask, so it stays null, and the stream must be fully consumed
			// once the integer is read.
			t.DeSerialize(stream, (1ul << 2) | (1ul << 5));
			Assert.Null(t.FieldSqlValues[1]);
			Assert.Equal("9", t.FieldSqlValues[5]);
			Assert.Equal(stream.Length, stream.Position);
		}

		[Fact]
		public void UnknownTypeCodeIsAProtocolError()
		{
			// 77 matches no type the lookup knows, and the lookup must throw rather than return
			// some default type.
			Assert.Throws<ProtocolException>(() => DataTable.GetTypeFromCode((JDBC_Types)77));
		}

		[Fact]
		public void ServerClosingMidMessageIsAProtocolError()
		{
			// Two bytes are fewer than a raw integer takes, so the read through the LoggedStream
			// wrapper, given null as its second argument, must end in ProtocolException rather
			// than a short value.
			LoggedStream stream = new LoggedStream(new MemoryStream(new byte[] { 1, 2 }), null);
			Assert.Throws<ProtocolException>(() => RawInteger.StaticDeSerializer(stream));
		}

		[Fact]
		public void ErrorAnswerBodyIsReadWhole()
		{
			// The error body is written as code, date and message. The trailing 0x80 byte must
			// still be unread after the SyncException constructor, so the constructor consumes the
			// body and nothing more.
			MemoryStream stream = new MemoryStream();
			Integer.Serialize(stream, SyncException.NewPasswordCode);
			Date date = new Date();
			date.AsDateTime = new DateTime(2026, 1, 2, 3, 4, 5);
			date.Serialize(stream);
			LorleRen.MiriRex.Sync.Types.String.Serialize(stream, "Password changed");
			stream.WriteByte(0x80);
			stream.Position = 0;
			SyncException e = new SyncException(stream);
			Assert.True(e.IsNewPasswordException());
			Assert.Equal("Password changed", e.Message);
			Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), e.Date);
			Assert.Equal(0x80, stream.ReadByte());
		}

		/// <summary>
		/// A stream that hands over one byte per Read call, as a network stream may.
		/// </summary>
		class OneByteStream : MemoryStream
		{
			public OneByteStream(byte[] data) : base(data) { }

			/// <summary>
			/// Caps each read at one byte, so a reader that relies on one Read call to fill its
			/// buffer gets only the first byte and must loop until it has them all.
			/// </summary>
			public override int Read(byte[] buffer, int offset, int count)
			{
				return base.Read(buffer, offset, Math.Min(count, 1));
			}
		}

		[Fact]
		public void ValuesThatArriveInPiecesAreReadWhole()
		{
			// The last byte is set so that a reader dropping the tail of the 70000-byte value
			// would produce a different result.
			byte[] blob = new byte[70000];
			blob[69999] = 9;
			LongByteArray longBytes = new LongByteArray();
			longBytes.SetValue(blob);
			VarBinary varBytes = new VarBinary();
			varBytes.SetValue(new byte[] { 1, 2, 3 });
			Date date = new Date();
			date.AsDateTime = new DateTime(2026, 1, 2, 3, 4, 5);
			IType number = new LorleRen.MiriRex.Sync.Types.Double();
			number.SetValue(2.5);
			Float single = new Float();
			single.SetValue(1.5);
			IType[] sent = { longBytes, varBytes, new Long(1L << 40), new Integer(-5), new BigInteger(1L << 50), date, number, single };
			MemoryStream stream = new MemoryStream();
			// A raw prefix of two raw integers, a raw long written with BitConverter, two byte
			// arrays and three bytes for the Word read below, followed by one serialized value of
			// each type in sent.
			RawInteger.Serialize(stream, 123456789);
			RawInteger.Serialize(stream, -7);
			stream.Write(BitConverter.GetBytes(-2L), 0, 8);
			ByteArray.Serialize(stream, new byte[] { 4, 5 });
			ByteArray.Serialize(stream, new byte[] { 6, 0 });
			stream.Write(new byte[] { 1, 0x34, 0x12 }, 0, 3);
			foreach (IType value in sent)
				value.Serialize(stream);

			// Everything is read back through OneByteStream, in the order it was written.
			Stream pieces = new OneByteStream(stream.ToArray());
			Assert.Equal(123456789, RawInteger.StaticDeSerializer(pieces));
			Assert.Equal(-7, new RawInteger(pieces).ToInt);
			Assert.Equal(-2L, new RawLong(pieces).AsLong);
			Assert.Equal(new byte[] { 4, 5 }, ByteArray.StaticDeSerializer(pieces));
			// ToUInt64 on the bytes 6, 0 must give 6, so the first byte counts as the lowest.
			Assert.Equal(6ul, new ByteArray(pieces).ToUInt64());
			// The Word's value is not checked; this read only moves past its bytes.
			new Word().DeSerialize(pieces);
			foreach (IType value in sent)
			{
				// A fresh instance of the same concrete type reads the next value, which needs
				// each type in sent to have a public parameterless constructor.
				IType read = (IType)Activator.CreateInstance(value.GetType());
				read.DeSerialize(pieces);
				Assert.Equal(value.AsSQLValue, read.AsSQLValue);
			}
			// -1 means end of stream, so every byte written was consumed and none is left over.
			Assert.Equal(-1, pieces.ReadByte());
		}

		[Fact]
		public void AValueCutShortIsAProtocolError()
		{
			// Each stream ends before the value it starts is complete. Static readers,
			// constructors and DeSerialize alike must throw ProtocolException rather than return a
			// partial value.
			Assert.Throws<ProtocolException>(() => RawInteger.StaticDeSerializer(new MemoryStream(new byte[3])));
			Assert.Throws<ProtocolException>(() => new RawInteger(new MemoryStream(new byte[3])));
			Assert.Throws<ProtocolException>(() => new RawLong(new MemoryStream(new byte[7])));
			Assert.Throws<ProtocolException>(() => new Long(new MemoryStream(new byte[] { 1, 0, 0 })));
			Assert.Throws<ProtocolException>(() => ByteArray.StaticDeSerializer(new MemoryStream(new byte[] { 2, 0, 1 })));
			Assert.Throws<ProtocolException>(() => new LongByteArray().DeSerialize(new MemoryStream(new byte[] { 2, 0, 0, 0, 1 })));
			Assert.Throws<ProtocolException>(() => new StringArray().DeSerialize(new MemoryStream(new byte[] { 1 })));
		}

		[Fact]
		public void ByteArraysLongerThan32767BytesKeepTheirLength()
		{
			// 40000 is above 32767, so a length kept in a signed 16-bit count would turn negative;
			// the last byte is set so that a truncated copy fails the comparison.
			byte[] data = new byte[40000];
			data[39999] = 7;
			MemoryStream sent = new MemoryStream();
			ByteArray.Serialize(sent, data);
			sent.Position = 0;
			MemoryStream again = new MemoryStream();
			// Reading through ByteArray's constructor and writing again checks that the instance
			// path also keeps the long length.
			new ByteArray(sent).Serialize(again);
			again.Position = 0;
			Assert.Equal(data, ByteArray.StaticDeSerializer(again));

			VarBinary varBytes = new VarBinary();
			varBytes.SetValue(data);
			varBytes.Serialize(again);
			// 40002 is where the ByteArray written above ends (its 40000 data bytes plus a
			// two-byte prefix), so the VarBinary is read from its first byte.
			again.Position = 40002;
			VarBinary read = new VarBinary();
			read.DeSerialize(again);
			Assert.Equal(data, read.AsBytes);
		}

		[Fact]
		public void AValueReadAfterANullIsNotNull()
		{
			// Long, ByteArray and Word each read twice into the same object. The first read of
			// each pair is a null, and the second read must clear that null flag and keep the
			// value.
			MemoryStream stream = new MemoryStream(new byte[] { 255, 1, 5, 0, 0, 0, 0, 0, 0, 0, 255, 255, 1, 0, 9, 255, 1, 9, 0 });
			Long number = new Long();
			number.DeSerialize(stream);
			number.DeSerialize(stream);
			ByteArray bytes = new ByteArray();
			bytes.DeSerialize(stream);
			bytes.DeSerialize(stream);
			Word word = new Word();
			word.DeSerialize(stream);
			word.DeSerialize(stream);
			Assert.Equal("5", number.AsSQLValue);
			Assert.False(bytes.IsNull);
			Assert.False(word.IsNull);
		}

		[Fact]
		public void StringArrayReadsItsElements()
		{
			MemoryStream sent = new MemoryStream();
			// After two reads, the array re-serializes to the stream minus its first two bytes, so
			// the first read took two bytes and the second took the rest.
			sent.Write(new byte[] { 255, 255, 2, 0 }, 0, 4);
			LorleRen.MiriRex.Sync.Types.String.Serialize(sent, "a");
			LorleRen.MiriRex.Sync.Types.String.Serialize(sent, "bc");
			sent.Position = 0;
			StringArray strings = new StringArray();
			strings.DeSerialize(sent);
			strings.DeSerialize(sent);
			MemoryStream again = new MemoryStream();
			strings.Serialize(again);
			Assert.Equal(sent.ToArray().Skip(2), again.ToArray());
		}
	}
}
