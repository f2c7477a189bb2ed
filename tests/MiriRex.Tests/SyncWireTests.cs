using System;
using System.Collections.Generic;
using System.IO;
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
			foreach (object v in new object[] { value, DBNull.Value })
			{
				DataTable sent = new DataTable("t");
				sent.AddField("id", JDBC_Types.INTEGER, 0, 1);
				sent.AddField("f", type, 3, 0);
				MemoryStream stream = new MemoryStream();
				sent.Serialize(stream, new Dictionary<byte, object> { { 0, 7 }, { 3, v } });
				stream.WriteByte(0x5A);

				DataTable received = new DataTable("t");
				received.AddField("id", JDBC_Types.INTEGER, 0, 1);
				received.AddField("f", type, 3, 0);
				stream.Position = 0;
				received.DeSerialize(stream);

				Assert.Equal(sent.FieldTypes[3].AsSQLValue, received.FieldSqlValues[3]);
				Assert.Equal(v == DBNull.Value, received.FieldTypes[3].IsNull);
				Assert.Equal(0x5A, stream.ReadByte());
			}
		}

		[Fact]
		public void UpdateReadsOnlyTheFieldsOfTheBitMask()
		{
			DataTable t = new DataTable("t");
			t.AddField("a", JDBC_Types.INTEGER, 1, 0);
			t.AddField("b", JDBC_Types.NVARCHAR, 2, 0);
			t.AddField("c", JDBC_Types.INTEGER, 5, 0);
			MemoryStream stream = new MemoryStream();
			LorleRen.MiriRex.Sync.Types.String.Serialize(stream, "new");
			Integer.Serialize(stream, 9);
			stream.Position = 0;
			t.DeSerialize(stream, (1ul << 2) | (1ul << 5));
			Assert.Null(t.FieldSqlValues[1]);
			Assert.Equal("9", t.FieldSqlValues[5]);
			Assert.Equal(stream.Length, stream.Position);
		}

		[Fact]
		public void UnknownTypeCodeIsAProtocolError()
		{
			Assert.Throws<ProtocolException>(() => DataTable.GetTypeFromCode((JDBC_Types)77));
		}

		[Fact]
		public void ServerClosingMidMessageIsAProtocolError()
		{
			LoggedStream stream = new LoggedStream(new MemoryStream(new byte[] { 1, 2 }), null);
			Assert.Throws<ProtocolException>(() => RawInteger.StaticDeSerializer(stream));
		}

		[Fact]
		public void ErrorAnswerBodyIsReadWhole()
		{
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
	}
}
