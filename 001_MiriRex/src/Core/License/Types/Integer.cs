using System.IO;

namespace LorleRen.MiriRex.Core.License.Types
{
    /// <summary>
    /// The licence server's integer: the encoding of Sync.Types.Integer (null reads as 0).
    /// </summary>
    class Integer
    {
        public static int DeSerialize(Stream stream)
        {
            return LorleRen.MiriRex.Sync.Types.Integer.StaticDeSerializer(stream) ?? 0;
        }
    }
}
