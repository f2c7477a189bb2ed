/*
 * Contract for the shared application state that GS exposes statically: a string-keyed indexer for
 * arbitrary values, plus getters for the registry handler, window manager, executor, translator,
 * image manager, logger, database manager and current database connection.
 */
using LorleRen.MiriRex.MvInterface.Database;

namespace LorleRen.MiriRex.MvInterface
{
    public interface IGlobalState
    {
        object this[string key]
        {
            get;
            set;
        }
        
        IRegistryHandler RegistryHandler
        {
            get;
        }

        IWindowManager WindowManager
        {
            get;
        }

        IExecutor Executor
        {
            get;
        }

        ITranslator Translator
        {
            get;
        }

        IImageManager ImageManager
        {
            get;
        }

        ILogger Logger
        {
            get;
        }

        IDatabaseManager DatabaseManager
        {
            get;
        }

        IConnection DatabaseConnection
        {
            get;
        }
    }
}
