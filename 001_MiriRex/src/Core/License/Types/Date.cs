using System;
using System.IO;

namespace LorleRen.MiriRex.Core.License.Types
{
    /// <summary>
    /// The licence server's date: the encoding of Sync.Types.Date.
    /// </summary>
    class Date
    {
        public static DateTime DeSerialize(Stream stream)
        {
            return LorleRen.MiriRex.Sync.Types.Date.StaticDeSerializer(stream);
        }
    }
}
