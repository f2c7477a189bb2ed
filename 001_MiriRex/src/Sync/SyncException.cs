using System;
using System.IO;
using LorleRen.MiriRex.Sync.Types;

namespace LorleRen.MiriRex.Sync
{
	/// <summary>
	/// Error answer of the sync server. The server sends 0xFF, then the body read here:
	/// Integer code, Date of the error, String message.
	/// </summary>
	public class SyncException : Exception
	{
		/// <summary>
		/// Code sent by the server when the password of the client has been changed on the server.
		/// </summary>
		public const int NewPasswordCode = 2;

		public int Code;
		public DateTime Date;
		private string message;

		/// <summary>
		/// Reads the error body that follows the 0xFF answer.
		/// </summary>
		public SyncException(Stream stream)
		{
			// A missing (null) code becomes 0. The reads follow the wire order: code, date,
			// message.
			int? code = Integer.StaticDeSerializer(stream);
			Code = code == null ? 0 : (int)code;
			Date = Types.Date.StaticDeSerializer(stream);
			message = Types.String.StaticDeSerializer(stream);
		}

		/// <summary>
		/// Returns the text read from the server instead of the default exception text.
		/// </summary>
		public override string Message
		{
			get { return message; }
		}

		public bool IsNewPasswordException()
		{
			return Code == NewPasswordCode;
		}
	}
}
