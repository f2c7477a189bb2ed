/*
 * Declares the class OnStart in the event types namespace; it has no members.
 */
namespace LorleRen.MiriRex.StdLib.EventTypes
{
  class OnStart
  {
  }
}
