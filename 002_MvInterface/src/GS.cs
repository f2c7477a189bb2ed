/*
 * Static access point to a single IGlobalState: a subclass stores it once through SetGlobalSate,
 * and each other static property forwards to the matching member of that stored state.
 */
using System.Windows.Forms;
using LorleRen.MiriRex.MvInterface.Database;

namespace LorleRen.MiriRex.MvInterface
{
    public class GS
    {
        private static IGlobalState globalState;

        /// <summary>
        /// Only the first non-null state is kept and later calls are ignored; a call with null
        /// leaves the slot open for the next call.
        /// </summary>
        protected static void SetGlobalSate(IGlobalState gl)
        {
            if (globalState == null)
            globalState = gl;
        }

        public static IGlobalState Instance
        {
            get { return globalState; }
        }

        /// <summary>
        /// This and the forwarding properties below dereference the stored state, so reading them
        /// before SetGlobalSate has stored one throws a NullReferenceException; only Instance
        /// returns null at that point.
        /// </summary>
        public static IRegistryHandler RegistryHandler
        {
            get { return globalState.RegistryHandler; }
        }

        public static IWindowManager WindowManager
        {
            get { return globalState.WindowManager; }
        }

        public static IExecutor Executor
        {
            get { return globalState.Executor; }
        }

        public static ITranslator Translator
        {
            get { return globalState.Translator; }
        }

        public static ILogger Logger
        {
            get { return globalState.Logger; }
        }

        public static IImageManager ImageManager
        {
            get { return globalState.ImageManager; }
        }

        public static IDatabaseManager DatabaseManager
        {
            get { return globalState.DatabaseManager; }
        }

        public static IConnection DatabaseConnection
        {
            get
            {
                return globalState.DatabaseConnection;
            }
        }

    }
}
