namespace LorleRen.MiriRex.MvInterface
{
    /// <summary>
    /// This class encapsulates the context in which a function can work.
    /// This context encompasses, the function and event list avaible and also a field list.
    /// 
    /// The GLobalFunctionList is the general function list of the system, functions such as the ones that must
    ///                        be run after closing a window.
    /// 
    /// The LocalFunctionList is a list of functions that are bound to a certain window and are kind of a window description.
    /// 
    /// The EventList is a list of events and their functions to be called when an event occurs in the system.
    /// </summary>
    public class Context
    {
        private FunctionList globalFunction;
        private FunctionList localFunction;
        private EventList eventList;

        /// <summary>
        /// Leaves all three lists null, so callers must check before use.
        /// </summary>
        public Context()
        {
        }

        /// <summary>
        /// The lists are stored by reference, not copied. There are no setters, so the references
        /// are fixed after construction, though the list contents can still change.
        /// </summary>
        public Context(FunctionList globalFunctions, FunctionList localFunctions, EventList eventList)
        {
            globalFunction = globalFunctions;
            localFunction = localFunctions;
            this.eventList = eventList;
        }

        public FunctionList GlobalFunctionList
        {
            get { return globalFunction; }
        }

        public FunctionList LocalFunctionList
        {
            get { return localFunction; }
        }

        public EventList EventList
        {
            get { return eventList; }
        }
    }
}
