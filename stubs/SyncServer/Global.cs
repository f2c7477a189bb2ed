// Part of the sync server stand-in (see Program.cs): the one member of MiriRex's Core.Config.Global
// that the compiled-in wire type Sync.Types.Double calls.
namespace LorleRen.MiriRex.Core.Config
{
    static class Global
    {
        public static double ConvertToDouble(string value)
        {
            if (string.IsNullOrEmpty(value))
                return 0;
            return double.Parse(value);
        }
    }
}
