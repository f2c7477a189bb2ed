using System;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.Core.Config
{
    /// <summary>
    /// Creates the add-ins listed in the library XMLs. An add-in that can not be created is logged,
    /// and with warnatstart="true" its warnmessage is shown at startup.
    /// </summary>
    class ActionCreator
    {
        internal static IAction CreateAction(Type t, bool warnAtStartup, string warnMessage)
        {
            return Create(t, warnAtStartup, warnMessage) as IAction;
        }

        internal static IDataTypeFactory CreateDataType(Type t, bool warnAtStartup, string warnMessage)
        {
            return Create(t, warnAtStartup, warnMessage) as IDataTypeFactory;
        }

        private static object Create(Type t, bool warnAtStartup, string warnMessage)
        {
            try
            {
                if (t == null)
                    throw new TypeLoadException("Add-in class not found");
                return Activator.CreateInstance(t, true);
            }
            catch (Exception e)
            {
                Program.Log.Add(e, LogLevel.Error);
                if (warnAtStartup)
                    System.Windows.Forms.MessageBox.Show(warnMessage ?? e.Message, "MiriRex");
                return null;
            }
        }
    }
}
