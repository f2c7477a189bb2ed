/*
 * Contract for translating a key, with a fallback default value and extra string parameters.
 */
namespace LorleRen.MiriRex.MvInterface
{
    public interface ITranslator
    {
        string Translate(string key, string defaultValue, params string[] parameters);
    }
}
