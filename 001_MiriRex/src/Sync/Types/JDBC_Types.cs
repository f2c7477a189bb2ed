namespace LorleRen.MiriRex.Sync.Types
{
	/// <summary>
	/// Values of this enum are initialized as equal to the similarly-named constants of JDBC interface.
	/// Meaning of the constants is stated in the documentation for JDBC interface.
	/// </summary>
	public enum JDBC_Types
	{
		BIT			= -7,
		TINYINT		= -6,
		BIGINT		= -5,
		VARBINARY	= -3,
		BINARY		= -2,

		CHAR		= 1,
		NUMERIC		= 2,
		DECIMAL		= 3,

		INTEGER		= 4,
		SMALLINT	= 5,

		FLOAT		= 6,
		REAL		= 7,
		DOUBLE		= 8,

		VARCHAR		= 12,

		BOOLEAN		= 16,

		DATE		= 91,
		/// <summary>
		/// TZI_TIME and TZI_TIMESTAMP take the standard JDBC TIME and TIMESTAMP codes.
		/// </summary>
		TZI_TIME	= 92,
		TZI_TIMESTAMP = 93,
		BLOB		= 2004,
		CLOB		= 2005,

		/// <summary>
		/// Values from 3001 upward are not standard JDBC codes and must not collide with them.
		/// </summary>
		FILEDATA		= 3001,
		TZA_TIMESTAMP	= 3103,
		TZA_SMALLDATETIME = 3104,

		NCHAR		= 5001,
		NVARCHAR	= 5002,
		NTEXT		= 5003,

		BIGDECIMAL	= 5004,
		MONEY		= 5005,
		SMALLMONEY	= 5006,
		SMALLDATETIME = 5009
	}
}
