namespace LorleRen.MiriRex.MvInterface
{
    /// <summary>
    /// What an event runs: a Function or a PopUp.
    /// </summary>
    public interface IEventHandler
    {
    }
}
