using LorleRen.MiriRex.StdLib.UI;

namespace LorleRen.MiriRex.StdLib.EventTypes
{
    // OnWindowClose
    // Event
    internal class OnWindowClose
    {
        // OnWindowClose
        public OnWindowClose()
        {
        }
    }

} // namespace
