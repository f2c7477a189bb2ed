/*
 * Wraps a single zlib stream record as the context.
 */
using SBSchema;
using SBZCommonUnit;
using ZLibPartInterface;
using SBUtils;

namespace SBZlib
{
	public struct TZlibContext
	{
		public TZStreamRec strm;
	}
}
