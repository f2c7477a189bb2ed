/*
 * Declares the class Main in the event types namespace; it has no members.
 */
namespace LorleRen.MiriRex.StdLib.EventTypes
{
  class Main
  {
  }
}
