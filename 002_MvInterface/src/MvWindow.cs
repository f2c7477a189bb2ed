/*
 * Abstract UserControl base for windows that carry a Context and an Environment; each subclass
 * decides whether a given Function may run.
 */
using System;

using System.Windows.Forms;

namespace LorleRen.MiriRex.MvInterface
{
    public abstract class MvWindow : UserControl
    {
        private Context context;
        /// <summary>
        /// Environment here resolves to this namespace's class, not System.Environment, because
        /// types in the enclosing namespace take precedence over using imports.
        /// </summary>
        private Environment environment;

        /// <summary>
        /// This protected constructor leaves Context and Environment null; the public constructor
        /// chains to it and then stores both.
        /// </summary>
        protected MvWindow()
        {
        }

        public MvWindow(Context context, Environment environment)
            : this()
        {
            this.context = context;
            this.environment = environment;
        }

        public Environment Environment
        {
            get { return environment; }
        }

        public Context Context
        {
            get { return context; }
        }

        public abstract bool IsAllowRunFunction(Function function);
    }
}
