/*
 * Declares the class OnWindowClosed in the event types namespace; it has no members.
 */
using LorleRen.MiriRex.MvInterface;


namespace LorleRen.MiriRex.StdLib.EventTypes
{
  class OnWindowClosed
  {
  }
}
